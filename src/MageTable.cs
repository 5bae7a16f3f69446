/*
 * Lets a player, when the option is on, use a rune-tagged shard at the Galdr table to teleport to
 * the shard's rune address for a fixed eitr cost. A hover postfix adds a use prompt while the
 * player is in range, can use the table and carries any shard. A UseItem postfix checks the table,
 * the item, the player and their eitr, then opens a confirm popup. Its accept action checks biome
 * knowledge and teleportability before it spends eitr, removes the shard and calls BiomeTeleport.
 */
using HarmonyLib;
using Jotunn.Configs;
using UnityEngine;
using Zen.Lib;

namespace ZenPortal
{
    [HarmonyPatch]
    internal static class MageTable
    {
        /// <summary>
        /// The same amount is checked before the popup opens and spent on confirm.
        /// </summary>
        const float EitrUseAmount = 20f;

        /// <summary>
        /// The station's name goes through Utils.GetPrefabName before the comparison, so an
        /// instance name still matches the table's prefab name.
        /// </summary>
        private static bool IsMageTable(this CraftingStation station)
        {
            return Utils.GetPrefabName(station.name) == CraftingStations.GaldrTable;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.GetHoverText))]
        private static void CraftingStation_GetHoverText(CraftingStation __instance, ref string __result)
        {
            if (!Configs.RuneShardMageTable.Value || !__instance.IsMageTable())
            {
                return;
            }

            if (!__instance.InUseDistance(Player.m_localPlayer))
            {
                return;
            }

            if (!__instance.CheckUsable(Player.m_localPlayer, false))
            {
                return;
            }

            if (Player.m_localPlayer.GetInventory().HaveRuneShard())
            {
                __result += ("\n" + UI.PromptUseItem + " $piece_useitem").Localize();
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.UseItem))]
        private static void CraftingStation_UseItem(CraftingStation __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result, ref bool __runOriginal)
        {
            if (!Configs.RuneShardMageTable.Value)
            {
                return;
            }
            if (!__instance.IsMageTable())
            {
                return;
            }
            if (!item.TryGetRuneID(out RuneID runeID))
            {
                return;
            }
            if (user is not Player player)
            {
                return;
            }
            if (!__instance.CheckUsable(player, true)) 
            {
                return;
            }

            // Once table, item, player and usability checks pass, the original is skipped and true
            // is returned, even if the eitr check below then refuses.
            __runOriginal = false;
            __result = true;

            if (!player.HaveEitr(EitrUseAmount)) 
            {
                player.Message(MessageHud.MessageType.Center, "$hud_eitrrequired");
                return;
            }

            string messageHeader = runeID.ToMysticSymbols();
            // A rune with Biome None names the start temple as its destination in the warning
            // text.
            string messageDestination = runeID.Biome == Heightmap.Biome.None
                ? "$location_start_temple"
                : runeID.Biome.Localize();
            string messageWarning = "$item_rune_shard_magetable_warning"
                .Localize(ItemRuneShard.Prefab.GetName(), messageDestination);

            UnifiedPopup.Push(new YesNoPopup(messageHeader, messageWarning,
                delegate
                {
                    InventoryGui.instance.Hide();
                    UnifiedPopup.Pop();
                    // Unity's bool check covers a player object destroyed while the popup was
                    // open.
                    if (!player)
                    {
                        return;
                    }
                    // An unknown target biome and untransportable items are checked only at
                    // confirm time, so a refusal here costs neither eitr nor the shard.
                    if (runeID.HaveBiome && !player.IsBiomeKnown(runeID.Biome))
                    {
                        player.Message(MessageHud.MessageType.Center, "$portal_travel_unknown");
                        return;
                    }
                    if (!Configs.PortalDriftAllowNoTeleportItems.Value && !player.IsTeleportable())
                    {
                        player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
                        return;
                    }
                    // Eitr was checked when the popup opened; it is spent only here, after every
                    // refusal path has returned.
                    player.UseEitr(EitrUseAmount);
                    player.GetInventory().RemoveItem(item);
                    BiomeTeleport.TeleportToRuneAddress(player, runeID);
                },
                Reject,
                overlay: true,
                keepOpen: false));

            void Reject()
            {
                UnifiedPopup.Pop();
            }
        }
    }
}
