// Stand-in for the Zen library (Logging<T>): a mod's log, written through its plug-in's BepInEx log
// source. Info and Debug lines are written only while IsEnabled; messages, warnings and errors always.
using BepInEx.Logging;
using Zen.Lib;

namespace Zen
{
    public static class Logging<T> where T : ZenMod<T>
    {
        private static ManualLogSource _fallback;

        public static bool IsEnabled { get; set; }

        /// <summary>Logs the text when enabled and returns it.</summary>
        public static string Info(object message)
        {
            string text = Text(message);
            if (IsEnabled)
            {
                Source.LogInfo(text);
            }
            return text;
        }

        public static void Debug(object message)
        {
            if (IsEnabled)
            {
                Source.LogDebug(Text(message));
            }
        }

        public static void Message(object message) => Source.LogMessage(Text(message));
        public static void Warning(object message) => Source.LogWarning(Text(message));
        public static void Error(object message) => Source.LogError(Text(message));

        private static string Text(object message) => message?.ToString() ?? "null";

        /// <summary>The loaded plug-in's log source, or one named after the mod's assembly before it loads.</summary>
        private static ManualLogSource Source =>
            ZenMod<T>.Instance ? ZenMod<T>.Instance.LogSource
                : _fallback ??= new ManualLogSource(typeof(T).Assembly.GetName().Name);
    }
}
