/*
 * Edits the placed world tiles after biomes are set. CleanUpPresetTiles works on
 * ServerGameState.WorldTiles when its size matches the generator. It strips structures of disabled
 * biomes, connects water-world islands with roads and opens forest paths, then runs at most one
 * preset-specific opening pass. The predicates below group structure and ground types. The
 * edge-opening helpers pick tiles beside walkable ground on seeded diagonal stripes.
 */
using System;
using Microsoft.Xna.Framework;
using CandideServer.Data.DataModels;
using CandideServer.Game;
using CandideServer.World.Generation;
using Shared.Models;

namespace Worldwright.Features;

internal static partial class WorldwrightGenerator
{
    public static void CleanUpPresetTiles(WorldGenerator generator, GameConfig config)
    {
        var profile = WorldwrightWorldOptions.Get(config).ForGeneration();
        var tiles = CandideServer.ServerGameState.WorldTiles;
        // A missing or differently sized tile grid means nothing is changed.
        if (tiles == null || tiles.GetLength(0) != generator.Width || tiles.GetLength(1) != generator.Height)
        {
            return;
        }

        CleanDisabledTiles(generator, profile, tiles);
        // This call fetches the tile grid itself and returns unless the preset is WaterWorld with
        // roads on.
        ConnectWaterWorldTiles(generator, config);
        OpenForestAccessTiles(generator, config, profile, tiles);
        // Each preset branch returns, so only one of them runs.
        if (profile.Preset == Configuration.ConfigManager.WorldPreset.Flattened)
        {
            FlattenTerrainPresetTiles(generator, tiles);
            return;
        }

        if (profile.Preset == Configuration.ConfigManager.WorldPreset.Mountainous)
        {
            OpenMountainPresetTiles(generator, config, profile, tiles);
            return;
        }

        if (profile.Preset == Configuration.ConfigManager.WorldPreset.Drylands)
        {
            OpenDrylandsPresetTiles(generator, config, profile, tiles);
            return;
        }

        if (profile.Preset == Configuration.ConfigManager.WorldPreset.Volcanic)
        {
            OpenVolcanicPresetTiles(generator, config, profile, tiles);
        }
    }

    /// <summary>
    /// Each disabled slider clears its own structures inside the border band, and several rules can
    /// hit one tile. A tile is written back only when changed, and a changed tile with unset ground
    /// gets dirt.
    /// </summary>
    private static void CleanDisabledTiles(WorldGenerator generator, WorldwrightProfile profile, WorldTile[,] tiles)
    {
        var border = VanillaBorder(generator.Width);
        for (var y = border; y < generator.Height - border; y++)
        {
            for (var x = border; x < generator.Width - border; x++)
            {
                var tile = tiles[x, y];
                var changed = false;
                if (profile.Water <= 0.001f && tile.Structure == WorldTile.StructureType.Water)
                {
                    tile.Structure = WorldTile.StructureType.None;
                    changed = true;
                }

                // Disabled swamp clears swamp water and turns swamp ground into dirt.
                if (profile.Swamp <= 0.001f && tile.Structure == WorldTile.StructureType.SwampWater)
                {
                    tile.Structure = WorldTile.StructureType.None;
                    if (tile.Ground == WorldTile.GroundType.Swamp)
                    {
                        tile.Ground = WorldTile.GroundType.DirtDirt;
                    }

                    changed = true;
                }

                if (profile.Mountains <= 0.001f && IsMountainBlockingStructure(tile.Structure))
                {
                    tile.Structure = WorldTile.StructureType.None;
                    changed = true;
                }

                if (profile.Forest <= 0.001f && IsFlattenedForestStructure(tile.Structure))
                {
                    tile.Structure = WorldTile.StructureType.None;
                    changed = true;
                }

                // Disabled desert clears cacti and turns the desert grounds into rock.
                if (profile.Desert <= 0.001f && IsDrylandsBlockingStructure(tile.Structure))
                {
                    tile.Structure = WorldTile.StructureType.None;
                    if (tile.Ground == WorldTile.GroundType.StandardDesert || tile.Ground == WorldTile.GroundType.OrangeDesert
                        || tile.Ground == WorldTile.GroundType.RedDesert || tile.Ground == WorldTile.GroundType.ExoticPlace)
                    {
                        tile.Ground = WorldTile.GroundType.RockyRocks;
                    }

                    changed = true;
                }

                // Disabled volcanic also catches volcanic ground that has no volcanic structure on
                // it.
                if (profile.Volcanic <= 0.001f && (IsVolcanicBlockingStructure(tile.Structure) || IsVolcanicGround(tile.Ground)))
                {
                    tile.Structure = WorldTile.StructureType.None;
                    if (IsVolcanicGround(tile.Ground))
                    {
                        tile.Ground = WorldTile.GroundType.RockyRocks;
                    }

                    changed = true;
                }

                if (changed)
                {
                    if (tile.Ground == WorldTile.GroundType.Unset)
                    {
                        tile.Ground = WorldTile.GroundType.DirtDirt;
                    }

                    tiles[x, y] = tile;
                }
            }
        }
    }

