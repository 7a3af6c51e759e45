using Candide.Graphics;
using Candide.World;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Worldwright.Configuration;

namespace Worldwright.Features;

/// <summary>
/// Writes the current world's Worldwright preset in the corner of the minimap; interiors have no
/// world map, so nothing is drawn there.
/// </summary>
internal static class MinimapInfoOverlay
{
    private static readonly Vector2 Position = new(8f, 8f);

    public static void Draw(WorldMap map, SpriteBatch batch, bool interior)
    {
        var profile = WorldwrightWorldOptions.LastBoundProfile;
        if (!ConfigManager.Active || !ConfigManager.ShowMinimapInfo.Value || interior || map == null || profile == null)
            return;

        var text = WorldwrightSaveMetadata.GetListText(new WorldwrightSaveMetadata.Data { Preset = profile.Preset });
        StyleHelper.DrawText(batch, text, Position, StyleHelper.TextYellowColor);
    }
}
