/*
 * Builds per-biome influence maps that fade outward from existing biome tiles, and holds the
 * scoring helpers the preset passes use to decide where biomes grow, shrink or fall back.
 * BiomeInfluenceMaps.Build scans generator.Biomes once per category. It spreads a value of 255
 * outward from every matching tile, losing a fixed step per tile, so callers can read a 0..1
 * closeness value at any tile index. The free functions turn a tile position and normalized noise
 * into scores: distance to the map centre or edge, a warped blob and rays around the volcano
 * centre, and distance to the wavy pass lines that keep routes open. Throughout, a default Vector2
 * stands for an absent key point.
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
    /// <summary>
    /// Holds one byte map per biome category, indexed as x + y * Width. A null map means that
    /// slider is too low to add the biome, and it reads as zero everywhere.
    /// </summary>
    private sealed class BiomeInfluenceMaps
    {
        private readonly byte[] _water;
        private readonly byte[] _mountains;
        private readonly byte[] _forest;
        private readonly byte[] _desert;
        private readonly byte[] _volcanic;
        private readonly byte[] _swamp;

        private BiomeInfluenceMaps(byte[] water, byte[] mountains, byte[] forest, byte[] desert, byte[] volcanic, byte[] swamp)
        {
            _water = water;
            _mountains = mountains;
            _forest = forest;
            _desert = desert;
            _volcanic = volcanic;
            _swamp = swamp;
        }

        /// <summary>
        /// All six maps share one queue sized to the whole map. Each BuildMap call restarts its
        /// tail at zero, so the calls must stay sequential. The width scale and radius limits
        /// differ per category, so at the same slider forests and deserts spread farther than
        /// mountains.
        /// </summary>
        public static BiomeInfluenceMaps Build(WorldGenerator generator, WorldwrightProfile profile)
        {
            var queue = new int[generator.Width * generator.Height];
            return new BiomeInfluenceMaps(
                BuildMap(generator, profile.Water, 0.055f, 42, 220, id => IsSoftWater(id), queue),
                BuildMap(generator, profile.Mountains, 0.050f, 32, 180, id => IsMountain(id), queue),
                BuildMap(generator, profile.Forest, 0.070f, 48, 230, id => IsForest(id), queue),
                BuildMap(generator, profile.Desert, 0.075f, 48, 240, id => IsDesert(id), queue),
                BuildMap(generator, profile.Volcanic, 0.080f, 48, 240, id => IsVolcanic(id), queue),
                BuildMap(generator, profile.Swamp, 0.060f, 42, 220, id => id == Swamp, queue));
        }

        private static byte[] BuildMap(WorldGenerator generator, float amount, float widthScale, int minRadius, int maxRadius, Func<string, bool> matches, int[] queue)
        {
            // A slider at or below 1.02 adds nothing, so no map is allocated and every lookup
            // returns zero.
            if (amount <= 1.02f)
            {
                return null;
            }

            // Strength is the part of the slider above 1, capped at 1. Example: with Width 2000
            // and water at 1.5, strength is 0.5 and the radius is 2000 × 0.055 × 0.5 = 55, which
            // lies inside the clamp range 21..220.
            var strength = Clamp01(amount - 1f);
            var radius = (int)MathF.Round(Math.Clamp(generator.Width * widthScale * strength, minRadius * strength, maxRadius));
            if (radius <= 0)
            {
                return null;
            }

            // Seeding skips the border band that VanillaBorder reserves. Matching tiles start at
            // full strength 255 and enter the queue in scan order.
            var map = new byte[generator.Width * generator.Height];
            var tail = 0;
            var border = VanillaBorder(generator.Width);

            for (var y = border; y < generator.Height - border; y++)
            {
                for (var x = border; x < generator.Width - border; x++)
                {
                    var index = x + y * generator.Width;
                    var id = generator.Biomes[index]?.Id;
                    if (matches(id))
                    {
                        map[index] = 255;
                        queue[tail++] = index;
                    }
                }
            }

            // With no matching tiles the map stays all zero rather than null, which reads the same
            // through ValueAt.
            if (tail == 0)
            {
                return map;
            }

            // Each tile away from a source loses step. For radius 55, step is 255 / 55 = 4 by
            // integer division, so a value reaches zero after about 63 tiles, a little beyond the
            // radius. Radii above 255 still lose at least 1 per tile.
            var step = Math.Max(1, 255 / radius);
            // This is a breadth-first spread over four neighbours. Every seed starts at 255 and
            // the step is constant, so a tile is first reached with its highest possible value and
            // is never enqueued twice. That is why a queue of Width × Height entries can hold
            // every push.
            for (var head = 0; head < tail; head++)
            {
                var index = queue[head];
                var value = map[index];
                // A value at or below step would fall to zero or wrap around, so spreading stops
                // here.
                if (value <= step)
                {
                    continue;
                }

                var next = (byte)(value - step);
                var x = index % generator.Width;
                var y = index / generator.Width;
                TrySpread(generator, map, queue, ref tail, x - 1, y, next, border);
                TrySpread(generator, map, queue, ref tail, x + 1, y, next, border);
                TrySpread(generator, map, queue, ref tail, x, y - 1, next, border);
                TrySpread(generator, map, queue, ref tail, x, y + 1, next, border);
            }

            return map;
        }

        /// <summary>
        /// Writes value only when it raises the tile, and never crosses into the border band, so a
        /// tile near two sources keeps the larger value.
        /// </summary>
        private static void TrySpread(WorldGenerator generator, byte[] map, int[] queue, ref int tail, int x, int y, byte value, int border)
        {
            if (x < border || y < border || x >= generator.Width - border || y >= generator.Height - border)
            {
                return;
            }

            var index = x + y * generator.Width;
            if (value <= map[index])
            {
                return;
            }

            map[index] = value;
            queue[tail++] = index;
        }

        public float WaterAt(int index) => ValueAt(_water, index);
        public float MountainsAt(int index) => ValueAt(_mountains, index);
        public float ForestAt(int index) => ValueAt(_forest, index);
        public float DesertAt(int index) => ValueAt(_desert, index);
        public float VolcanicAt(int index) => ValueAt(_volcanic, index);
        public float SwampAt(int index) => ValueAt(_swamp, index);

        /// <summary>
        /// Converts the byte to 0..1; an absent map gives 0.
        /// </summary>
        private static float ValueAt(byte[] map, int index) => map == null ? 0f : map[index] / 255f;
    }

    /// <summary>
    /// True when (x, y) lies within radius of point, compared by squared distance. A default point
    /// means the key point is absent and never counts as near.
    /// </summary>
    private static bool IsNearPoint(Vector2 point, int x, int y, float radius)
    {
        if (point == default)
        {
            return false;
        }

        var dx = point.X - x;
        var dy = point.Y - y;
        return dx * dx + dy * dy <= radius * radius;
    }

    private static bool IsMountain(string id) => id == WorldwrightGenerator.Mountains;

    private static bool IsForest(string id) => id == WorldwrightGenerator.Forest || id == WorldwrightGenerator.ForestDeep || id == WorldwrightGenerator.ForestLight;

    private static bool IsDesert(string id) => id == WorldwrightGenerator.Desert || id == WorldwrightGenerator.DesertEdge;

    /// <summary>
    /// Lakes of every size, island lakes and rivers count as water here. Ocean does not, so the
    /// water slider neither reduces ocean nor seeds influence from it.
    /// </summary>
    private static bool IsSoftWater(string id) => id == WorldwrightGenerator.Lake || id == WorldwrightGenerator.LakeSmall || id == WorldwrightGenerator.LakeIsland || id == WorldwrightGenerator.River;

    /// <summary>
    /// Every volcanic variant counts here, including the centre and the three tendril kinds.
    /// </summary>
    private static bool IsVolcanic(string id) => id == WorldwrightGenerator.Volcanic || id == WorldwrightGenerator.VolcanicCenter || id == WorldwrightGenerator.VolcanicEdge
        || id == WorldwrightGenerator.VolcanicTendril || id == WorldwrightGenerator.VolcanicTendrilDesert || id == WorldwrightGenerator.VolcanicTendrilVolcano;

    /// <summary>
    /// Gives 0 at the map centre and 1 at a corner, because half the diagonal is the farthest any
    /// tile can be from the centre.
    /// </summary>
    private static float Distance01(WorldGenerator generator, Vector2 point)
    {
        var center = new Vector2(generator.Width * 0.5f, generator.Height * 0.5f);
        var maxDistance = MathF.Sqrt(generator.Width * generator.Width + generator.Height * generator.Height) * 0.5f;
        return Clamp01(Vector2.Distance(point, center) / maxDistance);
    }

    /// <summary>
    /// Gives 0 inside the border band and rises to 1 over 16% of Width. Example: Width 1000 gives
    /// border 30 and range 160, so a tile 110 tiles from its nearest edge scores (110 - 30) / 160 =
    /// 0.5.
    /// </summary>
    private static float Inland01(WorldGenerator generator, int x, int y)
    {
        var distanceToEdge = Math.Min(Math.Min(x, generator.Width - 1 - x), Math.Min(y, generator.Height - 1 - y));
        var range = generator.Width * 0.16f;
        return Clamp01((distanceToEdge - VanillaBorder(generator.Width)) / range);
    }

    /// <summary>
    /// Scores nearness to the volcano centre on a blob whose reach is 48% of Width, warped by three
    /// seeded sine waves over angle and position. The shape term stays within ±0.215, so reach runs
    /// from about 27% to 70% of Width. Example: Width 1000, shape 0 and distance 240 give smooth
    /// 0.5 and a base of 0.45 before the small terrain and heat terms. Returns 0 when there is no
    /// volcano centre.
    /// </summary>
    private static float VolcanicScore(WorldGenerator generator, int x, int y, float terrain, float heat)
    {
        if (generator.VolcanoCenterTile == default)
        {
            return 0f;
        }

        var dx = x - generator.VolcanoCenterTile.X;
        var dy = y - generator.VolcanoCenterTile.Y;
        var distance = MathF.Sqrt(dx * dx + dy * dy);
        var angle = MathF.Atan2(dy, dx);
        var phase = generator.Seed * 0.00061f;
        var shape = MathF.Sin(angle * 5f + phase) * 0.1f
            + MathF.Sin(angle * 9f - phase * 1.7f + distance * 0.012f) * 0.075f
            + MathF.Sin((x * 0.021f + y * 0.017f + phase) * MathF.PI) * 0.04f;
        var reach = generator.Width * (0.48f + shape);
        var smooth = distance / Math.Max(1f, reach);
        return Clamp01((1f - smooth) * 0.9f + terrain * 0.07f + heat * 0.08f);
    }

    /// <summary>
    /// Scores thin rays from the volcano centre. The angle is split into 15 sectors, shifted by the
    /// seed and bent with distance, and a tile scores only when it lies within width of a sector
    /// line. The band runs from 6% to 48% of Width. radialTaper peaks at 1 at 56% of maxReach and
    /// falls to about 0.22 at both ends.
    /// </summary>
    private static float VolcanicTendrilScore(WorldGenerator generator, int x, int y, float detail, float heat)
    {
        if (generator.VolcanoCenterTile == default)
        {
            return 0f;
        }

        var dx = x - generator.VolcanoCenterTile.X;
        var dy = y - generator.VolcanoCenterTile.Y;
        var distance = MathF.Sqrt(dx * dx + dy * dy);
        var maxReach = generator.Width * 0.48f;
        if (distance < generator.Width * 0.06f || distance > maxReach)
        {
            return 0f;
        }

        var angle = MathF.Atan2(dy, dx);
        var phase = generator.Seed * 0.00073f;
        const float sectors = 15.0f;
        var cell = angle / (MathF.PI * 2f) * sectors + phase + MathF.Sin(distance * 0.018f + phase) * 0.42f;
        // This is the distance from the nearest sector line in sector units, 0..0.5. Since width
        // stays between 0.09 and 0.155, most angles score zero.
        var wrappedDistance = Math.Abs(cell - MathF.Round(cell));
        var width = 0.09f + detail * 0.065f;
        var radialTaper = 1f - Math.Abs(distance / maxReach - 0.56f) / 0.56f;
        var sectorScore = Clamp01((width - wrappedDistance) / width) * Clamp01(radialTaper);
        return sectorScore * (0.86f + heat * 0.14f);
    }

    /// <summary>
    /// Hot, dry tiles become dry plains and all others become plains.
    /// </summary>
    private static BiomeData FlatFallback(Biomes biomes, WorldwrightProfile profile, float humidity, float heat)
    {
        return heat > 0.70f && humidity < 0.40f ? biomes.DryPlains : biomes.Plains;
    }

    /// <summary>
    /// Fallback for removed biomes. Hot, dry tiles become dry plains. Very humid tiles become light
    /// forest unless forests are disabled. Everything else becomes plains.
    /// </summary>
    private static BiomeData NaturalFallback(Biomes biomes, WorldwrightProfile profile, float humidity, float heat)
    {
        if (heat > 0.68f && humidity < 0.42f)
        {
            return biomes.DryPlains;
        }

        if (profile.Forest > 0.001f && humidity > 0.72f)
        {
            return biomes.ForestLight;
        }

        return biomes.Plains;
    }

    /// <summary>
    /// Water-world fallback for removed desert and volcanic tiles. It gives swamp only when swamps
    /// are enabled and the tile is humid, raised and detailed. High, detailed ground becomes beach.
    /// Anything else becomes a lake sized by detail.
    /// </summary>
    private static BiomeData WaterWorldFallback(Biomes biomes, WorldwrightProfile profile, float terrain, float humidity, float detail)
    {
        if (profile.Swamp > 0.001f && humidity > 0.84f && terrain > 0.34f && detail > 0.42f)
        {
            return biomes.Swamp;
        }

        if (terrain > 0.62f && detail > 0.55f)
        {
            return biomes.Beach;
        }

        return detail > 0.62f ? biomes.Lake : biomes.LakeSmall;
    }

    private static BiomeData MountainValleyFallback(Biomes biomes, WorldwrightProfile profile, float humidity, float heat)
    {
        return heat > 0.66f && humidity < 0.42f ? biomes.DryPlains : biomes.Plains;
    }

    /// <summary>
    /// Returns the distance in normalized u, v space to the nearest of four seeded wavy lines: both
    /// diagonals, a line near v = 0.52 and a line near u = 0.48, each nudged by the noise values.
    /// Small results mark tiles on a pass, and callers compare against thresholds from about 0.018
    /// to 0.19. Example: the map centre, with detail and humidity at 0.5, lies within 0.025 of the
    /// first diagonal.
    /// </summary>
    private static float MountainPassScore(WorldGenerator generator, int x, int y, float detail, float humidity, float heat)
    {
        var u = x / MathF.Max(1f, generator.Width - 1f);
        var v = y / MathF.Max(1f, generator.Height - 1f);
        var phase = generator.Seed * 0.00091f;
        var tau = MathF.PI * 2f;
        var diagonalA = MathF.Abs(u - v + (detail - 0.5f) * 0.2f + MathF.Sin((u * 2.4f + phase) * tau) * 0.025f);
        var diagonalB = MathF.Abs(u + v - 1f + (humidity - 0.5f) * 0.18f + MathF.Cos((v * 2.1f + phase) * tau) * 0.025f);
        var vertical = MathF.Abs(v - (0.52f + MathF.Sin((u * 2.8f + phase) * tau) * 0.08f + (detail - 0.5f) * 0.04f));
        var horizontal = MathF.Abs(u - (0.48f + MathF.Cos((v * 2.2f + phase) * tau) * 0.08f + (heat - 0.5f) * 0.04f));

        return MathF.Min(MathF.Min(diagonalA, diagonalB), MathF.Min(vertical, horizontal));
    }

    /// <summary>
    /// Maps noise in -1..1 onto 0..1 and clamps anything outside that range.
    /// </summary>
    private static float Normalized(float value) => Math.Clamp(value * 0.5f + 0.5f, 0f, 1f);
}
