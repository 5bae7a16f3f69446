// Stand-in for the Zen library (its own plug-in, "RenvoTro.Zen.ModLib"): patches the inventory grid
// to raise Events.InventoryUI.UpdateGridElement, and adds the zen_help console command that prints
// each loaded mod's help.
using BepInEx;
using HarmonyLib;

namespace Zen.Lib
{
    [BepInPlugin(PluginGuid, "ZenModLib", "1.0.0")]
    internal class ZenLibPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "RenvoTro.Zen.ModLib";

        private static bool _helpAdded;
        private Harmony _harmony;

        private void Awake()
        {
            _harmony = new Harmony(PluginGuid);
            _harmony.Patch(AccessTools.Method(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui)),
                postfix: new HarmonyMethod(AccessTools.Method(typeof(ZenLibPlugin), nameof(InventoryGrid_UpdateGui))));
            if (!_helpAdded)
            {
                _helpAdded = true;
                Console.AddCommand("zen_help", "Show the help of the loaded Zen mods", _ => PrintHelp(), false);
            }
        }

        private void OnDestroy() => _harmony?.UnpatchAll(_harmony.Id);

        private static void InventoryGrid_UpdateGui(InventoryGrid __instance)
        {
            foreach (InventoryElement element in __instance.m_elements)
            {
                Events.InventoryUI.RaiseUpdateGridElement(__instance, element,
                    __instance.m_inventory.GetItemAt(element.m_pos.x, element.m_pos.y));
            }
        }

        private static void PrintHelp()
        {
            if (Console.instance == null)
            {
                return;
            }
            foreach (IZenMod mod in ZenMods.Loaded.ToArray())
            {
                HelpInfo help = mod.ReadHelpInfo();
                if (help == null)
                {
                    continue;
                }
                Console.instance.Print($"== {mod.ModName}: {help.Title} ==");
                foreach (string line in help.Text.TrimEnd().Split('\n'))
                {
                    Console.instance.Print(line.TrimEnd('\r'));
                }
            }
        }
    }
}
