/*
 * Defines a one-per-slot crafting item cloned from Thunderstone, and stores a rune ID string in
 * each copy's custom data so every shard can carry a portal address. The extension methods read,
 * parse and write that entry, and Spawn drops freshly tagged copies into the world. Harmony
 * patches show the rune in ground hover text, in inventory slot labels and in tooltips. Using a
 * tagged shard from the inventory can open a confirm popup that consumes the shard and applies a
 * drift effect, fed with a stack of return positions.
 */
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zen.Interop;
using Zen.Lib;
using Log = Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal
{
    [HarmonyPatch]
    internal static class ItemRuneShard
    {
        /// <summary>
        /// Key under which the rune ID string is stored in an item's m_customData; every rune read
        /// and write in this file goes through it.
        /// </summary>
        private const string DataRuneID = "ZenRuneID";

        public const string PrefabName = "ZenRuneShard";

        public static ItemDrop Prefab => GlobalStatic.GetPrefab<ItemDrop>(PrefabName);

        /// <summary>
        /// Only the prefab name is passed, so whether a shard carries rune data plays no part in
        /// the answer.
        /// </summary>
        public static bool HaveRuneShard(this Inventory inventory)
        {
            return inventory.ContainsItemByPrefab(PrefabName);
        }


        #region Prefab


        /// <summary>
        /// Registers the item with Jotunn and then restyles the shared prefab. It returns
        /// ConfigSync rather than running it, so the caller decides when weight and type are
        /// applied from Configs.
        /// </summary>
        public static Action AddCraftingItem()
        {
            Log.Info("Add crafting item: ZenRuneShard, based on Thunderstone");

            Sprite sprite = AssetIO.LoadSpriteFromResource(ZenMod<Plugin>.Instance, "rune_shard.png");
            // With no station and an empty requirement list, the item has no recipe cost. If the
            // sprite resource does not load, Icons is null rather than an array holding a null
            // entry. StackSize 1 keeps each shard, with its own rune entry, in its own slot.
            CustomItem item = new CustomItem(PrefabName, "Thunderstone", new()
            {
                Name = "$item_rune_shard",
                Description = "$item_rune_shard_description",
                CraftingStation = Jotunn.Configs.CraftingStations.None,
                MinStationLevel = 1,
                Requirements = Array.Empty<Jotunn.Configs.RequirementConfig>(),
                Icons = sprite ? new[] { sprite } : null,
                StackSize = 1
            });
            ItemManager.Instance.AddItem(item);

            // These edits act on the prefab looked up by name after AddItem, so they change every
            // shard later cloned from it: the emission is red at double intensity, the model's
            // particle renderer is off, and any flicker light is removed.
            Prefab.gameObject.GetComponentInChildren<MeshRenderer>().material.SetColor("_EmissionColor", Color.red * 2);
            Prefab.transform.Find("model").gameObject.GetComponent<ParticleSystemRenderer>().enabled = false;
            LightFlicker lightFlicker = Prefab.GetComponentInChildren<LightFlicker>();
            if (lightFlicker)
            {
                // The light's whole child object is destroyed, not only the LightFlicker
                // component, so anything else on that child goes too.
                UnityEngine.Object.Destroy(lightFlicker.gameObject);
            }

            // Weight is read from RuneShardWeight each time this runs, so running it again after a
            // config change picks up the new value; the item type is forced to Misc each time.
            void ConfigSync()
            {
                Prefab.m_itemData.m_shared.m_weight = Configs.RuneShardWeight.Value;
                Prefab.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Misc;
            }
            return ConfigSync;
        }


        #endregion


        #region Rune Data


        /// <summary>
        /// Returns the raw string, or null when the key is absent; nothing is parsed here, so a
        /// malformed value still comes back non-null.
        /// </summary>
        internal static string? GetRuneDataInternal(this ItemDrop.ItemData itemData)
        {
            return itemData.m_customData.TryGetValue(DataRuneID, out string? value)
                ? value : null;
        }

        /// <summary>
        /// runeID is reset to default first so it is defined on every false path. A null itemData
        /// gives false through the null-conditional, and so does a missing key or text that
        /// RuneID.TryParse rejects.
        /// </summary>
        public static bool TryGetRuneID(this ItemDrop.ItemData itemData, out RuneID runeID)
        {
            runeID = default;
            string? data = itemData?.GetRuneDataInternal();
            return data != null && RuneID.TryParse(data, out runeID);
        }

        /// <summary>
        /// Checks presence only, unlike TryGetRuneID, so an entry that will not parse still counts
        /// as having an ID.
        /// </summary>
        public static bool HasRuneID(this ItemDrop.ItemData itemData)
        {
            return itemData?.GetRuneDataInternal() != null;
        }

        public static void SetRuneID(this ItemDrop.ItemData itemData, RuneID runeID)
        {
            // Overwrites any existing entry with RuneID.ToString(), the text that TryGetRuneID
            // later hands to RuneID.TryParse.
            itemData.m_customData[DataRuneID] = runeID.ToString();
        }

        /// <summary>
        /// Drops amount separate items of one each; an amount of zero or less drops nothing.
        /// </summary>
        public static void Spawn(RuneID runeID, Vector3 origin, int amount, bool autoPickup = false)
        {
            for (int count = 0; count < amount; count++)
            {
                ItemDrop.ItemData itemData = Prefab.m_itemData.Clone();
                itemData.SetRuneID(runeID);
                // One unit above origin, plus up to 0.3 units of random offset in any direction,
                // so that several shards do not appear at the same point.
                Vector3 pos = origin + (Vector3.up * 1) + (UnityEngine.Random.insideUnitSphere * 0.3f);
                ItemDrop itemDrop = ItemDrop.DropItem(itemData, 1, pos, UnityEngine.Random.rotation);
                itemDrop.m_autoPickup = autoPickup;
            }
        }


        #endregion


        /// <summary>
        /// Priority.Last runs this after other postfixes on GetHoverText, so the rune text is added
        /// to their final string.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverText))]
        private static void ItemDrop_GetHoverText(ItemDrop __instance, ref string __result)
        {
            if (!__instance.m_itemData.TryGetRuneID(out RuneID runeID))
            {
                return;
            }

            UIColor color = runeID.GetLinkStatusColorHoverText();
            string hoverText = runeID.GetHoverTextMysticSymbols(color);
            // When the HoverItem integration is loaded, the symbols go to it with the item icon
            // and __result is left unchanged; otherwise they are appended to the hover text.
            if (HoverItem.IsLoaded)
            {
                HoverItem.UpdateIcons(__instance.GetIcon(), hoverText);
            }
            else
            {
                __result += hoverText;
            }
        }

        /// <summary>
        /// Takes over only when consumption is enabled, the use comes from the inventory screen and
        /// the item has a parseable rune ID; any other use runs the original method.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
        private static void Humanoid_UseItem(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui, ref bool __runOriginal)
        {
            if (!Configs.RuneShardConsumable.Value)
            {
                return;
            }

            if (!fromInventoryGui)
            {
                return;
            }

            if (!item.TryGetRuneID(out RuneID runeID))
            {
                return;
            }

            // From here the original UseItem is skipped even when the checks below refuse, so a
            // tagged shard never falls through to normal use.
            __runOriginal = false;

            // Sickness or an already active drift stops before any popup opens, and nothing is
            // consumed.
            if (StatusEffects.PortalSickness.IsSick(__instance))
            {
                __instance.Message(MessageHud.MessageType.Center, "$se_puke_start");
                return;
            }

            if (StatusEffects.PortalDrift.IsActive())
            {
                __instance.Message(MessageHud.MessageType.Center, "$error_alreadyconnected");
                return;
            }

            Log.Warning(UIColor.ValheimYellow);
            string messageWarning = "$item_rune_shard_consume_warning"
                .Localize(UIColor.ValheimOrange.ToString(), item.GetName());

            // Falls back to a random known biome when the rune's biome is unknown to the player. A
            // null player or an empty known set gives None. With three known biomes,
            // Random.Range(0, 3) returns 0, 1 or 2 and ElementAt picks that entry in enumeration
            // order.
            static Heightmap.Biome GetRandomKnownBiome(Player player, Heightmap.Biome targetBiome)
            {
                if (!player)
                {
                    return Heightmap.Biome.None;
                }
                if (player.IsBiomeKnown(targetBiome))
                {
                    return targetBiome;
                }
                Log.Info("Target biome is not known, selecting random biome from known biomes instead");
                HashSet<Heightmap.Biome> knownBiomes = player.KnownBiomes();
                return knownBiomes.Any()
                    ? knownBiomes.ElementAt(UnityEngine.Random.Range(0, knownBiomes.Count))
                    : Heightmap.Biome.None;
            }

            // The accept delegate captures item, runeID and __instance, so the shard removed is
            // the one that was clicked.
            UnifiedPopup.Push(new YesNoPopup(runeID.ToMysticSymbols(), messageWarning,
                delegate
                {
                    UnifiedPopup.Pop();
                    InventoryGui.instance.Hide();
                    __instance.Message(MessageHud.MessageType.Center, "$msg_consumed " + item.GetName(), 1, item.GetIcon());
                    __instance.GetInventory().RemoveOneItem(item);
                    Animations.Eat(__instance, item);

                    // The origin is pushed first and the destination second, so the destination
                    // sits on top of the stack handed to PortalDrift.
                    Stack<Vector3> returnPositions = new();
                    string message = "$tombstone_text " + runeID.ToMysticSymbols();
                    Vector3 origin = __instance.transform.position;
                    // The origin is 30 units above the player's position at the moment of
                    // confirming.
                    origin.y += 30;
                    returnPositions.Push(origin);
                    // Random.value lies in 0..1 inclusive, so a chance of 1 always picks the
                    // configured target and a chance of 0.25 picks it about one time in four.
                    if (UnityEngine.Random.value <= Configs.PortalDriftSuccessChance.Value)
                    {
                        Vector3 pos = Configs.PortalDriftTarget.Value;
                        // The configured y is an offset added to the terrain height at the
                        // target.
                        float height = WorldGenerator.instance.GetHeight(pos.x, pos.z);
                        pos.y += height;
                        returnPositions.Push(pos);
                    }
                    else
                    {
                        // __instance as Player is null for a non-player humanoid, and
                        // GetRandomKnownBiome then returns None.
                        Heightmap.Biome biome = GetRandomKnownBiome(__instance as Player, runeID.Biome);
                        returnPositions.Push(BiomeTeleport.GetRandomTeleportPosition(biome));
                    }
                    StatusEffects.PortalDrift.ApplyTo(__instance as Player, returnPositions, message);
                },
                Reject,
                overlay: true,
                keepOpen: false));

            // Rejecting only closes the popup; the shard stays in the inventory.
            void Reject()
            {
                UnifiedPopup.Pop();
            }
        }
    }


    [HarmonyPatch]
    internal static class ItemRuneShardInventoryGrid
    {
        /// <summary>
        /// Subscribes the slot handler once, when this type is initialised.
        /// </summary>
        static ItemRuneShardInventoryGrid()
        {
            Events.InventoryUI.UpdateGridElement += UpdateRuneShard;
        }

        /// <summary>
        /// Runs for each updated inventory slot and skips empty slots and items that are not
        /// shards. It takes over the amount label to show the rune symbols, so a shard whose data
        /// is missing or will not parse shows a red INVALID.
        /// </summary>
        private static void UpdateRuneShard(InventoryGrid _, InventoryElement element, ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return;
            }

            if (item.GetPrefabName() != ItemRuneShard.PrefabName)
            {
                return;
            }

            string runeIdStr = "<color=red>INVALID</color>";
            if (item.TryGetRuneID(out RuneID runeID))
            {
                UIColor linkColor = runeID.GetLinkStatusColorInventory();
                string colorSymbols = runeID.ToMysticSymbols();
                // A link colour of Color.clear means no status colour, so the symbols are shown
                // without a color tag.
                runeIdStr = linkColor != Color.clear
                    ? $"<color={linkColor}>{colorSymbols}</color>"
                    : colorSymbols;
             }

            element.m_amount.enabled = true;
            element.m_amount.text = runeIdStr;
        }


        /// <summary>
        /// VeryLow priority places this after most other GetTooltip postfixes. The symbols are
        /// inserted by replacing the raw description text. If that text does not occur verbatim in
        /// __result, Replace changes nothing and only the extra text and the god-mode lines apply.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(Priority.VeryLow)]
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(int))]
        private static void ItemData_GetTooltip(ItemDrop.ItemData __instance, ref string __result)
        {
            if (!__instance.TryGetRuneID(out RuneID runeID))
            {
                return;
            }

            string mysticSymbols = $"<size=200%>{runeID.ToMysticSymbols()}</size>";
            __instance.SetTooltipExtra(mysticSymbols);
            string descriptionLine = __instance.m_shared.m_description;
            string decoratedDescriptionLine = string.Format(
                "{0}\n\n<color={1}><align=center>{2}</align></color>",
                descriptionLine, UIColor.Orange, mysticSymbols);
            __result = __result.Replace(descriptionLine, decoratedDescriptionLine);
            // In god mode the parsed fields of the rune are appended below the tooltip.
            if (Player.m_localPlayer.IsGodMode())
            {
                __result += $"\n\n<color={UIColor.MinorInfo}>Rune ID: {runeID}\nBiome: {runeID.Biome}\nGroup: {runeID.Group}\nChan: {runeID.Channel}</color>";
            }
        }
    }
}
