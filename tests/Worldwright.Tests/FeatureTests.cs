/*
 * Checks the plug-in's smaller patches: walking speed, map reveal on engine update, map colours
 * for ground types the presets place, and the minimap label. Each test switches static
 * ConfigManager entries. WithModDisabled turns the master Enabled flag off around a single call
 * and restores it in finally, so a throwing call cannot leave the mod off for later tests.
 */
using Candide;
using Candide.Entities.PlayerState;
using Candide.Graphics;
using Candide.World;
using Microsoft.Xna.Framework;
using Shared.Data;
using Shared.Models;
using Worldwright.Configuration;
using Worldwright.Features;
using Xunit;

namespace Worldwright.Tests;

public class FeatureTests
{
    private static T WithModDisabled<T>(Func<T> action)
    {
        ConfigManager.Enabled.Value = false;
        try
        {
            return action();
        }
        finally
        {
            ConfigManager.Enabled.Value = true;
        }
    }

    /// <summary>
    /// Moves one step from the origin along +X with scale 1, so the X of the result is the walking
    /// speed: 4 by default, and 4 × 2.5 = 10 with fast walk on.
    /// </summary>
    private static Vector2 Step()
    {
        var scale = 1f;
        return PlayerStateHelper.UpdateMovement(Vector2.Zero, Vector2.UnitX, ref scale);
    }

    [Fact]
    public void FastWalkScalesMovementOnlyWhenSwitchedOn()
    {
        Host.Start();
        Assert.Equal(4f, Step().X);

        ConfigManager.DebugFastWalk.Value = true;
        ConfigManager.DebugWalkSpeedMultiplier.Value = 2.5f;
        Assert.Equal(10f, Step().X);
        // With the mod disabled the speed is back to 4 even though fast walk is still switched on.
        Assert.Equal(4f, WithModDisabled(() => Step().X));
    }

    [Fact]
    public void EngineUpdateRevealsTheMapWhenSwitchedOn()
    {
        Host.Start();
        // On this 4×3 map, (3, 2) is the last tile, so it is revealed only if the whole map is.
        var map = new WorldMap(new WorldTile[4, 3]);
        var engine = new CandideEngine();

        engine.Update();
        Assert.False(map.IsRevealed(3, 2));
        ConfigManager.DebugRevealWorldMap.Value = true;
        engine.Update();
        Assert.True(map.IsRevealed(3, 2));
    }

    [Fact]
    public void SharedDataSetupGivesPresetGroundsAMapColour()
    {
        Host.Start();
        // Desert and LavaStone02 have no entry in the base colour table. With the mod disabled,
        // Desert stays transparent; with it enabled, they take the colours of StandardDesert and
        // VolcanicRock.
        var tiles = new WorldTile[2, 1];
        tiles[0, 0].Ground = WorldTile.GroundType.Desert;
        tiles[1, 0].Ground = WorldTile.GroundType.LavaStone02;
        var map = new WorldMap(tiles);

        WithModDisabled(() =>
        {
            SharedDataSetup.Setup();
            return 0;
        });
        Assert.Equal(Color.Transparent, map.ColorAt(0, 0));
        SharedDataSetup.Setup();
        Assert.Equal(SharedData.GroundMapColors[WorldTile.GroundType.StandardDesert], map.ColorAt(0, 0));
        Assert.Equal(SharedData.GroundMapColors[WorldTile.GroundType.VolcanicRock], map.ColorAt(1, 0));
    }

    [Fact]
    public void MinimapShowsTheWorldPresetExceptInInteriors()
    {
        Host.Generate(ConfigManager.WorldPreset.Forest);
        var drawn = new List<string>();
        // Records every text passed to StyleHelper.TextDrawn; the handler is removed in finally so
        // other tests are not affected.
        void Record(string text, Vector2 position, Color color) => drawn.Add(text);
        StyleHelper.TextDrawn += Record;
        try
        {
            var map = new WorldMap(new WorldTile[2, 2]);
            map.Draw(null, interior: true);
            Assert.Empty(drawn);
            map.Draw(null, interior: false);
            Assert.Equal(["Modded: Forest"], drawn);
            ConfigManager.ShowMinimapInfo.Value = false;
            map.Draw(null, interior: false);
            // The count staying at one means nothing new was drawn once ShowMinimapInfo is off.
            Assert.Single(drawn);
        }
        finally
        {
            StyleHelper.TextDrawn -= Record;
        }
    }
}
