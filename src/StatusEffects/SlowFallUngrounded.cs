/*
 * Provides a slow-fall status effect, registered into ObjectDB at runtime, that caps fall speed at
 * 5 and cancels fall damage. ApplyTo replaces any existing copy so the effect starts over. The
 * effect ends itself once its holder has spent more than eight seconds on the ground in total.
 */
using Jotunn.Managers;
using UnityEngine;

namespace ZenPortal.StatusEffects;

internal class SlowFallUngrounded : SE_Stats
{
    #region Interface
    private const string Name = "SE_ZenPortal_SlowFallUngrounded";
    private static readonly int SEHash = Name.GetStableHashCode();
    /// <summary>
    /// Casts the ObjectDB lookup, so Init must have run first.
    /// </summary>
    private static SlowFallUngrounded Prefab => (SlowFallUngrounded)ObjectDB.instance.GetStatusEffect(SEHash);

    public static void ApplyTo(Player player)
    {
        if (!player) return; // Just in case we are called before we clear the game
        player.GetSEMan().RemoveStatusEffect(SEHash, true);
        player.GetSEMan().AddStatusEffect(Prefab, false, 0, 0, -1);
    }

    #endregion

    #region Init/AssetBundle/Prefab

    public static void Init()
    {
        var se = CreateInstance<SlowFallUngrounded>();
        ObjectDB.instance.m_StatusEffects.Add(se);
    }

    public static void Shutdown()
    {
        if (!ObjectDB.instance) return;
        if (Prefab)
        {
            // ReSharper disable once Unity.NoNullPropagation
            var prefab = Prefab!;
            ObjectDB.instance.m_StatusEffects.Remove(prefab);
            Destroy(prefab);
        }
    }

    #endregion

    #region Instance

    private SlowFallUngrounded()
    {
        base.name = Name;
        m_name = "$se_slowfall_name *";
        m_maxMaxFallSpeed = 5f;
        m_fallDamageModifier = -1f;
        m_icon = GUIManager.Instance.GetSprite("SlowFall");
    }

    private float _timeOnGround;
    const float MaxTimeOnGround = 8f;

    public override void UpdateStatusEffect(float dt)
    {
        if (m_character.IsOnGround()) _timeOnGround += dt;
        // Ground time only adds up and is never reset, so short landings accumulate. Past
        // MaxTimeOnGround, m_ttl and m_time are both set to 1, and the base update then moves
        // m_time past m_ttl so the effect expires.
        if (_timeOnGround > MaxTimeOnGround)
        {
            // Stop it if we are in a bad loop
            m_ttl = 1;
            m_time = 1;
        }

        base.UpdateStatusEffect(dt);
    }

    #endregion
}
