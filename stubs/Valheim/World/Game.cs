// Stand-in for the game (Game): the running game session. It spawns the local player, logs out,
// and on the server links portals: every m_connectPortalsInterval seconds ConnectPortals drops
// links whose two tags no longer match and pairs each unlinked portal with a random unlinked
// portal of the same tag.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;

    public float m_connectPortalsInterval = 5f;

    private float m_connectPortalsTimer;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (!ZNet.instance || !ZNet.instance.IsServer() || ZDOMan.instance == null) return;
        m_connectPortalsTimer += Time.deltaTime;
        if (m_connectPortalsTimer < m_connectPortalsInterval) return;
        m_connectPortalsTimer = 0f;
        ConnectPortals();
    }

    /// <summary>Spawns the local player (the "Player" prefab) at the point.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        var prefab = ZNetScene.instance.GetPrefab("Player");
        var player = Instantiate(prefab, spawnPoint, Quaternion.identity).GetComponent<Player>();
        Player.m_localPlayer = player;
        player.OnSpawned();
        return player;
    }

    /// <summary>Leaves the world (GameHost.StopWorld tears it down afterwards).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Logout()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConnectPortals()
    {
        List<ZDO> portals = ZDOMan.instance.GetPortalList();
        // Check the links: a link to a portal that is gone or links elsewhere is dropped; while
        // the partner carries another tag than the portal, both ends are unlinked and the portal
        // is paired anew. (The tag comparison is this loop's condition, a backward brtrue, which
        // the IL that mods match expects; see DESIGN.md, IL shapes. The body writes Link out so
        // that it is too long for the short branch form brtrue.s.)
        foreach (ZDO zdo in portals)
        {
            ZDOID targetID = zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
            if (targetID.IsNone()) continue;
            ZDO target = ZDOMan.instance.GetZDO(targetID);
            string tag = zdo.GetString(ZDOVars.s_tag, "");
            if (target == null || target.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal) != zdo.m_uid)
            {
                Link(zdo, ZDOID.None);
                continue;
            }
            while (target != null && target.GetString(ZDOVars.s_tag, "") != tag)
            {
                target.SetOwner(ZDOMan.GetSessionID());
                target.SetConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
                ZDOMan.instance.ForceSendZDO(target.m_uid);
                zdo.SetOwner(ZDOMan.GetSessionID());
                zdo.SetConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
                ZDOMan.instance.ForceSendZDO(zdo.m_uid);
                target = FindRandomUnconnectedPortal(portals, zdo, tag);
                if (target == null) break;
                target.SetOwner(ZDOMan.GetSessionID());
                target.SetConnection(ZDOExtraData.ConnectionType.Portal, zdo.m_uid);
                ZDOMan.instance.ForceSendZDO(target.m_uid);
                zdo.SetOwner(ZDOMan.GetSessionID());
                zdo.SetConnection(ZDOExtraData.ConnectionType.Portal, target.m_uid);
                ZDOMan.instance.ForceSendZDO(zdo.m_uid);
            }
        }
        // Pair every unlinked portal with a random unlinked portal of the same tag.
        foreach (ZDO zdo in portals)
        {
            if (!zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone()) continue;
            string tag = zdo.GetString(ZDOVars.s_tag, "");
            ZDO partner = FindRandomUnconnectedPortal(portals, zdo, tag);
            if (partner == null) continue;
            Link(zdo, partner.m_uid);
            Link(partner, zdo.m_uid);
        }
    }

    /// <summary>A random portal of the list, other than skip, that has the tag and no link; null if none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ZDO FindRandomUnconnectedPortal(List<ZDO> portals, ZDO skip, string tag)
    {
        List<ZDO> candidates = new List<ZDO>();
        foreach (ZDO zdo in portals)
        {
            if (zdo.GetString(ZDOVars.s_tag, "") != tag) continue;
            if (zdo == skip) continue;
            if (!zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone()) continue;
            candidates.Add(zdo);
        }
        if (candidates.Count == 0) return null;
        return candidates[Random.Range(0, candidates.Count)];
    }

    /// <summary>Points the portal's link at the target (None unlinks it) and sends the change.</summary>
    private static void Link(ZDO zdo, ZDOID target)
    {
        zdo.SetOwner(ZDOMan.GetSessionID());
        zdo.SetConnection(ZDOExtraData.ConnectionType.Portal, target);
        ZDOMan.instance.ForceSendZDO(zdo.m_uid);
    }

}
