/*
 * Keeps one game host for the whole run: the first World() call loads the plug-in and boots the
 * host, and every call then stops the previous world, restores all settings, resets the engine
 * clock and starts a new world. Half a second of engine time runs before the player is returned,
 * so startup work has happened before the test acts. The other helpers read console output and hud
 * messages and create shard items. The assembly attribute runs the tests one at a time, because
 * they all share this static host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Zen;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenPortal.Tests;

/// <summary>
/// Loads the plug-in the way the game does (BepInEx, then the title scene) once per run, and gives
/// each test a fresh world with the settings at their defaults.
/// </summary>
internal static class Host
{
    /// <summary>
    /// Static, so it lasts the whole test run; loading twice would register the plug-in again.
    /// </summary>
    private static bool _loaded;

    public static Player World(bool server = true)
    {
        if (!_loaded)
        {
            Logging<Plugin>.IsEnabled = true;
            Chainloader.LoadPlugins(typeof(Plugin).Assembly);
            GameHost.Boot();
            _loaded = true;
        }
        GameHost.StopWorld();
        // Settings are restored before the world starts, so tests that change a value must do it
        // after World() returns.
        foreach (var entry in Settings()) entry.BoxedValue = entry.DefaultValue;
        Engine.Reset();
        var player = GameHost.StartWorld(server);
        Engine.Run(0.5f);
        return player;
    }

    /// <summary>
    /// Every setting Configs defines, the per-biome ones included.
    /// </summary>
    public static IEnumerable<ConfigEntryBase> Settings() =>
        typeof(Configs).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Select(f => f.GetValue(null))
            .SelectMany(v => v is System.Collections.IDictionary d ? d.Values.Cast<object>() : new[] { v })
            .OfType<ConfigEntryBase>();

    public static string Run(string command)
    {
        // Only console lines added after this count are returned, after 0.2 s of engine time so
        // that delayed output is included.
        int before = Console.instance.m_lines.Count;
        Console.instance.TryRunCommand(command);
        Engine.Run(0.2f);
        return string.Join("\n", Console.instance.m_lines.Skip(before));
    }

    public static List<string> Messages => MessageHud.instance.m_messages;

    /// <summary>
    /// Null when no message has been shown.
    /// </summary>
    public static string LastMessage => Messages.LastOrDefault();

    public static ItemDrop.ItemData Shard(RuneID id)
    {
        // Cloned so each shard is its own item and setting its rune leaves the prefab's data
        // unchanged.
        var item = ItemRuneShard.Prefab.m_itemData.Clone();
        item.SetRuneID(id);
        return item;
    }

    public static ItemDrop.ItemData GiveShard(Player player, RuneID id)
    {
        var item = Shard(id);
        player.GetInventory().AddItem(item);
        return item;
    }

    /// <summary>
    /// Only dropped items that carry a rune id.
    /// </summary>
    public static ItemDrop[] Drops() =>
        Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Where(d => d.m_itemData.HasRuneID()).ToArray();
}
