// Stand-in for the game's inventory panel: the player's and a container's grids of slots, the crafting
// list and the Repair button, with the names and fields the plug-in reads and the calls it patches. Not
// the game: nothing is drawn, and crafting, repairing and dragging are left out.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITooltip : MonoBehaviour
{
    public string m_text = "";
    public string m_topic = "";
    public GameObject m_tooltipPrefab;
}

// Marks a control as bound to a gamepad button.
public class UIGamePad : MonoBehaviour
{
}

// Takes pointer input for a control.
public class UIInputHandler : MonoBehaviour
{
}

internal static class GameUi
{
    // A child with a RectTransform and one component, as the game's panels are made of.
    internal static T Make<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(T));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>();
    }
}

// One slot of a grid.
public class InventoryElement : MonoBehaviour
{
    public bool m_used;
    public TMP_Text m_amount;

    public Vector2i Position { get; set; }
}

public class InventoryGrid : MonoBehaviour
{
    private List<InventoryElement> m_elements = new List<InventoryElement>();
    private Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;

    public void UpdateInventory(Inventory inventory)
    {
        m_inventory = inventory;
        UpdateGui();
    }

    // Draws the inventory: one element per slot, made once for the inventory's size and kept.
    private void UpdateGui()
    {
        int width = m_inventory.GetWidth(), slots = width * m_inventory.GetHeight();
        if (m_elements.Count != slots)
        {
            m_elements.ForEach(Object.Destroy);
            m_elements.Clear();
            for (int slot = 0; slot < slots; slot++)
            {
                InventoryElement element = GameUi.Make<InventoryElement>("slot", transform);
                element.Position = new Vector2i(slot % width, slot / width);
                element.m_amount = GameUi.Make<TextMeshProUGUI>("amount", element.transform);
                m_elements.Add(element);
            }
        }
        foreach (InventoryElement element in m_elements)
        {
            element.m_used = m_inventory.GetItemAt(element.Position.x, element.Position.y) != null;
        }
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public InventoryGrid m_playerGrid;
    public RectTransform m_recipeListRoot;
    public RectTransform m_crafting;
    public Button m_repairButton;

    private InventoryGrid m_containerGrid;
    private Inventory m_currentContainer;

    private void Awake()
    {
        m_playerGrid = GameUi.Make<InventoryGrid>("PlayerGrid", transform);
        m_containerGrid = GameUi.Make<InventoryGrid>("ContainerGrid", transform);
        m_containerGrid.gameObject.SetActive(false);
        m_crafting = GameUi.Make<RectTransform>("Crafting", transform);
        m_recipeListRoot = GameUi.Make<RectTransform>("RecipeList", m_crafting);
        GameUi.Make<Image>("RepairSimple", m_crafting).rectTransform.sizeDelta = new Vector2(220f, 64f);
        m_repairButton = GameUi.Make<Button>("Repair", m_crafting);
        ((RectTransform)m_repairButton.transform).sizeDelta = new Vector2(48f, 48f);
        m_repairButton.gameObject.AddComponent<UIGamePad>();
        GameObject tooltipPrefab = new GameObject("Tooltip");
        tooltipPrefab.SetActive(false);
        m_repairButton.gameObject.AddComponent<UITooltip>().m_tooltipPrefab = tooltipPrefab;
        GameUi.Make<Image>("Image", m_repairButton.transform);
        GameUi.Make<Image>("Glow", m_repairButton.transform);
        GameUi.Make<Image>("gamepad_hint", m_repairButton.transform);
        // The game's "!" art, a blank placeholder here.
        Sprite.Create(new Texture2D(16, 32, TextureFormat.RGBA32, false), new Rect(0f, 0f, 16f, 32f),
            new Vector2(0.5f, 0.5f)).name = "exclamation_mark";
        instance = this;
    }

    // Opens the panel, with the grid of a container when one is given.
    public void Show(Inventory container)
    {
        m_currentContainer = container;
        m_containerGrid.gameObject.SetActive(container != null);
    }

    // One frame of the open panel: its grids are drawn.
    public void UpdateInventory()
    {
        m_playerGrid.UpdateInventory(Player.m_localPlayer.GetInventory());
        if (m_currentContainer != null) m_containerGrid.UpdateInventory(m_currentContainer);
    }

    // A click on an item: taken from the container into the player's inventory; in the player's own grid
    // it only selects the item, which the stand-in has no use for.
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item)
    {
        if (grid == m_containerGrid && Player.m_localPlayer.GetInventory().AddItem(item))
            m_currentContainer.RemoveItem(item);
    }

    // A right-click uses an item of the player's: a tool is taken in hand.
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item)
    {
        if (grid == m_playerGrid) Player.m_localPlayer.EquipItem(item);
    }

    // Lists every recipe the local player knows.
    public void UpdateRecipeList()
    {
        while (m_recipeListRoot.childCount > 0)
        {
            Destroy(m_recipeListRoot.GetChild(0).gameObject);
        }
        Player player = Player.m_localPlayer;
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (player.IsRecipeKnown(recipe.m_item.m_itemData.m_shared.m_name))
                AddRecipeToList(player, recipe, null, HasMaterials(player, recipe));
        }
    }

    private static bool HasMaterials(Player player, Recipe recipe) => System.Array.TrueForAll(recipe.m_resources,
        resource => player.GetInventory().GetAllItems().Exists(item => item.m_shared == resource.m_resItem.m_itemData.m_shared));

    // A row named after the recipe's item, with its icon greyed while the materials are missing.
    private void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        Button row = GameUi.Make<Button>(recipe.m_item.m_itemData.m_shared.m_name, m_recipeListRoot);
        GameUi.Make<Image>("icon", row.transform).color = canCraft ? new Color(1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f);
        row.onClick.AddListener(() => OnSelectedRecipe(row.gameObject));
    }

    // The game shows the recipe's requirements here; the stand-in has no such panel.
    private void OnSelectedRecipe(GameObject button)
    {
    }
}
