// Stand-in for the game (PlayerController): turns the player's input into its controls. Input is
// taken unless a menu or popup is open; the input delay (set while kneeling and the like) counts
// down each frame. Without input the player's controls stop.
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /// <summary>Seconds left during which movement input should not be taken.</summary>
    public static float takeInputDelay;

    private Player m_character;

    private void Awake()
    {
        m_character = GetComponent<Player>();
    }

    private void Update()
    {
        if (takeInputDelay > 0f) takeInputDelay = Mathf.Max(0f, takeInputDelay - Time.deltaTime);
        if (!m_character || m_character != Player.m_localPlayer) return;
        if (TakeInput(false)) return;
        m_character.m_moveDir = Vector3.zero;
        m_character.m_run = false;
    }

    public static void SetTakeInputDelay(float delay)
    {
        takeInputDelay = delay;
    }

    /// <summary>Whether input is taken: not while the inventory or a popup is open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput(bool look)
    {
        if (InventoryGui.instance && InventoryGui.instance.IsVisible()) return false;
        return !UnifiedPopup.IsVisible();
    }
}
