// Stand-in for the game (ZoneSystem): the world's 64 m zone grid. Zone (i, j) is the square of
// side 64 centred on (64 i, 64 j).
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    public float m_zoneSize = 64f;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static Vector2s GetZone(Vector3 point) =>
        new(Mathf.FloorToInt((point.x + 32f) / 64f), Mathf.FloorToInt((point.z + 32f) / 64f));

    public static Vector3 GetZonePos(Vector2s zone) => new(zone.x * 64f, 0f, zone.y * 64f);

    /// <summary>Whether the ground here is lava (decided from the biome map, before any terrain exists).</summary>
    public static bool IsLavaPreHeightmap(Vector3 point) =>
        WorldGenerator.instance != null && WorldGenerator.instance.IsLava(point.x, point.z);

    /// <summary>
    /// Height of what one stands on at the point: the terrain, or the top of a solid collider
    /// (piece, static_solid, Default) under the point whose top is at most 0.5 above it.
    /// </summary>
    public float GetGroundHeight(Vector3 point)
    {
        float ground = WorldGenerator.instance != null ? WorldGenerator.instance.GetHeight(point.x, point.z) : 0f;
        int mask = LayerMask.GetMask("piece", "static_solid", "Default");
        foreach (var collider in FindObjectsByType<Collider>(FindObjectsSortMode.None))
        {
            if (!collider.enabled || collider is TerrainCollider || (mask & (1 << collider.gameObject.layer)) == 0) continue;
            var b = collider.bounds;
            if (point.x < b.min.x || point.x > b.max.x || point.z < b.min.z || point.z > b.max.z) continue;
            if (b.max.y <= point.y + 0.5f && b.max.y > ground) ground = b.max.y;
        }
        return ground;
    }
}
