/*
 * Tracks which portal group each player belongs to through a key in the player's unique list. On
 * first spawn it stores a random group, but only when more than one group exists. Reads parse the
 * stored value back and wrap it by Max.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Logging = Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal;

[HarmonyPatch]
internal static partial class PortalGroup
{
    public static int GetPortalGroup(this Player player)
    {
        // A missing key or a value that is not an integer both fall back to group 0.
        if (!player.TryGetUniqueKeyValue(PlayerKey, out var value)) return 0;
        if (!int.TryParse(value, out var group)) return 0;
        return group % Max;
    }

    public static bool HasPortalGroup(this Player player) =>
        player.m_uniques.Any(k => k.StartsWith(PlayerKey));

    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    private static void Player_OnSpawned(Player __instance)
    {
        // Check if player already exists in system
        if (HasPortalGroup(__instance))
        {
            var current = __instance.GetPortalGroup();
            Logging.Message($"Player is using portal group {current}");
            return;
        }
        // With Max of 0 or 1 the key is never written, so GetPortalGroup keeps returning 0 for
        // that player.
        if (Max <= 1) return;
        var rnd = Random.Range(0, Max);
        __instance.SetPortalGroup(rnd);
    }
}
