// Stand-in for BepInEx (BaseUnityPlugin): the MonoBehaviour every plug-in derives from, with its
// info, log source and config file set up before its Awake runs.
using System;
using System.Reflection;
using BepInEx.Configuration;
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
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(metadata.GUID + ".cfg");
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; internal set; }

        internal ManualLogSource LogSource => Logger;
    }
}
