// Stand-in for the game (Hud): the heads-up display; a damage flash is counted (nothing is drawn).
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    /// <summary>How often the screen flashed red for damage.</summary>
    public int m_damageFlashes;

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
        m_damageFlashes++;
    }
}
