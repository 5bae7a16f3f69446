// The start: does the host's part and no more. It starts the stand-in game, lets the BepInEx
// stand-in load the plug-in, starts a world with a local player (this process is the server),
// then hands each line of standard input to the game console and prints what the console, the
// log and the player's messages show, until the end of input. Then it shuts the world down.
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

string line;
while ((line = System.Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line)) continue;
    Console.instance.TryRunCommand(line.Trim());
    Engine.Run(1f);
}

GameHost.StopWorld();
