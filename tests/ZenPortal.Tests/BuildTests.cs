/*
 * Tests the mod's rules for placing portals in a world started by Host.World(), which hands back
 * the player. Each test aims the placement ghost at a point, presses place and checks whether a
 * piece now stands there. The rules tested are the biomes each portal type may use, the height
 * above ground, the margin to other biomes, things near the tower, the admin override, support on
 * a tower and the crafting costs applied by Config.Sync. Set changes one setting by its key before
 * the build, so each row of a theory can loosen or tighten a single rule.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zen.Lib.Config;

namespace ZenPortal.Tests;

public class BuildTests
{
    // 10 m above the Mountain's top at the origin (ground 200); 1 km east (Meadows, ground 45); 1 km
    // south (AshLands, ground 60). At x = 460 the 64 m terrain tile reaching past x = 500 has a Meadows corner.
    private static readonly Vector3 Tower = new(0, 210, 0);
    private static readonly Vector3 Meadows = new(1000, 46, 0);
    private static readonly Vector3 AshLands = new(0, 100, -1000);
    /// <summary>
    /// The same refusal text comes up for a wood portal only 4 m above the Mountain ground (y 204)
    /// and for a runestone crowding the tower top.
    /// </summary>
    private const string Stone = "The portal must stand on a tall stone tower";

    /// <summary>
    /// Both the ghost that is placed and the cost that is read come from the registered prefab's
    /// Piece.
    /// </summary>
    private static Piece Prefab(string name) => ZNetScene.instance.GetPrefab(name).GetComponent<Piece>();

    private static void Set(string key, int value)
    {
        // A null key leaves every setting at its default, so InlineData rows with no key test the
        // default rules.
        if (key == null) return;
        var entry = Host.Settings().Single(s => s.Definition.Key == key);
        // An enum setting gets the integer turned into the enum member of that number. Any other
        // setting gets the integer as is.
        entry.BoxedValue = entry.SettingType.IsEnum ? System.Enum.ToObject(entry.SettingType, value) : value;
    }

    /// <summary>
    /// Unity's Vector3 == compares within a tiny tolerance, so a piece placed at the aimed point
    /// counts as standing there.
    /// </summary>
    private static bool Built(string prefab, Vector3 at) => Object.FindObjectsByType<Piece>(FindObjectsSortMode.None)
        .Any(p => Utils.GetPrefabName(p.name) == prefab && p.transform.position == at);

    /// <summary>Aims the ghost at the point and presses place; true when the piece stands there.</summary>
    private static bool Build(Player player, string prefab, Vector3 at)
    {
        player.MovePlacementGhost(Prefab(prefab), at);
        // Validity is read before PlacePiece, which may move on to a new ghost. The assert then
        // ties it to the scene, so a ghost that claims to be valid but builds nothing fails the
        // test.
        bool ghostValid = player.m_placementGhostValid;
        player.PlacePiece();
        Assert.Equal(ghostValid, Built(prefab, at));
        return ghostValid;
    }

    [Fact]
    public void A_wood_portal_is_built_on_a_mountain_tower_and_refused_in_the_meadows()
    {
        var player = Host.World();

        Assert.True(Build(player, "portal_wood", Tower));
        Assert.False(Build(player, "portal_wood", Meadows));

        Assert.Equal(Player.PlacementStatus.WrongBiome, player.m_placementStatus);
        // The game's plain message comes first. The mod's message follows, adding in a smaller
        // line the biomes the wood portal needs.
        Assert.Equal(new[] { "Wrong biome", "Wrong biome\n<size=70%>Needs: Mountain</size>" }, Host.Messages.TakeLast(2));
    }

    [Theory]
    [InlineData("portal_stone", "AshLands", null)]
    [InlineData("portal_stone", "Meadows", "Needs: Mountain, Ashlands")]
    [InlineData("portal_wood", "AshLands", "Needs: Mountain")]
    public void Each_portal_type_stands_only_in_its_allowed_biomes(string prefab, string where, string need)
    {
        var player = Host.World();

        bool built = Build(player, prefab, where == "AshLands" ? AshLands : Meadows);

        // A null need means the biome is allowed. The stone portal stands in the Ashlands but not
        // in the Meadows, and the wood portal needs the Mountain.
        Assert.Equal(need == null, built);
        if (need != null) Assert.Equal($"Wrong biome\n<size=70%>{need}</size>", Host.LastMessage);
    }

    [Theory]
    [InlineData("portal_wood", 460, 300, null, 0, "Too close to Meadows")]
    [InlineData("portal_wood", 0, 140, null, 0, "Too low, build it 10m higher")]
    [InlineData("portal_wood", 0, 210, "Min Altitude - Mountain", 200, "Too low, build it 20m higher")]
    [InlineData("portal_wood", 0, 204, null, 0, Stone)]
    [InlineData("portal_stone", 0, 204, "Requires Heavy Support", 1, "The portal must stand on a tall tower")]
    public void Refusals_in_an_allowed_biome_name_their_reason(string prefab, float x, float y, string key, int value, string message)
    {
        var player = Host.World();
        // Rows that need one rule tightened set it here. With Requires Heavy Support at 1 (wood
        // portal only, as the support test below marks it), the stone portal's refusal drops the
        // word stone.
        Set(key, value);

        Assert.False(Build(player, prefab, new Vector3(x, y, 0)));

        // The refusal leaves the ghost invalid as well, not just unbuilt.
        Assert.False(player.m_placementGhostValid);
        Assert.Equal(message, Host.LastMessage);
    }

    [Theory]
    [InlineData("Allow Biomes - Margin", 0, 460, 300)]
    [InlineData("Tower Height - Mountain", 1, 0, 204)]
    [InlineData("Tower Height", 1, 0, 204)]
    [InlineData("Tower Height - Mountain", 0, 0, 201)]
    public void Settings_loosen_the_rules_they_name(string key, int value, float x, float y)
    {
        var player = Host.World();
        // A margin of 0 lets the spot 460 m east pass despite its Meadows corner. A tower height
        // of 1, general or for the Mountain, lets y 204 pass. A Mountain tower height of 0 lets y
        // 201 pass, just 1 m above the ground at 200.
        Set(key, value);

        Assert.True(Build(player, "portal_wood", new Vector3(x, y, 0)));
    }

    // Crypt2: exterior 12 m + range 10 m reaches the portal 20 m away; the rune stone is 2.5 m off its axis.
    [Theory]
    [InlineData("Crypt2", 20, 200, "Prevent Near Dungeon - Range", 10, false)]
    [InlineData("Crypt2", 20, 200, "Prevent Near Dungeon - Range", 0, true)]
    [InlineData("Runestone_Mountains", 3, 206, "Tower Area Clearance", 2, true)]
    [InlineData("Runestone_Mountains", 3, 206, "Tower Area Clearance", 3, false)]
    public void Things_near_the_portal_block_it_within_their_setting(string obstacle, float x, float y, string key, int value, bool built)
    {
        var player = Host.World();
        GameHost.Place(obstacle, new Vector3(x, y, 0), Quaternion.identity);
        // The runestone is 2.5 m off the portal's axis, so a clearance of 2 leaves it outside and
        // the portal is built, while a clearance of 3 takes it in and blocks the portal.
        Set(key, value);

        Assert.Equal(built, Build(player, "portal_wood", Tower));

        // A dungeon nearby gives the game's generic message, while a runestone on the tower gives
        // the tower message.
        if (!built) Assert.Equal(obstacle == "Crypt2" ? "Invalid placement" : Stone, Host.LastMessage);
    }

    [Theory]
    [InlineData("portal_wood", true, true, false, true)]
    [InlineData("portal_wood", true, false, false, false)]
    [InlineData("portal_wood", false, false, true, true)]
    [InlineData("stone_wall_4x2", false, false, false, true)]
    public void Admin_key_portals_allowed_everywhere_and_other_pieces_skip_the_rules(
        string prefab, bool god, bool alt, bool everywhere, bool built)
    {
        var player = Host.World();
        player.SetGodMode(god);
        // God mode alone does not lift the biome rule; it takes god mode and Alt held together.
        // Setting the wood portal's biomes to All lifts the rule without god mode, and a stone
        // wall is never checked.
        if (alt) ZInput.s_pressed.Add(KeyCode.LeftAlt);
        if (everywhere) Configs.AllowBiomesPortalWood.Value = Heightmap.Biome.All;
        try
        {
            Assert.Equal(built, Build(player, prefab, Meadows));
        }
        finally
        {
            // The held key is shared input state, so it is released even when the assert fails, or
            // later tests would run as admin.
            ZInput.s_pressed.Remove(KeyCode.LeftAlt);
        }
    }

    [Fact]
    public void A_ghost_the_game_already_refused_stays_refused_without_a_reason_of_the_mod()
    {
        var player = Host.World();
        // The guard stone is placed 5 m along +z from the Meadows spot, so that spot falls in its
        // private zone.
        GameHost.Place("guard_stone", Meadows + Vector3.forward * 5, Quaternion.identity);
        // This failing build leaves "Too close to Meadows" as the last message. The pair checked
        // below then shows the Meadows attempt added just one message, the game's, and no "Wrong
        // biome".
        Build(player, "portal_wood", new Vector3(460, 300, 0));

        Assert.False(Build(player, "portal_wood", Meadows));

        Assert.Equal(Player.PlacementStatus.PrivateZone, player.m_placementStatus);
        Assert.Equal(new[] { "Too close to Meadows", "Invalid placement" }, Host.Messages.TakeLast(2));
    }

    private static bool Stands(string prefab, float support, WearNTear.MaterialType? material = null)
    {
        var go = GameHost.Place(prefab, Meadows, Quaternion.identity);
        var wnt = go.GetComponent<WearNTear>();
        wnt.m_support = support;
        if (material != null) wnt.m_materialType = material.Value;
        Engine.Step(0.1f);
        // Returning the GameObject uses Unity's bool conversion, which is false once the piece was
        // destroyed by its weak support during the step.
        return go;
    }

    [Fact]
    public void A_wood_portal_on_light_support_breaks_and_drops_its_cost()
    {
        Host.World();

        Assert.True(Stands("portal_wood", 100));
        Assert.False(Stands("portal_wood", 50));

        var drops = Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Select(d => Utils.GetPrefabName(d.name));
        // The broken portal's cost comes back as one drop per item type. These are the same three
        // items as the wood portal's default cost checked in the config test.
        Assert.Equal(new[] { "ElderBark", "GreydwarfEye", "SurtlingCore" }, drops.OrderBy(n => n));
    }

    [Theory]
    [InlineData("portal_stone", 1, null, true)] // PortalWood only: an unflagged portal drops to 10
    [InlineData("portal_stone", 2, WearNTear.MaterialType.Wood, true)] // PortalStone only: the game's own 10
    [InlineData("piece_workbench", 3, null, true)]
    [InlineData("stone_wall_4x2", 0, null, false)]
    public void Support_of_50_holds_a_piece_only_when_its_minimum_is_10(
        string prefab, int heavy, WearNTear.MaterialType? material, bool stands)
    {
        Host.World();
        Set("Requires Heavy Support", heavy);

        // Each setting value makes a different piece hold at support 50. A stone wall falls at 50
        // under the setting 0.
        Assert.Equal(stands, Stands(prefab, 50, material));
    }

    private static string Cost(string prefab)
    {
        // Each resource gives "prefab:amount" and the station's name comes last, for example
        // "GreydwarfEye:10 ElderBark:20 SurtlingCore:2 piece_workbench".
        var piece = Prefab(prefab);
        var items = piece.m_resources.Select(r => $"{Utils.GetPrefabName(r.m_resItem.name)}:{r.m_amount}");
        return string.Join(" ", items.Append(piece.m_craftingStation.name));
    }

    [Fact]
    public void Config_sync_gives_each_portal_its_configured_cost_and_station()
    {
        Host.World();
        Configs.CraftPortalWoodResources.Value = new StringList { "Stone:5", "Thunderstone:1" };
        Configs.CraftPortalWoodStation.Value = "GaldrTable";
        Configs.CraftPortalStoneResources.Value = new StringList { "FineWood:3" };
        Configs.CraftPortalStoneStation.Value = "Workbench";
        // Setting the config values changes nothing yet; the wood portal still has its default
        // cost until Config.Sync applies them.
        Assert.Equal("GreydwarfEye:10 ElderBark:20 SurtlingCore:2 piece_workbench", Cost("portal_wood"));

        Config.Sync();

        // The station written "GaldrTable" in the config becomes the piece_magetable prefab.
        Assert.Equal("Stone:5 Thunderstone:1 piece_magetable", Cost("portal_wood"));
        Assert.Equal("FineWood:3 piece_workbench", Cost("portal_stone"));
    }

    [Fact]
    public void An_empty_cost_list_or_blank_station_keeps_what_the_piece_has()
    {
        Host.World();
        Configs.CraftPortalStoneResources.Value = new StringList();
        Configs.CraftPortalStoneStation.Value = "";

        Config.Sync();

        // After Sync the stone portal still has its default cost and station.
        Assert.Equal("GreydwarfEye:10 Grausten:30 MoltenCore:2 piece_stonecutter", Cost("portal_stone"));
    }
}
