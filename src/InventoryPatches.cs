using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnlockAwareness;

[HarmonyPatch]
internal static class InventoryPatches
{
    private static readonly AccessTools.FieldRef<InventoryGrid, List<InventoryElement>> ElementsRef =
        AccessTools.FieldRefAccess<InventoryGrid, List<InventoryElement>>("m_elements");

    private static readonly AccessTools.FieldRef<InventoryGui, InventoryGrid> ContainerGridRef =
        AccessTools.FieldRefAccess<InventoryGui, InventoryGrid>("m_containerGrid");

    /// <summary>
    /// UpdateKnownRecipesList is private; it is bound once as a delegate instead of being invoked
    /// by reflection every call.
    /// </summary>
    private static readonly Action<Player> UpdateKnownRecipesList =
        AccessTools.MethodDelegate<Action<Player>>(
            AccessTools.Method(typeof(Player), "UpdateKnownRecipesList"));

    // Kept per grid rather than with a per-frame row search: the element list order and positions
    // are not contractual across game versions.
    private static readonly Dictionary<InventoryElement, UnseenBadge> s_badges =
        new Dictionary<InventoryElement, UnseenBadge>();

    private static readonly Dictionary<InventoryElement, GameObject> s_unknownBadges =
        new Dictionary<InventoryElement, GameObject>();

    // Per-frame snapshot of the drawn inventory, indexed by grid position, so placing badges per
    // slot is O(items) once instead of O(slots × items).
    private static int s_width;
    private static ItemDrop.ItemData[] s_slots = new ItemDrop.ItemData[0];

    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    [HarmonyPostfix]
    private static void UpdateGui_Postfix(InventoryGrid __instance)
    {
        InventoryGui gui = InventoryGui.instance;
        if (gui == null) return;

        // The container grid field is private; only the player grid and the container grid get
        // badges.
        bool isContainer = __instance == ContainerGridRef(gui);
        if (!isContainer && __instance != gui.m_playerGrid) return;

        // Also the backbone of containers: an opened container is re-rendered here every frame,
        // making this the hook that observes its contents.
        if (isContainer && UnlockAwarenessPlugin.LearnFromContainers.Value)
            LearnItems(__instance.GetInventory());

        // The snapshot must be filled before either badge pass, because both read slots through
        // ItemIn.
        FillSlots(__instance.GetInventory());
        UpdateNewBadges(__instance);
        if (isContainer) UpdateUnknownBadges(__instance);
    }

