/*
 * Covers rune portals: setting, swapping and taking runes with shards and the refusals of each,
 * the shard a destroyed portal drops, linking by tag, tag status sent to clients and the colours
 * it gives, the set-tag RPC, bone fuel, hover text and the interop message. The constructor sets
 * the private rune-change cooldown timestamp to negative infinity, so a change made by an earlier
 * test cannot block this one; Dispose restores the saved value and releases Left Alt, which the
 * admin hover case presses. Portals are placed 8 m apart on one line, and Engine.Run(5f) gives the
 * server time to link them.
 */
#nullable enable
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace ZenPortal.Tests;

public class PortalTests : IDisposable
{
    /// <summary>
    /// Key hints exactly as they appear in portal hover text.
    /// </summary>
    private const string Use = "[<color=yellow><b>E</b></color>] ", Alt = "[<color=yellow><b>Shift + E</b></color>] ";
    private const string Item = "[<color=yellow><b>1-8</b></color>] ";
    /// <summary>
    /// Id and Other differ in biome and in both numbers, so a swap shows in both the tag and the
    /// inventory.
    /// </summary>
    private static readonly RuneID Id = new(Heightmap.Biome.Meadows, 3, 0), Other = new(Heightmap.Biome.Swamp, 7, 1);
    /// <summary>
    /// The tag a portal stores for the Id rune.
    /// </summary>
    private static readonly string RuneTag = Portal.CreatePortalTag(Id);

    // Host.World() does not reset the rune cooldown.
    private static readonly FieldInfo LastChange = typeof(Portal).GetNestedType("RuneChangeCooldown", BindingFlags.NonPublic)!
        .GetField("_lastTime", BindingFlags.NonPublic | BindingFlags.Static)!;
    /// <summary>
    /// Saved per instance before the constructor overwrites it.
    /// </summary>
    private readonly object _lastChange = LastChange.GetValue(null)!;

    public PortalTests() => LastChange.SetValue(null, double.NegativeInfinity);

    public void Dispose()
    {
        LastChange.SetValue(null, _lastChange);
        ZInput.s_pressed.Remove(KeyCode.LeftAlt);
    }

    private static TeleportWorld Place(string? tag = null, string prefab = "portal_wood", float x = 4)
    {
        // Placed at z 6, with x 4 by default, -4 for a second portal and 12 for a third.
        var portal = GameHost.Place(prefab, new Vector3(x, 0, 6), Quaternion.identity).GetComponent<TeleportWorld>();
        if (tag != null) portal.SetText(tag);
        return portal;
    }

    private static (TeleportWorld, TeleportWorld) Linked(string tag)
    {
        var pair = (Place(tag), Place(tag, x: -4));
        Engine.Run(5f);
        return pair;
    }

    private static ZDO Zdo(TeleportWorld p) => p.m_nview.GetZDO();
    private static string Tag(TeleportWorld p) => Zdo(p).GetString(ZDOVars.s_tag);
    private static ZDOID Link(TeleportWorld p) => Zdo(p).GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
    /// <summary>
    /// Fuel expiry in world seconds; 0 when the portal has none.
    /// </summary>
    private static double Expiry(TeleportWorld p) => Zdo(p).GetDouble(ZDOVar.ExpireTime);
    private static int Bones(Player p) => p.GetInventory().CountItems("$item_bonefragments");
    private static void GiveBones(Player p, int n) => p.GetInventory().TryAddItem(ObjectDB.instance.GetItemPrefab("BoneFragments"), n, out _);

    /// <summary>
    /// Empty string when the inventory holds no rune items.
    /// </summary>
    private static string Runes(Player p) => string.Join(",", p.GetInventory().GetAllItems().Select(i => i.GetRuneDataInternal()));

    /// <summary>
    /// A plain interact with no alt adds fuel.
    /// </summary>
    private static void Fuel(Player player, TeleportWorld portal) => player.Interact(portal.gameObject, false, false);

    private static void UseOn(Player player, TeleportWorld portal, ItemDrop.ItemData item)
    {
        player.m_hovering = portal.gameObject;
        player.UseItem(null, item, false);
    }

    /// <summary>
    /// Expected end of a hover text: the symbols at 135% size, uncoloured for null; #808080 appears
    /// for a rune already in use and #FFC400 for a fuelled linked portal and for a client before
    /// any status arrives.
    /// </summary>
    private static string Symbols(RuneID id, string? c)
    {
        var s = $"<size=135%>{id.ToMysticSymbols()}</size>";
        return "\n\n" + (c == null ? s : $"<color={c}>{s}</color>");
    }

    private static ItemDrop DropShard() => ItemDrop.DropItem(Host.Shard(Id), 1, Vector3.one, Quaternion.identity);

