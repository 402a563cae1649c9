// Stand-in for the game's player: what a character knows, its custom data, its inventory and the tool
// it holds, and how it learns. Not the game: no body, movement or skills.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    // Saved with the character.
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    // Names of the known recipes (by their item) and pieces, and of the known materials.
    private HashSet<string> m_knownRecipes = new HashSet<string>();
    private HashSet<string> m_knownMaterial = new HashSet<string>();
    private Inventory m_inventory = new Inventory(8, 4);
    private ItemDrop.ItemData m_rightItem;

    private void Awake()
    {
        m_inventory.m_onChanged = OnInventoryChanged;
    }

    public Inventory GetInventory() => m_inventory;

    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);

    public bool IsKnownMaterial(string name) => m_knownMaterial.Contains(name);

    // Raised once the character is in the world; the stand-in has nothing to set up then.
    public void OnSpawned()
    {
    }

    public void EquipItem(ItemDrop.ItemData item) => m_rightItem = item;

    // The build table of the tool in hand, or null.
    public PieceTable GetBuildTool() => m_rightItem?.m_shared.m_buildPieces;

    private void AddKnownRecipe(Recipe recipe)
    {
        m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
    }

    // AddKnownPiece and AddKnownItem are public, as in the publicized game assembly that the plug-in,
    // which names them with nameof, is built against.
    public void AddKnownPiece(Piece piece)
    {
        m_knownRecipes.Add(piece.m_name);
    }

    public void AddKnownItem(ItemDrop.ItemData item)
    {
        m_knownMaterial.Add(item.m_shared.m_name);
    }

    // Every item that enters the inventory is learned, then what it unlocks.
    private void OnInventoryChanged()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems())
        {
            AddKnownItem(item);
        }
        UpdateKnownRecipesList();
    }

    // Learns each recipe, and each piece of the build tables of the item database, whose materials are
    // all known.
    private void UpdateKnownRecipesList()
    {
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (!IsRecipeKnown(recipe.m_item.m_itemData.m_shared.m_name) && KnowsAll(recipe.m_resources))
                AddKnownRecipe(recipe);
        }
        foreach (GameObject item in ObjectDB.instance.m_items)
        {
            PieceTable table = item.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            if (table == null) continue;
            foreach (GameObject pieceObject in table.m_pieces)
            {
                Piece piece = pieceObject.GetComponent<Piece>();
                if (!IsRecipeKnown(piece.m_name) && KnowsAll(piece.m_resources)) AddKnownPiece(piece);
            }
        }
    }

    private bool KnowsAll(Piece.Requirement[] resources) =>
        Array.TrueForAll(resources, resource => IsKnownMaterial(resource.m_resItem.m_itemData.m_shared.m_name));
}
