/*
 * Mod entry point. It declares the mod's identity and hard dependencies on the shared Zen library
 * and Jotunn, and requires every peer to run the same version down to patch level. Setup registers
 * the shard item and the portal prefab config hook. WorldStart initialises the portal subsystems
 * and status effects, Shutdown tears them down, and HotRestore reinitialises prefab-dependent
 * parts when a network scene exists. It also answers portal-symbol requests sent as messages, and
 * builds help text from the current config values.
 */
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Zen.Interop;
using Zen.Lib;
using Zen.Lib.Config;
using Log = Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("RenvoTro.Zen.ModLib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
    internal class Plugin : ZenMod<Plugin>, IMessageListener
    {
        public const string PluginName = "ZenPortal";
        public const string PluginVersion = "1.2.0";
        public const string PluginGUID = "RenvoTro." + PluginName;

        /// <summary>
        /// True only when the local player is in god mode and left Alt is held at the moment of the
        /// check.
        /// </summary>
        public static bool IsAdminKeyPressed => Player.m_localPlayer.IsGodMode() && ZInput.GetKey(KeyCode.LeftAlt);


        protected override void Setup()
        {
            RunOnServer = true;
            // Hands the shard registration, and the ConfigSync action it returns, to the ZenMod
            // base rather than calling it directly.
            RegisterCraftingItems += ItemRuneShard.AddCraftingItem;
            ConfigSync += Portal.InitPrefabs;
            Commands.Init();
            // The mixer self-test runs only when logging is enabled; a failure throws and stops
            // Setup before anything else is set up.
            if (Log.IsEnabled && !BitUtils.VerifyMixer())
            {
                throw new Exception("Permutation function failed to pass all tests.");
            }
        }

        protected override void TitleScene(bool isFirstBoot)
        {
        }

        protected override void WorldStart()
        {
            PortalFuel.Init();
            PortalConnect.Init();
            BiomeTeleport.InitTeleportZoneCache();
            StatusEffects.PortalSickness.Init();
            StatusEffects.PortalDrift.Init();
            StatusEffects.SlowFallUngrounded.Init();
        }

        protected override void Shutdown()
        {
            PortalFuel.Shutdown();
            PortalConnect.Shutdown();
            StatusEffects.PortalSickness.Shutdown();
            StatusEffects.PortalDrift.Shutdown();
            StatusEffects.SlowFallUngrounded.Shutdown();
        }

        protected override void HotRestore()
        {
            // Without a ZNetScene the prefabs that Portal.InitPrefabs works on are not loaded, so
            // the whole restore is skipped.
            if (!ZNetScene.instance)
            {
                return;
            }
            Portal.InitPrefabs();
            StatusEffects.PortalSickness.HotRestore();
            PortalFuel.HotRestore();
        }

        /// <summary>
        /// The reply goes back in the caller's own array. args[0] must be the portal ZDO, and
        /// args[1] is overwritten with its rune symbols, or null when the ZDO has no readable rune
        /// ID. Any message other than PortalSymbols, and a null arg, are ignored.
        /// </summary>
        public void ReceiveMessage(string message, object? arg)
        {
            if (message == Zen.Interop.Portal.Message_PortalSymbols && arg != null)
            {
                object[] args = (object[])arg;
                ZDO zdo = (args[0] as ZDO)!;
                args[1] = Portal.TryGetRuneID(zdo, out RuneID runeID) ? runeID.ToMysticSymbols() : null;
            }
        }


        protected override HelpInfo GetHelpInfo()
        {
            StringBuilder text = new();
            text.AppendLine(HelpInfo.Format("Description", "Portals are different from Vanilla.\r\nVisit the Runestones scattered throughout the lands to discover their secrets."));
            text.AppendLine(HelpInfo.Format(Configs.ColorRuneInventoryLinkAvailable));
            text.AppendLine(HelpInfo.Format(Configs.ColorRuneInventoryLinkPending));
            text.AppendLine(HelpInfo.Format(Configs.ColorRuneInventoryLinkUnavailable));
            // Optional lines appear only for features that are on or set away from their defaults.
            // Both sickness status-effect lists are listed only when the sickness duration is
            // positive, and only when they are non-empty.
            if (Configs.LinkSameTypeOnly.Value)
            {
                text.AppendLine(HelpInfo.Format(Configs.LinkSameTypeOnly, false));
            }
            if (Configs.TravelKnownBiome.Value != default)
            {
                text.AppendLine(HelpInfo.Format(Configs.TravelKnownBiome, false));
            }
            if (Configs.RuneShardMageTable.Value)
            {
                text.AppendLine(HelpInfo.Format(Configs.RuneShardMageTable, false));
            }
            if (Configs.CraftRequiresHeavySupport.Value != default)
            {
                text.AppendLine(HelpInfo.Format(Configs.CraftRequiresHeavySupport));
            }
            if (Configs.PortalSicknessDuration.Value > 0)
            {
                text.AppendLine(HelpInfo.Format(Configs.PortalSicknessDuration));
                if (Configs.PortalSicknessProtectionStatusEffects.Value.Count > 0)
                {
                    text.AppendLine(HelpInfo.Format(Configs.PortalSicknessProtectionStatusEffects));
                }
                if (Configs.PortalSicknessCureStatusEffects.Value.Count > 0)
                {
                    text.AppendLine(HelpInfo.Format(Configs.PortalSicknessCureStatusEffects));
                }
            }
            return new HelpInfo("Portal", text.ToString());
        }
    }
}
