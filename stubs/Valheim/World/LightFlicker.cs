// Stand-in for the game (LightFlicker): makes a light on an item (the Thunderstone's glow) flicker.
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
}
