/*
 * Drives the rune-shard drift through the game's own inventory, popup and crafting-table paths and
 * checks what results: the tombstone and death pin, the arrival position, inverted colours, the
 * slow-fall effect, the eitr cost and the refusal messages. Each test starts from World(), which
 * gives it a fresh host world, sets the success chance and drift target after the settings reset,
 * and seeds Unity's random generator with 7 so rolls and chosen zones repeat. Time only moves
 * through Engine.Run and Engine.Step, so every asserted delay follows the drift's own schedule.
 * Dispose puts back the random state and input delay, because xUnit builds a new instance for each
 * test.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;
using ZenPortal.StatusEffects;

namespace ZenPortal.Tests;

public class DriftTests : System.IDisposable
{
    /// <summary>
    /// Plains rune used by most tests; its mystic symbols appear on the tombstone text and the
    /// table popup header.
    /// </summary>
    private static readonly RuneID Plains = new(Heightmap.Biome.Plains, 3, 0);
    /// <summary>
    /// Red row of the channel mixer while colours are inverted; Vector3.right is the value checked
    /// once the drift is over.
    /// </summary>
    private static readonly Vector3 Inverted = new(0, 1, 1);
    /// <summary>
    /// Drift target; the arrival check adds the terrain height at its x and z to y, so the 30 is a
    /// height above the ground.
    /// </summary>
    private static readonly Vector3 Far = new(1000, 30, 1000);
    /// <summary>
    /// Captured when xUnit constructs the class for a test, before World() reseeds the generator
    /// with InitState(7), so Dispose can restore the earlier state.
    /// </summary>
    private readonly Random.State _random = Random.state;

    public void Dispose()
    {
        Random.state = _random;
        PlayerController.SetTakeInputDelay(0);
    }

    /// <summary>
    /// Host.World() returns every setting to its default, so these values must be set after it;
    /// chance 1 makes every roll succeed and 0 makes every roll fail.
    /// </summary>
    private static Player World(float chance = 1)
    {
        var player = Host.World();
        Configs.PortalDriftSuccessChance.Value = chance;
        Configs.PortalDriftTarget.Value = Far;
        Random.InitState(7);
        return player;
    }

    /// <summary>
    /// The red row of the camera's colour-grading channel mixer is how these tests detect inverted
    /// colours.
    /// </summary>
    private static Vector3 Red =>
        GameCamera.instance.m_camera.GetComponent<PostProcessingBehaviour>().profile.colorGrading.settings.channelMixer.red;

    /// <summary>
    /// Looks the effect up by the stable hash of its name, the same hash LoadTests uses to check
    /// that it is registered.
    /// </summary>
    private static bool SlowFalling(Player p) => p.GetSEMan().HaveStatusEffect("SE_ZenPortal_SlowFallUngrounded".GetStableHashCode());

    /// <summary>
    /// Uses only x and z; the y of the argument is ignored.
    /// </summary>
    private static float Ground(Vector3 p) => WorldGenerator.instance.GetHeight(p.x, p.z);

    // Right-click in the inventory window, then answer yes, no or not at all.
    private static void Consume(ItemDrop.ItemData shard, bool? yes = true)
    {
        var gui = InventoryGui.instance;
        gui.Show();
        gui.OnRightClickItem(gui.m_playerGrid, shard, shard.m_gridPos);
        // With null neither button is pressed, so a popup that did open would still be on top; the
        // refusal cases rely on this to show that none opened.
        if (yes == true) ((YesNoPopup)UnifiedPopup.Top).Yes();
        if (yes == false) ((YesNoPopup)UnifiedPopup.Top).No();
    }

    // A Galdr table 2 m ahead, which the player looks at.
    private static CraftingStation Table(Player player)
    {
        // Setting m_hovering makes the table the target of the player's next item use, which is
        // what changes its hover prompt and the popup text.
        var go = GameHost.Place("piece_magetable", player.transform.position + player.transform.forward * 2, Quaternion.identity);
        player.m_hovering = go;
        return go.GetComponent<CraftingStation>();
    }

    [Fact]
    public void Eating_a_shard_leaves_a_grave_and_drifts_to_the_target_above_its_terrain()
    {
        var player = World();
        var shard = Host.GiveShard(player, Plains);
        player.GetInventory().TryAddItem(ObjectDB.instance.GetItemPrefab("Stone"), 5, out var stone);
        var start = player.transform.position;

        // Answers yes, so the shard is taken through the inventory right-click path.
        Consume(shard);

        // Accepting closes the popup and the inventory, takes the shard and starts the eat
        // animation before any game time passes.
        Assert.Null(UnifiedPopup.Top);
        Assert.False(InventoryGui.instance.IsVisible());
        Assert.Equal("Consumed Rune Shard", Host.LastMessage);
        Assert.False(player.GetInventory().ContainsItem(shard));
        Assert.Contains("eat", player.m_zanim.m_triggers);
        Assert.True(PortalDrift.IsActive());

        Engine.Run(4.7f); // struck: the grave is left and the player, hidden, is on the way
        var grave = Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None).Single();
        // The tombstone text is the localisation key followed by the rune's symbols, and the
        // tombstone holds the five stones that were carried.
        Assert.Equal("$tombstone_text " + Plains.ToMysticSymbols(), grave.m_nview.GetZDO().GetString(ZDOVars.s_text));
        Assert.Equal(5, grave.GetInventory().CountItems(stone.m_shared.m_name));
        Assert.Equal(0, player.GetInventory().NrOfItems());
        // The single pin is a death pin at the starting position, named after the shard.
        var pin = Minimap.instance.m_pins.Single();
        Assert.Equal((Minimap.PinType.Death, start, "Rune Shard"), (pin.m_type, pin.m_pos, Localization.instance.Localize(pin.m_name)));
        Assert.False(player.m_visEquipment.m_bodyModel.gameObject.activeSelf);
        Assert.True(player.IsTeleporting());

        // At 7 s after consuming, the player has arrived, is visible again, has inverted colours
        // and is slow-falling.
        Engine.Run(2.3f);
        // Exact match: with ground at 12 m under the target, the arrival y is 30 + 12 = 42.
        Assert.Equal(new Vector3(Far.x, Far.y + Ground(Far), Far.z), player.transform.position);
        Assert.True(player.m_visEquipment.m_bodyModel.gameObject.activeSelf);
        Assert.Equal(Inverted, Red);
        Assert.True(SlowFalling(player));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void When_the_drift_ends_after_a_warning_the_player_returns_above_the_start(bool allowNoTeleport)
    {
        var player = World();
        // A 30 s drift; the warning is expected between 19.5 s and 20.5 s after consuming, and by
        // 37 s the drift is over.
        Configs.PortalDriftSeconds.Value = 30;
        Configs.PortalDriftAllowNoTeleportItems.Value = allowNoTeleport;
        var start = player.transform.position;
        Consume(Host.GiveShard(player, Plains));
        Engine.Run(19.5f);
        // The ore is added during the drift; whether the return keeps it depends on
        // PortalDriftAllowNoTeleportItems, giving 3 when allowed and 0 otherwise.
        player.GetInventory().TryAddItem(ObjectDB.instance.GetItemPrefab("CopperOre"), 3, out var ore);
        Assert.True(PortalDrift.IsActive());
        Assert.DoesNotContain("The drift lets you go in 10 seconds", Host.Messages);

        Engine.Run(1);
        Assert.Equal("The drift lets you go in 10 seconds", Host.LastMessage);

        Engine.Run(16.5f);
        // The return lands 30 m straight above the starting position, not 30 m above the terrain.
        Assert.Equal(start + Vector3.up * 30, player.transform.position);
        Assert.Equal(allowNoTeleport ? 3 : 0, player.GetInventory().CountItems(ore.m_shared.m_name));
        Assert.Equal(Vector3.right, Red);
        Assert.False(PortalDrift.IsActive());
    }

    [Theory]
    [InlineData(true, Heightmap.Biome.Swamp)]
    [InlineData(false, Heightmap.Biome.Mountain)]
    public void A_failed_roll_drifts_into_the_rune_biome_when_known_else_into_a_known_biome(bool known, Heightmap.Biome expected)
    {
        // Chance 0 forces the failed roll; a known Swamp is used, otherwise the player lands in
        // Mountain, the biome of the starting world.
        var player = World(chance: 0);
        if (known) player.AddKnownBiome(Heightmap.Biome.Swamp);
        Consume(Host.GiveShard(player, new RuneID(Heightmap.Biome.Swamp, 1, 0)));

        Engine.Run(7);

        var pos = player.transform.position;
        Assert.Equal(expected, WorldGenerator.instance.GetBiome(pos));
        // Unlike a success, a failed roll lands on the ground, within three decimal places.
        Assert.Equal(Ground(pos), pos.y, 3);
        // Comparing with y set to 0 checks only that x and z moved away from the world origin.
        Assert.NotEqual(Vector3.zero, pos with { y = 0 });
    }

    [Theory]
    [InlineData("no", null)]
    [InlineData("sick", "You feel sick")]
    [InlineData("drifting", "Already connected")]
    [InlineData("off", "Can't use that here")]
    [InlineData("hotbar", "Can't use that here")]
    public void Refused_or_declined_drifts_keep_the_shard_and_the_player_in_place(string when, string message)
    {
        // Cases: "no" declines the popup, "sick" and "drifting" set up a blocking effect, "off"
        // turns consuming off, and "hotbar" uses the item directly instead of through the
        // inventory grid.
        var player = World();
        var shard = Host.GiveShard(player, Plains);
        var start = player.transform.position;
        if (when == "sick") PortalSickness.Inflict(player, -1, false);
        // Starts a drift directly, so the shard attempt finds one already active; IsActive stays
        // true only in this case.
        if (when == "drifting") PortalDrift.ApplyTo(player, new(), null);
        if (when == "off") Configs.RuneShardConsumable.Value = false;
        // Messages are counted from here, so only those caused by the attempt are compared.
        int seen = Host.Messages.Count;

        if (when == "hotbar") player.UseItem(null, shard, false);
        else Consume(shard, when == "no" ? false : null);

        // With no expected message the attempt must add no message at all.
        Assert.Equal(message == null ? [] : new[] { message }, Host.Messages.Skip(seen));
        Assert.Null(UnifiedPopup.Top);
        // Seven seconds is long enough for an accepted drift to have moved the player, so any
        // delayed drift would show in the checks below.
        Engine.Run(7);
        Assert.True(player.GetInventory().ContainsItem(shard));
        Assert.Equal(when == "drifting", PortalDrift.IsActive());
        Assert.Equal(start, player.transform.position);
        Assert.Empty(Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None));
    }

    [Fact]
    public void Freezing_is_neither_added_nor_kept_while_drifting()
    {
        var player = World();
        var seman = player.GetSEMan();
        Assert.True(seman.HaveStatusEffect(SEMan.s_statusEffectFreezing)); // cold mountain

        Consume(Host.GiveShard(player, Plains));
        // One 0.1 s step after consuming is enough for freezing to be removed.
        Engine.Step(0.1f);
        Assert.False(seman.HaveStatusEffect(SEMan.s_statusEffectFreezing));

        // Adding freezing again during the drift is refused rather than kept.
        seman.AddStatusEffect(SEMan.s_statusEffectFreezing);
        Assert.False(seman.HaveStatusEffect(SEMan.s_statusEffectFreezing));
    }

    [Fact]
    public void A_shard_used_on_a_Galdr_table_spends_eitr_and_lands_above_the_same_rune_zone_with_slow_fall()
    {
        var player = World();
        player.AddKnownBiome(Heightmap.Biome.Plains);
        // Each table jump costs 20 eitr, so 50 becomes 30 and then 10, as 30 - 20 * i checks.
        player.m_eitr = 50;
        var start = player.transform.position;
        var table = Table(player);
        // The Use item prompt shows only while the player carries a shard; the table is placed
        // with none in the inventory.
        Assert.DoesNotContain("Use item", table.GetHoverText());
        var landings = new Vector3[2];
        for (int i = 0; i < 2; i++)
        {
            // Both jumps start from the same spot, so equal landings come from the rune zone, not
            // the start.
            player.transform.position = start;
            var shard = Host.GiveShard(player, Plains);
            Assert.EndsWith(Zen.Lib.UI.PromptUseItem + " Use item", table.GetHoverText());

            player.UseItem(null, shard, false);
            var popup = (YesNoPopup)UnifiedPopup.Top;
            Assert.Equal(Plains.ToMysticSymbols(), popup.m_header);
            Assert.Equal("Focus the Rune Shard on the Galdr table to travel to Plains?", popup.m_text);
            popup.Yes();
            Assert.Null(UnifiedPopup.Top);
            Assert.False(player.GetInventory().ContainsItem(shard));
            Assert.Equal(30 - 20 * i, player.m_eitr);

            Engine.Run(3.8f);
            // On the second round the effect from the first landing, applied about 5.7 s earlier,
            // is still running, so it is already present at 3.8 s; on the first round it appears
            // only by 4.2 s.
            Assert.Equal(i > 0, SlowFalling(player));
            Engine.Run(0.4f);
            Assert.True(SlowFalling(player));
            var pos = landings[i] = player.transform.position;
            Assert.Equal(Heightmap.Biome.Plains, WorldGenerator.instance.GetBiome(pos));
            // Table jumps land 30 m above the terrain, within three decimal places.
            Assert.Equal(Ground(pos) + 30, pos.y, 3);
            Engine.Run(1.5f);
        }
        // Both jumps with the same rune land at the same position.
        Assert.Equal(landings[0], landings[1]);
        Host.GiveShard(player, Plains);
        // Six metres forward puts the player beyond the table, which was placed 2 m ahead, and the
        // prompt disappears.
        player.transform.position = start + Vector3.forward * 6;
        Assert.DoesNotContain("Use item", table.GetHoverText());
    }

    [Theory]
    [InlineData("eitr", "Not enough eitr")]
    [InlineData("unknown", "You have not yet discovered the land on the other side")]
    [InlineData("ore", "You can't teleport carrying that")]
    [InlineData("no", null)]
    [InlineData("off", "Can't use that here")]
    public void Refused_or_declined_table_jumps_keep_the_shard_and_the_eitr(string when, string message)
    {
        var player = World();
        // 19 is one below the 20 eitr a jump costs; the other cases start with 50, and the value
        // is kept to show nothing was spent.
        float eitr = player.m_eitr = when == "eitr" ? 19 : 50;
        if (when != "unknown") player.AddKnownBiome(Heightmap.Biome.Plains);
        if (when == "ore") player.GetInventory().TryAddItem(ObjectDB.instance.GetItemPrefab("CopperOre"), 1, out _);
        // Items that cannot be teleported are refused only in the "ore" case.
        Configs.PortalDriftAllowNoTeleportItems.Value = when != "ore";
        Configs.RuneShardMageTable.Value = when != "off";
        var shard = Host.GiveShard(player, Plains);
        var start = player.transform.position;
        Table(player);
        int seen = Host.Messages.Count;

        player.UseItem(null, shard, false);
        if (when == "no") ((YesNoPopup)UnifiedPopup.Top).No();
        else (UnifiedPopup.Top as YesNoPopup)?.Yes();
        Engine.Run(3);

        Assert.Equal(message == null ? [] : new[] { message }, Host.Messages.Skip(seen));
        Assert.Null(UnifiedPopup.Top);
        Assert.True(player.GetInventory().ContainsItem(shard));
        Assert.Equal(eitr, player.m_eitr);
        Assert.Equal(start, player.transform.position);
    }

    [Fact]
    public void A_rune_without_biome_takes_the_table_jump_to_the_start_temple()
    {
        var player = World();
        player.m_eitr = 20;
        Table(player);
        player.UseItem(null, Host.GiveShard(player, new RuneID(Heightmap.Biome.None, 1, 0)), false);
        var popup = (YesNoPopup)UnifiedPopup.Top;
        // A rune with biome None is offered as a jump to the start temple.
        Assert.EndsWith("to travel to Start temple?", popup.m_text);

        popup.Yes();
        Engine.Run(2.5f);

        // Lands 50 m above the world origin, and the 20 eitr it started with is all spent.
        Assert.Equal(new Vector3(0, 50, 0), player.transform.position);
        Assert.Equal(0, player.m_eitr);
    }

    [Fact]
    public void Slow_fall_after_a_table_jump_caps_the_fall_and_its_damage_and_ends_after_8_s_on_the_ground()
    {
        var player = World();
        player.AddKnownBiome(Heightmap.Biome.Plains);
        player.m_eitr = 20;
        Table(player);
        player.UseItem(null, Host.GiveShard(player, Plains), false);
        ((YesNoPopup)UnifiedPopup.Top).Yes();
        Engine.Run(5); // arrived 30 above the terrain

        int steps = 0;
        // Counts 0.1 s steps until the player touches the ground.
        for (; !player.IsOnGround(); steps++) Engine.Step(0.1f);
        // 30 m at a capped 5 m/s takes 6 s, about 60 steps.
        Assert.InRange(steps, 58, 64); // 30 m at 5 m/s
        // The capped fall leaves full health.
        Assert.Equal(100, player.GetHealth());
        Engine.Run(7.8f);
        Assert.True(SlowFalling(player));
        // The effect ends 8 s after touching the ground: present at 7.8 s, gone at 8.2 s.
        Engine.Run(0.4f);
        Assert.False(SlowFalling(player));
    }

    [Fact]
    public void Applying_slow_fall_again_restarts_its_ground_time()
    {
        var player = World();
        SlowFallUngrounded.ApplyTo(player);
        // Applied while standing, so the ground time starts at once.
        Engine.Run(6);

        SlowFallUngrounded.ApplyTo(player);
        Engine.Run(6);
        // Twelve seconds after the first application the effect is still there, which shows the
        // second application restarted the 8 s count; it ends 8.5 s after the second.
        Assert.True(SlowFalling(player));
        Engine.Run(2.5f);
        Assert.False(SlowFalling(player));
    }

    [Theory]
    [InlineData("logout")]
    [InlineData("spawn")]
    [InlineData("off")]
    public void Inverted_colours_return_at_logout_and_spawn_but_stay_when_camera_fx_is_off(string when)
    {
        var player = World();
        Consume(Host.GiveShard(player, Plains));
        Engine.Run(5.5f);
        Assert.Equal(Inverted, Red);

        // Set before the logout or spawn, which is when the colours are restored.
        Configs.PortalDriftCameraFX.Value = when != "off";
        if (when == "spawn") Game.instance.SpawnPlayer(Vector3.zero);
        else Game.instance.Logout();

        // With camera effects off the inversion stays; otherwise the mixer is back to
        // Vector3.right.
        Assert.Equal(when == "off" ? Inverted : Vector3.right, Red);
        Configs.PortalDriftCameraFX.Value = true;
        CameraFX.InvertColors(false); // CameraFX keeps its state across worlds
    }
}
