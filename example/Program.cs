using System;
using Example;
using UnlockAwareness;

// Loads the plug-in, plays the commands read from standard input to its end, then unloads the plug-in.
using (Host host = new Host())
{
    Console.WriteLine($"loaded {UnlockAwarenessPlugin.ModName} {UnlockAwarenessPlugin.ModVersion}");
    host.Run(Console.In, Console.Out);
}
Console.WriteLine("unloaded");
