/*
 * Reads commands a line at a time, dispatches each on its first word, and after every command that
 * acts prints the local player's custom data and what the open panel shows. Items, recipes and
 * pieces are registered by name in the item database, and every item made later shares one
 * ItemDrop's data per name. Commands share the local player, the open panel and the open
 * container. Most commands need a spawned player, and select and markall act on whatever panel was
 * opened last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnlockAwareness;
using Object = UnityEngine.Object;

namespace Example;

/// <summary>
/// The host's part: loads the plug-in as the mod loader does, brings up the game's item database,
/// inventory panel and build menu, and plays a player's actions, one command a line.
/// </summary>
public sealed class Host : IDisposable
{
    public const string Usage = "usage: recipe RESULT MATERIAL... | piece TOOL PIECE MATERIAL... | spawn NAME | pickup ITEM | " +
                                "inventory | container ITEM... | click ITEM | rightclick ITEM | crafting | build TOOL | " +
                                "select NAME | markall | config SECTION KEY VALUE";

    public readonly UnlockAwarenessPlugin Plugin;
    public readonly ObjectDB Db;
    public readonly InventoryGui Gui;
    public readonly BuildUi Build;

    /// <summary>
    /// One ItemDrop per name; NewItem copies its shared data, so the material checks, which compare
    /// m_shared by reference, match every copy of a kind.
    /// </summary>
    private readonly Dictionary<string, ItemDrop> m_items = new Dictionary<string, ItemDrop>();
    private readonly Dictionary<string, Player> m_players = new Dictionary<string, Player>();
    /// <summary>
    /// Null while the inventory is open without a container.
    /// </summary>
    private Inventory m_container;
    /// <summary>
    /// "inventory", "crafting", "build", or null before any panel is opened; Entries, MarkAllButton
    /// and Print branch on it.
    /// </summary>
    private string m_panel;

    public Host()
    {
        // As the loader does: the plug-in is a component of its own GameObject, so Awake binds the
        // settings and patches the game before the game's objects come up.
        Plugin = new GameObject("BepInEx_Manager").AddComponent<UnlockAwarenessPlugin>();
        Db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        Gui = new GameObject("InventoryGui", typeof(RectTransform)).AddComponent<InventoryGui>();
        Build = new GameObject("BuildUi", typeof(RectTransform)).AddComponent<BuildUi>();
    }

    // Unloads the plug-in (OnDestroy unpatches) and takes the game down.
    public void Dispose()
    {
        Object.Destroy(Plugin.gameObject);
        // Each character spawned so far, plus the item database, inventory panel and build menu.
        foreach (Component part in m_players.Values.Concat<Component>(new Component[] { Db, Gui, Build }))
        {
            Object.Destroy(part.gameObject);
        }
    }

    /// <summary>
    /// Searches inactive children too, since the container grid stays hidden while no container is
    /// shown; First throws if no other grid exists.
    /// </summary>
    public InventoryGrid ContainerGrid => Gui.GetComponentsInChildren<InventoryGrid>(true).First(grid => grid != Gui.m_playerGrid);

    // The item of this name, made at its first mention.
    public ItemDrop Item(string name)
    {
        if (!m_items.TryGetValue(name, out ItemDrop item))
        {
            // Listing it in Db.m_items lets the player's learning pass scan this item's build
            // table.
            m_items[name] = item = new GameObject(name).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = name;
            Db.m_items.Add(item.gameObject);
        }
        return item;
    }

    /// <summary>
    /// A fresh ItemData each time, so every pickup takes its own slot.
    /// </summary>
    public ItemDrop.ItemData NewItem(string name) => new ItemDrop.ItemData { m_shared = Item(name).m_itemData.m_shared };

    public Recipe AddRecipe(string result, params string[] materials)
    {
        Recipe recipe = new Recipe { name = "Recipe_" + result, m_item = Item(result), m_resources = Requirements(materials) };
        Db.m_recipes.Add(recipe);
        return recipe;
    }

    // A piece that the tool's build table holds.
    public Piece AddPiece(string tool, string name, params string[] materials)
    {
        ItemDrop.ItemData.SharedData shared = Item(tool).m_itemData.m_shared;
        // The build table is made on the tool's first piece.
        if (shared.m_buildPieces == null) shared.m_buildPieces = new GameObject(tool + "_pieces").AddComponent<PieceTable>();
        Piece piece = new GameObject(name).AddComponent<Piece>();
        piece.m_name = name;
        piece.m_resources = Requirements(materials);
        shared.m_buildPieces.m_pieces.Add(piece.gameObject);
        return piece;
    }

    private Piece.Requirement[] Requirements(string[] materials) =>
        materials.Select(material => new Piece.Requirement { m_resItem = Item(material) }).ToArray();

    // The character becomes the local player and spawns; one met before keeps what it knows.
    public Player Spawn(string name)
    {
        if (!m_players.TryGetValue(name, out Player player))
            m_players[name] = player = new GameObject(name).AddComponent<Player>();
        // Switching characters leaves the previous one with its custom data, inventory and known
        // recipes.
        Player.m_localPlayer = player;
        player.OnSpawned();
        return player;
    }

    /// <summary>
    /// AddItem fires the player's change handler, which learns the item and then any recipe or
    /// piece whose materials are now all known. With all 32 slots taken the item is dropped
    /// silently.
    /// </summary>
    public void Pickup(string name) => Player.m_localPlayer.GetInventory().AddItem(NewItem(name));

    // Opens the inventory, with a container holding these items when any are given, and draws it.
    public void OpenInventory(params string[] containerItems)
    {
        m_panel = "inventory";
        m_container = null;
        if (containerItems.Length > 0)
        {
            // 4 by 2 gives 8 slots; a ninth item does not fit and is left out.
            m_container = new Inventory(4, 2);
            foreach (string name in containerItems)
            {
                m_container.AddItem(NewItem(name));
            }
        }
        Gui.Show(m_container);
    }

    // Clicks the item in the open container first, else in the inventory.
    public bool Click(string name, bool right)
    {
        ItemDrop.ItemData item = m_container?.GetAllItems().Find(i => i.m_shared.m_name == name);
        // The grid is chosen before the fallback below, so an item found only in the player's
        // inventory is clicked in the player's grid.
        InventoryGrid grid = item != null ? ContainerGrid : Gui.m_playerGrid;
        item ??= Player.m_localPlayer.GetInventory().GetAllItems().Find(i => i.m_shared.m_name == name);
        // Clicks act only while the inventory panel is open; false makes Command print the usage
        // line.
        if (item == null || m_panel != "inventory") return false;
        if (right) Gui.OnRightClickItem(grid, item);
        else Gui.OnSelectedItem(grid, item);
        return true;
    }

    public void OpenCrafting()
    {
        m_panel = "crafting";
        Gui.UpdateRecipeList();
    }

    // Takes the tool in hand and opens the build menu.
    public void OpenBuild(string tool)
    {
        m_panel = "build";
        Player.m_localPlayer.EquipItem(NewItem(tool));
        Build.OpenBuildMenu();
    }

    // The recipe rows, or the piece buttons, of the open panel.
    public Button[] Entries() => m_panel == "crafting"
        ? Gui.m_recipeListRoot.GetComponentsInChildren<Button>(false)
        : m_panel == "build"
            ? Build.GetComponentsInChildren<BuildUiPieceButton>(false).Select(piece => piece.GetComponent<Button>()).ToArray()
            : new Button[0];

    /// <summary>
    /// Searches inactive children too and matches the button by name prefix.
    /// </summary>
    public Button MarkAllButton() => (m_panel == "crafting" ? Gui.m_crafting.GetComponentsInChildren<Button>(true)
        : m_panel == "build" ? Build.GetComponentsInChildren<Button>(true) : new Button[0])
        .FirstOrDefault(button => button.gameObject.name.StartsWith("UnlockAwareness_MarkAll"));

    // The plug-in's mark shown on a row, piece button or slot: "!" or "?" with its colour, else "".
    public static string Mark(Component entry)
    {
        // Only active children count, so a hidden mark reads as no mark.
        Graphic mark = entry.GetComponentsInChildren<Graphic>(false)
            .FirstOrDefault(g => g.gameObject.name is "UnlockAwareness_Badge" or "UnlockAwareness_Unknown");
        // A text mark prints its own character, an image mark prints "!", each followed by its
        // colour.
        return mark == null ? "" : $"{(mark is TMP_Text text ? text.text : "!")} {mark.color}";
    }

    public void Run(TextReader input, TextWriter output)
    {
        for (string line; (line = input.ReadLine()) != null;)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A one-word line gives an empty argument array.
            if (words.Length > 0 && !Command(words[0], words[1..], output)) output.WriteLine(Usage);
        }
    }

    private bool Command(string verb, string[] args, TextWriter output)
    {
        // Read before the switch, so the spawn command itself is not held to it.
        bool spawned = Player.m_localPlayer != null;
        switch (verb)
        {
            // recipe, piece and config only set things up: they return without printing.
            case "recipe" when args.Length >= 2:
                AddRecipe(args[0], args[1..]);
                return true;
            case "piece" when args.Length >= 3:
                AddPiece(args[0], args[1], args[2..]);
                return true;
            case "config" when args.Length == 3:
                try
                {
                    // The indexer throws KeyNotFoundException for a setting the plug-in never
                    // bound; a value that fails to parse is only warned about, and the command
                    // still counts as done.
                    Plugin.Config[args[0], args[1]].SetSerializedValue(args[2]);
                    return true;
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
            case "spawn" when args.Length == 1:
                Spawn(args[0]);
                break;
            case "pickup" when args.Length == 1 && spawned:
                Pickup(args[0]);
                break;
            case "inventory" when args.Length == 0 && spawned:
            // "inventory" passes no arguments, so no container opens; "container" passes its
            // items.
            case "container" when args.Length >= 1 && spawned:
                OpenInventory(args);
                break;
            // The when clause guards both verbs.
            case "click" or "rightclick" when args.Length == 1 && spawned:
                if (!Click(args[0], verb == "rightclick")) return false;
                break;
            case "crafting" when args.Length == 0 && spawned:
                OpenCrafting();
                break;
            case "build" when args.Length == 1 && spawned:
                OpenBuild(args[0]);
                break;
            // Needs no spawned check: with no panel open Entries is empty, so the command fails.
            case "select" when args.Length == 1:
                Button entry = Entries().FirstOrDefault(button => button.gameObject.name == args[0]);
                if (entry == null) return false;
                entry.Click();
                break;
            // The button is looked up a second time to click it.
            case "markall" when args.Length == 0 && MarkAllButton() != null:
                MarkAllButton().Click();
                break;
            default:
                return false;
        }
        // Every path reaching here has a local player, since each panel can only be opened by a
        // spawned one.
        Print(output);
        return true;
    }

    // What the local player has recorded, and what the open panel shows, drawn once more.
    private void Print(TextWriter output)
    {
        // Redraws the grids first so each slot's m_used matches the current items.
        if (m_panel == "inventory") Gui.UpdateInventory();
        Player player = Player.m_localPlayer;
        output.WriteLine($"{player.gameObject.name}: " +
                         string.Join(", ", player.m_customData.Select(data => $"{data.Key} = {data.Value}")));
        if (m_panel == "inventory")
        {
            // Only active grids, so the container is listed only while one is shown.
            foreach (InventoryGrid grid in Gui.GetComponentsInChildren<InventoryGrid>(false))
            {
                output.WriteLine(grid == Gui.m_playerGrid ? "inventory:" : "container:");
                foreach (InventoryElement slot in grid.GetComponentsInChildren<InventoryElement>(false).Where(slot => slot.m_used))
                {
                    // Each used slot's item is looked up again by position in that grid's
                    // inventory.
                    output.WriteLine($"  {grid.GetInventory().GetItemAt(slot.Position.x, slot.Position.y).m_shared.m_name} {Mark(slot)}".TrimEnd());
                }
            }
            return;
        }
        // Nothing more to show before any panel has been opened.
        if (m_panel == null) return;
        output.WriteLine(m_panel + ":");
        foreach (Button entry in Entries())
        {
            output.WriteLine($"  {entry.gameObject.name} {Mark(entry)}".TrimEnd());
        }
        Button markAll = MarkAllButton();
        if (markAll != null)
            output.WriteLine($"  [{markAll.GetComponent<UITooltip>().m_text}] {(markAll.interactable ? "enabled" : "disabled")}");
    }
}
