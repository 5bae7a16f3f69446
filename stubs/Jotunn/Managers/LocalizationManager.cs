// Stand-in for Jotunn (LocalizationManager): loads the English texts that mods ship as
// Translations/English/*.json (one flat JSON object, "token": "text", tokens without '$') found
// under the plug-in folder into the game's localisation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        private static LocalizationManager _instance;
        private Localization _loadedInto;

        public static LocalizationManager Instance => _instance ??= new LocalizationManager();

        /// <summary>Loads the texts into the current localisation, once per localisation instance.</summary>
        internal void LoadTranslations()
        {
            Localization localization = Localization.instance;
            if (localization == null || ReferenceEquals(localization, _loadedInto))
            {
                return;
            }
            _loadedInto = localization;
            foreach (string file in FindEnglishFiles(Paths.PluginPath))
            {
                foreach (KeyValuePair<string, string> word in ParseFlatJson(File.ReadAllText(file)))
                {
                    // English texts go into the localisation whatever language the game is set to,
                    // while Jotunn adds the chosen language's texts over the English ones.
                    localization.AddWord(word.Key.TrimStart('$'), word.Value);
                }
            }
        }

        private static IEnumerable<string> FindEnglishFiles(string root)
        {
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return Enumerable.Empty<string>();
            }
            // Only JSON files under Translations/English are read; Jotunn also loads the other
            // language folders and .language files.
            return Directory.GetFiles(root, "*.json", SearchOption.AllDirectories)
                .Where(f =>
                {
                    DirectoryInfo dir = Directory.GetParent(f);
                    return dir.Name == "English" && dir.Parent?.Name == "Translations";
                })
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        /// <summary>Reads a JSON object whose values are all strings.</summary>
        private static Dictionary<string, string> ParseFlatJson(string json)
        {
            var result = new Dictionary<string, string>();
            int i = 0;
            Expect(json, ref i, '{');
            SkipSpace(json, ref i);
            if (i < json.Length && json[i] == '}')
            {
                return result;
            }
            while (true)
            {
                string key = ReadString(json, ref i);
                Expect(json, ref i, ':');
                result[key] = ReadString(json, ref i);
                SkipSpace(json, ref i);
                if (i < json.Length && json[i] == ',')
                {
                    i++;
                    continue;
                }
                Expect(json, ref i, '}');
                return result;
            }
        }

        private static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static void Expect(string s, ref int i, char c)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length || s[i] != c)
            {
                throw new FormatException($"Expected '{c}' at {i} in translation file");
            }
            i++;
        }

        private static string ReadString(string s, ref int i)
        {
            Expect(s, ref i, '"');
            var sb = new StringBuilder();
            while (i < s.Length && s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        sb.Append((char)Convert.ToInt32(s.Substring(i, 4), 16));
                        i += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
            Expect(s, ref i, '"');
            return sb.ToString();
        }
    }
}
