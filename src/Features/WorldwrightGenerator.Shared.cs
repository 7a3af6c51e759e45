/*
 * Shared helpers for the generator: percentages for logging, a colour scale for the difficulty
 * debug map, the border width every pass leaves alone, and two containers. NoisePack fills five
 * noise layers for a given map size and seed, so each pass that rebuilds it with the same seed and
 * biome scale gets identical values. Biomes looks up the biome data records by id for one pass.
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
    /// <summary>
    /// Example: 250 of 1000 tiles formats as 25.0%.
    /// </summary>
    private static string Percent(int count, float total) => $"{count * 100f / total:0.0}%";

    /// <summary>
    /// Picks one colour per whole difficulty band, from below 1 through below 8, and gives every
    /// difficulty of 8 or more the last colour.
    /// </summary>
    private static Color DifficultyColor(float difficulty)
    {
        if (difficulty < 1f)
        {
            return new Color(0.0f, 0.0f, 1.0f);
        }

        if (difficulty < 2f)
        {
            return new Color(0.0f, 0.5f, 0.5f);
        }

        if (difficulty < 3f)
        {
            return new Color(0.1f, 0.9f, 0.3f);
        }

        if (difficulty < 4f)
        {
            return new Color(0.2f, 0.8f, 0.2f);
        }

        if (difficulty < 5f)
        {
            return new Color(0.4f, 0.6f, 0.15f);
        }

        if (difficulty < 6f)
        {
            return new Color(0.5f, 0.4f, 0.10f);
        }

        if (difficulty < 7f)
        {
            return new Color(0.6f, 0.2f, 0.10f);
        }

        if (difficulty < 8f)
        {
            return new Color(0.7f, 0.1f, 0.05f);
        }

        return new Color(0.9f, 0.5f, 0.5f);
    }

    /// <summary>
    /// Width of the edge band the passes skip: half the width minus one, capped at 30 and floored
    /// at 0. Example: width 40 gives 19 and width 1000 gives 30.
    /// </summary>
    private static int VanillaBorder(int width)
    {
        return Math.Min(30, Math.Max(0, width / 2 - 1));
    }

    private static float Clamp01(float value)
    {
        return Math.Clamp(value, 0f, 1f);
    }

    private sealed class NoisePack
    {
        public NoisePack(int width, int height, int seed, float scale)
        {
            var area = width * height;
            Height = new float[area];
            Moisture = new float[area];
            Heat = new float[area];
            Detail = new float[area];
            Fine = new float[area];

            // Frequency falls as width or biome scale grows, so features cover the same share of
            // the map at any size, and a larger scale gives broader regions. Example: width 4096
            // with scale 1 gives a base frequency of 1/430.
            var baseFrequency = 4096f / width / (430f * scale);
            var noise = new NoiseHelper();
            noise.GenUniformGrid2D(Height.AsSpan(), -48, -48, width, height, baseFrequency, seed);
            // Each layer uses its own offset, seed mask and frequency multiple so the layers do
            // not line up. Detail and Fine are the high-frequency layers.
            noise.GenUniformGrid2D(Moisture.AsSpan(), 503, -271, width, height, baseFrequency * 1.30f, seed ^ 0x03F13A95);
            noise.GenUniformGrid2D(Heat.AsSpan(), -719, 331, width, height, baseFrequency * 0.85f, seed ^ 0x057CF341);
            noise.GenUniformGrid2D(Detail.AsSpan(), 139, 941, width, height, baseFrequency * 4.50f, seed ^ 0x06A83B91);
            noise.GenUniformGrid2D(Fine.AsSpan(), -431, 167, width, height, baseFrequency * 9.00f, seed ^ 0x04B9D2E1);
        }

        public float[] Height { get; }
        public float[] Moisture { get; }
        public float[] Heat { get; }
        public float[] Detail { get; }
        public float[] Fine { get; }
    }

    private sealed class Biomes
    {
        /// <summary>
        /// Each record is resolved through BiomeDataBase.GetBiomeDataOrError. DesertEdge,
        /// LakeIsland, VolcanicCenter, Ocean and River have ids but no property here, so no pass
        /// can place them through this object.
        /// </summary>
        public static Biomes Load()
        {
            return new Biomes
            {
                Plains = Get(WorldwrightGenerator.Plains),
                DryPlains = Get(WorldwrightGenerator.DryPlains),
                Forest = Get(WorldwrightGenerator.Forest),
                ForestLight = Get(WorldwrightGenerator.ForestLight),
                ForestDeep = Get(WorldwrightGenerator.ForestDeep),
                Desert = Get(WorldwrightGenerator.Desert),
                Swamp = Get(WorldwrightGenerator.Swamp),
                Volcanic = Get(WorldwrightGenerator.Volcanic),
                VolcanicEdge = Get(WorldwrightGenerator.VolcanicEdge),
                VolcanicTendril = Get(WorldwrightGenerator.VolcanicTendril),
                VolcanicTendrilDesert = Get(WorldwrightGenerator.VolcanicTendrilDesert),
                VolcanicTendrilVolcano = Get(WorldwrightGenerator.VolcanicTendrilVolcano),
                Mountains = Get(WorldwrightGenerator.Mountains),
                Beach = Get(WorldwrightGenerator.Beach),
                Lake = Get(WorldwrightGenerator.Lake),
                LakeSmall = Get(WorldwrightGenerator.LakeSmall),
                Road = Get(WorldwrightGenerator.Road),
                Flat = Get(WorldwrightGenerator.Flat)
            };
        }

        private static BiomeData Get(string id) => BiomeDataBase.GetBiomeDataOrError(id);

        public BiomeData Plains { get; private set; }
        public BiomeData DryPlains { get; private set; }
        public BiomeData Forest { get; private set; }
        public BiomeData ForestLight { get; private set; }
        public BiomeData ForestDeep { get; private set; }
        public BiomeData Desert { get; private set; }
        public BiomeData Swamp { get; private set; }
        public BiomeData Volcanic { get; private set; }
        public BiomeData VolcanicEdge { get; private set; }
        public BiomeData VolcanicTendril { get; private set; }
        public BiomeData VolcanicTendrilDesert { get; private set; }
        public BiomeData VolcanicTendrilVolcano { get; private set; }
        public BiomeData Mountains { get; private set; }
        public BiomeData Beach { get; private set; }
        public BiomeData Lake { get; private set; }
        public BiomeData LakeSmall { get; private set; }
        public BiomeData Road { get; private set; }
        public BiomeData Flat { get; private set; }
    }
}
