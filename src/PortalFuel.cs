using System;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Zen.Lib;
using static ZenPortal.Configs;

namespace ZenPortal;

internal class PortalFuel : MonoBehaviour
{
    public const float SecPerFuelUnit = 60;

    private ZNetView _nview;
    private Portal.PortalType _portalType;

    public ItemDrop FuelItem => _portalType switch
    {
        Portal.PortalType.PortalWood  => GlobalStatic.GetPrefab<ItemDrop>(FuelItemPortalWood.Value, true),
        Portal.PortalType.PortalStone => GlobalStatic.GetPrefab<ItemDrop>(FuelItemPortalStone.Value, true),
        _                             => null,
    };

    private void Awake()
    {
        _nview     = GetComponent<ZNetView>();
        _portalType = Portal.GetPortalType(name);
    }

    #region Api

    public static void Init()
    {
        RegisterGlobalRPC();
    }

    private static void RegisterGlobalRPC()
    {
        ZRoutedRpc.instance.Register<ZDOID, double>("RPC_SetPortalExpireTime", RPC_SetPortalExpireTime);
    }

    private static void UnregisterGlobalRPC()
    {
        ZRoutedRpc.instance.Unregister("RPC_SetPortalExpireTime");
    }

    /// <summary>
    /// Called after "Hot reload"
    /// </summary>
    public static void HotRestore()
    {
        foreach (var teleport in UnityEngine.Object.FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None))
            teleport.gameObject.AddComponent<PortalFuel>();
    }

    public static void Shutdown()
    {
        foreach (var teleport in UnityEngine.Object.FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None))
        {
            if (teleport.TryGetComponent<PortalFuel>(out var pf))
                Destroy(pf);
        }

        UnregisterGlobalRPC();
    }

    public static int MaxUnits     => FuelMax.Value;
    public       double FuelTimeRemaining => Math.Max(0, ExpireTime - ZNet.instance.GetTimeSeconds());

    private double ExpireTime
    {
        get
        {
            if (!_nview.IsValid()) return 0;
            var zdo = _nview.GetZDO();

            return zdo.GetDouble(ZDOVar.ExpireTime);
        }
    }

    public void AddFuelUnits(int units)
    {
        var now          = ZNet.instance.GetTimeSeconds();
        var addSecs      = units * SecPerFuelUnit;
        var remainingSec = Math.Max(0, ExpireTime - now) + addSecs;
        var expireTime   = now + remainingSec;

        SetExpireTime(expireTime);
    }

    public int GetFuelUnits()
    {
        var remainingSecs = FuelTimeRemaining;
        return remainingSecs <= 0 ? 0 : Mathf.CeilToInt((float)(remainingSecs / SecPerFuelUnit));
    }

    public static void SetExpireTime(ZDO portalZDO, double expireTime)
    {
        ZRoutedRpc.instance.InvokeRoutedRPC("RPC_SetPortalExpireTime", portalZDO.m_uid, expireTime);
    }

    public void SetExpireTime(double expireTime) => SetExpireTime(_nview.GetZDO(), expireTime);

    public bool IsFuelEmpty() => FuelItem && ZNet.instance.GetTimeSeconds() >= ExpireTime;

    #endregion

    #region Rpc

    private static void RPC_SetPortalExpireTime(long sender, ZDOID portalID, double expireTime)
    {
        if (!ZNet.instance.IsServer())
            return;

        var zdo = ZDOMan.instance.GetZDO(portalID);
        if (zdo == null)
            return;

        var linkedZDOID = zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
        if (!linkedZDOID.IsNone())
        {
            $"Update connected portal fuel levels to match this portal.".Info();
            SetZDOExpireTime(linkedZDOID, expireTime);
        }

        SetZDOExpireTime(zdo, expireTime);
    }

    private static void SetZDOExpireTime(ZDOID zdoID, double expireTime)
    {
        var zdo = ZDOMan.instance.GetZDO(zdoID);
        if (zdo != null)
        {
            SetZDOExpireTime(zdo, expireTime);
        }
        else
        {
            $"Portal ZDOID not found".Info();
        }
    }

    private static void SetZDOExpireTime(ZDO portalZDO, double expireTime)
    {
        if (!ZNet.instance.IsServer())
            throw new Exception("Only the server should call this function");

        $"Set expire time on portal at {portalZDO.GetPosition().XZY()}: {expireTime}".Info();
        portalZDO.SetOwner(ZDOMan.GetSessionID());
        portalZDO.Set(ZDOVar.ExpireTime, expireTime);
    }

    #endregion
}
