// Stand-in for the Zen library (Interop.KeyHint): the interface to the player-input mod's key hints.
// ActiveType says which hints it shows (None: not installed); a label set for one frame applies to
// the current frame only.
using System.Collections.Generic;
using UnityEngine;

namespace Zen.Interop
{
    public static class KeyHint
    {
        private static readonly Dictionary<HintName, (int frame, string label)> Labels = new();

        public static HintType ActiveType { get; set; }

        public static void SetLabelOneFrame(HintName hint, string label) => Labels[hint] = (Time.frameCount, label);

        /// <summary>The label set for this hint in the current frame, or null.</summary>
        public static string GetLabel(HintName hint) =>
            Labels.TryGetValue(hint, out var entry) && entry.frame == Time.frameCount ? entry.label : null;
    }
}
