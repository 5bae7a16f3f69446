using System;
using UnityEngine;
using Zen.Lib;
using Logging = Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal;

internal partial class PortalFuel : MonoBehaviour
{
    public const float SecPerFuelUnit = 60f; // 1 min per unit of fuel

    // ------------------------------------------------------------------------
    // Static methods for fuel management and its RPC
    // ------------------------------------------------------------------------

    public static void HotRestore()
    {
        // When mod reloads, attach to already existing TeleportWorld objects
        var allPortals = FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None);
        // Adds one component per existing portal; this assumes none is attached yet, since a
        // second call would add duplicates.
        foreach (var tw in allPortals) tw.gameObject.AddComponent<PortalFuel>();
    }

    // Max amount of fuel that a portal can store
    public static int MaxUnits => Configs.FuelMax.Value;

    // Total fuel remaining
    public double FuelTimeRemaining => Math.Max(0, ExpireTime - ZNet.instance.GetTimeSeconds());

    // Add fuel units, increasing the expire time by <units> minutes
    public void AddFuelUnits(int units)
    {
        var curTime = ZNet.instance.GetTimeSeconds();
        var fuelTime = units * SecPerFuelUnit;

        // Carry over only unexpired time, so a drained portal starts fresh from now: 2 units added
        // to a portal with 30 s left gives curTime + 30 + 120.
        var totalTime = Math.Max(0, ExpireTime - curTime) + fuelTime;
        SetExpireTime(curTime + totalTime);
    }

    public int GetFuelUnits()
    {
        var remainingSec = FuelTimeRemaining;
        if (remainingSec <= 0) return 0;
        // Rounds up so any partial minute counts as a unit: 61 s remaining reports 2 units, 60 s
        // reports 1.
        return Mathf.CeilToInt((float) (remainingSec / SecPerFuelUnit));
    }

    // Both portals in a connected pair share the same fuel expire time.

    public void SetExpireTime(double expireTime)
    {
        // Update connected portal
        var otherID = _nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
        if (!otherID.IsNone())
        {
            Logging.Info("Update connected portal fuel levels to match this portal.");
            // The RPC is routed to every peer and the ZDO owner applies it, so the linked portal
            // is updated even when this client does not own it.
            ZRoutedRpc.instance.InvokeRoutedRPC(0, "RPC_SetPortalExpireTime", otherID, expireTime);
        }

        // Update local portal
        var portalID = _nview.GetZDO().m_uid;
        Logging.Info("Update local portal fuel levels");
        // The local portal goes through the same RPC rather than a direct write, so only the owner
        // writes the ZDO.
        ZRoutedRpc.instance.InvokeRoutedRPC(0, "RPC_SetPortalExpireTime", portalID, expireTime);
    }

    // Check if fuel has run out
    public bool IsFuelEmpty() => FuelItem && ZNet.instance.GetTimeSeconds() >= ExpireTime;

    // Only the owner of the ZDO will process the request to save/load the data
    // and play local sound/vfx.
    private static void RPC_SetPortalExpireTime(long sender, ZDOID portalID, double expireTime)
    {
        var zdo = ZDOMan.instance.GetZDO(portalID);
        if (zdo == null) return;

        // An ownerless ZDO is claimed by the server so the write still lands; any other non-owner
        // only skips the write.
        if (zdo.IsOwner() || (!zdo.HasOwner() && ZNet.instance.IsServer()))
        {
            if (!zdo.HasOwner()) zdo.SetOwner(ZDOMan.GetSessionID());
            Logging.Info($"Set expire time on portal at {zdo.GetPosition()}: {expireTime:N}");
            SetZDOExpireTime(zdo, expireTime);
        }

        // Effects play only on the owning client; a dedicated server has nobody to show them to.
        if (!zdo.IsOwner() || ZNet.instance.IsDedicated()) return;

        var portalGameObj = ZNetScene.instance.FindInstance(portalID);
        if (portalGameObj && portalGameObj.TryGetComponent(out TeleportWorld tw)) Portal.PlayInteractFX(tw);
    }

    private static void SetZDOExpireTime(ZDO zdo, double expireTime)
    {
        Logging.Info($"Set ZDO fuel expire time {expireTime}");
        zdo.Set(ZDOVar.ExpireTime, expireTime);
        // A zero or negative expire time also clears the portal link, so an emptied portal drops
        // its connection.
        if (expireTime <= 0) zdo.SetConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
    }
}