    private static void FillSlots(Inventory inventory)
    {
        if (inventory == null)
        {
            s_width = 0;
            Array.Clear(s_slots, 0, s_slots.Length);
            return;
        }

        s_width = inventory.GetWidth();
        int capacity = s_width * inventory.GetHeight();
        // The buffer only grows, so the slot array is not reallocated for each grid every frame;
        // stale entries past the capacity are cleared too.
        if (s_slots.Length < capacity) s_slots = new ItemDrop.ItemData[capacity];
        Array.Clear(s_slots, 0, s_slots.Length);

        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            // Row-major index: in an 8-wide grid, position (3, 2) is 2 × 8 + 3 = 19. Out-of-range
            // positions are dropped.
            int index = item.m_gridPos.y * s_width + item.m_gridPos.x;
            if (item.m_gridPos.x >= 0 && item.m_gridPos.x < s_width && index >= 0 && index < capacity) s_slots[index] = item;
        }
    }

    private static ItemDrop.ItemData ItemIn(InventoryElement element)
    {
        // A zero width means no inventory was captured, so every element reads as empty.
        if (!element.m_used || s_width == 0) return null;

        int index = element.Position.y * s_width + element.Position.x;
        return index >= 0 && index < s_slots.Length ? s_slots[index] : null;
    }

    /*
     * Record each item once as known through vanilla API only: unlocks the recipes/pieces it
     * leads to and sets up the normal new badges, which then clear on the first click like any
     * other item.
     */
    private static void LearnItems(Inventory inventory)
    {
        Player player = Player.m_localPlayer;
        if (player == null || inventory == null) return;

        bool changed = false;
        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            // Checked first so AddKnownItem only runs for new items, keeping this per-frame call
            // cheap once everything is known.
            if (player.IsKnownMaterial(item.m_shared.m_name)) continue;

            player.AddKnownItem(item);
            changed = true;
        }

        // Recomputed only when something was learned, so the recipes the new items unlock appear
        // once instead of every frame.
        if (changed) UpdateKnownRecipesList(player);
    }

    private static void UpdateNewBadges(InventoryGrid grid)
    {
        // Global gate off, or nothing unseen anywhere: no new badge can exist, so just clear any
        // still showing (setting is toggled mid-session) without walking unseen sets per slot.
        bool scanUnseen = UnlockAwarenessPlugin.InventoryBadges.Value && UnseenStore.HasAnyUnseen;

        foreach (InventoryElement element in ElementsRef(grid))
        {
            ItemDrop.ItemData item = scanUnseen ? ItemIn(element) : null;
            bool unseen = item != null && UnseenStore.IsUnseenItem(item.m_shared.m_name);

            // A badge is created lazily, only when a slot first needs one; a destroyed badge
            // compares equal to null and is recreated.
            if (!s_badges.TryGetValue(element, out UnseenBadge badge) || badge == null)
            {
                if (!unseen) continue;
                badge = UiFactory.GetOrCreateBadge(element.transform, 18f, new Vector2(0.5f, 1f), new Vector2(0f, -10f));
                Remember(s_badges, element, badge);
            }

            if (unseen)
            {
                if (!ShowsItem(badge, item.m_shared.m_name))
                    badge.Show(UnseenStore.MakeKey(UnlockKind.Item, item.m_shared.m_name));
            }
            else if (badge.gameObject.activeSelf)
                badge.Hide();
        }
    }

    /// <summary>
    /// Example: the name "$item_wood" (10 chars) matches the key "i:$item_wood" (12 chars).
    /// </summary>
    private static bool ShowsItem(UnseenBadge badge, string name)
    {
        // Keys are "i:" + item name, so an exact-length suffix match is the full-name comparison
        // without allocating a key string per slot per frame.
        return badge.gameObject.activeSelf && badge.Key != null &&
               badge.Key.Length == name.Length + 2 && badge.Key.StartsWith("i:", StringComparison.Ordinal) &&
               badge.Key.EndsWith(name, StringComparison.Ordinal);
    }

    private static void UpdateUnknownBadges(InventoryGrid grid)
    {
        Player player = Player.m_localPlayer;
        bool containerBadges = UnlockAwarenessPlugin.ContainerBadges.Value && player != null;

        foreach (InventoryElement element in ElementsRef(grid))
        {
            ItemDrop.ItemData item = containerBadges ? ItemIn(element) : null;
            // player is non-null whenever item is, because item is only fetched when
            // containerBadges is true.
            bool unknown = item != null && !player.IsKnownMaterial(item.m_shared.m_name);

            if (!s_unknownBadges.TryGetValue(element, out GameObject badge) || badge == null)
            {
                if (!unknown) continue;
                badge = UiFactory.GetOrCreateUnknownBadge(element.transform, element.m_amount, 22f,
                    new Vector2(0.5f, 1f), new Vector2(0f, -11f));
                Remember(s_unknownBadges, element, badge);
            }

            // SetActive is skipped when unchanged so the UI is not dirtied each frame.
            if (badge.activeSelf != unknown) badge.SetActive(unknown);
        }
    }

    // Keyed by the persistent element object (stable per grid row), but bounded: drawn elements
    // are the only ones looked up, so pruning destroyed ones can never drop a visible badge.
    private static void Remember<T>(Dictionary<InventoryElement, T> badges, InventoryElement element, T badge)
        where T : UnityEngine.Object
    {
        badges[element] = badge;
        // Pruning only runs past the threshold, so the usual case costs one dictionary write.
        if (badges.Count <= 256) return; // a player grid plus a big chest is ~80 elements

        List<InventoryElement> dead = new List<InventoryElement>();
        foreach (KeyValuePair<InventoryElement, T> entry in badges)
        {
            // Destroyed Unity objects compare equal to null, which is how dead rows are found.
            if (entry.Key == null || entry.Value == null) dead.Add(entry.Key);
        }
        foreach (InventoryElement key in dead)
        {
            badges.Remove(key);
        }
    }

    // Selecting an item and right-clicking it both count as having seen it.
    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    [HarmonyPrefix]
    private static void OnSelectedItem_Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item)
    {
        MarkSeen(__instance, grid, item);
    }

    [HarmonyPatch(typeof(InventoryGui), "OnRightClickItem")]
    [HarmonyPrefix]
    private static void OnRightClickItem_Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item)
    {
        MarkSeen(__instance, grid, item);
    }

    private static void MarkSeen(InventoryGui gui, InventoryGrid grid, ItemDrop.ItemData item)
    {
        if (item == null) return;
        // Clicks in other grids are ignored so only the two badged grids clear item badges.
        if (grid == gui.m_playerGrid || grid == ContainerGridRef(gui))
            UnseenStore.MarkSeen(UnseenStore.MakeKey(UnlockKind.Item, item.m_shared.m_name));
    }
}
