/*
 * Replaces the game's per-player difficulty scaling constants with admin-only, server-synced
 * config values. Awake binds the settings and wires every change, each sync from the host, and a
 * Harmony postfix on Game.Awake to Apply, which copies the values onto the current Game instance.
 * With debug logging on, Update checks the live multipliers once a second and logs them when they
 * change or every ten seconds. The mpsettings console command prints the version, where the
 * settings came from, the values in effect and the live status.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace MultiplayerSettings
{
    /// <summary>
    /// Every peer must run this mod at a matching minor version, and admin-only entries are always
    /// enforced, so clients cannot override the host's values.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    [SynchronizationMode(AdminOnlyStrictness.Always)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "Zenverel.MultiplayerSettings";
        public const string PluginName = "MultiplayerSettings";
        public const string PluginVersion = "1.0.2";

        private const string SettingsSection = "Multiplayer Settings";

        private const float StatusPollSeconds = 1f;
        private const float StatusHeartbeatSeconds = 10f;

        internal static ManualLogSource Log;

        private static ConfigEntry<int> damagePerPlayerPercent;
        private static ConfigEntry<int> healthPerPlayerPercent;
        private static ConfigEntry<float> scaleRange;
        private static ConfigEntry<int> maxPlayers;
        private static ConfigEntry<bool> debugLogging;

        private float nextPoll;
        private float nextHeartbeat;
        private string lastStatus;

        private void Awake()
        {
            Log = Logger;

            // Synced settings (player-scaling constants read by Game.GetDifficultyDamageScale*).
            scaleRange = Config.Bind(SettingsSection, "PlayerRange", 100f,
                Synced("Radius in metres within which players are counted. Vanilla: 100 m.", new AcceptableValueRange<float>(1f, 1000f), order: 4));
            // Counting at most one player leaves no additional players to scale for, which is why
            // a value of 1 turns scaling off.
            maxPlayers = Config.Bind(SettingsSection, "MaxCountedPlayers", 5,
                Synced("Player count is capped at this value. 1 disables all scaling. Vanilla: 5.", new AcceptableValueRange<int>(1, 20), order: 3));
            healthPerPlayerPercent = Config.Bind(SettingsSection, "PercentEnemyHealthIncreasePerPlayer", 30,
                Synced("Extra effective enemy health (applied as reduced damage) per additional player in range. Vanilla: 30%.", new AcceptableValueRange<int>(0, 200), order: 2));
            damagePerPlayerPercent = Config.Bind(SettingsSection, "PercentDamageTakenIncreasePerPlayer", 4,
                Synced("Extra damage players take from enemies per additional player in range. Vanilla: 4%.", new AcceptableValueRange<int>(0, 100), order: 1));

            // Local-only diagnostics (not synced).
            debugLogging = Config.Bind("Debug", "LogMultipliers", false,
                "Log a status line (players counted near you + multipliers) when it changes and every 10 s. Local only, not synced.");

            // Each synced entry reapplies on local edits, and the synchronization event covers
            // values that arrive from the host after joining.
            damagePerPlayerPercent.SettingChanged += (_, _) => Apply();
            healthPerPlayerPercent.SettingChanged += (_, _) => Apply();
            scaleRange.SettingChanged += (_, _) => Apply();
            maxPlayers.SettingChanged += (_, _) => Apply();
            SynchronizationManager.OnConfigurationSynchronized += (_, _) => Apply();

            CommandManager.Instance.AddConsoleCommand(new StatusCommand());

            // PatchAll registers GameAwakePatch, which covers the case where settings were bound
            // or changed before any Game existed and Apply returned early.
            new Harmony(PluginGuid).PatchAll();
        }

        private void Update()
        {
            // The debug flag is read every frame, but the status is computed at most once per
            // StatusPollSeconds.
            if (!debugLogging.Value || Time.time < nextPoll)
            {
                return;
            }

            nextPoll = Time.time + StatusPollSeconds;
            string status = GetLiveStatus();
            // Clearing lastStatus outside a world makes the first status after entering one log at
            // once, even if it matches the last line from a previous session.
            if (status == null)
            {
                lastStatus = null;
                return;
            }

            // An unchanged line is logged again only after the heartbeat time has passed, giving a
            // repeat every ten seconds.
            if (status == lastStatus && Time.time < nextHeartbeat)
            {
                return;
            }

            lastStatus = status;
            nextHeartbeat = Time.time + StatusHeartbeatSeconds;
            Log.LogInfo(status);
        }

        /// <summary>
        /// Ranges clamp the accepted values, and the attributes mark the entry as admin-only and
        /// set its display order; higher orders sort first, so PlayerRange (4) appears above the
        /// damage entry (1).
        /// </summary>
        private static ConfigDescription Synced(string description, AcceptableValueBase range, int order)
        {
            return new ConfigDescription(description, range, new ConfigurationManagerAttributes
            {
                IsAdminOnly = true,
                Order = order
            });
        }

        /// <summary>
        /// Percentages become fractions on the Game fields, so 30 becomes 0.3 and 4 becomes 0.04.
        /// With no Game it does nothing, and the Game.Awake postfix applies the values later.
        /// </summary>
        internal static void Apply()
        {
            Game game = Game.instance;
            if (game == null)
            {
                return;
            }

            game.m_damageScalePerPlayer = damagePerPlayerPercent.Value / 100f;
            game.m_healthScalePerPlayer = healthPerPlayerPercent.Value / 100f;
            game.m_difficultyScaleRange = scaleRange.Value;
            game.m_difficultyScaleMaxPlayers = maxPlayers.Value;
            Log.LogInfo("Applied: " + GetSettingsSummary());
        }

        /// <summary>
        /// Outside a world it reports the raw config integers. Inside one it reads the Game fields
        /// back and multiplies by 100, so 0.3 prints as 30, with up to two decimals.
        /// </summary>
        internal static string GetSettingsSummary()
        {
            Game game = Game.instance;
            if (game == null)
            {
                return string.Format("damage +{0}%/player, enemy health +{1}%/player, ",
                        damagePerPlayerPercent.Value, healthPerPlayerPercent.Value)
                    + string.Format("range {0} m, max {1} players (config; not in a world)",
                        scaleRange.Value, maxPlayers.Value);
            }

            return string.Format("damage +{0:0.##}%/player, enemy health +{1:0.##}%/player, ",
                    game.m_damageScalePerPlayer * 100f, game.m_healthScalePerPlayer * 100f)
                + string.Format("range {0:0.##} m, max {1} players",
                    game.m_difficultyScaleRange, game.m_difficultyScaleMaxPlayers);
        }

        /// <summary>
        /// A missing ZNet means no session, so only local config can be in effect. Otherwise the
        /// server is this machine, and a client is using values synced from the host.
        /// </summary>
        internal static string GetSettingsSource()
        {
            ZNet net = ZNet.instance;
            if (net == null)
            {
                return "local config";
            }

            return net.IsServer() ? "this machine (host/solo)" : "synced from host";
        }

        // Null when not in-game.
        internal static string GetLiveStatus()
        {
            Game game = Game.instance;
            Player player = Player.m_localPlayer;
            if (game == null || player == null)
            {
                return null;
            }

            Vector3 at = player.transform.position;
            // The count and both multipliers come from the game's own methods at the local
            // player's position, so they reflect the range and player cap currently on the Game
            // object.
            return string.Format("Status: {0} player(s) counted near you -> ", game.GetPlayerDifficulty(at))
                + string.Format("damage you take x{0:0.###}, ", game.GetDifficultyDamageScalePlayer(at))
                + string.Format("enemy damage taken x{0:0.###}", game.GetDifficultyDamageScaleEnemy(at));
        }
    }

    internal class StatusCommand : ConsoleCommand
    {
        public override string Name => "mpsettings";
        public override string Help => "Show MultiplayerSettings values in effect and live player-scaling multipliers";

        public override void Run(string[] args, Terminal context)
        {
            // Without a terminal there is nowhere to write the output.
            if (context == null)
            {
                return;
            }

            context.AddString(Plugin.PluginName + " " + Plugin.PluginVersion);
            context.AddString("Settings (" + Plugin.GetSettingsSource() + "): " + Plugin.GetSettingsSummary());
            context.AddString(Plugin.GetLiveStatus() ?? "Status: not in a world");
        }
    }

    [HarmonyPatch(typeof(Game), "Awake")]
    internal static class GameAwakePatch
    {
        /// <summary>
        /// As a postfix it runs after Game.Awake, so the config values replace whatever that method
        /// leaves in the scaling fields.
        /// </summary>
        private static void Postfix()
        {
            Plugin.Apply();
        }
    }
}
