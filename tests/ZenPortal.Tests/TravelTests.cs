/*
 * Tests portal travel and portal sickness in a hosted game world. Pair builds two linked portals,
 * Walk moves the player into one and steps time until the teleport ends, and At checks arrival
 * within 3 m. The tests cover stone portal walls and roof, the known-biome rule, and the sickness
 * effect with its puking, kneel and input delay. They also cover cures, saving across relogs, and
 * the travel that must not cause sickness. Configs changed in a test hold for that test only
 * through the fresh world each helper builds; Dispose resets the static input delay.
 */
using System;
using UnityEngine;
using Xunit;
using ZenPortal.StatusEffects;

namespace ZenPortal.Tests;

public class TravelTests : IDisposable
{
    /// <summary>
    /// The player custom-data key under which the remaining sickness time is saved.
    /// </summary>
    private const string Saved = "ZenPortalSicknessTimeLeft";
    /// <summary>
    /// A fresh player has discovered the Known destination's biome but not the Unknown one's.
    /// </summary>
    private static readonly Vector3 Known = new(60f, 0f, 40f), Unknown = new(1000f, 0f, 0f); // Mountain, Meadows
    private Player _player;
    private TeleportWorld _a, _b;

    /// <summary>
    /// The kneel sets a static input delay that outlives the test, so it is cleared here.
    /// </summary>
    public void Dispose() => PlayerController.takeInputDelay = 0f;

    /// <summary>A fresh world with two linked, fuelled portals: A 6 m east of the player, B at the destination.</summary>
    private void Pair(string prefab = "portal_wood", Vector3? destination = null)
    {
        _player = Host.World();
        _a = Put(prefab, new Vector3(6f, 0f, 0f));
        _b = Put(prefab, destination ?? Known);
        // Both portals get the same tag so that they pair.
        _a.SetText("t");
        _b.SetText("t");
        Engine.Run(5.5f);
        // Only A is fuelled, for 600 s of network time, so it stays usable for the whole test.
        _a.GetComponent<PortalFuel>().SetExpireTime(ZNet.instance.GetTimeSeconds() + 600);
    }

    /// <summary>
    /// Places the portal on the terrain surface at the given x and z. The y of the argument is
    /// ignored.
    /// </summary>
    private static TeleportWorld Put(string prefab, Vector3 p) => GameHost.Place(prefab,
        new Vector3(p.x, WorldGenerator.instance.GetHeight(p.x, p.z), p.z), Quaternion.identity).GetComponent<TeleportWorld>();

    /// <summary>The player walks into the portal's trigger; returns once any teleport has ended.</summary>
    private void Walk(TeleportWorld portal)
    {
        _player.transform.position = portal.transform.position;
        Engine.Step(0.1f);
        // Steps at most 80 × 0.1 s = 8 s, and stops as soon as the player is no longer
        // teleporting.
        for (int i = 0; i < 80 && _player.IsTeleporting(); i++) Engine.Step(0.1f);
    }

    /// <summary>
    /// The player arrives near the portal rather than exactly on it, so 3 m is the tolerance.
    /// </summary>
    private bool At(TeleportWorld portal) => Vector3.Distance(_player.transform.position, portal.transform.position) < 3f;

    /// <summary>
    /// Looks the effect up by the stable hash of its name. The result is null when the player is
    /// not sick.
    /// </summary>
    private PortalSickness Sickness => (PortalSickness)_player.GetSEMan().GetStatusEffect("SE_ZenPortal_PortalSickness".GetStableHashCode());

    /// <summary>A player made sick by a trip from A to B, without puking.</summary>
    private void Sick()
    {
        Pair();
        // Puking is switched off so the sick player keeps their food and does not kneel.
        Configs.PortalSicknessPukeOnUse.Value = false;
        Walk(_a);
        Assert.True(PortalSickness.IsSick(_player));
    }

