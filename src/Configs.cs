/*
 * Declares the mod's settings as static read-only ConfigEntry fields, each registered through
 * Config.Define with a section, a key, a default, an optional accepted range and a description.
 * Field initializers run first, in the order they are written. The static constructor then adds
 * per-biome minimum-altitude and tower-height entries, built in loops over biome lists and kept in
 * private dictionaries. Callers read most settings straight from the public fields. Per-biome
 * values and wood/stone pairs are read through the helper methods at the end, which fall back to 0
 * or to the default tower height when a biome has no usable entry.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPortal
{
    /// <summary>
    /// A static class with a static constructor, so the first access to any member runs every field
    /// initializer and then the constructor; all entries are defined together at that point, not
    /// one at a time on demand.
    /// </summary>
    internal static class Configs
    {
        /// <summary>
        /// Accepted range is 5000 to 50000. The interpolated {10000f} in the description formats as
        /// 10000, which matches the default.
        /// </summary>
        public static readonly ConfigEntry<int> CompatibilityWorldSize = Config.Define(
            true, "Compatibility", "World Size", 10000,
            Config.AcceptRange<int>(5000, 50000),
            $"Size of the world if modded from default.  Vanilla: {10000f}");

        /// <summary>
        /// The seven color entries in "Rune - Colors" are the only ones in this class whose first
        /// Define argument is false; every other entry passes true.
        /// </summary>
        public static readonly ConfigEntry<Color> ColorPortalHoverTextLinkConnected = Config.Define(
            false, "Rune - Colors",
            "Portal HoverText - Link Connected", UIColor.ValheimYellow.Color,
            "Color when connected to another portal.");

        public static readonly ConfigEntry<Color> ColorRuneHoverTextLinkPending = Config.Define(
            false, "Rune - Colors",
            "Rune HoverText - Link Pending", UIColor.Clear.Color,
            "Color when pending a connection to another portal.\r\n[NOTE: Clear means that it will fallback to the default color (white)]");

        public static readonly ConfigEntry<Color> ColorRuneHoverTextLinkAvailable = Config.Define(
            false, "Rune - Colors",
            "Rune HoverText - Link Available", UIColor.ValheimYellow.Color,
            "Text color when not in use in any portals.");

        public static readonly ConfigEntry<Color> ColorRuneHoverTextLinkUnavailable = Config.Define(
            false, "Rune - Colors",
            "Rune HoverText - Link Unavailable", UIColor.Gray.Color,
            "Rune text color when they are already connected to another portal somewhere in the world.");

        public static readonly ConfigEntry<Color> ColorRuneInventoryLinkAvailable = Config.Define(
            false, "Rune - Colors",
            "Rune Inventory - Link Available", UIColor.ValheimYellow.Color,
            "Color when not in use in any portals");

        public static readonly ConfigEntry<Color> ColorRuneInventoryLinkUnavailable = Config.Define(
            false, "Rune - Colors",
            "Rune Inventory - Link Unavailable", UIColor.Gray.Color,
            "Color when in use by connected portals somewhere in the world");

        /// <summary>
        /// Like the pending hover-text color, this defaults to UIColor.Clear, so both pending
        /// states use the same fallback unless changed.
        /// </summary>
        public static readonly ConfigEntry<Color> ColorRuneInventoryLinkPending = Config.Define(
            false, "Rune - Colors",
            "Rune Inventory - Link Pending", UIColor.Clear.Color,
            "Color when the rune is in only one portal somewhere in the world");

        /// <summary>
        /// Stored in whole minutes within 0 to 120, so the default of 5 means 300 seconds of
        /// sickness.
        /// </summary>
        public static readonly ConfigEntry<int> PortalSicknessDuration = Config.Define(
            true, "Portal - Sickness", "Duration (Minutes)", 5,
            Config.AcceptRange<int>(0, 120),
            "Number of minutes that you will be sick after using a portal.\r\nSleep will remove the sickness instantly, or you can cure or prevent it with potions or magic.\r\n[Set to 0 to disable portal sickness]");

        /// <summary>
        /// The range stops at 1, so this can only slow movement. The default of 1.0 leaves speed
        /// unchanged unless it is lowered.
        /// </summary>
        public static readonly ConfigEntry<float> PortalSicknessSpeedAdj = Config.Define(
            true, "Portal - Sickness", "Debuff - Movement Speed", 1.0f,
            Config.AcceptRange(0.0f, 1.0f),
            "Movement speed adjustment when portal sickness is in effect.\r\nSet to 1 to for normal regen rate, 0.5 for half, etc.");

        /// <summary>
        /// The default of 0.5 halves stamina regen while sick. The 0 to 1 range means the setting
        /// can never speed regen up.
        /// </summary>
        public static readonly ConfigEntry<float> PortalSicknessStaminaRegen = Config.Define(
            true, "Portal - Sickness", "Debuff - Stamina Regen", 0.5f,
            Config.AcceptRange(0.0f, 1.0f),
            "Stamina regen multiplier when portal sickness is in effect.\r\nSet to 1 to for normal regen rate, 0.5 for half, etc.");

        /// <summary>
        /// The default of 1.0 leaves health regen untouched. For example, 0.25 would keep a quarter
        /// of the normal rate.
        /// </summary>
        public static readonly ConfigEntry<float> PortalSicknessHealthRegen = Config.Define(
            true, "Portal - Sickness", "Debuff - Health Regen", 1.0f,
            Config.AcceptRange(0.0f, 1.0f),
            "Health regen multiplier when portal sickness is in effect.\r\nSet to 1 to for normal regen rate, 0.5 for half, etc.");

        public static readonly ConfigEntry<bool> PortalSicknessPukeOnUse = Config.Define(
            true, "Portal - Sickness", "Puke On Use", true,
            "Vomit and lose all food after using a portal.");

        public static readonly ConfigEntry<bool> PortalSicknessPukeOnEat = Config.Define(
            true, "Portal - Sickness", "Puke On Eat", false,
            "If true then the player is unable to eat until portal sickness wears off.\r\nHowever, they can still drink meads and potions.");

        public static readonly ConfigEntry<bool> PortalSicknessPreventTeleport = Config.Define(
            true, "Portal - Sickness", "Prevent Teleport", false,
            "Can not teleport while portal sickness is in effect. \r\n[If false the portal sickness timer will be reset after each portal jump]");

        public static readonly ConfigEntry<bool> PortalSicknessPreventSprint = Config.Define(
            true, "Portal - Sickness", "Prevent Sprint", true,
            "Can not sprint while portal sickness is in effect. ");

        /// <summary>
        /// Holds status effect names as a StringList. Potion_poisonresist is in both the protection
        /// and the cure defaults, so by default that potion both protects against sickness and
        /// cures it.
        /// </summary>
        public static readonly ConfigEntry<StringList> PortalSicknessProtectionStatusEffects = Config.Define<StringList>(
            true, "Portal - Sickness", "Effects - Protection",
            new StringList { "Potion_poisonresist", "Staff_shield" },
            "Status effects that protect against getting portal sickness.\r\nHowever, once portal sickness is inflicted this won't cure it.");

        public static readonly ConfigEntry<StringList> PortalSicknessCureStatusEffects = Config.Define<StringList>(
            true, "Portal - Sickness", "Effects - Cure",
            new StringList { "Potion_poisonresist" },
            "Status effects that cure portal sickness, but they don't protect from getting it.\r\nSleep can also cure it.");

        /// <summary>
        /// Each travel rule holds a set of portal types joined with |, naming the types the rule
        /// applies to. The roof and wall rules default to stone portals only.
        /// </summary>
        public static readonly ConfigEntry<Portal.PortalType> TravelRequireRoof = Config.Define(
            true, "Portal - Travel", "Require Roof",
            Portal.PortalType.PortalStone,
            "Restrict travel so that you can only enter a portal if there is a roof over it.");

        public static readonly ConfigEntry<Portal.PortalType> TravelRequireWalls = Config.Define(
            true, "Portal - Travel", "Require Walls",
            Portal.PortalType.PortalStone,
            "Restrict travel so that you can only enter a portal if it has walls around it.");

        /// <summary>
        /// Unlike the roof and wall rules, this one defaults to both wood and stone portals.
        /// </summary>
        public static readonly ConfigEntry<Portal.PortalType> TravelKnownBiome = Config.Define(
            true, "Portal - Travel", "Require Known Destination Biome",
            Portal.PortalType.PortalWood | Portal.PortalType.PortalStone,
            "Restrict travel so that you can only enter a portal if the destination biome is already discovered.\r\n[This is helpful to require the first voyage into a new biome to always be done manually once. For example: Ashlands]");

        public static readonly ConfigEntry<bool> LinkSameTypeOnly = Config.Define(
            true, "Portal - Travel", "Connection - Same Type Only", true,
            "Wood portals can only link to other wood portals, stone to stone. (Vanilla: false)\r\n[This has no effect on admin created \"locked!\" tags, they can always link to any type of portal]");

        public static readonly ConfigEntry<int> PreventNearDungeonRange = Config.Define(
            true, "Build - Restrictions", "Prevent Near Dungeon - Range", 10, 
            Config.AcceptRange(0, 30), "Anti-cheese to prevent portals from being built near dungeon entrances.\r\nSet to 0 to disable this feature and allow building near the entrances.");

        /// <summary>
        /// Holds Heightmap.Biome values combined with |. The wood default allows only Mountain,
        /// while the stone default adds AshLands.
        /// </summary>
        public static readonly ConfigEntry<Heightmap.Biome> AllowBiomesPortalWood = Config.Define(
            true, "Build - Restrictions", "Allow Biomes - Wood",
            Heightmap.Biome.Mountain, "Biomes which allow wooden portals to be built. (Vanilla: All)");

        public static readonly ConfigEntry<Heightmap.Biome> AllowBiomesPortalStone = Config.Define(
            true, "Build - Restrictions", "Allow Biomes - Stone",
            Heightmap.Biome.Mountain | Heightmap.Biome.AshLands, "Biomes which allow stone portals to be built. (Vanilla: All)");

        /// <summary>
        /// Accepted range is 0 to 100. A value of 0 removes the distance requirement from
        /// disallowed biomes.
        /// </summary>
        public static readonly ConfigEntry<int> AllowBiomesMargin = Config.Define(
            true, "Build - Restrictions", "Allow Biomes - Margin", 25,
            Config.AcceptRange(0, 100),
            "Minimum distance from any disallowed biome before a portal can be built.\r\nThis prevents placing a portal just inside the edge of an allowed biome.");

        /// <summary>
        /// Filled by the static constructor with one entry per biome. GetBiomeMinAltitude returns 0
        /// for any biome that has no key here.
        /// </summary>
        private static readonly Dictionary<Heightmap.Biome, ConfigEntry<int>> AllowBiomeMinAltitude =
            new Dictionary<Heightmap.Biome, ConfigEntry<int>>();

        /// <summary>
        /// Assigned in the static constructor, not at its declaration. It must be set before the
        /// tower-height loop, because that loop reads TowerHeightDefault.Definition.Key while
        /// building its descriptions, and the field is null until then.
        /// </summary>
        private static readonly ConfigEntry<int> TowerHeightDefault;

        public static readonly ConfigEntry<int> TowerAreaClearance = Config.Define(
            true, "Build - Tower", "Tower Area Clearance", 2,
            Config.AcceptRange(1, 5),
            "Portals built on towers must have this much clearance from terrain around them.\r\nCan't build near a rock wall for example. (Radius-XZ)\r\n[Individual biomes can override this]");

        /// <summary>
        /// Per-biome tower heights in the range -1 to 25. A value of -1 means "use
        /// TowerHeightDefault", and GetBiomeTowerHeight resolves that case.
        /// </summary>
        private static readonly Dictionary<Heightmap.Biome, ConfigEntry<int>> TowerHeightBiome =
            new Dictionary<Heightmap.Biome, ConfigEntry<int>>();

        /// <summary>
        /// Each entry follows the Name:Count form seen in the defaults, such as "ElderBark:20" for
        /// twenty of that item.
        /// </summary>
        public static readonly ConfigEntry<StringList> CraftPortalWoodResources = Config.Define(
            true, "Build - Cost", "Portal Wood - Resources",
            new StringList { "GreydwarfEye:10", "ElderBark:20", "SurtlingCore:2" },
            "List of resources required to build a Wood Portal (Vanilla: GreydwarfEye:10, FineWood:20, SurtlingCore:2)");

        /// <summary>
        /// The acceptable values come from Jotunn's CraftingStations.GetAcceptableValueList, so the
        /// setting is limited to the station names that list offers.
        /// </summary>
        public static readonly ConfigEntry<string> CraftPortalWoodStation = Config.Define(
            true, "Build - Cost", "Portal Wood - Station", "Workbench",
            CraftingStations.GetAcceptableValueList(),
            "Crafting station required to build the wood portal");

        public static readonly ConfigEntry<StringList> CraftPortalStoneResources = Config.Define(
            true, "Build - Cost", "Portal Stone - Resources",
            new StringList { "GreydwarfEye:10", "Grausten:30", "MoltenCore:2" },
            "List of resources required to build a Stone Portal (Vanilla: GreydwarfEye:10, Grausten:30, MoltenCore:2)");

        public static readonly ConfigEntry<string> CraftPortalStoneStation = Config.Define(
            true, "Build - Cost", "Portal Stone - Station", "Stonecutter",
            CraftingStations.GetAcceptableValueList(),
            "Crafting station required to build the stone portal");

        /// <summary>
        /// Another portal-type set joined with |. By default both wood and stone portals need heavy
        /// support.
        /// </summary>
        public static readonly ConfigEntry<Portal.PortalType> CraftRequiresHeavySupport = Config.Define(
            true, "Build - Cost", "Requires Heavy Support",
            Portal.PortalType.PortalWood | Portal.PortalType.PortalStone,
            "These portals are required to have heavy support. Build them on a strong foundation or they will collapse.\r\n[WARNING: If you have an exiting world with wood portals on wood platforms they will collapse!\r\nThe default is to require a stone tower to be built before a portal can be placed for added challenge, wood tower is easy\r\nTurn off PortalWood if you want wooden portals to be built on wooden platforms.\r\nFor new games the defaults are correct, stone towers required everywhere\r\nHeavy support mats are ground/stone/iron/etc. Light support mats are woods]\r\n(Vanilla: PortalWood = off, PortalStone = on)");

        /// <summary>
        /// Must stay declared above FractureItemAmount. Field initializers run in textual order,
        /// and that entry reads FractureItem.Definition.Key for its description; if moved below,
        /// FractureItem would still be null at that point and type initialization would throw.
        /// </summary>
        public static readonly ConfigEntry<string> FractureItem = Config.Define(
            true, "Portal - Rune", "Fracture Item", "Thunderstone",
            "Prefab name of the item that is required to fracture Runestones.");

        /// <summary>
        /// Accepted range is 1 to 50. The description quotes the key of the fracture item setting,
        /// not its current value.
        /// </summary>
        public static readonly ConfigEntry<int> FractureItemAmount = Config.Define(
            true, "Portal - Rune", "Fracture Item - Amount", 1,
            Config.AcceptRange(1, 50),
            "The amount of \"" + FractureItem.Definition.Key + "\" required.");

        public static readonly ConfigEntry<bool> RuneShardConsumable = Config.Define(
            true, "Portal - Rune", "Rune Shard - Consumable", true,
            "Do you want to eat this rock?\r\n[logout required for changes to take effect]");

        public static readonly ConfigEntry<bool> RuneShardMageTable = Config.Define(
            true, "Portal - Rune", "Rune Shard - Mage Table", true,
            "Can be used on Galdr Tables\r\n[logout required for changes to take effect]");

        /// <summary>
        /// Accepted range is 1 to 3000, with a default of 1200.
        /// </summary>
        public static readonly ConfigEntry<int> RuneShardWeight = Config.Define(
            true, "Portal - Rune", "Rune Shard - Weight", 1200,
            Config.AcceptRange(1, 3000),
            "The weight of a rune shard.\r\n[Very heavy by default because it should be a challenge to haul it up a mountain in a cart]\r\n[logout required for changes to take effect]");

        /// <summary>
        /// The upper bound comes from RuneID.MaxGroup, and the lower bound of 1 keeps at least one
        /// group available. The default of 1 places every player in the same group.
        /// </summary>
        public static readonly ConfigEntry<int> RuneStonePortalGroups = Config.Define(
            true, "Portal - Rune", "Rune Shard - Portal Groups", 1,
            Config.AcceptRange(1, RuneID.MaxGroup),
            "Total number of portal groups available. Each group is a slightly diff version of reality.\r\nLarger servers with many players can have the players in diff groups so they don't all see the same symbols.\r\nSmall friends may want to all share the same reality, in which case one shared group is enough.\r\nEach Runestone will look the same to all players who are part of the same group.\r\nIf two players are in different groups and stand at the same Runestone they will see diff symbols.\r\nIf they are in the same group they will see the same symbols at that Runestone.\r\nGroups are controlled via the player key: portalgroup\r\nNote, group 0 is the default group if no group is assigned.\r\nTo have all players see the same symbols set this to 1 to force all players into the same group.\r\nIf this config is greater than 1 then players are assigned to a random group if they do not have one when they next login.\r\nAdmin command syntax:\r\n- zen_portalgroup N\r\nSet another player's group who is logged on:\r\n- Turn on command relay in Zen.ModLib configs:\r\n- relay playername zen_portalgroup N\r\nRemove a player from all groups and let the system assign them a random one on next login:\r\n- first, figure out what group they are in using listkeys, then remove their key:\r\n- relay playername removekeyplayer portalgroup N\r\n- ask the player to logout/login to allow the system to assign a new group, or kick them to force it.");

        /// <summary>
        /// The upper bound comes from RuneID.MaxChannel. With the default of 4, each biome offers
        /// four channels.
        /// </summary>
        public static readonly ConfigEntry<int> RuneStoneChannelsPerBiome = Config.Define(
            true, "Portal - Rune", "Rune Shard - Channels Per Biome", 4,
            Config.AcceptRange(1, RuneID.MaxChannel),
            "Total number of unique channels available per biome.\r\nHigher numbers make it easier to find open channels on Runestone.\r\nLower numbers make it harder and requires venturing into different biomes to find open channels.\r\nNOTE: Changing this on existing worlds may cause existing Runestones to be assigned different symbols.");

        /// <summary>
        /// Measured in seconds within 30 to 600, so the default of 120 is two minutes in the drift.
        /// </summary>
        public static readonly ConfigEntry<int> PortalDriftSeconds = Config.Define(
            true, "Portal - Drift", "Seconds Per Drift", 120,
            Config.AcceptRange(30, 600),
            "Number of seconds to spend in the drift.");

        /// <summary>
        /// Stored as a Vector3 with a default of (0, 30, 0).
        /// </summary>
        public static readonly ConfigEntry<Vector3> PortalDriftTarget = Config.Define(
            true, "Portal - Drift", "Drift Location", new Vector3(0, 30, 0),
            "Where does the drift send you?");

        /// <summary>
        /// A probability from 0 to 1. The default of 0.5 gives even odds, and 1 guarantees success.
        /// </summary>
        public static readonly ConfigEntry<float> PortalDriftSuccessChance = Config.Define(
            true, "Portal - Drift", "Drift Success Chance", 0.5f,
            Config.AcceptRange(0.0f, 1.0f),
            "How likely is it that you will drift successfully? (1 = guaranteed success)");

        public static readonly ConfigEntry<bool> PortalDriftAllowNoTeleportItems = Config.Define(
            true, "Portal - Drift", "Allow No-Teleport Items", true,
            "No-teleport items can be brought back when drifting, otherwise dropped on recall.\r\nMage tables can bring no-teleport items, otherwise they can not.");

        public static readonly ConfigEntry<bool> PortalDriftCameraFX = Config.Define(
            true, "Portal - Drift", "Apply Camera FX", true,
            "Apply camera effects.");

        public static readonly ConfigEntry<string> FuelItemPortalWood = Config.Define(
            true, "Portal - Fuel", "Wood Portal Fuel Item", "BoneFragments",
            "Prefab name of the fuel item for wood portals, leave blank for no fuel requirement");

        public static readonly ConfigEntry<string> FuelItemPortalStone = Config.Define(
            true, "Portal - Fuel", "Stone Portal Fuel Item", "CharredBone",
            "Prefab name of the fuel item for stone portals, leave blank for no fuel requirement");

        /// <summary>
        /// Accepted range is 1 to 60. The key labels the amount in minutes, with a default of 10.
        /// </summary>
        public static readonly ConfigEntry<int> FuelMax = Config.Define(
            true, "Portal - Fuel", "Max Fuel (Minutes)", 10,
            Config.AcceptRange(1, 60),
            "Max amount of units of fuel a portal can hold.");

        /// <summary>
        /// Runs once, after every field initializer above. It defines the min-altitude entries
        /// first, then TowerHeightDefault, then the per-biome tower entries, because the last group
        /// depends on the default already existing.
        /// </summary>
        static Configs()
        {
            // Nine biomes are listed. Only Mountain has a nonzero default (120); the rest allow
            // building from altitude 0.
            var minAltitudeDefaults = new Dictionary<Heightmap.Biome, int>
            {
                [Heightmap.Biome.Meadows] = 0,
                [Heightmap.Biome.BlackForest] = 0,
                [Heightmap.Biome.Swamp] = 0,
                [Heightmap.Biome.Mountain] = 120,
                [Heightmap.Biome.Plains] = 0,
                [Heightmap.Biome.Mistlands] = 0,
                [Heightmap.Biome.AshLands] = 0,
                [Heightmap.Biome.DeepNorth] = 0,
                [Heightmap.Biome.Ocean] = 0,
            };

            // Creates one entry per biome listed above. The key embeds the enum name, for example
            // "Min Altitude - Mountain", and every entry shares the 0 to 500 range.
            foreach (var biome in minAltitudeDefaults.Keys)
            {
                AllowBiomeMinAltitude[biome] = Config.Define(
                    true, "Build - Restrictions", $"Min Altitude - {biome}", 
                    minAltitudeDefaults[biome],
                    Config.AcceptRange(0, 500),
                    $"Only allow portals to be built above this altitude in the {biome}.");
            }

            // Accepted range is 0 to 25, with a default of 5. This must come before the loop that
            // follows.
            TowerHeightDefault = Config.Define(
                true, "Build - Tower", "Tower Height", 5,
                Config.AcceptRange(0, 25),
                "Portals must be built on a structure at least this tall.\r\n[Individual biomes can override this]");

            // Lists the same nine biomes as the min-altitude table, but as a separate literal
            // array. A biome dropped from this array gets no override entry, so
            // GetBiomeTowerHeight falls back to TowerHeightDefault for it.
            foreach (var biome in new[]
            {
                Heightmap.Biome.Meadows,
                Heightmap.Biome.BlackForest,
                Heightmap.Biome.Swamp,
                Heightmap.Biome.Mountain,
                Heightmap.Biome.Plains,
                Heightmap.Biome.Mistlands,
                Heightmap.Biome.AshLands,
                Heightmap.Biome.DeepNorth,
                Heightmap.Biome.Ocean,
            })
            {
                // Defaults to -1 so that every biome follows TowerHeightDefault until it is set.
                // The range begins at -1 only so that this sentinel is valid.
                TowerHeightBiome[biome] = Config.Define(
                    true, "Build - Tower",
                    $"Tower Height - {biome}", -1,
                    Config.AcceptRange(-1, 25),
                    $"Portals must be built on structures this tall above the ground in {biome}.\r\n[Set to {-1} to use the default value: {TowerHeightDefault.Definition.Key}]");
            }
        }

        /// <summary>
        /// Picks the wood or stone entry by an exact match on portalType. A combined value such as
        /// PortalWood | PortalStone, or any other value, matches neither arm and throws
        /// ArgumentOutOfRangeException, so callers must pass a single portal type.
        /// </summary>
        public static T GetConfigValue<T>(
            Portal.PortalType portalType, ConfigEntry<T> configWood, ConfigEntry<T> configStone) =>
            portalType switch
            {
                Portal.PortalType.PortalWood => configWood.Value,
                Portal.PortalType.PortalStone => configStone.Value,
                _ => throw new ArgumentOutOfRangeException(nameof(portalType))
            };
        /// <summary>
        /// Finds the biome at the given world position with Heightmap.FindBiome and then defers to
        /// the biome overload.
        /// </summary>
        public static int GetBiomeMinAltitude(Vector3 position) =>
            GetBiomeMinAltitude(Heightmap.FindBiome(position));

        /// <summary>
        /// Returns 0 for a biome with no entry, such as a combined or unlisted biome value, so that
        /// altitude imposes no limit there. For example, with the defaults, Mountain returns 120
        /// and Plains returns 0.
        /// </summary>
        public static int GetBiomeMinAltitude(Heightmap.Biome biome) =>
            AllowBiomeMinAltitude.TryGetValue(biome, out var entry)
                ? entry.Value
                : 0;

        /// <summary>
        /// Finds the biome at the given position and then resolves its tower height through the
        /// biome overload.
        /// </summary>
        public static int GetBiomeTowerHeight(Vector3 position) =>
            GetBiomeTowerHeight(Heightmap.FindBiome(position));

        /// <summary>
        /// Uses the biome's own entry only when it exists and is above -1; otherwise it uses
        /// TowerHeightDefault. For example, with the default of 5, a Mountain entry of -1 yields 5,
        /// a Mountain entry of 8 yields 8, and a biome missing from the dictionary yields 5.
        /// </summary>
        public static int GetBiomeTowerHeight(Heightmap.Biome biome) =>
            TowerHeightBiome.TryGetValue(biome, out var entry) && entry.Value > -1
                ? entry.Value
                : TowerHeightDefault.Value;
    }
}
