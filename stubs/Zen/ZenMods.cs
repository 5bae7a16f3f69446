// Stand-in for the Zen library (its list of loaded mods): which mod an assembly belongs to.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zen.Lib
{
    internal static class ZenMods
    {
        public static readonly List<IZenMod> Loaded = new();

        /// <summary>The loaded mod of that assembly, else the only loaded mod, else null.</summary>
        public static IZenMod Find(Assembly assembly) =>
            Loaded.FirstOrDefault(m => m.ModAssembly == assembly) ?? (Loaded.Count == 1 ? Loaded[0] : null);
    }
}
