// Small working replacement for BepInEx 5 (BepInEx, BepInEx.Logging, BepInEx.Configuration): the
// plug-in base class with its metadata, console logger and settings file in BepInEx's .cfg format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;

        public string DependencyGUID { get; }
    }

    public sealed class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The settings file is BepInEx/config/&lt;GUID&gt;.cfg under the current folder, the game's folder.</summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType().Name + " has no [BepInPlugin] attribute.");
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(
                Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", metadata.GUID + ".cfg"),
                $"## Settings file was created by plugin {metadata.Name} v{metadata.Version}");
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// Messages go straight to the console in this stub; BepInEx hands them to its registered
        /// log listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            string.Format(CultureInfo.InvariantCulture, "# Acceptable value range: From {0} to {1}", MinValue, MaxValue);
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value) => Value = value;

        /// <summary>
        /// Value is read-only in this stub, unlike BepInEx, where setting it changes the setting
        /// and saves the file.
        /// </summary>
        public T Value { get; }
    }

    /// <summary>
    /// Reads the file once; each Bind takes the file's value for its key, or the default, clamped
    /// into its range, and writes the file again with every bound entry so a user can edit it.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly string header;
        private readonly Dictionary<(string section, string key), string> fileValues = new Dictionary<(string, string), string>();
        private readonly List<(string section, string text)> entries = new List<(string, string)>();

        public ConfigFile(string configPath, string header)
        {
            path = configPath;
            this.header = header;
            if (!File.Exists(path))
            {
                return;
            }

            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    fileValues[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same section and key twice adds a second entry to the file in this stub,
        /// whereas BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            if (fileValues.TryGetValue((section, key), out string text))
            {
                try
                {
                    value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    // As BepInEx does, a value that does not parse leaves the default in force.
                }
            }

            AcceptableValueBase range = configDescription.AcceptableValues;
            if (range != null)
            {
                value = (T)range.Clamp(value);
            }

            entries.Add((section,
                $"## {configDescription.Description}\n# Setting type: {typeof(T).Name}\n# Default value: {ToText(defaultValue)}\n" +
                (range == null ? "" : range.ToDescriptionString() + "\n") + $"{key} = {ToText(value)}\n"));
            Save();
            return new ConfigEntry<T>(value);
        }

        private static string ToText(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Only bound entries are written, so keys that were read but never bound are dropped,
        /// unlike BepInEx, which keeps them; sections follow the order of binding, not the name
        /// order BepInEx writes.
        /// </summary>
        private void Save()
        {
            var text = new StringBuilder(header + "\n");
            foreach (var section in entries.GroupBy(entry => entry.section))
            {
                text.Append($"\n[{section.Key}]\n");
                foreach (var entry in section)
                {
                    text.Append("\n" + entry.text);
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }
}
