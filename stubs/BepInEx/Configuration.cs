// Stand-in for BepInEx configuration (not served by any registry here): entries bound by section
// and key, kept in an INI-style file on disk and read back on the next start.
using System.Globalization;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    /// <summary>
    /// This stub accepts a minimum above the maximum. BepInEx throws an ArgumentException in the
    /// constructor when MinValue is not lower than MaxValue.
    /// </summary>
    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase
        where T : IComparable
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
                return MinValue;
            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
        public object[] Tags { get; } = tags ?? [];
    }

    public abstract class ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = file;
        public string Section { get; } = section;
        public string Key { get; } = key;
        public ConfigDescription Description { get; } = description;
        public abstract string Serialized { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description, string stored)
            : base(file, section, key, description)
        {
            DefaultValue = defaultValue;
            _value = Clamp(stored == null ? defaultValue : Parse(stored, defaultValue));
        }

        public T DefaultValue { get; }
        public override string Serialized => Convert.ToString(_value, CultureInfo.InvariantCulture);

        public T Value
        {
            get => _value;
            set
            {
                _value = Clamp(value);
                ConfigFile.Save();
            }
        }

        private T Clamp(T value) =>
            Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);

        private static T Parse(string text, T fallback)
        {
            try
            {
                return typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException or ArgumentException or InvalidCastException or OverflowException)
            {
                return fallback;
            }
        }
    }

    public sealed class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> _stored = new();
        private readonly List<ConfigEntryBase> _entries = [];

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
                Read(File.ReadAllLines(configPath));
        }

        public string ConfigFilePath { get; }
        public IReadOnlyList<ConfigEntryBase> Entries => _entries;

        /// <summary>
        /// Binding a section and key that is already bound adds a second entry here, while BepInEx
        /// returns the existing entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            _stored.TryGetValue((section, key), out var stored);
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription, stored);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Writes every bound entry, keeping values of keys not bound in this run.</summary>
        public void Save()
        {
            foreach (var entry in _entries)
                _stored[(entry.Section, entry.Key)] = entry.Serialized;

            // Only the description is written above each key. BepInEx also writes the setting
            // type, the default value and the acceptable range as comment lines.
            var lines = new List<string>();
            foreach (var section in _stored.Keys.Select(k => k.Section).Distinct())
            {
                lines.Add($"[{section}]");
                foreach (var ((entrySection, key), value) in _stored)
                {
                    if (entrySection != section)
                        continue;
                    var description = _entries.FirstOrDefault(e => e.Section == section && e.Key == key)?.Description?.Description;
                    if (!string.IsNullOrEmpty(description))
                        lines.Add("# " + description.Replace("\n", " "));
                    lines.Add($"{key} = {value}");
                }
                lines.Add("");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private void Read(string[] lines)
        {
            var section = "";
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                    continue;
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1].Trim();
                    continue;
                }

                var split = line.IndexOf('=');
                if (split > 0)
                    _stored[(section, line[..split].Trim())] = line[(split + 1)..].Trim();
            }
        }
    }
}
