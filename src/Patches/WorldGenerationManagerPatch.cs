/*
 * When the mod is active, adjusts the game config built for a new world. A non-Balanced preset or
 * custom generation forces full world generation and turns single-biome mode off. The current
 * options are then bound to that config.
 */
using HarmonyLib;
using BepInEx.Logging;
using CandideServer.Game;
using Worldwright.Configuration;
using Worldwright.Features;

namespace Worldwright.Patches;

[HarmonyPatch(typeof(CandideServer.World.Generation.WorldGenerationManager), "CreateGameConfig")]
internal static class WorldGenerationManagerPatch
{
    private static void Postfix(GameConfig __result)
    {
        if (!ConfigManager.Active)
            return;

        WorldwrightProfile profile = WorldwrightWorldOptions.CurrentProfile.ForGeneration();
        if (profile.Preset != ConfigManager.WorldPreset.Balanced || profile.HasCustomGeneration())
        {
            __result.GenerateWorld = true;
            __result.SingleBiome = false;
            __result.SingleBiomeId = null;
        }

        WorldwrightWorldOptions.BindCurrent(__result);
    }
}
