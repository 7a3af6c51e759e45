using System.Runtime.CompilerServices;
using CandideServer.World.Generation;
using Worldwright.Configuration;

namespace Worldwright.Features;

/// <summary>
/// The preset each generator is making its world for, kept weakly so it goes with the generator.
/// </summary>
internal static class WorldwrightGenerationState
{
    private static readonly ConditionalWeakTable<WorldGenerator, StrongBox<ConfigManager.WorldPreset>> Presets = new();

    public static void Set(WorldGenerator generator, ConfigManager.WorldPreset preset)
    {
        Presets.AddOrUpdate(generator, new StrongBox<ConfigManager.WorldPreset>(preset));
    }
}
