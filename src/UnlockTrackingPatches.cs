/*
 * Marks a recipe, piece or item unseen when the local player newly learns it. Each prefix records
 * in __state whether the thing was unknown before the vanilla call. Its postfix marks it only if
 * it was unknown and the player is the local one. The recipe and piece postfixes also require it
 * to be known after the call. Other players and repeated adds mark nothing.
 */
using HarmonyLib;
using UnityEngine;

namespace UnlockAwareness;

// Prefix/postfix pairs: the prefix records whether the knowledge is really new, so only a real
// gain is marked and vanilla's no-duplicate logic stays intact.
[HarmonyPatch]
internal static class UnlockTrackingPatches
{
    [HarmonyPatch(typeof(Player), "AddKnownRecipe")]
    [HarmonyPrefix]
    private static void AddKnownRecipe_Prefix(Player __instance, Recipe recipe, out bool __state)
    {
        // A recipe is identified by the shared name of the item it crafts, the same name
        // CraftingPatches builds keys from.
        __state = !__instance.IsRecipeKnown(recipe.m_item.m_itemData.m_shared.m_name);
    }

    [HarmonyPatch(typeof(Player), "AddKnownRecipe")]
    [HarmonyPostfix]
    private static void AddKnownRecipe_Postfix(Player __instance, Recipe recipe, bool __state)
    {
        string name = recipe.m_item.m_itemData.m_shared.m_name;
        // Re-checking after the call confirms that vanilla really added the recipe.
        if (__state && __instance == Player.m_localPlayer && __instance.IsRecipeKnown(name))
            UnseenStore.MarkUnseen(UnlockKind.Recipe, name);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddKnownPiece))]
    [HarmonyPrefix]
    private static void AddKnownPiece_Prefix(Player __instance, Piece piece, out bool __state)
    {
        // Pieces are checked with IsRecipeKnown by piece name, the same check the postfix repeats.
        __state = !__instance.IsRecipeKnown(piece.m_name);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddKnownPiece))]
    [HarmonyPostfix]
    private static void AddKnownPiece_Postfix(Player __instance, Piece piece, bool __state)
    {
        if (__state && __instance == Player.m_localPlayer && __instance.IsRecipeKnown(piece.m_name))
            UnseenStore.MarkUnseen(UnlockKind.Piece, piece.m_name);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddKnownItem))]
    [HarmonyPrefix]
    private static void AddKnownItem_Prefix(Player __instance, ItemDrop.ItemData item, out bool __state)
    {
        // A null item gives false, so the postfix never reads a null item.
        __state = item != null && !__instance.IsKnownMaterial(item.m_shared.m_name);
    }

    // Hooking the add itself covers every path by which an item becomes known.
    [HarmonyPatch(typeof(Player), nameof(Player.AddKnownItem))]
    [HarmonyPostfix]
    private static void AddKnownItem_Postfix(Player __instance, ItemDrop.ItemData item, bool __state)
    {
        // Gated by InventoryBadges, so with that setting off, newly learned items are never
        // recorded as unseen.
        if (__state && UnlockAwarenessPlugin.InventoryBadges.Value && __instance == Player.m_localPlayer)
            UnseenStore.MarkUnseen(UnlockKind.Item, item.m_shared.m_name);
    }
}
