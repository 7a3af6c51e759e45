/*
 * Holds one world's generation settings as plain values copied from ConfigManager. FromConfig
 * reads the entries and clamps them. ForGeneration works on a clone, layers the chosen preset's
 * adjustments over the user's sliders and clamps again, so the stored profile keeps the raw slider
 * values and the preset is reapplied fresh on each call. HasCustomGeneration reports whether any
 * slider or toggle differs from its neutral value. Reading config requires ConfigManager.Init to
 * have run first.
 */
using System;
using Worldwright.Configuration;

namespace Worldwright.Features;

internal sealed class WorldwrightProfile
{
    public ConfigManager.WorldPreset Preset { get; set; }
    public float BiomeScale { get; set; }
    public float Water { get; set; }
    public float Mountains { get; set; }
    public float Forest { get; set; }
    public float Desert { get; set; }
    public float Volcanic { get; set; }
    public float Swamp { get; set; }
    public bool Rivers { get; set; }
    public bool Roads { get; set; }

    public static WorldwrightProfile FromConfig()
    {
        var profile = new WorldwrightProfile
        {
            Preset = ConfigManager.Preset.Value,
            BiomeScale = ConfigManager.BiomeScale.Value,
            Water = ConfigManager.WaterAmount.Value,
            Mountains = ConfigManager.MountainAmount.Value,
            Forest = ConfigManager.ForestAmount.Value,
            Desert = ConfigManager.DesertAmount.Value,
            Volcanic = ConfigManager.VolcanicAmount.Value,
            Swamp = ConfigManager.SwampAmount.Value,
            Rivers = ConfigManager.GenerateRivers.Value,
            Roads = ConfigManager.GenerateRoads.Value
        };
        // Clamping keeps every field within the same ranges ConfigManager declares, whatever
        // values the entries hold.
        profile.Clamp();
        return profile;
    }

    /// <summary>
    /// Every field is a value type, so the copy shares nothing with the original and may be changed
    /// freely.
    /// </summary>
    public WorldwrightProfile Clone()
    {
        return new WorldwrightProfile
        {
            Preset = Preset,
            BiomeScale = BiomeScale,
            Water = Water,
            Mountains = Mountains,
            Forest = Forest,
            Desert = Desert,
            Volcanic = Volcanic,
            Swamp = Swamp,
            Rivers = Rivers,
            Roads = Roads
        };
    }

    /// <summary>
    /// Clamp runs after ApplyPreset so any value a preset sets ends up in range; no preset touches
    /// BiomeScale, Rivers or Roads.
    /// </summary>
    public WorldwrightProfile ForGeneration()
    {
        var profile = Clone();
        profile.ApplyPreset();
        profile.Clamp();
        return profile;
    }

    /// <summary>
    /// Ignores Preset, so a profile with a non-balanced preset but every slider at 1 and both
    /// toggles on counts as not custom. Differences up to 0.001 count as neutral, so Water at
    /// 1.0005 is not custom.
    /// </summary>
    public bool HasCustomGeneration()
    {
        return Math.Abs(BiomeScale - 1f) > 0.001f
            || Math.Abs(Water - 1f) > 0.001f
            || Math.Abs(Mountains - 1f) > 0.001f
            || Math.Abs(Forest - 1f) > 0.001f
            || Math.Abs(Desert - 1f) > 0.001f
            || Math.Abs(Volcanic - 1f) > 0.001f
            || Math.Abs(Swamp - 1f) > 0.001f
            || !Rivers
            || !Roads;
    }

    /// <summary>
    /// Each case changes only the sliders named in its method; cases whose method sets nothing, and
    /// values without a case, leave the profile unchanged.
    /// </summary>
    private void ApplyPreset()
    {
        switch (Preset)
        {
            case ConfigManager.WorldPreset.Balanced:
                ApplyBalancedPreset();
                break;
            case ConfigManager.WorldPreset.Superflat:
                ApplySuperflatPreset();
                break;
            case ConfigManager.WorldPreset.Flattened:
                ApplyFlattenedPreset();
                break;
            case ConfigManager.WorldPreset.Mountainous:
                ApplyMountainousPreset();
                break;
            case ConfigManager.WorldPreset.WaterWorld:
                ApplyWaterWorldPreset();
                break;
            case ConfigManager.WorldPreset.Drylands:
                ApplyDrylandsPreset();
                break;
            case ConfigManager.WorldPreset.Volcanic:
                ApplyVolcanicPreset();
                break;
            case ConfigManager.WorldPreset.Forest:
                ApplyForestPreset();
                break;
        }
    }

