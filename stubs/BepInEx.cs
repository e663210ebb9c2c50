// Stand-in for the BepInEx 5 plug-in loader (BepInEx.dll), which cannot be had here: the plug-in base class
// with its logger and settings, only the members that the mod uses. Settings live in memory, not in a .cfg file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
            Config = new ConfigFile();
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Section, key and description are ignored and each call makes a new entry; BepInEx
            // returns one shared entry per section and key.
            return new ConfigEntry<T>(defaultValue);
        }
    }

    public class ConfigEntry<T>
    {
        private T _value;

        internal ConfigEntry(T defaultValue)
        {
            _value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Fires on every set, even for an unchanged value, and nothing is clamped; BepInEx
                // clamps to the acceptable range and fires only on a change.
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
        }
    }

    public abstract class AcceptableValueBase
    {
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
        }
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        public IEnumerable<KeyCode> Modifiers { get; }

        /// <summary>As the settings file writes it: F6, or A + LeftControl.</summary>
        public override string ToString()
        {
            return string.Join(" + ", new[] { MainKey }.Concat(Modifiers));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            System.Console.WriteLine($"[Info: {SourceName}] {data}");
        }
    }
}
