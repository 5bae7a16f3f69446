// Stand-in for the Zen library (Config): a mod defines its settings here; each is bound in the
// config file of the defining mod, with its range or list of accepted values. Sync() re-runs every
// loaded mod's config sync (what the library does when synced settings arrive or change).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;

namespace Zen.Lib.Config
{
    public static class Config
    {
        private static readonly Dictionary<Assembly, ConfigFile> Files = new();

        /// <summary>
        /// A synced setting is the server's value on every client; with this process as the only
        /// server and client every value is already the server's, so both kinds bind the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ConfigEntry<T> Define<T>(bool synced, string section, string key, T defaultValue, string description) =>
            FileFor(Assembly.GetCallingAssembly()).Bind(section, key, defaultValue, new ConfigDescription(description));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ConfigEntry<T> Define<T>(bool synced, string section, string key, T defaultValue,
            AcceptableValueBase acceptableValues, string description) =>
            FileFor(Assembly.GetCallingAssembly()).Bind(section, key, defaultValue, new ConfigDescription(description, acceptableValues));

        public static AcceptableValueRange<T> AcceptRange<T>(T min, T max) where T : IComparable => new(min, max);

        /// <summary>Runs the config sync of every loaded mod: its ConfigSync handlers and item callbacks.</summary>
        public static void Sync()
        {
            foreach (IZenMod mod in ZenMods.Loaded.ToArray())
            {
                mod.RunConfigSync();
            }
        }

        private static ConfigFile FileFor(Assembly assembly)
        {
            if (!Files.TryGetValue(assembly, out ConfigFile file))
            {
                file = new ConfigFile();
                Files[assembly] = file;
            }
            return file;
        }
    }
}
