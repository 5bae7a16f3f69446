// Stand-in for Jotunn (PrefabManager): finds the game's prefabs by name.
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private static PrefabManager _instance;

        public static PrefabManager Instance => _instance ??= new PrefabManager();

        /// <summary>
        /// The crafting station for a config name ("Workbench", "Stonecutter", "GaldrTable") or a
        /// prefab name; null for a blank or unknown name.
        /// </summary>
        public CraftingStation GetCraftingStation(string name)
        {
            string prefabName = CraftingStations.GetInternalName(name);
            if (string.IsNullOrWhiteSpace(prefabName) || !ZNetScene.instance)
            {
                return null;
            }
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
            return prefab ? prefab.GetComponent<CraftingStation>() : null;
        }
    }
}
