/*
 * Adds a fracture action to runestones whose parent name, own name or networked location hash is
 * in a fixed list. Hover text offers the action when the shared cooldown has expired and shows
 * link-status symbols for the rune. Using the configured item on a stone is rerouted into
 * Interact. Interact's prefix calls PlaceItem, which checks the local inventory, starts the
 * cooldown and plays a kneel. After the kneel, the items are removed and a lightning strike spawns
 * two rune shards. One static timestamp gates every runestone at once.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Zen;
using Zen.Interop;
using Zen.Lib;

namespace ZenPortal;

[HarmonyPatch]
static class RuneLocation
{
    const string SFX_PlaceItem = "sfx_build_hammer_stone";
    static double _lastUsedTime;
    
    /// <summary>
    /// Keys are the stable hashes of the names, so the same table serves both name checks and the
    /// raw location hash read from a ZDO.
    /// </summary>
    static readonly Dictionary<int, string> ValidLocationByHash = new[]
    {
        "Runestone_Meadows",
        "Runestone_BlackForest",
        "Runestone_Swamps",
        "Runestone_Mountains",
        "Runestone_Plains",
        "Runestone_Mistlands",
        "Runestone_Ashlands",
        "Runestone_DeepNorth",
        "Runestone_Boars",
        "Runestone_Greydwarfs",
        "Runestone_Draugr",
        "DrakeLorestone"
    }.ToDictionary(n => n.GetStableHashCode());
    
    static bool IsValidLocation(int hash) => ValidLocationByHash.ContainsKey(hash);
    /// <summary>
    /// The instance name is reduced to its prefab name before hashing, so spawned copies still
    /// match the list.
    /// </summary>
    static bool IsValidLocation(string locationName) => IsValidLocation(Utils.GetPrefabName(locationName).GetStableHashCode());
    static bool IsValidLocation(this RuneStone runestone) => IsValidLocation(runestone.gameObject);
    /// <summary>
    /// Checks run in order: parent name, own name, then the location hash stored on the nearest
    /// ZNetView. A missing or invalid net view ends the search with false.
    /// </summary>
    static bool IsValidLocation(GameObject gameObject)
    {
        if (gameObject.transform.parent is {} parent &&
            IsValidLocation(parent.name)) return true;
                    
        if (IsValidLocation(gameObject.name)) return true;

        var nview = gameObject.GetComponentInParent<ZNetView>();
        if (!nview || !nview.IsValid()) return false;
                
        var zdo = nview.GetZDO();
        var location = zdo.GetInt(ZDOVars.s_location);

        return IsValidLocation(location);
    }
    
    static ItemDrop FractureItemPrefab => GlobalStatic.GetPrefab<ItemDrop>(Configs.FractureItem.Value);

    static void SetLastUsedTime() => _lastUsedTime = ZNet.instance.GetTimeSeconds();
    /// <summary>
    /// The timestamp starts at zero, so the first use needs more than 12 seconds of network time.
    /// After that, each placement blocks all runestones for 12 seconds.
    /// </summary>
    static bool IsInteractCooldownExpired() => ZNet.instance.GetTimeSeconds() > _lastUsedTime + 12f;

    static void FractureShard(this RuneStone runestone)
    {
        if (!runestone) return;
        
        Animations.LightningStrike(runestone, true);
        CreateShards(runestone, 2);
    }
    
    static void CreateShards(this RuneStone runestone, int amount)
    {
        var runeID = runestone.GetRuneID();
        var transform = runestone.transform;
        
        // Shards appear one unit opposite the stone's facing direction.
        ItemRuneShard.Spawn(runeID, transform.position - transform.forward, amount, false);
    }
    
    /// <summary>
    /// Returns true as soon as the kneel starts. Item removal and the fracture wait for the
    /// animation callback.
    /// </summary>
    static bool PlaceItem(this RuneStone runestone)
    {
        if (!FractureItemPrefab)
        {
            Zen.Logging<Plugin>.Info("No Fracture Item defined");
            return false;
        }
        
        var player = Player.m_localPlayer;

        var itemName   = FractureItemPrefab.GetName();
        var invItemAmt = player.GetInventory().CountItems(itemName);
        var reqItemAmt = Configs.FractureItemAmount.Value;
        
        if (invItemAmt < reqItemAmt)
        {
            // With 3 required: holding 1 gives "$msg_missingrequirement <item> x2", while holding
            // 0 gives "$msg_donthaveany <item>" with no count.
            var msg    = invItemAmt == 0 ? "$msg_donthaveany" : "$msg_missingrequirement";
            var missing = invItemAmt > 0 ? $" x{reqItemAmt - invItemAmt}" : string.Empty;
            player.Message(MessageHud.MessageType.Center, $"{msg} {itemName}{missing}");

            return false;
        }

        // The cooldown starts before the kneel, so a second alt-interact during the animation is
        // already refused.
        SetLastUsedTime();
        
        Animations.Kneel(player, 2f, Cb);
        return true;
        
        // The callback runs once the kneel completes, and FractureShard returns early if the stone
        // no longer exists.
        void Cb()
        {
            player.GetInventory().RemoveItem(itemName, reqItemAmt);
            runestone.FractureShard();
        }
    }
    
    /// <summary>
    /// The ID combines the stone's position with the local player's portal group, so players in
    /// different groups get different IDs for the same stone.
    /// </summary>
    static RuneID GetRuneID(this RuneStone runestone) => new (runestone.transform.position, Player.m_localPlayer.GetPortalGroup());
    
    [HarmonyPostfix]
    [HarmonyPatch(typeof(RuneStone), nameof(RuneStone.GetHoverText))]
    static void RuneStone_GetHoverText(RuneStone __instance, ref string __result)
    {
        if (!__instance.IsValidLocation()) return;
                
        // Clearing the text while emoting hides the prompt during the kneel.
        if (Player.m_localPlayer.InEmote())
        {
            __result = string.Empty;
            return;
        }

        if (!FractureItemPrefab) return;
        
        var reqItemAmt = Configs.FractureItemAmount.Value;
        // A requirement of 1 shows no count, while 3 appends " x3".
        var reqItemStr = reqItemAmt > 1 ? $" x{reqItemAmt}" : string.Empty;

        if (IsInteractCooldownExpired())
            __result += $"\n{UI.PromptInteractAlt} $piece_use {FractureItemPrefab.GetName()}{reqItemStr}".Localize();
        
        var runeID = __instance.GetRuneID();
        var statusColor = runeID.GetLinkStatusColorHoverText();
        var symbols = runeID.GetHoverTextMysticSymbols(statusColor);

        // When HoverItem is loaded, the symbols are shown as icons beside the shard icon instead
        // of being appended to the text.
        if (HoverItem.IsLoaded)
        {
            HoverItem.UpdateIcons(ItemRuneShard.Prefab.GetIcon(), symbols);
        }
        else
        {
            __result += symbols;
        }

        // Admin-only debug line showing the zone's Cantor ID, the zone and the portal group.
        if (Plugin.IsAdminKeyPressed)
        {
            var zone   = ZoneSystem.GetZone(__instance.transform.position);
            var zoneId = zone.GetCantorID();
            __result += $"\n\nCantor: {zoneId}, Zone: ({zone}), Group: {runeID.Group}";
        }
    }
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(RuneStone), nameof(RuneStone.UseItem))]
    [HarmonyPriority(Priority.VeryHigh)]
    static void RuneStone_UseItem(RuneStone __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result, ref bool __runOriginal)
    {
        if (!__instance.IsValidLocation()) return;
        if (FractureItemPrefab != item.GetPrefabItemDrop()) return;

        __runOriginal = false;
        __result = __instance.Interact(user, false, true);
    }
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(RuneStone), nameof(RuneStone.Interact))]
    static void RuneStone_Interact(RuneStone __instance, Humanoid character, bool alt, bool hold, ref bool __result, ref bool __runOriginal) {
        if (!__instance.IsValidLocation()) return;
        if (!Player.m_localPlayer.Is(character)) return;
        // Plain or held interactions fall through to the original runestone behaviour.
        if (!alt || hold) return;
        if (!FractureItemPrefab) return;

        // The original is suppressed even while on cooldown, so an early alt-interact does nothing
        // and leaves the result at its default false.
        __runOriginal = false;
        if (!IsInteractCooldownExpired()) return;
        
        __result = PlaceItem(__instance);        
    }
}
