/*
 * Checks how the world list shows saved worlds. Each test saves one world into the empty saves
 * folder from Host.Start, sometimes with its own worldwright.json beside it, and reads the single
 * entry the list window builds. Modded worlds with readable settings show the preset in their text
 * and a tooltip of settings. Missing, broken or incomplete metadata falls back to plain "Modded".
 * Unmodded worlds show only their name.
 */
using Candide.CandideUI.Components;
using Candide.MainMenu.Ui.Steps;
using CandideServer;
using CandideServer.Saving;
using Worldwright.Configuration;
using Worldwright.Features;
using Xunit;

namespace Worldwright.Tests;

public class WorldListTests
{
    private static GameDescription Save(bool modded, string metadata = null)
    {
        var description = new GameDescription { Name = "Saved", Modded = modded };
        // Each save sits in a folder named after its GameId.
        var folder = Path.Combine(GameSaveManager.SavesDirectory, description.GameId.ToString());
        GameSaveManager.SaveNewGameToDirectory(folder, description);
        // Saving a modded world writes the last bound settings; each test puts its own in place.
        File.Delete(Path.Combine(folder, "worldwright.json"));
        if (metadata != null)
            File.WriteAllText(Path.Combine(folder, "worldwright.json"), metadata);
        return description;
    }

    /// <summary>
    /// Single holds because Start gave an empty saves folder and each test saves once.
    /// </summary>
    private static WorldListEntry Listed() => new WorldListWindow().Entries.Single();

    [Fact]
    public void SavedPresetWorldIsListedWithItsTextAndTooltip()
    {
        Host.Start();
        var profile = WorldwrightProfile.FromConfig();
        profile.Preset = ConfigManager.WorldPreset.WaterWorld;
        profile.Rivers = false;
        var description = Save(true);
        // Metadata is written after Save removed the file, so this profile is the one the list
        // reads.
        WorldwrightSaveMetadata.Save(description.FolderPath, description, profile);

        var entry = Listed();

        Assert.Equal(["Saved", "Modded: Water World"], entry.TextLines);
        var rows = entry.Tooltip.Cast<CandideTextLabel>().Select(label => label.Text).ToList();
        Assert.Equal("Worldwright", rows[0]);
        Assert.Equal("Preset: Water World", rows[1]);
        // Rivers turned off shows as its own row.
        Assert.Contains("Rivers: Off", rows);
        Assert.Contains("Water: 100%", rows);
    }

    [Fact]
    public void TooltipHasNoValueRowsWithoutAdvancedSettings()
    {
        Host.Start();
        var description = Save(true);
        WorldwrightSaveMetadata.Save(description.FolderPath, description, WorldwrightProfile.FromConfig());

        // A profile straight from the defaults gives only the header and preset rows.
        Assert.Equal(["Worldwright", "Preset: Balanced"], Listed().Tooltip.Cast<CandideTextLabel>().Select(label => label.Text));
    }

    /// <summary>
    /// Cases are no file, malformed JSON, and JSON holding only a fixed GameId and a preset.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("{ not json")]
    [InlineData("{\"GameId\":\"11111111-1111-1111-1111-111111111111\",\"Preset\":\"Forest\"}")]
    public void ModdedWorldWithoutReadableSettingsShowsThePlainModdedText(string metadata)
    {
        Host.Start();
        Save(true, metadata);

        var entry = Listed();

        Assert.Equal(["Saved", "Modded"], entry.TextLines);
        Assert.Empty(entry.Tooltip);
    }

    [Fact]
    public void UnmoddedWorldIsListedAsItIs()
    {
        Host.Start();
        // The file is there but the world is not flagged modded, so only the name is listed.
        Save(false, "{\"Preset\":\"Forest\"}");

        Assert.Equal(["Saved"], Listed().TextLines);
    }
}
