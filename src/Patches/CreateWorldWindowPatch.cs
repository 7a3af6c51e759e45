/*
 * Harmony patches that extend the world-creation window. The constructor postfix resets the
 * current world options. When the mod is active, it takes the save and back buttons out of the
 * create menu, wraps the menu in a two-column grid with a hidden advanced column, and adds a
 * preset spinner and advanced controls bound to a cloned profile. It then re-adds the buttons
 * after those controls. Every control change writes into the clone and publishes it through
 * WorldwrightWorldOptions.SetCurrent. Before the generating UI is shown, the layout is undone
 * using per-window state. A successful new-game save of a modded game then writes metadata holding
 * the last bound profile.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using Candide.CandideUI;
using Candide.CandideUI.Components;
using Candide.CandideUI.Components.Buttons;
using Candide.CandideUI.Containers;
using Candide.CandideUI.Input;
using BepInEx.Logging;
using Candide.MainMenu.Ui.Steps;
using Microsoft.Xna.Framework;
using Worldwright.Configuration;
using Worldwright.Features;

namespace Worldwright.Patches;

[HarmonyPatch(typeof(CreateWorldWindow), "FinishGenerating")]
internal static class CreateWorldWindowModdedPatch
{
    /// <summary>
    /// Reflection handle on the private _gameDescription field, resolved once and reused for every
    /// window.
    /// </summary>
    private static readonly System.Reflection.FieldInfo GameDescriptionField =
        AccessTools.Field(typeof(CreateWorldWindow), "_gameDescription");

    private static void Prefix(CreateWorldWindow __instance)
    {
        if (!Configuration.ConfigManager.Active)
            return;

        // The pattern match skips a null field or one holding another type, so Modded is only set
        // on a real description.
        if (GameDescriptionField.GetValue(__instance) is CandideServer.GameDescription description)
            description.Modded = true;
    }
}

[HarmonyPatch(typeof(CandideServer.Saving.GameSaveManager), "SaveNewGameToDirectory")]
internal static class GameSaveManagerSaveNewGamePatch
{
    private static void Postfix(string directoryPath, CandideServer.GameDescription gameDescription, bool __result)
    {
        // __result is the save method's return value, so metadata is written only after a
        // successful save of a description flagged Modded.
        if (!__result || !ConfigManager.Active || gameDescription == null || !gameDescription.Modded)
            return;

        WorldwrightSaveMetadata.Save(directoryPath, gameDescription, WorldwrightWorldOptions.LastBoundProfile);
    }
}

/// <summary>
/// Patch for CreateWorldWindow to add the world-generation preset and advanced controls
/// </summary>
[HarmonyPatch(typeof(CreateWorldWindow), MethodType.Constructor)]
internal static class CreateWorldWindowPatch
{
    /// <summary>
    /// The triple-underscore parameters are Harmony's injection of the private fields
    /// _createMenuPanel, _saveBtn and _backButton.
    /// </summary>
    private static void Postfix(
        CreateWorldWindow __instance,
        CandideVerticalStackPanel ____createMenuPanel,
        CandideIconLabelButton ____saveBtn,
        CandideIconLabelButton ____backButton)
    {
        // This runs before the Active check, so every new window starts from reset options even
        // when the mod is inactive.
        WorldwrightWorldOptions.ResetCurrent();
        if (!ConfigManager.Active)
            return;

        // These flags let the finally block re-add only the buttons that were actually removed.
        var removedSaveButton = false;
        var removedBackButton = false;

        try
        {
            // Removing the buttons first means re-adding them in finally places them after the new
            // controls.
            removedSaveButton = ____createMenuPanel.RemoveChild(____saveBtn);
            removedBackButton = ____createMenuPanel.RemoveChild(____backButton);
            // The wrap runs first, as an argument, so AddControls knows whether a separate
            // advanced column exists.
            AddControls(____createMenuPanel, TryWrapCreateMenuPanel(__instance, ____createMenuPanel));
        }
        catch (System.Exception ex)
        {
            // A failure is logged rather than rethrown, so the window still opens, possibly with
            // only part of the controls added.
            Worldwright.Logger.LogError($"Failed to add Worldwright create-world controls: {ex}");
        }
        finally
        {
            // The Parent check keeps a button that already has a parent from being added a second
            // time.
            if (removedSaveButton && ____saveBtn.Parent == null)
                ____createMenuPanel.AddChild(____saveBtn);
            if (removedBackButton && ____backButton.Parent == null)
                ____createMenuPanel.AddChild(____backButton);
        }
    }

    /// <summary>
    /// Per-window layout state. The weak table does not keep a window alive, and an entry exists
    /// only when the wrap actually moved the panel.
    /// </summary>
    private static readonly ConditionalWeakTable<CreateWorldWindow, LayoutState> Layouts = new();
    /// <summary>
    /// Amount choices run from 0% to 200% in 25% steps.
    /// </summary>
    private static readonly float[] AmountValues = [0f, 0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f];
    /// <summary>
    /// Biome scale choices run from 50% to 200% in 25% steps.
    /// </summary>
    private static readonly float[] ScaleValues = [0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f];
    private const string ClickSound = "event:/interface/main menu/ui_mainmenu_click";
    private const int AdvancedPanelWidth = 260;
    /// <summary>
    /// Window max height while the advanced column is shown. Collapsing restores the captured
    /// original.
    /// </summary>
    private const int ExpandedWindowMaxHeight = 680;

    // Put the create-menu panel back into its original place in the window.
    internal static void RestoreCreateMenuPanel(CreateWorldWindow window, CandideVerticalStackPanel panel)
    {
        // No entry means the panel was never wrapped or was already restored, so there is nothing
        // to undo.
        if (!Layouts.TryGetValue(window, out var state))
            return;

        // Collapsing first puts the window width and max height back to the values captured before
        // wrapping.
        SetAdvancedExpanded(state, false);

        if (state.Layout.Parent == window.MainPanel)
            window.MainPanel.RemoveChild(state.Layout);

        if (panel.Parent == state.Layout)
            state.Layout.RemoveChild(panel);

        // These are the width, margin and grid cell the panel had before TryWrapCreateMenuPanel
        // changed them.
        panel.Width = state.PanelWidth;
        panel.Margin = state.PanelMargin;
        panel.GridColumn = state.PanelGridColumn;
        panel.GridRow = state.PanelGridRow;

        if (panel.Parent != window.MainPanel)
            window.MainPanel.AddChild(panel);

        // Dropping the entry makes any later call return early, and lets a fresh wrap happen
        // again.
        Layouts.Remove(window);
    }

    /// <summary>
    /// Moves the create-menu panel into a two-column grid with the hidden advanced panel in column
    /// 1. If the panel isn't a direct child of MainPanel, nothing is moved and the state is returned
    /// unregistered, with the panel itself as the advanced panel.
    /// </summary>
    private static LayoutState TryWrapCreateMenuPanel(CreateWorldWindow window, CandideVerticalStackPanel panel)
    {
        // Returning the existing state keeps a repeated call from nesting a second grid.
        if (Layouts.TryGetValue(window, out var existing))
            return existing;

        CandideVerticalStackPanel advancedPanel = new()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            DefaultColumnProportion = Proportion.Fill,
            Width = AdvancedPanelWidth,
            Margin = new CandideThickness(16, 0, 0, 0),
            GridColumn = 1,
            Visible = false,
        };

        CandideGrid layout = new()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            DefaultColumnProportion = Proportion.Auto,
            DefaultRowProportion = Proportion.Auto,
            Margin = new CandideThickness(0, 12, 0, 0),
        };
        // Two auto-sized columns: the original menu goes in column 0 and the advanced panel in
        // column 1.
        layout.ColumnsProportions.Add(Proportion.Auto);
        layout.ColumnsProportions.Add(Proportion.Auto);

        // The state must be built while the panel still has its original width, margin, grid cell
        // and window sizes, because LayoutState captures them in its constructor.
        LayoutState state = new(window, layout, advancedPanel, panel);

        // In this fallback, the menu panel itself is the advanced panel and nothing is registered.
        // AddControls detects this through panel != advancedPanel and puts the advanced controls
        // inline.
        if (!window.MainPanel.RemoveChild(panel))
            return new LayoutState(window, layout, panel, panel);

        // The panel's own margin is cleared; the grid's 12-pixel top margin takes its place.
        panel.Margin = new CandideThickness(0);
        panel.GridColumn = 0;
        layout.AddChild(panel);
        layout.AddChild(advancedPanel);
        window.MainPanel.AddChild(layout);
        // Registration happens only after the move succeeds, so RestoreCreateMenuPanel finds state
        // only for wrapped windows.
        Layouts.Add(window, state);
        return state;
    }

    private static void AddControls(CandideVerticalStackPanel panel, LayoutState state)
    {
        // Controls edit a clone. The clone becomes the current profile only through SetCurrent
        // calls.
        var profile = WorldwrightWorldOptions.CurrentProfile.Clone();
        List<CandideUiElement> advancedControls = [];
        CandideVerticalStackPanel advancedPanel = state.AdvancedPanel;
        // False when the wrap fell back, meaning there is no separate column to show.
        var advancedAvailable = panel != advancedPanel;

        panel.AddChild(new CandideTextLabel
        {
            Text = Text("create_world.worldwright"),
            TextStyle = CandideTextStyle.Header,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new CandideThickness(0, 8, 0, 0),
        });
        panel.AddChild(Label("create_world.preset"));
        panel.AddChild(CreatePresetSpinner(profile));
        CandideCheckboxLabel advanced = new(CheckboxType.CheckBox)
        {
            Text = Text("create_world.advanced"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new CandideThickness(4, 2),
            Margin = new CandideThickness(0, 4),
        };
        panel.AddChild(advanced);

        // Each amount control first snaps its profile value to the nearest option and writes it
        // back. For example, a Water value of 0.6 becomes 0.5.
        AddAmountControl(advancedPanel, advancedControls, profile, "create_world.biome_scale", ScaleValues, profile.BiomeScale, value => profile.BiomeScale = value);
        AddAmountControl(advancedPanel, advancedControls, profile, "create_world.water", AmountValues, profile.Water, value => profile.Water = value);
        AddAmountControl(advancedPanel, advancedControls, profile, "create_world.mountains", AmountValues, profile.Mountains, value => profile.Mountains = value);
        AddAmountControl(advancedPanel, advancedControls, profile, "create_world.forest", AmountValues, profile.Forest, value => profile.Forest = value);
        AddAmountControl(advancedPanel, advancedControls, profile, "create_world.desert", AmountValues, profile.Desert, value => profile.Desert = value);
        AddAmountControl(advancedPanel, advancedControls, profile, "create_world.volcanic", AmountValues, profile.Volcanic, value => profile.Volcanic = value);
        AddAmountControl(advancedPanel, advancedControls, profile, "create_world.swamp", AmountValues, profile.Swamp, value => profile.Swamp = value);
        AddToggleControl(advancedPanel, advancedControls, profile, "create_world.rivers", profile.Rivers, value => profile.Rivers = value);
        AddToggleControl(advancedPanel, advancedControls, profile, "create_world.roads", profile.Roads, value => profile.Roads = value);

        // With a grid, the checkbox shows or hides the whole column and adjusts the window.
        // Inline, it toggles each advanced label and spinner instead.
        if (advancedAvailable)
        {
            SetAdvancedExpanded(state, false);
            advanced.Checkbox.Toggled += (_, visible) => SetAdvancedExpanded(state, visible);
        }
        else
        {
            SetVisible(advancedControls, false);
            advanced.Checkbox.Toggled += (_, visible) => SetVisible(advancedControls, visible);
        }

        // Publishes the clone, including any snapped values, before the user changes anything.
        WorldwrightWorldOptions.SetCurrent(profile);
    }

    private static void SetAdvancedExpanded(LayoutState state, bool expanded)
    {
        state.AdvancedPanel.Visible = expanded;
        // Let the original column size to its content while the advanced column is visible.
        state.Layout.Width = null;
        // Width and alignment always go back to their captured values. Only MaxHeight differs: 680
        // when expanded, the original otherwise.
        state.Layout.HorizontalAlignment = state.LayoutHorizontalAlignment;
        state.Window.Width = state.WindowWidth;
        state.Window.MaxHeight = expanded ? ExpandedWindowMaxHeight : state.WindowMaxHeight;
    }

    /// <summary>
    /// Presets appear in this fixed order. A profile preset missing from the list shows as
    /// Balanced, because Find falls back to the first entry.
    /// </summary>
    private static CandideValueSpinner<ConfigManager.WorldPreset> CreatePresetSpinner(WorldwrightProfile profile) =>
        CreateSpinner([
            Preset(ConfigManager.WorldPreset.Balanced, "preset.balanced"),
            Preset(ConfigManager.WorldPreset.Superflat, "preset.superflat"),
            Preset(ConfigManager.WorldPreset.Flattened, "preset.flattened"),
            Preset(ConfigManager.WorldPreset.Mountainous, "preset.mountainous"),
            Preset(ConfigManager.WorldPreset.WaterWorld, "preset.water_world"),
            Preset(ConfigManager.WorldPreset.Drylands, "preset.drylands"),
            Preset(ConfigManager.WorldPreset.Volcanic, "preset.volcanic"),
            Preset(ConfigManager.WorldPreset.Forest, "preset.forest"),
        ], profile.Preset, value =>
        {
            // A preset change only sets Preset and republishes the profile. The advanced spinners
            // keep their displayed values.
            profile.Preset = value;
            WorldwrightWorldOptions.SetCurrent(profile);
        });

    private static void AddAmountControl(
        CandideVerticalStackPanel panel, List<CandideUiElement> controls, WorldwrightProfile profile,
        string labelKey, float[] options, float current, System.Action<float> set)
    {
        // The snapped value is written back through set, so the profile and the spinner agree from
        // the start.
        var value = Closest(options, current);
        set(value);
        CandideTextLabel label = Label(labelKey);
        var spinner = CreateAmountSpinner(options, value, changed =>
        {
            set(changed);
            WorldwrightWorldOptions.SetCurrent(profile);
        });
        // The label and spinner are recorded together so inline mode can hide or show them as a
        // pair.
        controls.Add(label);
        controls.Add(spinner);
        panel.AddChild(label);
        panel.AddChild(spinner);
    }

    private static CandideValueSpinner<float> CreateAmountSpinner(float[] options, float current, System.Action<float> set)
    {
        // One entry per option, named as a rounded percentage, so 1.25 shows as "125%".
        ValueSpinnerValue<float>[] values = new ValueSpinnerValue<float>[options.Length];
        for (var i = 0; i < options.Length; i++)
            values[i] = new ValueSpinnerValue<float> { Name = FormatPercent(options[i]), Value = options[i] };

        return CreateSpinner(values, Closest(options, current), set);
    }

    private static void AddToggleControl(
        CandideVerticalStackPanel panel, List<CandideUiElement> controls, WorldwrightProfile profile,
        string labelKey, bool current, System.Action<bool> set)
    {
        CandideCheckboxLabel label = new(CheckboxType.CheckBox)
        {
            Text = Text(labelKey),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new CandideThickness(4, 2),
            Margin = new CandideThickness(0, 4),
        };
        // The initial state is set before the handler is attached, so any event this assignment
        // raises does not reach set.
        label.Checkbox.IsToggledOn = current;
        label.Checkbox.Toggled += (_, value) =>
        {
            set(value);
            WorldwrightWorldOptions.SetCurrent(profile);
        };
        controls.Add(label);
        panel.AddChild(label);
    }

    private static CandideValueSpinner<T> CreateSpinner<T>(ValueSpinnerValue<T>[] values, T current, System.Action<T> set)
    {
        var spinner = new CandideValueSpinner<T>(values)
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new CandideThickness(4, 2),
            Margin = new CandideThickness(0, 4),
            OnClickLeftOrRightSoundEvent = ClickSound,
            Value = Find(values, current),
        };
        // Forwards only the chosen entry's Value to the caller's setter.
        spinner.OnValueChanged += (_, value) => set(value.Value);
        return spinner;
    }

    /// <summary>
    /// Uses object.Equals, so floats must match exactly. Unmatched values fall back to the first
    /// entry, and an empty array would throw.
    /// </summary>
    private static ValueSpinnerValue<T> Find<T>(ValueSpinnerValue<T>[] values, T current)
    {
        foreach (var value in values)
            if (Equals(value.Value, current))
                return value;
        return values[0];
    }

    private static ValueSpinnerValue<ConfigManager.WorldPreset> Preset(ConfigManager.WorldPreset preset, string nameKey) =>
        new() { Name = Text(nameKey), Value = preset };

    private static CandideTextLabel Label(string key) => new()
    {
        Text = Text(key),
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = new CandideThickness(0, 4, 0, 0),
    };

    private static void SetVisible(List<CandideUiElement> elements, bool visible)
    {
        foreach (CandideUiElement element in elements)
            element.Visible = visible;
    }

    /// <summary>
    /// Nearest option by absolute difference. Ties keep the earlier option because the comparison
    /// is strict. For example, 0.375 is 0.125 from both 0.25 and 0.5, so 0.25 wins. An empty array
    /// throws.
    /// </summary>
    private static float Closest(float[] values, float current)
    {
        var result = values[0];
        var distance = System.Math.Abs(current - result);
        for (var i = 1; i < values.Length; i++)
        {
            var candidateDistance = System.Math.Abs(current - values[i]);
            if (candidateDistance < distance)
            {
                distance = candidateDistance;
                result = values[i];
            }
        }
        return result;
    }

    private static string FormatPercent(float value) => $"{MathF.Round(value * 100f)}%";
    private static string Text(string key) => I18n.L.Text(key);

    /// <summary>
    /// Captures the original layout, window and panel values at construction, so it must be created
    /// before anything is moved or resized.
    /// </summary>
    private sealed class LayoutState(
        CreateWorldWindow window, CandideGrid layout, CandideVerticalStackPanel advancedPanel,
        CandideVerticalStackPanel createMenuPanel)
    {
        public CreateWorldWindow Window { get; } = window;
        public CandideGrid Layout { get; } = layout;
        public CandideVerticalStackPanel AdvancedPanel { get; } = advancedPanel;
        public HorizontalAlignment LayoutHorizontalAlignment { get; } = layout.HorizontalAlignment;
        public int? WindowWidth { get; } = window.Width;
        public int? WindowMaxHeight { get; } = window.MaxHeight;
        public int? PanelWidth { get; } = createMenuPanel.Width;
        public CandideThickness PanelMargin { get; } = createMenuPanel.Margin;
        public int PanelGridColumn { get; } = createMenuPanel.GridColumn;
        public int PanelGridRow { get; } = createMenuPanel.GridRow;
    }
}

[HarmonyPatch(typeof(CreateWorldWindow), "ShowGeneratingUi")]
internal static class CreateWorldWindowGeneratingUiPatch
{
    /// <summary>
    /// Undoes the wrap before the generating UI appears, returning the menu panel to its original
    /// place in MainPanel.
    /// </summary>
    private static void Prefix(CreateWorldWindow __instance, CandideVerticalStackPanel ____createMenuPanel) =>
        CreateWorldWindowPatch.RestoreCreateMenuPanel(__instance, ____createMenuPanel);
}
