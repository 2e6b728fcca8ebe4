// Stand-in for BepInEx 6 (IL2CPP): a small working replacement of its plug-in
// base, its log and its config file, with only the members that the mod calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID => guid;
        public string Name => name;
    }

    public static class Paths
    {
        /// <summary>The config folder, set by the host.</summary>
        public static string ConfigPath { get; set; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        protected BasePlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }

        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Error, Warning, Info }

    public class ManualLogSource(string sourceName)
    {
        /// <summary>Every line written by any source, for a listener such as a test.</summary>
        public static event Action<string> Listeners;

        public void Log(LogLevel level, object data)
        {
            string line = $"[{level}:{sourceName}] {data}";
            Console.WriteLine(line);
            Listeners?.Invoke(line);
        }

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; init; }
        public object DefaultValue { get; init; }
        public string Description { get; init; }

        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public class ConfigEntry<T>(ConfigFile file, T value) : ConfigEntryBase
    {
        private T _value = value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (file.SaveOnConfigSet) file.Save();
            }
        }

        public override string GetSerializedValue() =>
            Convert.ToString(_value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Unlike BepInEx, which catches a value that does not convert and logs a warning, this
        /// stub lets Convert.ChangeType throw, so Host.Run prints it as not done.
        /// </summary>
        public override void SetSerializedValue(string value) =>
            Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A file of <c>[Section]</c> lines, <c>Key = Value</c> lines and
    /// <c>#</c> comments, read when made and written by <see cref="Save"/>.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
        /// <summary>The file's values at places that nothing bound.</summary>
        private readonly Dictionary<ConfigDefinition, string> _unbound = new();

        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntryBase this[ConfigDefinition definition] => _entries[definition];

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line[1..^1].Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    _unbound[new ConfigDefinition(section, line[..equals].Trim())] =
                        line[(equals + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue,
            string description)
        {
            var definition = new ConfigDefinition(section, key);
            var entry = new ConfigEntry<T>(this, defaultValue)
            {
                Definition = definition,
                DefaultValue = defaultValue,
                Description = description
            };
            // A definition bound twice replaces the first entry in this stub, whereas BepInEx
            // returns the entry already bound.
            _entries[definition] = entry;
            if (_unbound.Remove(definition, out string value)) entry.SetSerializedValue(value);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Remove(ConfigDefinition definition)
        {
            _entries.Remove(definition);
            _unbound.Remove(definition);
        }

        public void Save()
        {
            var places = _entries.Values
                .Select(e => (e.Definition, Value: e.GetSerializedValue(), e.Description))
                .Concat(_unbound.Select(u => (Definition: u.Key, u.Value, Description: (string)null)));
            var lines = new List<string>();
            foreach (var section in places.GroupBy(p => p.Definition.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var place in section)
                {
                    // The description is written after a single "#". BepInEx writes it after "##"
                    // and adds setting type and default value lines, so file lines checked against
                    // this stub differ from a real BepInEx file.
                    if (place.Description != null) lines.Add("# " + place.Description);
                    lines.Add($"{place.Definition.Key} = {place.Value}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }
    }
}
