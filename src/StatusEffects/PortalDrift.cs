/*
 * Implements a timed status effect that carries a stack of teleport targets. ApplyTo replaces any
 * running copy and jumps to the top target at once. Each time the timer runs out, no-teleport
 * items are dropped unless configured otherwise, and the next target is taken. The timer restarts
 * only while targets remain, so the effect ends after the last jump. While the effect is active,
 * freezing is blocked for the local player. Init registers the prefab in ObjectDB, and Shutdown
 * removes it and restores the camera colours.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Zen.Interop;
using Zen.Lib;

namespace ZenPortal.StatusEffects;

[HarmonyPatch]
class PortalDrift : SE_Stats
{
    static readonly int SEHash = Name.GetStableHashCode();
    
    const string Name = "SE_ZenPortal_PortalDrift";
    const int WarningSeconds = 10;
    
    static PortalDrift Prefab => (PortalDrift)ObjectDB.instance.GetStatusEffect(SEHash);
    
    Stack<Vector3> _jumpTargets = [];
    bool _warned;

    [HarmonyPatch]
    static class ProtectFreeze
    {
        [HarmonyPrefix]
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), [typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short)])]
        static void SEMan_AddStatusEffect(SEMan __instance, int nameHash, ref bool __runOriginal)
        {
            // Stops Freezing from being added, but only to the local player and only while the
            // drift effect is present.
            if (nameHash != SEMan.s_statusEffectFreezing) return;
            if (__instance != Player.m_localPlayer.GetSEMan()) return;
            if (!__instance.HaveStatusEffect(SEHash)) return;

            __runOriginal = false;
        }

        /// <summary>
        /// Removes Freezing left over from environment updates while the drift is active.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateEnvStatusEffects))]
        static void Player_UpdateEnvStatusEffects(Player __instance) 
        {
            var seMan = __instance.GetSEMan();
            if (seMan.HaveStatusEffect(SEMan.s_statusEffectFreezing) && 
                seMan.HaveStatusEffect(SEHash))
            {
                seMan.RemoveStatusEffect(SEMan.s_statusEffectFreezing);
            }
        }
    }
    
    PortalDrift()
    {
        name = Name;
        m_name = "$se_portal_drift_name";
        m_icon = ItemRuneShard.Prefab.GetIcon();
    }
    
    public override void Setup(Character character)
    {
        // The duration is read from config at setup, so a changed value applies from the next
        // application.
        m_ttl = Configs.PortalDriftSeconds.Value;
        base.Setup(character);
    }

    public static bool IsActive() => Player.m_localPlayer && Player.m_localPlayer.GetSEMan().HaveStatusEffect(SEHash);
    public static void ApplyTo(Player player, Stack<Vector3> jumps, string tombstoneText)
    {
        if (!player) return;
        
        var seMan = player.GetSEMan();
        // Removing first lets a new application start with a fresh timer and a fresh stack.
        seMan.RemoveStatusEffect(SEHash, true);
        var se = (PortalDrift)seMan.AddStatusEffect(Prefab);

        // The caller's stack is stored by reference, so each pop consumes the caller's stack.
        se._jumpTargets = jumps;
        se.JumpNext(tombstoneText);
    }

    void JumpNext(string tombstoneText = null)
    {
        var player = (Player)m_character;
                
        if (_jumpTargets.Count > 0)
            player.LightningTeleport(_jumpTargets.Pop(), tombstoneText, _jumpTargets.Count > 0);
        if (_jumpTargets.Count == 0) return; // Don't reset the timer if we stopped jumping
                
        ResetTime();
    }

    public static void Init()
    {
        var se = CreateInstance<PortalDrift>();
        ObjectDB.instance.m_StatusEffects.Add(se);
    }

    public static void Shutdown()
    {
        CameraFX.InvertColors(false, true);

        if (!ObjectDB.instance) return;

        if (Prefab)
        {
            var se = Prefab;
            ObjectDB.instance.m_StatusEffects.Remove(se);
            Destroy(se);
        }
    }

    public override void ResetTime()
    {
        base.ResetTime();
        _warned = false;
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        
        if (m_character is not Player player) return;

        if (!IsDone())
        {
            // With a 60-second duration, the warning fires once elapsed time passes 50. ResetTime
            // clears the flag so each leg warns again.
            if (!_warned && m_ttl - m_time < WarningSeconds)
            {
                m_character.Message(MessageHud.MessageType.Center, "$se_portal_drift_warning".Localize(WarningSeconds.ToString()));
                _warned = true;
            }
            
            return;
        }
        
        // Once the final jump is done, the expired effect has nothing left to do.
        if (_jumpTargets.Count == 0) return;

        if (!Configs.PortalDriftAllowNoTeleportItems.Value)
            player.DropAllNoTeleport();
        
        JumpNext();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Game), nameof(Game.SpawnPlayer))]
    static void Game_SpawnPlayer(Player __result)
    {
        // Turns off colour inversion whenever a player spawns.
        CameraFX.InvertColors(false);
    }
}
