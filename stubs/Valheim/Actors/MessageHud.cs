// Stand-in for the game (MessageHud): the messages shown on the screen, localized. Each shown
// message is kept in m_messages (and announced by Shown) so a host can read the screen.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud instance;

    public static event Action<string> Shown;

    public readonly List<string> m_messages = new();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        var shown = Localization.instance != null ? Localization.instance.Localize(text) : text;
        m_messages.Add(shown);
        Shown?.Invoke(shown);
    }
}
