/*
 * Superflat fill used by Generate. Every tile becomes the flat biome drawn in plains colour, with
 * neutral terrain and humidity and a difficulty that grows with distance from the map centre. The
 * preset rule returns null, and ApplyVanillaPostProcess skips Superflat maps anyway.
 */
using System;
using Microsoft.Xna.Framework;
using CandideServer.Data.DataModels;
using CandideServer.World.Generation;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    private static BiomeData ChooseSuperflatPresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        return null;
    }

    private static void GenerateSuperflat(WorldGenerator generator, Biomes biomes)
    {
        var center = new Vector2(generator.Width * 0.5f, generator.Height * 0.5f);
        var maxDistance = MathF.Sqrt(generator.Width * generator.Width + generator.Height * generator.Height) * 0.5f;
        // Walks the flat index and recovers x and y from it, so one loop covers the whole map, the
        // border band included.
        for (var index = 0; index < generator.Biomes.Length; index++)
        {
            var x = index % generator.Width;
            var y = index / generator.Width;
            var difficulty = RadialDifficulty(x, y, center, maxDistance);

            generator.Biomes[index] = biomes.Flat;
            generator.Difficulty[index] = difficulty;
            generator.Colors[index] = biomes.Plains.Color;
            generator.TerrainValues[index] = 0.5f;
            generator.HumidityValues[index] = 0f;
            generator.HumidityValues2[index] = 0f;
            generator.Humidity[index] = new Color(0.5f, 0.5f, 0.5f);
            generator.Terrain[index] = new Color(0.5f, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// Scales the distance from the centre, so difficulty is 0 at the centre because the -0.35
    /// offset is clamped away. It is about 3.75 halfway to a corner and 7.85 at a corner, so tiles
    /// on the map never reach the 8.5 cap.
    /// </summary>
    private static float RadialDifficulty(int x, int y, Vector2 center, float maxDistance)
    {
        var distance = Vector2.Distance(new Vector2(x, y), center);
        return Math.Clamp(distance / maxDistance * 8.2f - 0.35f, 0f, 8.5f);
    }
}
