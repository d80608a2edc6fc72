// Stand-in for the game's own classes: only the members that are called. The scaling methods do
// the game's real work on the fields that the plug-in writes.
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;

    // The game's own values, as fractions: 4 %, 30 %, 100 m and 5 players.
    public float m_damageScalePerPlayer = 0.04f;
    public float m_healthScalePerPlayer = 0.3f;
    public float m_difficultyScaleRange = 100f;
    public int m_difficultyScaleMaxPlayers = 5;

    private void Awake()
    {
        instance = this;
    }

    // The players in range of pos, the one there included, capped at the maximum.
    public int GetPlayerDifficulty(Vector3 pos)
    {
        int count = Player.s_players.FindAll(p => Vector3.Distance(p.transform.position, pos) <= m_difficultyScaleRange).Count;
        return Math.Clamp(count, 1, m_difficultyScaleMaxPlayers);
    }

    public float GetDifficultyDamageScalePlayer(Vector3 pos)
    {
        return 1f + (GetPlayerDifficulty(pos) - 1) * m_damageScalePerPlayer;
    }

    // Extra enemy health is applied as less damage taken by the enemy.
    public float GetDifficultyDamageScaleEnemy(Vector3 pos)
    {
        return 1f / (1f + (GetPlayerDifficulty(pos) - 1) * m_healthScalePerPlayer);
    }
}

// A host or a solo game is the server; a client is not.
public class ZNet(bool isServer)
{
    public static ZNet instance;

    public bool IsServer()
    {
        return isServer;
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new();

    private void Awake()
    {
        s_players.Add(this);
    }
}

public class Terminal
{
    internal static readonly Dictionary<string, ConsoleCommand> Commands = new();

    public void AddString(string text)
    {
        Console.WriteLine(text);
    }

    // The first word of a typed line names the command; the rest are its arguments.
    public void TryRunCommand(string text)
    {
        string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0 && Commands.TryGetValue(words[0], out ConsoleCommand command))
        {
            command.Run(words[1..], this);
        }
    }
}
