// Stand-in for the Zen library (Interop.HoverItem): the interface to the hover-icons mod, which
// draws icons beside hover texts. That mod is not installed here, so it never reports loaded and
// icons handed to it go nowhere.
using BepInEx.Bootstrap;
using UnityEngine;

namespace Zen.Interop
{
    public static class HoverItem
    {
        private const string PluginGuid = "RenvoTro.ZenHoverItem";

        public static bool IsLoaded => Chainloader.PluginInfos.ContainsKey(PluginGuid);

        public static void UpdateIcons(Sprite icon, string text)
        {
        }
    }
}
