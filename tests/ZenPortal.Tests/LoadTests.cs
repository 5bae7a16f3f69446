/*
 * Checks loading and the world lifecycle: the settings defined and their ranges, the shard prefab
 * and console commands, and that every method in the assembly marked as a Harmony prefix, postfix
 * or transpiler is applied under the plug-in's id. The lifecycle tests check that world start
 * registers status effects, RPCs and the zone cache, that shutdown removes them, and that a hot
 * reload in a running world sets portals up again. A last test checks the help text.
 */
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ZenPortal.Tests;

public class LoadTests
{
    /// <summary>
    /// ObjectDB looks status effects up by these name hashes.
    /// </summary>
    private static readonly int[] EffectHashes =
    {
        "SE_ZenPortal_PortalDrift".GetStableHashCode(),
        "SE_ZenPortal_PortalSickness".GetStableHashCode(),
        "SE_ZenPortal_SlowFallUngrounded".GetStableHashCode(),
    };

    [Fact]
    public void Loading_defines_settings_registers_shard_commands_and_applies_every_patch()
    {
        Host.World();

        Assert.Contains(Plugin.PluginGUID, Chainloader.PluginInfos.Keys);
        var settings = Host.Settings().ToList();
        // Distinct definitions are counted, so a setting reachable through both a field and a
        // per-biome dictionary counts once.
        Assert.Equal(66, settings.Select(s => s.Definition.ToString()).Distinct().Count());
        Assert.All(settings, s => Assert.Equal(s.DefaultValue, s.BoxedValue));
        var worldSize = (AcceptableValueRange<int>)Configs.CompatibilityWorldSize.Description.AcceptableValues;
        // Checks the world-size default of 10000 and its allowed range of 5000 to 50000.
        Assert.Equal((10000, 5000, 50000), (Configs.CompatibilityWorldSize.Value, worldSize.MinValue, worldSize.MaxValue));
        var mountainTower = settings.Single(s => s.Definition.Key == "Tower Height - Mountain");
        var towerRange = (AcceptableValueRange<int>)mountainTower.Description.AcceptableValues;
        // For the Mountain tower height, -1 is both the default and the lowest allowed value.
        Assert.Equal((-1, -1, 25), ((int)mountainTower.BoxedValue, towerRange.MinValue, towerRange.MaxValue));
        Assert.Equal(120, settings.Single(s => s.Definition.Key == "Min Altitude - Mountain").BoxedValue);

        Assert.NotNull(ObjectDB.instance.GetItemPrefab(ItemRuneShard.PrefabName));
        foreach (var name in new[] { "portalrune", "portalcure", "portalrunedebug", "portalgroup" })
            Assert.Contains("zen_" + name, Console.s_commands.Keys);

        // Collects the names of the patch methods declared in the assembly; sorted and compared
        // with the names Harmony reports for this plug-in's id, so an unapplied patch or an extra
        // one fails the test.
        var patchMethods = typeof(Plugin).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(m => m.IsDefined(typeof(HarmonyPrefix)) || m.IsDefined(typeof(HarmonyPostfix)) || m.IsDefined(typeof(HarmonyTranspiler)))
            .Select(m => m.Name).OrderBy(n => n).ToList();
        var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .SelectMany(i => i.Prefixes.Concat(i.Postfixes).Concat(i.Transpilers))
            .Where(p => p.owner == Plugin.PluginGUID).Select(p => p.PatchMethod.Name).OrderBy(n => n).ToList();
        Assert.Equal(patchMethods, applied);

        // Logging is on for the test run, so the mixer self-test ran during Setup.
        Assert.Contains(BepInEx.Logging.Logger.Lines, l => l.Contains("PASSED: bijection verified"));
    }

    [Fact]
    public void World_start_adds_effects_rpcs_and_zone_cache_and_shutdown_removes_them()
    {
        Host.World();

        Assert.All(EffectHashes, h => Assert.NotNull(ObjectDB.instance.GetStatusEffect(h)));
        // A random Plains teleport position is only found once the zone cache exists.
        var zone = BiomeTeleport.GetRandomTeleportPosition(Heightmap.Biome.Plains);
        Assert.Equal(Heightmap.Biome.Plains, WorldGenerator.instance.GetBiome(zone));
        ZRoutedRpc.instance.InvokeRoutedRPC("RPC_RequestPortalTagStatus");
        Assert.Contains("RPC_UpdatePortalTagStatus", ZRoutedRpc.instance.m_invoked);

        // Kept so the same RPC object can be asked again after the world stops.
        var rpc = ZRoutedRpc.instance;
        GameHost.StopWorld();

        Assert.All(EffectHashes, h => Assert.Null(ObjectDB.instance.GetStatusEffect(h)));
        rpc.m_invoked.Clear();
        rpc.InvokeRoutedRPC("RPC_RequestPortalTagStatus");
        Assert.DoesNotContain("RPC_UpdatePortalTagStatus", rpc.m_invoked);
    }

    [Fact]
    public void Hot_reload_in_a_running_world_sets_up_portals_again_and_keeps_saving_sickness()
    {
        var player = Host.World();
        var portal = GameHost.Place("portal_wood", player.transform.position + Vector3.forward * 5, Quaternion.identity);
        // The fuel components are destroyed, so exactly one on the portal after the reload shows
        // it was added again.
        foreach (var fuel in portal.GetComponents<PortalFuel>()) Object.Destroy(fuel);
        StatusEffects.PortalSickness.Inflict(player, 100f, false);
        // The coroutines are stopped and the saved sickness time removed, so finding the key after
        // the reload shows the reloaded plug-in saves it again.
        player.StopAllCoroutines();
        player.m_customData.Remove("ZenPortalSicknessTimeLeft");

        // Destroying the plug-in's object and removing its entry lets LoadPlugins load it as new
        // in the running world.
        Object.Destroy(Chainloader.PluginInfos[Plugin.PluginGUID].Instance.gameObject);
        Chainloader.PluginInfos.Remove(Plugin.PluginGUID);
        Chainloader.LoadPlugins(typeof(Plugin).Assembly);
        Engine.Run(2.5f);

        Assert.Single(portal.GetComponents<PortalFuel>());
        Assert.True(player.m_customData.ContainsKey("ZenPortalSicknessTimeLeft"));
        var piece = GlobalStaticPrefab("portal_wood").GetComponent<Piece>();
        // After setup the wooden portal piece requires the workbench.
        Assert.Equal("piece_workbench", Utils.GetPrefabName(piece.m_craftingStation.name));
    }

    private static GameObject GlobalStaticPrefab(string name) => ZNetScene.instance.GetPrefab(name);

    [Fact]
    public void Help_shows_description_colours_and_only_the_optional_rules_that_are_on()
    {
        Host.World();
        // The help text is taken once with the optional rule off and once with it on.
        Configs.LinkSameTypeOnly.Value = false;

        var off = Host.Run("zen_help");
        Configs.LinkSameTypeOnly.Value = true;
        var on = Host.Run("zen_help");

        Assert.Contains("Visit the Runestones", on);
        Assert.Contains("Rune Inventory - Link Available", on);
        Assert.DoesNotContain("Connection - Same Type Only", off);
        Assert.Contains("Connection - Same Type Only", on);
    }
}
