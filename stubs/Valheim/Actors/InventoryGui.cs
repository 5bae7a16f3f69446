// Stand-in for the game (InventoryGui, InventoryGrid, InventoryElement, UITooltip): the inventory
// screen. While it is shown it redraws the player's grid every frame: one element per item with
// its slot, its stack count (shown for stackable items) and its tooltip. Clicking an item selects
// (picks up / puts down) or splits it; right-clicking uses it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public InventoryGrid m_playerGrid;
    /// <summary>The item picked up with the mouse, if any.</summary>
    public ItemDrop.ItemData m_dragItem;

    private bool m_visible;

    private void Awake()
    {
        instance = this;
        var grid = new GameObject("PlayerGrid");
        grid.transform.SetParent(transform);
        m_playerGrid = grid.AddComponent<InventoryGrid>();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (m_visible && Player.m_localPlayer) UpdateInventory(Player.m_localPlayer);
    }

    public void Show()
    {
        m_visible = true;
        if (Player.m_localPlayer) UpdateInventory(Player.m_localPlayer);
    }

    public void Hide()
    {
        m_visible = false;
        m_dragItem = null;
    }

    public bool IsVisible() => m_visible;

    /// <summary>Redraws the player's grid.</summary>
    public void UpdateInventory(Player player)
    {
        m_playerGrid.m_inventory = player.GetInventory();
        m_playerGrid.UpdateGui(player, m_dragItem);
    }

    /// <summary>
    /// A click on a slot of the grid: Select picks the item up, or puts the held item down there
    /// (swapping with what lies there); Split moves half of a stack to a free slot.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        var inventory = grid.m_inventory;
        switch (mod)
        {
            case InventoryGrid.Modifier.Split:
                if (item == null || item.m_stack <= 1 || !inventory.HaveEmptySlot()) return;
                var half = item.Clone();
                half.m_stack = item.m_stack / 2;
                item.m_stack -= half.m_stack;
                inventory.AddItemToFreeSlot(half);
                return;
            default:
                if (m_dragItem == null)
                {
                    m_dragItem = item;
                    return;
                }
                if (item != null && item != m_dragItem) item.m_gridPos = m_dragItem.m_gridPos;
                m_dragItem.m_gridPos = pos;
                m_dragItem = null;
                return;
        }
    }

    /// <summary>A right click on an item uses it.</summary>
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        if (item != null && Player.m_localPlayer) Player.m_localPlayer.UseItem(grid.m_inventory, item, true);
    }
}

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
        Select,
        Split,
    }

    public Inventory m_inventory;
    public List<InventoryElement> m_elements = new();

    /// <summary>One element per item: its slot, its stack count and its tooltip.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        var items = m_inventory != null ? m_inventory.GetAllItems() : new List<ItemDrop.ItemData>();
        while (m_elements.Count > items.Count)
        {
            Destroy(m_elements[m_elements.Count - 1].m_go);
            m_elements.RemoveAt(m_elements.Count - 1);
        }
        while (m_elements.Count < items.Count)
        {
            var go = new GameObject("Element");
            go.transform.SetParent(transform);
            m_elements.Add(new InventoryElement { m_go = go, m_amount = go.AddComponent<TMP_Text>() });
        }
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var element = m_elements[i];
            element.m_pos = item.m_gridPos;
            element.m_amount.text = item.m_stack.ToString();
            element.m_amount.enabled = item.m_shared.m_maxStackSize > 1;
            CreateItemTooltip(item, element.m_tooltip);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip)
    {
        tooltip.m_text = item.GetTooltip();
    }
}

/// <summary>One slot shown in an inventory grid.</summary>
public class InventoryElement
{
    public GameObject m_go;
    public Vector2i m_pos;
    public TMP_Text m_amount;
    public UITooltip m_tooltip = new();
}

/// <summary>The tooltip of a UI element: its text.</summary>
public class UITooltip
{
    public string m_text = string.Empty;
}
