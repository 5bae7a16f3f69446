// Stand-in for the Zen library (GlobalStatic): finds a component of a named game prefab, in the
// prefab list or the item database, optionally through a cache that lasts as long as the prefab list.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zen.Lib
{
    public static class GlobalStatic
    {
        private static readonly Dictionary<(Type, string), Component> Cache = new();
        private static ZNetScene _cachedScene;

        /// <summary>The T of the named prefab; null when the name is blank or no prefab has a T.</summary>
        public static T GetPrefab<T>(string name, bool useCache = true) where T : Component
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            if (_cachedScene != ZNetScene.instance)
            {
                Cache.Clear();
                _cachedScene = ZNetScene.instance;
            }
            var key = (typeof(T), name);
            if (useCache && Cache.TryGetValue(key, out Component cached) && cached)
            {
                return (T)cached;
            }
            T found = Find<T>(name);
            if (useCache && found)
            {
                Cache[key] = found;
            }
            return found;
        }

        public static bool TryGetPrefab<T>(string name, out T prefab) where T : Component
        {
            prefab = GetPrefab<T>(name);
            return prefab;
        }

        private static T Find<T>(string name) where T : Component
        {
            GameObject prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;
            if (!prefab && ObjectDB.instance)
            {
                prefab = ObjectDB.instance.GetItemPrefab(name);
            }
            return prefab ? prefab.GetComponent<T>() : null;
        }
    }
}
