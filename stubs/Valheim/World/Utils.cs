// Stand-in for the game (Utils, Vector2i, Vector2s, string hashing): small value types and helpers the
// game shares between its systems.
using System;

public static class Utils
{
    /// <summary>
    /// The prefab name behind an instance name: "(Clone)" and anything after the first '(' or ' '
    /// are dropped, so "portal_wood(Clone)" gives "portal_wood".
    /// </summary>
    public static string GetPrefabName(string name)
    {
        if (string.IsNullOrEmpty(name)) return name ?? string.Empty;
        int cut = name.IndexOfAny(new[] { '(', ' ' });
        return cut < 0 ? name : name.Substring(0, cut);
    }
}

public static class StringExtensionMethods
{
    /// <summary>
    /// A hash that is the same in every run and process (FNV-1a over the UTF-16 code units), unlike
    /// string.GetHashCode.
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ (byte)c) * 16777619;
                hash = (hash ^ (byte)(c >> 8)) * 16777619;
            }
            return (int)hash;
        }
    }
}

[Serializable]
public struct Vector2i : IEquatable<Vector2i>
{
    public static readonly Vector2i zero = new(0, 0);

    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public bool Equals(Vector2i other) => this == other;
    public override bool Equals(object obj) => obj is Vector2i other && this == other;
    public override int GetHashCode() => x * 73856093 ^ y * 19349663;
    public override string ToString() => $"{x},{y}";
}

/// <summary>A zone index: the 64 m zone of the world grid a point falls in.</summary>
[Serializable]
public struct Vector2s : IEquatable<Vector2s>
{
    public short x;
    public short y;

    public Vector2s(short x, short y)
    {
        this.x = x;
        this.y = y;
    }

    public Vector2s(int x, int y) : this((short)x, (short)y)
    {
    }

    public static bool operator ==(Vector2s a, Vector2s b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2s a, Vector2s b) => !(a == b);
    public bool Equals(Vector2s other) => this == other;
    public override bool Equals(object obj) => obj is Vector2s other && this == other;
    public override int GetHashCode() => x * 73856093 ^ y * 19349663;
    public override string ToString() => $"{x},{y}";
}
