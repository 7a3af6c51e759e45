/*
 * Forest preset rules, plus the forest growth that any preset can use. ChooseForestPresetBiome
 * grades forest from light to deep by a humidity-led score and keeps pass lines light.
 * ChooseForestExpansionBiome picks the forest kind when the forest influence wins in
 * ChooseExtraBiome. OpenForestAccessTiles removes trees along pass lines and at some openings so
 * dense forest stays walkable.
 */
using System;
using CandideServer.Data.DataModels;
using CandideServer.Game;
using CandideServer.World.Generation;
using Shared.Models;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    private static BiomeData ChooseForestPresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        var mountainPass = MountainPassScore(generator, x, y, detail, humidity, heat);
        // The weights sum to 0.96.
        var forestScore = humidity * 0.42f + detail * 0.20f + fine * 0.08f + terrain * 0.08f + (1f - heat) * 0.08f + (1f - centerDistance) * 0.10f;
        // On a pass line the tile gets light forest or keeps its current biome. Returning current
        // ends the decision in ChooseVanillaPostBiome, so no extra biome can fill the pass.
        if (mountainPass < 0.024f)
        {
            return humidity > 0.58f && CanAdd(profile.Forest, 0.26f, forestScore) ? biomes.ForestLight : current;
        }

        // The tiers are tried deepest first. CanAdd lowers its threshold as maxCoverage rises. At
        // forest 1.5, deep forest needs a score above 0.59, regular forest above 0.64 and light
        // forest above 0.75, so the deeper kinds rely on their extra humidity, detail and pass
        // limits.
        if (CanAdd(profile.Forest, 0.82f, forestScore) && detail > 0.58f && humidity > 0.74f && mountainPass > 0.12f)
        {
            return biomes.ForestDeep;
        }

        if (CanAdd(profile.Forest, 0.72f, forestScore) && humidity > 0.58f && mountainPass > 0.06f)
        {
            return biomes.Forest;
        }

        return CanAdd(profile.Forest, 0.50f, forestScore) && humidity > 0.42f ? biomes.ForestLight : null;
    }

    private static BiomeData ChooseForestExpansionBiome(Biomes biomes, WorldwrightProfile profile, BiomeData current, float influence, float humidity, float detail, float pass)
    {
        // Under Flattened, and within 0.095 of a pass, only light forest ever grows.
        if (profile.Preset == Configuration.ConfigManager.WorldPreset.Flattened || pass < 0.095f)
        {
            return biomes.ForestLight;
        }

        // Deep forest only deepens a tile that is already forest and has very strong influence.
        if (IsForest(current.Id) && influence > 0.90f && humidity > 0.86f && detail > 0.70f && pass > 0.19f)
        {
            return biomes.ForestDeep;
        }

        return influence > 0.82f && humidity > 0.78f && detail > 0.62f && pass > 0.16f ? biomes.Forest : biomes.ForestLight;
    }

    private static void OpenForestAccessTiles(WorldGenerator generator, GameConfig config, WorldwrightProfile profile, WorldTile[,] tiles)
    {
        // Runs only when forests are raised above 1.08 or the Forest preset is active.
        if (profile.Forest <= 1.08f && profile.Preset != Configuration.ConfigManager.WorldPreset.Forest)
        {
            return;
        }

        var noise = new NoisePack(generator.Width, generator.Height, config.WorldSeed, profile.BiomeScale);
        var border = VanillaBorder(generator.Width);
        for (var y = border; y < generator.Height - border; y++)
        {
            for (var x = border; x < generator.Width - border; x++)
            {
                var tile = tiles[x, y];
                if (!IsFlattenedForestStructure(tile.Structure))
                {
                    continue;
                }

                var index = x + y * generator.Width;
                var detail = Normalized(noise.Detail[index]);
                var humidity = Normalized(noise.Moisture[index] - noise.Heat[index] * 0.25f);
                var heat = Normalized(noise.Heat[index]);
                var pass = MountainPassScore(generator, x, y, detail, humidity, heat);
                // Trees very close to a pass line are always removed. Trees slightly farther out
                // are removed only at an edge opening.
                var centerPass = pass < 0.018f;
                var edgePass = pass < 0.030f && IsForestEdgeOpening(generator, tiles, x, y, profile);
                if (centerPass || edgePass)
                {
                    tile.Structure = WorldTile.StructureType.None;
                    if (tile.Ground == WorldTile.GroundType.Unset)
                    {
                        tile.Ground = WorldTile.GroundType.DirtDirt;
                    }

                    tiles[x, y] = tile;
                }
            }
        }
    }

    /// <summary>
    /// Requires at least two walkable side neighbours. It then keeps tiles on thin diagonal stripes
    /// from a seeded sine. A limit of 0.08 passes about 5% of positions and 0.05 about 3%, so the
    /// Forest preset opens more.
    /// </summary>
    private static bool IsForestEdgeOpening(WorldGenerator generator, WorldTile[,] tiles, int x, int y, WorldwrightProfile profile)
    {
        var walkableNeighbours = 0;
        if (IsWalkableNeighbour(tiles[x - 1, y].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x + 1, y].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x, y - 1].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x, y + 1].Structure))
        {
            walkableNeighbours++;
        }

        if (walkableNeighbours < 2)
        {
            return false;
        }

        var limit = profile.Preset == Configuration.ConfigManager.WorldPreset.Forest ? 0.080f : 0.050f;
        return MathF.Abs(MathF.Sin((x * 0.067f + y * 0.053f + generator.Seed * 0.0013f) * MathF.PI)) < limit;
    }
}
