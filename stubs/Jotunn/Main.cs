// Stand-in for Jotunn (Main): the Jotunn plug-in itself. On load it brings the mods' English texts
// into the game's localisation, and after each game boot it loads them again into the new
// localisation and registers the mods' custom items in the new item database.
using BepInEx;
using Jotunn.Managers;

namespace Jotunn
{
    [BepInPlugin(ModGuid, ModName, Version)]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";
        public const string ModName = "Jotunn";
        public const string Version = "2.0.0";

        private void Awake()
        {
            LocalizationManager.Instance.LoadTranslations();
            GameHost.ObjectDBReady += OnObjectDBReady;
        }

        private void OnDestroy()
        {
            GameHost.ObjectDBReady -= OnObjectDBReady;
        }

        private static void OnObjectDBReady()
        {
            LocalizationManager.Instance.LoadTranslations();
            ItemManager.Instance.RegisterAll();
        }
    }
}
