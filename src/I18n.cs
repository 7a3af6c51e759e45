/*
 * Exposes one shared localizer for this plugin's text lookups.
 */
using RomesteadLocalizationAPI.Api;

namespace Worldwright;

internal static class I18n
{
    public static readonly RomesteadLocalizer L =
        RomesteadLocalization.For(PluginInfo.PLUGIN_GUID);
}
