/*
 * Keeps a small JSON record in each saved world's folder describing the generation profile the
 * world was created with, and turns that record into world-list text and tooltip labels. Save
 * copies the profile into a Data object along with the game id and a precomputed custom-settings
 * flag. Load reads it back and rejects files that belong to a different game. Failures on either
 * side are logged as warnings and swallowed: Save gives up, Load returns null, and the display
 * methods treat null as a modded world with no known preset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Candide.CandideUI;
using Candide.CandideUI.Components;
using Candide.Graphics;
using CandideServer;
using static Worldwright.I18n;
using Worldwright.Configuration;

namespace Worldwright.Features;

internal static class WorldwrightSaveMetadata
{
    /// <summary>
    /// There is one file per world folder, and every Save overwrites it.
    /// </summary>
    private const string FileName = "worldwright.json";
    private const int Version = 1;

    /// <summary>
    /// JsonStringEnumConverter writes Preset by member name, so renaming a WorldPreset member makes
    /// older files fail to parse, which Load logs and turns into null.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static void Save(string directoryPath, GameDescription description, WorldwrightProfile profile)
    {
        // Invalid arguments make Save a silent no-op, with nothing logged.
        if (string.IsNullOrWhiteSpace(directoryPath) || description == null || profile == null)
        {
            return;
        }

        try
        {
            Directory.CreateDirectory(directoryPath);
            var data = new Data
            {
                Version = Version,
                GameId = description.GameId,
                Preset = profile.Preset,
                HasAdvancedParameters = profile.HasCustomGeneration(),
                BiomeScale = profile.BiomeScale,
                Water = profile.Water,
                Mountains = profile.Mountains,
                Forest = profile.Forest,
                Desert = profile.Desert,
                Volcanic = profile.Volcanic,
                Swamp = profile.Swamp,
                Rivers = profile.Rivers,
                Roads = profile.Roads
            };
            File.WriteAllText(Path.Combine(directoryPath, FileName), JsonSerializer.Serialize(data, JsonOptions));
        }
        catch (Exception ex)
        {
            Worldwright.Logger.LogWarning($"Could not save Worldwright metadata: {ex.Message}");
        }
    }

    public static Data Load(GameDescription description)
    {
        if (description == null || string.IsNullOrWhiteSpace(description.FolderPath))
        {
            return null;
        }

        return Load(description.FolderPath, description.GameId);
    }

    public static Data Load(string directoryPath, Guid gameId)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return null;
        }

        var path = Path.Combine(directoryPath, FileName);
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path), JsonOptions);
            // A file whose GameId is empty is accepted for any game, and that includes a file with
            // no GameId field, since it reads back as Guid.Empty. Only a non-empty id that differs
            // is rejected.
            if (data == null || (data.GameId != Guid.Empty && data.GameId != gameId))
            {
                return null;
            }
            return data;
        }
        catch (Exception ex)
        {
            Worldwright.Logger.LogWarning($"Could not load Worldwright metadata from {path}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Lazy iterator: nothing runs until it is enumerated, and null data yields no elements.
    /// Otherwise it yields the title and the preset line, then nine parameter lines only when
    /// HasAdvancedParameters is true.
    /// </summary>
    public static IEnumerable<CandideUiElement> BuildTooltip(Data data)
    {
        if (data == null)
        {
            yield break;
        }

        yield return new CandideTextLabel
        {
            Text = Text("world_list.tooltip_title"),
            TextStyle = CandideTextStyle.TitleLarge,
            TextColor = StyleHelper.TextYellowColor,
            DisabledTextColor = StyleHelper.TextYellowColor
        };
        yield return Label(Text("world_list.tooltip_preset", PresetName(data.Preset)));
        if (HasAdvancedParameters(data))
        {
            yield return Label(Text("world_list.tooltip_biome_scale", Percent(data.BiomeScale)));
            yield return Label(Text("world_list.tooltip_water", Percent(data.Water)));
            yield return Label(Text("world_list.tooltip_mountains", Percent(data.Mountains)));
            yield return Label(Text("world_list.tooltip_forest", Percent(data.Forest)));
            yield return Label(Text("world_list.tooltip_desert", Percent(data.Desert)));
            yield return Label(Text("world_list.tooltip_volcanic", Percent(data.Volcanic)));
            yield return Label(Text("world_list.tooltip_swamp", Percent(data.Swamp)));
            yield return Label(Text("world_list.tooltip_rivers", Toggle(data.Rivers)));
            yield return Label(Text("world_list.tooltip_roads", Toggle(data.Roads)));
        }
    }

    public static string GetListText(Data data)
    {
        return data == null
            ? Text("world_list.modded")
            : Text("world_list.modded_preset", PresetName(data.Preset));
    }

    private static CandideTextLabel Label(string text)
    {
        return new CandideTextLabel
        {
            Text = text,
            TextStyle = CandideTextStyle.Body,
            Wrap = true
        };
    }

    private static string PresetName(ConfigManager.WorldPreset preset)
    {
        return Text("preset." + PresetKey(preset));
    }

    /// <summary>
    /// default covers Balanced as well as any member without its own case, so all of them display
    /// as balanced.
    /// </summary>
    private static string PresetKey(ConfigManager.WorldPreset preset)
    {
        switch (preset)
        {
            case ConfigManager.WorldPreset.Superflat:
                return "superflat";
            case ConfigManager.WorldPreset.Flattened:
                return "flattened";
            case ConfigManager.WorldPreset.Mountainous:
                return "mountainous";
            case ConfigManager.WorldPreset.WaterWorld:
                return "water_world";
            case ConfigManager.WorldPreset.Drylands:
                return "drylands";
            case ConfigManager.WorldPreset.Volcanic:
                return "volcanic";
            case ConfigManager.WorldPreset.Forest:
                return "forest";
            default:
                return "balanced";
        }
    }

    /// <summary>
    /// Multiplies by 100 and rounds with MathF.Round's default round-to-even rule before
    /// formatting, so 1.25 shows as 125% and 0.125 gives 12.5, which rounds to 12%. The invariant
    /// culture keeps the number format the same in every locale.
    /// </summary>
    private static string Percent(float value)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0:0}%", MathF.Round(value * 100f));
    }

    /// <summary>
    /// A stored flag wins. Files without it, where it reads back as null, fall back to comparing
    /// each value with 1 within 0.001 and checking both toggles.
    /// </summary>
    private static bool HasAdvancedParameters(Data data)
    {
        if (data.HasAdvancedParameters.HasValue)
        {
            return data.HasAdvancedParameters.Value;
        }

        return !Approximately(data.BiomeScale, 1f)
            || !Approximately(data.Water, 1f)
            || !Approximately(data.Mountains, 1f)
            || !Approximately(data.Forest, 1f)
            || !Approximately(data.Desert, 1f)
            || !Approximately(data.Volcanic, 1f)
            || !Approximately(data.Swamp, 1f)
            || !data.Rivers
            || !data.Roads;
    }

    private static bool Approximately(float left, float right)
    {
        return Math.Abs(left - right) < 0.001f;
    }

    private static string Toggle(bool value)
    {
        return Text(value ? "world_list.tooltip_on" : "world_list.tooltip_off");
    }

    private static string Text(string key)
    {
        return L.Text(key);
    }

    /// <summary>
    /// Formats the translated pattern with the current culture; a pattern that references more
    /// placeholders than the supplied args throws FormatException.
    /// </summary>
    private static string Text(string key, params object[] args)
    {
        return string.Format(CultureInfo.CurrentCulture, Text(key), args);
    }

    /// <summary>
    /// Property names are the JSON keys, so a renamed property reads back as its default from older
    /// files. HasAdvancedParameters is nullable so a file lacking it can be told apart from one
    /// storing false.
    /// </summary>
    internal sealed class Data
    {
        public int Version { get; set; }
        public Guid GameId { get; set; }
        public ConfigManager.WorldPreset Preset { get; set; }
        public bool? HasAdvancedParameters { get; set; }
        public float BiomeScale { get; set; }
        public float Water { get; set; }
        public float Mountains { get; set; }
        public float Forest { get; set; }
        public float Desert { get; set; }
        public float Volcanic { get; set; }
        public float Swamp { get; set; }
        public bool Rivers { get; set; }
        public bool Roads { get; set; }
    }
}
