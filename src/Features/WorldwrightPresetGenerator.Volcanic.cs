/*
 * Volcanic preset rules. ChooseVolcanicPresetBiome ranks tiles by nearness to the volcano blob and
 * its rays, and assigns core or edge, rim, tendril, and a few outer mountains.
 * OpenVolcanicPresetTiles then removes vents and spires on strong tendrils and at some edge
 * openings so the region can be crossed.
 */
using CandideServer.Data.DataModels;
using CandideServer.Game;
using CandideServer.World.Generation;
using Shared.Models;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    private static BiomeData ChooseVolcanicPresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        // Without a volcano centre both scores rest on the noise terms alone, which add at most
        // 0.28 and 0.05.
        var volcanoScore = VolcanicScore(generator, x, y, terrain, heat) + detail * 0.10f + fine * 0.08f + heat * 0.10f;
        var tendrilScore = VolcanicTendrilScore(generator, x, y, detail, heat) + fine * 0.05f;
        // The tiers run from the widest coverage down. At volcanic 2 the thresholds are 0.08,
        // 0.18, 0.28 and 0.42, so the body tier takes most tiles that a lower tier would also
        // accept.
        if (CanAdd(profile.Volcanic, 0.92f, volcanoScore))
        {
            return ChooseVolcanicBodyBiome(generator, biomes, profile, x, y);
        }

        if (CanAdd(profile.Volcanic, 0.82f, volcanoScore))
        {
            return biomes.VolcanicEdge;
        }

        if (CanAdd(profile.Volcanic, 0.72f, tendrilScore))
        {
            return IsVolcanic(current.Id) ? biomes.VolcanicTendrilVolcano : ChooseVolcanicTendrilBiome(biomes, current);
        }

        // The weakest tier picks whichever of the two scores is higher.
        if (CanAdd(profile.Volcanic, 0.58f, volcanoScore) || CanAdd(profile.Volcanic, 0.58f, tendrilScore))
        {
            return volcanoScore > tendrilScore ? biomes.VolcanicEdge : ChooseVolcanicTendrilBiome(biomes, current);
        }

        // High outer ground away from the centre and clear of passes may become mountains.
        if (CanAdd(profile.Mountains, 0.52f, terrain) && terrain > 0.88f && centerDistance > 0.5f
            && MountainPassScore(generator, x, y, detail, humidity, heat) > 0.12f)
        {
            return biomes.Mountains;
        }

        return null;
    }

    private static void OpenVolcanicPresetTiles(WorldGenerator generator, GameConfig config, WorldwrightProfile profile, WorldTile[,] tiles)
    {
        var noise = new NoisePack(generator.Width, generator.Height, config.WorldSeed, profile.BiomeScale);
        var border = VanillaBorder(generator.Width);
        for (var y = border; y < generator.Height - border; y++)
        {
            for (var x = border; x < generator.Width - border; x++)
            {
                var tile = tiles[x, y];
                if (!IsVolcanicBlockingStructure(tile.Structure))
                {
                    continue;
                }

                var index = x + y * generator.Width;
                var detail = Normalized(noise.Detail[index]);
                var heat = Normalized(noise.Heat[index]);
                // Opens where the tendril score reaches 0.56, or beside walkable ground.
                if (VolcanicTendrilScore(generator, x, y, detail, heat) >= 0.56f || IsLocalEdgeOpening(generator, tiles, x, y))
                {
                    tile.Structure = WorldTile.StructureType.None;
                    if (tile.Ground == WorldTile.GroundType.Unset)
                    {
                        tile.Ground = WorldTile.GroundType.LavaStone02;
                    }

                    tiles[x, y] = tile;
                }
            }
        }
    }
}