    [Fact]
    public void A_shard_used_on_a_portal_sets_its_rune_and_alt_interact_gives_it_back()
    {
        var player = Host.World();
        var portal = Place();

        // The shard is used up and its rune becomes the portal's tag.
        UseOn(player, portal, Host.GiveShard(player, Id));
        Assert.Equal(RuneTag, Tag(portal));
        Assert.Equal("", Runes(player));

        // A nonzero expiry, so the test can see taking the rune reset it to 0.
        Zdo(portal).Set(ZDOVar.ExpireTime, 500d);
        // Gives the rune-change cooldown started by the use time to pass before the take.
        Engine.Run(5f);
        // Alt interact takes the rune back as a shard.
        player.Interact(portal.gameObject, false, true);

        Assert.Equal(("", 0d), (Tag(portal), Expiry(portal)));
        Assert.Equal(Id.ToString(), Runes(player));
    }

    [Fact]
    public void A_shard_used_on_a_portal_with_a_rune_swaps_the_runes()
    {
        var player = Host.World();
        var portal = Place(RuneTag);

        UseOn(player, portal, Host.GiveShard(player, Other));

        Assert.Equal(Portal.CreatePortalTag(Other), Tag(portal));
        Assert.Equal(Id.ToString(), Runes(player));
    }

    [Theory]
    [InlineData(false, "locked", "This portal is locked")]
    [InlineData(false, "ward", "Private zone")]
    [InlineData(false, "cooldown", "The runes need a moment to settle")]
    [InlineData(true, "ward", "Private zone")]
    [InlineData(true, "cooldown", "The runes need a moment to settle")]
    [InlineData(true, "full", "Inventory is full")]
    public void Rune_changes_are_refused_with_a_message(bool take, string refusal, string message)
    {
        var player = Host.World();
        // Take cases need a rune on the portal; "locked" uses a tag ending in "!", and the rest
        // start untagged.
        var portal = Place(take ? RuneTag : refusal == "locked" ? "home!" : null);
        var shard = Host.GiveShard(player, Other);
        if (refusal == "ward") GameHost.Place("guard_stone", portal.transform.position, Quaternion.identity);
        // Changing another portal's rune just before starts the cooldown.
        if (refusal == "cooldown") UseOn(player, Place(x: -4), Host.GiveShard(player, Other));
        while (refusal == "full" && player.GetInventory().HaveEmptySlot()) Host.GiveShard(player, Other);
        var (tag, runes) = (Tag(portal), Runes(player));

        if (take) player.Interact(portal.gameObject, false, true);
        else UseOn(player, portal, shard);

        Assert.Contains(message, Host.Messages);
        // A refusal leaves both the tag and the inventory unchanged.
        Assert.Equal((tag, runes), (Tag(portal), Runes(player)));
    }

    [Fact]
    public void A_destroyed_portal_drops_its_rune_as_one_shard()
    {
        Host.World();
        var portal = Place(RuneTag);

        portal.GetComponent<WearNTear>().Destroy();

        var item = Assert.Single(Host.Drops()).m_itemData;
        Assert.Equal((Id.ToString(), 1), (item.GetRuneDataInternal(), item.m_stack));
    }

    [Fact]
    public void Server_links_two_portals_with_the_same_rune()
    {
        Host.World();

        var (a, b) = Linked(RuneTag);

        // Each portal's connection holds the other's id.
        Assert.Equal((Zdo(b).m_uid, Zdo(a).m_uid), (Link(a), Link(b)));
    }

    [Theory]
    [InlineData("portal_wood", "", true, false)]
    [InlineData("portal_stone", "ZEN:0C45", true, false)]
    [InlineData("portal_stone", "ZEN:0C45", false, true)]
    [InlineData("portal_stone", "gate!", true, true)]
    public void Linking_skips_blank_tags_and_other_types_unless_off_or_locked(string second, string tag, bool sameTypeOnly, bool linked)
    {
        Host.World();
        Configs.LinkSameTypeOnly.Value = sameTypeOnly;
        // Blank tags never link; a wooden and a stone portal with the same rune tag link only when
        // LinkSameTypeOnly is off, and the locked "gate!" tag links them even when it is on.
        TeleportWorld a = Place(tag), b = Place(tag, second, -4);

        Engine.Run(5f);

        Assert.Equal(linked ? Zdo(b).m_uid : ZDOID.None, Link(a));
    }

    [Fact]
    public void Linked_portals_whose_tags_are_both_blanked_are_unlinked()
    {
        Host.World();
        var (a, b) = Linked("home");
        a.SetText("");
        b.SetText("");

        Engine.Run(5f);

        Assert.Equal((ZDOID.None, ZDOID.None), (Link(a), Link(b)));
    }

