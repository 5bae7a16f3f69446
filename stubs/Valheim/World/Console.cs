// Stand-in for the game (Console): the in-game console. Lines typed into it run registered
// commands; Print shows a line (kept in m_lines and raised as Printed).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Console : MonoBehaviour
{
    public class ConsoleCommand
    {
        public bool IsCheat;
        public Action<string[]> Run;
    }

    public static Console instance;

    /// <summary>Every registered command by name (case-insensitive); kept across consoles and boots.</summary>
    public static readonly Dictionary<string, ConsoleCommand> s_commands = new(StringComparer.OrdinalIgnoreCase);

    public static event Action<string> Printed;

    public readonly List<string> m_lines = new();

    /// <summary>Cheat commands run only while this is on (the game's devcommands); on by default here.</summary>
    public bool m_cheat = true;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static void AddCommand(string name, string description, Action<string[]> run, bool isCheat)
    {
        s_commands[name] = new ConsoleCommand { IsCheat = isCheat, Run = run };
    }

    public void Print(string text)
    {
        m_lines.Add(text);
        Printed?.Invoke(text);
    }

    /// <summary>Runs the command named by the first word; args[0] is that name.</summary>
    public void TryRunCommand(string line)
    {
        var args = (line ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (!s_commands.TryGetValue(args[0], out var command))
        {
            Print("Unknown command: " + args[0]);
            return;
        }
        if (command.IsCheat && !m_cheat)
        {
            Print("Cheats are not enabled: " + args[0]);
            return;
        }
        command.Run(args);
    }
}
