using System;
using System.IO;
using System.Linq;
using Example;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Harmony's patches and the plug-in's statics are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnlockAwareness.Tests;

public sealed class PluginTests : IDisposable
{
    private static readonly string ConfigPath = Path.Combine("BepInEx", "config", UnlockAwarenessPlugin.ModGuid + ".cfg");

    private Host m_host;

    // The plug-in loaded as the example loads it, with this config file, or none.
    private Host Load(string config = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.Delete(ConfigPath);
        if (config != null) File.WriteAllText(ConfigPath, config);
        return m_host = new Host();
    }

    public void Dispose()
    {
        m_host?.Dispose();
        File.Delete(ConfigPath);
    }

    private static string Tooltip(Button button) => button.GetComponent<UITooltip>().m_text;

    private static InventoryElement Slot(InventoryGrid grid, string item) => grid.GetComponentsInChildren<InventoryElement>(true)
        .First(slot => slot.m_used && grid.GetInventory().GetItemAt(slot.Position.x, slot.Position.y).m_shared.m_name == item);

    [Fact]
    public void Load_BindsSettingsFromTheConfigFile_AndUnloadRemovesThePatches()
    {
        Host host = Load("[General]\n# set by hand\nInventoryBadges = false\n");

        Assert.False(UnlockAwarenessPlugin.InventoryBadges.Value);
        Assert.True(UnlockAwarenessPlugin.ContainerBadges.Value);
        Assert.True(UnlockAwarenessPlugin.LearnFromContainers.Value);
        Assert.False(UnlockAwarenessPlugin.FlagAllKnownOnce.Value);
        Assert.Equal(new Color(1f, 0.62f, 0.1f), UnlockAwarenessPlugin.BadgeColor.Value);
        Assert.Equal(14, Harmony.GetAllPatchedMethods()
            .Count(method => Harmony.GetPatchInfo(method).Owners.Contains(UnlockAwarenessPlugin.ModGuid)));

        host.Dispose();
        Assert.False(Harmony.HasAnyPatches(UnlockAwarenessPlugin.ModGuid));
    }
}
