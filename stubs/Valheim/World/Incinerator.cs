// Stand-in for the game (Incinerator): the item-destroying station; its lever effects and the
// lightning it strikes with are effect assets other code borrows.
using UnityEngine;

public class Incinerator : MonoBehaviour
{
    public EffectList m_leverEffects = new();

    /// <summary>Prefab of the lightning strike (rock hit visuals, rod and area of effect).</summary>
    public GameObject m_lightingAOEs;
}
