/*
 * Checks what loading the plug-in leaves in place. That covers the config file written with
 * defaults, a settings-menu registration with name and version, a Harmony postfix on the
 * create-world window's constructor, English descriptions and menu tags, and a menu refresh that
 * registers again only after a locale change.
 */
using Candide.MainMenu.Ui.Steps;
using HarmonyLib;
using ModSettingsMenu.Api;
using RomesteadLocalizationAPI.Api;
using Worldwright.Configuration;
using Xunit;

namespace Worldwright.Tests;

public class PluginTests
{
    [Fact]
    public void LoadBindsConfigRegistersWithTheMenuAndAppliesPatches()
    {
        var plugin = Host.Start();

        Assert.True(ConfigManager.Active);
        // The file is written with defaults on load, so the preset line reads Balanced.
        Assert.Contains("Preset = Balanced", File.ReadAllText(plugin.Config.ConfigFilePath));
        Assert.True(ModSettingsRegistry.TryGet(PluginInfo.PLUGIN_GUID, out var registration));
        Assert.Equal("Worldwright", registration.Name);
        Assert.Equal(PluginInfo.PLUGIN_VERSION, registration.Options.Version);
        // The empty type array selects the parameterless constructor.
        var constructor = AccessTools.Constructor(typeof(CreateWorldWindow), []);
        // Matching the owner to the plug-in GUID ignores postfixes from anything else.
        Assert.Contains(Harmony.GetPatchInfo(constructor).Postfixes, patch => patch.owner == PluginInfo.PLUGIN_GUID);
    }

    [Fact]
    public void SettingsMenuRegistersAgainOnlyWhenTheLocaleChanged()
    {
        Host.Start();
        ModSettingsRegistry.TryGet(PluginInfo.PLUGIN_GUID, out var before);

        ModSettingsRegistry.RequestRefresh();
        ModSettingsRegistry.TryGet(PluginInfo.PLUGIN_GUID, out var unchanged);
        RomesteadLocalization.CurrentLocale = "de";
        ModSettingsRegistry.TryGet(PluginInfo.PLUGIN_GUID, out var changed);
        // Restores English, since other tests assert English text.
        RomesteadLocalization.CurrentLocale = "en";

        // A refresh with the same locale keeps the same registration object, while switching to
        // "de" replaces it with a new one whose name is still Worldwright.
        Assert.Same(before, unchanged);
        Assert.NotSame(before, changed);
        Assert.Equal("Worldwright", changed.Name);
    }

    [Fact]
    public void ConfigDescriptionsAndMenuTagsAreLocalized()
    {
        var plugin = Host.Start();
        var preset = plugin.Config.Entries.Single(entry => entry.Key == "Preset");
        var walk = plugin.Config.Entries.Single(entry => entry.Key == "WalkSpeedMultiplier");

        Assert.Equal("Default world-generation preset for new worlds.", preset.Description.Description);
        // The tag's DisplayName is read by reflection and expected to be "World".
        Assert.Contains(preset.Description.Tags, tag => (string)tag.GetType().GetProperty("DisplayName")?.GetValue(tag) == "World");
        // The walk speed entry carries a hidden tag, so the menu leaves it out.
        Assert.Contains(walk.Description.Tags, tag => tag is ModSettingsTags.EntryTag { Hidden: true });
    }
}
