// Stand-in for the game (StatusEffect, SE_Stats): a timed effect on a character. A StatusEffect
// counts its time up to its time to live (0: no end) and plays its start effects when set up;
// SE_Stats adds stat modifiers (speed, regeneration, fall speed and fall damage) and a health
// tick every m_tickInterval seconds.
using System.Runtime.CompilerServices;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public string m_name = string.Empty;
    public string m_tooltip = string.Empty;
    public Sprite m_icon;
    /// <summary>Seconds the effect lasts; 0 lasts until removed.</summary>
    public float m_ttl;
    /// <summary>Seconds since the effect started.</summary>
    public float m_time;
    public Character m_character;
    public EffectList m_startEffects = new();
    public string m_startMessage = string.Empty;
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;

    public virtual void Setup(Character character)
    {
        m_character = character;
        TriggerStartEffects();
    }

    /// <summary>Plays the start effects where the character stands.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TriggerStartEffects()
    {
        if (m_startEffects == null || !m_character) return;
        m_startEffects.Create(m_character.transform.position, m_character.transform.rotation);
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public bool IsDone() => m_ttl > 0f && m_time >= m_ttl;

    public virtual void ResetTime()
    {
        m_time = 0f;
    }

    public float GetRemaningTime() => m_ttl - m_time;

    public int NameHash() => name.GetStableHashCode();
}

public class SE_Stats : StatusEffect
{
    /// <summary>Added to the move speed factor (-0.3: 30 % slower).</summary>
    public float m_speedModifier;
    public float m_staminaRegenMultiplier = 1f;
    public float m_healthRegenMultiplier = 1f;
    public float m_healthOverTimeInterval = 5f;
    /// <summary>Health added (negative: taken) every m_tickInterval seconds.</summary>
    public float m_healthPerTick;
    public float m_tickInterval;
    public float m_tickTimer;
    /// <summary>Caps the fall speed when above 0.</summary>
    public float m_maxMaxFallSpeed;
    /// <summary>Added to the fall damage factor (-1: no fall damage).</summary>
    public float m_fallDamageModifier;

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_tickInterval <= 0f) return;
        m_tickTimer += dt;
        if (m_tickTimer < m_tickInterval) return;
        m_tickTimer = 0f;
        if (m_healthPerTick != 0f && m_character) m_character.ChangeHealth(m_healthPerTick);
    }

    internal void ModifyMaxFallSpeed(float baseSpeed, ref float speed)
    {
        if (m_maxMaxFallSpeed > 0f && speed > m_maxMaxFallSpeed) speed = m_maxMaxFallSpeed;
    }

    internal void ModifyFallDamage(float baseDamage, ref float damage)
    {
        damage = Mathf.Max(0f, damage + baseDamage * m_fallDamageModifier);
    }
}
