// Stand-in for the game (WorldGenerator): biome and terrain height at any point of the world, from
// a small fixed rule instead of the game's noise.
//
// THE BIOME MAP
//   The world is a grid of 1000 m cells; cell (i, j) holds the points with
//   round(x / 1000) == i and round(z / 1000) == j, so cell (0, 0) is the square -500..500 around
//   the origin. Its biome comes from a 5 x 5 table indexed by (i mod 5, j mod 5), repeated over
//   the world (rows below are j mod 5 = 0..4, columns i mod 5 = 0..4; j grows to the north (+z),
//   i to the east (+x), so mod 5 = 4 is the row/column just south/west of the origin):
//       j=0: Mountain     Meadows    BlackForest  Plains     Swamp
//       j=1: Meadows      BlackForest Ocean       Mistlands  DeepNorth
//       j=2: Plains       Ocean      Mountain     AshLands   Meadows
//       j=3: BlackForest  Swamp      Meadows      Ocean      Plains
//       j=4: AshLands     Mistlands  Plains       Meadows    Ocean
//   So the origin is Mountain, Meadows lies 1 km east and 1 km north, Swamp 1 km west, AshLands
//   1 km south, BlackForest north-east, DeepNorth north-west, Mistlands south-east and Ocean
//   south-west. Farther than WorldRadius (10000 m) from the origin everything is Ocean.
//   The map does not depend on the seed; GetSeed only names the world.
// BIOME AREA: Edge within 64 m (EdgeWidth) of a cell border whose neighbouring cell (across that
//   border, or diagonally at a corner) has another biome; Median otherwise.
// HEIGHT: each biome has a base height: Ocean 10, Swamp 40, Meadows 45, Plains 50, BlackForest 55,
//   AshLands 60, Mistlands 70, DeepNorth 80. Mountain rises to 200 at its cell centre and falls
//   linearly to 140 at the cell border (by the larger of |dx| and |dz| from the centre). A small
//   ripple of +-2 m, 2 * sin(x / 20) * cos(z / 20), is added everywhere (zero on the axes).
// LAVA (ZoneSystem.IsLavaPreHeightmap): the AshLands points within 150 m (LavaRadius, larger of
//   |dx| and |dz|) of their cell centre.
using UnityEngine;

public class WorldGenerator
{
    public const float CellSize = 1000f;
    public const float WorldRadius = 10000f;
    public const float EdgeWidth = 64f;
    public const float LavaRadius = 150f;

    private static readonly Heightmap.Biome[,] BiomeTable =
    {
        // [j mod 5, i mod 5]
        { Heightmap.Biome.Mountain, Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Plains, Heightmap.Biome.Swamp },
        { Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Ocean, Heightmap.Biome.Mistlands, Heightmap.Biome.DeepNorth },
        { Heightmap.Biome.Plains, Heightmap.Biome.Ocean, Heightmap.Biome.Mountain, Heightmap.Biome.AshLands, Heightmap.Biome.Meadows },
        { Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Meadows, Heightmap.Biome.Ocean, Heightmap.Biome.Plains },
        { Heightmap.Biome.AshLands, Heightmap.Biome.Mistlands, Heightmap.Biome.Plains, Heightmap.Biome.Meadows, Heightmap.Biome.Ocean },
    };

    public static WorldGenerator instance;

    private readonly int m_seed;

    public WorldGenerator(int seed)
    {
        m_seed = seed;
        instance = this;
    }

    public int GetSeed() => m_seed;

    public Heightmap.Biome GetBiome(Vector3 point) => GetBiome(point.x, point.z);

    public Heightmap.Biome GetBiome(float x, float z)
    {
        if (x * x + z * z > WorldRadius * WorldRadius) return Heightmap.Biome.Ocean;
        return CellBiome(Cell(x), Cell(z));
    }

    public Heightmap.BiomeArea GetBiomeArea(Vector3 point)
    {
        int i = Cell(point.x), j = Cell(point.z);
        var biome = GetBiome(point.x, point.z);
        // Which neighbouring cells lie within EdgeWidth: -1, 0 or +1 along each axis.
        int di = Near(point.x - i * CellSize), dj = Near(point.z - j * CellSize);
        bool edge = (di != 0 && CellBiome(i + di, j) != biome) ||
                    (dj != 0 && CellBiome(i, j + dj) != biome) ||
                    (di != 0 && dj != 0 && CellBiome(i + di, j + dj) != biome);
        return edge ? Heightmap.BiomeArea.Edge : Heightmap.BiomeArea.Median;
    }

    /// <summary>Terrain height at x, z.</summary>
    public float GetHeight(float x, float z) => GetBiomeHeight(GetBiome(x, z), x, z, out _);

    /// <summary>The height the given biome would have at x, z; mask is the terrain paint (none here).</summary>
    public float GetBiomeHeight(Heightmap.Biome biome, float x, float z, out Color mask)
    {
        mask = Color.clear;
        float height = biome switch
        {
            Heightmap.Biome.Ocean => 10f,
            Heightmap.Biome.Swamp => 40f,
            Heightmap.Biome.Meadows => 45f,
            Heightmap.Biome.Plains => 50f,
            Heightmap.Biome.BlackForest => 55f,
            Heightmap.Biome.AshLands => 60f,
            Heightmap.Biome.Mistlands => 70f,
            Heightmap.Biome.DeepNorth => 80f,
            Heightmap.Biome.Mountain => 200f - 60f * CentreDistance(x, z) / (CellSize / 2),
            _ => 30f,
        };
        return height + 2f * Mathf.Sin(x / 20f) * Mathf.Cos(z / 20f);
    }

    /// <summary>True for AshLands points within LavaRadius of their cell centre.</summary>
    internal bool IsLava(float x, float z) =>
        GetBiome(x, z) == Heightmap.Biome.AshLands && CentreDistance(x, z) <= LavaRadius;

    private static int Cell(float v) => Mathf.FloorToInt((v + CellSize / 2) / CellSize);

    private static int Mod5(int v) => ((v % 5) + 5) % 5;

    private static Heightmap.Biome CellBiome(int i, int j) => BiomeTable[Mod5(j), Mod5(i)];

    /// <summary>-1 or +1 when the offset from the cell centre is within EdgeWidth of that border, else 0.</summary>
    private static int Near(float offset) =>
        offset >= CellSize / 2 - EdgeWidth ? 1 : offset < -CellSize / 2 + EdgeWidth ? -1 : 0;

    /// <summary>Larger of |dx| and |dz| from the centre of the cell holding x, z.</summary>
    private static float CentreDistance(float x, float z) =>
        Mathf.Max(Mathf.Abs(x - Cell(x) * CellSize), Mathf.Abs(z - Cell(z) * CellSize));
}
