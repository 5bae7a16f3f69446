// Stand-in for BepInEx (Paths): where plug-ins live.
using System;

namespace BepInEx
{
    public static class Paths
    {
        /// <summary>Directory of the loaded mod's assembly; set by the Chainloader.</summary>
        public static string PluginPath { get; internal set; } = AppContext.BaseDirectory;
    }
}
