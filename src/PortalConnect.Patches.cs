/*
 * A table maps the stable hash of each portal tag to a link status. The server rebuilds it at the
 * start of each Game.ConnectPortals and sends it to clients by routed RPC only when it changed;
 * clients replace their copy entirely. Transpilers change the vanilla pairing: blank tags never
 * match, and the random-partner search is skipped for blank or connected tags. When same-type
 * linking is on, the search is limited to the same prefab unless the tag is locked. GetTagInfo is
 * replaced so it returns the raw tag, uncensored.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using Zen;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPortal;

[HarmonyPatch]
internal static partial class PortalConnect
{
    /// <summary>
    /// The server writes this table and clients overwrite it on receipt.
    /// </summary>
    private static readonly Dictionary<int, TagStatus> PortalTagStatus = new();

    private static void RPC_UpdatePortalTagStatus(long sender, ZPackage pkg)
    {
        // The server ignores the RPC because it builds its own table.
        if (ZNet.instance.IsServer())
            return;
            
        Logging<Plugin>.Info("Receive portal tag status update from server");

        // Upd values
        PortalTagStatus.Clear();
        // Pairs are read until the package ends, in the int-hash-then-byte layout that
        // SendPortalTagStatus writes; Add throws on a duplicate hash.
        while (pkg.GetPos() < pkg.Size())
            PortalTagStatus.Add(pkg.ReadInt(), (TagStatus)pkg.ReadByte());
    }
        
    /// <summary>
    /// Rebuilds the portal tag status on the server and sends it to clients when it has changed.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Game), nameof(Game.ConnectPortals))]
    private static void Game_ConnectPortals_Prefix(Game __instance)
    {
        if (!ZNet.instance.IsServer())
            return;
            
        // A copy is taken before the rebuild so that changes can be detected.
        var prevPortalStatus = new Dictionary<int, TagStatus>(PortalTagStatus);

        bool IsPortalTagStatusChanged()
        {
            // A different count means a change; otherwise every entry is compared by hash and
            // status.
            if (prevPortalStatus.Count != PortalTagStatus.Count) 
                return true;
            foreach (var (tag, status) in PortalTagStatus.AsTuple())
                if (!prevPortalStatus.TryGetValue(tag, out var prevStatus) || prevStatus != status)
                    return true;
            return false;
        }

        PortalTagStatus.Clear();
        foreach (var zdo in ZDOMan.instance.GetPortalList())
        {
            // Tags are keyed by hash, and blank tags are hashed too, so portals sharing a tag
            // collapse into one entry.
            var tag = zdo.GetString(ZDOVars.s_tag).GetStableHashCode();
            // Tags that IsTagConnected reports as connected are skipped and get no entry from this
            // portal.
            if (IsTagConnected(tag))
                continue;
            // When several portals share a tag, the last one in the list decides its status.
            // Because this prefix runs before vanilla pairing, the statuses reflect the previous
            // pass.
            var status = zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal) != ZDOID.None ? 
                TagStatus.Connected :
                TagStatus.Pending;
            PortalTagStatus[tag] = status;
        }

        // Check for receivers
        if (ZNet.instance.GetPeerConnections() == 0)
        {
            Logging<Plugin>.Debug("No clients connected, aborting send of portal status");
            return;
        }

        // Send only if changed
        if (IsPortalTagStatusChanged())
            SendPortalTagStatus();
    }
        
    /// <param name="peerID">A value of 0 will broadcast to all</param>
    private static void SendPortalTagStatus(long peerID = 0L)
    {
        var pkg = new ZPackage();
        foreach (var (tag, status) in PortalTagStatus.AsTuple())
        { pkg.Write(tag); pkg.Write((byte)status); }
            
        Logging<Plugin>.Info($"Sending {PortalTagStatus.Count} portal tag status to client: {peerID}");

        // The RPC name is the receiver method's name, so renaming RPC_UpdatePortalTagStatus
        // changes the routed name.
        ZRoutedRpc.instance.InvokeRoutedRPC(peerID, nameof(RPC_UpdatePortalTagStatus), pkg);
    }

    /// <summary>
    /// Treats empty tags as never matching when portals are connected.
    /// </summary>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Game), nameof(Game.ConnectPortals))]
    // ReSharper disable once InconsistentNaming
    private static IEnumerable<CodeInstruction> Game_ConnectPortals_Transpiler(IEnumerable<CodeInstruction> codes) 
    {
        // This replaces string inequality in the vanilla tag comparison. A blank side always
        // counts as different, so "" against "" gives true and two untagged portals are never
        // paired.
        bool Inequality(string tag1, string tag2)
        {
            if (tag1.IsNullOrWhiteSpace() || tag2.IsNullOrWhiteSpace())
                return true;
            return tag1 != tag2;
        }
        var method = new Func<string, string, bool>(Inequality);
        
        var getTagMethod = AccessTools.DeclaredField(typeof(ZDOVars), nameof(ZDOVars.s_tag));
        var getStringMethod = AccessTools.Method(typeof(ZDO), nameof(ZDO.GetString), new[] { typeof(int), typeof(string) });
        var opInequalityMethod = AccessTools.DeclaredMethod(typeof(string), "op_Inequality");
        // MatchEndForward leaves the cursor on Brtrue, and Advance(-1) moves it to the
        // op_Inequality call that gets replaced. The patch throws when the IL no longer matches.
        return new CodeMatcher(codes)
            .MatchEndForward(
                new CodeMatch(OpCodes.Ldsfld, getTagMethod),
                new CodeMatch(OpCodes.Ldstr, ""),
                new CodeMatch(OpCodes.Callvirt, getStringMethod),
                new CodeMatch(OpCodes.Ldloc_S),
                new CodeMatch(OpCodes.Call, opInequalityMethod),
                new CodeMatch(OpCodes.Brtrue)
            )
            .ThrowIfInvalid("Unable to match IL")

            .Advance(-1)
            .Set(OpCodes.Call, method.Method)

            .InstructionEnumeration();
    }

    /// <summary>
    /// Skips the search for empty tags and for tags that are already connected.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Game), nameof(Game.FindRandomUnconnectedPortal))]
    [HarmonyPriority(Priority.First)]
    private static bool Prefix_Game_FindRandomUnconnectedPortal(string tag) => 
        !tag.IsNullOrWhiteSpace() && !IsTagConnected(tag);

    /// <summary>
    /// Hides tags of other portal types when same-type linking is required, unless the tag is locked.
    /// Appends the source ZDO to the tag check.
    /// </summary>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Game), nameof(Game.FindRandomUnconnectedPortal))]
    // ReSharper disable once InconsistentNaming
    private static IEnumerable<CodeInstruction> Transpiler_Game_FindRandomUnconnectedPortal(IEnumerable<CodeInstruction> codes)
    {
        var getStringMethod = AccessTools.DeclaredMethod(typeof(ZDO), nameof(ZDO.GetString), new[] { typeof(int), typeof(string) });
        // The replacement for ZDO.GetString gets the method's argument 2 as source. A null result
        // cannot equal the searched tag, which the prefix guarantees is non-blank, so a portal of
        // a different prefab is passed over.
        string? GetLinkableTag(ZDO dest, int hash, string? defaultValue, ZDO source)
        {
            var tag = dest.GetString(hash, defaultValue);
            if (Configs.LinkSameTypeOnly.Value && !tag.IsLockedTag() && dest.GetPrefab() != source.GetPrefab()) 
                return null;
            return tag;
        }
        var method = new Func<ZDO, int, string?, ZDO, string?>(GetLinkableTag);

        // Only the first GetString(int, string) call in the method is replaced.
        return new CodeMatcher(codes)
            .MatchStartForward(new CodeMatch(OpCodes.Callvirt, getStringMethod))
            .ThrowIfInvalid("Unable to match IL")
                
            .Set(OpCodes.Call, method.Method)
            .Insert(new CodeInstruction(OpCodes.Ldarg_2))

            .InstructionEnumeration();
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetTagInfo))]
    // ReSharper disable once InconsistentNaming
    private static bool TeleportWorld_GetTagInfo(TeleportWorld __instance, ref TeleportWorld.TagInfo __result)
    {
        // A null ZDO gives empty text. Returning false skips vanilla GetTagInfo entirely, so
        // censored is always false.
        __result = new TeleportWorld.TagInfo
        {
            text = __instance.m_nview.GetZDO()?.GetString(ZDOVars.s_tag, "") ?? string.Empty,
            censored = false
        };
        return false;
    }
}
