using HarmonyLib;
using Candide.MainMenu.Ui.Steps;
using CandideServer;
using Worldwright.Configuration;
using Worldwright.Features;

namespace Worldwright.Patches;

[HarmonyPatch(typeof(WorldListEntry), MethodType.Constructor, typeof(GameDescription))]
internal static class WorldListEntryPatch
{
    /// <summary>
    /// Labels a world made with the mod with its saved settings; without readable settings it is
    /// still shown as modded.
    /// </summary>
    private static void Postfix(WorldListEntry __instance, GameDescription description)
    {
        if (!ConfigManager.Active || description == null || !description.Modded)
            return;

        var data = WorldwrightSaveMetadata.Load(description);
        __instance.TextLines.Add(WorldwrightSaveMetadata.GetListText(data));
        __instance.Tooltip.AddRange(WorldwrightSaveMetadata.BuildTooltip(data));
    }
}
