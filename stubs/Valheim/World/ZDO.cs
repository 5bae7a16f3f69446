// Stand-in for the game (ZDO, ZDOID, ZDOVars, ZDOExtraData, ZDOMan): the networked data objects
// that hold each world object's position, prefab, owner, values and connections. One process is
// server and only peer, so ZDOMan simply keeps every ZDO in memory.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Id of a ZDO: the creating peer and a running number.</summary>
public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;

    public readonly long UserID;
    public readonly uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone() => UserID == 0 && ID == 0;

    public static bool operator ==(ZDOID a, ZDOID b) => a.UserID == b.UserID && a.ID == b.ID;
    public static bool operator !=(ZDOID a, ZDOID b) => !(a == b);
    public bool Equals(ZDOID other) => this == other;
    public override bool Equals(object obj) => obj is ZDOID other && this == other;
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID * 397;
    public override string ToString() => $"{UserID}:{ID}";
}

/// <summary>Hash keys of the values the game stores on ZDOs.</summary>
public static class ZDOVars
{
    public static readonly int s_tag = "tag".GetStableHashCode();
    public static readonly int s_tagauthor = "tagauthor".GetStableHashCode();
    public static readonly int s_location = "location".GetStableHashCode();
    public static readonly int s_text = "text".GetStableHashCode();
    public static readonly int s_emote = "emote".GetStableHashCode();
}

public static class ZDOExtraData
{
    public enum ConnectionType : byte
    {
        Portal,
    }
}

public class ZDO
{
    public ZDOID m_uid;

    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private int m_prefab;
    private long m_owner;
    private bool m_valid = true;
    private readonly Dictionary<int, string> m_strings = new();
    private readonly Dictionary<int, int> m_ints = new();
    private readonly Dictionary<int, long> m_longs = new();
    private readonly Dictionary<int, double> m_doubles = new();
    private readonly Dictionary<ZDOExtraData.ConnectionType, ZDOID> m_connections = new();

    public ZDO(ZDOID uid, Vector3 position, int prefab)
    {
        m_uid = uid;
        m_position = position;
        m_prefab = prefab;
    }

    /// <summary>False once the ZDO was destroyed.</summary>
    public bool IsValid() => m_valid;

    internal void Invalidate() => m_valid = false;

    public Vector3 GetPosition() => m_position;
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rotation) => m_rotation = rotation;
    public int GetPrefab() => m_prefab;

    public void SetOwner(long owner) => m_owner = owner;
    public bool HasOwner() => m_owner != 0;
    public bool IsOwner() => m_owner != 0 && m_owner == ZDOMan.GetSessionID();

    public string GetString(int hash, string defaultValue = "") =>
        m_strings.TryGetValue(hash, out var value) ? value : defaultValue;

    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out var value) ? value : defaultValue;

    public double GetDouble(int hash, double defaultValue = 0) =>
        m_doubles.TryGetValue(hash, out var value) ? value : defaultValue;

    public void Set(int hash, string value) => m_strings[hash] = value ?? string.Empty;
    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(int hash, double value) => m_doubles[hash] = value;

    public ZDOID GetConnectionZDOID(ZDOExtraData.ConnectionType type) =>
        m_connections.TryGetValue(type, out var id) ? id : ZDOID.None;

    public void SetConnection(ZDOExtraData.ConnectionType type, ZDOID target)
    {
        if (target.IsNone()) m_connections.Remove(type);
        else m_connections[type] = target;
    }

    /// <summary>Like SetConnection, but leaves the ZDO untouched when the link is already that one.</summary>
    public void UpdateConnection(ZDOExtraData.ConnectionType type, ZDOID target)
    {
        if (GetConnectionZDOID(type) != target) SetConnection(type, target);
    }
}

public class ZDOMan
{
    public static ZDOMan instance;

    /// <summary>This peer's id; set by GameHost.StartWorld.</summary>
    internal static long s_sessionID;

    private readonly List<ZDO> m_objects = new();
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new();
    private uint m_nextUid = 1;

    public ZDOMan()
    {
        instance = this;
    }

    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(new ZDOID(s_sessionID, m_nextUid++), position, prefabHash);
        zdo.SetOwner(s_sessionID);
        m_objects.Add(zdo);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        if (id.IsNone()) return null;
        return m_objectsByID.TryGetValue(id, out var zdo) ? zdo : null;
    }

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null || !m_objectsByID.Remove(zdo.m_uid)) return;
        m_objects.Remove(zdo);
        zdo.Invalidate();
    }

    /// <summary>The ZDOs of every portal in the world, loaded or not, in creation order.</summary>
    public List<ZDO> GetPortalList()
    {
        var portals = new List<ZDO>();
        foreach (var zdo in m_objects)
        {
            var prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(zdo.GetPrefab()) : null;
            if (prefab && prefab.GetComponent<TeleportWorld>()) portals.Add(zdo);
        }
        return portals;
    }

    /// <summary>Sends the ZDO to every peer at once; this process is the only peer, so no one else needs it.</summary>
    public void ForceSendZDO(ZDOID id)
    {
    }
}
