// Stand-in for BepInEx (Chainloader): finds the [BepInPlugin] classes of the given assemblies (and of
// the stand-ins: Jotunn and the Zen library), orders them by their dependencies and creates each on
// its own GameObject, which runs its Awake.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        public static void LoadPlugins(params Assembly[] assemblies)
        {
            var modAssembly = assemblies.FirstOrDefault(a => a != typeof(Chainloader).Assembly && !string.IsNullOrEmpty(a.Location));
            if (modAssembly != null)
            {
                // The plug-in folder becomes the folder of the first given assembly that has a
                // file, while BepInEx uses its own plugins folder.
                Paths.PluginPath = Path.GetDirectoryName(modAssembly.Location);
            }

            var pending = new[] { typeof(Chainloader).Assembly }.Concat(assemblies).Distinct()
                .SelectMany(GetLoadableTypes)
                .Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t))
                .Select(t => (type: t, meta: t.GetCustomAttribute<BepInPlugin>(),
                    deps: t.GetCustomAttributes<BepInDependency>().ToArray()))
                .Where(p => p.meta != null && !PluginInfos.ContainsKey(p.meta.GUID))
                .ToList();

            while (pending.Count > 0)
            {
                var pendingGuids = new HashSet<string>(pending.Select(p => p.meta.GUID));
                // A plug-in is ready once none of its dependencies is still waiting to load.
                var ready = pending.FirstOrDefault(p => p.deps.All(d => !pendingGuids.Contains(d.DependencyGUID)));
                if (ready.type == null)
                {
                    foreach (var p in pending)
                    {
                        Log.LogError($"Could not load [{p.meta.Name}]: its dependencies form a cycle");
                    }
                    return;
                }
                pending.Remove(ready);

                // Only the presence of hard dependencies is checked here; BepInEx also checks
                // their minimum version and BepInIncompatibility attributes.
                var missing = ready.deps
                    .Where(d => d.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency) &&
                                !PluginInfos.ContainsKey(d.DependencyGUID))
                    .Select(d => d.DependencyGUID).ToArray();
                if (missing.Length > 0)
                {
                    Log.LogError($"Could not load [{ready.meta.Name}] because it has missing dependencies: {string.Join(", ", missing)}");
                    continue;
                }
                Load(ready.type, ready.meta);
            }
        }

        private static void Load(Type type, BepInPlugin meta)
        {
            Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
            // Each plug-in gets its own GameObject here, whereas BepInEx adds every plug-in as a
            // component of one shared manager object.
            var go = new GameObject(meta.Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            try
            {
                var plugin = (BaseUnityPlugin)go.AddComponent(type);
                PluginInfos[meta.GUID] = plugin.Info;
            }
            catch (Exception e)
            {
                Log.LogError($"Error loading [{meta.Name}]: {e}");
                UnityEngine.Object.Destroy(go);
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
