// Stand-in for the Zen library (player helpers).
using System.Collections.Generic;

namespace Zen.Lib
{
    public static class PlayerExtensions
    {
        public static bool Is(this Player player, Character character) => player && player == character;

        /// <summary>The player exists, is alive and is not in the middle of a teleport.</summary>
        public static bool IsReady(this Player player) => player && !player.IsDead() && !player.IsTeleporting();

        public static HashSet<Heightmap.Biome> KnownBiomes(this Player player) => new(player.m_knownBiome);
    }
}
