using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using Splatform;
using Zen.Lib;

namespace ZenPortal;

[HarmonyPatch]
internal static class PortalConnect
{
    public enum TagStatus : byte
    {
        Pending,
        Connected,
        Unconnected,
    }

    private static readonly Dictionary<int, TagStatus> PortalTagStatus = new();

    public static TagStatus GetTagStatus(string tag) => GetTagStatus(tag.GetStableHashCode());
    public static TagStatus GetTagStatus(int tagHash)
    {
        return PortalTagStatus.TryGetValue(tagHash, out var status) ? status : TagStatus.Unconnected;
    }
    public static bool IsTagConnected(int tagHash) => GetTagStatus(tagHash) == TagStatus.Connected;
    public static bool IsTagConnected(string tag) => IsTagConnected(tag.GetStableHashCode());
    public static bool IsLockedTag(this string tag) => tag.EndsWith("!");
    public static bool IsLockedTag(this string tag, out string text) => (text = tag.IsLockedTag() ? tag.Remove(tag.Length - 1) : null) != null;

    public static void Init()
    {
        PortalTagStatus.Clear();

        ZRoutedRpc.instance.Register<ZPackage>("RPC_UpdatePortalTagStatus", RPC_UpdatePortalTagStatus);
        ZRoutedRpc.instance.Register("RPC_RequestPortalTagStatus", RPC_RequestPortalTagStatus);
        ZRoutedRpc.instance.Register<ZDOID, string, string>("RPC_SetPortalTagOnServer", RPC_SetPortalTagOnServer);

        if (!ZNet.instance.IsServer())
        {
            // request status from server
            ZRoutedRpc.instance.InvokeRoutedRPC("RPC_RequestPortalTagStatus");
        }
    }
    public static void Shutdown()
    {
        ZRoutedRpc.instance.Unregister("RPC_UpdatePortalTagStatus");
        ZRoutedRpc.instance.Unregister("RPC_RequestPortalTagStatus");
        ZRoutedRpc.instance.Unregister("RPC_SetPortalTagOnServer");
    }

    #region New Portal connecting

    private static void RPC_RequestPortalTagStatus(long sender)
    {
        if (!ZNet.instance.IsServer())
            return;

        $"Peer is requesting portal tag status. peerID: {sender}".Info();

        SendPortalTagStatus(sender);
    }
    private static void RPC_UpdatePortalTagStatus(long sender, ZPackage pkg)
    {
        if (ZNet.instance.IsServer())
            return;

        $"Receive portal tag status update from server".Info();

        PortalTagStatus.Clear();

        while (pkg.GetPos() < pkg.Size())
            PortalTagStatus.Add(pkg.ReadInt(), (TagStatus)pkg.ReadByte());
    }

    [HarmonyPrefix, HarmonyPatch(typeof(Game), nameof(Game.ConnectPortals))]
    private static void Game_ConnectPortals_Prefix(Game __instance)
    {
        if (!ZNet.instance.IsServer())
            return;

        var prevPortalStatus = new Dictionary<int, TagStatus>(PortalTagStatus);

        bool IsPortalTagStatusChanged()
        {
            if (prevPortalStatus.Count != PortalTagStatus.Count)
                return true;

            foreach (var (tagHash, status) in PortalTagStatus.AsTuple())
                if (!prevPortalStatus.TryGetValue(tagHash, out var prevStatus) || prevStatus != status)
                    return true;

            return false;
        }

        PortalTagStatus.Clear();

        foreach (var zdo in ZDOMan.instance.GetPortalList())
        {
            var tagHash = zdo.GetString(ZDOVars.s_tag).GetStableHashCode();
            if (!IsTagConnected(tagHash))
            {
                var status = zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone()
                        ? TagStatus.Pending
                        : TagStatus.Connected;
                PortalTagStatus[tagHash] = status;
            }
        }

        if (ZNet.instance.GetPeerConnections() == 0)
        {
            $"No clients connected, aborting send of portal status".Debug();
            return;
        }

        if (IsPortalTagStatusChanged())
            SendPortalTagStatus(0);
    }

    private static void SendPortalTagStatus(long peerID)
    {
        var pack = new ZPackage();
        foreach (var (tagHash, status) in PortalTagStatus.AsTuple())
        {
            pack.Write(tagHash);
            pack.Write((byte)status);
        }

        $"Sending {PortalTagStatus.Count} portal tag status to client: {peerID}".Info();
        ZRoutedRpc.instance.InvokeRoutedRPC(peerID, "RPC_UpdatePortalTagStatus", pack);
    }