    [Fact]
    public void Server_rebuilds_tag_status_each_pass_and_sends_changes_to_clients()
    {
        Host.World();
        // Pretends a peer is connected so the server sends status updates; setting it back to 0
        // later shows nothing is sent without peers.
        ZNet.instance.m_peerConnections = 1;
        var drop = DropShard();
        int Sent() => ZRoutedRpc.instance.m_invoked.Count(m => m == "RPC_UpdatePortalTagStatus");

        var (a, _) = Linked(RuneTag);
        // The first pass after linking sends once and the dropped shard is uncoloured; the next
        // pass sends again and the shard turns grey.
        Assert.Equal(1, Sent());
        Assert.EndsWith(Symbols(Id, null), drop.GetHoverText());

        Engine.Run(5f);
        Assert.Equal(2, Sent());
        Assert.EndsWith(Symbols(Id, "#808080"), drop.GetHoverText());

        Engine.Run(5f);
        // With no peers, changing a tag and running another pass adds no send.
        ZNet.instance.m_peerConnections = 0;
        a.SetText("elsewhere");
        Engine.Run(5f);
        Assert.Equal(2, Sent());
    }

    [Fact]
    public void A_client_asks_for_tag_status_and_colours_runes_from_the_answer()
    {
        Host.World(server: false);
        // A client asks for status as soon as the world starts, and before any answer the shard
        // shows #FFC400.
        Assert.Contains("RPC_RequestPortalTagStatus", ZRoutedRpc.instance.m_invoked);
        var drop = DropShard();
        Assert.EndsWith(Symbols(Id, "#FFC400"), drop.GetHoverText());

        foreach (var (status, colour) in new (byte, string?)[] { (0, null), (1, "#808080") })
        {
            // An update is the tag's stable hash followed by a status byte; 0 leaves the shard
            // uncoloured and 1 makes it grey.
            var pkg = new ZPackage();
            pkg.Write(RuneTag.GetStableHashCode());
            pkg.Write(status);
            ZRoutedRpc.instance.InvokeRoutedRPC(0, "RPC_UpdatePortalTagStatus", pkg);
            Assert.EndsWith(Symbols(Id, colour), drop.GetHoverText());
        }
    }

    [Theory]
    [InlineData(true, "blue", 100)]
    [InlineData(true, "", 0)]
    [InlineData(false, "blue", 100)]
    public void Set_tag_rpc_on_the_server_sets_tag_author_unlinks_both_and_clears_blank_fuel(bool server, string tag, double fuel)
    {
        var player = Host.World(server);
        TeleportWorld a = Place("red"), b = Place("red", x: -4);
        // The two portals are linked by hand in both directions.
        foreach (var (x, y) in new[] { (a, b), (b, a) }) Zdo(x).SetConnection(ZDOExtraData.ConnectionType.Portal, Zdo(y).m_uid);
        Zdo(a).Set(ZDOVar.ExpireTime, 100d);

        // Sent for portal a with the new tag and author "42"; on a client the call changes
        // nothing, so the tag, the player's own author id and the link stay.
        ZRoutedRpc.instance.InvokeRoutedRPC("RPC_SetPortalTagOnServer", Zdo(a).m_uid, tag, "42");

        var author = Zdo(a).GetString(ZDOVars.s_tagauthor);
        if (server) Assert.Equal((tag, "42", ZDOID.None, ZDOID.None), (Tag(a), author, Link(a), Link(b)));
        else Assert.Equal(("red", player.GetPlayerID().ToString(), Zdo(b).m_uid), (Tag(a), author, Link(a)));
        // A blank tag clears the fuel to 0; a tag that isn't blank keeps it at 100.
        Assert.Equal(fuel, Expiry(a));
    }

    [Fact]
    public void Fuel_adds_a_minute_to_both_linked_portals_keeping_time_left()
    {
        var player = Host.World();
        var (a, b) = Linked("home");
        GiveBones(player, 2);

        Fuel(player, a);
        // One bone fragment adds 60 s to both linked portals.
        double expiry = ZNet.instance.GetTimeSeconds() + 60;
        Assert.Equal((expiry, expiry, 1), (Expiry(a), Expiry(b), Bones(player)));
        Assert.Equal("Fuel added: Bone fragments", Host.LastMessage);

        Engine.Run(10f);
        Fuel(player, b);
        // Fuel is added to the time left: at t + 10 the expiry t + 60 has 50 s left, plus 60 gives
        // t + 120, which is expiry + 60.
        Assert.Equal(expiry + 60, Expiry(a), 6);
    }

