/*
 * Exercises the create-world window through its UI tree. Each test starts the host and builds a
 * fresh CreateWorldWindow, then reaches its panels by reflection or by child position. It drives
 * the controls by setting their values, which in the stub UI raises the same events a click would.
 * The tests check the layout and the height change when the advanced section opens, how stored
 * slider values are snapped, that a disabled mod leaves the window as it was, and that a picked
 * preset both drives generation and is written into the save.
 */
using Candide.CandideUI;
using Candide.CandideUI.Components;
using Candide.CandideUI.Components.Buttons;
using Candide.CandideUI.Containers;
using Candide.MainMenu.Ui.Steps;
using CandideServer.Saving;
using HarmonyLib;
using Worldwright.Configuration;
using Worldwright.Features;
using Xunit;

namespace Worldwright.Tests;

public class CreateWorldWindowTests
{
    /// <summary>
    /// The menu panel is only reachable through the private field "_createMenuPanel", read with
    /// Harmony's AccessTools; if that field is renamed, every test using this helper fails.
    /// </summary>
    private static CandideVerticalStackPanel MenuPanel(CreateWorldWindow window) =>
        (CandideVerticalStackPanel)AccessTools.Field(typeof(CreateWorldWindow), "_createMenuPanel").GetValue(window);

    /// <summary>
    /// Assumes MainPanel holds exactly one grid whose second child is the advanced panel; Single()
    /// throws if MainPanel has any other number of children.
    /// </summary>
    private static CandideVerticalStackPanel AdvancedPanel(CreateWorldWindow window) =>
        (CandideVerticalStackPanel)((CandideGrid)window.MainPanel.Children.Single()).Children[1];

    [Fact]
    public void WindowShowsControlsAboveItsButtonsAndExpandsForAdvanced()
    {
        Host.Start();
        var window = new CreateWorldWindow();
        var panel = MenuPanel(window);

        Assert.Equal("Worldwright", panel.Children.OfType<CandideTextLabel>().Single(label => label.TextStyle == CandideTextStyle.Header).Text);
        Assert.Single(panel.Children.OfType<CandideValueSpinner<ConfigManager.WorldPreset>>());
        // The last two children being buttons shows that the added controls were inserted above
        // the window's own buttons.
        Assert.IsType<CandideIconLabelButton>(panel.Children[^1]);
        Assert.IsType<CandideIconLabelButton>(panel.Children[^2]);
        var advanced = AdvancedPanel(window);
        Assert.False(advanced.Visible);
        Assert.Equal(7, advanced.Children.OfType<CandideValueSpinner<float>>().Count());

        // Setting IsToggledOn raises Toggled just as a click would, which should show the advanced
        // panel and raise MaxHeight to 680.
        panel.Children.OfType<CandideCheckboxLabel>().Single().Checkbox.IsToggledOn = true;
        Assert.True(advanced.Visible);
        Assert.Equal(680, window.MaxHeight);

        // Because AddChild first detaches a child from its old parent, seeing the menu panel back
        // under MainPanel as its only child means the grid wrapper was removed; MaxHeight also
        // drops back to 520.
        window.ShowGeneratingUi();
        Assert.Same(window.MainPanel, panel.Parent);
        Assert.Single(window.MainPanel.Children);
        Assert.Equal(520, window.MaxHeight);
    }

    [Fact]
    public void SlidersSnapStoredValuesToTheirSteps()
    {
        Host.Start();
        // These values fall between slider steps. BiomeScale 1.9 snaps to 2.0, shown as "200%",
        // and WaterAmount 0.6 snaps to 0.5. The check on CurrentProfile shows that the snapped
        // value, not the stored one, reaches the profile.
        ConfigManager.WaterAmount.Value = 0.6f;
        ConfigManager.BiomeScale.Value = 1.9f;

        var window = new CreateWorldWindow();
        var spinners = AdvancedPanel(window).Children.OfType<CandideValueSpinner<float>>().ToList();

        Assert.Equal("200%", spinners[0].Value.Name);
        Assert.Equal(0.5f, spinners[1].Value.Value);
        Assert.Equal(0.5f, WorldwrightWorldOptions.CurrentProfile.Water);
    }

    [Fact]
    public void DisabledModLeavesTheWindowAsItIs()
    {
        Host.Start();
        // Enabled is shared static config, so it is restored in finally to keep later tests
        // running with the mod on.
        ConfigManager.Enabled.Value = false;
        try
        {
            var window = new CreateWorldWindow();

            Assert.Same(window.MainPanel, MenuPanel(window).Parent);
            // Three children is the count the window has when the mod adds nothing.
            Assert.Equal(3, MenuPanel(window).Children.Count);
        }
        finally
        {
            ConfigManager.Enabled.Value = true;
        }
    }

    [Fact]
    public void PickedPresetMakesTheWorldAndIsSavedWithIt()
    {
        Host.Start();
        var window = new CreateWorldWindow { Seed = 3, WorldSize = 120 };
        var spinner = MenuPanel(window).Children.OfType<CandideValueSpinner<ConfigManager.WorldPreset>>().Single();
        // Assigning Value raises OnValueChanged just as an arrow click would, so this acts as the
        // user's pick.
        spinner.Value = spinner.Values.Single(value => value.Value == ConfigManager.WorldPreset.Superflat);

        window.OnSaveClicked();

        Assert.True(window.Saved);
        Assert.All(window.Generator.Biomes, biome => Assert.Equal("biome:flat", biome.Id));
        var saved = GameSaveManager.LoadGameDescriptions().Single();
        // The single save must be flagged Modded and must carry the preset in its metadata, read
        // back through WorldwrightSaveMetadata.
        Assert.True(saved.Modded);
        Assert.Equal(ConfigManager.WorldPreset.Superflat, WorldwrightSaveMetadata.Load(saved).Preset);
    }
}
