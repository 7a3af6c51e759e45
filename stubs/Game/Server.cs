// Stand-in for the game's server side (the game is a host that is not rebuilt): world state, the
// game description, saving, the world config and a plain world generator, with just the members
// the plug-in touches. Patched methods are kept out of line so Harmony patches on them run.
using System.Runtime.CompilerServices;
using System.Text.Json;
using CandideServer.Data.DataModels;
using CandideServer.Database;
using CandideServer.Game;
using CandideServer.Helpers;
using Microsoft.Xna.Framework;
using Shared.Models;

namespace CandideServer
{
    public sealed class GameDescription
    {
        public Guid GameId { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public int Seed { get; set; }
        public bool Modded { get; set; }
        public string FolderPath { get; set; }
    }

    /// <summary>The world the server holds, indexed [x, y].</summary>
    public static class ServerGameState
    {
        public static WorldTile[,] WorldTiles;
        public static string[,] BiomeIds;
        public static float[,] Difficulties;
    }
}

namespace CandideServer.Saving
{
    /// <summary>Each world is a folder under SavesDirectory holding its description as game.json.</summary>
    public static class GameSaveManager
    {
        private const string DescriptionFile = "game.json";

        public static string SavesDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "CandideSaves");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SaveNewGameToDirectory(string directoryPath, GameDescription gameDescription)
        {
            Directory.CreateDirectory(directoryPath);
            gameDescription.FolderPath = directoryPath;
            File.WriteAllText(Path.Combine(directoryPath, DescriptionFile), JsonSerializer.Serialize(gameDescription));
            return true;
        }

        public static List<GameDescription> LoadGameDescriptions()
        {
            var descriptions = new List<GameDescription>();
            if (!Directory.Exists(SavesDirectory))
                return descriptions;
            foreach (var folder in Directory.GetDirectories(SavesDirectory).Order())
            {
                var file = Path.Combine(folder, DescriptionFile);
                if (!File.Exists(file))
                    continue;
                var description = JsonSerializer.Deserialize<GameDescription>(File.ReadAllText(file));
                description.FolderPath = folder;
                descriptions.Add(description);
            }
            return descriptions;
        }
    }
}

namespace CandideServer.Game
{
    public sealed class GameConfig
    {
        public int WorldSeed { get; set; }
        public Point WorldSize { get; set; }
        public bool GenerateWorld { get; set; }
        public bool SingleBiome { get; set; }
        public string SingleBiomeId { get; set; }
    }
}

namespace CandideServer.Data.DataModels
{
    public sealed class BiomeData(string id, Color color)
    {
        public string Id { get; } = id;
        public Color Color { get; } = color;
    }
}

namespace CandideServer.Database
{
    public static class BiomeDataBase
    {
        private static readonly Dictionary<string, BiomeData> Biomes = new[]
        {
            new BiomeData("biome:plains", new Color(110, 170, 70)),
            new BiomeData("biome:plains_dry", new Color(170, 170, 90)),
            new BiomeData("biome:forest", new Color(40, 120, 40)),
            new BiomeData("biome:forest_light", new Color(70, 140, 60)),
            new BiomeData("biome:forest_deep", new Color(20, 90, 30)),
            new BiomeData("biome:desert", new Color(230, 200, 120)),
            new BiomeData("biome:desert_edge", new Color(210, 190, 120)),
            new BiomeData("biome:swamp", new Color(80, 100, 60)),
            new BiomeData("biome:volcanic", new Color(90, 40, 30)),
            new BiomeData("biome:volcanic_center", new Color(150, 30, 10)),
            new BiomeData("biome:volcanic_edge", new Color(110, 70, 60)),
            new BiomeData("biome:volcanic_tendril", new Color(120, 50, 40)),
            new BiomeData("biome:volcanic_tendril_desert", new Color(160, 90, 50)),
            new BiomeData("biome:volcanic_tendril_volcano", new Color(140, 40, 20)),
            new BiomeData("biome:mountains", new Color(130, 130, 130)),
            new BiomeData("biome:beach", new Color(240, 220, 160)),
            new BiomeData("biome:lake", new Color(50, 100, 200)),
            new BiomeData("biome:lake_small", new Color(70, 120, 210)),
            new BiomeData("biome:lake_island", new Color(90, 150, 90)),
            new BiomeData("biome:ocean", new Color(20, 50, 150)),
            new BiomeData("biome:road", new Color(150, 120, 90)),
            new BiomeData("biome:river", new Color(60, 110, 220)),
            new BiomeData("biome:flat", new Color(120, 180, 80)),
        }.ToDictionary(biome => biome.Id);

