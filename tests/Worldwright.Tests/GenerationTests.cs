/*
 * Generates worlds through Host.Generate with different presets or profile tweaks and compares the
 * biomes it returns or the tiles left in ServerGameState.WorldTiles. Two runs are compared as if
 * only the preset or profile differs between them, which the same-seed test backs up. IsWater
 * names the biome ids counted as water, and CountInside counts matching tiles while skipping the
 * border band.
 */
using CandideServer;
using Shared.Models;
using Worldwright.Configuration;
using Worldwright.Features;
using Xunit;

namespace Worldwright.Tests;

public class GenerationTests
{
    private static bool IsWater(string id) => id is "biome:lake" or "biome:lake_small" or "biome:lake_island" or "biome:river";

    /// <summary>
    /// Skips a 30-tile band on each side; for a world 100 tiles wide, x runs from 30 to 69, which
    /// is 40 columns. A side of 60 tiles or fewer counts nothing.
    /// </summary>
    private static int CountInside(WorldTile[,] tiles, Func<WorldTile, bool> match)
    {
        var count = 0;
        for (var y = 30; y < tiles.GetLength(1) - 30; y++)
            for (var x = 30; x < tiles.GetLength(0) - 30; x++)
                count += match(tiles[x, y]) ? 1 : 0;
        return count;
    }

    [Fact]
    public void WaterWorldPresetGrowsWaterAgainstBalancedOfTheSameSeed()
    {
        var balanced = Host.Count(Host.Generate(ConfigManager.WorldPreset.Balanced), IsWater);
        var water = Host.Count(Host.Generate(ConfigManager.WorldPreset.WaterWorld), IsWater);

        // Integer maths: with balanced = 7, 7 * 3 / 2 = 10, so the water world needs at least 11.
        // The message prints both counts when the check fails.
        Assert.True(water > balanced * 3 / 2, $"water world {water}, balanced {balanced}");
    }

    [Fact]
    public void SameSeedAndSettingsGiveTheSameWorld()
    {
        var first = Host.Generate(ConfigManager.WorldPreset.Volcanic).Biomes.Select(biome => biome.Id);
        var second = Host.Generate(ConfigManager.WorldPreset.Volcanic).Biomes.Select(biome => biome.Id);

        // The biome ids are compared in order, so a change in order alone also fails the test.
        Assert.Equal(first, second);
    }

    [Fact]
    public void FlattenedPresetClearsBlockingTilesInsideTheBorder()
    {
        Host.Generate(ConfigManager.WorldPreset.Balanced);
        var balanced = CountInside(ServerGameState.WorldTiles, tile => tile.Structure is WorldTile.StructureType.RockWall or WorldTile.StructureType.Tree01a);
        Host.Generate(ConfigManager.WorldPreset.Flattened);
        var flattened = CountInside(ServerGameState.WorldTiles, tile => tile.Structure is WorldTile.StructureType.RockWall or WorldTile.StructureType.Tree01a);

        // Requiring some walls or trees in Balanced keeps the zero for Flattened from passing just
        // because the sample tiles never appear.
        Assert.True(balanced > 0);
        Assert.Equal(0, flattened);
    }

    [Fact]
    public void DisabledBiomesLeaveNoTilesOfTheirKindInsideTheBorder()
    {
        // The callback edits the profile before generation, turning off water and volcanic biomes
        // entirely.
        Host.Generate(ConfigManager.WorldPreset.Balanced, profile =>
        {
            profile.Water = 0f;
            profile.Volcanic = 0f;
        });

        Assert.Equal(0, CountInside(ServerGameState.WorldTiles, tile => tile.Structure == WorldTile.StructureType.Water));
        Assert.Equal(0, CountInside(ServerGameState.WorldTiles, tile => tile.Ground == WorldTile.GroundType.VolcanicRock));
    }

    [Fact]
    public void DisabledModLeavesTheBaseGeneration()
    {
        var generator = Host.Generate(ConfigManager.WorldPreset.Superflat, _ => ConfigManager.Enabled.Value = false);
        // Enabled is shared static config, so it is switched back on right after generation.
        ConfigManager.Enabled.Value = true;

        Assert.DoesNotContain(generator.Biomes, biome => biome.Id == "biome:flat");
    }

    [Fact]
    public void PresetsMapSlidersAndClampHandEditedValues()
    {
        Host.Start();
        ConfigManager.Preset.Value = ConfigManager.WorldPreset.Drylands;
        ConfigManager.MountainAmount.Value = 2f;
        var drylands = WorldwrightProfile.FromConfig().ForGeneration();
        var flattened = WorldwrightProfile.FromConfig();
        flattened.Preset = ConfigManager.WorldPreset.Flattened;
        flattened.BiomeScale = 0.1f;
        flattened = flattened.ForGeneration();

        // Drylands maps its sliders to desert 1.9 and water 0.2, compared to three decimal places.
        // The hand-set MountainAmount of 2 passes through unchanged, while Flattened forces
        // mountains to 0 and lifts a BiomeScale of 0.1 to 0.5.
        Assert.Equal(1.9f, drylands.Desert, 3);
        Assert.Equal(0.2f, drylands.Water, 3);
        Assert.Equal(2f, drylands.Mountains);
        Assert.Equal(0f, flattened.Mountains);
        Assert.Equal(0.5f, flattened.BiomeScale);
        Assert.True(WorldwrightProfile.FromConfig().HasCustomGeneration());
    }
}
