/*
 * Drives the plug-in under xUnit through the loader, game and terminal classes of stubs/. Before
 * each test the constructor clears the game's statics and sets every setting to 4, 30, 100, 5 and
 * false. Helpers open a world, type a console line or advance one frame, and each returns the
 * console text written meanwhile. Tests then check the game's fields or that text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using Jotunn.Managers;
using MultiplayerSettings;
using UnityEngine;
using Xunit;

// The plug-in's state is static, so it is loaded once and each test opens the world it needs.
public class PluginTests
{
    private static readonly GameObject Loader = new GameObject();
    private static readonly Plugin Plugin = Loader.AddComponent<Plugin>();

    /// <summary>
    /// xUnit makes a new instance for each test, so this reset runs every time. s_players must be
    /// cleared because each Player adds itself in Awake, and leftover players would be counted by
    /// GetPlayerDifficulty.
    /// </summary>
    public PluginTests()
    {
        Game.instance = null;
        ZNet.instance = null;
        Player.s_players.Clear();
        Set("PercentDamageTakenIncreasePerPlayer", 4);
        Set("PercentEnemyHealthIncreasePerPlayer", 30);
        Set("PlayerRange", 100f);
        Set("MaxCountedPlayers", 5);
        Set("LogMultipliers", false, "Debug");
    }

    // Binding the same section and key again reaches the plug-in's own entry.
    private static ConfigEntry<T> Set<T>(string key, T value, string section = "Multiplayer Settings")
    {
        // Bind ignores value as a default once the key exists. The explicit set that follows
        // clamps through the entry's acceptable values and raises SettingChanged.
        ConfigEntry<T> entry = Plugin.Config.Bind(section, key, value);
        entry.Value = value;
        return entry;
    }

    private static string Output(Action action)
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        action();
        return output.ToString();
    }

    // The local player stands at 0; the others at the given distances.
    private static string OpenWorld(bool host, params float[] others)
    {
        ZNet.instance = new ZNet(host);
        return Output(() =>
        {
            new GameObject().AddComponent<Game>();
            foreach (float x in others)
            {
                new GameObject().AddComponent<Player>().transform.position = new Vector3(x, 0f, 0f);
            }

            Player.m_localPlayer = new GameObject().AddComponent<Player>();
        });
    }

    private static string Type(string line)
    {
        return Output(() => new Terminal().TryRunCommand(line));
    }

    private static string Frame(float seconds)
    {
        // The clock moves before Update runs, so code timing itself by Time.time sees the seconds
        // passed.
        Time.time += seconds;
        return Output(() => Loader.SendMessage("Update"));
    }

    [Fact]
    public void OpeningAWorldAppliesTheConfigAsFractions()
    {
        Set("PercentDamageTakenIncreasePerPlayer", 8);
        Set("MaxCountedPlayers", 50);
        string log = OpenWorld(true);
        Assert.Equal(0.08f, Game.instance.m_damageScalePerPlayer, 5);
        // The 50 asked for shows as max 20, so it is capped before reaching the game, while 8
        // percent arrives as 0.08.
        Assert.Contains("Applied: damage +8%/player, enemy health +30%/player, range 100 m, max 20 players", log);
    }

    [Fact]
    public void ASyncedSettingChangedInAWorldAppliesAtOnce()
    {
        Assert.Empty(Output(() => Set("PlayerRange", 40f)));
        OpenWorld(true);
        Set("PlayerRange", 60f);
        Assert.Equal(60f, Game.instance.m_difficultyScaleRange);
    }

    [Fact]
    public void AClientTakesTheHostsSyncedValuesButNotItsLocalOnes()
    {
        OpenWorld(false);
        SynchronizationManager.ReceiveHostValues(Plugin.Config,
            new Dictionary<string, object> { ["PercentEnemyHealthIncreasePerPlayer"] = 50, ["LogMultipliers"] = true });
        Assert.Equal(0.5f, Game.instance.m_healthScalePerPlayer, 5);
        // The host's true for LogMultipliers is skipped because the sync writes only admin-only
        // entries. Bind with default true returns the existing entry, so false here shows the
        // local value stayed.
        Assert.False(Plugin.Config.Bind("Debug", "LogMultipliers", true).Value);
        Assert.Contains("Settings (synced from host): damage +4%/player, enemy health +50%/player", Type("mpsettings"));
    }

    [Fact]
    public void TheCommandShowsTheConfigOutsideAWorldAndTheLiveMultipliersInIt()
    {
        string outside = Type("mpsettings");
        Assert.Contains("MultiplayerSettings 1.0.2", outside);
        Assert.Contains("Settings (local config): damage +4%/player, enemy health +30%/player, range 100 m, max 5 players (config; not in a world)", outside);
        Assert.Contains("Status: not in a world", outside);

        OpenWorld(true, 50f, 150f);
        string inside = Type("mpsettings");
        Assert.Contains("Settings (this machine (host/solo))", inside);
        // With range 100, the players at 0 and 50 count and the one at 150 does not: 1 + (2 - 1) ×
        // 0.04 = 1.04 and 1 / (1 + 0.3) ≈ 0.769.
        Assert.Contains("Status: 2 player(s) counted near you -> damage you take x1.04, enemy damage taken x0.769", inside);
        Set("MaxCountedPlayers", 1);
        Assert.Contains("Status: 1 player(s) counted near you -> damage you take x1, enemy damage taken x1", Type("mpsettings"));
        Assert.Empty(Output(() => new StatusCommand().Run([], null)));
    }

    [Fact]
    public void DebugLoggingLogsChangesAtOnceAndRepeatsOnlyEveryTenSeconds()
    {
        OpenWorld(true, 50f);
        Assert.Empty(Frame(1f));
        Set("LogMultipliers", true, "Debug");
        // Turning logging on logs at the next frame; 5 seconds later nothing is logged, and at 10
        // seconds it repeats.
        Assert.Contains("Status: 2 player(s)", Frame(1f));
        Assert.Empty(Frame(5f));
        Assert.Contains("Status: 2 player(s)", Frame(5f));
        // s_players[0] is the player at 50, since OpenWorld adds the local player last. Moving it
        // out of range changes the count, which logs after only 1 second.
        Player.s_players[0].transform.position = new Vector3(500f, 0f, 0f);
        Assert.Contains("Status: 1 player(s)", Frame(1f));

        Game.instance = null;
        Assert.Empty(Frame(1f));
        Player.s_players.Clear();
        // After the world reopens, the status appears on the next frame, though the count is
        // unchanged and only 2 seconds have passed.
        OpenWorld(true);
        Assert.Contains("Status: 1 player(s)", Frame(1f));
    }
}
