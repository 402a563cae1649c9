/*
 * Badges recipe rows in the crafting list and keeps a mark-all button in step with them. Each
 * UpdateRecipeList clears s_listedUnseen in its prefix, then AddRecipeToList adds the key of each
 * badged row, and the postfix shows the resulting count. Selecting a row consumes its badge and
 * hides any other row with the same key. Mark-all marks only the listed keys seen, so recipes not
 * currently listed keep their badges.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace UnlockAwareness;

[HarmonyPatch(typeof(InventoryGui))]
internal static class CraftingPatches
{
    /// <summary>
    /// Keys of the rows badged in the current list, and only those. A set, so duplicate rows count
    /// once.
    /// </summary>
    private static readonly HashSet<string> s_listedUnseen = new HashSet<string>();

    private static MarkAllButton s_markAllButton;

    [HarmonyPatch("Awake")]
    [HarmonyPostfix]
    private static void Awake_Postfix(InventoryGui __instance)
    {
        // A new InventoryGui starts with no listed keys, and its button replaces any earlier one.
        s_listedUnseen.Clear();
        s_markAllButton = UiFactory.CreateCraftingMarkAllButton(__instance, () => MarkAllSeen(__instance));
        RefreshButton();
    }

    [HarmonyPatch("UpdateRecipeList")]
    [HarmonyPrefix]
    private static void UpdateRecipeList_Prefix()
    {
        s_listedUnseen.Clear();
    }

    [HarmonyPatch("UpdateRecipeList")]
    [HarmonyPostfix]
    private static void UpdateRecipeList_Postfix()
    {
        RefreshButton();
    }

    [HarmonyPatch("AddRecipeToList")]
    [HarmonyPostfix]
    private static void AddRecipeToList_Postfix(InventoryGui __instance, Recipe recipe, ItemDrop.ItemData item)
    {
        Transform root = __instance.m_recipeListRoot;
        // The row just added is taken to be the last child of the list root.
        if (root.childCount == 0) return;

        // The badge goes on the row's "icon" child when there is one, otherwise on the row itself.
        UnseenBadge badge = UiFactory.GetOrCreateBadge(
            root.GetChild(root.childCount - 1).Find("icon") ?? root.GetChild(root.childCount - 1),
            16f, new Vector2(1f, 1f), new Vector2(-4f, -6f));

        string name = recipe.m_item.m_itemData.m_shared.m_name;
        // Rows passed an existing item never get a badge.
        if (item == null && UnseenStore.IsUnseen(UnlockKind.Recipe, name))
        {
            string key = UnseenStore.MakeKey(UnlockKind.Recipe, name);
            badge.Show(key);
            s_listedUnseen.Add(key);
        }
        else
            badge.Hide();
    }

    [HarmonyPatch("OnSelectedRecipe")]
    [HarmonyPostfix]
    private static void OnSelectedRecipe_Postfix(GameObject button)
    {
        UnseenBadge badge = button != null ? button.GetComponentInChildren<UnseenBadge>(true) : null;
        if (badge == null) return;
        // Read before Consume, since Consume hides the badge and Hide clears Key.
        string key = badge.Key;

        // False for a hidden or keyless badge, so re-selecting a row does nothing more.
        if (!badge.Consume()) return;
        // Any other row showing the same key is hidden as well.
        foreach (UnseenBadge sibling in button.transform.parent.GetComponentsInChildren<UnseenBadge>(true))
        {
            if (sibling.Key == key) sibling.Hide();
        }

        s_listedUnseen.Remove(key);
        RefreshButton();
    }

    private static void MarkAllSeen(InventoryGui gui)
    {
        // The store is handed the set before it is cleared.
        UnseenStore.MarkSeen(s_listedUnseen);
        s_listedUnseen.Clear();

        foreach (UnseenBadge badge in gui.m_recipeListRoot.GetComponentsInChildren<UnseenBadge>(true))
        {
            badge.Hide();
        }

        RefreshButton();
    }

    private static void RefreshButton()
    {
        s_markAllButton?.Refresh(s_listedUnseen.Count);
    }
}
