// Stand-in for the game (ZNet): the network manager of a running world. One process is the server
// (or, for client paths, a client) and no other peer exists unless a test sets a connection count.
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>Set by GameHost.StartWorld.</summary>
    public bool m_isServer = true;

    /// <summary>Number of connected peers that GetPeerConnections reports; a test may set it.</summary>
    public int m_peerConnections;

    /// <summary>Added to the network time; a test may set it to jump ahead.</summary>
    public double m_timeOffset;

    private double m_startTime;

    private void Awake()
    {
        instance = this;
        m_startTime = Time.timeAsDouble;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool IsServer() => m_isServer;

    public bool IsDedicated() => false;

    /// <summary>Seconds since the world started, plus m_timeOffset.</summary>
    public double GetTimeSeconds() => Time.timeAsDouble - m_startTime + m_timeOffset;

    public int GetPeerConnections() => m_peerConnections;
}
