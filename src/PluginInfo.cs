/*
 * Identity and distribution constants. The GUID doubles as the settings-registry key, and several
 * of the values fill the registration options in ModSettingsMenuRegistration.
 */
namespace Worldwright;

public static class PluginInfo
{
    public const string PLUGIN_GUID = "IxtaVex.Romestead.Worldwright";
    public const string PLUGIN_NAME = "Worldwright";
    public const string PLUGIN_VERSION = "1.0.0";
    public const string PLUGIN_AUTHOR = "Placeholder Works";
    public const string PLUGIN_AUTHOR_URL = "https://steamcommunity.com/id/example-author/";
    public const int NEXUS_MODS_ID = 106;
    public const string THUNDERSTORE_TEAM = "Placeholder_Works_Romestead";
    public const string THUNDERSTORE_MOD_NAME = "Worldwright";
    public const string UPDATE_MANIFEST_URL = "https://cdn.jsdelivr.net/gh/example-author/MyMod_Version@main/Worldwright.json";
}
