// Stand-in for the game (ZNetView): ties a world object to its ZDO. An instance that wakes up in a
// running world creates its ZDO there (prefab hash of its prefab name, its position, owned by this
// peer); prefabs and objects outside a world have none.
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        if (ZDOMan.instance == null || m_zdo != null) return;
        var prefabHash = Utils.GetPrefabName(gameObject.name).GetStableHashCode();
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, prefabHash);
        m_zdo.SetRotation(transform.rotation);
        if (ZNetScene.instance) ZNetScene.instance.AddInstance(m_zdo, this);
    }

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance) ZNetScene.instance.RemoveInstance(m_zdo);
    }

    public ZDO GetZDO() => m_zdo;

    public bool IsValid() => m_zdo != null && m_zdo.IsValid();

    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
}
