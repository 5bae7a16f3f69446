// Stand-in for the Zen library (string helpers): format, localise, and log through the calling mod.
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Zen.Lib
{
    public static class StringExtensions
    {
        public static string Inject(this string format, params object[] args) => string.Format(format, args);

        /// <summary>Localises the $tokens of the text, then puts the words in for $1, $2 ...</summary>
        public static string Localize(this string text, params string[] words)
        {
            if (Localization.instance == null)
            {
                return text;
            }
            return words == null || words.Length == 0
                ? Localization.instance.Localize(text)
                : Localization.instance.Localize(text, words);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(this string text) => ZenMods.Find(Assembly.GetCallingAssembly())?.LogInfo(text);
    }
}
