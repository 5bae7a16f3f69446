/*
 * Adds portal-only placement rules on top of the game's own placement validity check: allowed
 * biome, distance from disallowed biome edges, minimum altitude, clear space beneath, and distance
 * from dungeon entrances. The prefix stops at the first failing rule and records that rule's
 * detail in shared static fields (_invalidEdgeBiome, _altitudeDelta, _minTowerHeight). The
 * TryPlacePiece postfix later reads those fields to choose the error message. This relies on the
 * validity pass running before the placement attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;
using Logging = Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal;

[HarmonyPatch]
internal static partial class PortalPlacement
{
    /// <summary>
    /// Returns true at the first location in Location.s_allLocations that has an interior and lies
    /// within the configured range of the position.
    /// </summary>
    private static bool IsNearDungeonEntrance(Vector3 position)
    {
        var range = Configs.PreventNearDungeonRange.Value;
        if (range <= 0) return false; // Check disabled

        foreach (var location in Location.s_allLocations)
        {
            if (!location.m_hasInterior) continue; // Skip locations without an interior
            if (!location.InRange(position, range)) continue;
            return true;
        }

        return false;
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Player), nameof(Player.SetPlacementGhostValid))]
    private static void Player_SetPlacementGhostValid(Player __instance, ref bool valid)
    {
        // Runs ahead of every early return, so it happens on each validity pass, including passes
        // for non-portal ghosts.
        ResetState();
        
        // Apply construction restrictions when placing a portal only
        if (!Portal.IsPortal(__instance.m_placementGhost)) return;

        // Skip for portals allowed in every biome
        if (Portal.GetAllowedBiomes(__instance.m_placementGhost) == Heightmap.Biome.All) return;
        
        // Skip if key is pressed
        if (Plugin.IsAdminKeyPressed) return;

        // Extra checks only apply when placement is otherwise valid
        if (!valid) return;

        // Check biome
        valid = false;
        // valid was cleared just above, so every early return below leaves placement invalid; only
        // passing every check reaches the final valid = true.
        var pos = __instance.m_placementGhost.transform.position;
        var biome = Heightmap.FindBiome(pos);
        var allowed = Portal.GetAllowedBiomes(__instance.m_placementGhost);
        // A WrongBiome status records no extra detail; TryPlacePiece recognises it from the status
        // and lists the allowed biomes instead.
        if (!allowed.HasFlag(biome))
        {
            __instance.m_placementStatus = Player.PlacementStatus.WrongBiome;
            return;
        }
        // With a margin set, nearby heightmaps are checked. Any heightmap containing a biome
        // outside the allowed set then has its corner biomes checked one by one. The first
        // disallowed corner biome is recorded for the edge message.
        if (Configs.AllowBiomesMargin.Value > 0)
        {
            var notBiome = ~allowed;
            // The cache list is shared across calls, so it is emptied before FindHeightmap fills
            // it for this position.
            BiomeEdgesCache.Clear();
            Heightmap.FindHeightmap(pos, Configs.AllowBiomesMargin.Value, BiomeEdgesCache);
            foreach (var heightmap in BiomeEdgesCache)
            {
                if (heightmap.HaveBiome(notBiome))
                {
                    // Check corners
                    foreach (var heightmapCornerBiome in heightmap.m_cornerBiomes)
                    {
                        if (!allowed.HasFlag(heightmapCornerBiome.Biome))
                        {
                            _invalidEdgeBiome = heightmapCornerBiome.Biome;
                            __instance.m_placementStatus = Player.PlacementStatus.Invalid;
                            return;
                        }
                    }
                }
            }
        }
        // Check altitude
        var minAltitude = Configs.GetBiomeMinAltitude(pos) + 30f;
        // The required minimum is the biome's configured minimum plus 30, and the shortfall is
        // rounded up. For example, with a minimum of 50 and a ghost at y 42.3, _altitudeDelta
        // becomes 8.
        if (pos.y < minAltitude)
        {
            _altitudeDelta = Mathf.CeilToInt(minAltitude - pos.y);
            __instance.m_placementStatus = Player.PlacementStatus.Invalid;
            return;
        }
        // Check tower height requirement
        var towerHeight = Configs.GetBiomeTowerHeight(pos);
        // A tower height of 0 or less disables the check. Otherwise a capsule from the ghost down
        // towerHeight metres, with radius TowerAreaClearance, must touch nothing in GroundRayMask.
        // With towerHeight 10 and a ghost at y 100, the capsule spans y 100 to y 90.
        if (towerHeight > 0)
        {
            var below = pos + (Vector3.down * towerHeight); 
            if (Physics.CheckCapsule(pos, below, Configs.TowerAreaClearance.Value, GroundRayMask))
            {
                _minTowerHeight = towerHeight;
                __instance.m_placementStatus = Player.PlacementStatus.Invalid;
                return;
            }
        }
        // Check radius around dungeon entrance to prevent obscuring the view
        if (IsNearDungeonEntrance(__instance.m_placementGhost.transform.position))
        {
            // No detail field is set here, so TryPlacePiece reaches none of its message branches
            // for this case.
            __instance.m_placementStatus = Player.PlacementStatus.Invalid;
            return;
        }
        
        // ------------------------------------
        valid = true;
    }

    /// <summary>
    /// After a failed portal placement, this shows at most one message, checked in this order:
    /// biome edge, altitude, tower height, then wrong biome.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.TryPlacePiece))]
    private static void TryPlacePiece(Player __instance, Piece piece)
    {
        // Check placement was successful
        if (__instance.m_placementStatus == Player.PlacementStatus.Valid) return;

        // Error alert - Portals only
        if (!Portal.IsPortal(piece, out var portalType)) return;

        // Check biome edge
        if (_invalidEdgeBiome != Heightmap.Biome.None)
        {
            var txt = "$portal_too_close".Localize(_invalidEdgeBiome.Localize());
            __instance.Message(MessageHud.MessageType.Center, txt);
            return;
        }
        
        // Check altitude
        if (_altitudeDelta > 0)
        {
            var txt = "$portal_altitude_error".Localize(
                $"{_altitudeDelta}m");
            __instance.Message(MessageHud.MessageType.Center, txt);
            return;
        }
        
        // Check tower height
        if (_minTowerHeight > 0)
        {
            // The stone word, including its trailing space, goes into the message only when this
            // portal type is configured to need heavy support; otherwise the message gets an empty
            // string.
            var stone = Configs.CraftRequiresHeavySupport.Value.HasFlag(portalType)
                ? "$item_stone ".Localize().ToLower()
                : string.Empty;
            var txt = "$portal_tower_error".Localize(stone);
            __instance.Message(MessageHud.MessageType.Center, txt);
            return;
        }

        if (__instance.m_placementStatus == Player.PlacementStatus.WrongBiome)
        {
            // Lists every biome flag except None that the piece's allowed biomes include. The
            // names are localised and joined with commas.
            var availBiomes = Enum.GetValues(typeof(Heightmap.Biome))
                .Cast<Heightmap.Biome>()
                .Where(b => b != Heightmap.Biome.None && Portal.GetAllowedBiomes(piece).HasFlag(b))
                .Select(b => b.Localize())
                .Join(delimiter: ", ");
            var txt = "$portal_need".Localize(availBiomes);
            __instance.Message(MessageHud.MessageType.Center, $"$msg_wrongbiome\n<size=70%>{txt}</size>");
            return;
        }
        
        Logging.Debug("OK");
    }
}
