// Stand-in for the game (Localization): replaces $tokens in texts by the words of the current
// language. GameHost.Boot loads the English words of the game's own tokens that the game and the
// mod show; mods add their own with AddWord.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    public static Localization instance;

    private static readonly Regex Token = new(@"\$[A-Za-z_][A-Za-z0-9_]*");

    private readonly Dictionary<string, string> m_words = new();

    public Localization()
    {
        instance = this;
    }

    /// <summary>Adds or replaces a word; the key is the token without its '$'.</summary>
    public void AddWord(string key, string value) => m_words[key] = value;

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
        // A token with no word stays exactly as written in this stub, whereas the game shows an
        // unknown key in square brackets.
        return Token.Replace(text, m => m_words.TryGetValue(m.Value.Substring(1), out var word) ? word : m.Value);
    }

    /// <summary>Localizes the text, then puts words[0..] in place of $1..$9.</summary>
    public string Localize(string text, params string[] words)
    {
        var result = Localize(text);
        for (int i = 0; i < words.Length && i < 9; i++)
            result = result.Replace("$" + (i + 1), Localize(words[i]));
        return result;
    }

    /// <summary>English texts of the game's tokens (loaded by GameHost.Boot).</summary>
    internal void LoadEnglish()
    {
        foreach (var (key, value) in English) AddWord(key, value);
    }

    /// <summary>
    /// This stub knows only these English words, so any other token of the game stays untranslated.
    /// </summary>
    private static readonly (string, string)[] English =
    {
        ("KEY_Use", "E"),
        ("KEY_AltPlace", "Shift"),
        ("piece_portal", "Portal"),
        ("piece_portal_stone", "Stone portal"),
        ("piece_portal_settag", "Set tag"),
        ("piece_use", "Use"),
        ("piece_useitem", "Use item"),
        ("piece_workbench", "Workbench"),
        ("piece_stonecutter", "Stonecutter"),
        ("piece_magetable", "Galdr table"),
        ("piece_guardstone", "Ward"),
        ("piece_incinerator", "Incinerator"),
        ("piece_lore", "Runestone"),
        ("piece_rune_read", "Read"),
        ("piece_wall", "Stone wall"),
        ("piece_roof", "Stone roof"),
        ("msg_noteleport", "You can't teleport carrying that"),
        ("msg_donthaveany", "You don't have any"),
        ("msg_missingrequirement", "Missing requirement:"),
        ("msg_cantaddmore", "Can't add more $1"),
        ("msg_consumed", "Consumed"),
        ("msg_fireportalalready", "This portal is locked"),
        ("msg_wrongbiome", "Wrong biome"),
        ("msg_privatezone", "Private zone"),
        ("msg_cantuseitem", "Can't use that here"),
        ("msg_invalidplacement", "Invalid placement"),
        ("msg_nomore", "You can't eat more of"),
        ("msg_isfull", "You are full"),
        ("msg_dropped", "Dropped"),
        ("msg_removed", "Removed"),
        ("inventory_pickup", "Pick up"),
        ("item_noteleport", "Can't be teleported"),
        ("item_weight", "Weight"),
        ("msg_stationneedroof", "Needs a roof"),
        ("hud_remove", "Remove"),
        ("hud_eitrrequired", "Not enough eitr"),
        ("inventory_full", "Inventory is full"),
        ("error_alreadyconnected", "Already connected"),
        ("error_disconnected", "Not connected"),
        ("location_start_temple", "Start temple"),
        ("menu_no", "No"),
        ("tombstone_text", "Here lies"),
        ("se_puke_name", "Nauseous"),
        ("se_puke_start", "You feel sick"),
        ("se_slowfall_name", "Slow fall"),
        ("biome_meadows", "Meadows"),
        ("biome_swamp", "Swamp"),
        ("biome_mountain", "Mountain"),
        ("biome_blackforest", "Black Forest"),
        ("biome_plains", "Plains"),
        ("biome_ashlands", "Ashlands"),
        ("biome_deepnorth", "Deep North"),
        ("biome_ocean", "Ocean"),
        ("biome_mistlands", "Mistlands"),
        ("item_thunderstone", "Thunder stone"),
        ("item_bonefragments", "Bone fragments"),
        ("item_charredbone", "Charred bone"),
        ("item_greydwarfeye", "Greydwarf eye"),
        ("item_elderbark", "Elder bark"),
        ("item_finewood", "Fine wood"),
        ("item_surtlingcore", "Surtling core"),
        ("item_grausten", "Grausten"),
        ("item_moltencore", "Molten core"),
        ("item_stone", "Stone"),
        ("item_pukeberries", "Pukeberries"),
        ("item_cookedmeat", "Cooked boar meat"),
        ("item_copperore", "Copper ore"),
    };
}
