// Stand-in for the game (ZSyncAnimation): a character's animator parameters; triggers and bools
// are recorded (nothing is animated).
using System.Collections.Generic;
using UnityEngine;

public class ZSyncAnimation : MonoBehaviour
{
    /// <summary>Triggers set, oldest first.</summary>
    public readonly List<string> m_triggers = new();
    private readonly Dictionary<int, bool> m_bools = new();

    public void SetTrigger(string name) => m_triggers.Add(name);

    public void SetBool(int hash, bool value) => m_bools[hash] = value;

    public void SetBool(string name, bool value) => SetBool(name.GetStableHashCode(), value);

    public bool GetBool(int hash) => m_bools.TryGetValue(hash, out var value) && value;
}