    private static void Cover(TeleportWorld portal, int walls, bool roof)
    {
        var c = portal.transform.position;
        // Walls fill the front, back, right and left in that order. Two walls are therefore the
        // front and back.
        var spots = new[] { (Vector3.forward, 0f), (Vector3.back, 0f), (Vector3.right, 90f), (Vector3.left, 90f) };
        for (int i = 0; i < walls; i++)
            GameHost.Place("stone_wall_4x2", c + spots[i].Item1 * 1.5f, Quaternion.Euler(0f, spots[i].Item2, 0f));
        // The roof floor sits 3.5 m above the portal's base.
        if (roof) GameHost.Place("stone_floor_2x2", c + Vector3.up * 3.5f, Quaternion.identity);
    }

    private static bool PukeShown() => Array.Exists(UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name.StartsWith("vfx_puke"));

    /// <summary>
    /// Returns a clone so that tests can change the item without altering the prefab's data.
    /// </summary>
    private static ItemDrop.ItemData Item(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.Clone();

    // Walls are checked before the roof; three walls shelter 7 of 8 sides (over 80 %), two 6 of 8.
    [Theory]
    [InlineData(4, true, null)]
    [InlineData(3, true, null)]
    [InlineData(2, true, "The portal needs walls around it")]
    [InlineData(0, true, "The portal needs walls around it")]
    [InlineData(0, false, "The portal needs walls around it")]
    [InlineData(4, false, "The portal needs a roof")]
    public void Stone_portal_takes_the_player_across_only_within_walls_and_under_a_roof(int walls, bool roof, string refusal)
    {
        Pair("portal_stone");
        Cover(_a, walls, roof);

        Walk(_a);

        // The player should arrive exactly when no refusal is expected.
        Assert.Equal(refusal == null, At(_b));
        if (refusal != null) Assert.Equal(refusal, Host.LastMessage);
    }

    // Wood needs no cover; an unknown destination biome refuses unless god mode or the type is not flagged.
    [Theory]
    [InlineData("portal_wood", false, false, true)]
    [InlineData("portal_wood", true, false, false)]
    [InlineData("portal_stone", true, false, false)]
    [InlineData("portal_stone", true, true, true)]
    public void Destination_biome_must_be_known_unless_god_mode(string prefab, bool unknown, bool god, bool arrives)
    {
        Pair(prefab, unknown ? Unknown : Known);
        // The god-mode stone case stays uncovered. Its arrival therefore shows that god mode skips
        // the cover rule as well.
        if (prefab == "portal_stone" && !god) Cover(_a, 4, true);
        _player.SetGodMode(god);

        Walk(_a);

        Assert.Equal(arrives, At(_b));
        if (!arrives) Assert.Equal("You have not yet discovered the land on the other side", Host.LastMessage);
        // Only arrivals without god mode bring sickness.
        Assert.Equal(arrives && !god, PortalSickness.IsSick(_player));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Types_not_flagged_for_known_destination_skip_only_the_biome_rule(bool covered)
    {
        Pair("portal_stone", Unknown);
        // Only wooden portals need a known destination, so the stone portal still needs its cover.
        Configs.TravelKnownBiome.Value = Portal.PortalType.PortalWood;
        if (covered) Cover(_a, 4, true);

        Walk(_a);

        Assert.Equal(covered, At(_b));
        if (!covered) Assert.Equal("The portal needs walls around it", Host.LastMessage);
    }

    // Arrival through a portal; the puke's kneel also sets the input delay.
    [Fact]
    public void Arriving_makes_the_player_sick_and_puke_losing_a_food_a_second_then_kneel()
    {
        Pair();
        // A speed factor of 0.7 appears as a modifier of −0.3, and rounding absorbs the float
        // error of that subtraction.
        Configs.PortalSicknessSpeedAdj.Value = 0.7f;
        Configs.PortalSicknessHealthRegen.Value = 0.8f;
        // Three long-lasting foods are added, so the loss of one per second can be counted.
        for (int i = 0; i < 3; i++) _player.m_foods.Add(new Player.Food { m_name = "f" + i, m_time = 999f });

        Walk(_a);

        var se = Sickness;
        Assert.True(At(_b));
        Assert.Equal((300f, -0.3f, 0.5f, 0.8f), (se.m_ttl, MathF.Round(se.m_speedModifier, 2), se.m_staminaRegenMultiplier, se.m_healthRegenMultiplier));
        Assert.Equal("You feel sick", Host.LastMessage);
        Assert.True(PukeShown());
        Engine.Step(0.1f);
        // One food is gone 0.1 s after arrival, and another 1.2 s later.
        Assert.Equal(2, _player.m_foods.Count);
        Engine.Run(1.2f);
        Assert.Single(_player.m_foods);
        Engine.Run(4f);
        Assert.Equal("kneel", _player.m_nview.GetZDO().GetString(ZDOVars.s_emote));
        // About 5 s after arrival the player kneels, and the input delay is set to between 11 and
        // 12 s.
        Assert.InRange(PlayerController.takeInputDelay, 11f, 12f);
        Engine.Run(5.5f);
        // After the kneel, eating works again.
        Assert.True(_player.EatFood(Item("CookedMeat")));
        Engine.Run(2f);
        Assert.Single(_player.m_foods);
        Engine.Run(12f);
        // The kneel emote clears once about 30 s have passed.
        Assert.Equal("", _player.m_nview.GetZDO().GetString(ZDOVars.s_emote));
    }

    [Fact]
    public void Kneeling_blocks_movement_input_but_not_looking()
    {
        Pair();
        Walk(_a);
        // By 5.5 s after arrival the kneel is active.
        Engine.Run(5.5f);
        var controller = _player.GetComponent<PlayerController>();
        _player.m_run = true;
        Engine.Step(0.1f);

        // The kneel clears the run flag, refuses movement input and still allows looking. 12.5 s
        // later, movement input returns.
        Assert.False(_player.m_run);
        Assert.False(controller.TakeInput(false));
        Assert.True(controller.TakeInput(true));
        Engine.Run(12.5f);
        Assert.True(controller.TakeInput(false));
    }

    [Theory]
    [InlineData(true, false, false)]
    [InlineData(true, true, false)]
    [InlineData(false, true, true)]
    public void Input_delay_never_turns_a_refusal_into_input(bool delay, bool look, bool inventoryOpen)
    {
        var player = Host.World();
        PlayerController.SetTakeInputDelay(delay ? 5f : 0f);
        if (inventoryOpen) InventoryGui.instance.Show();

        // An open inventory always refuses input. The delay refuses only non-look input. For
        // example, delay on, look off and inventory closed gives false.
        Assert.Equal(!inventoryOpen && (look || !delay), player.GetComponent<PlayerController>().TakeInput(look));
    }

    // A sick player tries another trip; the sickness message replaces the game's while it blocks travel.
    [Theory]
    [InlineData(true, "You are too sick to travel through a portal")]
    [InlineData(false, null)]
    public void Sick_player_may_travel_again_only_without_prevent_teleport_which_restarts_the_sickness(bool prevent, string refusal)
    {
        Sick();
        Configs.PortalSicknessPreventTeleport.Value = prevent;
        // Ten seconds into the sickness, the player tries to go back through B.
        Engine.Run(10f);

        Walk(_b);

        Assert.Equal(refusal == null, At(_a));
        if (refusal != null) Assert.Equal(refusal, Host.LastMessage);
        else Assert.InRange(Sickness.m_time, 0f, 1f);
    }

    [Theory]
    [InlineData(true, true, false)]
    [InlineData(true, false, true)]
    [InlineData(false, true, true)]
    public void Sprint_is_blocked_and_the_walk_is_sick_while_sick(bool sick, bool preventSprint, bool runs)
    {
        if (sick) Sick(); else Pair();
        Configs.PortalSicknessPreventSprint.Value = preventSprint;
        _player.m_run = true;
        _player.m_moveDir = Vector3.forward;

        Engine.Step(0.1f);

        Assert.Equal(runs, _player.IsRunning());
        // Sickness always switches on the encumbered walk animation, whatever the sprint setting.
        Assert.Equal(sick, _player.m_zanim.GetBool(Character.s_encumbered));
    }

    [Theory]
    [InlineData(true, "CookedMeat", true)]
    [InlineData(false, "CookedMeat", false)]
    [InlineData(true, "Pukeberries", false)]
    public void Eating_while_sick_pukes_only_with_puke_on_eat_and_not_for_puke_items(bool pukeOnEat, string food, bool pukes)
    {
        Sick();
        Configs.PortalSicknessPukeOnEat.Value = pukeOnEat;
        var item = Item(food);
        var s = item.m_shared; // a food that brings its own (puke) effect
        // An item with its own consume effect, such as the puke berries, is replaced by a minimal
        // edible food that keeps that effect.
        if (s.m_consumeStatusEffect) item.m_shared = new() { m_name = s.m_name, m_food = 5f, m_foodBurnTime = 60f, m_consumeStatusEffect = s.m_consumeStatusEffect };
        _player.GetInventory().AddItem(item);
        int shown = Host.Messages.Count;

        _player.UseItem(null, item, true);
        Engine.Step(0.1f);

        // Only the messages shown since eating are searched, so the arrival's "You feel sick" does
        // not count.
        Assert.Equal(pukes, Host.Messages.GetRange(shown, Host.Messages.Count - shown).Contains("You feel sick"));
        // Puking removes all food, including the meal just eaten. Otherwise that one meal stays.
        Assert.Equal(pukes ? 0 : 1, _player.m_foods.Count);
    }

    [Fact]
    public void A_protection_effect_prevents_the_sickness_with_a_message()
    {
        Pair();
        // The shield effect is active before the trip, so arrival shows the message and no
        // sickness.
        _player.GetSEMan().AddStatusEffect("Staff_shield".GetStableHashCode());

        Walk(_a);

        Assert.True(At(_b));
        Assert.False(PortalSickness.IsSick(_player));
        Assert.StartsWith("No Portal Sickness: ", Host.LastMessage);
    }

    [Theory]
    [InlineData("Potion_poisonresist", true)]
    [InlineData("Staff_shield", false)]
    [InlineData("sleep", true)]
    [InlineData("duration 0", true)]
    public void Cure_effects_sleep_or_duration_zero_cure_the_sickness_and_forget_the_saved_time(string cure, bool cured)
    {
        Sick();
        Engine.Run(2.5f);
        if (cure == "sleep") _player.SetSleeping(true);
        else if (cure == "duration 0") Configs.PortalSicknessDuration.Value = 0;
        else _player.GetSEMan().AddStatusEffect(cure.GetStableHashCode());

        Engine.Run(0.3f);

        // A cure both ends the effect and removes the saved time. The shield, which only protects,
        // does neither.
        Assert.Equal(!cured, PortalSickness.IsSick(_player));
        Assert.Equal(!cured, _player.m_customData.ContainsKey(Saved));
    }

    [Fact]
    public void The_time_left_is_saved_every_two_seconds_and_comes_back_after_a_relog()
    {
        Sick();
        Engine.Run(30f);
        var saved = float.Parse(_player.m_customData[Saved]);
        // After 30 s of a 300 s sickness, about 270 s remain. Saving every two seconds leaves some
        // slack around that figure.
        Assert.InRange(saved, 268f, 272f);

        var profile = _player.m_customData; // the game saves it with the player at logout and loads it at spawn
        GameHost.StopWorld();
        _player = GameHost.StartWorld();
        _player.m_customData = profile;
        // The player's custom data is carried across by hand. Spawning then restores the remaining
        // time without puking again.
        _player.OnSpawned();

        Assert.Equal(saved, Sickness.GetRemaningTime(), 0.01f);
        Assert.False(PukeShown());
    }

    // No sickness with duration 0, from a teleport not through a portal, or for a player this client does not own.
    [Theory]
    [InlineData("duration 0")]
    [InlineData("teleport")]
    [InlineData("not owner")]
    public void Travel_not_through_a_portal_or_with_sickness_off_inflicts_nothing(string how)
    {
        Pair();
        if (how == "duration 0") Configs.PortalSicknessDuration.Value = 0;
        // Makes another peer own the player's ZDO, so this client does not own the player.
        if (how == "not owner") _player.m_nview.GetZDO().SetOwner(42);
        // A direct teleport next to B, rather than a walk through a portal.
        if (how == "teleport") _player.TeleportTo(_b.transform.position + Vector3.forward * 2f, Quaternion.identity, true);
        else _player.transform.position = _a.transform.position;
        // The other cases stand in portal A and let 6 s pass. The player is still expected to
        // arrive at B.
        Engine.Run(6f);

        Assert.True(At(_b));
        Assert.False(PortalSickness.IsSick(_player));
        Assert.False(PukeShown());
    }
}
