/*
 * Binds the mod's settings to a BepInEx config file in four sections and exposes each entry as a
 * static property, so Init must run once before anything reads them; until then every property is
 * null. Each visible entry gets a ConfigDescription carrying its description text plus tag objects
 * holding localization keys, display order and an optional slider step. The debug entries instead
 * carry the settings API's hidden tags. Description text is translated once at bind time, while
 * tag display names are looked up again on every read.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using static Worldwright.I18n;
using ModSettingsMenu.Api;

namespace Worldwright.Configuration;

internal static class ConfigManager
{
    /// <summary>
    /// These strings are both the section names written to the config file and the section tag's
    /// Section value, so renaming one moves its entries to a new section and values already saved
    /// under the old name are no longer read.
    /// </summary>
    public const string GeneralSection = "General";
    public const string WorldSection = "World";
    public const string FeaturesSection = "Features";
    public const string DebugSection = "Debug";

    /// <summary>
    /// BepInEx stores the chosen member by name, and WorldwrightSaveMetadata also writes it by
    /// name, so renaming a member breaks reading older values. A new member also needs cases in
    /// WorldwrightProfile.ApplyPreset and WorldwrightSaveMetadata.PresetKey, which otherwise leave
    /// the sliders untouched and show it as balanced.
    /// </summary>
    public enum WorldPreset
    {
        Balanced,
        Superflat,
        Flattened,
        Mountainous,
        WaterWorld,
        Drylands,
        Volcanic,
        Forest
    }

    public static ConfigEntry<bool> Enabled { get; private set; }
    public static ConfigEntry<WorldPreset> Preset { get; private set; }
    public static ConfigEntry<float> BiomeScale { get; private set; }
    public static ConfigEntry<float> WaterAmount { get; private set; }
    public static ConfigEntry<float> MountainAmount { get; private set; }
    public static ConfigEntry<float> ForestAmount { get; private set; }
    public static ConfigEntry<float> DesertAmount { get; private set; }
    public static ConfigEntry<float> VolcanicAmount { get; private set; }
    public static ConfigEntry<float> SwampAmount { get; private set; }
    public static ConfigEntry<bool> GenerateRivers { get; private set; }
    public static ConfigEntry<bool> GenerateRoads { get; private set; }
    public static ConfigEntry<bool> ShowMinimapInfo { get; private set; }
    public static ConfigEntry<bool> DebugRevealWorldMap { get; private set; }
    public static ConfigEntry<bool> DebugFastWalk { get; private set; }
    public static ConfigEntry<float> DebugWalkSpeedMultiplier { get; private set; }

    public static void Init(ConfigFile config)
    {
        // The last argument is the section order (General 10, World 20, Features 30), and the
        // integer after the entry key is the entry's order inside its section.
        Enabled = config.Bind(
            GeneralSection,
            "Enabled",
            true,
            Description("config.enabled.description", "entry.enabled", 1,
                GeneralSection, "section.general", 10));

        Preset = config.Bind(
            WorldSection,
            "Preset",
            WorldPreset.Balanced,
            Description("config.preset.description", "entry.preset", 1,
                WorldSection, "section.world", 20));
        // The 0.5 to 2 range here matches the bounds in WorldwrightProfile.Clamp, so change both
        // together; 0.05d is the slider step handed to the entry tag.
        BiomeScale = config.Bind(
            WorldSection,
            "BiomeScale",
            1f,
            Description("config.biome_scale.description", "entry.biome_scale", 2,
                WorldSection, "section.world", 20,
                new AcceptableValueRange<float>(0.5f, 2f),
                0.05d));
        // Every amount treats 1 as its neutral value, which WorldwrightProfile.HasCustomGeneration
        // compares against, and uses 0 to 2 as its range, the same bounds Clamp applies.
        WaterAmount = config.Bind(
            WorldSection,
            "WaterAmount",
            1f,
            Description("config.water_amount.description", "entry.water_amount", 3,
                WorldSection, "section.world", 20,
                new AcceptableValueRange<float>(0f, 2f),
                0.05d));
        MountainAmount = config.Bind(
            WorldSection,
            "MountainAmount",
            1f,
            Description("config.mountain_amount.description", "entry.mountain_amount", 4,
                WorldSection, "section.world", 20,
                new AcceptableValueRange<float>(0f, 2f),
                0.05d));
        ForestAmount = config.Bind(
            WorldSection,
            "ForestAmount",
            1f,
            Description("config.forest_amount.description", "entry.forest_amount", 5,
                WorldSection, "section.world", 20,
                new AcceptableValueRange<float>(0f, 2f),
                0.05d));
        DesertAmount = config.Bind(
            WorldSection,
            "DesertAmount",
            1f,
            Description("config.desert_amount.description", "entry.desert_amount", 6,
                WorldSection, "section.world", 20,
                new AcceptableValueRange<float>(0f, 2f),
                0.05d));
        VolcanicAmount = config.Bind(
            WorldSection,
            "VolcanicAmount",
            1f,
            Description("config.volcanic_amount.description", "entry.volcanic_amount", 7,
                WorldSection, "section.world", 20,
                new AcceptableValueRange<float>(0f, 2f),
                0.05d));
        SwampAmount = config.Bind(
            WorldSection,
            "SwampAmount",
            1f,
            Description("config.swamp_amount.description", "entry.swamp_amount", 8,
                WorldSection, "section.world", 20,
                new AcceptableValueRange<float>(0f, 2f),
                0.05d));

        GenerateRivers = config.Bind(
            FeaturesSection,
            "GenerateRivers",
            true,
            Description("config.generate_rivers.description", "entry.generate_rivers", 1,
                FeaturesSection, "section.features", 30));
        GenerateRoads = config.Bind(
            FeaturesSection,
            "GenerateRoads",
            true,
            Description("config.generate_roads.description", "entry.generate_roads", 2,
                FeaturesSection, "section.features", 30));
        ShowMinimapInfo = config.Bind(
            FeaturesSection,
            "ShowMinimapInfo",
            true,
            Description("config.show_minimap_info.description", "entry.show_minimap_info", 3,
                FeaturesSection, "section.features", 30));

        // Debug entries skip the localized tags, so they have no entry name key or order, and
        // HiddenDescription marks both their section and their entry as hidden.
        DebugRevealWorldMap = config.Bind(
            DebugSection,
            "RevealWorldMap",
            false,
            HiddenDescription("config.debug_reveal_world_map.description"));
        DebugFastWalk = config.Bind(
            DebugSection,
            "FastWalk",
            false,
            HiddenDescription("config.debug_fast_walk.description"));
        DebugWalkSpeedMultiplier = config.Bind(
            DebugSection,
            "WalkSpeedMultiplier",
            3f,
            HiddenDescription("config.debug_walk_speed_multiplier.description",
                new AcceptableValueRange<float>(1f, 10f)));
    }

    /// <summary>
    /// Reads false, rather than throwing, when Init has not yet assigned Enabled.
    /// </summary>
    public static bool Active => Enabled?.Value ?? false;

    /// <summary>
    /// A section tag is added only when section is non-blank, and an entry tag is always added
    /// after it, so a caller that omits section gets just the entry tag.
    /// </summary>
    private static ConfigDescription Description(
        string descriptionKey,
        string entryNameKey,
        int entryOrder,
        string section = null,
        string sectionNameKey = null,
        int? sectionOrder = null,
        AcceptableValueBase acceptableValues = null,
        double? sliderStep = null,
        bool keybind = false)
    {
        var tags = new List<object>();
        if (!string.IsNullOrWhiteSpace(section))
        {
            tags.Add(new LocalizedSectionTag(section, sectionNameKey, sectionOrder));
        }

        tags.Add(new LocalizedEntryTag(entryNameKey, descriptionKey, entryOrder, sliderStep, keybind));
        // Text(descriptionKey) is evaluated here, so the plain description stays in the locale
        // that was active when Init ran; the entry tag keeps the key and translates it again on
        // each read.
        return new ConfigDescription(Text(descriptionKey), acceptableValues, tags.ToArray());
    }

    /// <summary>
    /// Always tags the Debug section, which fits because Init uses this only for entries bound
    /// under DebugSection.
    /// </summary>
    private static ConfigDescription HiddenDescription(
        string descriptionKey,
        AcceptableValueBase acceptableValues = null)
    {
        return new ConfigDescription(
            Text(descriptionKey),
            acceptableValues,
            ModSettingsTags.Section(DebugSection, hidden: true),
            ModSettingsTags.Entry(hidden: true));
    }

    private static string Text(string key)
    {
        return L.Text(key);
    }

    /// <summary>
    /// Stores the localization key rather than translated text, and DisplayName calls Text on each
    /// read, so a locale change shows up without rebinding.
    /// </summary>
    private sealed class LocalizedSectionTag
    {
        private readonly string _displayNameKey;

        public LocalizedSectionTag(string section, string displayNameKey, int? order)
        {
            Section = section;
            _displayNameKey = displayNameKey;
            Order = order;
        }

        public string Section { get; }
        public string DisplayName => Text(_displayNameKey);
        public int? Order { get; }
    }

    /// <summary>
    /// Keeps both keys rather than translated strings so DisplayName and Description follow the
    /// current locale; Keybind is declared nullable but always receives the constructor's bool.
    /// </summary>
    private sealed class LocalizedEntryTag
    {
        private readonly string _displayNameKey;
        private readonly string _descriptionKey;

        public LocalizedEntryTag(
            string displayNameKey,
            string descriptionKey,
            int? order,
            double? sliderStep,
            bool keybind)
        {
            _displayNameKey = displayNameKey;
            _descriptionKey = descriptionKey;
            Order = order;
            SliderStep = sliderStep;
            Keybind = keybind;
        }

        public string DisplayName => Text(_displayNameKey);
        public string Description => Text(_descriptionKey);
        public int? Order { get; }
        public double? SliderStep { get; }
        public bool? Keybind { get; }
    }
}
