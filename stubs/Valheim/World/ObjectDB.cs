// Stand-in for the game (ObjectDB): the database of item prefabs and status effects.
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();
    public List<StatusEffect> m_StatusEffects = new();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetItemPrefab(string name)
    {
        foreach (var item in m_items)
            if (item && item.name == name) return item;
        return null;
    }

    /// <summary>
    /// The item prefab of an item, found by its shared data (the same object, or one with the same
    /// item name, as copies of an item have).
    /// </summary>
    public bool TryGetItemPrefab(ItemDrop.ItemData.SharedData shared, out GameObject prefab)
    {
        prefab = null;
        if (shared == null) return false;
        foreach (var item in m_items)
        {
            var drop = item ? item.GetComponent<ItemDrop>() : null;
            var itemShared = drop ? drop.m_itemData?.m_shared : null;
            if (itemShared == null) continue;
            if (itemShared == shared)
            {
                prefab = item;
                return true;
            }
            if (!prefab && itemShared.m_name == shared.m_name) prefab = item;
        }
        return prefab;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (var se in m_StatusEffects)
            if (se && se.NameHash() == nameHash) return se;
        return null;
    }
}
