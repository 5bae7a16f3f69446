// Stand-in for the game (PrivateArea): a ward. Inside the radius of an enabled ward only the
// players on its permitted list may build and use things.
using System.Collections.Generic;
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> s_allAreas = new();

    public float m_radius = 32f;
    public bool m_enabled = true;

    /// <summary>Ids of the players (Player.GetPlayerID) allowed inside.</summary>
    public List<long> m_permitted = new();

    /// <summary>Played when a player is taken off the permitted list.</summary>
    public EffectList m_removedPermittedEffect = new();

    private void Awake()
    {
        s_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        s_allAreas.Remove(this);
    }

    /// <summary>
    /// False when the point (within radius) is inside an enabled ward that does not permit the
    /// local player; flash shows the private-zone message then. wardCheck is taken for the game's
    /// signature and changes nothing here.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        var player = Player.m_localPlayer;
        long playerID = player ? player.GetPlayerID() : 0;
        foreach (var area in s_allAreas)
        {
            if (!area || !area.m_enabled || !area.gameObject.activeInHierarchy) continue;
            float dx = point.x - area.transform.position.x, dz = point.z - area.transform.position.z;
            float range = area.m_radius + radius;
            if (dx * dx + dz * dz > range * range) continue;
            if (area.m_permitted.Contains(playerID)) continue;
            if (flash && player) player.Message(MessageHud.MessageType.Center, "$msg_privatezone");
            return false;
        }
        return true;
    }
}
