// Stand-in for Jotunn (ItemManager): registers custom items in the game's item database and prefab
// list, now if the game has booted, and again into the new ones after each boot.
using System.Collections.Generic;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class ItemManager
    {
        private static ItemManager _instance;
        private readonly List<CustomItem> _items = new();

        public static ItemManager Instance => _instance ??= new ItemManager();

        public bool AddItem(CustomItem customItem)
        {
            if (customItem == null || !customItem.IsValid())
            {
                return false;
            }
            // A new item of the same name replaces the older one (a mod registering again after a boot).
            _items.RemoveAll(i => i.ItemPrefab.name == customItem.ItemPrefab.name);
            _items.Add(customItem);
            Register(customItem);
            return true;
        }

        internal void RegisterAll()
        {
            _items.RemoveAll(i => !i.IsValid());
            foreach (CustomItem item in _items)
            {
                Register(item);
            }
        }

        private static void Register(CustomItem item)
        {
            if (!ObjectDB.instance || !ZNetScene.instance)
            {
                return;
            }
            GameObject prefab = item.ItemPrefab;
            Replace(ObjectDB.instance.m_items, prefab);
            Replace(ZNetScene.instance.m_prefabs, prefab);
        }

        private static void Replace(List<GameObject> prefabs, GameObject prefab)
        {
            prefabs.RemoveAll(p => p != prefab && (!p || p.name == prefab.name));
            if (!prefabs.Contains(prefab))
            {
                prefabs.Add(prefab);
            }
        }
    }
}
