/*
 * Drylands preset rules. ChooseDrylandsPresetBiome turns dry tiles into desert or dry plains
 * during the biome pass. OpenDrylandsPresetTiles later clears cacti along pass lines and at narrow
 * openings so dry regions stay crossable. It rebuilds the same NoisePack, so its humidity and heat
 * match the biome pass.
 */
using CandideServer.Data.DataModels;
using CandideServer.Game;
using CandideServer.Helpers;
using CandideServer.World.Generation;
using Microsoft.Xna.Framework;
using Shared.Models;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    private static BiomeData ChooseDrylandsPresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        // The weights sum to 1, so dryness stays within 0..1 for normalized inputs. Desert must
        // pass CanAdd, and at desert 2.0 the threshold is 1 - 1 × 0.78 = 0.22. With desert at or
        // below 1.5, the tile also needs difficulty above 1.1.
        var drynessScore = heat * 0.4f + (1f - humidity) * 0.4f + centerDistance * 0.1f + detail * 0.06f + fine * 0.04f;
        if (CanAdd(profile.Desert, 0.78f, drynessScore) && (profile.Desert > 1.5f || generator.Difficulty[index] > 1.1f))
        {
            return biomes.Desert;
        }

        // Otherwise the tile broadly becomes dry plains. Returning null leaves the tile to
        // ChooseExtraBiome.
        return drynessScore > 0.32f || (IsForest(current.Id) && humidity < 0.62f) || (IsSoftWater(current.Id) && drynessScore > 0.4f)
            ? biomes.DryPlains
            : null;
    }

    private static void OpenDrylandsPresetTiles(WorldGenerator generator, GameConfig config, WorldwrightProfile profile, WorldTile[,] tiles)
    {
        var noise = new NoisePack(generator.Width, generator.Height, config.WorldSeed, profile.BiomeScale);
        var border = VanillaBorder(generator.Width);
        for (var y = border; y < generator.Height - border; y++)
        {
            for (var x = border; x < generator.Width - border; x++)
            {
                var tile = tiles[x, y];
                if (!IsDrylandsBlockingStructure(tile.Structure))
                {
                    continue;
                }

                var index = x + y * generator.Width;
                var detail = Normalized(noise.Detail[index]);
                // Uses the same humidity formula as the biome pass: moisture reduced by a quarter
                // of heat.
                var humidity = Normalized(noise.Moisture[index] - noise.Heat[index] * 0.25f);
                var heat = Normalized(noise.Heat[index]);
                var pass = MountainPassScore(generator, x, y, detail, humidity, heat);
                // Opens tiles within 0.05 of a pass line, or where IsLocalEdgeOpening picks a tile
                // beside walkable ground.
                if (pass <= 0.050f || IsLocalEdgeOpening(generator, tiles, x, y))
                {
                    tile.Structure = WorldTile.StructureType.None;
                    if (tile.Ground == WorldTile.GroundType.Unset)
                    {
                        // Unset ground becomes desert when hot and rock otherwise.
                        tile.Ground = heat > 0.62f ? WorldTile.GroundType.Desert : WorldTile.GroundType.RockyRocks;
                    }

                    tiles[x, y] = tile;
                }
            }
        }
    }
}
