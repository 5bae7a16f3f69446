// Stand-in for BepInEx (BaseUnityPlugin): the MonoBehaviour every plug-in derives from, with its
// info and log source set up before its Awake runs.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var type = GetType();
            var metadata = type.GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException($"{type.FullName} has no BepInPlugin attribute");
            Info = new PluginInfo
            {
                Metadata = metadata,
                Instance = this
            };
            LogSource = new ManualLogSource(metadata.Name);
        }

        public PluginInfo Info { get; }

        internal ManualLogSource LogSource { get; }
    }
}
