// Stand-in for BepInEx (Logger): the shared log every source writes to, as "[Level:Source] text"
// lines that a host or a test can read or listen to.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static List<string> Lines { get; } = new();

        public static event Action<string> Logged;

        internal static void Write(LogLevel level, string source, object data)
        {
            string line = $"[{level}:{source}] {data}";
            lock (Lines)
            {
                Lines.Add(line);
            }
            Logged?.Invoke(line);
        }
    }
}
