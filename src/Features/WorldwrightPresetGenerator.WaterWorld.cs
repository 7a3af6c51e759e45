/*
 * Water-world preset: turns much of the map into lakes, swamps and beaches, then joins the
 * remaining land masses with roads. Roads are built twice with the same machinery.
 * GenerateWaterWorldRoads works on generator biomes during ApplyVanillaPostProcess, and
 * ConnectWaterWorldTiles works on placed world tiles during CleanUpPresetTiles. Each finds
 * four-connected land islands by flood fill and links them starting from the largest, repeatedly
 * joining the nearest unlinked island. Every link is drawn as a bent chain of discs, and the map
 * centre is tied in last. The isLand and setRoad delegates let one algorithm run on either grid.
 */
using System;
using System.Collections.Generic;
using CandideServer.Data.DataModels;
using CandideServer.Game;
using CandideServer.World.Generation;
using Microsoft.Xna.Framework;
using Shared.Models;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    /// <summary>
    /// Applies three tiers on a water score that favours low, humid ground near the edge. The first
    /// gives lakes on low ground, the second small lakes or swamp, and the third beach or swamp on
    /// tiles that are not already water. Example: at water 1.5 the thresholds are 0.58, 0.64 and
    /// 0.71.
    /// </summary>
    private static BiomeData ChooseWaterWorldPresetBiome(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, int x, int y, int index,
        float terrain, float humidity, float detail, float fine, float heat, float centerDistance, float inland, BiomeData current)
    {
        var waterScore = (1f - terrain) * 0.46f + humidity * 0.30f + detail * 0.10f + fine * 0.08f + (1f - inland) * 0.10f - centerDistance * 0.04f;
        if (CanAdd(profile.Water, 0.84f, waterScore) && terrain < 0.48f)
        {
            return detail > 0.62f ? biomes.Lake : biomes.LakeSmall;
        }

        if (CanAdd(profile.Water, 0.72f, waterScore))
        {
            return humidity > 0.80f && terrain > 0.30f && CanAdd(profile.Swamp, 0.22f, humidity) ? biomes.Swamp : biomes.LakeSmall;
        }

        if (CanAdd(profile.Water, 0.58f, waterScore) && !IsSoftWater(current.Id))
        {
            return humidity > 0.82f && terrain > 0.38f && CanAdd(profile.Swamp, 0.18f, humidity) ? biomes.Swamp : biomes.Beach;
        }

        return null;
    }

    public static void ConnectWaterWorldTiles(WorldGenerator generator, GameConfig config)
    {
        var profile = WorldwrightWorldOptions.Get(config).ForGeneration();
        if (profile.Preset != Configuration.ConfigManager.WorldPreset.WaterWorld || !profile.Roads)
        {
            return;
        }

        var tiles = CandideServer.ServerGameState.WorldTiles;
        if (tiles == null || tiles.GetLength(0) != generator.Width || tiles.GetLength(1) != generator.Height)
        {
            return;
        }

        var biomes = Biomes.Load();
        var islands = FindTileIslands(generator, tiles);
        // The seed mask differs from the one the biome pass uses, so road bends differ between the
        // two grids.
        ConnectIslands(generator, config.WorldSeed ^ 0x02BF51A9, islands, (x, y) => IsWaterWorldTileLand(tiles[x, y]),
            (x, y) => SetWaterWorldRoadTile(generator, biomes, tiles, x, y));
    }

    /// <summary>
    /// Protects tiles within radius of a key centre from reduction. The protection does not apply
    /// in WaterWorld or when that biome is disabled.
    /// </summary>
    private static bool KeepsKeyBiomeCenter(WorldwrightProfile profile, float amount, Vector2 point, int x, int y, float radius)
    {
        return profile.Preset != Configuration.ConfigManager.WorldPreset.WaterWorld
               && !IsDisabled(amount)
               && IsNearPoint(point, x, y, radius);
    }

    private static void GenerateWaterWorldRoads(WorldGenerator generator, Biomes biomes, WorldwrightProfile profile, GameConfig config)
    {
        if (profile.Preset != Configuration.ConfigManager.WorldPreset.WaterWorld || !profile.Roads)
        {
            return;
        }

        var islands = FindBiomeIslands(generator);
        ConnectIslands(generator, config.WorldSeed ^ 0x051A7F2D, islands, (x, y) => IsWaterWorldBiomeLand(generator.Biomes[x + y * generator.Width]?.Id),
            (x, y) => SetWaterWorldRoadBiome(generator, biomes, x, y));
    }

    /// <summary>
    /// Grows a tree over island centres in the style of Prim's minimum spanning tree. Starting from
    /// the largest island, it repeatedly links the unlinked island nearest to any linked one and
    /// draws one road for that link. For each unlinked island, nearest and nearestDistance hold its
    /// closest linked island and the squared distance to it. Fewer than two islands gives no roads
    /// and no anchor link. The cost grows with the square of the island count.
    /// </summary>
    private static void ConnectIslands(WorldGenerator generator, int seed, List<Island> islands, Func<int, int, bool> isLand, Action<int, int> setRoad)
    {
        if (islands.Count < 2)
        {
            return;
        }

        // Sorting largest first makes island 0, the root, the biggest land mass.
        islands.Sort((left, right) => right.Count.CompareTo(left.Count));
        var connected = new bool[islands.Count];
        var nearest = new int[islands.Count];
        var nearestDistance = new float[islands.Count];
        connected[0] = true;

        // One Random is shared by all roads, so changing the link order changes every later road
        // shape.
        var random = new Random(seed);
        // Road radius in tiles is Width / 700 clamped to 4..7. Example: Width 3500 gives 5.
        var radius = Math.Clamp(generator.Width / 700f, 4f, 7f);
        for (var i = 1; i < islands.Count; i++)
        {
            nearest[i] = 0;
            nearestDistance[i] = Vector2.DistanceSquared(islands[0].Center, islands[i].Center);
        }

        for (var added = 1; added < islands.Count; added++)
        {
            var selected = -1;
            var selectedDistance = float.MaxValue;
            for (var i = 1; i < islands.Count; i++)
            {
                if (!connected[i] && nearestDistance[i] < selectedDistance)
                {
                    selectedDistance = nearestDistance[i];
                    selected = i;
                }
            }

            if (selected < 0)
            {
                break;
            }

            // Each end point is where the straight line between the two centres leaves its island,
            // so the road mostly crosses water.
            var start = FindIslandRoadPoint(generator, islands[nearest[selected]], islands[selected].Center, isLand);
            var end = FindIslandRoadPoint(generator, islands[selected], islands[nearest[selected]].Center, isLand);
            DrawWaterWorldRoad(generator, random, start, end, radius, setRoad);
            connected[selected] = true;

            // Updates each unlinked island's closest linked island with the one just added.
            for (var i = 1; i < islands.Count; i++)
            {
                if (connected[i])
                {
                    continue;
                }

                var distance = Vector2.DistanceSquared(islands[selected].Center, islands[i].Center);
                if (distance < nearestDistance[i])
                {
                    nearest[i] = selected;
                    nearestDistance[i] = distance;
                }
            }
        }

        ConnectWaterWorldAnchor(generator, random, islands, radius, isLand, setRoad);
    }

    /// <summary>
    /// Ties the map centre to the island whose centre lies nearest it, but only when that centre is
    /// more than four road radii away. With radius 5 that is 20 tiles.
    /// </summary>
    private static void ConnectWaterWorldAnchor(WorldGenerator generator, Random random, List<Island> islands, float radius,
        Func<int, int, bool> isLand, Action<int, int> setRoad)
    {
        var anchor = new Vector2(generator.Width * 0.5f, generator.Height * 0.5f);
        var nearest = 0;
        var nearestDistance = float.MaxValue;
        for (var i = 0; i < islands.Count; i++)
        {
            var distance = Vector2.DistanceSquared(islands[i].Center, anchor);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = i;
            }
        }

        if (nearestDistance > radius * radius * 16f)
        {
            var start = FindIslandRoadPoint(generator, islands[nearest], anchor, isLand);
            DrawWaterWorldRoad(generator, random, anchor, start, radius, setRoad);
        }
    }

    /// <summary>
    /// Finds where a road should leave island toward target. It starts at the island centre clamped
    /// inside the border, or at the island's first flooded tile when the centre is not land. It
    /// then steps one tile at a time toward target and keeps the last land tile before the first
    /// water that follows land. isLand does not check which island a tile belongs to, so touching
    /// land keeps the walk going. The walk stops at the border. The start point is returned when
    /// target is under one tile away or no land lies on the line.
    /// </summary>
    private static Vector2 FindIslandRoadPoint(WorldGenerator generator, Island island, Vector2 target, Func<int, int, bool> isLand)
    {
        var fallback = island.Center;
        var fallbackX = Math.Clamp((int)MathF.Round(fallback.X), VanillaBorder(generator.Width), generator.Width - VanillaBorder(generator.Width) - 1);
        var fallbackY = Math.Clamp((int)MathF.Round(fallback.Y), VanillaBorder(generator.Width), generator.Height - VanillaBorder(generator.Width) - 1);
        if (!isLand(fallbackX, fallbackY))
        {
            fallback = new Vector2(island.StartX, island.StartY);
        }

        var direction = target - fallback;
        var distance = direction.Length();
        if (distance < 1f)
        {
            return fallback;
        }

        var unit = direction / distance;
        var exit = fallback;
        var sawOwnTile = false;
        var border = VanillaBorder(generator.Width);
        for (var step = 0f; step <= distance; step += 1f)
        {
            var point = fallback + unit * step;
            var x = (int)MathF.Round(point.X);
            var y = (int)MathF.Round(point.Y);
            if (x < border || y < border || x >= generator.Width - border || y >= generator.Height - border)
            {
                break;
            }

            if (isLand(x, y))
            {
                exit = point;
                sawOwnTile = true;
            }
            else if (sawOwnTile)
            {
                break;
            }
        }

        return exit;
    }

    /// <summary>
    /// Flood fills every land region inside the border band. Regions smaller than
    /// WaterWorldIslandMinSize are marked visited but dropped, so they get no road.
    /// </summary>
    private static List<Island> FindBiomeIslands(WorldGenerator generator)
    {
        var islands = new List<Island>();
        var visited = new bool[generator.Width * generator.Height];
        var queue = new Queue<Point>();
        var minSize = WaterWorldIslandMinSize(generator);
        var border = VanillaBorder(generator.Width);
        for (var y = border; y < generator.Height - border; y++)
        {
            for (var x = border; x < generator.Width - border; x++)
            {
                var index = x + y * generator.Width;
                if (visited[index] || !IsWaterWorldBiomeLand(generator.Biomes[index]?.Id))
                {
                    continue;
                }

                var island = FloodBiomeIsland(generator, visited, queue, x, y);
                if (island.Count >= minSize)
                {
                    islands.Add(island);
                }
            }
        }

        return islands;
    }

    /// <summary>
    /// A breadth-first fill. Tiles are marked visited when enqueued, so none is added twice. The
    /// queue is shared between fills and cleared first.
    /// </summary>
    private static Island FloodBiomeIsland(WorldGenerator generator, bool[] visited, Queue<Point> queue, int startX, int startY)
    {
        var island = new Island();
        queue.Clear();
        queue.Enqueue(new Point(startX, startY));
        visited[startX + startY * generator.Width] = true;
        while (queue.Count > 0)
        {
            var point = queue.Dequeue();
            island.Add(point.X, point.Y);
            EnqueueBiomeIsland(generator, visited, queue, point.X - 1, point.Y);
            EnqueueBiomeIsland(generator, visited, queue, point.X + 1, point.Y);
            EnqueueBiomeIsland(generator, visited, queue, point.X, point.Y - 1);
            EnqueueBiomeIsland(generator, visited, queue, point.X, point.Y + 1);
        }

        return island;
    }

    private static void EnqueueBiomeIsland(WorldGenerator generator, bool[] visited, Queue<Point> queue, int x, int y)
    {
        var border = VanillaBorder(generator.Width);
        if (x < border || y < border || x >= generator.Width - border || y >= generator.Height - border)
        {
            return;
        }

        var index = x + y * generator.Width;
        if (visited[index] || !IsWaterWorldBiomeLand(generator.Biomes[index]?.Id))
        {
            return;
        }

        visited[index] = true;
        queue.Enqueue(new Point(x, y));
    }

    /// <summary>
    /// The same search as FindBiomeIslands, run over placed tiles with IsWaterWorldTileLand.
    /// </summary>
    private static List<Island> FindTileIslands(WorldGenerator generator, WorldTile[,] tiles)
    {
        var islands = new List<Island>();
        var visited = new bool[generator.Width * generator.Height];
        var queue = new Queue<Point>();
        var minSize = WaterWorldIslandMinSize(generator);
        var border = VanillaBorder(generator.Width);
        for (var y = border; y < generator.Height - border; y++)
        {
            for (var x = border; x < generator.Width - border; x++)
            {
                var index = x + y * generator.Width;
                if (visited[index] || !IsWaterWorldTileLand(tiles[x, y]))
                {
                    continue;
                }

                var island = FloodTileIsland(generator, tiles, visited, queue, x, y);
                if (island.Count >= minSize)
                {
                    islands.Add(island);
                }
            }
        }

        return islands;
    }

    private static Island FloodTileIsland(WorldGenerator generator, WorldTile[,] tiles, bool[] visited, Queue<Point> queue, int startX, int startY)
    {
        var island = new Island();
        queue.Clear();
        queue.Enqueue(new Point(startX, startY));
        visited[startX + startY * generator.Width] = true;
        while (queue.Count > 0)
        {
            var point = queue.Dequeue();
            island.Add(point.X, point.Y);
            EnqueueTileIsland(generator, tiles, visited, queue, point.X - 1, point.Y);
            EnqueueTileIsland(generator, tiles, visited, queue, point.X + 1, point.Y);
            EnqueueTileIsland(generator, tiles, visited, queue, point.X, point.Y - 1);
            EnqueueTileIsland(generator, tiles, visited, queue, point.X, point.Y + 1);
        }

        return island;
    }

    private static void EnqueueTileIsland(WorldGenerator generator, WorldTile[,] tiles, bool[] visited, Queue<Point> queue, int x, int y)
    {
        var border = VanillaBorder(generator.Width);
        if (x < border || y < border || x >= generator.Width - border || y >= generator.Height - border)
        {
            return;
        }

        var index = x + y * generator.Width;
        if (visited[index] || !IsWaterWorldTileLand(tiles[x, y]))
        {
            return;
        }

        visited[index] = true;
        queue.Enqueue(new Point(x, y));
    }

    /// <summary>
    /// Grows with map area. Example: 4000 × 4000 gives 32; small maps use 12 and very large ones
    /// 64.
    /// </summary>
    private static int WaterWorldIslandMinSize(WorldGenerator generator)
    {
        return Math.Clamp(generator.Width * generator.Height / 500000, 12, 64);
    }

    /// <summary>
    /// Null, lake, small lake, river and ocean ids are water; swamp, beach and island lake count as
    /// land.
    /// </summary>
    private static bool IsWaterWorldBiomeLand(string id)
    {
        return id != null && id != Lake && id != LakeSmall && id != River && id != Ocean;
    }

    /// <summary>
    /// Any structure other than water, swamp water, ripples and lava pools counts as land.
    /// </summary>
    private static bool IsWaterWorldTileLand(WorldTile tile)
    {
        return tile.Structure != WorldTile.StructureType.Water
               && tile.Structure != WorldTile.StructureType.SwampWater
               && tile.Structure != WorldTile.StructureType.WaterRipples
               && tile.Structure != WorldTile.StructureType.LavaPool;
    }

    private static void DrawWaterWorldRoad(WorldGenerator generator, Random random, Vector2 start, Vector2 end, float radius, Action<int, int> setRoad)
    {
        // Points under one tile apart draw nothing. This also keeps the normal in
        // CreateWaterWorldRoadPoints from being built from a zero-length vector.
        if (Vector2.DistanceSquared(start, end) < 1f)
        {
            return;
        }

        var points = CreateWaterWorldRoadPoints(start, end, random);
        for (var i = 1; i < points.Length; i++)
        {
            DrawWaterWorldRoadSegment(generator, points[i - 1], points[i], radius, setRoad);
        }
    }

    /// <summary>
    /// Produces four points: the two ends plus two bends at one third and two thirds of the way,
    /// pushed sideways in opposite directions, the second by 55% of the first. The offset is random
    /// within ±min(96, 18% of the length), so a 200-tile road bends up to 36 tiles.
    /// </summary>
    private static Vector2[] CreateWaterWorldRoadPoints(Vector2 start, Vector2 end, Random random)
    {
        var delta = end - start;
        var distance = Math.Max(1f, delta.Length());
        var normal = new Vector2(-delta.Y, delta.X);
        normal.Normalize();
        var side = (random.NextSingle() * 2f - 1f) * Math.Min(96f, distance * 0.18f);
        return [
            start,
            Vector2.Lerp(start, end, 0.33f) + normal * side,
            Vector2.Lerp(start, end, 0.66f) - normal * side * 0.55f,
            end
        ];
    }

    /// <summary>
    /// Stamps discs about one radius apart, with both ends included. Example: a 50-tile segment
    /// with radius 5 takes 10 steps and 11 discs, each overlapping its neighbours.
    /// </summary>
    private static void DrawWaterWorldRoadSegment(WorldGenerator generator, Vector2 start, Vector2 end, float radius, Action<int, int> setRoad)
    {
        var delta = end - start;
        var distance = Math.Max(1f, delta.Length());
        var steps = Math.Max(1, (int)(distance / Math.Max(1f, radius)));
        for (var step = 0; step <= steps; step++)
        {
            var t = step / (float)steps;
            FillWaterWorldRoadDisc(generator, Vector2.Lerp(start, end, t), radius, setRoad);
        }
    }

    /// <summary>
    /// Calls setRoad for each tile within radius of center. The bounding box is clamped to the
    /// inside of the border band.
    /// </summary>
    private static void FillWaterWorldRoadDisc(WorldGenerator generator, Vector2 center, float radius, Action<int, int> setRoad)
    {
        var border = VanillaBorder(generator.Width);
        var minX = Math.Max(border, (int)MathF.Floor(center.X - radius));
        var maxX = Math.Min(generator.Width - border - 1, (int)MathF.Ceiling(center.X + radius));
        var minY = Math.Max(border, (int)MathF.Floor(center.Y - radius));
        var maxY = Math.Min(generator.Height - border - 1, (int)MathF.Ceiling(center.Y + radius));
        var radiusSquared = radius * radius;
        for (var y = minY; y <= maxY; y++)
        {
            for (var x = minX; x <= maxX; x++)
            {
                var dx = x - center.X;
                var dy = y - center.Y;
                if (dx * dx + dy * dy <= radiusSquared)
                {
                    setRoad(x, y);
                }
            }
        }
    }

    /// <summary>
    /// Road tiles are easy ground: difficulty is capped at 1, and terrain and humidity take fixed
    /// values.
    /// </summary>
    private static void SetWaterWorldRoadBiome(WorldGenerator generator, Biomes biomes, int x, int y)
    {
        var index = x + y * generator.Width;
        generator.Biomes[index] = biomes.Road;
        generator.Colors[index] = biomes.Road.Color;
        generator.Difficulty[index] = Math.Min(generator.Difficulty[index], 1f);
        generator.TerrainValues[index] = 0.55f;
        generator.HumidityValues[index] = 0f;
        generator.HumidityValues2[index] = 0f;
        generator.Terrain[index] = new Color(0.55f, 0.55f, 0.55f);
        generator.Humidity[index] = new Color(0.5f, 0.5f, 0.5f);
    }

    /// <summary>
    /// Only structures listed in CanReplaceWithWaterWorldRoad are paved; any other structure keeps
    /// its tile. A paved tile becomes stone road with no structure. The server's biome id and
    /// difficulty grids are updated when their size matches, and so are the generator arrays.
    /// </summary>
    private static void SetWaterWorldRoadTile(WorldGenerator generator, Biomes biomes, WorldTile[,] tiles, int x, int y)
    {
        if (!CanReplaceWithWaterWorldRoad(tiles[x, y].Structure))
        {
            return;
        }

        tiles[x, y] = new WorldTile
        {
            Ground = WorldTile.GroundType.StoneRoad,
            Structure = WorldTile.StructureType.None
        };

        var biomeIds = CandideServer.ServerGameState.BiomeIds;
        if (biomeIds != null && biomeIds.GetLength(0) == generator.Width && biomeIds.GetLength(1) == generator.Height)
        {
            biomeIds[x, y] = Road;
        }

        var difficulties = CandideServer.ServerGameState.Difficulties;
        if (difficulties != null && difficulties.GetLength(0) == generator.Width && difficulties.GetLength(1) == generator.Height)
        {
            difficulties[x, y] = Math.Min(difficulties[x, y], 1f);
        }

        var index = x + y * generator.Width;
        if (generator.Biomes != null && index >= 0 && index < generator.Biomes.Length)
        {
            SetWaterWorldRoadBiome(generator, biomes, x, y);
        }
    }

    private static bool CanReplaceWithWaterWorldRoad(WorldTile.StructureType structure)
    {
        return structure switch
        {
            WorldTile.StructureType.None
                or WorldTile.StructureType.RockWall
                or WorldTile.StructureType.RockWallTop
                or WorldTile.StructureType.Water
                or WorldTile.StructureType.Boulder
                or WorldTile.StructureType.TreePine01a
                or WorldTile.StructureType.TreeThin01a
                or WorldTile.StructureType.SwampWater
                or WorldTile.StructureType.BushA
                or WorldTile.StructureType.Tree01a
                or WorldTile.StructureType.Tree01b
                or WorldTile.StructureType.Tree01c
                or WorldTile.StructureType.RockPillar
                or WorldTile.StructureType.WaterRipples
                or WorldTile.StructureType.CactusA
                or WorldTile.StructureType.CactusConnectorX
                or WorldTile.StructureType.VolcanicVent
                or WorldTile.StructureType.VolcanicSpire
                or WorldTile.StructureType.LavaPool
                or WorldTile.StructureType.Cliff
                or WorldTile.StructureType.CactusConnectorY => true,
            _ => false
        };
    }

    /// <summary>
    /// Running statistics for one flood-filled region: the tile count, coordinate sums for the mean
    /// centre, and the first tile added. The sums are long, so adding many coordinates does not
    /// overflow an int.
    /// </summary>
    private sealed class Island
    {
        public int Count;
        public long SumX;
        public long SumY;
        public int StartX;
        public int StartY;

        /// <summary>
        /// The mean tile position; an empty island gives (0, 0).
        /// </summary>
        public Vector2 Center => new Vector2((float)SumX / Math.Max(1, Count), (float)SumY / Math.Max(1, Count));

        public void Add(int x, int y)
        {
            // The first tile added is the flood start, which is always land, and
            // FindIslandRoadPoint falls back to it.
            if (Count == 0)
            {
                StartX = x;
                StartY = y;
            }

            Count++;
            SumX += x;
            SumY += y;
        }
    }
}