    private void ApplyBalancedPreset()
    {
    }

    /// <summary>
    /// With every slider at the default 1 this gives Desert 1.9, Water 0.2, Swamp 0 and Forest
    /// 0.35; with all of them at 2 it gives 2, 0.45, 0.15 and 0.7.
    /// </summary>
    private void ApplyDrylandsPreset()
    {
        Desert = PresetTarget(Desert, 1.9f, 2f);
        Water = PresetTarget(Water, 0.2f, 0.45f);
        Swamp = PresetTarget(Swamp, 0f, 0.15f);
        Forest = PresetTarget(Forest, 0.35f, 0.7f);
    }

    /// <summary>
    /// Sets Mountains to 0 outright, ignoring the slider, whereas the other presets scale the
    /// slider value.
    /// </summary>
    private void ApplyFlattenedPreset()
    {
        Mountains = 0f;
    }

    private void ApplyForestPreset()
    {
        Forest = PresetTarget(Forest, 1.9f, 1.95f);
        Swamp = PresetTarget(Swamp, 1.15f, 1.3f);
        Mountains = PresetTarget(Mountains, 0.55f, 0.85f);
        Desert = PresetTarget(Desert, 0.15f, 0.4f);
        Volcanic = PresetTarget(Volcanic, 0.35f, 0.6f);
    }

    private void ApplyMountainousPreset()
    {
        Mountains = PresetTarget(Mountains, 1.9f, 2f);
        Forest = PresetTarget(Forest, 0.65f, 0.95f);
        Water = PresetTarget(Water, 0.45f, 0.8f);
        Swamp = PresetTarget(Swamp, 0.5f, 0.85f);
    }

    private void ApplySuperflatPreset()
    {
    }

    private void ApplyVolcanicPreset()
    {
        Volcanic = PresetTarget(Volcanic, 1.9f, 2f);
        Mountains = PresetTarget(Mountains, 1.2f, 1.45f);
        Forest = PresetTarget(Forest, 0.3f, 0.65f);
        Water = PresetTarget(Water, 0.45f, 0.75f);
        Swamp = PresetTarget(Swamp, 0.2f, 0.45f);
    }

    private void ApplyWaterWorldPreset()
    {
        Water = PresetTarget(Water, 1.9f, 2f);
        Swamp = PresetTarget(Swamp, 1.35f, 1.55f);
        Mountains = PresetTarget(Mountains, 0.35f, 0.65f);
        Desert = PresetTarget(Desert, 0.25f, 0.55f);
        Volcanic = PresetTarget(Volcanic, 0.35f, 0.7f);
        Forest = PresetTarget(Forest, 0.8f, 1.05f);
    }

    private static float PresetTarget(float value, float targetAtDefault)
    {
        return value <= 1f
            ? value * targetAtDefault
            : targetAtDefault + (value - 1f) * (2f - targetAtDefault);
    }

    /// <summary>
    /// Maps a slider from 0 to 1 linearly onto 0 to targetAtDefault, and a slider from 1 to 2 onto
    /// targetAtDefault to maxAtHigh, so the default slider lands exactly on the target. For
    /// WaterWorld's Water (1.9, 2), a slider of 0.5 gives 0.95 and a slider of 1.5 gives 1.9 + 0.5
    /// × 0.1 = 1.95.
    /// </summary>
    private static float PresetTarget(float value, float targetAtDefault, float maxAtHigh)
    {
        return value <= 1f
            ? value * targetAtDefault
            : targetAtDefault + (value - 1f) * (maxAtHigh - targetAtDefault);
    }

    /// <summary>
    /// These bounds match the AcceptableValueRange limits in ConfigManager.Init.
    /// </summary>
    private void Clamp()
    {
        BiomeScale = Math.Clamp(BiomeScale, 0.5f, 2f);
        Water = Math.Clamp(Water, 0f, 2f);
        Mountains = Math.Clamp(Mountains, 0f, 2f);
        Forest = Math.Clamp(Forest, 0f, 2f);
        Desert = Math.Clamp(Desert, 0f, 2f);
        Volcanic = Math.Clamp(Volcanic, 0f, 2f);
        Swamp = Math.Clamp(Swamp, 0f, 2f);
    }
}