    /// <summary>
    /// The blocking set for Flattened: rock walls, cliffs, boulders, pillars, the three broadleaf
    /// trees, cacti, and volcanic vents and spires.
    /// </summary>
    private static bool IsFlattenedBlockingStructure(WorldTile.StructureType structure)
    {
        return structure switch
        {
            WorldTile.StructureType.RockWall
                or WorldTile.StructureType.RockWallTop
                or WorldTile.StructureType.Boulder
                or WorldTile.StructureType.Tree01a
                or WorldTile.StructureType.Tree01b
                or WorldTile.StructureType.Tree01c
                or WorldTile.StructureType.RockPillar
                or WorldTile.StructureType.CactusA
                or WorldTile.StructureType.CactusConnectorX
                or WorldTile.StructureType.VolcanicVent
                or WorldTile.StructureType.VolcanicSpire
                or WorldTile.StructureType.Cliff
                or WorldTile.StructureType.CactusConnectorY => true,
            _ => false
        };
    }

    private static bool IsFlattenedForestStructure(WorldTile.StructureType structure)
    {
        return structure == WorldTile.StructureType.Tree01a
               || structure == WorldTile.StructureType.Tree01b
               || structure == WorldTile.StructureType.Tree01c;
    }

    private static bool IsMountainBlockingStructure(WorldTile.StructureType structure)
    {
        return structure switch
        {
            WorldTile.StructureType.RockWall
                or WorldTile.StructureType.RockWallTop
                or WorldTile.StructureType.Boulder
                or WorldTile.StructureType.RockPillar
                or WorldTile.StructureType.Cliff => true,
            _ => false
        };
    }

    private static bool IsVolcanicBlockingStructure(WorldTile.StructureType structure)
    {
        return structure == WorldTile.StructureType.VolcanicVent
               || structure == WorldTile.StructureType.VolcanicSpire;
    }

    private static bool IsVolcanicGround(WorldTile.GroundType ground)
    {
        return ground == WorldTile.GroundType.VolcanicRock
               || ground == WorldTile.GroundType.VolcanicRockCracked
               || ground == WorldTile.GroundType.LavaStone01
               || ground == WorldTile.GroundType.LavaStone02
               || ground == WorldTile.GroundType.LavaStone03
               || ground == WorldTile.GroundType.LavaStone04;
    }

    private static bool IsDrylandsBlockingStructure(WorldTile.StructureType structure)
    {
        return structure == WorldTile.StructureType.CactusA
               || structure == WorldTile.StructureType.CactusConnectorX
               || structure == WorldTile.StructureType.CactusConnectorY;
    }

    /// <summary>
    /// Opens only within 0.11 of a pass. It needs two walkable side neighbours, so openings grow
    /// from existing open ground. It then keeps tiles where the seeded sine is below 0.34, roughly
    /// 22% of positions, in diagonal stripes.
    /// </summary>
    private static bool IsMountainEdgeOpening(WorldGenerator generator, WorldTile[,] tiles, int x, int y, float pass)
    {
        if (pass > 0.110f)
        {
            return false;
        }

        var walkableNeighbours = 0;
        if (IsWalkableNeighbour(tiles[x - 1, y].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x + 1, y].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x, y - 1].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x, y + 1].Structure))
        {
            walkableNeighbours++;
        }

        if (walkableNeighbours < 2)
        {
            return false;
        }

        return MathF.Abs(MathF.Sin((x * 0.061f + y * 0.047f + generator.Seed * 0.0017f) * MathF.PI)) < 0.340f;
    }

    /// <summary>
    /// Open ground and the listed ground-decoration structures count as walkable.
    /// </summary>
    private static bool IsWalkableNeighbour(WorldTile.StructureType structure)
    {
        return structure switch
        {
            WorldTile.StructureType.None
                or WorldTile.StructureType.RockyRocksA
                or WorldTile.StructureType.DirtDirtA
                or WorldTile.StructureType.DeadGround
                or WorldTile.StructureType.ExoticPlaceA => true,
            _ => false
        };
    }

    /// <summary>
    /// Works like the mountain test but without the pass limit. The 0.26 limit keeps about 17% of
    /// positions that sit beside walkable ground.
    /// </summary>
    private static bool IsLocalEdgeOpening(WorldGenerator generator, WorldTile[,] tiles, int x, int y)
    {
        var walkableNeighbours = 0;
        if (IsWalkableNeighbour(tiles[x - 1, y].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x + 1, y].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x, y - 1].Structure))
        {
            walkableNeighbours++;
        }

        if (IsWalkableNeighbour(tiles[x, y + 1].Structure))
        {
            walkableNeighbours++;
        }

        if (walkableNeighbours < 2)
        {
            return false;
        }

        return MathF.Abs(MathF.Sin((x * 0.073f + y * 0.041f + generator.Seed * 0.0011f) * MathF.PI)) < 0.260f;
    }
}
