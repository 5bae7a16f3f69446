// Stand-in for the game (SEMan): the status effects on one character. Adding one puts a set-up
// copy of the effect (by prefab or by name hash from ObjectDB) on the character; each frame the
// effects count their time and those that are done are removed.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SEMan
{
    public static readonly int s_statusEffectFreezing = "Freezing".GetStableHashCode();

    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new();

    public SEMan(Character character)
    {
        m_character = character;
    }

    /// <summary>
    /// Adds a copy of the effect, set up for the character, and returns it. An effect of the same
    /// name already on the character is returned instead (with its time restarted when resetTime).
    /// </summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0,
        float skillLevel = 0f, short variant = -1)
    {
        if (!statusEffect) return null;
        var existing = GetStatusEffect(statusEffect.NameHash());
        if (existing)
        {
            if (resetTime) existing.ResetTime();
            return existing;
        }
        var se = Object.Instantiate(statusEffect);
        se.name = statusEffect.name;
        m_statusEffects.Add(se);
        se.Setup(m_character);
        return se;
    }

    /// <summary>Adds the status effect of ObjectDB with this name hash; null when there is none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f,
        short variant = -1)
    {
        var prefab = ObjectDB.instance ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return prefab ? AddStatusEffect(prefab, resetTime, itemLevel, skillLevel, variant) : null;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (var se in m_statusEffects)
            if (se && se.NameHash() == nameHash) return se;
        return null;
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash);

    /// <summary>Removes the effect with this name hash; false when the character has none.</summary>
    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        var se = GetStatusEffect(nameHash);
        if (!se) return false;
        m_statusEffects.Remove(se);
        return true;
    }

    /// <summary>Lets every effect count its time, then removes those that are done.</summary>
    public void Update(float dt)
    {
        foreach (var se in m_statusEffects.ToArray())
        {
            if (!m_statusEffects.Contains(se)) continue;
            se.UpdateStatusEffect(dt);
        }
        m_statusEffects.RemoveAll(se => !se || se.IsDone());
    }

    internal void ModifyMaxFallSpeed(float baseSpeed, ref float speed)
    {
        foreach (var se in m_statusEffects)
            if (se is SE_Stats stats) stats.ModifyMaxFallSpeed(baseSpeed, ref speed);
    }

    internal void ModifyFallDamage(float baseDamage, ref float damage)
    {
        foreach (var se in m_statusEffects)
            if (se is SE_Stats stats) stats.ModifyFallDamage(baseDamage, ref damage);
    }
}
