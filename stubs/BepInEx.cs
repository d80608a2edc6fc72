// Stand-in for the plug-in loader (BepInEx): its attributes, its log and a config kept in memory
// only, with only the members that are called.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string Name { get; } = name;
    }

    public class BepInDependency(string guid, BepInDependency.DependencyFlags flags) : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; } = new();

        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + sourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        internal readonly Dictionary<(string Section, string Key), ConfigEntryBase> Entries = new();

        // Binding a section and key again hands back the entry already bound there.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!Entries.TryGetValue((section, key), out ConfigEntryBase entry))
            {
                entry = Entries[(section, key)] = new ConfigEntry<T>(defaultValue, configDescription);
            }

            return (ConfigEntry<T>)entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }
    }

    public abstract class ConfigEntryBase(ConfigDescription description)
    {
        public ConfigDescription Description { get; } = description;

        // A sync writes the host's value without raising SettingChanged.
        internal abstract void SetQuietly(object value);
    }

    public class ConfigEntry<T>(T defaultValue, ConfigDescription description) : ConfigEntryBase(description)
    {
        private T current = defaultValue;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => current;
            set
            {
                // This stub raises SettingChanged on every set, even when the value is unchanged;
                // BepInEx returns early without raising it in that case.
                current = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override void SetQuietly(object synced)
        {
            current = (T)Convert.ChangeType(synced, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags)
    {
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;

        public object[] Tags { get; } = tags;
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    /// <summary>
    /// The stub accepts any min and max, while BepInEx throws ArgumentException when minValue is
    /// not lower than maxValue.
    /// </summary>
    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        internal override object Clamp(object value)
        {
            T given = (T)value;
            return given.CompareTo(minValue) < 0 ? minValue : given.CompareTo(maxValue) > 0 ? maxValue : given;
        }
    }
}
