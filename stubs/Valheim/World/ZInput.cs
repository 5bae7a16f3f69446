// Stand-in for the game (ZInput): the game's input layer. A key counts as held while it is in
// s_pressed, which a test or host fills.
using System.Collections.Generic;
using UnityEngine;

public static class ZInput
{
    public static readonly HashSet<KeyCode> s_pressed = new();

    public static bool GetKey(KeyCode key) => s_pressed.Contains(key);
}