    [Theory]
    [InlineData("no item", "You don't have any Bone fragments")]
    [InlineData("unlinked", "Not connected")]
    [InlineData("max", "Can't add more ")]
    [InlineData("unknown biome", "You have not yet discovered the land on the other side")]
    public void Fuel_is_refused_with_a_message_and_nothing_is_taken(string refusal, string message)
    {
        var player = Host.World();
        var a = refusal == "unlinked" ? Place("home") : Linked("home").Item1;
        if (refusal != "no item") GiveBones(player, 1);
        // FuelMax is set to 1 and one fuelling fills it, so the checked attempt is the second.
        if (refusal == "max") { Configs.FuelMax.Value = 1; GiveBones(player, 1); Fuel(player, a); }
        // With no known biomes the player cannot fuel a link into an undiscovered land.
        if (refusal == "unknown biome") player.m_knownBiome.Clear();
        var (expiry, bones) = (Expiry(a), Bones(player));

        Fuel(player, a);

        Assert.Contains(message, Host.Messages);
        Assert.Equal((expiry, bones), (Expiry(a), Bones(player)));
    }

    [Fact]
    public void A_linked_portal_finds_a_target_only_when_fuelled_or_fuel_is_off()
    {
        var player = Host.World();
        var (a, _) = Linked("home");
        Assert.False(a.TargetFound());

        GiveBones(player, 1);
        Fuel(player, a);
        Assert.True(a.TargetFound());

        // Sixty-one seconds ahead, just past the single minute of fuel.
        ZNet.instance.m_timeOffset = 61;
        Assert.False(a.TargetFound());
        // An empty fuel item turns fuel off for wooden portals, and the link counts as found
        // again.
        Configs.FuelItemPortalWood.Value = "";
        Assert.True(a.TargetFound());
    }

    [Fact]
    public void Hover_text_of_a_fuelled_linked_rune_portal()
    {
        var player = Host.World();
        var (a, _) = Linked(RuneTag);
        GiveBones(player, 1);
        Fuel(player, a);

        // A fuelled linked rune portal shows the time left, 1m 00s, and the symbols in #FFC400.
        Assert.Equal($"Portal\n{Use}Add fuel\n{Alt}Remove\n<color=#A0A0A0>1m 00s</color>" + Symbols(Id, "#FFC400"), a.GetHoverText());
    }

    [Theory]
    [InlineData("home", "Portal - home\n" + Use + "Add fuel\n" + Item + "Use item")]
    [InlineData(".home", "Portal\n" + Use + "Add fuel\n" + Item + "Use item")]
    [InlineData("home!", "Portal - home\n" + Use + "Add fuel")]
    [InlineData("linked", "Portal - linked")]
    [InlineData("admin", "Portal - admin\n" + Use + "Set tag\n" + Item + "Use item\n\n<color=#A0A0A0>Remote: None</color>")]
    [InlineData("pending", "Portal\n" + Use + "Add fuel\n" + Alt + "Remove")]
    [InlineData("in use", "Portal\n" + Use + "Add fuel\n" + Alt + "Remove")]
    public void Hover_text_shows_the_tag_prompts_and_rune_by_case(string tag, string expected)
    {
        var player = Host.World();
        // With fuel off, a second portal tagged "linked" links with the one checked, and neither
        // fuel nor item prompts are shown.
        if (tag == "linked") { Configs.FuelItemPortalWood.Value = ""; Place(tag); }
        // God mode with Left Alt held shows the admin prompt and the remote line.
        if (tag == "admin") { player.SetGodMode(true); ZInput.s_pressed.Add(KeyCode.LeftAlt); }
        // Two portals already linked with the same rune make the third one grey.
        if (tag == "in use") Linked(RuneTag);
        // Placed at x 12, clear of the portals at 4 and -4.
        var portal = Place(tag is "pending" or "in use" ? RuneTag : tag, x: 12);
        Engine.Run(5f);

        var symbols = tag switch { "pending" => Symbols(Id, null), "in use" => Symbols(Id, "#808080"), _ => "" };
        Assert.Equal(expected + symbols, portal.GetHoverText());
    }

    [Fact]
    public void Other_mods_get_a_portals_symbols_or_null_by_message()
    {
        Host.World();
        // Each message carries a portal's ZDO and a slot for the answer; "x" is placed beforehand
        // to show the slot is overwritten with null for a portal without a rune.
        var rune = new object?[] { Zdo(Place(RuneTag)), null };
        var plain = new object?[] { Zdo(Place("home", x: -4)), "x" };

        Zen.Interop.MessageBus.Send(Zen.Interop.Portal.Message_PortalSymbols, rune);
        Zen.Interop.MessageBus.Send(Zen.Interop.Portal.Message_PortalSymbols, plain);

        Assert.Equal(Id.ToMysticSymbols(), rune[1]);
        Assert.Null(plain[1]);
    }
}
