/*
 * Mountainous preset rules. ChooseMountainousPresetBiome keeps pass lines free of mountains and
 * raises mountains on high, detailed, inland ground. OpenMountainPresetTiles later cuts rock
 * structures along the same pass lines so mountain ranges stay crossable.
 */
using System;
using CandideServer.Data.DataModels;
using CandideServer.Game;
using CandideServer.World.Generation;
using Microsoft.Xna.Framework;
using Shared.Models;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    private static BiomeData ChooseMountainousPresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        var mountainPass = MountainPassScore(generator, x, y, detail, humidity, heat);
        // On a pass line a mountain becomes valley plains and any other biome is returned
        // unchanged. This stops ChooseExtraBiome from adding a mountain there.
        if (mountainPass < 0.052f)
        {
            return IsMountain(current.Id) ? MountainValleyFallback(biomes, profile, humidity, heat) : current;
        }

        var mountainScore = terrain * 0.48f + detail * 0.24f + fine * 0.08f + centerDistance * 0.10f + inland * 0.14f;
        // Tiles within 0.13 of a pass lose score. Example: pass 0.10 costs (0.13 - 0.10) × 1.3 =
        // 0.039.
        mountainScore -= MathF.Max(0f, 0.13f - mountainPass) * 1.3f;
        // At mountains 1.5 the score must exceed 1 - 0.5 × 0.74 = 0.63.
        if (CanAdd(profile.Mountains, 0.74f, mountainScore))
        {
            return biomes.Mountains;
        }

        // Lower-scoring humid tiles away from passes can become light forest, gated by the forest
        // slider.
        return CanAdd(profile.Forest, 0.32f, mountainScore) && humidity > 0.50f && mountainPass > 0.13f
            ? biomes.ForestLight
            : null;
    }

    private static void OpenMountainPresetTiles(WorldGenerator generator, GameConfig config, WorldwrightProfile profile, WorldTile[,] tiles)
    {
        var noise = new NoisePack(generator.Width, generator.Height, config.WorldSeed, profile.BiomeScale);
        var border = VanillaBorder(generator.Width);
        for (var y = border; y < generator.Height - border; y++)
        {
            for (var x = border; x < generator.Width - border; x++)
            {
                var index = x + y * generator.Width;
                var tile = tiles[x, y];
                if (!IsMountainBlockingStructure(tile.Structure))
                {
                    continue;
                }

                var detail = Normalized(noise.Detail[index]);
                var humidity = Normalized(noise.Moisture[index] - noise.Heat[index] * 0.25f);
                var heat = Normalized(noise.Heat[index]);
                var pass = MountainPassScore(generator, x, y, detail, humidity, heat);
                // Opens tiles within 0.055 of a pass, or up to 0.11 where IsMountainEdgeOpening
                // agrees.
                if (pass <= 0.055f || IsMountainEdgeOpening(generator, tiles, x, y, pass))
                {
                    tile.Structure = WorldTile.StructureType.None;
                    if (tile.Ground == WorldTile.GroundType.Unset)
                    {
                        tile.Ground = heat > 0.68f && humidity < 0.40f ? WorldTile.GroundType.RockyRocks : WorldTile.GroundType.DirtDirt;
                    }

                    tiles[x, y] = tile;
                }
            }
        }
    }
}
