// Stand-in for the Zen library (other helpers the mod calls on game and Unity values).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zen.Lib
{
    public static class WorldExtensions
    {
        public static IEnumerable<(TKey, TValue)> AsTuple<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) =>
            dictionary.Select(pair => (pair.Key, pair.Value)).ToList();

        /// <summary>Whether the local player may act here with respect to wards (flashing a ward that refuses).</summary>
        public static bool CanAccessWard(this Component component, bool flash) =>
            PrivateArea.CheckAccess(component.transform.position, 0f, flash, false);

        public static string Localize(this Heightmap.Biome biome) =>
            ("$biome_" + biome.ToString().ToLowerInvariant()).Localize();

        /// <summary>"Prefab:Amount" entries (amount 1 when left out) as piece requirements; unknown items are left out.</summary>
        public static Piece.Requirement[] ToRequirements(this IEnumerable<string> entries)
        {
            var requirements = new List<Piece.Requirement>();
            foreach (string entry in entries)
            {
                if (string.IsNullOrWhiteSpace(entry))
                {
                    continue;
                }
                string[] parts = entry.Split(':');
                int amount = 1;
                if (parts.Length > 1 && !int.TryParse(parts[1].Trim(), out amount))
                {
                    continue;
                }
                ItemDrop item = GlobalStatic.GetPrefab<ItemDrop>(parts[0].Trim());
                if (!item || amount <= 0)
                {
                    continue;
                }
                requirements.Add(new Piece.Requirement { m_resItem = item, m_amount = amount });
            }
            return requirements.ToArray();
        }
    }
}
