using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace UnlockAwareness;

[BepInPlugin(ModGuid, ModName, ModVersion)]
public class UnlockAwarenessPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Also the Harmony id, so UnpatchSelf removes only this plugin's patches.
    /// </summary>
    public const string ModGuid = "com.prirotra.unlockawareness";
    public const string ModName = "UnlockAwareness";
    public const string ModVersion = PluginInfo.Version;

    internal static BepInEx.Logging.ManualLogSource Log;
    internal static ConfigEntry<bool> FlagAllKnownOnce;
    internal static ConfigEntry<bool> InventoryBadges;
    internal static ConfigEntry<bool> ContainerBadges;
    internal static ConfigEntry<bool> LearnFromContainers;
    internal static ConfigEntry<Color> BadgeColor;

    private Harmony _harmony;

    private void Awake()
    {
        // Lets the patch classes log through the plugin's logger.
        Log = Logger;

        // Off by default. FlagAllKnown reads it on each local-player spawn, and
        // UnseenStore.FlagAllOnce decides whether to flag.
        FlagAllKnownOnce = Config.Bind("General", "FlagAllKnownOnce", false,
            "If true, the first time each character loads in, every recipe and piece it already knows is marked as new. Runs once per character; use 'Mark all as seen' to clear them afterwards.");

        // When false, AddKnownItem_Postfix records no new items, and inventory badges are hidden
        // on the next grid update.
        InventoryBadges = Config.Bind("General", "InventoryBadges", true,
            "If true, items you pick up for the first time get a '!' marker in your inventory until you click them. If false, no inventory markers are shown and new items are not recorded.");

        // Drives the '?' badges drawn on the container grid.
        ContainerBadges = Config.Bind("General", "ContainerBadges", true,
            "If true, items in a chest (or other container) that you have never had in your inventory get a '?' marker. The marker disappears once you take the item. Only used when LearnFromContainers is false.");

        // When true, the container grid's update calls AddKnownItem for each unknown item it
        // holds, then refreshes the known-recipe list.
        LearnFromContainers = Config.Bind("General", "LearnFromContainers", true,
            "If true, opening a chest (or other container) counts as having the items inside: your character learns them as if picked up, which also unlocks any recipes and pieces they lead to, and they get a '!' right away. If false, unknown items show a '?' (see ContainerBadges) until you take them.");

        BadgeColor = Config.Bind("Badge", "Color", new Color(1f, 0.62f, 0.1f),
            "Color of the '!' marker shown on newly unlocked recipes, pieces and items.");

        // Patching comes after the config entries are bound, because the patches read those
        // entries.
        _harmony = new Harmony(ModGuid);
        // Applies every [HarmonyPatch] class in this assembly.
        _harmony.PatchAll(typeof(UnlockAwarenessPlugin).Assembly);
    }

    private void OnDestroy()
    {
        // Null-conditional, so destroying the plugin is harmless if Harmony was never created.
        _harmony?.UnpatchSelf();
    }
}
