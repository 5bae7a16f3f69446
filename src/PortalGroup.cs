/*
 * Stores a player's portal group as a unique player key. The upper bound on groups comes from
 * config.
 */
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ZenPortal;

[HarmonyPatch]
internal static partial class PortalGroup
{
    public const string PlayerKey = "portalgroup";

    public static int Max => Configs.RuneStonePortalGroups.Value;

    public static void SetPortalGroup(this Player player, int group)
    {
        // The old value is removed first, so the key holds only the latest group.
        player.RemoveUniqueKeyValue(PlayerKey);
        player.AddUniqueKeyValue(PlayerKey, group.ToString());
    }
}
