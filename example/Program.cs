// Plays the plug-in loader and the game, through the stand-ins of stubs/: loads the plug-in, then
// does what a player and the game do, and the plug-in's own code does the rest.
using System.Collections.Generic;
using Jotunn.Managers;
using MultiplayerSettings;
using UnityEngine;

GameObject loader = new GameObject();
Plugin plugin = loader.AddComponent<Plugin>();
Terminal terminal = new Terminal();
terminal.TryRunCommand("mpsettings");

// A world opens on a host; the local player has one player 60 m away and one 250 m away.
ZNet.instance = new ZNet(true);
new GameObject().AddComponent<Game>();
foreach (float x in new[] { 0f, 60f, 250f })
{
    Player player = new GameObject().AddComponent<Player>();
    player.transform.position = new Vector3(x, 0f, 0f);
    Player.m_localPlayer ??= player;
}

terminal.TryRunCommand("mpsettings");
plugin.Config.Bind("Multiplayer Settings", "PercentDamageTakenIncreasePerPlayer", 0).Value = 10;

// Eleven frames a second apart: the status is logged at once and again after ten seconds.
plugin.Config.Bind("Debug", "LogMultipliers", false).Value = true;
for (int frame = 0; frame < 11; frame++)
{
    Time.time += 1f;
    loader.SendMessage("Update");
}

// As a client, the host's values arrive; LogMultipliers is local only and is not taken.
ZNet.instance = new ZNet(false);
SynchronizationManager.ReceiveHostValues(plugin.Config, new Dictionary<string, object>
{
    ["PercentDamageTakenIncreasePerPlayer"] = 8,
    ["PercentEnemyHealthIncreasePerPlayer"] = 50,
    ["PlayerRange"] = 300f,
    ["MaxCountedPlayers"] = 3,
    ["LogMultipliers"] = false
});
terminal.TryRunCommand("mpsettings");
