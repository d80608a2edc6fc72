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
    private const string Section = "Multiplayer Settings";
    private static readonly GameObject Loader = new GameObject();
    private static readonly Plugin Plugin = Loader.AddComponent<Plugin>();

    public PluginTests()
    {
        Game.instance = null;
        ZNet.instance = null;
        Player.m_localPlayer = null;
        Player.s_players.Clear();
        Setting(Section, "PercentDamageTakenIncreasePerPlayer", 4).Value = 4;
        Setting(Section, "PercentEnemyHealthIncreasePerPlayer", 30).Value = 30;
        Setting(Section, "PlayerRange", 100f).Value = 100f;
        Setting(Section, "MaxCountedPlayers", 5).Value = 5;
        Setting("Debug", "LogMultipliers", false).Value = false;
    }

    private static ConfigEntry<T> Setting<T>(string section, string key, T defaultValue)
    {
        return Plugin.Config.Bind(section, key, defaultValue);
    }

    private static string Output(Action action)
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        action();
        Console.SetOut(console);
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

    private static string Frame(float seconds)
    {
        Time.time += seconds;
        return Output(() => Loader.SendMessage("Update"));
    }

    [Fact]
    public void OpeningAWorldAppliesTheConfigAsFractions()
    {
        Setting(Section, "PercentDamageTakenIncreasePerPlayer", 0).Value = 8;
        Setting(Section, "MaxCountedPlayers", 0).Value = 50;
        string log = OpenWorld(true);
        Assert.Equal(0.08f, Game.instance.m_damageScalePerPlayer, 5);
        Assert.Equal(0.3f, Game.instance.m_healthScalePerPlayer, 5);
        Assert.Equal(20, Game.instance.m_difficultyScaleMaxPlayers);
        Assert.Contains("Applied: damage +8%/player, enemy health +30%/player, range 100 m, max 20 players", log);
    }

    [Fact]
    public void ASyncedSettingChangedInAWorldAppliesAtOnce()
    {
        Assert.Empty(Output(() => Setting(Section, "PlayerRange", 0f).Value = 40f));
        OpenWorld(true);
        Setting(Section, "PlayerRange", 0f).Value = 60f;
        Assert.Equal(60f, Game.instance.m_difficultyScaleRange);
    }

    [Fact]
    public void AClientTakesTheHostsSyncedValuesButNotItsLocalOnes()
    {
        OpenWorld(false);
        SynchronizationManager.ReceiveHostValues(Plugin.Config,
            new Dictionary<string, object> { ["PercentEnemyHealthIncreasePerPlayer"] = 50, ["LogMultipliers"] = true });
        Assert.Equal(0.5f, Game.instance.m_healthScalePerPlayer, 5);
        Assert.False(Setting("Debug", "LogMultipliers", false).Value);
        Assert.Contains("Settings (synced from host): damage +4%/player, enemy health +50%/player",
            Output(() => new Terminal().TryRunCommand("mpsettings")));
    }

    [Fact]
    public void TheCommandShowsTheConfigOutsideAWorldAndTheLiveMultipliersInIt()
    {
        string outside = Output(() => new Terminal().TryRunCommand("mpsettings"));
        Assert.Contains("MultiplayerSettings 1.0.2", outside);
        Assert.Contains("Settings (local config): damage +4%/player, enemy health +30%/player, range 100 m, max 5 players (config; not in a world)", outside);
        Assert.Contains("Status: not in a world", outside);

        OpenWorld(true, 50f, 150f);
        string inside = Output(() => new Terminal().TryRunCommand("mpsettings"));
        Assert.Contains("Settings (this machine (host/solo))", inside);
        Assert.Contains("Status: 2 player(s) counted near you -> damage you take x1.04, enemy damage taken x0.769", inside);
        Setting(Section, "MaxCountedPlayers", 0).Value = 1;
        Assert.Contains("Status: 1 player(s) counted near you -> damage you take x1, enemy damage taken x1",
            Output(() => new Terminal().TryRunCommand("mpsettings")));
        Assert.Empty(Output(() => new StatusCommand().Run([], null)));
    }

    [Fact]
    public void DebugLoggingLogsChangesAtOnceAndRepeatsOnlyEveryTenSeconds()
    {
        OpenWorld(true, 50f);
        Assert.Empty(Frame(1f));
        Setting("Debug", "LogMultipliers", false).Value = true;
        Assert.Contains("Status: 2 player(s)", Frame(1f));
        Assert.Empty(Frame(5f));
        Assert.Contains("Status: 2 player(s)", Frame(5f));
        Player.s_players[0].transform.position = new Vector3(500f, 0f, 0f);
        Assert.Contains("Status: 1 player(s)", Frame(1f));

        Game.instance = null;
        Assert.Empty(Frame(1f));
        Player.s_players.Clear();
        OpenWorld(true);
        Assert.Contains("Status: 1 player(s)", Frame(1f));
    }
}
