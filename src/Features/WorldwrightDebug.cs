using Candide.World;
using Worldwright.Configuration;

namespace Worldwright.Features;

/// <summary>
/// Debug switches from the hidden config entries: reveal the whole world map and walk faster.
/// </summary>
internal static class WorldwrightDebug
{
    /// <summary>The map already revealed, so later updates skip the loop over its tiles.</summary>
    private static WorldMap _revealedMap;

    public static void Update()
    {
        var map = WorldMap.Current;
        if (!ConfigManager.Active || !ConfigManager.DebugRevealWorldMap.Value || map == null || map == _revealedMap)
            return;

        for (var y = 0; y < map.Height; y++)
            for (var x = 0; x < map.Width; x++)
                map.Reveal(x, y);
        _revealedMap = map;
    }

    public static float ApplyWalkSpeed(float scale)
    {
        if (!ConfigManager.Active || !ConfigManager.DebugFastWalk.Value)
            return scale;

        return scale * ConfigManager.DebugWalkSpeedMultiplier.Value;
    }
}