        public static BiomeData GetBiomeDataOrError(string id) =>
            Biomes.TryGetValue(id, out var biome) ? biome : throw new KeyNotFoundException($"Unknown biome {id}");
    }
}

namespace CandideServer.Helpers
{
    /// <summary>Smooth value noise in -1..1 from a hash of the lattice point and the seed.</summary>
    public sealed class NoiseHelper
    {
        public void GenUniformGrid2D(Span<float> output, int xStart, int yStart, int xSize, int ySize, float frequency, int seed)
        {
            for (var y = 0; y < ySize; y++)
                for (var x = 0; x < xSize; x++)
                    output[x + y * xSize] = Sample((xStart + x) * frequency, (yStart + y) * frequency, seed);
        }

        private static float Sample(float x, float y, int seed)
        {
            var x0 = (int)MathF.Floor(x);
            var y0 = (int)MathF.Floor(y);
            var tx = Smooth(x - x0);
            var ty = Smooth(y - y0);
            var top = MathHelper.Lerp(Lattice(x0, y0, seed), Lattice(x0 + 1, y0, seed), tx);
            var bottom = MathHelper.Lerp(Lattice(x0, y0 + 1, seed), Lattice(x0 + 1, y0 + 1, seed), tx);
            return MathHelper.Lerp(top, bottom, ty);
        }

        private static float Smooth(float t) => t * t * (3f - 2f * t);

        private static float Lattice(int x, int y, int seed)
        {
            var hash = (uint)(x * 374761393 + y * 668265263 + seed * 1274126177);
            hash = (hash ^ (hash >> 13)) * 1274126177u;
            hash ^= hash >> 16;
            return hash / (float)uint.MaxValue * 2f - 1f;
        }
    }
}

