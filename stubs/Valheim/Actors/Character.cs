// Stand-in for the game (Character): a living body in the world. It owns its status effects
// (SEMan), its animation state (ZSyncAnimation) and its health; each frame it updates its status
// effects, walks and runs as its controls ask, and falls to the ground under gravity, taking fall
// damage on landing. Fall speed and fall damage follow the status effects' SE_Stats modifiers.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    /// <summary>Animation parameter of the encumbered (slow, heavy) walk.</summary>
    public static int s_encumbered = "encumbered".GetStableHashCode();

    private const float Gravity = 20f;
    private const float DefaultMaxFallSpeed = 30f;
    /// <summary>Falls up to this height do no damage.</summary>
    private const float SafeFallHeight = 4f;
    private const float FallDamagePerMeter = 8f;
    private const float MaxFallDamage = 100f;

    public ZNetView m_nview;
    public ZSyncAnimation m_zanim;
    protected SEMan m_seman;

    public float m_health = 100f;
    public float m_maxHealth = 100f;

    /// <summary>The controls: where the character walks and whether it wants to run.</summary>
    public Vector3 m_moveDir;
    public bool m_run;
    /// <summary>Whether the character runs this frame (CheckRun's answer while m_run is set).</summary>
    public bool m_running;

    /// <summary>Actions that set their own animation state; the controls set them.</summary>
    public bool m_inAttack;
    public bool m_blocking;

    protected bool m_onGround = true;
    protected float m_fallSpeed;
    protected float m_maxAirAltitude;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        if (!m_zanim) m_zanim = gameObject.AddComponent<ZSyncAnimation>();
        m_seman = new SEMan(this);
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void Update()
    {
        float dt = Time.deltaTime;
        m_seman.Update(dt);
        if (IsFrozen()) return;
        UpdateMotion(dt);
        UpdateWalking(dt);
        m_running = m_run && CheckRun(m_moveDir, dt);
    }

    /// <summary>Whether the body is held in place (a player being teleported).</summary>
    internal virtual bool IsFrozen() => false;

    public SEMan GetSEMan() => m_seman;

    public bool IsDead() => m_health <= 0f;

    public bool IsOnGround() => m_onGround;

    public float GetHealth() => m_health;

    public bool IsRunning() => m_running;

    public virtual bool InAttack() => m_inAttack;

    public virtual bool IsBlocking() => m_blocking;

    public virtual bool IsEncumbered() => false;

    /// <summary>Shows a message on the screen when this is the local player.</summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == Player.m_localPlayer && MessageHud.instance)
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    /// <summary>Whether the character may run: it wants to, moves, and is neither encumbered nor attacking.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckRun(Vector3 moveDir, float dt)
    {
        if (!m_run || moveDir == Vector3.zero) return false;
        return !IsEncumbered() && !InAttack() && !IsDead();
    }

    /// <summary>The walk's animation state: the encumbered walk while carrying too much.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWalking(float dt)
    {
        if (m_zanim) m_zanim.SetBool(s_encumbered, IsEncumbered());
    }

    private float GetMaxFallSpeed()
    {
        float speed = DefaultMaxFallSpeed;
        m_seman.ModifyMaxFallSpeed(DefaultMaxFallSpeed, ref speed);
        return speed;
    }

    /// <summary>Falls toward the ground (terrain or a solid top under the feet) and lands on it.</summary>
    private void UpdateMotion(float dt)
    {
        if (!ZoneSystem.instance) return;
        var pos = transform.position;
        float ground = ZoneSystem.instance.GetGroundHeight(pos);
        if (pos.y > ground + 0.01f)
        {
            if (m_onGround)
            {
                m_onGround = false;
                m_fallSpeed = 0f;
                m_maxAirAltitude = pos.y;
            }
            m_maxAirAltitude = Mathf.Max(m_maxAirAltitude, pos.y);
            m_fallSpeed = Mathf.Min(m_fallSpeed + Gravity * dt, GetMaxFallSpeed());
            pos.y = Mathf.Max(ground, pos.y - m_fallSpeed * dt);
            transform.position = pos;
            if (pos.y > ground) return;
        }
        else if (pos.y < ground)
        {
            pos.y = ground;
            transform.position = pos;
        }
        if (!m_onGround) Land(ground);
    }

    private void Land(float ground)
    {
        m_onGround = true;
        m_fallSpeed = 0f;
        float height = m_maxAirAltitude - ground;
        if (height <= SafeFallHeight) return;
        float damage = Mathf.Min((height - SafeFallHeight) * FallDamagePerMeter, MaxFallDamage);
        m_seman.ModifyFallDamage(damage, ref damage);
        if (damage > 0f) Damage(damage);
    }

    /// <summary>Takes damage (none in god mode).</summary>
    internal virtual void Damage(float damage)
    {
        m_health = Mathf.Max(0f, m_health - damage);
    }

    /// <summary>Adds health (negative: damage), up to the maximum.</summary>
    internal void ChangeHealth(float delta)
    {
        if (delta < 0f) Damage(-delta);
        else m_health = Mathf.Min(m_maxHealth, m_health + delta);
    }

    /// <summary>Starts falling from where the body is now (after being moved there).</summary>
    internal void ResetFall()
    {
        m_onGround = false;
        m_fallSpeed = 0f;
        m_maxAirAltitude = transform.position.y;
    }
}
