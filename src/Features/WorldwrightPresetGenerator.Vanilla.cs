/*
 * Reporting after generation. BuildDebugMaps refreshes the difficulty colour map from Difficulty.
 * LogBiomeSummary counts tile categories and logs each as a share of the map. Both run at the end
 * of Generate and of ApplyVanillaPostProcess, after every difficulty and biome change.
 */
using System;
using BepInEx.Logging;
using CandideServer.Data.DataModels;
using CandideServer.Database;
using CandideServer.Game;
using CandideServer.World.Generation;
using Microsoft.Xna.Framework;
using Shared.Models;
using BepInEx.Core.Logging.Interpolation;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    private static void BuildDebugMaps(WorldGenerator generator)
    {
        for (var index = 0; index < generator.Difficulty.Length; index++)
        {
            generator.DifficultyColorMap[index] = DifficultyColor(generator.Difficulty[index]);
        }
    }

    private static void LogBiomeSummary(WorldGenerator generator, WorldwrightProfile profile)
    {
        var mountains = 0;
        var water = 0;
        var forest = 0;
        var desert = 0;
        var volcanic = 0;
        var swamp = 0;
        // The else-if order counts each tile in at most one category, with mountain checked first.
        // Null biomes and other ids count in none.
        for (var index = 0; index < generator.Biomes.Length; index++)
        {
            var id = generator.Biomes[index]?.Id;
            if (IsMountain(id))
            {
                mountains++;
            }
            else if (id == Swamp)
            {
                swamp++;
            }
            else if (IsSoftWater(id))
            {
                water++;
            }
            else if (IsDesert(id))
            {
                desert++;
            }
            else if (IsVolcanic(id) || id == VolcanicCenter)
            {
                volcanic++;
            }
            else if (IsForest(id))
            {
                forest++;
            }
        }

        // Math.Max keeps an empty map from dividing by zero.
        var area = Math.Max(1f, generator.Biomes.Length);
        Worldwright.Logger.LogInfo($"Worldwright {profile.Preset}: water {Percent(water, area)}, mountains {Percent(mountains, area)}, forest {Percent(forest, area)}, desert {Percent(desert, area)}, volcanic {Percent(volcanic, area)}, swamp {Percent(swamp, area)}.");
    }
}
