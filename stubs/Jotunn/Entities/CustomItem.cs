// Stand-in for Jotunn (CustomItem): a new item made by cloning one of the game's item prefabs into
// an inactive prefab of its own name, with the config applied to its shared item data.
using BepInEx.Logging;
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomItem
    {
        private static readonly ManualLogSource Log = new(Main.ModName);

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject basePrefab = FindItemPrefab(basePrefabName);
            if (!basePrefab)
            {
                Log.LogError($"Could not create item {name}: base prefab {basePrefabName} not found");
                return;
            }

            ItemPrefab = ClonePrefab(basePrefab, name);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            if (ItemDrop)
            {
                (itemConfig ?? new ItemConfig()).Apply(ItemDrop.m_itemData.m_shared);
                ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            }
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }

        internal bool IsValid() => ItemPrefab && ItemDrop;

        private static GameObject FindItemPrefab(string name)
        {
            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
            if (!prefab && ZNetScene.instance)
            {
                prefab = ZNetScene.instance.GetPrefab(name);
            }
            return prefab;
        }

        /// <summary>
        /// Instantiates under an inactive holder, so none of the clone's components wake up, then
        /// leaves it as an inactive root object: a prefab.
        /// </summary>
        private static GameObject ClonePrefab(GameObject basePrefab, string name)
        {
            var holder = new GameObject("JotunnPrefabHolder");
            holder.SetActive(false);
            GameObject clone = Object.Instantiate(basePrefab, holder.transform);
            clone.SetActive(false);
            clone.transform.SetParent(null);
            Object.Destroy(holder);
            clone.name = name;
            return clone;
        }
    }
}
