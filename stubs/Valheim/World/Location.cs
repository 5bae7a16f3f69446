// Stand-in for the game (Location): a placed location (dungeon entrance, runestone site...). Every
// live location is listed in s_allLocations.
using System.Collections.Generic;
using UnityEngine;

public class Location : MonoBehaviour
{
    public static List<Location> s_allLocations = new();

    /// <summary>The location has an interior (a dungeon behind its entrance).</summary>
    public bool m_hasInterior;

    public float m_exteriorRadius = 20f;

    private void Awake()
    {
        s_allLocations.Add(this);
    }

    private void OnDestroy()
    {
        s_allLocations.Remove(this);
    }

    /// <summary>Whether the point lies within the location's exterior radius plus the given radius (in x and z).</summary>
    public bool InRange(Vector3 point, float radius)
    {
        float dx = point.x - transform.position.x, dz = point.z - transform.position.z;
        float range = m_exteriorRadius + radius;
        return dx * dx + dz * dz <= range * range;
    }
}
