using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;
using static ZenPortal.Portal;

namespace ZenPortal;

[HarmonyPatch]
internal static class PortalPlacement
{
    private static readonly int GroundRayMask = LayerMask.GetMask("Default", "Default_small", "static_solid", "terrain");

    #region Api

    private static Heightmap.Biome _invalidEdgeBiome;
    private static int _altitudeDelta;
    private static int _minTowerHeight;

    private static void ResetState()
    {
        _invalidEdgeBiome = Heightmap.Biome.None;
        _altitudeDelta = 0;
        _minTowerHeight = 0;
    }

    private static bool IsNearDungeonEntrance(Vector3 position)
    {
        var range = Configs.PreventNearDungeonRange.Value;
        if (range <= 0)
            return false;

        foreach (var location in Location.s_allLocations)
            if (location.m_hasInterior && location.InRange(position, range))
                return true;

        return false;
    }

    private static readonly List<Heightmap> BiomeEdgesCache = new(16);

    #endregion

    [HarmonyPrefix, HarmonyPatch(typeof(Player), nameof(Player.SetPlacementGhostValid))]
    private static void Player_SetPlacementGhostValid(Player __instance, ref bool valid)
    {
        ResetState();
        if (!Portal.IsPortal(__instance.m_placementGhost))
            return;
        if (Portal.GetAllowedBiomes(__instance.m_placementGhost) == Heightmap.Biome.AllBiomes)
            return;
        if (Plugin.IsAdminKeyPressed)
            return;
        if (!valid)
            return;

        valid = false;
        var pos               = __instance.m_placementGhost.transform.position;
        var biome             = Heightmap.FindBiome(pos);
        var allowedBiomes     = Portal.GetAllowedBiomes(__instance.m_placementGhost);

        // Disallowed biome
        if (!allowedBiomes.HasFlag(biome))
        {
            __instance.m_placementStatus = Player.PlacementStatus.WrongBiome;
            return;
        }

        // Placed near biome edge
        if (Configs.AllowBiomesMargin.Value > 0)
        {
            var unAllowedBiomes = ~allowedBiomes;
            BiomeEdgesCache.Clear();
            Heightmap.FindHeightmap(pos, Configs.AllowBiomesMargin.Value, BiomeEdgesCache);
            foreach (var heightmap in BiomeEdgesCache)
            {
                if (heightmap.HaveBiome(unAllowedBiomes))
                {
                    foreach (var edge in heightmap.m_cornerBiomes)
                    {
                        if (allowedBiomes.HasFlag(edge.Biome))
                            continue;

                        _invalidEdgeBiome                = edge.Biome;
                        __instance.m_placementStatus = Player.PlacementStatus.Invalid;
                        return;
                    }
                }
            }
        }

        // Altitude requirement
        var minAltitude = Configs.GetBiomeMinAltitude(pos);
        if (pos.y < minAltitude + 30)
        {
            _altitudeDelta                   = Mathf.CeilToInt(minAltitude + 30 - pos.y);
            __instance.m_placementStatus = Player.PlacementStatus.Invalid;
            return;
        }

        // Area clearance below
        var towerHeight = Configs.GetBiomeTowerHeight(pos);
        if (towerHeight > 0)
        {
            var end = pos + Vector3.down * towerHeight;
            if (Physics.CheckCapsule(pos, end, Configs.TowerAreaClearance.Value, GroundRayMask))
            {
                _minTowerHeight       =  towerHeight;
                __instance.m_placementStatus = Player.PlacementStatus.Invalid;
                return;
            }
        }

        if (IsNearDungeonEntrance(__instance.m_placementGhost.transform.position))
        {
            __instance.m_placementStatus = Player.PlacementStatus.Invalid;
            return;
        }

        valid = true; // workaround: PlacementStatus=Valid has no effect, set to true at the end ourself
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.TryPlacePiece))]
    private static void TryPlacePiece(Player __instance, Piece piece)
    {
        if (__instance.m_placementStatus == Player.PlacementStatus.Valid) // no error => no feedback
            return;
        if (!Portal.IsPortal(piece, out var portalType))
            return;

        if (_invalidEdgeBiome != Heightmap.Biome.None)
        {
            var msg = "$portal_too_close".Localize(_invalidEdgeBiome.Localize());
            __instance.Message(MessageHud.MessageType.Center, msg);
            return;
        }

        if (_altitudeDelta > 0)
        {
            var msg = "$portal_altitude_error".Localize($"{_altitudeDelta}m");
            __instance.Message(MessageHud.MessageType.Center, msg);
            return;
        }

        if (_minTowerHeight > 0)
        {
            var requirement = Configs.CraftRequiresHeavySupport.Value.HasFlag(portalType) ? "$item_stone ".Localize().ToLower() : string.Empty;
            var msg         = "$portal_tower_error".Localize(requirement);
            __instance.Message(MessageHud.MessageType.Center, msg);
            return;
        }

        if (__instance.m_placementStatus == Player.PlacementStatus.WrongBiome)
        {
            var allowedBiomes = string.Join(", ", Enum.GetValues(typeof(Heightmap.Biome)).Cast<Heightmap.Biome>().Where(b => b != Heightmap.Biome.None && Portal.GetAllowedBiomes(piece).HasFlag(b)).Select(b => b.Localize()));
            var msg           = "$portal_need".Localize(allowedBiomes);

            __instance.Message(MessageHud.MessageType.Center, $"$msg_wrongbiome\n<size=70%>{msg}</size>");
            return;
        }

        "OK".Debug();
    }
}
