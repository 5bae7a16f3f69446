// Stand-in for Jotunn (CraftingStations): the names a config may use for the game's crafting
// stations, and the game prefab each stands for.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string None = "";
        public const string Workbench = "piece_workbench";
        public const string Stonecutter = "piece_stonecutter";
        public const string GaldrTable = "piece_magetable";

        /// <summary>Config name → prefab name.</summary>
        internal static Dictionary<string, string> ByName { get; } = new()
        {
            [string.Empty] = None,
            [nameof(Workbench)] = Workbench,
            [nameof(Stonecutter)] = Stonecutter,
            [nameof(GaldrTable)] = GaldrTable
        };

        public static AcceptableValueList<string> GetAcceptableValueList() => new(ByName.Keys.ToArray());

        /// <summary>The prefab name for a config name; other names are taken as prefab names.</summary>
        internal static string GetInternalName(string name) =>
            name != null && ByName.TryGetValue(name, out var prefabName) ? prefabName : name;
    }
}
