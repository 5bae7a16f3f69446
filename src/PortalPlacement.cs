/*
 * Holds static state for portal placement checks: a ray mask for ground layers, an invalid edge
 * biome, an altitude delta and a minimum tower height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;
using static ZenPortal.Portal;

namespace ZenPortal;

[HarmonyPatch]
internal static partial class PortalPlacement
{
    private static readonly int GroundRayMask = LayerMask.GetMask("Default", "Default_small", "static_solid", "terrain");

    #region State

    private static Heightmap.Biome _invalidEdgeBiome;
    private static int _altitudeDelta;
    private static int _minTowerHeight;

    /// <summary>
    /// Sets the biome back to None and the numbers back to 0 so that each check starts fresh.
    /// </summary>
    private static void ResetState()
    {
        _invalidEdgeBiome = Heightmap.Biome.None;
        _altitudeDelta = 0;
        _minTowerHeight = 0;
    }

    private static readonly List<Heightmap> BiomeEdgesCache = new(16);

    #endregion
}
