// Stand-in for the game (ZNetScene): the registry of networked prefabs (looked up by name or name
// hash) and of the live instances that show ZDOs.
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new();

    private readonly Dictionary<ZDO, ZNetView> m_instances = new();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name)
    {
        foreach (var prefab in m_prefabs)
            if (prefab && prefab.name == name) return prefab;
        return null;
    }

    public GameObject GetPrefab(int hash)
    {
        foreach (var prefab in m_prefabs)
            if (prefab && prefab.name.GetStableHashCode() == hash) return prefab;
        return null;
    }

    /// <summary>The live object that shows the ZDO with this id, or null.</summary>
    public GameObject FindInstance(ZDOID id)
    {
        var zdo = ZDOMan.instance?.GetZDO(id);
        return zdo != null && m_instances.TryGetValue(zdo, out var view) && view ? view.gameObject : null;
    }

    /// <summary>Removes a networked object from the world: its ZDO and the object itself.</summary>
    public void Destroy(GameObject go)
    {
        var view = go.GetComponent<ZNetView>();
        if (view && view.GetZDO() != null)
        {
            m_instances.Remove(view.GetZDO());
            ZDOMan.instance?.DestroyZDO(view.GetZDO());
        }
        Object.Destroy(go);
    }

    internal void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo] = view;

    internal void RemoveInstance(ZDO zdo) => m_instances.Remove(zdo);
}
