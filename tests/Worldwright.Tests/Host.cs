/*
 * Test helper that loads the plug-in once per run and, on each Start, points saves at a new empty
 * folder, restores every config entry to its default and clears the current world options.
 * Generate builds on that: it takes a profile from the reset config, applies a preset and optional
 * changes, makes it current and runs the game's world generator. Parallel tests are turned off
 * because every test shares this static state.
 */
using BepInEx;
using BepInEx.NET.Common;
using CandideServer.Saving;
using CandideServer.World.Generation;
using Worldwright.Configuration;
using Worldwright.Features;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Worldwright.Tests;

/// <summary>Loads the plug-in once, as the loader does, and resets its settings for each test.</summary>
internal static class Host
{
    /// <summary>
    /// Unique per test run, so config and saves from other runs never mix in.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "worldwright-tests-" + Guid.NewGuid().ToString("N"));
    private static readonly Lazy<BasePlugin> Plugin = new(() =>
        PluginLoader.Load(typeof(Worldwright), Path.Combine(Root, "config")));

    public static BasePlugin Start()
    {
        var plugin = Plugin.Value;
        // A new folder on each call keeps worlds saved by earlier tests out of the world list.
        GameSaveManager.SavesDirectory = Path.Combine(Root, "saves", Guid.NewGuid().ToString("N"));
        foreach (var entry in plugin.Config.Entries)
            entry.GetType().GetProperty("Value").SetValue(entry, entry.GetType().GetProperty("DefaultValue").GetValue(entry));
        WorldwrightWorldOptions.ResetCurrent();
        return plugin;
    }

    /// <summary>Generates a world through the game's own calls with the given profile as the current one.</summary>
    public static WorldGenerator Generate(ConfigManager.WorldPreset preset, Action<WorldwrightProfile> change = null, int seed = 7)
    {
        Start();
        var profile = WorldwrightProfile.FromConfig();
        profile.Preset = preset;
        change?.Invoke(profile);
        // Set before the generator runs so that it picks up this profile.
        WorldwrightWorldOptions.SetCurrent(profile);
        var generator = new WorldGenerator();
        generator.Generate(WorldGenerationManager.CreateGameConfig(seed, 160));
        return generator;
    }

    public static int Count(WorldGenerator generator, Func<string, bool> match) =>
        generator.Biomes.Count(biome => match(biome.Id));
}
