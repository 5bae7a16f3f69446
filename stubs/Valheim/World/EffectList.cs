// Stand-in for the game (EffectList): a list of effect prefabs (sounds, particles, lights) that are
// instantiated together at a point.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = Array.Empty<EffectData>();

    /// <summary>Instantiates each enabled effect at the position (under the parent when one is given).</summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null)
    {
        var created = new List<GameObject>();
        foreach (var effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || !effect.m_prefab) continue;
            var go = UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot);
            if (baseParent) go.transform.SetParent(baseParent);
            created.Add(go);
        }
        return created.ToArray();
    }
}
