/*
 * A component on portal objects that reads a fuel expiry time from the portal's ZDO. It chooses
 * the fuel item from config according to the portal type, which Awake takes from the object's
 * name. Static Init registers a routed RPC for setting expire times, and SetExpireTime sends
 * through that RPC. Shutdown removes the component from every TeleportWorld and then unregisters
 * the RPC.
 */
using System;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Zen.Lib;
using static ZenPortal.Configs;

namespace ZenPortal;

internal partial class PortalFuel : MonoBehaviour
{
    private ZNetView _nview;
    private Portal.PortalType _portalType;

    /// <summary>
    /// Wood and stone portals use their configured prefab names. Every other type has no fuel item
    /// and returns null.
    /// </summary>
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

    public static void Shutdown()
    {
        // FindObjectsByType searches the whole scene, so portals that were already spawned lose
        // this component as well.
        foreach (var teleport in UnityEngine.Object.FindObjectsByType<TeleportWorld>(FindObjectsSortMode.None))
        {
            if (teleport.TryGetComponent<PortalFuel>(out var pf))
                Destroy(pf);
        }

        UnregisterGlobalRPC();
    }

    private double ExpireTime
    {
        get
        {
            // An invalid net view gives 0, the same value that a blank tag sets.
            if (!_nview.IsValid()) return 0;
            var zdo = _nview.GetZDO();

            return zdo.GetDouble(ZDOVar.ExpireTime);
        }
    }

    public static void SetExpireTime(ZDO portalZDO, double expireTime)
    {
        ZRoutedRpc.instance.InvokeRoutedRPC("RPC_SetPortalExpireTime", portalZDO.m_uid, expireTime);
    }

    #endregion

    #region Rpc

    private static void SetZDOExpireTime(ZDOID zdoID, double expireTime)
    {
        // A ZDO that cannot be found is only logged, and nothing else happens.
        var zdo = ZDOMan.instance.GetZDO(zdoID);
        if (zdo != null)
        {
            SetZDOExpireTime(zdo, expireTime);
        }
        else
        {
            "Portal ZDOID not found".Info();
        }
    }

    #endregion
}
