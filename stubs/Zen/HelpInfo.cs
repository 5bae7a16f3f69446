// Stand-in for the Zen library (HelpInfo): the help text a mod shows through the library's zen_help
// command, with helpers that format a label or a setting (key, value and description) readably.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace Zen.Lib
{
    public class HelpInfo
    {
        public HelpInfo(string title, string text)
        {
            Title = title;
            Text = text;
        }

        public string Title { get; }
        public string Text { get; }

        public static string Format(string label, string text) => $"{label}: {text}";

        /// <summary>"Key: Value" (or the key alone), then each line of the description indented.</summary>
        public static string Format<T>(ConfigEntry<T> entry, bool showValue = true)
        {
            var sb = new StringBuilder(entry.Definition.Key);
            if (showValue)
            {
                sb.Append(": ").Append(FormatValue(entry.Value));
            }
            foreach (string line in entry.Description.Description.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                if (line.Length > 0)
                {
                    sb.Append("\n  ").Append(line);
                }
            }
            return sb.ToString();
        }

        private static string FormatValue(object value) => value switch
        {
            null => "(none)",
            Color color => ((UIColor)color).ToString(),
            string text => text,
            IEnumerable<string> list => string.Join(", ", list.ToArray()),
            _ => value.ToString()
        };
    }
}
