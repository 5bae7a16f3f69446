/*
 * Tests the mod's console commands, each run through Host.Run, which returns what the command
 * printed. zen_portalrune drops two rune shards built from a hex ID, from biome, channel and
 * group, or at random. Bad input gets a message and the syntax line and drops nothing. The tests
 * also cover zen_portalcure, the zen_portalrunedebug listing and zen_portalgroup, and the portal
 * group a player is given on spawn. Settings such as RuneStonePortalGroups are set before each
 * command, since the allowed group range follows them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ZenPortal.Tests;

public class CommandTests
{
    /// <summary>
    /// Every refusal of zen_portalrune ends with this line after its own message.
    /// </summary>
    private const string RuneSyntax = "Syntax: zen_portalrune -random [biome] [channel] [group] | [hexID]";

    private static RuneID[] DroppedRunes() => Host.Drops().Select(d =>
    {
        // Every dropped item must carry a rune ID, or the test fails here. The IDs are returned in
        // drop order.
        Assert.True(d.m_itemData.TryGetRuneID(out var id));
        return id;
    }).ToArray();

    [Fact]
    public void Portalrune_with_an_id_drops_two_shards_of_that_rune_ahead_of_the_player()
    {
        var player = Host.World();

        Host.Run("zen_portalrune 0C45");

        var drops = Host.Drops();
        Assert.Equal(2, drops.Length);
        Assert.All(drops, d => Assert.Equal("0C45", d.m_itemData.GetRuneDataInternal()));
        // The two shards hold separate ItemData objects, so changing one leaves the other as it
        // was.
        Assert.NotSame(drops[0].m_itemData, drops[1].m_itemData);
        var spot = player.transform.position + player.transform.forward + Vector3.up;
        // Both shards land within 0.31 m of the point 1 m ahead of the player and 1 m up.
        Assert.All(drops, d => Assert.InRange(Vector3.Distance(d.transform.position, spot), 0f, 0.31f));
    }

    [Fact]
    public void Portalrune_with_biome_channel_and_group_builds_that_rune()
    {
        Host.World();

        // The arguments are biome, channel and group, and a lowercase biome name is accepted.
        Host.Run("zen_portalrune mountain 3 1");

        Assert.Equal(2, DroppedRunes().Length);
        Assert.All(DroppedRunes(), id => Assert.Equal((Heightmap.Biome.Mountain, 3, 1), (id.Biome, id.Channel, id.Group)));
    }

    [Fact]
    public void Portalrune_random_gives_a_teleport_biome_and_channel_and_group_in_range()
    {
        Host.World();
        Configs.RuneStonePortalGroups.Value = 4;

        for (int i = 0; i < 10; i++) Host.Run("zen_portalrune -randomize");

        var ids = DroppedRunes();
        // Ten runs of two shards each give 20 IDs. With 4 groups each group must fall in 0..3, and
        // each channel in 0..31.
        Assert.Equal(20, ids.Length);
        Assert.All(ids, id =>
        {
            Assert.True(id.Biome.IsTeleportBiome());
            Assert.InRange(id.Channel, 0, 31);
            Assert.InRange(id.Group, 0, 3);
        });
    }

    [Theory]
    [InlineData("zen_portalrune", "")]
    [InlineData("zen_portalrune lava 1 1", "Invalid biome: lava")]
    [InlineData("zen_portalrune Mountain x 1", "Invalid chan: x")]
    [InlineData("zen_portalrune Mountain 1 x", "Invalid group: x")]
    [InlineData("zen_portalrune XYZ", "Invalid argument: XYZ")]
    [InlineData("zen_portalrune Mountain 1", "Invalid number of arguments")]
    public void Portalrune_refuses_bad_input_with_its_message_and_the_syntax(string command, string message)
    {
        Host.World();

        var output = Host.Run(command);

        // The message, a newline and the syntax are joined. For the bare command the message is
        // empty, so the leading newline is trimmed and only the syntax is expected.
        Assert.Equal((message + "\n" + RuneSyntax).TrimStart('\n'), output);
        Assert.Empty(Host.Drops());
    }

    [Fact]
    public void Portalcure_makes_a_sick_player_well_and_forgets_the_saved_time()
    {
        var player = Host.World();
        StatusEffects.PortalSickness.Inflict(player, -1, false);
        Engine.Run(2.5f);
        // After 2.5 s of sickness the time left is saved in the player's custom data.
        Assert.True(player.m_customData.ContainsKey("ZenPortalSicknessTimeLeft"));

        Host.Run("zen_portalcure");

        Assert.False(StatusEffects.PortalSickness.IsSick(player));
        Assert.False(player.m_customData.ContainsKey("ZenPortalSicknessTimeLeft"));
    }

    [Fact]
    public void Portalrunedebug_lists_the_glyphs_and_each_shard_with_its_data()
    {
        var player = Host.World();
        var shard = Host.GiveShard(player, new RuneID(Heightmap.Biome.Swamp, 5, 2));
        var blank = ItemRuneShard.Prefab.m_itemData.Clone();
        player.GetInventory().AddItem(blank);

        // The first line shows the glyph count and all glyphs. Then each shard follows in
        // inventory order, and a shard with no rune shows (null).
        var output = Host.Run("zen_portalrunedebug").Split('\n');

        Assert.Equal(new[]
        {
            $"32 Glyphs: {string.Concat(RuneID.Symbols)}",
            $"ZenRuneShard ({shard.m_gridPos}) Data: {new RuneID(Heightmap.Biome.Swamp, 5, 2)}",
            $"ZenRuneShard ({blank.m_gridPos}) Data: (null)",
        }, output);
    }

    [Fact]
    public void Portalrunedebug_reports_a_duplicate_glyph_as_an_error()
    {
        Host.World();
        var saved = RuneID.Symbols[1];
        // Copying glyph 0 over glyph 1 makes a duplicate. Symbols is shared static state, so the
        // finally block puts the glyph back for the other tests.
        RuneID.Symbols[1] = RuneID.Symbols[0];
        try
        {
            Assert.StartsWith("ERROR: Symbol duplicate: " + RuneID.Symbols[0], Host.Run("zen_portalrunedebug"));
        }
        finally
        {
            RuneID.Symbols[1] = saved;
        }
    }

    [Fact]
    public void Portalgroup_stores_the_group_on_the_player()
    {
        var player = Host.World();
        Configs.RuneStonePortalGroups.Value = 4;

        // Group 2 fits the range 0..3 that 4 groups give.
        Assert.Equal("Assigned to group: 2", Host.Run("zen_portalgroup 2"));
        Assert.Equal(2, player.GetPortalGroup());
    }

    [Theory]
    [InlineData("zen_portalgroup 4")]
    [InlineData("zen_portalgroup")]
    public void Portalgroup_outside_the_range_prints_the_syntax(string command)
    {
        var player = Host.World();
        Configs.RuneStonePortalGroups.Value = 4;

        // With 4 groups, 4 is out of range, and a missing argument is refused too. Either way only
        // the syntax is printed and no group is stored.
        Assert.Equal("Syntax: zen_portalgroup [0-3]", Host.Run(command));
        Assert.False(player.HasPortalGroup());
    }

    [Fact]
    public void Spawning_with_several_groups_gives_a_new_player_a_random_group_once()
    {
        var player = Host.World();
        Configs.RuneStonePortalGroups.Value = 4;

        player.OnSpawned();
        var group = player.GetPortalGroup();
        // The log count is taken between the two spawns. The check below then shows the second
        // spawn logs the group already stored.
        int logged = BepInEx.Logging.Logger.Lines.Count;
        player.OnSpawned();

        Assert.InRange(group, 0, 3);
        // A second spawn neither adds a second portalgroup unique nor changes the group.
        Assert.Single(player.m_uniques, k => k.StartsWith("portalgroup"));
        Assert.Equal(group, player.GetPortalGroup());
        Assert.Contains(BepInEx.Logging.Logger.Lines.Skip(logged), l => l.EndsWith($"Player is using portal group {group}"));
    }

    [Fact]
    public void Spawning_with_one_group_stores_nothing_and_the_group_reads_zero()
    {
        var player = Host.World();

        // The group count is left at its default here, which the test name gives as one group.
        player.OnSpawned();

        Assert.False(player.HasPortalGroup());
        // A player with no stored group reads as group 0.
        Assert.Equal(0, player.GetPortalGroup());
    }
}
