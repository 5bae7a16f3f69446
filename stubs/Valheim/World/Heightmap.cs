// Stand-in for the game (Heightmap, BiomeHelpers): the terrain tiles, one per 64 m zone, made on
// demand in a running world and kept until the world stops. A tile knows the biomes at its four
// corners; biome and height come from WorldGenerator.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
        All = Meadows | Swamp | Mountain | BlackForest | Plains | AshLands | DeepNorth | Ocean | Mistlands,
    }

    public enum BiomeArea
    {
        Edge = 1,
        Median = 2,
    }

    /// <summary>One index per biome (None = 0), for compact storage.</summary>
    public enum BiomeIndex : byte
    {
        None,
        Meadows,
        Swamp,
        Mountain,
        BlackForest,
        Plains,
        AshLands,
        DeepNorth,
        Ocean,
        Mistlands,
        Size,
    }

    /// <summary>The biome at one corner of a tile.</summary>
    public struct CornerBiome
    {
        public Biome Biome;

        public CornerBiome(Biome biome) => Biome = biome;
    }

    private static readonly Dictionary<Vector2s, Heightmap> s_tiles = new();

    /// <summary>Biomes at the corners: (-x,-z), (+x,-z), (-x,+z), (+x,+z).</summary>
    public CornerBiome[] m_cornerBiomes = new CornerBiome[4];

    /// <summary>Biome at the point (of the tile that holds it).</summary>
    public static Biome FindBiome(Vector3 point) =>
        WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(point) : Biome.None;

    /// <summary>Adds every tile that overlaps the circle of the radius around the point (in x and z).</summary>
    public static void FindHeightmap(Vector3 point, float radius, List<Heightmap> heightmaps)
    {
        if (WorldGenerator.instance == null) return;
        var low = ZoneSystem.GetZone(point - new Vector3(radius, 0, radius));
        var high = ZoneSystem.GetZone(point + new Vector3(radius, 0, radius));
        for (int j = low.y; j <= high.y; j++)
        for (int i = low.x; i <= high.x; i++)
        {
            var centre = ZoneSystem.GetZonePos(new Vector2s(i, j));
            float dx = Mathf.Max(Mathf.Abs(point.x - centre.x) - 32f, 0f);
            float dz = Mathf.Max(Mathf.Abs(point.z - centre.z) - 32f, 0f);
            if (dx * dx + dz * dz <= radius * radius) heightmaps.Add(GetTile(new Vector2s(i, j)));
        }
    }

    public static Heightmap FindHeightmap(Vector3 point) =>
        WorldGenerator.instance != null ? GetTile(ZoneSystem.GetZone(point)) : null;

    public bool HaveBiome(Biome biome)
    {
        foreach (var corner in m_cornerBiomes)
            if ((corner.Biome & biome) != 0) return true;
        return false;
    }

    private static Heightmap GetTile(Vector2s zone)
    {
        if (s_tiles.TryGetValue(zone, out var tile) && tile) return tile;
        var centre = ZoneSystem.GetZonePos(zone);
        var go = new GameObject($"Terrain_{zone.x}_{zone.y}");
        go.transform.position = centre;
        tile = go.AddComponent<Heightmap>();
        int n = 0;
        foreach (var dz in new[] { -32f, 32f })
        foreach (var dx in new[] { -32f, 32f })
            tile.m_cornerBiomes[n++] = new CornerBiome(WorldGenerator.instance.GetBiome(centre.x + dx, centre.z + dz));
        s_tiles[zone] = tile;
        return tile;
    }

    /// <summary>Destroys every tile (GameHost.StopWorld).</summary>
    internal static void ClearTiles()
    {
        foreach (var tile in s_tiles.Values)
            if (tile) Destroy(tile.gameObject);
        s_tiles.Clear();
    }
}

public static class BiomeHelpers
{
    public static Heightmap.Biome ToBiome(Heightmap.BiomeIndex index) => index switch
    {
        Heightmap.BiomeIndex.Meadows => Heightmap.Biome.Meadows,
        Heightmap.BiomeIndex.Swamp => Heightmap.Biome.Swamp,
        Heightmap.BiomeIndex.Mountain => Heightmap.Biome.Mountain,
        Heightmap.BiomeIndex.BlackForest => Heightmap.Biome.BlackForest,
        Heightmap.BiomeIndex.Plains => Heightmap.Biome.Plains,
        Heightmap.BiomeIndex.AshLands => Heightmap.Biome.AshLands,
        Heightmap.BiomeIndex.DeepNorth => Heightmap.Biome.DeepNorth,
        Heightmap.BiomeIndex.Ocean => Heightmap.Biome.Ocean,
        Heightmap.BiomeIndex.Mistlands => Heightmap.Biome.Mistlands,
        _ => Heightmap.Biome.None,
    };

    /// <summary>The index of a single biome; None for None, a combination or an unknown value.</summary>
    public static Heightmap.BiomeIndex ToBiomeIndex(Heightmap.Biome biome)
    {
        for (var index = Heightmap.BiomeIndex.None; index < Heightmap.BiomeIndex.Size; index++)
            if (ToBiome(index) == biome) return index;
        return Heightmap.BiomeIndex.None;
    }
}
