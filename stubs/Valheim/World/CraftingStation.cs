// Stand-in for the game (CraftingStation): a workbench-like station. The player uses it within
// m_useDistance; a station that needs a roof is usable only under one.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CraftingStation : MonoBehaviour, Interactable
{
    public string m_name = string.Empty;
    public float m_useDistance = 3f;
    public bool m_craftRequireRoof;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name + "\n[E] $piece_use");

    /// <summary>Opens the crafting menu (not modelled) when the station is usable.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        return user is Player player && CheckUsable(player, true);
    }

    /// <summary>Using an item on a station does nothing by default.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public bool CheckUsable(Player player, bool showMessage)
    {
        if (!m_craftRequireRoof) return true;
        Cover.GetCoverForPoint(transform.position + Vector3.up, out _, out bool underRoof);
        if (underRoof) return true;
        if (showMessage) player.Message(MessageHud.MessageType.Center, "$msg_stationneedroof");
        return false;
    }

    public bool InUseDistance(Humanoid human) =>
        Vector3.Distance(human.transform.position, transform.position) < m_useDistance;
}
