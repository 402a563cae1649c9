/*
 * Holds the plugin's version string as a single compile-time constant.
 */
namespace UnlockAwareness
{
    internal static class PluginInfo
    {
        public const string Version = "1.2.1";
    }
}
