// Stand-in for the game (TeleportWorld, TeleportWorldTrigger): a portal. Its ZDO keeps the tag
// (ZDOVars.s_tag), the tag's author (s_tagauthor) and the link to its partner portal
// (ConnectionType.Portal), which the server's Game.ConnectPortals sets. Walking into the portal's
// trigger teleports the local player to just in front of the linked portal.
using System.Runtime.CompilerServices;
using UnityEngine;

public class TeleportWorld : MonoBehaviour, Interactable
{
    public struct TagInfo
    {
        public string text;
        public bool censored;
    }

    /// <summary>How far in front of the target portal a traveller arrives (clear of its trigger).</summary>
    public float m_exitDistance = 2f;

    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() =>
        Localization.instance.Localize($"{GetHoverName()} \"{GetTagInfo().text}\"\n[E] $piece_portal_settag");

    /// <summary>The piece's name ("$piece_portal" for the wood portal).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverName()
    {
        var piece = GetComponent<Piece>();
        return piece ? piece.m_name : "$piece_portal";
    }

    /// <summary>The game opens the tag editor here; in the stand-in nothing happens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        if (hold) return false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    /// <summary>Sets the tag and its author (the local player) on the portal's ZDO.</summary>
    public void SetText(string text)
    {
        if (!m_nview || !m_nview.IsValid()) return;
        var zdo = m_nview.GetZDO();
        zdo.SetOwner(ZDOMan.GetSessionID());
        zdo.Set(ZDOVars.s_tag, text ?? string.Empty);
        zdo.Set(ZDOVars.s_tagauthor, Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID().ToString() : string.Empty);
    }

    public string GetText() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_tag) : string.Empty;

    public void GetTagSignature(out string tagRaw, out string authorId)
    {
        var zdo = m_nview && m_nview.IsValid() ? m_nview.GetZDO() : null;
        tagRaw = zdo?.GetString(ZDOVars.s_tag) ?? string.Empty;
        authorId = zdo?.GetString(ZDOVars.s_tagauthor) ?? string.Empty;
    }

    /// <summary>The tag as shown to players (the game may censor it; the stand-in does not).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TagInfo GetTagInfo() => new() { text = GetText(), censored = false };

    /// <summary>The portal is linked and the linked portal's ZDO exists.</summary>
    public bool HaveTarget() => GetTarget() != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TargetFound() => HaveTarget();

    /// <summary>
    /// Moves the player to just in front of the linked portal, or refuses with "$msg_noteleport"
    /// when the player carries something that may not be teleported.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Teleport(Player player)
    {
        if (!TargetFound()) return;
        if (!player.IsTeleportable())
        {
            player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
            return;
        }
        var target = GetTarget();
        if (target == null) return;
        var rotation = target.GetRotation();
        var position = target.GetPosition() + rotation * Vector3.forward * m_exitDistance;
        player.TeleportTo(position, rotation, distantTeleport: true);
    }

    private ZDO GetTarget()
    {
        if (!m_nview || !m_nview.IsValid() || ZDOMan.instance == null) return null;
        return ZDOMan.instance.GetZDO(m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal));
    }
}

/// <summary>The portal's trigger volume: the local player entering it uses the portal.</summary>
public class TeleportWorldTrigger : MonoBehaviour
{
    private TeleportWorld m_teleportWorld;

    private void Awake()
    {
        m_teleportWorld = GetComponentInParent<TeleportWorld>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTriggerEnter(Collider colliderIn)
    {
        var player = colliderIn ? colliderIn.GetComponentInParent<Player>() : null;
        if (!player || player != Player.m_localPlayer || !m_teleportWorld) return;
        m_teleportWorld.Teleport(player);
    }
}
