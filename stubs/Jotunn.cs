// Stand-in for the modding library (Jotunn): only the members that the plug-in, the example and
// the tests call.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;
        public int Order;
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }

        public abstract string Help { get; }

        public abstract void Run(string[] args, Terminal context);
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        // Registers the command with the game's terminal, which then runs it by its name.
        public void AddConsoleCommand(ConsoleCommand command)
        {
            Terminal.Commands[command.Name] = command.Run;
        }
    }

    public static class SynchronizationManager
    {
        public static event EventHandler OnConfigurationSynchronized;

        // A client's side of a sync: the host's values, by key, overwrite only the admin-only
        // entries. Entries are written quietly, so the event is what tells a plug-in to re-read.
        public static void ReceiveHostValues(ConfigFile config, IDictionary<string, object> hostValues)
        {
            foreach (KeyValuePair<(string Section, string Key), ConfigEntryBase> entry in config.Entries)
            {
                bool adminOnly = Array.Exists(entry.Value.Description?.Tags ?? Array.Empty<object>(),
                    tag => tag is ConfigurationManagerAttributes { IsAdminOnly: true });
                if (adminOnly && hostValues.TryGetValue(entry.Key.Key, out object value))
                {
                    entry.Value.SetQuietly(value);
                }
            }

            OnConfigurationSynchronized?.Invoke(null, EventArgs.Empty);
        }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    public enum AdminOnlyStrictness
    {
        Always
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness versionStrictness)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SynchronizationModeAttribute : Attribute
    {
        public SynchronizationModeAttribute(AdminOnlyStrictness strictness)
        {
        }
    }
}
