// Stand-in for the game's shared data and models (the game is a host that is not rebuilt): world
// tiles and the plainest map colour table, with just the members the plug-in touches.
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Shared.Models;

namespace Shared.Models
{
    public struct WorldTile
    {
        public StructureType Structure;
        public GroundType Ground;

        public enum StructureType
        {
            None,
            Water,
            WaterRipples,
            SwampWater,
            RockWall,
            RockWallTop,
            Boulder,
            RockPillar,
            Cliff,
            Tree01a,
            Tree01b,
            Tree01c,
            TreePine01a,
            TreeThin01a,
            BushA,
            CactusA,
            CactusConnectorX,
            CactusConnectorY,
            VolcanicVent,
            VolcanicSpire,
            LavaPool,
            RockyRocksA,
            DirtDirtA,
            DeadGround,
            ExoticPlaceA
        }

        public enum GroundType
        {
            Unset,
            DirtDirt,
            RockyRocks,
            StoneRoad,
            Swamp,
            Desert,
            StandardDesert,
            OrangeDesert,
            RedDesert,
            ExoticPlace,
            VolcanicRock,
            VolcanicRockCracked,
            LavaStone01,
            LavaStone02,
            LavaStone03,
            LavaStone04
        }
    }
}

namespace Shared.Data
{
    /// <summary>Map colours by tile; a tile with no entry is not shown on the map.</summary>
    public static class SharedData
    {
        public static Dictionary<WorldTile.GroundType, Color> GroundMapColors { get; } = new();
        public static Dictionary<WorldTile.StructureType, Color> StructureMapColors { get; } = new();
    }

    public static class SharedDataSetup
    {
        /// <summary>Fills the map colours of the tiles the game's own generator places.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Setup()
        {
            SharedData.GroundMapColors.Clear();
            SharedData.GroundMapColors[WorldTile.GroundType.DirtDirt] = new Color(110, 170, 70);
            SharedData.GroundMapColors[WorldTile.GroundType.RockyRocks] = new Color(130, 130, 130);
            SharedData.GroundMapColors[WorldTile.GroundType.StoneRoad] = new Color(150, 120, 90);
            SharedData.GroundMapColors[WorldTile.GroundType.Swamp] = new Color(80, 100, 60);
            SharedData.GroundMapColors[WorldTile.GroundType.StandardDesert] = new Color(230, 200, 120);
            SharedData.GroundMapColors[WorldTile.GroundType.VolcanicRock] = new Color(90, 40, 30);
            SharedData.StructureMapColors.Clear();
            SharedData.StructureMapColors[WorldTile.StructureType.Water] = new Color(50, 100, 200);
            SharedData.StructureMapColors[WorldTile.StructureType.SwampWater] = new Color(60, 90, 80);
            SharedData.StructureMapColors[WorldTile.StructureType.RockWall] = new Color(100, 100, 100);
        }
    }
}
