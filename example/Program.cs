// Example host: does the loader's and the game's part and no more. It loads the plug-in through the
// BepInEx replacement, then drives the game stand-in as a player would.
// Arguments: [preset] [seed] [Label=Value ...], e.g. WaterWorld 42 Water=150% Roads=off
using BepInEx;
using Candide;
using Candide.CandideUI;
using Candide.CandideUI.Components;
using Candide.CandideUI.Containers;
using Candide.Entities.PlayerState;
using Candide.Graphics;
using Candide.MainMenu.Ui.Steps;
using Candide.World;
using CandideServer;
using CandideServer.Saving;
using Microsoft.Xna.Framework;
using ModSettingsMenu.Api;
using RomesteadLocalizationAPI.Api;
using Shared.Data;

// Everything the run writes (the saves folder and the plug-in's config) lives under example-data
// in the working directory. A later run therefore reads the config back and lists the worlds that
// earlier runs saved.
var home = Path.Combine(Environment.CurrentDirectory, "example-data");
GameSaveManager.SavesDirectory = Path.Combine(home, "saves");
// Loads the plug-in the way the loader does. Its config goes to a file named after its GUID in the
// config folder, and its Load() runs before any game object below is made.
var plugin = PluginLoader.Load(typeof(Worldwright.Worldwright), Path.Combine(home, "config"));
Console.WriteLine($"Config file: {plugin.Config.ConfigFilePath}");
SharedDataSetup.Setup();

// The second argument is the seed, parsed with int.Parse, so a non-number throws. Without it the
// seed is 1 instead of the window's tick-count seed.
var window = new CreateWorldWindow { Seed = args.Length > 1 ? int.Parse(args[1]) : 1 };
// The controls are flattened once, before any value is picked, so the indices found below refer to
// this order of leaf controls.
var controls = Flatten(window.MainPanel).ToList();
if (args.Length > 0)
{
    // The preset spinner is the only control whose first generic argument is an enum. Single
    // throws if there is none or more than one.
    var presets = controls.Single(control => control.GetType().GetGenericArguments().FirstOrDefault()?.IsEnum == true);
    // Matches the first argument against each preset's Value ignoring case; Pick throws if no
    // preset matches.
    Pick(presets, value => string.Equals(Property(value, "Value").ToString(), args[0], StringComparison.OrdinalIgnoreCase));
}

// Splitting with a count of 2 keeps any further '=' inside the value. An argument with no '='
// yields one part, so setting[1] throws.
foreach (var setting in args.Skip(2).Select(arg => arg.Split('=', 2)))
{
    // A float spinner is expected directly after its text label, so the label's index plus one is
    // the spinner. For example, Label=X finds the label "Label" and picks the spinner value named
    // X.
    var index = controls.FindIndex(control => control is CandideTextLabel label && label.Text == setting[0]);
    // Any label without such a spinner is tried as a checkbox by its text. "on" ticks it, and any
    // other value unticks it.
    if (index >= 0 && controls[index + 1] is CandideValueSpinner<float> spinner)
        Pick(spinner, value => (string)Property(value, "Name") == setting[1]);
    else if (controls.OfType<CandideCheckboxLabel>().FirstOrDefault(box => box.Text == setting[0]) is { } box)
        box.Checkbox.IsToggledOn = setting[1] == "on";
}

Console.WriteLine("Create-world window:");
// The controls are flattened again so the printout shows the values as they were set above.
foreach (var control in Flatten(window.MainPanel))
    Console.WriteLine("  " + Describe(control));

// Generates and saves the world the way the create button does; Saved reports what the save
// returned.
window.OnSaveClicked();
Console.WriteLine($"World generated and saved: {window.Saved}");

Console.WriteLine("World list:");
// Lists every world folder under saves, including those from earlier runs, since each save goes to
// a folder named by a new GameId.
foreach (var entry in new WorldListWindow().Entries)
{
    Console.WriteLine($"  {string.Join(" | ", entry.TextLines)}");
    foreach (var row in entry.Tooltip.OfType<CandideTextLabel>())
        Console.WriteLine($"    {row.Text}");
}

// Constructing the map makes it WorldMap.Current, so code that reads the current map during the
// engine update below sees this one.
var map = new WorldMap(ServerGameState.WorldTiles);
new CandideEngine().Update();
// A new map starts with no tile revealed, so any count above zero was revealed during the single
// update.
var revealed = 0;
for (var y = 0; y < map.Height; y++)
    for (var x = 0; x < map.Width; x++)
        revealed += map.IsRevealed(x, y) ? 1 : 0;
Console.WriteLine($"Engine update: {revealed} of {map.Width * map.Height} map tiles revealed");
// The scale is passed by ref, so code run during the step may change it. With a scale of 1, the
// stub moves WalkSpeed 4 along X, giving (4, 0).
var scale = 1f;
Console.WriteLine($"Movement step: {PlayerStateHelper.UpdateMovement(Vector2.Zero, Vector2.UnitX, ref scale)}");
// Subscribed before Draw so that any text drawn through StyleHelper.DrawText during the draw
// reaches the console.
StyleHelper.TextDrawn += (text, _, _) => Console.WriteLine($"Minimap text: {text}");
map.Draw(null, interior: false);

// The registration is read before and after the locale change; a different instance afterwards
// means the change registered the menu again.
ModSettingsRegistry.TryGet(Worldwright.PluginInfo.PLUGIN_GUID, out var before);
RomesteadLocalization.CurrentLocale = "de";
ModSettingsRegistry.TryGet(Worldwright.PluginInfo.PLUGIN_GUID, out var after);
Console.WriteLine($"Locale de: settings menu registered again: {!ReferenceEquals(before, after)} ({after.Name})");

// Depth-first: a container's leaves come out in child order before its next sibling, and
// containers themselves are never yielded.
static IEnumerable<CandideUiElement> Flatten(CandideContainer container)
{
    foreach (var child in container.Children)
    {
        if (child is CandideContainer inner)
            foreach (var element in Flatten(inner))
                yield return element;
        else
            yield return child;
    }
}

// Any control that is not a label, checkbox or button is treated as a spinner and shown by the
// Name of its current value, read by reflection.
static string Describe(CandideUiElement control) => control switch
{
    CandideTextLabel label => label.Text,
    CandideCheckboxLabel box => $"[{(box.Checkbox.IsToggledOn ? "x" : " ")}] {box.Text}",
    Candide.CandideUI.Components.Buttons.CandideIconLabelButton button => $"({button.Text})",
    _ => $"< {Property(Property(control, "Value"), "Name")} >"
};

// The preset spinner's value type is the plug-in's own, so spinners are driven by reflection.
static object Property(object target, string name) => target.GetType().GetProperty(name).GetValue(target);

// Sets Value to the single entry of Values that matches. Single throws when none or several match,
// and the value is then left unchanged.
static void Pick(object spinner, Func<object, bool> match) =>
    spinner.GetType().GetProperty("Value").SetValue(spinner, ((System.Collections.IEnumerable)Property(spinner, "Values")).Cast<object>().Single(match));
