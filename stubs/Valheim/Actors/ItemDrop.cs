// Stand-in for the game (ItemDrop, ItemDrop.ItemData): an item lying in the world, and the data of
// one item stack (its shared item definition, stack size, slot, custom data). The item prefabs in
// ObjectDB carry an ItemDrop whose m_itemData describes the item.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            Material,
            Consumable,
            Misc,
        }

        /// <summary>The definition every stack of the item shares.</summary>
        [Serializable]
        public class SharedData
        {
            public string m_name = string.Empty;
            public string m_description = string.Empty;
            public Sprite[] m_icons = Array.Empty<Sprite>();
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public bool m_teleportable = true;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodEatAnimTime = 1f;
            public StatusEffect m_consumeStatusEffect;
        }

        public SharedData m_shared = new();
        public int m_stack = 1;
        public Vector2i m_gridPos;
        public bool m_equipped;
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new();

        /// <summary>A copy with its own custom data; the shared data stays shared.</summary>
        public ItemData Clone()
        {
            var clone = (ItemData)MemberwiseClone();
            clone.m_customData = new Dictionary<string, string>(m_customData);
            return clone;
        }

        public string GetName() => m_shared.m_name;

        public Sprite GetIcon() => m_shared.m_icons != null && m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;

        public string GetTooltip() => GetTooltip(-1);

        /// <summary>
        /// The tooltip text (not yet localized): description, whether it may be teleported and the
        /// weight of the stack (or of stackOverride items when that is 0 or more).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTooltip(int stackOverride)
        {
            int stack = stackOverride >= 0 ? stackOverride : m_stack;
            var text = m_shared.m_description;
            if (!m_shared.m_teleportable) text += "\n$item_noteleport";
            text += $"\n$item_weight: <color=orange>{m_shared.m_weight * stack:0.0}</color>";
            return text;
        }
    }

    public ItemData m_itemData = new();
    /// <summary>Whether a player walking by picks it up by itself.</summary>
    public bool m_autoPickup = true;

    private void Awake()
    {
        if (m_itemData != null && !m_itemData.m_dropPrefab && ZNetScene.instance)
            m_itemData.m_dropPrefab = ZNetScene.instance.GetPrefab(Utils.GetPrefabName(gameObject.name));
    }

    /// <summary>The item's name (and stack size) and the pick-up prompt.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        var text = m_itemData.m_shared.m_name;
        if (m_itemData.m_stack > 1) text += " x" + m_itemData.m_stack;
        return Localization.instance.Localize(text + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup");
    }

    /// <summary>Puts a copy of the item, amount of it, into the world as its drop prefab.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        return drop;
    }
}
