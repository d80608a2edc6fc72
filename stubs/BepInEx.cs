// Stand-in for the plug-in loader (BepInEx): its attributes, its log and an in-memory config, with
// only the members that the plug-in, the library's stand-in, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        public BepInDependency(string guid, DependencyFlags flags)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + sourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    // Kept in memory only: there is no file to load or save.
    public class ConfigFile
    {
        internal readonly Dictionary<(string Section, string Key), ConfigEntryBase> Entries =
            new Dictionary<(string Section, string Key), ConfigEntryBase>();

        // Binding a section and key again hands back the entry already bound there.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!Entries.TryGetValue((section, key), out ConfigEntryBase entry))
            {
                entry = new ConfigEntry<T>(defaultValue, configDescription);
                Entries.Add((section, key), entry);
            }

            return (ConfigEntry<T>)entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDescription description)
        {
            Description = description;
        }

        public ConfigDescription Description { get; }

        // Writes a value that came from elsewhere (a sync) without raising SettingChanged.
        internal abstract void SetQuietly(object value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(T defaultValue, ConfigDescription description) : base(description)
        {
            value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                this.value = Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override void SetQuietly(object synced)
        {
            value = (T)Convert.ChangeType(synced, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags)
        {
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public AcceptableValueBase AcceptableValues { get; }

        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T minValue;
        private readonly T maxValue;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        internal override object Clamp(object value)
        {
            T given = (T)value;
            return given.CompareTo(minValue) < 0 ? minValue : given.CompareTo(maxValue) > 0 ? maxValue : given;
        }
    }
}