namespace CandideServer.World.Generation
{
    public static class WorldGenerationManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GameConfig CreateGameConfig(int worldSeed, int worldSize) => new()
        {
            WorldSeed = worldSeed,
            WorldSize = new Point(worldSize, worldSize),
            GenerateWorld = true
        };
    }

    /// <summary>
    /// Plain generator: a base biome map from noise around a desert and a volcano, then one tile a
    /// biome cell into ServerGameState.
    /// </summary>
    public class WorldGenerator
    {
        public Point Size;
        public int Width;
        public int Height;
        public int Seed;
        public Random Random;
        public float TileToWorldScale;
        public BiomeData[] Biomes;
        public float[] Difficulty;
        public Color[] Colors;
        public Color[] Humidity;
        public Color[] Terrain;
        public Color[] DifficultyColorMap;
        public float[] TerrainValues;
        public float[] HumidityValues;
        public float[] HumidityValues2;
        public Vector2 VolcanoCenterTile;
        public Vector2 DesertCenterTile;
        public Vector2 RoadHitDesertWallPoint;

        public void Generate(GameConfig config)
        {
            GenerateBiomes(config);
            GenerateTiles(config);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateBiomes(GameConfig config)
        {
            Size = config.WorldSize;
            Width = Size.X;
            Height = Size.Y;
            Seed = config.WorldSeed;
            Random = new Random(Seed);
            TileToWorldScale = 1f / Width;
            var area = Width * Height;
            Biomes = new BiomeData[area];
            Difficulty = new float[area];
            Colors = new Color[area];
            Humidity = new Color[area];
            Terrain = new Color[area];
            DifficultyColorMap = new Color[area];
            TerrainValues = new float[area];
            HumidityValues = new float[area];
            HumidityValues2 = new float[area];
            VolcanoCenterTile = new Vector2(Width * (0.6f + Random.NextSingle() * 0.15f), Height * (0.6f + Random.NextSingle() * 0.15f));
            DesertCenterTile = new Vector2(Width * (0.25f + Random.NextSingle() * 0.15f), Height * (0.6f + Random.NextSingle() * 0.15f));
            RoadHitDesertWallPoint = new Vector2(DesertCenterTile.X, Height / 2);

            var terrain = new float[area];
            var moisture = new float[area];
            var noise = new NoiseHelper();
            noise.GenUniformGrid2D(terrain, 0, 0, Width, Height, 8f / Width, Seed);
            noise.GenUniformGrid2D(moisture, 0, 0, Width, Height, 10f / Width, Seed ^ 0x5F3759DF);
            var center = new Vector2(Width / 2f, Height / 2f);
            for (var index = 0; index < area; index++)
            {
                var tile = new Vector2(index % Width, index / Width);
                var biome = BiomeDataBase.GetBiomeDataOrError(config.SingleBiome
                    ? config.SingleBiomeId
                    : BaseBiome(tile, terrain[index], moisture[index]));
                Biomes[index] = biome;
                Colors[index] = biome.Color;
                Difficulty[index] = Vector2.Distance(tile, center) / center.Length() * 8f;
                TerrainValues[index] = terrain[index] * 0.5f + 0.5f;
                HumidityValues[index] = moisture[index] * 0.5f + 0.5f;
                HumidityValues2[index] = HumidityValues[index];
                Terrain[index] = new Color(TerrainValues[index], TerrainValues[index], TerrainValues[index]);
                Humidity[index] = new Color(HumidityValues[index], HumidityValues[index], HumidityValues[index]);
            }
        }

        private string BaseBiome(Vector2 tile, float terrain, float moisture)
        {
            if (tile.X < 3 || tile.Y < 3 || tile.X >= Width - 3 || tile.Y >= Height - 3)
                return "biome:ocean";
            if ((int)tile.Y == Height / 2)
                return "biome:road";
            if ((int)tile.X == Width / 3)
                return "biome:river";
            var volcano = Vector2.Distance(tile, VolcanoCenterTile) / Width;
            if (volcano < 0.05f)
                return "biome:volcanic_center";
            if (volcano < 0.12f)
                return "biome:volcanic";
            if (Vector2.Distance(tile, DesertCenterTile) / Width < 0.14f)
                return "biome:desert";
            if (terrain < -0.35f)
                return "biome:lake";
            if (terrain > 0.4f)
                return "biome:mountains";
            if (moisture > 0.3f)
                return "biome:forest";
            return moisture < -0.5f ? "biome:swamp" : "biome:plains";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateTiles(GameConfig config)
        {
            var tiles = new WorldTile[Width, Height];
            var biomeIds = new string[Width, Height];
            var difficulties = new float[Width, Height];
            for (var y = 0; y < Height; y++)
            {
                for (var x = 0; x < Width; x++)
                {
                    var index = x + y * Width;
                    biomeIds[x, y] = Biomes[index].Id;
                    difficulties[x, y] = Difficulty[index];
                    tiles[x, y] = TileFor(Biomes[index].Id, Random.NextSingle());
                }
            }

            ServerGameState.WorldTiles = tiles;
            ServerGameState.BiomeIds = biomeIds;
            ServerGameState.Difficulties = difficulties;
        }

        private static WorldTile TileFor(string biome, float roll)
        {
            var structure = WorldTile.StructureType.None;
            var ground = WorldTile.GroundType.DirtDirt;
            switch (biome)
            {
                case "biome:mountains":
                    ground = WorldTile.GroundType.RockyRocks;
                    structure = roll < 0.8f ? WorldTile.StructureType.RockWall : WorldTile.StructureType.Boulder;
                    break;
                case "biome:forest" or "biome:forest_light" or "biome:forest_deep":
                    structure = roll < 0.2f ? WorldTile.StructureType.Tree01a : roll < 0.4f ? WorldTile.StructureType.Tree01b
                        : roll < 0.6f ? WorldTile.StructureType.Tree01c : WorldTile.StructureType.None;
                    break;
                case "biome:desert" or "biome:desert_edge" or "biome:beach":
                    ground = WorldTile.GroundType.StandardDesert;
                    structure = roll < 0.1f ? WorldTile.StructureType.CactusA : WorldTile.StructureType.None;
                    break;
                case "biome:swamp":
                    ground = WorldTile.GroundType.Swamp;
                    structure = roll < 0.5f ? WorldTile.StructureType.SwampWater : WorldTile.StructureType.None;
                    break;
                case "biome:lake" or "biome:lake_small" or "biome:ocean" or "biome:river":
                    structure = WorldTile.StructureType.Water;
                    break;
                case "biome:road":
                    ground = WorldTile.GroundType.StoneRoad;
                    break;
                default:
                    if (biome.StartsWith("biome:volcanic"))
                    {
                        ground = WorldTile.GroundType.VolcanicRock;
                        structure = roll < 0.1f ? WorldTile.StructureType.VolcanicVent : WorldTile.StructureType.None;
                    }
                    else if (roll < 0.05f)
                    {
                        structure = WorldTile.StructureType.BushA;
                    }
                    break;
            }

            return new WorldTile { Ground = ground, Structure = structure };
        }
    }
}
