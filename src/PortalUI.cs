/*
 * Harmony patches that take over how a portal looks and responds. They build its hover text from
 * the attached PortalFuel component, its tag and its rune ID. They replace the item-use and
 * interaction handlers so rune shards assign or swap rune IDs, and interaction adds fuel or takes
 * the rune back. On rune shards in the inventory, the split modifier copies their symbols to the
 * clipboard, and a matching key-hint label appears in the tooltip.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Zen.Interop;
using Zen.Lib;
using Logging = Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal;

[HarmonyPatch]
internal static class PortalUI
{
    /// <summary>
    /// Tags starting with this prefix are hidden in the hover text. The prefix is also stripped
    /// before the locked-tag display lookup.
    /// </summary>
    private const string HiddenTagPrefix = ".";

    [HarmonyPostfix]
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetHoverName))]
    private static void TeleportWorld_GetHoverName(ref string __result) => __result = "$piece_portal";

    [HarmonyPostfix]
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetHoverText))]
    private static void TeleportWorld_GetHoverText(TeleportWorld __instance, ref string __result)
    {
        // Skip unregistered instances (probably including the ghost instance too)
        if (!__instance.TryGetComponent(out PortalFuel comp)) return;

        // Remaining fuel in seconds; the time line is shown only when more than one second is
        // left.
        var fuel = comp.FuelTimeRemaining;
        Logging.Debug($"Fuel time remaining: {fuel}");

        // Gather needed data ---------------------------
        var timeRemaining = UI.RemainingTimeText(fuel, PortalFuel.SecPerFuelUnit);
        var timeRemainingTxt = fuel > 1
            ? $"\n<color={UIColor.MinorInfo}>{timeRemaining}</color>"
            : string.Empty;

        var fuelItem = comp.FuelItem;
        var addLabel = Plugin.IsAdminKeyPressed ? "$piece_portal_settag" : "$portal_add_fuel_label";
        // The add prompt appears only when the component has a fuel item. Holding the admin key
        // relabels it as set tag, matching the Interact prefix, which lets the original method run
        // in that case.
        var addToPortal = fuelItem ? $"\n{UI.PromptInteract} {addLabel}" : string.Empty;

        // Get display icons
        var tag = __instance.GetPortalTag(false);
        var removePortal = $"\n{UI.PromptInteractAlt} $hud_remove";
        var showRune = true;
        // With no rune assigned, the alt prompt is dropped. A portal that has found its target
        // gets no second prompt; one that has not asks the player to use an item.
        if (!__instance.TryGetRuneID(out var runeID))
        {
            removePortal = __instance.TargetFound()
                ? string.Empty
                : $"\n{UI.PromptUseItem} $piece_useitem";
            showRune = false;
        }

        // The locked-tag check runs on the raw tag, including any hidden prefix, and removes the
        // second prompt altogether.
        if (PortalConnect.IsLockedTag(tag)) removePortal = string.Empty;

        var hideTag = false;
        if (tag.StartsWith(HiddenTagPrefix))
        {
            hideTag = true;
            tag = tag.Substring(1);
        }

        // For a locked tag, the entry name is shown instead of the tag itself. A tag like ".abc"
        // is hidden entirely by hideTag.
        if (PortalConnect.IsLockedTag(tag, out var tagEntryName)) tag = tagEntryName;
        var customTag = hideTag || tag.IsNullOrWhiteSpace() ? string.Empty : $" - {tag}";

        var txt = __instance.GetHoverName() + customTag + addToPortal + removePortal + timeRemainingTxt;

        if (showRune)
        {
            var statusColor = __instance.GetLinkStatusColor();
            var sign = runeID.GetHoverTextMysticSymbols(statusColor);

            // The icons are sent to HoverItem. The symbols are appended as text only when
            // HoverItem is not loaded.
            HoverItem.UpdateIcons(ItemRuneShard.Prefab.GetIcon(), sign);
            if (!HoverItem.IsLoaded) txt += sign;
        }

        // All the $ tokens are localised in one pass after assembly. The admin line is appended
        // afterwards, so it stays unlocalised.
        __result = txt.Localize();

        if (Plugin.IsAdminKeyPressed)
            __result += $"\n\n<color={UIColor.MinorInfo}>Remote: {__instance.GetConnectedBiome()}</color>";
    }

    /// <summary>
    /// The original UseItem never runs. __result stays false for non-shard items, blocked ward
    /// access, locked tags, shards without a rune ID and items not in the inventory.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.UseItem))]
    private static void TeleportWorld_UseItem(
        TeleportWorld __instance,
        Humanoid user,
        ItemDrop.ItemData item,
        ref bool __runOriginal,
        ref bool __result)
    {
        // Skip base method
        __runOriginal = false;
        __result = false;

        if (item.GetPrefabName() != ItemRuneShard.PrefabName) return;

        // Avoid edit portal if cannot access ward
        if (!__instance.CanAccessWard(true)) return;

        // Invalid tag
        if (PortalConnect.IsLockedTag(__instance.GetPortalTag(false)))
        {
            Logging.Message("Admin only portal, can not change via rune interaction");
            user.Message(MessageHud.MessageType.TopLeft, "$msg_fireportalalready",
                0, __instance.GetComponent<Piece>().m_icon);
            return;
        }

        // Check if item actually has a runeID
        if (!ItemRuneShard.TryGetRuneID(item, out var runeIdFromStone)) return;

        // Check if item is in inventory
        if (!user.GetInventory().ContainsItem(item)) return;

        // The current rune ID is read before AssignRune replaces it, so a swap can write the old
        // ID back onto the used shard.
        var hasExistingRuneID = __instance.TryGetRuneID(out var existingRuneID);

        // Will either return true if assigning new rune (remove item from inventory)
        // or if swapping runes (add rune back to inventory).
        __result = true;

        // If assignment fails, the method returns with __result already true and leaves the shard
        // unchanged.
        if (!Portal.AssignRune(__instance, runeIdFromStone)) return;

        // Return the rune back or remove 1 charge/consume the rune
        if (hasExistingRuneID) ItemRuneShard.SetRuneID(item, existingRuneID);
        else user.GetInventory().RemoveOneItem(item);
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.Interact))]
    private static void TeleportWorld_Interact(
        TeleportWorld __instance,
        Humanoid human,
        bool hold,
        bool alt,
        ref bool __result,
        ref bool __runOriginal)
    {
        // Skip override if admin key is pressed
        if (Plugin.IsAdminKeyPressed) return;

        // The original Interact runs only while the admin key is held. Otherwise alt takes the
        // rune back, and a plain interaction adds fuel.
        __runOriginal = false;
        __result = false;

        // Hover text "Remove portal"
        if (alt)
        {
            if (__instance.CanAccessWard(true)) __result = Portal.TryTakeRune(__instance, human);
            // Show ward message if cannot interact
            else __result = true;
            return;
        }
        // Hover text "Add fuel"
        __result = Portal.AddFuel(__instance, human);
    }

    // ----------------- Inventory Interactions -----------------

    [HarmonyPrefix]
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
    private static bool InventoryGui_OnSelectedItem(InventoryGui __instance, ItemDrop.ItemData item,
        InventoryGrid.Modifier mod)
    {
        // Only a shard carrying a rune ID, selected with the split modifier, copies its symbols to
        // the clipboard and blocks the original selection. Every other case falls through to the
        // game's handling.
        if (!ItemRuneShard.TryGetRuneID(item, out var runeID)) return true;
        if (mod != InventoryGrid.Modifier.Split) return true;

        var symbols = runeID.ToMysticSymbols();
        Logging.Info($"Copying symbols to clipboard for RuneID: {runeID}");
        GUIUtility.systemCopyBuffer = symbols;
        var txt = "$clipboard_copy " + symbols;
        Player.m_localPlayer.Message(MessageHud.MessageType.Center, txt);
        // Skip original
        return false;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.CreateItemTooltip))]
    private static void InventoryGrid_CreateItemTooltip(ItemDrop.ItemData item)
    {
        // For rune-carrying items, the Take hint is relabelled for one frame while the tooltip is
        // built, and only for gamepad or keyboard hint types.
        if (!ItemRuneShard.HasRuneID(item)) return;
        // Only available with PlayerInput KeyHint
        if (KeyHint.ActiveType is not (HintType.Gamepad or HintType.Keyboard)) return;
        KeyHint.SetLabelOneFrame(HintName.Take, "$clipboard_copy".Localize());
    }
}
