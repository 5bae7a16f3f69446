// Stand-in for the Zen library (FX): plays a game effect prefab where a component stands.
using UnityEngine;

namespace Zen.Lib
{
    public static class FX
    {
        public static void PlayFX(Component at, string prefabName)
        {
            if (!at || !ZNetScene.instance)
            {
                return;
            }
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            if (prefab)
            {
                Object.Instantiate(prefab, at.transform.position, Quaternion.identity);
            }
        }
    }
}
