// Stand-in for the game (Hud): the heads-up display; a damage flash draws nothing.
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void DamageFlash()
    {
    }
}
