using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace UnlockAwareness;

/*
 * Optional first-login catch-up: knowledge gained before the mod existed (or installed mid-save) would
 * otherwise show no badges ever, since the add path only fires on new learning. When enabled, every
 * recipe and piece the character already knows is marked new once, the first time it loads in.
 */
[HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
internal static class FlagAllKnown
{
    /// <summary>
    /// m_knownRecipes is private, so it is read by reflection once; recipe and piece names are both
    /// looked up in this one set.
    /// </summary>
    private static readonly AccessTools.FieldRef<Player, HashSet<string>> KnownRecipesRef =
        AccessTools.FieldRefAccess<Player, HashSet<string>>("m_knownRecipes");

    [HarmonyPostfix]
    private static void Postfix(Player __instance)
    {
        // Runs on every spawn; only the local player counts, and ObjectDB must be loaded because
        // the recipe and item lists are walked.
        if (!UnlockAwarenessPlugin.FlagAllKnownOnce.Value || __instance != Player.m_localPlayer ||
            ObjectDB.instance == null) return;

        // FlagAllOnce decides whether this character was already handled, so a respawn does not
        // re-flag what has since been seen.
        if (UnseenStore.FlagAllOnce(CollectKnownKeys(__instance)))
            UnlockAwarenessPlugin.Log.LogInfo("Flagged all known recipes and pieces as new for this character");
    }

    private static List<string> CollectKnownKeys(Player player)
    {
        HashSet<string> known = KnownRecipesRef(player);
        List<string> keys = new List<string>();

        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            // Recipes without a result item have no name to key on.
            if (recipe == null || recipe.m_item == null) continue;

            string name = recipe.m_item.m_itemData.m_shared.m_name;
            if (known.Contains(name)) keys.Add(UnseenStore.MakeKey(UnlockKind.Recipe, name));
        }

        foreach (GameObject itemPrefab in ObjectDB.instance.m_items)
        {
            // Only items that carry a build table lead to pieces; the same piece can appear in
            // several tables, so a key may be listed more than once.
            PieceTable buildPieces = itemPrefab?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
            if (buildPieces == null) continue;

            foreach (GameObject pieceObject in buildPieces.m_pieces)
            {
                Piece piece = pieceObject != null ? pieceObject.GetComponent<Piece>() : null;
                if (piece != null && known.Contains(piece.m_name))
                    keys.Add(UnseenStore.MakeKey(UnlockKind.Piece, piece.m_name));
            }
        }

        return keys;
    }
}
