// The start: does the host's part and no more. It starts the stand-in game, lets the BepInEx
// stand-in load the plug-in, starts a world with a local player (this process is the server),
// then hands each line of standard input to the game console and prints what the console, the
// log and the player's messages show, and the hover text of each item newly dropped in the world,
// until the end of input. Then it shuts the world down.
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;

BepInEx.Logging.Logger.Logged += line => System.Console.WriteLine(line);
Console.Printed += line => System.Console.WriteLine("> " + line);
MessageHud.Shown += text => System.Console.WriteLine("[message] " + text);

Chainloader.LoadPlugins(Assembly.Load("ZenPortal"));
GameHost.Boot();
GameHost.StartWorld();
Engine.Run(1f);

var seen = new HashSet<ItemDrop>(Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None));
string line;
while ((line = System.Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line)) continue;
    Console.instance.TryRunCommand(line.Trim());
    Engine.Run(1f);
    foreach (var drop in Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None))
        if (seen.Add(drop)) System.Console.WriteLine("[drop] " + drop.GetHoverText().Replace("\n", " | "));
}

GameHost.StopWorld();
