/*
 * Registers the config file with the settings menu under the plugin GUID, translating the mod name
 * and description at that moment. Register subscribes to RefreshRequested only once, guarded by
 * _subscribed. Each refresh registers again when the locale has changed since the last
 * registration or the registry no longer holds the entry.
 */
using BepInEx.Configuration;
using static Worldwright.I18n;
using ModSettingsMenu.Api;

namespace Worldwright;

internal static class ModSettingsMenuRegistration
{
    private static ConfigFile _config;
    private static string _locale;
    private static bool _subscribed;

    public static void Register(ConfigFile config)
    {
        _config = config;
        if (!_subscribed)
        {
            ModSettingsRegistry.RefreshRequested += Refresh;
            _subscribed = true;
        }

        RegisterCurrent(config);
    }

    private static void Refresh()
    {
        if (_config == null)
        {
            return;
        }

        var locale = L.CurrentLocale;
        if (_locale == locale && ModSettingsRegistry.TryGet(PluginInfo.PLUGIN_GUID, out _))
        {
            return;
        }

        RegisterCurrent(_config);
    }

    private static void RegisterCurrent(ConfigFile config)
    {
        ModSettingsRegistry.Register(
            PluginInfo.PLUGIN_GUID,
            Text("mod.name"),
            config,
            new ModSettingsModOptions
            {
                Icon = "cog",
                Version = PluginInfo.PLUGIN_VERSION,
                Author = PluginInfo.PLUGIN_AUTHOR,
                Description = Text("mod.description"),
                NexusModsId = PluginInfo.NEXUS_MODS_ID,
                UpdateManifestUrl = PluginInfo.UPDATE_MANIFEST_URL,
                ThunderstoreTeam = PluginInfo.THUNDERSTORE_TEAM,
                ThunderstoreModName = PluginInfo.THUNDERSTORE_MOD_NAME,
                Order = -80
            });
        // Recorded after registering so that Refresh compares against the locale the shown name
        // and description were translated in.
        _locale = L.CurrentLocale;
    }

    private static string Text(string key)
    {
        return L.Text(key);
    }
}
