// Stand-in for BepInEx's configuration: a plug-in's .cfg file, read when it is opened and written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration {
    public class ConfigDefinition {
        public ConfigDefinition(string section, string key) {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public abstract class ConfigEntryBase {
        public ConfigDefinition Definition { get; protected set; }
        internal string Description { get; set; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T value, string description) {
            _file = file;
            _value = value;
            Definition = definition;
            Description = description;
        }

        public event EventHandler SettingChanged;

        public T Value {
            get { return _value; }
            set {
                if (Equals(_value, value)) return;
                _value = value;
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text => _value is bool on ? (on ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    public class ConfigFile {
        private readonly string _path;
        // values read from the file, by "Section\nKey"
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit) {
            _path = configPath;
            if (File.Exists(configPath)) {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath)) {
                    string line = raw.Trim();
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && equals > 0) _read[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        /// <summary>The setting, with the file's value where it has one, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            T value = defaultValue;
            if (_read.TryGetValue(section + "\n" + key, out string text)) value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), value, description);
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save() {
            var text = new StringBuilder();
            var sections = new List<string>();
            foreach (ConfigEntryBase entry in _entries) if (!sections.Contains(entry.Definition.Section)) sections.Add(entry.Definition.Section);
            foreach (string section in sections) {
                text.Append($"[{section}]\n\n");
                foreach (ConfigEntryBase entry in _entries) {
                    if (entry.Definition.Section == section) text.Append($"## {entry.Description}\n{entry.Definition.Key} = {entry.Text}\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, text.ToString());
        }
    }
}
