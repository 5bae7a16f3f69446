/*
 * An immutable value that packs a biome index, channel and group into three 5-bit fields of a
 * ushort. The packed value gives its hex string, its identity and, after mixing with the world
 * seed, its three-symbol display form. It can be built from explicit values, from a world position
 * (biome at that point, channel from its zone) or from hex text. Display colours come from the
 * connection status of the portal tag built from this ID.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using Zen.Lib;
using Logging = Zen.Logging<ZenPortal.Plugin>;

namespace ZenPortal;

/// <summary>
/// Data structure defining a RuneID with (5 bits) Biome, (5 bits) Channel index,
/// and (5 bits) Group index. It contains helper functions for biome handling along
/// with Mystic Symbols as readable data.
/// 
/// Actual packed size: 2 bytes
/// </summary>
internal readonly struct RuneID : IEquatable<RuneID>
{
    // Short (2 bytes), packed as 5 bits (0-31) per channel
    private const int Mask5Bit = 0b11111;

    // Mystic Symbols array, readable text values corresponding to a number
    public static readonly string[] Symbols =
    [
        "⚡", "👁", "🪐", "💫", "🌙", "☯", "➰", "✋", "🔥", "💀", "✨", "💥", "♂", "♀", "💠", "🌀",
        "📜", "🔱", "💧", "🏹", "🌲", "💎", "🍄", "🌊", "🐟\uFE0E", "🌸", "🌩", "☀", "♡", "🦋", "⚓\uFE0E", "🛡"
    ];

    /// <summary>
    /// Each field is held in a byte, but only the low 5 bits survive packing: biome in bits 10 to
    /// 14, group in 5 to 9, channel in 0 to 4.
    /// </summary>
    private readonly byte _group;
    private readonly byte _index;
    private readonly byte _biome;

    public const int MaxGroup = 32; // 0 - 31 = 5 bits
    public const int MaxChannel = 32; // 0 - 31 = 5 bits

    // ------------------------------------------------------------------------
    // Helper properties 

    public bool HaveBiome => Biome != Heightmap.Biome.None;
    /// <summary>
    /// Decoded from the stored index on each access, wrapping out-of-range codes into the known
    /// biome indexes.
    /// </summary>
    public Heightmap.Biome Biome => ByteToBiome(_biome);
    public int Channel => _index;
    public int Group => _group;

    // ------------------------------------------------------------------------
    // ID & Comparison methods

    // Actual identification, for use in GameObject name / string
    public int Identity => ToUInt16();

    // ------------------------------------------------------------------------
    // Constructor

    private RuneID(ushort packed) => UnpackData(packed, out _biome, out _index, out _group);

    public RuneID(Heightmap.Biome biome, int channel, int group)
    {
        _biome = BiomeToByte(biome);
        // Channel and group wrap by 32, so a channel of 33 is stored as 1.
        _index = (byte) (channel % MaxChannel);
        _group = (byte) (group % MaxGroup);
    }

    public RuneID(Vector3 position, int group)
    {
        // The zone coordinates become a single number, and the channel is that number modulo the
        // configured channels per biome. For example, an id of 45 with 8 channels gives channel 5.
        var zoneID = ZoneSystem.GetZone(position);
        var id = MathExt.GetCantorID(zoneID);

        _biome = BiomeToByte(WorldGenerator.instance.GetBiome(position));
        _index = (byte) (id % (uint) Configs.RuneStoneChannelsPerBiome.Value);
        _group = (byte) (group % MaxGroup);
    }

    /// <summary>
    /// For example, biome 3, group 2 and channel 5 pack to 3072 + 64 + 5 = 3141, which ToString
    /// writes as "0C45".
    /// </summary>
    private ushort PackData() => (ushort) ((_biome << 10) | (_group << 5) | _index);

    private static void UnpackData(ushort data, out byte biome, out byte index, out byte group)
    {
        // The exact inverse of PackData; masking keeps each field within 0 to 31, whatever the
        // input.
        biome = (byte) ((data >> 10) & Mask5Bit);
        group = (byte) ((data >> 5) & Mask5Bit);
        index = (byte) (data & Mask5Bit);
    }

    // ------------------------------------------------------------------------
    // Color helper

    public UIColor GetLinkStatusColorInventory() => GetLinkStatusColor(
        Configs.ColorRuneInventoryLinkAvailable.Value,
        Configs.ColorRuneInventoryLinkUnavailable.Value,
        Configs.ColorRuneInventoryLinkPending.Value);

    public UIColor GetLinkStatusColorHoverText() => GetLinkStatusColor(
        Configs.ColorRuneHoverTextLinkAvailable.Value,
        Configs.ColorRuneHoverTextLinkUnavailable.Value,
        Configs.ColorRuneHoverTextLinkPending.Value);

    /// <summary>
    /// Maps the status of this rune's portal tag: Unconnected gives the first colour, Connected the
    /// second, and any other status the third.
    /// </summary>
    public UIColor GetLinkStatusColor(UIColor avail, UIColor connected, UIColor pending)
    {
        var status = PortalConnect.GetTagStatus(Portal.CreatePortalTag(this));
        return status switch
        {
            PortalConnect.TagStatus.Unconnected => avail,
            PortalConnect.TagStatus.Connected => connected,
            _ => pending
        };
    }

    // ------------------------------------------------------------------------
    // Conversion helpers

    public override string ToString() => ToUInt16().ToString("X4");

    private ushort ToUInt16() => PackData();

    /// <summary>
    /// Reads the current world's seed, so the symbol form depends on the world as well as the ID.
    /// </summary>
    private static uint Seed => (uint) WorldGenerator.instance.GetSeed();

    public string ToMysticSymbols()
    {
        // Add some entropy to the bits for a less obvious pattern when using
        // different numbers
        var bits = BitUtils.Mix15(ToUInt16(), Seed);
        // Each 5-bit slice of the mixed value indexes the 32-entry table, so every index is in
        // range. The slices are joined high slice first.
        var s5 = Symbols[(bits >> 0) & Mask5Bit];
        var s10 = Symbols[(bits >> 5) & Mask5Bit];
        var s15 = Symbols[(bits >> 10) & Mask5Bit];
        return s15 + s10 + s5;
    }

    public string GetHoverTextMysticSymbols(UIColor color)
    {
        var symbols = $"<size=135%>{ToMysticSymbols()}</size>";
        // Color.clear means no colour tag is added. With the admin key held, the hex ID and biome
        // name are appended too.
        var result = $"\n\n{(color == Color.clear ? symbols : $"<color={color}>{symbols}</color>")}";
        if (Plugin.IsAdminKeyPressed) result += $"\n\nRune ID: {this}\n{Biome}";
        return result;
    }

    // ------------------------------------------------------------------------

    public static bool TryParse(string dataTxt, out RuneID runeID, bool logError = true)
    {
        // Any hex value up to FFFF parses, and the private constructor unpacks it, so ToString
        // output round-trips: "0C45" gives biome 3, group 2, channel 5.
        if (ushort.TryParse(dataTxt, NumberStyles.AllowHexSpecifier,
                CultureInfo.InvariantCulture, out var result))
        {
            runeID = new RuneID(result);
            return true;
        }

        if (logError) Logging.Error("Unable to parse string: " + dataTxt);
        runeID = default;
        return false;
    }

    private static Heightmap.Biome ByteToBiome(byte code)
    {
        // The modulo by BiomeIndex.Size makes every 5-bit code land on a defined biome index.
        code &= Mask5Bit;
        const Heightmap.BiomeIndex wrappingBiomes = Heightmap.BiomeIndex.Size;
        return BiomeHelpers.ToBiome((Heightmap.BiomeIndex) (code % (byte) wrappingBiomes));
    }

    private static byte BiomeToByte(Heightmap.Biome biome) => (byte) BiomeHelpers.ToBiomeIndex(biome);

    // ------------------------------------------------------------------------
    // Comparison / operator overloads

    #region Equality & Overrides

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("HaveBiome = ");
        builder.Append(HaveBiome.ToString());
        builder.Append(", Biome = ");
        builder.Append(Biome.ToString());
        builder.Append(", Channel = ");
        builder.Append(Channel.ToString());
        builder.Append(", Group = ");
        builder.Append(Group.ToString());
        builder.Append(", Identity = ");
        builder.Append(Identity.ToString());
        return true;
    }

    public static bool operator !=(RuneID left, RuneID right) => !(left == right);

    public static bool operator ==(RuneID left, RuneID right) => left.Equals(right);

    /// <summary>
    /// Combines the same three fields that Equals compares, so equal IDs always hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = _group.GetHashCode();
        hashCode = hashCode * -1521134295 + _index.GetHashCode();
        hashCode = hashCode * -1521134295 + _biome.GetHashCode();
        return hashCode;
    }

    public override bool Equals(object? obj) => obj is RuneID id && Equals(id);

    /// <summary>
    /// Compares the raw fields, so two IDs are equal exactly when their packed ushorts match.
    /// </summary>
    public bool Equals(RuneID other)
    {
        return _group == other._group &&
               _index == other._index &&
               _biome == other._biome;
    }

    #endregion
}
