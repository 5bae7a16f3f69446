// Stand-in for the game (RuneStone): a lore stone; interacting reads its text to the player.
using System.Runtime.CompilerServices;
using UnityEngine;

public class RuneStone : MonoBehaviour, Interactable
{
    public string m_name = "$piece_lore";
    public string m_text = string.Empty;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name + "\n[E] $piece_rune_read");

    /// <summary>Shows the stone's text to the one who reads it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        character.Message(MessageHud.MessageType.Center, m_text);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
