// Stand-in for the Zen library (item helpers): prefab look-ups, names and icons of items.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zen.Lib
{
    public static class ItemExtensions
    {
        private static readonly ConditionalWeakTable<ItemDrop.ItemData, string> TooltipExtras = new();

        public static string GetPrefabName(this GameObject gameObject) => Utils.GetPrefabName(gameObject.name);

        /// <summary>The name of the item's prefab: its drop prefab, else the item database entry sharing its data.</summary>
        public static string GetPrefabName(this ItemDrop.ItemData item)
        {
            GameObject prefab = GetPrefab(item);
            return prefab ? Utils.GetPrefabName(prefab.name) : null;
        }

        public static ItemDrop GetPrefabItemDrop(this ItemDrop.ItemData item)
        {
            GameObject prefab = GetPrefab(item);
            return prefab ? prefab.GetComponent<ItemDrop>() : null;
        }

        /// <summary>Extra text for the item's tooltip (kept beside the item, not in its saved data).</summary>
        public static void SetTooltipExtra(this ItemDrop.ItemData item, string text)
        {
            TooltipExtras.Remove(item);
            TooltipExtras.Add(item, text);
        }

        public static string GetName(this ItemDrop itemDrop) => itemDrop.m_itemData.GetName();

        public static Sprite GetIcon(this ItemDrop itemDrop) => itemDrop.m_itemData.GetIcon();

        public static bool ContainsItemByPrefab(this Inventory inventory, string prefabName) =>
            inventory.GetAllItems().Any(i => i.GetPrefabName() == prefabName);

        private static GameObject GetPrefab(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return null;
            }
            if (item.m_dropPrefab)
            {
                return item.m_dropPrefab;
            }
            return ObjectDB.instance && ObjectDB.instance.TryGetItemPrefab(item.m_shared, out GameObject prefab) ? prefab : null;
        }
    }
}