    [HarmonyTranspiler, HarmonyPatch(typeof(Game), nameof(Game.ConnectPortals))]
    private static IEnumerable<CodeInstruction> Game_ConnectPortals_Transpiler(IEnumerable<CodeInstruction> codes)
    {
        bool Inequality(string tag1, string tag2)
        {
            // Empty tags never link
            if (tag1.IsNullOrWhiteSpace() || tag2.IsNullOrWhiteSpace())
                return true;

            return tag1 != tag2;
        }

        // Patch game matching rule
        return new CodeMatcher(codes)
               .MatchEndForward(
                    new(OpCodes.Ldsfld, AccessTools.DeclaredField(typeof(ZDOVars), nameof(ZDOVars.s_tag))),
                    new(OpCodes.Ldstr, ""),
                    new(OpCodes.Callvirt, AccessTools.Method(typeof(ZDO), nameof(ZDO.GetString), new[] { typeof(int), typeof(string) })),
                    new(OpCodes.Ldloc_S),
                    new(OpCodes.Call, AccessTools.DeclaredMethod(typeof(string), "op_Inequality")),
                    new(OpCodes.Brtrue)
                ).ThrowIfInvalid("Unable to match IL")
                .Advance(-1).Set(OpCodes.Call, ((Func<string, string, bool>)Inequality).Method)
                .InstructionEnumeration();
    }

    [HarmonyPrefix, HarmonyPatch(typeof(Game), nameof(Game.FindRandomUnconnectedPortal)), HarmonyPriority(Priority.First)]
    private static bool Prefix_Game_FindRandomUnconnectedPortal(string tag)
    {
        if (tag.IsNullOrWhiteSpace())
            return false;

        return !IsTagConnected(tag);
    }

    [HarmonyTranspiler, HarmonyPatch(typeof(Game), nameof(Game.FindRandomUnconnectedPortal))]
    private static IEnumerable<CodeInstruction> Transpiler_Game_FindRandomUnconnectedPortal(IEnumerable<CodeInstruction> codes)
    {
        var ZDOGetString = AccessTools.DeclaredMethod(typeof(ZDO), nameof(ZDO.GetString), new[] { typeof(int), typeof(string) });

        static string Callback(ZDO dest, int hash, string defaultValue, ZDO source)
        {
            var tag = dest.GetString(hash, defaultValue);

            // Disable linking between different types of portals
            if (Configs.LinkSameTypeOnly.Value && !tag.IsLockedTag() && dest.GetPrefab() != source.GetPrefab())
                return null;

            return tag;
        }

        return new CodeMatcher(codes)
               .MatchStartForward(
                    new(OpCodes.Callvirt, ZDOGetString)
                ).ThrowIfInvalid("Unable to match IL")
                .Set(OpCodes.Call, ((Func<ZDO, int, string, ZDO, string>)Callback).Method)
                .Insert(new CodeInstruction(OpCodes.Ldarg_2))
                .InstructionEnumeration();
    }

    #endregion

    #region Traveling word tag wraping removal

    [HarmonyPrefix, HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetTagInfo))]
    private static bool TeleportWorld_GetTagInfo(TeleportWorld __instance, ref TeleportWorld.TagInfo __result)
    {
        __result = new()
        {
            text     = __instance.m_nview.GetZDO()?.GetString(ZDOVars.s_tag, "") ?? string.Empty,
            censored = false,
        };

        return false;
    }

    #endregion

    #region Set tag

    public static void SetPortalTagOnServer(this TeleportWorld teleport, string tag)
    {
        if (!teleport.m_nview || !teleport.m_nview.IsValid())
            return;

        var zdoID    = teleport.m_nview.GetZDO().m_uid;
        var userID   = PlatformManager.DistributionPlatform.LocalUser.PlatformUserID.ToString();

        ZRoutedRpc.instance.InvokeRoutedRPC("RPC_SetPortalTagOnServer", zdoID, tag, userID);
    }

    private static void RPC_SetPortalTagOnServer(long sender, ZDOID portalID, string tag, string author)
    {
        if (!ZNet.instance.IsServer())
            return;

        var zdo = ZDOMan.instance.GetZDO(portalID);
        if (zdo == null || !zdo.IsValid())
            return;

        if (tag == null) tag = string.Empty;
        if (author == null) author = string.Empty;
        var oldTag    = zdo.GetString(ZDOVars.s_tag);
        var oldAuthor = zdo.GetString(ZDOVars.s_tagauthor);
        if (tag == oldTag && author == oldAuthor)
            return;

        // Take ownership
        zdo.SetOwner(ZDOMan.GetSessionID());

        // Disable fuel
        if (tag.IsNullOrWhiteSpace())
            PortalFuel.SetExpireTime(zdo, 0);

        // Disconnect linked portal
        var linkedZDO = ZDOMan.instance.GetZDO(zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));
        if (linkedZDO != null)
        {
            linkedZDO.SetOwner(ZDOMan.GetSessionID());
            linkedZDO.SetConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);

            ZDOMan.instance.ForceSendZDO(linkedZDO.m_uid);
        }

        zdo.UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
        zdo.Set(ZDOVars.s_tag, tag);
        zdo.Set(ZDOVars.s_tagauthor, author);

        ZDOMan.instance.ForceSendZDO(zdo.m_uid);
    }

    #endregion
}
