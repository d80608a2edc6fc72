// Stand-in for the modding library (Jotunn): only the members that are called.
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
        public static CommandManager Instance { get; } = new();

        // The game's terminal then runs the command by its name.
        public void AddConsoleCommand(ConsoleCommand command)
        {
            Terminal.Commands[command.Name] = command;
        }
    }

    public static class SynchronizationManager
    {
        public static event EventHandler OnConfigurationSynchronized;

        // A client's side of a sync: the host's values, by key, go into the admin-only entries
        // alone, quietly, and the event then tells the plug-ins.
        public static void ReceiveHostValues(ConfigFile config, IDictionary<string, object> hostValues)
        {
            foreach (var (id, entry) in config.Entries)
            {
                if (Array.Exists(entry.Description.Tags, tag => tag is ConfigurationManagerAttributes { IsAdminOnly: true })
                    && hostValues.TryGetValue(id.Key, out object value))
                {
                    entry.SetQuietly(value);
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

    public class NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) : Attribute;

    public class SynchronizationModeAttribute(AdminOnlyStrictness strictness) : Attribute;
}
