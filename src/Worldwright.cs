using HarmonyLib;
using BepInEx;
using BepInEx.Logging;
using BepInEx.NET.Common;
using Worldwright.Configuration;

namespace Worldwright;

[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
[BepInDependency("IxtaVex.Romestead.ModSettingsMenu", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("IxtaVex.Romestead.LocalizationAPI", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Worldwright : BasePlugin
{
    private Harmony? _harmony;

    /// <summary>
    /// Singleton instance of the plugin
    /// </summary>
    public static Worldwright Instance { get; private set; } = null!;

    /// <summary>
    /// Logger instance for the mod
    /// </summary>
    internal static ManualLogSource Logger { get; private set; } = null!;

    /// <summary>
    /// Called when the plugin is loaded by BepInEx
    /// </summary>
    public override void Load()
    {
        // Store singleton and logger for easy access
        Instance = this;
        Logger = Log;

        // Any failure during setup is logged rather than thrown, so a broken config or patch
        // leaves the game running without the mod.
        try
        {
            Logger.LogInfo($"=============================================");
            Logger.LogInfo($"{PluginInfo.PLUGIN_NAME} initializing...");
            Logger.LogInfo($"Author: {PluginInfo.PLUGIN_AUTHOR}({PluginInfo.PLUGIN_AUTHOR_URL})");

            // Load localization and config
            I18n.L.RegisterJson(Path.Combine(Paths.PluginPath, PluginInfo.PLUGIN_NAME, "Localization.json"));
            // Config must be initialised before patching, since the patches read
            // ConfigManager.Active as soon as they run.
            ConfigManager.Init(Config);
            ModSettingsMenuRegistration.Register(Config);

            // Apply Harmony patches
            _harmony = new Harmony(PluginInfo.PLUGIN_GUID);
            // Patching comes last so no patch can fire before localization and config are ready.
            _harmony.PatchAll(System.Reflection.Assembly.GetExecutingAssembly());

            Logger.LogInfo($"{PluginInfo.PLUGIN_NAME} initialized.");
            Logger.LogInfo($"=============================================");
        }
        catch (System.Exception ex)
        {
            Logger.LogError($"{PluginInfo.PLUGIN_NAME} initialization error: {ex.Message}\n{ex.StackTrace}");
        }
    }
}
