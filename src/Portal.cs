/*
 * Extension helpers and Harmony patches for teleport portals. They sort portals into wood and
 * stone types by prefab name, store a rune in the portal's tag text as the "ZEN:" prefix plus four
 * characters, manage fuel through an attached PortalFuel component, and apply travel rules for
 * roof, walls and known target biome. Taking and assigning runes share one static cooldown. Both
 * the Teleport and TargetFound patches go through CanTeleport. Fuel features work only on portals
 * whose prefab InitPrefabs has given a PortalFuel component.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Zen;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPortal;

[HarmonyPatch]
internal static class Portal
{
    private const string RuneTagPrefix = "ZEN:";

    /// <summary>
    /// This is a prefix match only, so the tag must be non-null; the rune payload after the prefix
    /// is checked later by TryGetRuneID.
    /// </summary>
    public static bool IsRuneTag(this string tag) => tag.StartsWith(RuneTagPrefix);
    public static bool IsPortal(this Component component) => component.IsPortal(out _); 
    public static bool IsPortal(this Component component, out PortalType portalType) => component.gameObject.IsPortal(out portalType);
    public static bool IsPortal(this GameObject g) => g.IsPortal(out _);
    /// <summary>
    /// The type comes from the prefab name alone, so any object whose prefab name is not one of the
    /// PrefabName constants gets None and is not a portal.
    /// </summary>
    public static bool IsPortal(this GameObject g, out PortalType portalType) => (portalType = GetPortalType(g.GetPrefabName())) is not PortalType.None;
    public static bool HaveRune(this TeleportWorld teleport) => teleport.TryGetRuneID(out _);
    public static Heightmap.Biome GetAllowedBiomes(Component portal) => GetAllowedBiomes(portal.gameObject);

    public static Heightmap.Biome GetAllowedBiomes(GameObject portal) =>
        Configs.GetConfigValue(GetPortalType(portal.name), Configs.AllowBiomesPortalWood, Configs.AllowBiomesPortalStone);

    /// <summary>
    /// Connected wins first. Otherwise the rune-inclusive tag (includeRunes true) is checked with
    /// PortalConnect, so a rune tag that another pair already uses reports AlreadyInUse rather than
    /// Pending.
    /// </summary>
    private static LinkStatus GetLinkStatus(this TeleportWorld teleport) =>
        teleport.HaveTarget() ? LinkStatus.Connected :
        PortalConnect.IsTagConnected(teleport.GetPortalTag(true)) ? LinkStatus.AlreadyInUse : 
        LinkStatus.Pending;

    #region Color Link Status

    /// <summary>
    /// The configured "unavailable" rune color is the one used for the AlreadyInUse status.
    /// </summary>
    public static UIColor GetLinkStatusColor(this TeleportWorld teleport) => teleport.GetLinkStatusColor(
        (UIColor)Configs.ColorPortalHoverTextLinkConnected.Value, (UIColor)Configs.ColorRuneHoverTextLinkPending.Value, (UIColor)Configs.ColorRuneHoverTextLinkUnavailable.Value
    );
    
    /// <summary>
    /// The default arm only guards against LinkStatus values beyond the three declared ones.
    /// </summary>
    public static UIColor GetLinkStatusColor(this TeleportWorld teleport,
        UIColor connected, UIColor pending, UIColor alreadyInUse) =>
        teleport.GetLinkStatus() switch
        {
            LinkStatus.Connected => connected,
            LinkStatus.Pending => pending,
            LinkStatus.AlreadyInUse => alreadyInUse,
            _ => throw new ArgumentOutOfRangeException()
        };

    #endregion

    #region Runes

    /// <summary>
    /// The rune ID is exactly the four characters after the prefix, and any trailing text is
    /// ignored. For example, "ZEN:ABCDxy" passes "ABCD" to RuneID.TryParse.
    /// </summary>
    private static bool TryGetRuneID(string tag, out RuneID runeID)
    {
        // The length check stops Substring from throwing on a short tag such as "ZEN:AB"; a
        // non-rune tag fails here too.
        if (!tag.IsRuneTag() || tag.Length < RuneTagPrefix.Length + 4) { runeID = default; return false; }
        return RuneID.TryParse(tag.Substring(RuneTagPrefix.Length,4), out runeID);
    }

    public static bool TryGetRuneID(ZDO portalZDO, out RuneID runeID)
    {
        // An invalid ZDO and a tag with no rune give the same result: false and the default ID.
        if (portalZDO.IsValid() && TryGetRuneID(portalZDO.GetString(ZDOVars.s_tag), out runeID))
            return true;
        runeID = default;
        return false;
    }
        
    public static bool TryGetRuneID(this TeleportWorld teleport, out RuneID runeID)
    {
        // Unity's bool check on m_nview also catches a destroyed network view, not just a null
        // one.
        if (teleport.m_nview && teleport.m_nview.IsValid()) 
            return TryGetRuneID(teleport.m_nview.GetZDO(), out runeID);
        runeID = default;
        return false;
    }
        
    /// <summary>
    /// Checks for runes attached to the portal.
    /// Adds the first rune to player human inventory.
    /// Removes the rune from the portal.
    /// </summary>
    public static bool TryTakeRune(this TeleportWorld teleport, Humanoid human) => teleport.TryTakeRune(human, out _);

    /// <summary>
    /// Checks for runes attached to the portal.
    /// Adds the first rune to player human inventory.
    /// Removes the rune from the portal.
    /// </summary>
    /// <param name="rune">the rune item created in human's inventory</param>
    public static bool TryTakeRune(this TeleportWorld teleport, Humanoid human, out ItemDrop.ItemData? rune)
    {
        rune = null;
        if (!teleport.TryGetRuneID(out var runeID))
            return false;
            
        // The cooldown is checked only after a rune is confirmed, so portals without a rune never
        // show the cooldown message.
        if (!RuneChangeCooldown.IsReady(true))
            return false;
            
        var success = human.GetInventory().TryAddItem(ItemRuneShard.Prefab.gameObject, 1, out rune);
        // When the inventory is full, the rune stays on the portal and the cooldown is not
        // restarted.
        if (!success) { human.Message(MessageHud.MessageType.Center, "$inventory_full"); return false; }
            
        // The shard receives the rune ID before the portal tag is cleared, so the rune is moved
        // rather than lost.
        ItemRuneShard.SetRuneID(rune, runeID);
        human.ShowRemovedMessage(rune);
        PlayInventoryFX();
        // Deletion comes last and runs only after the shard is safely in the inventory.
        teleport.DeleteRune();
        return true;
    }

    /// <summary>
    /// Along with clearing the tag, this sets the fuel expiry to 0 and restarts the shared
    /// cooldown, so a new rune cannot be assigned right away.
    /// </summary>
    private static void DeleteRune(this TeleportWorld teleport)
    {
        if (teleport.TryGetComponent(out PortalFuel fuelCmp))
            fuelCmp.SetExpireTime(0);
        teleport.SetText(string.Empty);
        RuneChangeCooldown.SetTimestamp();
    }
    #endregion

    #region Tagging
    /// <summary>
    /// TryGetRuneID reads back only the first four characters after the prefix from the text built
    /// here.
    /// </summary>
    public static string CreatePortalTag(RuneID runeID) => RuneTagPrefix + runeID.ToString();

    /// <summary>
    /// By default a rune tag is reported as an empty string, so callers see only tags typed by
    /// players; pass true to get the raw tag.
    /// </summary>
    public static string GetPortalTag(this TeleportWorld teleport, bool includeRunes = false)
    {
        teleport.GetTagSignature(out var tag, out _);
        return !includeRunes && tag.IsRuneTag() ? string.Empty : tag;
    }
        
    /// <summary>
    /// Any existing tag text is overwritten without checking for an existing rune. When the
    /// cooldown is not ready, nothing changes.
    /// </summary>
    internal static bool AssignRune(this TeleportWorld teleport, RuneID runeID)
    {
        // Check cooldown before proceeding with any changes
        if (!RuneChangeCooldown.IsReady(true))
            return false;

        teleport.SetText(CreatePortalTag(runeID));
        teleport.PlayInteractFX();
        PlayInventoryFX();
        RuneChangeCooldown.SetTimestamp();
        return true;
    }
    #endregion

    #region Fuel
    /// <summary>
    /// A portal without PortalFuel never counts as empty, so fuel never blocks travel through it.
    /// </summary>
    public static bool IsFuelEmpty(this TeleportWorld teleport)
    {
        return teleport.TryGetComponent<PortalFuel>(out var fuelCmp)
               && fuelCmp.IsFuelEmpty();
    }
        
    /// <summary>
    /// Checks if the portal's config has a fuel item and the fuel is less than max.
    /// If so, drains 1 item from the player inventory
    /// </summary>
    /// <returns>false if nothing added</returns>
    public static bool AddFuel(this TeleportWorld teleport, Humanoid human)
    {
        // portal w/o fuel system
        if (!teleport.TryGetComponent<PortalFuel>(out var fuelCmp))
            return false;

        // The checks run in a set order: fuel item configured, item in inventory, portal linked,
        // below the cap, travel rules pass. Fuel is added and the item removed only after all of
        // them succeed.
        var item = fuelCmp.FuelItem;
        if (!item)
            return false;

        var inventory = human.GetInventory();
        string itemName = item.GetName();
        if (!inventory.HaveItem(itemName))
        { human.Message(MessageHud.MessageType.Center, "$msg_donthaveany " + itemName); return false; }

        // An unlinked portal refuses fuel, and the top-left hint names the rune shard item needed
        // to link it.
        if (!teleport.HaveTarget())
        {
            human.Message(MessageHud.MessageType.Center, "$error_disconnected");
            human.Message(MessageHud.MessageType.TopLeft, "$portal_need".Localize(ItemRuneShard.Prefab.GetName()), 0, ItemRuneShard.Prefab.GetIcon());
            return false;
        }

        // Adding stops at PortalFuel.MaxUnits; one unit is added per call.
        if (fuelCmp.GetFuelUnits() >= PortalFuel.MaxUnits)
        { human.Message(MessageHud.MessageType.Center, "$msg_cantaddmore".Localize(string.Empty)); return false; }

        // A humanoid that is not a Player becomes null here. CanTeleport then refuses, unless the
        // portal type has no travel rules.
        if (!teleport.CanTeleport(human as Player, true))
            return false;
            
        fuelCmp.AddFuelUnits(1);
        inventory.RemoveItem(item.GetName(), 1);
        human.Message(MessageHud.MessageType.Center, "$portal_add_fuel_use".Localize(item.GetName()));
        return true;
    }
    #endregion

    #region Portal Interactions
    /// <summary>
    /// The effect plays at the local player, not at the portal.
    /// </summary>
    private static void PlayInventoryFX() => FX.PlayFX(Player.m_localPlayer, "sfx_equip");

    /// <summary>
    /// This class is static, so one cooldown covers every portal on this client, for taking and
    /// assigning runes alike.
    /// </summary>
    private static class RuneChangeCooldown
    {
        private const float Cooldown = 5f;
        private static double _lastTime;
        /// <summary>
        /// Example: stamped at 100.0 with the time now 102.0 gives 5 - 2 = 3 seconds left; at 106.0
        /// the result is -1, clamped to 0. Since _lastTime starts at 0, the cooldown is ready once
        /// game time passes 5 seconds.
        /// </summary>
        private static float TimeRemaining => Mathf.Max((float)(Cooldown - (Time.timeAsDouble - _lastTime)), 0f);
        public static void SetTimestamp() => _lastTime = Time.timeAsDouble;
            
        public static bool IsReady(bool showMessage)
        {
            if (TimeRemaining <= 0f)
                return true;

            if (showMessage && Player.m_localPlayer)
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$portal_cooldown");
            return false;
        }
    }
    #endregion

    #region Travel [un]/Restrictions
    /// <summary>
    /// Gets the portal travel overcast restriction.
    /// </summary>
    /// <param name="showMessage">Show a message when restricted</param>
    /// <returns>False when restricted</returns>
    private static bool IsCovered(this TeleportWorld teleport, bool showMessage)
    {
        // A local player that is not ready counts as not covered, which blocks travel.
        var player = Player.m_localPlayer;
        if (!player.IsReady())
            return false;

        PortalType portalType = teleport.GetPortalType();
        bool requireRoof = Configs.TravelRequireRoof.Value.HasFlag(portalType);
        bool requireWalls = Configs.TravelRequireWalls.Value.HasFlag(portalType);
        if (!requireRoof && !requireWalls)
            return true;

        var portalTransform = teleport.transform;
        // Cover is sampled 0.25 units along the portal's up axis, just above its base.
        var coverPoint = portalTransform.position + portalTransform.up * .25f;
        Cover.GetCoverForPoint(coverPoint, out var coverPercentage, out var underRoof, .5f);
        // The walls rule needs at least 80% cover, so 0.75 fails. Walls are checked before the
        // roof, so only the walls message shows when both fail.
        if (requireWalls && coverPercentage < .8f)
        {
            if (showMessage) 
                player.Message(MessageHud.MessageType.Center, "$portal_need_walls");
            return false;
        }
        if (requireRoof && !underRoof)
        {
            if (showMessage) 
                player.Message(MessageHud.MessageType.Center, "$portal_need_roof");
            return false;
        }
        return true;
    }
        
    /// <summary>
    /// This returns the biome at the linked portal's stored position. It returns None for a
    /// non-portal, a missing or invalid network view, or a target ZDO that cannot be found.
    /// </summary>
    public static Heightmap.Biome GetConnectedBiome(this TeleportWorld teleport)
    {
        if (!teleport.IsPortal() || !teleport.m_nview || !teleport.m_nview.IsValid())
            return Heightmap.Biome.None;
            
        var zdoid = teleport.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
        var target = ZDOMan.instance.GetZDO(zdoid);
            
        return target == null ? 
            Heightmap.Biome.None : 
            WorldGenerator.instance.GetBiome(target.GetPosition());
    }

    /// <summary>
    /// Play FX on the client not-yet connected to the portal
    /// </summary>
    public static void PlayInteractFX(this TeleportWorld teleport)
    {
        // The guard stone's removed-permitted effect is reused as the portal interaction effect.
        var fx = GlobalStatic.GetPrefab<PrivateArea>("guard_stone", true).m_removedPermittedEffect;
        // A wood portal plays the effect 0.35 units up its axis, a stone portal at its piece
        // centre, and anything else at its base.
        var pos = teleport.GetPortalType() switch
        {
            PortalType.PortalWood => teleport.transform.position + teleport.transform.up * .35f,
            PortalType.PortalStone => teleport.GetComponent<Piece>().GetCenter(),
            _ => teleport.transform.position
        };
        Logging<Plugin>.Info("Applying client-side portal effects");
        fx.Create(pos, teleport.transform.rotation);
    }
    #endregion

    #region Events
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
    // ReSharper disable once InconsistentNaming
    private static void Piece_DropResources(Piece __instance)
    {
        // When a portal that holds a rune is dismantled, a rune shard spawns at its position, so
        // the rune survives.
        if (!__instance.IsPortal()) return;
        if (!__instance.TryGetComponent<TeleportWorld>(out var teleport)) return;
        if (!teleport.TryGetRuneID(out var runeID)) return;
        ItemRuneShard.Spawn(runeID, teleport.transform.position, 1);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.Teleport))]
    private static void TeleportWorld_Teleport(TeleportWorld __instance, Player player, ref bool __runOriginal)
    {
        if (__instance.IsFuelEmpty()) return;
        // The original Teleport is skipped only when CanTeleport refuses; CanTeleport shows the
        // reason because showMessage is true.
        if (__instance.CanTeleport(player, true)) return;
        __runOriginal = false;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.TargetFound))]
    private static void TeleportWorld_TargetFound(TeleportWorld __instance, ref bool __result) =>
        __result = __result && !__instance.IsFuelEmpty() && __instance.CanTeleport(Player.m_localPlayer, false);
        
    /// <summary>
    /// Check rules against biome requirements and local admin status
    /// </summary>
    /// <returns>False when restricted</returns>
    private static bool CanTeleport(this TeleportWorld teleport, Player player, bool showMessage)
    {
        // The travel rules apply only to portal types flagged in one of the travel configs; other
        // types always pass.
        PortalType portalType = teleport.GetPortalType();
        // The three travel configs are ORed into one mask. Example: roof set for PortalStone only
        // gives 2, so a wood portal (1) is exempt.
        if (!(Configs.TravelKnownBiome.Value | Configs.TravelRequireRoof.Value | Configs.TravelRequireWalls.Value).HasFlag(portalType))
            return true;

        if (!player)
            return false;

        // God mode skips both the cover and the biome checks.
        if (player.IsGodMode()) 
        { Logging<Plugin>.Info("Admin god mode always allowed"); return true; }

        if (!teleport.IsCovered(showMessage)) 
            return false;

        // This passes when the biome rule is off for this type, or when the player knows the biome
        // at the linked portal.
        if (!Configs.TravelKnownBiome.Value.HasFlag(portalType) || player.IsBiomeKnown(teleport.GetConnectedBiome())) return true;
            
        if (showMessage) 
            player.Message(MessageHud.MessageType.Center, "$portal_travel_unknown");
        return false;
    }

    /// <summary>
    /// Replaces the minimum support required by portals according to the heavy support config.
    /// </summary>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.HaveSupport))]
    [HarmonyPriority(Priority.VeryLow)]
    // ReSharper disable once InconsistentNaming
    private static IEnumerable<CodeInstruction> WearNTear_HaveSupport_Transpiler(IEnumerable<CodeInstruction> codes)
    {
        // This replaces each GetMinSupport call inside HaveSupport. Non-portals keep the original
        // value, and so does every portal when the config is exactly PortalStone. Otherwise a
        // flagged type needs 100 and an unflagged one 10. Example: with PortalWood set, wood needs
        // 100 and stone needs 10; with Wood|Stone, both need 100; with None, both need 10.
        float GetMinSupportIntercept(WearNTear wnt)
        {
            if (!wnt.IsPortal(out var portalType))
                return wnt.GetMinSupport();
            if (Configs.CraftRequiresHeavySupport.Value is PortalType.PortalStone)
                return wnt.GetMinSupport();
            return Configs.CraftRequiresHeavySupport.Value.HasFlag(portalType) ? 100 : 10;
        }
        var getMinSupportMethod = AccessTools.DeclaredMethod(typeof(WearNTear), nameof(WearNTear.GetMinSupport));
        var intercept = new Func<WearNTear, float>(GetMinSupportIntercept);

        // The instance call leaves the WearNTear on the stack as its first value, which matches
        // the Func<WearNTear, float> parameter, so the call swaps in place.
        return codes.MethodReplacer(getMinSupportMethod, intercept.Method);
    }
    #endregion

    #region Portal Prefabs

    /// <summary>
    /// The instance name may include a clone suffix; GetPortalType normalises it through
    /// Utils.GetPrefabName.
    /// </summary>
    public static PortalType GetPortalType(this TeleportWorld teleport) => GetPortalType(teleport.name);

    public static PortalType GetPortalType(string name) => Utils.GetPrefabName(name) switch
    {
        PrefabName.Wood => PortalType.PortalWood,
        PrefabName.Stone => PortalType.PortalStone,
        _ => PortalType.None
    };
        
    /// <summary>
    /// Each call adds another PortalFuel component to the prefabs, so this must run once.
    /// </summary>
    public static void InitPrefabs()
    {
        InitPortalPrefab(PrefabName.Wood);
        InitPortalPrefab(PrefabName.Stone);
    }

    private static void InitPortalPrefab(string prefabName)
    {
        Logging<Plugin>.Info($"Init portal: {prefabName}");
        var prefab = GlobalStatic.GetPrefab<TeleportWorld>(prefabName, false);
        var portalType = GetPortalType(prefabName);
        prefab.gameObject.AddComponent<PortalFuel>();
        var requiredCraftingStation = Configs.GetConfigValue(portalType,
            Configs.CraftPortalWoodStation, Configs.CraftPortalStoneStation);
        var requirements = Configs.GetConfigValue(
            portalType,
            Configs.CraftPortalWoodResources, Configs.CraftPortalStoneResources).ToRequirements();

        var piece = prefab.GetComponent<Piece>();
        // An empty requirement list keeps the prefab's existing resources, and a blank station
        // name keeps its existing crafting station.
        if (requirements.Length != 0)
            piece.m_resources = requirements;
        if (!requiredCraftingStation.IsNullOrWhiteSpace())
            piece.m_craftingStation = PrefabManager.Instance.GetCraftingStation(requiredCraftingStation);
    }

    private enum LinkStatus : byte
    {
        Pending,
        Connected,
        AlreadyInUse
    }

    /// <summary>
    /// None is 0, wood 1 and stone 2, so a config can hold both types as 3.
    /// </summary>
    [Flags]
    public enum PortalType : byte
    {
        None,
        PortalWood,
        PortalStone
    }

    private static class PrefabName
    {
        public const string Wood = "portal_wood";
        public const string Stone = "portal_stone";
    }
    #endregion
}
