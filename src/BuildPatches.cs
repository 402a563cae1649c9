/*
 * Adds unseen badges to build-menu piece buttons and a mark-all button for the build tool the
 * local player holds. The Setup postfix shows or hides each button's badge from UnseenStore.
 * Selecting a piece marks it seen before the game handles the selection, and hides every badge
 * carrying its key. The mark-all button is created on the first OpenBuildMenu (or again once its
 * Button is destroyed). Its count is refreshed on open and on every UnseenStore.Changed event.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace UnlockAwareness;

[HarmonyPatch]
internal static class BuildPatches
{
    /// <summary>
    /// Private BuildUi fields are read by name. The special-buttons container's parent is where the
    /// mark-all button goes.
    /// </summary>
    private static readonly AccessTools.FieldRef<BuildUi, RectTransform> SpecialButtonsRef =
        AccessTools.FieldRefAccess<BuildUi, RectTransform>("m_specialButtonsContainer");

    private static readonly AccessTools.FieldRef<BuildUi, GameObject> PieceButtonPrefabRef =
        AccessTools.FieldRefAccess<BuildUi, GameObject>("m_pieceButtonPrefab");

    /// <summary>
    /// Null until a build menu has been opened. RefreshButton does nothing while it is null.
    /// </summary>
    private static MarkAllButton s_markAllButton;

    static BuildPatches()
    {
        // Subscribed once for the class's lifetime, so store changes made anywhere keep the
        // tooltip count current.
        UnseenStore.Changed += RefreshButton;
    }

    [HarmonyPatch(typeof(BuildUiPieceButton), "Setup")]
    [HarmonyPostfix]
    private static void PieceButtonSetup_Postfix(BuildUiPieceButton __instance, Piece pieceInfo)
    {
        // Pieces recycle their buttons across rebuilds, so the existing badge is found rather
        // than duplicated every Setup call.
        UnseenBadge badge = UiFactory.GetOrCreateBadge(__instance.transform, 20f, new Vector2(1f, 1f),
            new Vector2(-10f, -13f));

        // A null piece or a seen one hides the badge, so a recycled button never keeps the badge
        // of the piece it showed before.
        if (pieceInfo != null && UnseenStore.IsUnseen(UnlockKind.Piece, pieceInfo.m_name))
        {
            badge.Show(UnseenStore.MakeKey(UnlockKind.Piece, pieceInfo.m_name));
        }
        else badge.Hide();
    }

    [HarmonyPatch(typeof(BuildUi), "OnSelectPiece")]
    [HarmonyPrefix]
    private static void OnSelectPiece_Prefix(BuildUi __instance, Piece piece)
    {
        if (piece == null) return;

        // The same key format the Setup postfix shows, so HideBadges matches exactly the buttons
        // for this piece.
        string key = UnseenStore.MakeKey(UnlockKind.Piece, piece.m_name);
        UnseenStore.MarkSeen(key);
        HideBadges(__instance, key);
    }

    [HarmonyPatch(typeof(BuildUi), "OpenBuildMenu")]
    [HarmonyPostfix]
    private static void OpenBuildMenu_Postfix(BuildUi __instance)
    {
        // Unity's null check on Button also catches a button destroyed together with its UI, which
        // triggers a rebuild.
        if (s_markAllButton?.Button == null)
        {
            RectTransform special = SpecialButtonsRef(__instance);
            // With no container, a null parent is passed on to UiFactory.
            s_markAllButton = UiFactory.CreateBuildMarkAllButton(PieceButtonPrefabRef(__instance),
                special != null ? special.parent : null, () => MarkAllSeen(__instance));
        }

        RefreshButton();
    }

    // Scoped to the selected tool: marking another tool's pieces seen from here would leave stale
    // "unseen" counts when the player returns.
    private static IEnumerable<string> UnseenKeysForCurrentTool()
    {
        // No local player or no build tool yields nothing, so the count is 0 and the button is
        // disabled.
        PieceTable tool = Player.m_localPlayer != null ? Player.m_localPlayer.GetBuildTool() : null;
        if (tool == null) yield break;

        foreach (Piece piece in tool.m_availablePieces)
        {
            if (piece != null && UnseenStore.IsUnseen(UnlockKind.Piece, piece.m_name))
                yield return UnseenStore.MakeKey(UnlockKind.Piece, piece.m_name);
        }
    }

    private static void MarkAllSeen(BuildUi buildUi)
    {
        // The key list is complete before any key is marked seen.
        UnseenStore.MarkSeen(UnseenKeysForCurrentTool().ToList());
        // A null key hides every badge under this BuildUi, inactive ones included.
        HideBadges(buildUi, null);
    }

    private static void HideBadges(BuildUi buildUi, string key)
    {
        foreach (UnseenBadge badge in buildUi.GetComponentsInChildren<UnseenBadge>(true))
        {
            if (key == null || badge.Key == key) badge.Hide();
        }
    }

    private static void RefreshButton()
    {
        // Count walks the whole sequence. For example, 3 unseen pieces on the current tool give
        // the tooltip "Mark all as seen (3)".
        s_markAllButton?.Refresh(UnseenKeysForCurrentTool().Count());
    }
}
