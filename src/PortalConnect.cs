/*
 * Tracks a connection status per portal tag and routes tag changes through the server. Status
 * lives in PortalTagStatus, keyed by the tag's stable hash. Init clears that table and registers
 * three routed RPCs, and on a client it asks the server for the current statuses. A tag change is
 * sent from the client to the server, which unlinks the portal and its partner, writes the new tag
 * and author, and force-sends the changed ZDOs. Shutdown unregisters the same three RPC names.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using Splatform;
using Zen.Lib;

namespace ZenPortal;

[HarmonyPatch]
internal static partial class PortalConnect
{
    public enum TagStatus : byte
    {
        Pending,
        Connected,
        Unconnected,
    }

    /// <summary>
    /// The string overload hashes with GetStableHashCode, so a tag's string form and its hash reach
    /// the same table entry.
    /// </summary>
    public static TagStatus GetTagStatus(string tag) => GetTagStatus(tag.GetStableHashCode());
    public static TagStatus GetTagStatus(int tagHash)
    {
        // Any hash missing from the table reads as Unconnected, and that includes every tag before
        // the server's reply arrives.
        return PortalTagStatus.TryGetValue(tagHash, out var status) ? status : TagStatus.Unconnected;
    }
    public static bool IsTagConnected(int tagHash) => GetTagStatus(tagHash) == TagStatus.Connected;
    public static bool IsTagConnected(string tag) => IsTagConnected(tag.GetStableHashCode());
    public static bool IsLockedTag(this string tag) => tag.EndsWith("!");
    /// <summary>
    /// A trailing "!" marks a locked tag. For example, "home!" returns true with text "home", and
    /// "home" returns false with text null.
    /// </summary>
    public static bool IsLockedTag(this string tag, out string text) => (text = tag.IsLockedTag() ? tag.Remove(tag.Length - 1) : null) != null;

    public static void Init()
    {
        // The table is cleared first so that statuses from an earlier session are not kept.
        PortalTagStatus.Clear();

        ZRoutedRpc.instance.Register<ZPackage>("RPC_UpdatePortalTagStatus", RPC_UpdatePortalTagStatus);
        ZRoutedRpc.instance.Register("RPC_RequestPortalTagStatus", RPC_RequestPortalTagStatus);
        ZRoutedRpc.instance.Register<ZDOID, string, string>("RPC_SetPortalTagOnServer", RPC_SetPortalTagOnServer);

        // Only clients ask, because the server is the one that answers.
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
        // Peers that are not the server ignore the request. The server replies only to the
        // requesting peer.
        if (!ZNet.instance.IsServer())
            return;

        $"Peer is requesting portal tag status. peerID: {sender}".Info();

        SendPortalTagStatus(sender);
    }
    #endregion

    #region Set tag

    public static void SetPortalTagOnServer(this TeleportWorld teleport, string tag)
    {
        // Without a valid net view there is no ZDO id to send, so the call does nothing.
        if (!teleport.m_nview || !teleport.m_nview.IsValid())
            return;

        var zdoID    = teleport.m_nview.GetZDO().m_uid;
        var userID   = PlatformManager.DistributionPlatform.LocalUser.PlatformUserID.ToString();

        // The platform user ID goes as the author and is stored next to the tag.
        ZRoutedRpc.instance.InvokeRoutedRPC("RPC_SetPortalTagOnServer", zdoID, tag, userID);
    }

    private static void RPC_SetPortalTagOnServer(long sender, ZDOID portalID, string tag, string author)
    {
        if (!ZNet.instance.IsServer())
            return;

        var zdo = ZDOMan.instance.GetZDO(portalID);
        if (zdo == null || !zdo.IsValid())
            return;

        // Null arguments are turned into empty strings so that the comparison with the stored
        // values below works.
        if (tag == null) tag = string.Empty;
        if (author == null) author = string.Empty;
        var oldTag    = zdo.GetString(ZDOVars.s_tag);
        var oldAuthor = zdo.GetString(ZDOVars.s_tagauthor);
        // If both tag and author are unchanged, it returns early and leaves the link and the fuel
        // as they are.
        if (tag == oldTag && author == oldAuthor)
            return;

        // Take ownership
        zdo.SetOwner(ZDOMan.GetSessionID());

        // Disconnect linked portal
        var linkedZDO = ZDOMan.instance.GetZDO(zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));
        if (linkedZDO != null)
        {
            linkedZDO.SetOwner(ZDOMan.GetSessionID());
            // The partner portal is owned and unlinked before this portal, and then force-sent so
            // that peers see the broken link.
            linkedZDO.SetConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);

            ZDOMan.instance.ForceSendZDO(linkedZDO.m_uid);
        }

        // Disable fuel
        if (tag.IsNullOrWhiteSpace())
            PortalFuel.SetExpireTime(zdo, 0);

        // This portal's own link is cleared before the new tag is written.
        zdo.UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
        zdo.Set(ZDOVars.s_tag, tag);
        zdo.Set(ZDOVars.s_tagauthor, author);

        ZDOMan.instance.ForceSendZDO(zdo.m_uid);
    }

    #endregion
}
