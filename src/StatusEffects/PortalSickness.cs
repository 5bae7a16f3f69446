/*
 * Defines a portal sickness status effect that the local player gets after walking into a portal
 * for a distant teleport, registered into ObjectDB at runtime. Inflict applies it and starts a
 * coroutine that writes the remaining seconds into the player's custom data every two seconds. The
 * Player.OnSpawned postfix reads that value back and reapplies the effect without puking. While
 * the effect is active, Harmony patches block sprinting and teleporting and show the encumbered
 * walk, and eating food triggers a puke that removes food entries. Sleeping, a configured cure
 * effect or a zero duration setting removes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Zen.Lib;
using static Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal.StatusEffects;

[HarmonyPatch]
internal class PortalSickness : SE_Stats
{
    #region Interface
    /// <summary>
    /// Its stable hash, SEHash, is the key for every ObjectDB and SEMan lookup, so the instance's
    /// name must equal this string.
    /// </summary>
    private const string Name = "SE_ZenPortal_PortalSickness";
    private static readonly int SEHash = Name.GetStableHashCode();

    #endregion

    #region Init/AssetBundle/Prefab

    /// <summary>
    /// Key in Player.m_customData that stores the remaining seconds as a round-trip float string.
    /// </summary>
    private const string KeyTimeLeft = "ZenPortalSicknessTimeLeft";
    /// <summary>
    /// One static handle; starting persistence again stops the previous coroutine first.
    /// </summary>
    private static Coroutine? _persistCoroutine;
    /// <summary>
    /// A duration of zero or less turns the feature off, and UpdateStatusEffect then cures anyone
    /// still sick.
    /// </summary>
    private static bool IsEnabled => Configs.PortalSicknessDuration.Value > 0;

    public static bool IsSick(Character? c) => IsSick(c, out _);
    /// <summary>
    /// Assigns se inside the expression so callers get the active instance; a null or destroyed
    /// character gives false and null.
    /// </summary>
    public static bool IsSick(Character? c, out PortalSickness? se) => (se = c ? (PortalSickness?)c.GetSEMan().GetStatusEffect(SEHash) : null) != null;

    /// <summary>
    /// Reading Prefab registers the effect if ObjectDB does not have it yet.
    /// </summary>
    private static PortalSickness? Prefab => GetOrRegisterEffect();

    public static void Init()
    {
        // Cleared so StopPersistSickness does not act on a handle left from before this Init.
        _persistCoroutine = null;
        GetOrRegisterEffect();
    }

    private static PortalSickness GetOrRegisterEffect()
    {
        // Matching by hash finds an instance added earlier, so repeated calls add no duplicates.
        if (ObjectDB.instance.GetStatusEffect(SEHash) is PortalSickness p)
            return p;
        // CreateInstance runs the private constructor, which sets the name that makes the hash
        // lookup above succeed next time.
        p = CreateInstance<PortalSickness>();

        ObjectDB.instance.m_StatusEffects.Add(p);
        return p;
    }

    public static void Shutdown()
    {
        // Stopped first so the coroutine cannot keep writing the custom data key after the effect
        // is removed.
        StopPersistSickness(Player.m_localPlayer);
        if (!ObjectDB.instance) return;
        if (Prefab)
        {
            // ReSharper disable once Unity.NoNullPropagation
            var prefab = Prefab!;
            ObjectDB.instance.m_StatusEffects.Remove(prefab);
            Destroy(prefab);
        }
    }

    /// <summary>
    /// Restarts persistence for a local player who is already sick, because Init cleared the
    /// coroutine handle.
    /// </summary>
    public static void HotRestore()
    {
        if (!IsSick(Player.m_localPlayer)) return;
        var se = Player.m_localPlayer.GetSEMan().GetStatusEffect(SEHash);
        StartPersistSickness(Player.m_localPlayer, se);
    }

    #endregion

    #region Instance

    /// <summary>
    /// Runs through CreateInstance and throws if the Pukeberries prefab is missing. It copies that
    /// item's consume effect start effects and message, so a puke looks and reads like eating
    /// Pukeberries.
    /// </summary>
    private PortalSickness()
    {
        base.name = Name;
        m_name = "$se_portal_sickness_name";
        m_tooltip = "$se_portal_sickness_tooltip";
        m_icon = GUIManager.Instance.GetSprite("mapicon_portal");

        if (!GlobalStatic.TryGetPrefab<ItemDrop>("Pukeberries", out var pukeberries))
            throw new Exception("Could not find Pukeberries, prefab missing!");

        var se = pukeberries!.m_itemData.m_shared.m_consumeStatusEffect;
        m_startEffects = se.m_startEffects;
        m_startMessage = se.m_startMessage;
        m_startMessageType = se.m_startMessageType;
    }

    public override void Setup(Character character)
    {
        // The duration config is in minutes: a value of 5 gives an m_ttl of 300 seconds.
        m_ttl = Configs.PortalSicknessDuration.Value * 60;
        // The config is a speed multiplier while m_speedModifier is an offset, so 0.8 becomes
        // -0.2.
        m_speedModifier = Configs.PortalSicknessSpeedAdj.Value - 1f;
        m_staminaRegenMultiplier = Configs.PortalSicknessStaminaRegen.Value;
        m_healthRegenMultiplier = Configs.PortalSicknessHealthRegen.Value;
        m_healthOverTimeInterval = 0f;
        m_tickInterval = 0f;
        base.Setup(character);
    }

    private float _pukeIntervalTimer;
    private float _pukeStartTime;

    private bool _removeFood;

    /// <summary>
    /// Disable and cure checks run before the base update, so removal is queued before another tick
    /// applies.
    /// </summary>
    public override void UpdateStatusEffect(float dt)
    {
        if (m_character is not Player player) return;
        if (!IsEnabled)
        {
            Cure(player);
            return;
        }

        // Custom cures go here
        if (HaveAnySE(player, Configs.PortalSicknessCureStatusEffects.Value, out var cure))
        {
            Info($"Removing {Name} with {cure!.m_name}"); // Remove Sickness
            Cure(player);
            return;
        }

        base.UpdateStatusEffect(dt);

        // Flashes the HUD when the base tick has just reset its timer while health drains per
        // tick.
        if (m_tickTimer == 0 && m_healthPerTick < 0)
            Hud.instance.DamageFlash();

        // Food removal window: for PukeTimeLimit seconds after the last puke, one food entry goes
        // each time the interval timer passes PukeInterval. Example: a puke at m_time 30 removes
        // food at once, because the timer starts at the interval. Food then goes about every
        // second until m_time reaches 40, after which _removeFood is cleared.
        if (m_time < _pukeStartTime + PukeTimeLimit)
        {
            _pukeIntervalTimer += dt;
            if (_pukeIntervalTimer > PukeInterval)
            {
                _pukeIntervalTimer = 0f;

                // One food entry
                if (_removeFood && m_character)
                    if (m_character is Player p)
                        p.RemoveOneFood();
            }
        }
        else
            _removeFood = false;
    }

    const float PukeTimeLimit = 10f;
    const float PukeInterval = 1f;

    private void PukeResetTimers()
    {
        Info("Reset puke timers");
        _pukeStartTime = m_time;
        _pukeIntervalTimer = PukeInterval;
        _removeFood = true; // you have puked, you can now empty out your food
    }

    /// <summary>
    /// Always acts on the local player. It shows the copied Pukeberries message and opens the food
    /// removal window. _runStartEffects is raised only around TriggerStartEffects, so the prefix
    /// patch lets just this call through.
    /// </summary>
    private void Puke()
    {
        var player = Player.m_localPlayer;
        if (!player.IsReady()) return;
        Info("Puking...");
        player.Message(Prefab!.m_startMessageType, Prefab!.m_startMessage);
        PukeResetTimers();
        _runStartEffects = true;
        TriggerStartEffects();
        _runStartEffects = false;
    }

    /// <summary>
    /// Returns true on the first configured name whose effect exists in ObjectDB and is active on
    /// the player. On false, se holds the last lookup, which may be null.
    /// </summary>
    static bool HaveAnySE(Player player, IEnumerable<string> effects, out StatusEffect? se)
    {
        se = null;
        if (!player) return false;
        var seMan = player.GetSEMan();
        foreach (var effectName in effects)
        {
            se = ObjectDB.instance.GetStatusEffect(effectName.GetStableHashCode());
            if (se && seMan.HaveStatusEffect(se!.NameHash()))
                return true;
        }

        return false;
    }

    #endregion

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    static void Player_OnSpawned(Player __instance)
    {
        CheckRestoreSickness(__instance);
    }

    /// <summary>
    /// Reapplies saved sickness after spawning with only the saved remaining time and no puke. An
    /// existing effect or a missing key leaves things unchanged.
    /// </summary>
    private static void CheckRestoreSickness(Player player)
    {
        if (!IsEnabled) return;

        Info("Checking if sickness needs to be restored");
        if (IsSick(player))
        {
            Info("Already have portal sickness");
            return;
        }

        if (!player.m_customData.TryGetValue(KeyTimeLeft, out var timeLeft))
        {
            Info("No persistant sickness key found, nothing to restore.");
            return; // No key? no sickness
        }

        // SaveTimeLeft writes this value in the round-trip R format.
        var tl = float.Parse(timeLeft);
        if (tl > 0f)
            Inflict(player, tl, false);
        else
            Info("Time remaining 0, nothing to restore");
    }

    /// <summary>
    /// Removal goes through EndOfFrame because this effect's own UpdateStatusEffect also calls
    /// Cure. The persisted key is dropped at once, so a respawn cannot restore the sickness.
    /// </summary>
    public static void Cure(Player player)
    {
        Info("Portal sickness cured");

        player.EndOfFrame(() => player.GetSEMan().RemoveStatusEffect(SEHash));

        // Clear persist
        player.m_customData.Remove(KeyTimeLeft);

        // End emote
        if (player.InEmote()) player.StopEmote();
    }

    /// <summary>
    /// A negative timeLeft means a full fresh duration; restoring passes puke false.
    /// </summary>
    public static void Inflict(Player player, float timeLeft = -1, bool puke = true)
    {
        if (!IsEnabled) return;
        if (!player) return;
        if (player.IsGodMode())
        {
            Message("God mode active, no portal sickness applied."); // dev
            return;
        }

        if (HaveAnySE(player, Configs.PortalSicknessProtectionStatusEffects.Value, out var protection))
        {
            Info($"Protected from {Name} because of {protection!.m_name}");
            player.Message(MessageHud.MessageType.Center, "$menu_no $se_portal_sickness_name" + ": " + protection.m_name);
            return;
        }

        Info($"Applying portal sickness... puke? {puke}");
        var sem = player.GetSEMan();
        // Removing any existing effect first makes each portal use restart the timer instead of
        // stacking.
        sem.RemoveStatusEffect(SEHash, true);
        var se = (PortalSickness)sem.AddStatusEffect(Prefab, false, 0, 0, -1);
        se.m_ttl = Configs.PortalSicknessDuration.Value * 60;
        // m_time counts elapsed seconds, so the remaining time is converted back: a ttl of 300
        // with 120 seconds left gives an m_time of 180. A saved value above a shortened ttl clamps
        // to 0, which gives a full new duration.
        se.m_time = timeLeft < 0 ? 0 : Mathf.Max(0, se.m_ttl - timeLeft);
        if (puke) // Only puke if using portal
            se.Puke();
        StartPersistSickness(player, se);
    }

    /// <summary>
    /// Stopping first keeps the single static handle pointing at the only running coroutine.
    /// </summary>
    private static void StartPersistSickness(Player player, StatusEffect sickness)
    {
        StopPersistSickness(player);
        _persistCoroutine = player.StartCoroutine(PersistSickness(player, sickness));
    }

    private static void StopPersistSickness(Player? player)
    {
        if (player && _persistCoroutine != null) player.StopCoroutine(_persistCoroutine);
        _persistCoroutine = null;
    }

    /// <summary>
    /// Saves every two seconds until the effect ends or is disabled. The key is kept while the
    /// player is dead so OnSpawned can restore the sickness after respawn.
    /// </summary>
    private static IEnumerator PersistSickness(Player player, StatusEffect sickness)
    {
        while (SaveTimeLeft(player, sickness))
            yield return new WaitForSeconds(2f);

        // Only remove on not sick
        if (!player.IsDead())
            player.m_customData.Remove(KeyTimeLeft);
    }

    /// <summary>
    /// Returning false ends the coroutine; it writes only while the effect is active with time
    /// left.
    /// </summary>
    private static bool SaveTimeLeft(Player player, StatusEffect sickness)
    {
        if (!IsEnabled) return false;
        // Not sick
        if (!IsSick(player))
            return false;

        // Out of time
        var t = Mathf.Max(0f, sickness.GetRemaningTime());
        if (t <= 0f)
            return false;

        Info($"Persist portal sickness seconds remaining: {t:N}");
        player.m_customData[KeyTimeLeft] = t.ToString("R");
        return true;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Character), nameof(Character.CheckRun))]
    static void Character_CheckRun(Character __instance, ref bool __result)
    {
        if (!Configs.PortalSicknessPreventSprint.Value) return;
        // Forcing CheckRun to false stops sprinting while sick.
        if (Player.m_localPlayer.Is(__instance) && IsSick(__instance)) __result = false;
    }

    /// <summary>
    /// Shows sickness with the encumbered walk animation. The flag is left alone while the player
    /// is truly encumbered, sitting, attacking or blocking, so the game's own value stands.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Character), nameof(Character.UpdateWalking))]
    static void Character_UpdateWalking(Character __instance)
    {
        if (!Player.m_localPlayer.Is(__instance)) return;
        var inEmotion = __instance.m_nview.GetZDO().GetString(ZDOVars.s_emote) == "sit";
        var inAttack = __instance.InAttack();
        var isBlocking = __instance.IsBlocking();
        if (!__instance.IsEncumbered() && !inEmotion && !inAttack && !isBlocking)
            __instance.m_zanim.SetBool(Character.s_encumbered, IsSick(__instance));
    }

    /// <summary>
    /// Raised only inside Puke, so applying or restoring the effect does not replay the copied
    /// Pukeberries effects.
    /// </summary>
    private static bool _runStartEffects = false;

    [HarmonyPrefix]
    [HarmonyPatch(typeof(StatusEffect), nameof(StatusEffect.TriggerStartEffects))]
    static bool StatusEffect_TriggerStartEffects(StatusEffect __instance)
    {
        // Don't intercept
        if (__instance is not PortalSickness) return true;

        // Returning false skips the original method.
        if (!_runStartEffects) return false;

        Info("Triggering puke FX");
        // After five seconds the player hides hand items and kneels for twelve seconds.
        if (__instance.m_character is Player player)
            player.Delay(5f, () =>
            {
                player.HideHandItems(false);
                Animations.Kneel(player, 12f);
            });

        return true;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
    static void Player_EatFood(Player __instance, ItemDrop.ItemData item, ref bool __result)
    {
        if (!Configs.PortalSicknessPukeOnEat.Value) return;
        // Not consumed
        if (!__result) return;
        // Don't trigger on puke items
        if (item.m_shared.m_consumeStatusEffect) return;
        // Items with a consume status effect were skipped above, so any other successful eat while
        // sick causes a puke and a new food removal window.
        if (IsSick(__instance, out var p))
            p!.Puke();
    }

    /// <summary>
    /// Very low priority makes this run after other postfixes, so it can only narrow their result.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.IsTeleportable))]
    [HarmonyPriority(Priority.VeryLow)]
    static void Humanoid_IsTeleportable(Humanoid __instance, ref bool __result)
    {
        if (Configs.PortalSicknessPreventTeleport.Value)
            __result = __result && !IsSick(__instance);
    }

    /// <summary>
    /// Replaces each load of the no-teleport string with a call that returns the same key, or the
    /// sickness message while the local player is sick. The call takes no arguments and returns a
    /// string, so the stack is unchanged.
    /// </summary>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.Teleport))]
    [HarmonyPriority(Priority.VeryLow)]
    static IEnumerable<CodeInstruction> TeleportWorld_Teleport(IEnumerable<CodeInstruction> codes)
    {
        string GetNoTeleportText()
        {
            if (IsSick(Player.m_localPlayer)) return "$se_portal_sickness_noteleport";
            return "$msg_noteleport";
        }

        Func<string> intercept = GetNoTeleportText;
        return Transpilers.Manipulator(codes,
            c => c.Is(OpCodes.Ldstr, "$msg_noteleport"),
            c =>
            {
                c.opcode = OpCodes.Call;
                c.operand = intercept.Method;
            }
        );
    }

    /// <summary>
    /// The flag marks teleports started by walking into a portal trigger, apart from other
    /// TeleportTo callers.
    /// </summary>
    [HarmonyPatch]
    static class TeleportUse
    {
        // Set only while a portal trigger is being entered.
        private static bool _isEnterPortal = false;

        [HarmonyPrefix]
        [HarmonyPatch(typeof(TeleportWorldTrigger), nameof(TeleportWorldTrigger.OnTriggerEnter))]
        static void TeleportWorldTrigger_OnTriggerEnter_Prefix()
        {
            _isEnterPortal = true;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(TeleportWorldTrigger), nameof(TeleportWorldTrigger.OnTriggerEnter))]
        static void TeleportWorldTrigger_OnTriggerEnter_Postfix()
        {
            _isEnterPortal = false;
        }

        /// <summary>
        /// Counts only a successful distant teleport made inside a portal trigger on the owning
        /// client. The sickness is applied once the player stops teleporting, with puking set by
        /// config.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), nameof(Player.TeleportTo))]
        static void Player_TeleportTo(Player __instance, bool distantTeleport, bool __result)
        {
            // Only care for inter-area teleport, and only owner of teleport will punish
            if (!_isEnterPortal || !__result || !distantTeleport) return;
            // If not you, not your business
            if (!__instance.m_nview.IsOwner()) return;
            // Wait until the player has arrived at the destination
            __instance.When(() => !__instance.IsTeleporting(), () => Inflict(__instance, -1, Configs.PortalSicknessPukeOnUse.Value));
        }
    }

    /// <summary>
    /// Sleeping cures the sickness.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.SetSleeping))]
    static void Player_SetSleeping(Player __instance, bool sleep)
    {
        // Cure sickness on sleep
        if (sleep)
            Cure(__instance);
    }
}
