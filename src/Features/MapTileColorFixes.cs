using Shared.Data;
using Shared.Models;
using Worldwright.Configuration;

namespace Worldwright.Features;

/// <summary>
/// Gives the grounds that only the presets place the map colour of the ground they stand in for,
/// so they show on the map like it; a ground that already has a colour is left alone.
/// </summary>
internal static class MapTileColorFixes
{
    private static readonly (WorldTile.GroundType Placed, WorldTile.GroundType ShownAs)[] GroundFixes =
    [
        (WorldTile.GroundType.Desert, WorldTile.GroundType.StandardDesert),
        (WorldTile.GroundType.LavaStone02, WorldTile.GroundType.VolcanicRock)
    ];

    public static void Apply()
    {
        if (!ConfigManager.Active)
            return;

        var colors = SharedData.GroundMapColors;
        foreach (var (placed, shownAs) in GroundFixes)
        {
            if (!colors.ContainsKey(placed) && colors.TryGetValue(shownAs, out var color))
                colors[placed] = color;
        }
    }
}
