// Stand-in for the settings-menu mod's API (not served by any registry here): an in-memory registry
// of mods and their config files, the tags that label and hide entries, and the refresh event.
using BepInEx.Configuration;

namespace ModSettingsMenu.Api
{
    public sealed class ModSettingsModOptions
    {
        public string Icon { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public int NexusModsId { get; set; }
        public string UpdateManifestUrl { get; set; }
        public string ThunderstoreTeam { get; set; }
        public string ThunderstoreModName { get; set; }
        public int Order { get; set; }
    }

    public sealed class ModSettingsRegistration(string guid, string name, ConfigFile config, ModSettingsModOptions options)
    {
        public string Guid { get; } = guid;
        public string Name { get; } = name;
        public ConfigFile Config { get; } = config;
        public ModSettingsModOptions Options { get; } = options ?? new ModSettingsModOptions();
    }

    public static class ModSettingsRegistry
    {
        private static readonly Dictionary<string, ModSettingsRegistration> Registrations = new();

        /// <summary>Raised when the menu asks every mod to register again, e.g. after a locale change.</summary>
        public static event Action RefreshRequested;

        /// <summary>Adds the mod, or replaces its earlier registration.</summary>
        public static void Register(string guid, string name, ConfigFile config, ModSettingsModOptions options = null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(guid);
            Registrations[guid] = new ModSettingsRegistration(guid, name, config, options);
        }

        public static bool TryGet(string guid, out ModSettingsRegistration registration) =>
            Registrations.TryGetValue(guid, out registration);

        public static void RequestRefresh() => RefreshRequested?.Invoke();
    }

    /// <summary>Tags placed in a config entry's description to give its section and entry menu data.</summary>
    public static class ModSettingsTags
    {
        public static SectionTag Section(string section, bool hidden = false) => new(section, hidden);

        public static EntryTag Entry(bool hidden = false) => new(hidden);

        public sealed record SectionTag(string Section, bool Hidden);

        public sealed record EntryTag(bool Hidden);
    }
}
