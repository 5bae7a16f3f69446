// Stand-in for the game (Inventory): a grid of slots (width x height) holding item stacks. Added
// items fill up stacks of the same item first (up to its max stack size), then take the first
// free slot, row by row.
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new();

    public Inventory(string name, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (var item in m_inventory)
            if (item.m_gridPos.x == x && item.m_gridPos.y == y) return item;
        return null;
    }

    public int NrOfItems() => m_inventory.Count;

    public bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public bool HaveItem(string name)
    {
        foreach (var item in m_inventory)
            if (item.m_shared.m_name == name) return true;
        return false;
    }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (var item in m_inventory)
            if (item.m_shared.m_name == name) count += item.m_stack;
        return count;
    }

    /// <summary>Whether the whole stack fits (on stacks of the same item and in free slots).</summary>
    public bool CanAddItem(ItemDrop.ItemData item)
    {
        int room = (m_width * m_height - m_inventory.Count) * Mathf.Max(1, item.m_shared.m_maxStackSize);
        foreach (var stack in m_inventory)
            if (CanStack(stack, item)) room += stack.m_shared.m_maxStackSize - stack.m_stack;
        return room >= item.m_stack;
    }

    /// <summary>Adds the item (its stack may merge into stacks already here); false when it doesn't fit.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_stack <= 0 || !CanAddItem(item)) return false;
        foreach (var stack in m_inventory)
        {
            if (item.m_stack == 0) return true;
            if (!CanStack(stack, item)) continue;
            int moved = Mathf.Min(stack.m_shared.m_maxStackSize - stack.m_stack, item.m_stack);
            stack.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack == 0) return true;
        int max = Mathf.Max(1, item.m_shared.m_maxStackSize);
        while (item.m_stack > max)
        {
            var part = item.Clone();
            part.m_stack = max;
            item.m_stack -= max;
            AddItemToFreeSlot(part);
        }
        AddItemToFreeSlot(item);
        return true;
    }

    /// <summary>Adds amount of the prefab's item; the added item comes out (null when it doesn't fit).</summary>
    public bool TryAddItem(GameObject prefab, int amount, out ItemDrop.ItemData item)
    {
        item = null;
        var drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
        if (!drop || amount <= 0) return false;
        var added = drop.m_itemData.Clone();
        added.m_dropPrefab = prefab;
        added.m_stack = amount;
        if (!AddItem(added)) return false;
        item = ContainsItem(added) ? added : FindStackOf(added);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    /// <summary>Takes one from the item's stack; the item goes when its stack is used up.</summary>
    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    /// <summary>Takes amount of the named item from its stacks.</summary>
    public void RemoveItem(string name, int amount)
    {
        foreach (var item in m_inventory.ToArray())
        {
            if (amount <= 0) return;
            if (item.m_shared.m_name != name) continue;
            int taken = Mathf.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
    }

    /// <summary>Moves every item of the other inventory that fits here (as into a tombstone).</summary>
    public void MoveAll(Inventory fromInventory)
    {
        foreach (var item in fromInventory.m_inventory.ToArray())
            if (AddItem(item)) fromInventory.m_inventory.Remove(item);
    }

    private static bool CanStack(ItemDrop.ItemData stack, ItemDrop.ItemData item)
    {
        if (stack == item || stack.m_shared.m_name != item.m_shared.m_name) return false;
        if (stack.m_stack >= stack.m_shared.m_maxStackSize) return false;
        if (stack.m_customData.Count != item.m_customData.Count) return false;
        foreach (var pair in item.m_customData)
            if (!stack.m_customData.TryGetValue(pair.Key, out var value) || value != pair.Value) return false;
        return true;
    }

    private ItemDrop.ItemData FindStackOf(ItemDrop.ItemData item)
    {
        foreach (var stack in m_inventory)
            if (stack.m_shared.m_name == item.m_shared.m_name) return stack;
        return null;
    }

    internal void AddItemToFreeSlot(ItemDrop.ItemData item)
    {
        for (int y = 0; y < m_height; y++)
        for (int x = 0; x < m_width; x++)
        {
            if (GetItemAt(x, y) != null) continue;
            item.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(item);
            return;
        }
    }
}
