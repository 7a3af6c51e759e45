/*
 * Reshapes a generated map to match the preset and sliders. ApplyVanillaPostProcess builds noise
 * and influence maps from the map as it stands and clears disabled key points. It then runs once
 * over the biome grid, asks ChooseVanillaPostBiome about each inner tile and writes changes
 * through SetPostBiome. ChooseVanillaPostBiome first removes roads, rivers and reduced biomes,
 * then lets the preset rule decide, and finally lets ChooseExtraBiome pick the strongest
 * influenced candidate. Water-world roads, debug colours and the coverage log follow.
 */
using System;
using CandideServer.Data.DataModels;
using CandideServer.Game;
using CandideServer.Helpers;
using CandideServer.World.Generation;
using Microsoft.Xna.Framework;
using Shared.Models;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    public static void ApplyVanillaPostProcess(WorldGenerator generator, GameConfig config)
    {
        var profile = WorldwrightWorldOptions.Get(config).ForGeneration();
        // A Superflat map, a map without full-size biome, difficulty and colour arrays, or a map
        // with all default settings is left untouched.
        if (profile.Preset == Configuration.ConfigManager.WorldPreset.Superflat
            || !HasBaseMap(generator)
            || IsVanillaEquivalent(profile))
        {
            return;
        }

        var biomes = Biomes.Load();
        var noise = new NoisePack(generator.Width, generator.Height, config.WorldSeed, profile.BiomeScale);
        // Influence is measured on the biomes before this pass changes any tile, so tiles changed
        // in the loop do not seed further growth.
        var influence = BiomeInfluenceMaps.Build(generator, profile);
        // This must come before the loop. A cleared desert or volcano centre reads as absent, so
        // KeepsKeyBiomeCenter stops protecting it and the volcano scores return 0.
        ClearDisabledKeyPoints(generator, profile);
        for (var y = 0; y < generator.Height; y++)
        {
            for (var x = 0; x < generator.Width; x++)
            {
                var index = x + y * generator.Width;
                var current = generator.Biomes[index];
                if (current == null || IsProtectedBorder(generator, x, y))
                {
                    continue;
                }

                var selected = ChooseVanillaPostBiome(generator, biomes, profile, noise, influence, x, y, index, current);
                // Writes happen only for a different record, so unchanged tiles keep their
                // difficulty and terrain.
                if (!ReferenceEquals(selected, current))
                {
                    SetPostBiome(generator, index, selected, profile, noise, x, y);
                }
            }
        }

        // Roads are drawn after the loop so they join the final islands.
        GenerateWaterWorldRoads(generator, biomes, profile, config);
        BuildDebugMaps(generator);
        LogBiomeSummary(generator, profile);
    }

    private static BiomeData ChooseVanillaPostBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, NoisePack noise, BiomeInfluenceMaps influence,
        int x, int y, int index, BiomeData current)
    {
        var currentId = current.Id;
        var terrain = Normalized(noise.Height[index]);
        var humidity = Normalized(noise.Moisture[index] - noise.Heat[index] * 0.25f);
        var detail = Normalized(noise.Detail[index]);
        var fine = Normalized(noise.Fine[index]);
        var heat = Normalized(noise.Heat[index]);
        var centerDistance = Distance01(generator, new Vector2(x, y));
        var inland = Inland01(generator, x, y);
        var volcanicCenterTile = generator.VolcanoCenterTile;
        var desertCenterTile = generator.DesertCenterTile;

        // Flattened removes mountains and forests before any other rule; other tiles continue
        // through the checks.
        if (profile.Preset == Configuration.ConfigManager.WorldPreset.Flattened)
        {
            var selected = ChooseFlattenedPresetBiome(biomes, profile, humidity, heat, current);
            if (selected != null)
            {
                return selected;
            }
        }

        // The first matching rule wins, so a disabled road or river is replaced before any biome
        // reduction is considered.
        if (!profile.Roads && currentId == Road)
        {
            return NaturalFallback(biomes, profile, humidity, heat);
        }

        if (!profile.Rivers && currentId == River)
        {
            return NaturalFallback(biomes, profile, humidity, heat);
        }

        // CanReduce uses detail as a scattered selector. At mountains 0.6, mountain tiles with
        // detail above 0.6 are replaced, and a lower slider replaces more of them.
        if (CanReduce(profile.Mountains, detail) && IsMountain(currentId))
        {
            return NaturalFallback(biomes, profile, humidity, heat);
        }

        if (CanReduce(profile.Forest, detail) && IsForest(currentId))
        {
            return NaturalFallback(biomes, profile, humidity, heat);
        }

        if (CanReduce(profile.Swamp, detail) && currentId == Swamp)
        {
            return NaturalFallback(biomes, profile, humidity, heat);
        }

        if (CanReduce(profile.Water, detail) && IsSoftWater(currentId))
        {
            return NaturalFallback(biomes, profile, humidity, heat);
        }

        // Desert and volcanic cores near their key centres survive reduction, within 10% and 9% of
        // Width respectively. In WaterWorld they are not protected and get water-world fallbacks.
        if (CanReduce(profile.Desert, detail) && IsDesert(currentId) && !KeepsKeyBiomeCenter(profile, profile.Desert, desertCenterTile, x, y, generator.Width * 0.10f))
        {
            return profile.Preset == Configuration.ConfigManager.WorldPreset.WaterWorld
                ? WaterWorldFallback(biomes, profile, terrain, humidity, detail)
                : NaturalFallback(biomes, profile, humidity, heat);
        }

        if (CanReduce(profile.Volcanic, detail) && IsVolcanic(currentId)
            && !KeepsKeyBiomeCenter(profile, profile.Volcanic, volcanicCenterTile, x, y, generator.Width * 0.09f))
        {
            return profile.Preset == Configuration.ConfigManager.WorldPreset.WaterWorld
                ? WaterWorldFallback(biomes, profile, terrain, humidity, detail)
                : NaturalFallback(biomes, profile, humidity, heat);
        }

        // Tiles with any id outside the CanReplaceWithExtraBiome list are never reshaped beyond
        // this point. That includes roads, rivers, beaches, ocean, flat and volcanic centre tiles.
        if (!CanReplaceWithExtraBiome(currentId))
        {
            return current;
        }

        // These five scores feed only ChooseExtraBiome; the preset rule receives the raw inputs
        // instead.
        var mountainScore = terrain * 0.62f + detail * 0.28f + inland * 0.12f - (1f - centerDistance) * 0.18f;
        var waterScore = (1f - terrain) * 0.60f + humidity * 0.32f + detail * 0.08f - centerDistance * 0.08f;
        var desertScore = heat * 0.68f + (1f - humidity) * 0.32f + centerDistance * 0.06f;
        var swampScore = humidity * 0.70f + (1f - terrain) * 0.22f + detail * 0.08f;
        var forestScore = humidity * 0.55f + detail * 0.25f + terrain * 0.2f;
        // Any non-null preset result ends the decision, including current itself.
        var presetBiome = ChoosePresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current);
        if (presetBiome != null)
        {
            return presetBiome;
        }

        // A null from ChooseExtraBiome means no candidate won, so the tile stays as it is.
        return ChooseExtraBiome(generator, biomes, profile, influence, x, y, index, terrain, humidity, detail, fine, heat,
            mountainScore, waterScore, desertScore, swampScore, forestScore, current) ?? current;
    }

    /// <summary>
    /// Each candidate that passes its own gate competes through TryInfluencedCandidate, and the
    /// highest weighted score wins. Ties keep the earlier candidate, so the order mountains, water,
    /// swamp, desert, volcano, tendril, forest settles ties. Every candidate needs influence above
    /// zero, so a biome only spreads where its influence map reaches.
    /// </summary>
    private static BiomeData ChooseExtraBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, BiomeInfluenceMaps influence,
        int x, int y, int index, float terrain, float humidity, float detail, float fine, float heat,
        float mountainScore, float waterScore, float desertScore, float swampScore, float forestScore, BiomeData current)
    {
        BiomeData best = null;
        var bestScore = 0f;
        var mountainPass = MountainPassScore(generator, x, y, detail, humidity, heat);
        // A shared jitter of up to about ±0.115 from detail and fine noise is added to every
        // candidate so biome borders come out ragged.
        var mountainVariance = (detail - 0.5f) * 0.13f + (fine - 0.5f) * 0.10f;
        // Mountains may grow only clear of pass lines.
        if (mountainPass > 0.105f)
        {
            TryInfluencedCandidate(profile.Mountains, influence.MountainsAt(index), mountainScore + mountainVariance, 1.06f, biomes.Mountains, ref best, ref bestScore);
        }

        // Water spreads onto lower ground or onto existing water. Lakes need high detail and low
        // terrain. Ground below 0.42 gets +0.04 and higher ground loses 0.08.
        if (terrain < 0.64f || IsSoftWater(current.Id))
        {
            var water = detail > 0.66f && terrain < 0.42f ? biomes.Lake : biomes.LakeSmall;
            TryInfluencedCandidate(profile.Water, influence.WaterAt(index), waterScore + mountainVariance + (terrain < 0.42f ? 0.04f : -0.08f), 0.86f, water, ref best, ref bestScore);
        }

        if (humidity > 0.58f && terrain < 0.72f)
        {
            TryInfluencedCandidate(profile.Swamp, influence.SwampAt(index), swampScore + mountainVariance + (humidity - 0.58f) * 0.15f - heat * 0.06f, 0.82f, biomes.Swamp, ref best, ref bestScore);
        }

        // Desert is considered when desert is above 1.5, on harder tiles, or on very hot, dry
        // ground. Only hot, dry tiles get full desert; the rest get dry plains.
        if (profile.Desert > 1.5f || generator.Difficulty[index] > 1.25f || (heat > 0.72f && humidity < 0.28f))
        {
            var desert = humidity < 0.32f && heat > 0.58f ? biomes.Desert : biomes.DryPlains;
            TryInfluencedCandidate(profile.Desert, influence.DesertAt(index), desertScore + mountainVariance + (humidity < 0.34f ? 0.05f : -0.05f), 1.00f, desert, ref best, ref bestScore);
        }

        var volcanoScore = VolcanicScore(generator, x, y, terrain, heat);
        var tendrilScore = VolcanicTendrilScore(generator, x, y, detail, heat);
        var volcanoInfluence = Math.Max(influence.VolcanicAt(index), influence.VolcanicAt(index) * volcanoScore);
        if (volcanoScore > 0.16f && volcanoInfluence > 0f)
        {
            // Strong influence makes volcano body, core or edge by distance to the centre; weaker
            // influence gives the edge.
            var volcano = volcanoInfluence > 0.58f ? ChooseVolcanicBodyBiome(generator, biomes, profile, x, y) : biomes.VolcanicEdge;
            TryInfluencedCandidate(profile.Volcanic, volcanoInfluence, volcanoScore + mountainVariance + detail * 0.10f + heat * 0.08f, 1.42f, volcano, ref best, ref bestScore);
        }

        if (tendrilScore > 0.08f && volcanoInfluence > 0f)
        {
            var tendril = ChooseVolcanicTendrilBiome(biomes, current);
            TryInfluencedCandidate(profile.Volcanic, volcanoInfluence, tendrilScore + mountainVariance + volcanoScore * 0.16f + heat * 0.04f, 1.12f, tendril, ref best, ref bestScore);
        }

        var forestInfluence = influence.ForestAt(index);
        if (forestInfluence > 0f && humidity > 0.58f && mountainPass > 0.055f)
        {
            var forest = ChooseForestExpansionBiome(biomes, profile, current, forestInfluence, humidity, detail, mountainPass);
            // Forest loses score within 0.12 of a pass. Example: pass 0.08 costs 0.04 × 1.8 =
            // 0.072.
            var forestPassPenalty = mountainPass < 0.12f ? (0.12f - mountainPass) * 1.8f : 0f;
            TryInfluencedCandidate(
                profile.Forest,
                forestInfluence * 0.72f,
                forestScore + mountainVariance + (humidity > 0.62f ? 0.02f : -0.10f) - forestPassPenalty,
                0.78f,
                forest,
                ref best,
                ref bestScore);
        }

        return best;
    }

    /// <summary>
    /// Scores one candidate and replaces best only when it beats bestScore. A stronger slider
    /// lowers the threshold and raises the influence weight. The score is rescaled to 0..1 above
    /// the threshold and then multiplied by weight. Example: amount 1.5, influence 0.8 and selector
    /// 0.6 give threshold 0.41 and score 0.696 + 0.144 = 0.84. Rescaled, that is (0.84 - 0.41) /
    /// 0.59 ≈ 0.73, and × 1.06 ≈ 0.77 for mountains.
    /// </summary>
    private static void TryInfluencedCandidate(float amount, float influence, float selector, float weight, BiomeData biome, ref BiomeData best, ref float bestScore)
    {
        if (amount <= 1.02f || influence <= 0f)
        {
            return;
        }

        var strength = Clamp01(amount - 1f);
        var threshold = 0.58f - strength * 0.34f;
        var score = influence * (0.78f + strength * 0.18f) + selector * 0.24f;
        if (score <= threshold)
        {
            return;
        }

        score = (score - threshold) / Math.Max(0.001f, 1f - threshold);
        score *= weight;
        if (score <= bestScore)
        {
            return;
        }

        best = biome;
        bestScore = score;
    }

    /// <summary>
    /// Routes the tile to its preset rule. Null means the preset has no opinion, so a preset not
    /// listed never changes a tile here.
    /// </summary>
    private static BiomeData ChoosePresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        return profile.Preset switch
        {
            Configuration.ConfigManager.WorldPreset.Balanced => ChooseBalancedPresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current),
            Configuration.ConfigManager.WorldPreset.Superflat => ChooseSuperflatPresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current),
            Configuration.ConfigManager.WorldPreset.Flattened => ChooseFlattenedPresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current),
            Configuration.ConfigManager.WorldPreset.Mountainous => ChooseMountainousPresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current),
            Configuration.ConfigManager.WorldPreset.WaterWorld => ChooseWaterWorldPresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current),
            Configuration.ConfigManager.WorldPreset.Drylands => ChooseDrylandsPresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current),
            Configuration.ConfigManager.WorldPreset.Volcanic => ChooseVolcanicPresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current),
            Configuration.ConfigManager.WorldPreset.Forest => ChooseForestPresetBiome(generator, biomes, profile, x, y, index, terrain, humidity, detail, fine, heat, centerDistance, inland, current),
            _ => null
        };
    }

    /// <summary>
    /// Writes the new biome and derives the rest. Difficulty is raised to a floor for harsh biomes:
    /// mountains 3.5, desert 3 and volcanic 5. It is capped for water at 1.5 and swamp at 4.5, and
    /// Flattened caps every tile at 5.5. Terrain is kept except on volcanic tendrils, where
    /// VolcanicTendrilTerrain replaces it, and the greyscale terrain colour is rebuilt from the
    /// result.
    /// </summary>
    private static void SetPostBiome(WorldGenerator generator, int index, BiomeData biome, WorldwrightProfile profile, NoisePack noise, int x, int y)
    {
        generator.Biomes[index] = biome;
        generator.Colors[index] = biome.Color;
        // Terrain and humidity come from the generator, not from this pass's noise. Humidity is
        // written back unchanged.
        var terrain = generator.TerrainValues[index];
        var humidity = generator.HumidityValues[index];
        var detail = Normalized(noise.Detail[index]);
        var heat = Normalized(noise.Heat[index]);
        switch (biome.Id)
        {
            case Mountains:
                generator.Difficulty[index] = Math.Max(generator.Difficulty[index], 3.5f);
                break;
            case Desert:
            case DesertEdge:
                generator.Difficulty[index] = Math.Max(generator.Difficulty[index], 3f);
                break;
            case Volcanic:
            case VolcanicEdge:
            case VolcanicCenter:
                generator.Difficulty[index] = Math.Max(generator.Difficulty[index], 5f);
                break;
            case VolcanicTendril:
            case VolcanicTendrilDesert:
            case VolcanicTendrilVolcano:
                generator.Difficulty[index] = Math.Max(generator.Difficulty[index], 5f);
                terrain = VolcanicTendrilTerrain(generator, x, y, detail, heat);
                break;
            case LakeIsland:
            case Lake:
            case LakeSmall:
            case River:
                generator.Difficulty[index] = Math.Min(generator.Difficulty[index], 1.5f);
                break;
            case Swamp:
                generator.Difficulty[index] = Math.Min(generator.Difficulty[index], 4.5f);
                break;
        }

        if (profile.Preset == Configuration.ConfigManager.WorldPreset.Flattened)
        {
            generator.Difficulty[index] = Math.Min(generator.Difficulty[index], 5.5f);
        }

        generator.TerrainValues[index] = terrain;
        generator.HumidityValues[index] = humidity;
        generator.Terrain[index] = new Color(terrain, terrain, terrain);
    }

    private static bool HasBaseMap(WorldGenerator generator)
    {
        var area = generator.Width * generator.Height;
        return generator.Width > 0
            && generator.Height > 0
            && generator.Biomes != null
            && generator.Biomes.Length == area
            && generator.Difficulty != null
            && generator.Difficulty.Length == area
            && generator.Colors != null
            && generator.Colors.Length == area;
    }

    /// <summary>
    /// Setting a centre to default marks it absent for IsNearPoint, VolcanicScore,
    /// VolcanicTendrilScore and VolcanoDistance01.
    /// </summary>
    private static void ClearDisabledKeyPoints(WorldGenerator generator, WorldwrightProfile profile)
    {
        if (IsDisabled(profile.Desert))
        {
            generator.DesertCenterTile = default;
            generator.RoadHitDesertWallPoint = default;
        }

        if (IsDisabled(profile.Volcanic))
        {
            generator.VolcanoCenterTile = default;
        }
    }

    /// <summary>
    /// A disabled biome is always removed. A slider below 0.98 removes tiles whose selector exceeds
    /// it, and 0.98 or above removes nothing.
    /// </summary>
    private static bool CanReduce(float amount, float selector)
    {
        return IsDisabled(amount) || (amount < 0.98f && selector > amount);
    }

    /// <summary>
    /// A slider at or below 1.02 never adds. Above that, the selector must exceed 1 - (amount - 1)
    /// × maxCoverage. Example: amount 2 with coverage 0.5 gives 0.5. Amount 3 with coverage 0.6
    /// gives -0.2, so every tile passes, because nothing caps the amount here.
    /// </summary>
    private static bool CanAdd(float amount, float maxCoverage, float selector)
    {
        if (amount <= 1.02f)
        {
            return false;
        }

        return selector > 1f - (amount - 1f) * maxCoverage;
    }

    private static BiomeData ChooseVolcanicTendrilBiome(Biomes biomes, BiomeData current)
    {
        if (IsVolcanic(current.Id))
        {
            return biomes.VolcanicTendrilVolcano;
        }

        return IsDesert(current.Id) ? biomes.VolcanicTendrilDesert : biomes.VolcanicTendril;
    }

    /// <summary>
    /// Chooses the core within VolcanicCoreRadius of the centre, measured as a fraction of Width,
    /// and the edge beyond it. Without a centre the distance is float.MaxValue, so the edge is
    /// always chosen.
    /// </summary>
    private static BiomeData ChooseVolcanicBodyBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y)
    {
        var coreRadius = VolcanicCoreRadius(profile);
        return VolcanoDistance01(generator, x, y) <= coreRadius ? biomes.Volcanic : biomes.VolcanicEdge;
    }

    /// <summary>
    /// Example: volcanic 1.5 outside the Volcanic preset gives 0.115 + 0.5 × 0.015 = 0.1225.
    /// </summary>
    private static float VolcanicCoreRadius(WorldwrightProfile profile)
    {
        var strength = profile.Preset == Configuration.ConfigManager.WorldPreset.Volcanic ? 0.14f : 0.115f;
        return strength + Clamp01(profile.Volcanic - 1f) * 0.015f;
    }

    private static float VolcanoDistance01(WorldGenerator generator, int x, int y)
    {
        if (generator.VolcanoCenterTile == default)
        {
            return float.MaxValue;
        }

        return Vector2.Distance(generator.VolcanoCenterTile, new Vector2(x, y)) / Math.Max(1f, generator.Width);
    }

    /// <summary>
    /// Yields values from about -9.92 to -9.54, lower where the tendril is stronger.
    /// </summary>
    private static float VolcanicTendrilTerrain(WorldGenerator generator, int x, int y, float detail, float heat)
    {
        var tendrilScore = VolcanicTendrilScore(generator, x, y, detail, heat);
        return -10f + Math.Clamp(0.08f + (1f - tendrilScore) * 0.38f, 0.06f, 0.46f);
    }

    private static bool IsDisabled(float amount) => amount <= 0.001f;

    /// <summary>
    /// True only for Balanced with every slider at 1 and both rivers and roads on; such a map is
    /// left as generated.
    /// </summary>
    private static bool IsVanillaEquivalent(WorldwrightProfile profile)
    {
        return profile.Preset == Configuration.ConfigManager.WorldPreset.Balanced
               && Approximately(profile.BiomeScale, 1f)
               && Approximately(profile.Water, 1f)
               && Approximately(profile.Mountains, 1f)
               && Approximately(profile.Forest, 1f)
               && Approximately(profile.Desert, 1f)
               && Approximately(profile.Volcanic, 1f)
               && Approximately(profile.Swamp, 1f)
               && profile.Rivers
               && profile.Roads;
    }

    private static bool Approximately(float left, float right) => Math.Abs(left - right) < 0.001f;

    private static bool CanReplaceWithExtraBiome(string id)
    {
        return id == Plains || id == DryPlains || id == ForestLight || id == Forest || id == ForestDeep || id == Mountains
               || id == Desert || id == DesertEdge || id == Swamp || id == Lake || id == LakeSmall || id == LakeIsland || id == Volcanic || id == VolcanicEdge
               || id == VolcanicTendril || id == VolcanicTendrilDesert || id == VolcanicTendrilVolcano;
    }

    private static BiomeData ChooseBalancedPresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        // No separate normal preset: keep the existing generated biome unless the single slider for that biome is changed.
        return null;
    }
}
