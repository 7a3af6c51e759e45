/*
 * Entry point that builds a world from scratch. Generate records the preset for later passes and
 * sizes the generator from the game config. It then allocates every per-tile array and fills the
 * map as superflat, builds the difficulty debug colours and logs biome coverage. The biome id
 * constants here are the keys every other pass compares against. IsProtectedBorder marks the edge
 * band those passes leave alone.
 */
using System;
using BepInEx.Logging;
using CandideServer.Data.DataModels;
using CandideServer.Database;
using CandideServer.Game;
using CandideServer.Helpers;
using CandideServer.World.Generation;
using Microsoft.Xna.Framework;
using Shared.Models;
using BepInEx.Core.Logging.Interpolation;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    private const string Plains = "biome:plains";
    private const string DryPlains = "biome:plains_dry";
    private const string Forest = "biome:forest";
    private const string ForestLight = "biome:forest_light";
    private const string ForestDeep = "biome:forest_deep";
    private const string Desert = "biome:desert";
    private const string DesertEdge = "biome:desert_edge";
    private const string Swamp = "biome:swamp";
    private const string Volcanic = "biome:volcanic";
    private const string VolcanicCenter = "biome:volcanic_center";
    private const string VolcanicEdge = "biome:volcanic_edge";
    private const string VolcanicTendril = "biome:volcanic_tendril";
    private const string VolcanicTendrilDesert = "biome:volcanic_tendril_desert";
    private const string VolcanicTendrilVolcano = "biome:volcanic_tendril_volcano";
    private const string Mountains = "biome:mountains";
    private const string Beach = "biome:beach";
    private const string Lake = "biome:lake";
    private const string LakeSmall = "biome:lake_small";
    private const string LakeIsland = "biome:lake_island";
    private const string Ocean = "biome:ocean";
    private const string Road = "biome:road";
    private const string River = "biome:river";
    private const string Flat = "biome:flat";

    public static void Generate(WorldGenerator generator, GameConfig config)
    {
        var settings = WorldwrightWorldOptions.Get(config).ForGeneration();
        WorldwrightGenerationState.Set(generator, settings.Preset);

        var size = config.WorldSize;
        var width = size.X;
        var height = size.Y;
        var area = width * height;

        generator.Size = size;
        generator.Width = width;
        generator.Height = height;
        generator.Seed = config.WorldSeed;
        generator.Random = new System.Random(config.WorldSeed);
        // One tile spans 1 / Width of world space.
        generator.TileToWorldScale = 1f / width;

        // Every per-tile array holds Width × Height entries indexed x + y * Width. The two calls
        // below write into them, so the arrays must exist first.
        generator.Biomes = new BiomeData[area];
        generator.Difficulty = new float[area];
        generator.Colors = new Color[area];
        generator.Humidity = new Color[area];
        generator.Terrain = new Color[area];
        generator.DifficultyColorMap = new Color[area];
        generator.TerrainValues = new float[area];
        generator.HumidityValues = new float[area];
        generator.HumidityValues2 = new float[area];

        GenerateSuperflat(generator, Biomes.Load());
        // The debug colours are derived from Difficulty, so this call must come after the
        // difficulty fill.
        BuildDebugMaps(generator);
        LogBiomeSummary(generator, settings);
    }

    /// <summary>
    /// True for tiles within the outer VanillaBorder band on any side.
    /// </summary>
    private static bool IsProtectedBorder(WorldGenerator generator, int x, int y)
    {
        var border = VanillaBorder(generator.Width);
        return y < border || x < border || x >= generator.Width - border || y >= generator.Height - border;
    }
}
