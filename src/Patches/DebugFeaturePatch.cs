using HarmonyLib;
using Candide;
using Worldwright.Features;

namespace Worldwright.Patches;

/// <summary>Runs the map tile colour fixes and debug updates on every engine update.</summary>
[HarmonyPatch(typeof(CandideEngine), "Update")]
internal static class DebugFeatureUpdatePatch
{
    /// <summary>
    /// Runs every frame, so both calls are repeated on each engine update.
    /// </summary>
    private static void Postfix()
    {
        MapTileColorFixes.Apply();
        WorldwrightDebug.Update();
    }
}

[HarmonyPatch(typeof(Candide.Entities.PlayerState.PlayerStateHelper), "UpdateMovement")]
internal static class PlayerStateHelperPatch
{
    /// <summary>
    /// Lets the debug feature scale the walk speed before movement uses it.
    /// </summary>
    private static void Prefix(ref float scale) => scale = WorldwrightDebug.ApplyWalkSpeed(scale);
}

/// <summary>Applies map tile colour fixes after base-game shared data has been prepared.</summary>
[HarmonyPatch(typeof(Shared.Data.SharedDataSetup), "Setup")]
internal static class MapTileColorFixPatch
{
    /// <summary>
    /// Applied again after shared data setup so that tile colours are corrected once base data
    /// exists.
    /// </summary>
    private static void Postfix() => MapTileColorFixes.Apply();
}

[HarmonyPatch(typeof(Candide.World.WorldMap), "Draw")]
internal static class MinimapInfoOverlayPatch
{
    private static void Postfix(Candide.World.WorldMap __instance, Microsoft.Xna.Framework.Graphics.SpriteBatch batch, bool interior) =>
        MinimapInfoOverlay.Draw(__instance, batch, interior);
}
