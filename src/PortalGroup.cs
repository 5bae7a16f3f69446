using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ZenPortal;

[HarmonyPatch]
internal static class PortalGroup
{
    public const string PlayerKey = "portalgroup";

    public static int Max => Configs.RuneStonePortalGroups.Value;

    public static int GetPortalGroup(this Player player)
    {
        if (!player.TryGetUniqueKeyValue(PlayerKey, out var group_s))
            return 0;

        return int.TryParse(group_s, out var group) ? group % Max : 0;
    }

    public static void SetPortalGroup(this Player player, int group)
    {
        player.RemoveUniqueKeyValue(PlayerKey);
        player.AddUniqueKeyValue(PlayerKey, group.ToString());
    }

    public static bool HasPortalGroup(this Player player)
    {
        return player.m_uniques.Any(k => k.StartsWith(PlayerKey));
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    private static void Player_OnSpawned(Player __instance)
    {
        // Only assign portal group first time (first spawn after create)
        if (HasPortalGroup(__instance))
        {
            var group = GetPortalGroup(__instance);
            $"Player is using portal group {group}".Message();
        }
        else if (Max > 1)
        {
            var group = UnityEngine.Random.Range(0, Max);
            SetPortalGroup(__instance, group);
        }
    }
}
