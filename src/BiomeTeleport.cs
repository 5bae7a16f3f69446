/*
 * Chooses teleport destinations by biome from a grid of sampled world points, then moves the
 * player there with timed effects. InitTeleportZoneCache has to fill the cache before destinations
 * are asked for. Until then GetZones finds no entry and falls back to the origin. Random
 * destinations use the shared generator, while rune destinations are seeded by the rune identity
 * so they stay fixed. LightningTeleport chains kneel, thunder, strike, teleport and reveal through
 * delays. Tombstone text reaches the TombStone.Setup postfix through a static field that is set
 * only while CreateTombStone runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Splatform;
using UnityEngine;
using UnityEngine.PostProcessing;
using Zen.Lib;

namespace ZenPortal
{
    [HarmonyPatch]
    static class BiomeTeleport
    {
        /// <summary>
        /// Keyed by biome; each Vector2i stores a world x in x and a world z in y.
        /// </summary>
        static readonly Dictionary<Heightmap.Biome, List<Vector2i>> SafeBiomeTeleportPositions = new();

        /// <summary>
        /// All is excluded here because GetZones treats it as any biome, pooling every cached
        /// point.
        /// </summary>
        public static bool IsTeleportBiome(this Heightmap.Biome biome) =>
            biome != Heightmap.Biome.Ocean && biome != Heightmap.Biome.None && biome != Heightmap.Biome.All;

        private static List<Vector2i> GetZones(Heightmap.Biome biome)
        {
            if (biome == Heightmap.Biome.All)
            {
                Plugin.Info($"Biome {biome}, returning all possible locations");
                return SafeBiomeTeleportPositions.Values.SelectMany(z => z).ToList();
            }

            // Returns the cached list itself and not a copy.
            if (SafeBiomeTeleportPositions.TryGetValue(biome, out var zones))
                return zones;

            Plugin.Info($"Biome desitnation invalid: {biome}, returning location 0,0 (start temple)");
            // For a biome with no cached points, this single-point list still gives callers
            // something to index.
            return new List<Vector2i>(1 /* capacity */) { Vector2i.zero };
        }

        public static void InitTeleportZoneCache()
        {
            Plugin.Info("Building biome zone cache...");
            // Half-width of the scanned square; the step is the zone size rounded up. For example,
            // with radius 10000 and step 64, x runs -10000, -9936 … 9968, which is 313 values per
            // axis.
            int worldRadius = Configs.CompatibilityWorldSize.Value;
            int increment = Mathf.CeilToInt(ZoneSystem.instance.m_zoneSize);
            // Cleared first, so calling this again replaces the cache instead of appending to it.
            SafeBiomeTeleportPositions.Clear();
            int zoneCount = 0;
            // iterate from -worldRadius to worldRadius stepping by zoneSize
            for (int x = -worldRadius; x <= worldRadius; x += increment)
            {
                for (int z = -worldRadius; z <= worldRadius; z += increment)
                {
                    var position = new Vector3(x, 0, z);
                    Heightmap.Biome biome = WorldGenerator.instance.GetBiome(position);
                    if (!biome.IsTeleportBiome()) continue;
                    // A point is skipped if it lies on a biome edge, has a biome height at or
                    // below 30, or is lava.
                    if (WorldGenerator.instance.GetBiomeArea(position) == Heightmap.BiomeArea.Edge) continue;
                    if (WorldGenerator.instance.GetBiomeHeight(biome, x, z, out Color _) <= 30f) continue;
                    if (ZoneSystem.IsLavaPreHeightmap(position)) continue;

                    // is a safe zone, store 
                    if (!SafeBiomeTeleportPositions.TryGetValue(biome, out List<Vector2i> positions))
                    {
                        SafeBiomeTeleportPositions[biome] = positions = new List<Vector2i>();
                    }

                    positions.Add(new(x, z));
                    ++zoneCount;
                }
            }

            Plugin.Info($"Zones added to cache: {zoneCount}");
        }

        public static void DropAllNoTeleport(this Player player)
        {
            Plugin.Info("Drop all no teleport items");
            Inventory inventory = player.GetInventory();
            // Copied to an array first so dropping items does not change the collection while it
            // is being enumerated.
            var list = inventory.GetAllItems().Where(item => !item.m_shared.m_teleportable).ToArray();
            foreach (var item in list)
            {
                player.DropItem(inventory, item, item.m_stack);
            }
        }

        public static Vector3 GetRandomTeleportPosition(Heightmap.Biome biome, float yOffset = 0f)
        {
            var zones = GetZones(biome);
            // The integer Range excludes its upper bound, so the index always lies inside the list
            // when the list is not empty.
            var zone = zones[UnityEngine.Random.Range(0, zones.Count)];
            float height = WorldGenerator.instance.GetHeight(zone.x, zone.y);
            return new Vector3(zone.x, height + yOffset, zone.y);
        }

        static Vector3 GetRuneTeleportPosition(RuneID runeID, float yOffset = 0f)
        {
            var zones = GetZones(runeID.Biome);
            // The global Random state is saved and restored, so seeding with the rune identity
            // does not disturb other random draws. The same identity and the same cache always
            // pick the same point.
            UnityEngine.Random.State state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(runeID.Identity);
            int index = UnityEngine.Random.Range(0, zones.Count);
            UnityEngine.Random.state = state;
            var zone = zones[index];
            float height = WorldGenerator.instance.GetHeight(zone.x, zone.y);
            return new Vector3(zone.x, height + yOffset, zone.y);
        }

        public static void TeleportToRuneAddress(this Player player, RuneID runeID)
        {
            if (!player) return;
            Plugin.Info($"Teleport to {runeID} biome {runeID.Biome}");
            // Without a biome the destination is the origin at height 50.
            var position = new Vector3 { y = 50f };
            if (runeID.HaveBiome)
            {
                // The player lands 30 units above the ground; slow fall is applied 4 seconds after
                // the teleport.
                position = GetRuneTeleportPosition(runeID, 30f);
            }

            player.TeleportTo(position, Quaternion.identity, true);
            player.Delay(4f, () => StatusEffects.SlowFallUngrounded.ApplyTo(player));
        }

        public static void LightningTeleport(this Player player, Vector3 position, string tombstoneText,
            bool invertCameraColor)
        {
            if (!player) return;
            Plugin.Info($"Lightning teleport to: {position}");
            // Timeline: kneel lasts 8 s, the strike and the hidden teleport happen at 4.5 s, the
            // player reappears at 5 s, and kneeling ends at 8 s.
            player.Kneel(8f);
            player.DistantThunder();
            // after lightning hit
            player.Delay(4.5f, PostLightning);

            return;

            void PostLightning()
            {
                if (!player) return;
                // A tombstone is dropped only when text is given.
                if (tombstoneText != null) DropTombstone(player, tombstoneText);
                player.LightningStrike();
                player.ShowPlayer(false);
                player.TeleportTo(position, Quaternion.identity, true);
                player.Delay(.5f, WarmupNewZone);
            }

            void WarmupNewZone()
            {
                if (!player) return;
                player.ShowPlayer(true);
                StatusEffects.SlowFallUngrounded.ApplyTo(player);
                CameraFX.InvertColors(invertCameraColor);
            }
        }

        static void ShowPlayer(this Player player, bool isVisible)
        {
            if (!player) return;

            // Only the body model is hidden, and a missing equipment or model is ignored.
            player.m_visEquipment?.m_bodyModel?.gameObject.SetActive(isVisible);
        }

        static void DropTombstone(this Player player, string text)
        {
            // With an empty inventory there is no tombstone and no map pin.
            if (player.GetInventory().NrOfItems() == 0) return;
            var position = player.transform.position;
            // Equipped and hidden hand items are cleared and the visuals are refreshed before the
            // tombstone is created.
            player.UnequipAllItems();
            player.m_hiddenLeftItem = null;
            player.m_hiddenRightItem = null;
            player.SetupVisEquipment(player.m_visEquipment, false);
            // The field is set only for the CreateTombStone call, so the postfix labels this
            // tombstone alone; it is cleared right after.
            _tombstoneText = text;
            player.CreateTombStone();
            _tombstoneText = null;
            Minimap.instance.AddPin(position, Minimap.PinType.Death,
                ItemRuneShard.Prefab.GetName(), true, false);
        }

        static string _tombstoneText;

        /// <summary>
        /// Low priority makes this postfix run after postfixes of higher priority, so its text is
        /// written last.
        /// </summary>
        [HarmonyPatch(typeof(TombStone), "Setup")]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Low)]
        static void TombStone_Setup(TombStone __instance)
        {
            if (_tombstoneText == null) return;
            __instance.m_nview.GetZDO().Set(ZDOVars.s_text, _tombstoneText);
        }
    }
}
