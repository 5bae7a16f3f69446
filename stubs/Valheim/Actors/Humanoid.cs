// Stand-in for the game (Humanoid): a character with an inventory, hands that hold (or hide) items
// and a visible outfit (VisEquipment). Using an item from the hotbar on what the humanoid looks at
// hands it to that object; otherwise food and potions are consumed; anything else can't be used.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : Character
{
    public EffectList m_consumeItemEffects = new();

    public VisEquipment m_visEquipment;

    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_hiddenRightItem;
    public ItemDrop.ItemData m_hiddenLeftItem;

    protected Inventory m_inventory = new("Inventory", 8, 4);

    protected override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
        if (!m_visEquipment) m_visEquipment = gameObject.AddComponent<VisEquipment>();
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>
    /// Uses an item. From the hotbar (not fromInventoryGui) an Interactable the humanoid looks at
    /// gets the item first. Then food and potions are consumed; anything else can't be used.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        inventory ??= m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return;
        var hover = GetHoverObject();
        if (!fromInventoryGui && hover)
        {
            var interactable = FindInParents<Interactable>(hover);
            if (interactable != null && interactable.UseItem(this, item)) return;
        }
        if (IsConsumable(item))
        {
            ConsumeItem(inventory, item);
            return;
        }
        Message(MessageHud.MessageType.Center, "$msg_cantuseitem");
    }

    /// <summary>What the humanoid looks at (the player's m_hovering).</summary>
    internal virtual GameObject GetHoverObject() => null;

    private static bool IsConsumable(ItemDrop.ItemData item)
    {
        var shared = item.m_shared;
        return shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable || shared.m_food > 0f ||
               shared.m_foodStamina > 0f || shared.m_foodEitr > 0f || shared.m_consumeStatusEffect;
    }

    /// <summary>Eats the food and takes its effect; one is used up when that worked.</summary>
    private void ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        var shared = item.m_shared;
        bool isFood = shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f;
        if (isFood && !(this is Player player && player.EatFood(item))) return;
        if (shared.m_consumeStatusEffect) m_seman.AddStatusEffect(shared.m_consumeStatusEffect, true);
        inventory.RemoveOneItem(item);
        m_consumeItemEffects.Create(transform.position, Quaternion.identity);
        m_zanim.SetTrigger("eat");
    }

    internal static T FindInParents<T>(GameObject go) where T : class
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var found = t.gameObject.GetComponent<T>();
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>Drops amount of the item (from the top of its stack) in front of the humanoid.</summary>
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        inventory ??= m_inventory;
        if (amount <= 0 || item == null || !item.m_dropPrefab || !inventory.ContainsItem(item)) return false;
        if (item.m_equipped) UnequipItem(item);
        var dropped = item;
        if (amount < item.m_stack)
        {
            dropped = item.Clone();
            dropped.m_stack = amount;
            item.m_stack -= amount;
        }
        else
        {
            amount = item.m_stack;
            inventory.RemoveItem(item);
        }
        ItemDrop.DropItem(dropped, amount, transform.position + transform.forward + transform.up, transform.rotation);
        Message(MessageHud.MessageType.TopLeft, "$msg_dropped " + item.m_shared.m_name, amount, item.GetIcon());
        return true;
    }

    /// <summary>Puts the hand items away (they stay equipped as hidden items).</summary>
    public void HideHandItems(bool onlyRightHand = false, bool animation = true)
    {
        if (m_rightItem != null)
        {
            m_hiddenRightItem = m_rightItem;
            m_rightItem = null;
        }
        if (!onlyRightHand && m_leftItem != null)
        {
            m_hiddenLeftItem = m_leftItem;
            m_leftItem = null;
        }
        SetupVisEquipment(m_visEquipment, false);
    }

    /// <summary>False when any carried item may not pass through a portal.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsTeleportable()
    {
        foreach (var item in m_inventory.GetAllItems())
            if (!item.m_shared.m_teleportable) return false;
        return true;
    }

    /// <summary>Shows the item in the hand for the given seconds (as while eating it); nothing is drawn.</summary>
    public void SetUseHandVisual(GameObject prefab, float time)
    {
    }

    /// <summary>Dresses the outfit in the items now held (nothing is drawn).</summary>
    public void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
    }

    /// <summary>Tells that the item was taken (into the inventory).</summary>
    public void ShowRemovedMessage(ItemDrop.ItemData item, int amount = 1)
    {
        if (item == null) return;
        Message(MessageHud.MessageType.TopLeft, "$msg_removed " + item.m_shared.m_name, amount, item.GetIcon());
    }

    public void UnequipAllItems()
    {
        UnequipItem(m_rightItem);
        UnequipItem(m_leftItem);
        UnequipItem(m_hiddenRightItem);
        UnequipItem(m_hiddenLeftItem);
        foreach (var item in m_inventory.GetAllItems()) item.m_equipped = false;
    }

    private void UnequipItem(ItemDrop.ItemData item)
    {
        if (item == null) return;
        item.m_equipped = false;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_hiddenRightItem == item) m_hiddenRightItem = null;
        if (m_hiddenLeftItem == item) m_hiddenLeftItem = null;
        SetupVisEquipment(m_visEquipment, false);
    }
}
