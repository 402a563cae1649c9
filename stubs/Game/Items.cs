// Stand-in for the game the plug-in patches: its items, recipes, build pieces, item database and
// inventories, with the names and fields the plug-in uses. Not the game: no world, no stacks, no weight.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        // Shared by every item of one kind.
        public SharedData m_shared = new SharedData();
        public Vector2i m_gridPos;

        public class SharedData
        {
            public string m_name;
            // The pieces a tool builds; null for items that are no build tool.
            public PieceTable m_buildPieces;
        }
    }
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public Requirement[] m_resources = new Requirement[0];

    public class Requirement
    {
        public ItemDrop m_resItem;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    // Filled when the build menu opens: the pieces of this table the player knows.
    public List<Piece> m_availablePieces = new List<Piece>();
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<Recipe> m_recipes = new List<Recipe>();
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width, m_height;

    public Action m_onChanged;

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public int GetWidth() => m_width;

    public int GetHeight() => m_height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(item => item.m_gridPos.x == x && item.m_gridPos.y == y);

    // Puts the item into the first free slot, row by row; false when every slot is taken.
    public bool AddItem(ItemDrop.ItemData item)
    {
        for (int slot = 0; slot < m_width * m_height; slot++)
        {
            if (GetItemAt(slot % m_width, slot / m_width) != null) continue;
            item.m_gridPos = new Vector2i(slot % m_width, slot / m_width);
            m_inventory.Add(item);
            m_onChanged?.Invoke();
            return true;
        }
        return false;
    }

    public void RemoveItem(ItemDrop.ItemData item)
    {
        if (m_inventory.Remove(item)) m_onChanged?.Invoke();
    }
}
