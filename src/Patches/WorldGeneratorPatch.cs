using HarmonyLib;
using CandideServer.Game;
using CandideServer.World.Generation;
using Worldwright.Configuration;
using Worldwright.Features;

namespace Worldwright.Patches;

[HarmonyPatch(typeof(WorldGenerator), "GenerateBiomes")]
internal static class WorldGeneratorBiomesPatch
{
    /// <summary>
    /// A superflat world is built by Worldwright in place of the base generation.
    /// </summary>
    private static bool Prefix(WorldGenerator __instance, GameConfig config)
    {
        if (!ConfigManager.Active
            || WorldwrightWorldOptions.Get(config).Preset != ConfigManager.WorldPreset.Superflat)
            return true;

        WorldwrightGenerator.Generate(__instance, config);
        return false;
    }

    /// <summary>
    /// Reshapes the base biomes for the preset and sliders; it skips superflat itself.
    /// </summary>
    private static void Postfix(WorldGenerator __instance, GameConfig config)
    {
        if (!ConfigManager.Active)
            return;

        WorldwrightGenerator.ApplyVanillaPostProcess(__instance, config);
    }
}

[HarmonyPatch(typeof(WorldGenerator), "GenerateTiles")]
internal static class WorldGeneratorTilesPatch
{
    /// <summary>
    /// Cleans up and opens the tiles once they exist in ServerGameState.WorldTiles.
    /// </summary>
    private static void Postfix(WorldGenerator __instance, GameConfig config)
    {
        if (!ConfigManager.Active)
            return;

        WorldwrightGenerator.CleanUpPresetTiles(__instance, config);
    }
}
