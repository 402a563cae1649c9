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

    [Fact]
    public void Learning_IsRecordedOnlyForRealGainsOfTheLocalPlayer()
    {
        Host host = Load();
        Recipe club = host.AddRecipe("$item_club", "$item_wood");
        host.AddPiece("$item_hammer", "$piece_bench", "$item_wood");
        Player bo = host.Spawn("Bo");
        Player ada = host.Spawn("Ada");

        bo.GetInventory().AddItem(host.NewItem("$item_wood"));
        Assert.True(bo.IsRecipeKnown("$item_club"));
        Assert.False(UnseenStore.HasAnyUnseen);
        Assert.Empty(bo.m_customData);

        host.Pickup("$item_wood");
        Assert.True(UnseenStore.IsUnseen(UnlockKind.Recipe, "$item_club"));
        Assert.True(UnseenStore.IsUnseen(UnlockKind.Piece, "$piece_bench"));
        Assert.True(UnseenStore.IsUnseenItem("$item_wood"));

        UnseenStore.MarkSeen(new[] { "r:$item_club", "p:$piece_bench", "i:$item_wood" });
        host.Pickup("$item_wood");
        AccessTools.Method(typeof(Player), "AddKnownRecipe").Invoke(ada, new object[] { club });
        Assert.False(UnseenStore.HasAnyUnseen);

        UnlockAwarenessPlugin.InventoryBadges.Value = false;
        host.Pickup("$item_stone");
        Assert.True(ada.IsKnownMaterial("$item_stone"));
        Assert.False(UnseenStore.HasAnyUnseen);
    }

    [Fact]
    public void UnseenSet_IsKeptInEachCharactersCustomData()
    {
        Host host = Load();
        Player ada = host.Spawn("Ada");
        host.Pickup("$item_wood");
        Player bo = host.Spawn("Bo");
        host.Pickup("$item_stone");
        Assert.False(UnseenStore.IsUnseenItem("$item_wood"));

        host.Spawn("Ada");
        Assert.True(UnseenStore.IsUnseenItem("$item_wood"));
        Assert.False(UnseenStore.IsUnseenItem("$item_stone"));
        Assert.Equal("i:$item_stone", bo.m_customData["UnlockAwareness_Unseen"]);

        UnseenStore.MarkSeen("i:$item_wood");
        Assert.False(ada.m_customData.ContainsKey("UnlockAwareness_Unseen"));
    }

    [Fact]
    public void FlagAllKnownOnce_FlagsWhatTheCharacterKnows_OnItsFirstSpawnWithTheSettingOnly()
    {
        Host host = Load();
        host.AddRecipe("$item_club", "$item_wood");
        host.AddPiece("$item_hammer", "$piece_bench", "$item_wood");
        host.Spawn("Ada");
        host.Pickup("$item_wood");
        string[] learned = { "r:$item_club", "p:$piece_bench", "i:$item_wood" };
        UnseenStore.MarkSeen(learned);

        host.Plugin.Config["General", "FlagAllKnownOnce"].SetSerializedValue("true");
        host.Spawn("Ada");
        Assert.True(UnseenStore.IsUnseen(UnlockKind.Recipe, "$item_club"));
        Assert.True(UnseenStore.IsUnseen(UnlockKind.Piece, "$piece_bench"));
        Assert.False(UnseenStore.IsUnseenItem("$item_wood"));

        UnseenStore.MarkSeen(learned);
        host.Spawn("Ada");
        Assert.False(UnseenStore.HasAnyUnseen);
    }

    [Fact]
    public void CraftingList_BadgesUnseenRows_SelectAndMarkAllClearTheListedOnes()
    {
        Host host = Load();
        host.AddRecipe("$item_club", "$item_wood");
        Recipe torch = host.AddRecipe("$item_torch", "$item_wood");
        host.AddRecipe("$item_axe", "$item_stone");
        Player ada = host.Spawn("Ada");
        host.Pickup("$item_wood");
        host.OpenCrafting();
        Button[] rows = host.Entries();
        Button markAll = host.MarkAllButton();
        Assert.All(rows, row => Assert.StartsWith("!", Host.Mark(row)));
        Assert.Equal("Mark all as seen (2)", Tooltip(markAll));

        rows[0].Click();
        Assert.Equal("", Host.Mark(rows[0]));
        Assert.False(UnseenStore.IsUnseen(UnlockKind.Recipe, "$item_club"));
        Assert.Equal("Mark all as seen (1)", Tooltip(markAll));

        // A row for an item instance is not badged; a recipe learned after the list was drawn is not listed.
        AccessTools.Method(typeof(InventoryGui), "AddRecipeToList").Invoke(host.Gui, new object[] { ada, torch, host.NewItem("$item_torch"), true });
        Assert.Equal("", Host.Mark(host.Entries().Last()));
        host.Pickup("$item_stone");

        markAll.Click();
        Assert.All(host.Entries(), row => Assert.Equal("", Host.Mark(row)));
        Assert.False(UnseenStore.IsUnseen(UnlockKind.Recipe, "$item_torch"));
        Assert.True(UnseenStore.IsUnseen(UnlockKind.Recipe, "$item_axe"));
        Assert.Equal("Mark all as seen", Tooltip(markAll));
        Assert.False(markAll.interactable);
        Assert.False(markAll.transform.Find("Glow").gameObject.activeSelf);
    }

    [Fact]
    public void BuildMenu_BadgesUnseenPieces_MarkAllClearsTheHeldToolsOnly()
    {
        Host host = Load();
        host.AddPiece("$item_hammer", "$piece_bench", "$item_wood");
        host.AddPiece("$item_hammer", "$piece_wall", "$item_wood");
        host.AddPiece("$item_hoe", "$piece_path", "$item_wood");
        host.Spawn("Ada");
        host.Pickup("$item_wood");
        host.OpenBuild("$item_hammer");
        Button[] pieces = host.Entries();
        Button markAll = host.MarkAllButton();
        Assert.All(pieces, piece => Assert.StartsWith("!", Host.Mark(piece)));
        Assert.Equal("Mark all as seen (2)", Tooltip(markAll));

        pieces[0].Click();
        Assert.Equal("", Host.Mark(pieces[0]));
        Assert.Equal("Mark all as seen (1)", Tooltip(markAll));
        UnseenStore.MarkUnseen(UnlockKind.Piece, "$piece_bench");
        Assert.Equal("Mark all as seen (2)", Tooltip(markAll));

        markAll.Click();
        Assert.All(pieces, piece => Assert.Equal("", Host.Mark(piece)));
        Assert.False(markAll.interactable);
        Assert.True(UnseenStore.IsUnseen(UnlockKind.Piece, "$piece_path"));
        host.OpenBuild("$item_hoe");
        Assert.StartsWith("!", Host.Mark(host.Entries().Single()));
        Assert.Equal("Mark all as seen (1)", Tooltip(markAll));
    }

    [Fact]
    public void InventoryGrid_BadgesNewItems_UntilClickedOrRightClicked()
    {
        Host host = Load();
        host.Spawn("Ada");
        host.Pickup("$item_wood");
        host.Pickup("$item_stone");
        host.Pickup("$item_resin");
        host.OpenInventory();
        host.Gui.UpdateInventory();
        InventoryGrid grid = host.Gui.m_playerGrid;
        Assert.StartsWith("!", Host.Mark(Slot(grid, "$item_wood")));

        host.Click("$item_wood", false);
        host.Click("$item_stone", true);
        host.Gui.UpdateInventory();
        Assert.Equal("", Host.Mark(Slot(grid, "$item_wood")));
        Assert.Equal("", Host.Mark(Slot(grid, "$item_stone")));
        Assert.StartsWith("!", Host.Mark(Slot(grid, "$item_resin")));

        UnlockAwarenessPlugin.InventoryBadges.Value = false;
        host.Gui.UpdateInventory();
        Assert.Equal("", Host.Mark(Slot(grid, "$item_resin")));
    }

    [Fact]
    public void InventoryGrid_AnItemPastTheGridsEdge_BadgesNoOtherSlot()
    {
        Host host = Load();
        Player ada = host.Spawn("Ada");
        host.Pickup("$item_wood");
        host.Pickup("$item_stone");
        UnseenStore.MarkSeen("i:$item_wood");
        // In the 8-wide grid, (8, 0) would fall on the index of (0, 1), where the seen wood lies.
        ada.GetInventory().GetAllItems()[0].m_gridPos = new Vector2i(0, 1);
        ada.GetInventory().GetAllItems()[1].m_gridPos = new Vector2i(8, 0);
        host.OpenInventory();
        host.Gui.UpdateInventory();
        Assert.Equal("", Host.Mark(Slot(host.Gui.m_playerGrid, "$item_wood")));
    }

    [Fact]
    public void Container_WithLearnFromContainers_LearnsItsItemsAndWhatTheyUnlock()
    {
        Host host = Load();
        host.AddRecipe("$item_axe", "$item_stone");
        Player ada = host.Spawn("Ada");
        host.OpenInventory("$item_stone");
        host.Gui.UpdateInventory();

        Assert.True(ada.IsKnownMaterial("$item_stone"));
        Assert.True(UnseenStore.IsUnseen(UnlockKind.Recipe, "$item_axe"));
        Assert.StartsWith("!", Host.Mark(Slot(host.ContainerGrid, "$item_stone")));
    }

    [Fact]
    public void Container_WithoutLearnFromContainers_MarksUnknownItemsUntilTaken()
    {
        Host host = Load("[General]\nLearnFromContainers = false\n");
        Player ada = host.Spawn("Ada");
        host.OpenInventory("$item_stone", "$item_wood");
        host.Gui.UpdateInventory();
        Assert.StartsWith("?", Host.Mark(Slot(host.ContainerGrid, "$item_stone")));
        Assert.False(ada.IsKnownMaterial("$item_stone"));

        host.Click("$item_stone", false);
        host.Gui.UpdateInventory();
        Assert.StartsWith("!", Host.Mark(Slot(host.Gui.m_playerGrid, "$item_stone")));
        Assert.StartsWith("?", Host.Mark(Slot(host.ContainerGrid, "$item_wood")));

        UnlockAwarenessPlugin.ContainerBadges.Value = false;
        host.Gui.UpdateInventory();
        Assert.Equal("", Host.Mark(Slot(host.ContainerGrid, "$item_wood")));
    }

    [Fact]
    public void BadgeColor_FromTheConfigFile_ColoursBothMarks()
    {
        Host host = Load("[General]\nLearnFromContainers = false\n[Badge]\nColor = 00FF00FF\n");
        host.AddRecipe("$item_club", "$item_wood");
        host.Spawn("Ada");
        host.Pickup("$item_wood");
        host.OpenCrafting();
        Assert.Equal("! " + new Color(0f, 1f, 0f), Host.Mark(host.Entries().Single()));

        host.OpenInventory("$item_stone");
        host.Gui.UpdateInventory();
        Assert.Equal("? " + new Color(0f, 1f, 0f), Host.Mark(Slot(host.ContainerGrid, "$item_stone")));
    }
}
