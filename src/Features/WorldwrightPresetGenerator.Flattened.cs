/*
 * Flattened preset rules. Mountains and forests turn into plains-type biomes during the biome
 * pass. FlattenTerrainPresetTiles then removes every blocking structure inside the border band.
 * The wider overload exists only to match the signature that ChoosePresetBiome dispatches through.
 */
using CandideServer.Data.DataModels;
using CandideServer.Game;
using CandideServer.World.Generation;
using Shared.Models;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    private static BiomeData ChooseFlattenedPresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        return ChooseFlattenedPresetBiome(biomes, profile, humidity, heat, current);
    }

    private static BiomeData ChooseFlattenedPresetBiome(Biomes biomes, WorldwrightProfile profile, float humidity, float heat, BiomeData current)
    {
        // Returns null for every other biome so it continues through the normal checks.
        return IsMountain(current.Id) || IsForest(current.Id) ? FlatFallback(biomes, profile, humidity, heat) : null;
    }

    private static void FlattenTerrainPresetTiles(WorldGenerator generator, WorldTile[,] tiles)
    {
        var border = VanillaBorder(generator.Width);
        for (var y = border; y < generator.Height - border; y++)
        {
            for (var x = border; x < generator.Width - border; x++)
            {
                var tile = tiles[x, y];
                if (!IsFlattenedBlockingStructure(tile.Structure))
                {
                    continue;
                }

                // Only the structure is cleared; the ground is kept.
                tile.Structure = WorldTile.StructureType.None;
                tiles[x, y] = tile;
            }
        }
    }
}
