// Stand-in for the game (UnifiedPopup, PopupBase, YesNoPopup): the modal popups of the game's UI,
// kept as a stack; the top one is shown. A YesNoPopup runs its callback when answered (Yes() or
// No(), what its buttons do); the callback takes the popup away with UnifiedPopup.Pop().
using System.Collections.Generic;
using UnityEngine;

public delegate void PopupButtonCallback();

public abstract class PopupBase
{
}

public class YesNoPopup : PopupBase
{
    public readonly string m_header;
    public readonly string m_text;
    private readonly PopupButtonCallback m_yesCallback;
    private readonly PopupButtonCallback m_noCallback;

    public YesNoPopup(string header, string text, PopupButtonCallback yesCallback, PopupButtonCallback noCallback,
        bool overlay = false, bool keepOpen = false)
    {
        m_header = header;
        m_text = text;
        m_yesCallback = yesCallback;
        m_noCallback = noCallback;
    }

    /// <summary>The Yes button.</summary>
    public void Yes() => m_yesCallback?.Invoke();

    /// <summary>The No button.</summary>
    public void No() => m_noCallback?.Invoke();
}

public class UnifiedPopup : MonoBehaviour
{
    private static UnifiedPopup instance;

    private readonly List<PopupBase> m_popups = new();

    /// <summary>The popup shown now (the last pushed), or null.</summary>
    public static PopupBase Top => instance && instance.m_popups.Count > 0 ? instance.m_popups[instance.m_popups.Count - 1] : null;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static void Push(PopupBase popup)
    {
        if (!instance) new GameObject("UnifiedPopup").AddComponent<UnifiedPopup>();
        instance.m_popups.Add(popup);
    }

    public static void Pop()
    {
        if (instance && instance.m_popups.Count > 0) instance.m_popups.RemoveAt(instance.m_popups.Count - 1);
    }

    public static bool IsVisible() => Top != null;
}
