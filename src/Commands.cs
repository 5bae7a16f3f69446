/*
 * Registers four cheat console commands with the plugin terminal and implements them: spawning
 * rune shards from a parsed or random ID, curing portal sickness, printing the rune symbol set and
 * the raw data of inventory runes, and assigning the local player a portal group. Init has to run
 * before any of these commands can be typed. Each Exec receives the command name at args[0], so
 * user arguments start at index 1. Three of the commands refuse to run until the local player is
 * ready, and bad input usually prints the command's syntax instead of acting.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.TerminalCtrl;
using Log = Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal {
  
  internal static class Commands {
    public static void Init() {
      Plugin.Terminal.CreateCommand(new MakeRuneCmd());
      Plugin.Terminal.CreateCommand(new CureSicknessCmd());
      Plugin.Terminal.CreateCommand(new RuneDebugCmd());
      Plugin.Terminal.CreateCommand(new PortalGroupCmd());
    }
    /// <summary>
    /// Parses a biome name case-insensitively through Enum.TryParse, so numeric strings are
    /// accepted too. The catch-all All value is folded into None, so a rune can never carry the
    /// combined biome mask.
    /// </summary>
    private static bool TryParseBiomeName(string name, out Heightmap.Biome biome) {
      biome = Heightmap.Biome.None;
      if (!System.Enum.TryParse(name, ignoreCase: true, out biome))
        return false;
      if (biome == Heightmap.Biome.All)
        biome = Heightmap.Biome.None;
      return true;
    }
    sealed class MakeRuneCmd : TerminalCommand {

      public override string Name => "portalrune";

      public override string Syntax => "Syntax: {0} ".Inject(SyntaxName) +
        "-random [biome] [channel] [group] | [hexID]";
      public override string Description =>
        "Create new runestones with a given ID and optional biome, or random ID if random is specified.";

      public override bool IsCheat => true;
      public override void Exec(string[] args) {

        if (!Player.m_localPlayer.IsReady()) {
          Console.instance.Print("Player not ready");
          return;
        }

        RuneID id;

        // Counts only user arguments. Exactly zero, one or three are accepted, so two or four
        // arguments fall through to the error branch.
        switch (args.Length - 1) {
          case 0:
            Console.instance.Print(Syntax);
            return;
          case 1:
            var first = args[1];
            // Any first argument beginning with "-rand", in any case, picks a random ID. Anything
            // else is treated as a hex rune ID string.
            if (first.ToLowerInvariant().StartsWith("-rand")) {
              // The random biome is drawn only from biomes that BiomeTeleport reports as teleport
              // biomes.
              var biomes = System.Enum.GetValues(typeof(Heightmap.Biome))
                .Cast<Heightmap.Biome>().Where(b => BiomeTeleport.IsTeleportBiome(b)).ToArray();
              var biome = biomes[Random.Range(0, biomes.Length)];
              // Unity's integer Random.Range excludes its upper bound, so channel and group fall
              // in 0..MaxChannel-1 and 0..PortalGroup.Max-1.
              int chan = Random.Range(0, RuneID.MaxChannel);
              int group = Random.Range(0, PortalGroup.Max);
              id = new RuneID(biome, chan, group);
              break;
            } else if(!RuneID.TryParse(first, out id, logError: false)) {
              Console.instance.Print($"Invalid argument: {first}");
              Console.instance.Print(Syntax);
              return;
            }
            break;
          case 3: {
            if (!TryParseBiomeName(args[1], out var biome)) {
              Console.instance.Print("Invalid biome: " + args[1]);
              Console.instance.Print(Syntax);
              return;
            }
            // byte.TryParse rejects negatives and values above 255 before they reach the RuneID
            // constructor.
            if (!byte.TryParse(args[2], out var channel)) {
              Console.instance.Print("Invalid chan: " + args[2]);
              Console.instance.Print(Syntax);
              return;
            }
            if (!byte.TryParse(args[3], out var group)) {
              Console.instance.Print("Invalid group: " + args[3]);
              Console.instance.Print(Syntax);
              return;
            }
            id = new RuneID(biome, channel, group);
            break;
          }
          default:
            Console.instance.Print("Invalid number of arguments");
            Console.instance.Print(Syntax);
            return;
        }
        var trans = Player.m_localPlayer.transform;
        // Spawns the shard one unit in front of the player, since transform.forward is a unit
        // vector.
        ItemRuneShard.Spawn(id, trans.position + trans.forward, 2, false);
      }
    }
    sealed class CureSicknessCmd : TerminalCommand {

      public override string Name => "portalcure";

      public override string Syntax => "Syntax: {0}".Inject(SyntaxName);
      public override string Description =>
        $"Cure the player of portal sickness {Syntax}";

      public override bool IsCheat => true;
      public override void Exec(string[] args) {
        if (!Player.m_localPlayer.IsReady()) {
          Console.instance.Print("Player not ready");
          return;
        }
        StatusEffects.PortalSickness.Cure(Player.m_localPlayer);
      }
    }
    sealed class RuneDebugCmd : TerminalCommand {

      public override string Name => "portalrunedebug";

      public override string Syntax => "Syntax: {0}".Inject(SyntaxName);
      public override string Description =>
        "Print the raw data of every rune in your inventory to the console.";

      public override bool IsCheat => true;
      public override void Exec(string[] args) {
        if (!Player.m_localPlayer.IsReady()) {
          Console.instance.Print("Player not ready");
          return;
        }
        var syms = RuneID.Symbols;
        var uniq = new HashSet<string>();
        // HashSet.Add returns false for every repeat, so each occurrence after the first is
        // reported. A symbol that appears three times is printed twice.
        foreach (var dup in syms.Where(s => !uniq.Add(s))) {
          var strErr = "Symbol duplicate: " + dup;
          Console.instance.Print("ERROR: " + strErr);
          Log.Error(strErr);
        }
        Console.instance.Print($"{syms.Length} Glyphs: {syms.Join(null, "")}");
        var inv = Player.m_localPlayer.GetInventory();
        foreach (var item in inv.GetAllItems()) {
          var prefab = item.GetPrefabName();
          // Only items whose prefab name matches the rune shard prefab are dumped. All other
          // inventory items are skipped.
          if (prefab != ItemRuneShard.Prefab.name)
            continue;
          // Items with no stored rune data print "(null)" rather than an empty string.
          var data = ItemRuneShard.GetRuneDataInternal(item) ?? "(null)";
          var str = $"{prefab} ({item.m_gridPos}) Data: {data}";
          Console.instance.Print(str);
        }
      }
    }
    public sealed class PortalGroupCmd : TerminalCommand {

      public const string CmdName = "portalgroup";

      public override string Name => CmdName;

      public override string Description =>
        "Assign a portal group to the current player.";
      public override string Syntax =>
        $"Syntax: {SyntaxName} [0-{PortalGroup.Max - 1}]";
      public override bool IsCheat => true;
      public override void Exec(string[] args) {
        // The -1 sentinel makes a missing or non-numeric argument fail the range check below and
        // print the syntax.
        int number = -1;
        if (args.Length > 1 && int.TryParse(args[1], out var parsed)) {
          number = parsed;
        }
        // Valid groups are 0 through PortalGroup.Max-1. For example, if Max were 4, then "3" is
        // accepted and "4" prints the syntax.
        if (number < 0 || number > PortalGroup.Max - 1) {
          Console.instance.Print(Syntax);
          return;
        }
        PortalGroup.SetPortalGroup(Player.m_localPlayer, number);
        Console.instance.Print($"Assigned to group: {number}");
      }
    }
  }
}
