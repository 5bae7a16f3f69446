/*
 * Tests the runestone offering and the rune shards it creates by driving a hosted game world. Each
 * rune test builds its scene through Stone: a player who looks at a runestone and carries
 * thunderstones. The test then interacts or uses an item, advances game time with Engine.Run, and
 * checks messages, hover text, inventory counts and the spawned drops. Shard tests place shards
 * directly and inspect hover text, inventory grid labels, tooltips and clipboard handling. Dispose
 * undoes every static or global change a test may make, so tests do not leak state into each
 * other.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Zen.Interop;
using Zen.Lib;

namespace ZenPortal.Tests;

public class RuneTests : IDisposable
{
    /// <summary>
    /// The hover line a listed runestone shows while an offer is possible. Some tests append " xN"
    /// when more than one stone is needed.
    /// </summary>
    private const string Offer = "[<color=yellow><b>Shift + E</b></color>] Use Thunder stone";
    /// <summary>
    /// Colours the symbols take by link status: yellow with no linked portal, grey with two, and no
    /// colour tag with exactly one.
    /// </summary>
    private const string Yellow = "#FFC400", Gray = "#808080";
    /// <summary>
    /// This private static field is read by reflection. Being static, it outlives each test
    /// instance, so Stone and Dispose both set it back to zero. Otherwise a value left by an
    /// earlier offer would still be there in the next test.
    /// </summary>
    private static readonly FieldInfo LastUsed = typeof(RuneLocation).GetField("_lastUsedTime", BindingFlags.Static | BindingFlags.NonPublic);
    /// <summary>
    /// The clipboard is captured when the test instance is built. The split-click test overwrites
    /// it, and Dispose writes this value back.
    /// </summary>
    private readonly string _clipboard = GUIUtility.systemCopyBuffer;

    /// <summary>
    /// Runs after every test and reverses the global changes the tests make: the static field, the
    /// held Alt key, god mode, the key-hint mode, the relabelled Take hint and the clipboard.
    /// </summary>
    public void Dispose()
    {
        LastUsed.SetValue(null, 0d);
        ZInput.s_pressed.Remove(KeyCode.LeftAlt);
        if (Player.m_localPlayer) Player.m_localPlayer.SetGodMode(false);
        KeyHint.ActiveType = HintType.None;
        KeyHint.SetLabelOneFrame(HintName.Take, null);
        GUIUtility.systemCopyBuffer = _clipboard;
    }

    // A world that has run a while; a runestone 3 ahead of the player, who looks at it.
    private static (Player, RuneStone) Stone(string prefab = "Runestone_Mountains", int thunderstones = 1)
    {
        var player = Host.World();
        ZNet.instance.m_timeOffset = 1000;
        LastUsed.SetValue(null, 0d);
        var stone = GameHost.Place(prefab, player.transform.position + Vector3.forward * 3, Quaternion.identity);
        if (thunderstones > 0) player.GetInventory().TryAddItem(ObjectDB.instance.GetItemPrefab("Thunderstone"), thunderstones, out _);
        // Setting the hovered object means Interact and UseItem act on this stone, whatever the
        // camera points at.
        player.m_hovering = stone;
        return (player, stone.GetComponent<RuneStone>());
    }

    private static RuneID StoneRune(RuneStone stone, int group)
    {
        // Gives the rune a Mountain stone should drop. The channel is the zone's Cantor ID modulo
        // 4, and the group comes from the caller. For example, a Cantor ID of 10 gives channel 2.
        return new RuneID(Heightmap.Biome.Mountain, (int)(ZoneSystem.GetZone(stone.transform.position).GetCantorID() % 4), group);
    }

    /// <summary>
    /// Returns the first inventory item whose shared name is the thunderstone key, or null when the
    /// player carries none.
    /// </summary>
    private static ItemDrop.ItemData Thunder(Player p) => p.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_name == "$item_thunderstone");

    private static int Thunderstones(Player p) => p.GetInventory().CountItems("$item_thunderstone");

    /// <summary>
    /// Throws when a drop has no rune data, so the test fails rather than comparing against a
    /// default ID.
    /// </summary>
    private static RuneID Rune(ItemDrop drop) => drop.m_itemData.TryGetRuneID(out var id) ? id : throw new Exception("no rune");

    /// <summary>
    /// Admin view needs both god mode and a held LeftAlt. Dispose clears both afterwards.
    /// </summary>
    private static void AdminKey(Player player)
    {
        player.SetGodMode(true);
        ZInput.s_pressed.Add(KeyCode.LeftAlt);
    }

    /// <summary>
    /// Opens the inventory and returns the grid element at the item's slot. With no item, the
    /// nullable position never equals a slot, so the result is null and only the opened GUI
    /// matters.
    /// </summary>
    private static InventoryElement ShowInventory(ItemDrop.ItemData item = null)
    {
        InventoryGui.instance.Show();
        return InventoryGui.instance.m_playerGrid.m_elements.FirstOrDefault(e => e.m_pos.Equals(item?.m_gridPos));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Offering_a_thunderstone_at_a_listed_runestone_kneels_then_strikes_and_drops_two_shards_of_its_rune(bool useItem)
    {
        var (player, stone) = Stone();

        // The item route and the alternate interact route (third argument true) must both start
        // the same kneel.
        if (useItem) player.UseItem(null, Thunder(player), false);
        else player.Interact(stone.gameObject, false, true);

        Assert.True(player.InEmote());
        // While kneeling, the stone shows no hover text at all.
        Assert.Equal("", stone.GetHoverText());
        Engine.Run(1.8f);
        // At 1.8 s the stone is still in the inventory and nothing has dropped. By 2.2 s it is
        // consumed and the strike has happened.
        Assert.Equal((1, 0), (Thunderstones(player), Host.Drops().Length));
        Engine.Run(0.4f);

        Assert.False(player.InEmote());
        Assert.Equal(0, Thunderstones(player));
        var t = stone.transform;
        var strike = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Single(x => x.name.StartsWith("lightningAOE"));
        // The strike lands half a metre behind the stone, along its forward axis.
        Assert.Equal(t.position - t.forward * 0.5f, strike.position);
        Assert.True(strike.Find("AOE_AREA").gameObject.activeSelf);
        Assert.True(strike.Find("vfx_RockHit").gameObject.activeSelf);
        var drops = Host.Drops();
        Assert.Equal(2, drops.Length);
        Assert.All(drops, d => Assert.Equal(StoneRune(stone, 0), Rune(d)));
        // Each shard lands within 0.31 m of a point one metre behind the stone and one metre up.
        Assert.All(drops, d => Assert.InRange(Vector3.Distance(d.transform.position, t.position - t.forward + Vector3.up), 0f, 0.31f));
    }

    [Theory]
    [InlineData(0, 1, "You don't have any Thunder stone")]
    [InlineData(1, 3, "Missing requirement: Thunder stone x2")]
    public void Too_few_thunderstones_say_what_is_missing_and_nothing_else(int have, int need, string message)
    {
        var (player, stone) = Stone(thunderstones: have);
        // The cost is raised after Stone, so the player holds fewer stones than needed. For
        // example, having 1 with 3 needed reports "x2" missing.
        Configs.FractureItemAmount.Value = need;

        player.Interact(stone.gameObject, false, true);

        Assert.Equal(message, Host.LastMessage);
        Assert.False(player.InEmote());
        Engine.Run(2.5f);
        Assert.Equal(have, Thunderstones(player));
        Assert.Empty(Host.Drops());
        // The offer line stays on the stone and states the cost: a need of 3 appends " x3".
        Assert.Contains(Offer + (need > 1 ? " x" + need : "") + "\n", stone.GetHoverText());
    }

    [Fact]
    public void A_second_offer_within_12_seconds_does_nothing_and_the_offer_returns_after()
    {
        var (player, stone) = Stone(thunderstones: 2);
        player.Interact(stone.gameObject, false, true);
        // After 5 s the first offer has finished: one stone remains and two shards lie on the
        // ground.
        Engine.Run(5f);
        int messages = Host.Messages.Count;

        Assert.DoesNotContain(Offer, stone.GetHoverText());
        player.Interact(stone.gameObject, false, true);
        // A repeat interact within the window adds no message at all.
        Assert.Equal(messages, Host.Messages.Count);
        player.UseItem(null, Thunder(player), false);

        Assert.False(player.InEmote());
        Engine.Run(3f);
        // The item route is also ignored: the stone is not spent and no new shards appear.
        Assert.Equal((1, 2), (Thunderstones(player), Host.Drops().Length));
        // At 12.5 s in total, past the 12 s window, the offer line returns.
        Engine.Run(4.5f);
        Assert.Contains(Offer, stone.GetHoverText());
    }

    [Theory]
    [InlineData("Runestone_Generic", "Thunderstone", true)]
    [InlineData("Runestone_Mountains", "NoSuchItem", true)]
    [InlineData("Runestone_Mountains", "Thunderstone", false)]
    public void Unlisted_stones_plain_use_and_an_unknown_fracture_item_keep_the_games_runestone(string prefab, string item, bool alt)
    {
        var (player, stone) = Stone(prefab);
        Configs.FractureItem.Value = item;

        player.Interact(stone.gameObject, false, alt);
        // The game's lore key is the lowercased prefab name.
        Assert.Equal("$lore_" + prefab.ToLowerInvariant(), Host.LastMessage);
        if (alt) player.UseItem(null, Thunder(player), false);

        Assert.False(player.InEmote());
        Engine.Run(2.5f);
        Assert.Equal((1, 0), (Thunderstones(player), Host.Drops().Length));
        // Using the thunderstone falls through to the game's own refusal, and the stone's hover
        // shows only the read prompt.
        if (alt) Assert.Equal(("Can't use that here", "Runestone\n[E] Read"), (Host.LastMessage, stone.GetHoverText()));
    }

    [Theory]
    [InlineData(0, Yellow)]
    [InlineData(1, "")]
    [InlineData(2, Gray)]
    public void Rune_symbols_on_the_stone_and_in_the_inventory_are_coloured_by_link_status(int portals, string colour)
    {
        var (player, stone) = Stone();
        var id = StoneRune(stone, 0);
        // Places as many wooden portals as the case asks for, spaced 20 m apart, each tagged with
        // the stone's rune.
        for (int i = 0; i < portals; i++)
            GameHost.Place("portal_wood", new Vector3(20 * i - 10, 190, 30), Quaternion.identity)
                .GetComponent<TeleportWorld>().SetText(Portal.CreatePortalTag(id));
        // The colours are checked only after 11 s of game time have passed since the portals were
        // tagged.
        Engine.Run(11f);
        var shard = Host.GiveShard(player, id);
        var symbols = id.ToMysticSymbols();
        // The one-portal case expects the symbols without any colour tag.
        string Paint(string s) => colour == "" ? s : $"<color={colour}>{s}</color>";

        Assert.Equal($"Runestone\n[E] Read\n{Offer}\n\n{Paint($"<size=135%>{symbols}</size>")}", stone.GetHoverText());
        // In the inventory, the symbols replace the stack count on the shard's slot, with the same
        // colour.
        Assert.Equal(Paint(symbols), ShowInventory(shard).m_amount.text);
    }

    [Fact]
    public void Admin_key_hover_shows_the_zone_and_the_players_group_and_the_stones_rune_follows_the_group()
    {
        var (player, stone) = Stone();
        // With four groups configured, the console command puts the player in group 3. The stone's
        // rune then uses group 3 instead of 0.
        Configs.RuneStonePortalGroups.Value = 4;
        Host.Run("zen_portalgroup 3");
        AdminKey(player);
        var zone = ZoneSystem.GetZone(stone.transform.position);
        var id = StoneRune(stone, 3);

        // The admin hover ends with the rune ID, the biome, the zone's Cantor ID, the zone
        // coordinates and the player's group.
        Assert.EndsWith($"\n\nRune ID: {id}\nMountain\n\nCantor: {zone.GetCantorID()}, Zone: ({zone}), Group: 3", stone.GetHoverText());
        player.Interact(stone.gameObject, false, true);
        Engine.Run(2.5f);
        Assert.All(Host.Drops(), d => Assert.Equal(id, Rune(d)));
    }

    [Fact]
    public void The_shard_is_a_single_stacking_thunderstone_clone_with_its_name_icon_glow_and_synced_weight()
    {
        Host.World();
        // The weight is set before the world starts. After start, the prefab reports it.
        Configs.RuneShardWeight.Value = 500;
        GameHost.StartWorld();

        var prefab = ItemRuneShard.Prefab;
        var shared = prefab.m_itemData.m_shared;
        var loc = Localization.instance;
        Assert.Equal(("ZenRuneShard", "Rune Shard", 1, 500f), (prefab.name, loc.Localize(shared.m_name), shared.m_maxStackSize, shared.m_weight));
        Assert.Equal(ItemDrop.ItemData.ItemType.Misc, shared.m_itemType);
        Assert.StartsWith("A fragment of a runestone", loc.Localize(shared.m_description));
        Assert.Equal("rune_shard", shared.m_icons.Single().name);
        var model = prefab.transform.Find("model");
        // The model glows red at double intensity. Its particles are switched off, and it carries
        // no light child.
        Assert.Equal(Color.red * 2, model.GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
        Assert.False(model.GetComponent<ParticleSystemRenderer>().enabled);
        Assert.Null(model.Find("light"));
    }

    [Fact]
    public void A_shard_shows_its_symbols_when_dropped_in_the_inventory_grid_and_in_its_tooltip()
    {
        var player = Host.World();
        var id = new RuneID(Heightmap.Biome.Swamp, 5, 2);
        var symbols = id.ToMysticSymbols();
        ItemRuneShard.Spawn(id, player.transform.position, 1);
        var shard = Host.GiveShard(player, id);

        // A dropped shard's hover adds its symbols at 135 % size in yellow, since no linked portal
        // exists.
        Assert.Equal($"Rune Shard\n[<color=yellow><b>E</b></color>] Pick up\n\n<color={Yellow}><size=135%>{symbols}</size></color>", Host.Drops().Single().GetHoverText());
        var element = ShowInventory(shard);
        Assert.True(element.m_amount.enabled);
        Assert.Equal($"<color={Yellow}>{symbols}</color>", element.m_amount.text);
        var description = Localization.instance.Localize("$item_rune_shard_description");
        var tooltip = Localization.instance.Localize(element.m_tooltip.m_text);
        // The tooltip is the description, followed by centred orange symbols at double size. The
        // raw rune fields appear only in admin view.
        Assert.StartsWith($"{description}\n\n<color=#FFA500><align=center><size=200%>{symbols}</size></align></color>\n", tooltip);
        Assert.DoesNotContain("Rune ID", tooltip);
    }

    [Fact]
    public void God_mode_tooltip_and_admin_key_hover_show_the_raw_rune_fields()
    {
        var player = Host.World();
        var id = new RuneID(Heightmap.Biome.Swamp, 5, 2);
        AdminKey(player);
        ItemRuneShard.Spawn(id, player.transform.position, 1);

        // With god mode and Alt held, the ground hover ends with the raw ID and biome. The
        // inventory tooltip adds a grey block with biome, group and channel.
        Assert.EndsWith($"</color>\n\nRune ID: {id}\nSwamp", Host.Drops().Single().GetHoverText());
        Assert.EndsWith($"\n\n<color=#A0A0A0>Rune ID: {id}\nBiome: Swamp\nGroup: 2\nChan: 5</color>", Host.Shard(id).GetTooltip());
    }

    [Fact]
    public void A_shard_whose_data_does_not_parse_shows_invalid_and_other_items_keep_their_count()
    {
        var player = Host.World();
        var bad = ItemRuneShard.Prefab.m_itemData.Clone();
        // One shard gets a rune value that does not parse. The clone added after it carries no
        // rune value at all, and both must show INVALID.
        bad.m_customData["ZenRuneID"] = "nonsense";
        player.GetInventory().AddItem(bad);
        player.GetInventory().AddItem(ItemRuneShard.Prefab.m_itemData.Clone());
        player.GetInventory().TryAddItem(ObjectDB.instance.GetItemPrefab("Thunderstone"), 3, out _);

        ShowInventory();

        // Grid elements follow insertion order: the two shards, then the thunderstone stack with
        // its plain count.
        Assert.Equal(new[] { "<color=red>INVALID</color>", "<color=red>INVALID</color>", "3" },
            InventoryGui.instance.m_playerGrid.m_elements.Select(e => e.m_amount.text));
    }

    [Fact]
    public void Split_click_on_a_shard_copies_its_symbols_and_other_clicks_are_the_games()
    {
        var player = Host.World();
        var shard = Host.GiveShard(player, new RuneID(Heightmap.Biome.Swamp, 5, 2));
        player.GetInventory().TryAddItem(ObjectDB.instance.GetItemPrefab("Thunderstone"), 4, out var thunder);
        var gui = InventoryGui.instance;
        ShowInventory();
        var symbols = new RuneID(Heightmap.Biome.Swamp, 5, 2).ToMysticSymbols();

        // A split click on a shard copies its symbols to the clipboard and reports it, instead of
        // splitting.
        gui.OnSelectedItem(gui.m_playerGrid, shard, shard.m_gridPos, InventoryGrid.Modifier.Split);
        Assert.Equal((symbols, "Copied to clipboard: " + symbols), (GUIUtility.systemCopyBuffer, Host.LastMessage));
        gui.OnSelectedItem(gui.m_playerGrid, thunder, thunder.m_gridPos, InventoryGrid.Modifier.Split);
        gui.OnSelectedItem(gui.m_playerGrid, shard, shard.m_gridPos, InventoryGrid.Modifier.Select);

        // The split click on the four thunderstones halves the stack in the game's usual way,
        // leaving two stacks of 2.
        Assert.Equal(new[] { 2, 2 }, player.GetInventory().GetAllItems().Where(i => i != shard).Select(i => i.m_stack));
        // A select click on the shard starts a normal drag and leaves the clipboard unchanged.
        Assert.Same(shard, gui.m_dragItem);
        Assert.Equal(symbols, GUIUtility.systemCopyBuffer);
    }

    [Theory]
    [InlineData(HintType.Keyboard, true, "Copied to clipboard:")]
    [InlineData(HintType.None, true, null)]
    [InlineData(HintType.Keyboard, false, null)]
    public void A_shard_tooltip_relabels_the_take_key_hint_when_key_hints_show(HintType hints, bool shard, string label)
    {
        var player = Host.World();
        KeyHint.ActiveType = hints;
        if (shard) Host.GiveShard(player, new RuneID(Heightmap.Biome.Swamp, 5, 2));
        else player.GetInventory().TryAddItem(ObjectDB.instance.GetItemPrefab("Thunderstone"), 1, out _);

        ShowInventory();

        Assert.Equal(label, KeyHint.GetLabel(HintName.Take));
    }
}
