// Stand-in for the Zen library (UI): key-hint prompts for hover texts (their $KEY tokens are
// localised with the rest of the text) and a remaining-time text.
using System;

namespace Zen.Lib
{
    public static class UI
    {
        public const string PromptInteract = "[<color=yellow><b>$KEY_Use</b></color>]";
        public const string PromptInteractAlt = "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>]";
        public const string PromptUseItem = "[<color=yellow><b>1-8</b></color>]";

        /// <summary>
        /// The time left, rounded up to whole seconds: "2m 05s" when the unit is a minute or more,
        /// else "125s"; "0s" when nothing is left.
        /// </summary>
        public static string RemainingTimeText(double seconds, float unitSeconds)
        {
            long total = seconds > 0 ? (long)Math.Ceiling(seconds) : 0;
            if (unitSeconds < 60f || total < 60)
            {
                return $"{total}s";
            }
            return $"{total / 60}m {total % 60:00}s";
        }
    }
}
