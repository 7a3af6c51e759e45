// Stand-in for the game's client (the game is a host that is not rebuilt): engine update, player
// movement, the world map, styles and the create-world and world-list windows, with just the
// members the plug-in touches. Nothing is rendered: text drawn goes out through StyleHelper.
using System.Runtime.CompilerServices;
using Candide.CandideUI;
using Candide.CandideUI.Components;
using Candide.CandideUI.Components.Buttons;
using Candide.CandideUI.Containers;
using CandideServer;
using CandideServer.Saving;
using CandideServer.World.Generation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Data;
using Shared.Models;

namespace Candide
{
    public sealed class CandideEngine
    {
        public long Frames { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update() => Frames++;
    }
}

namespace Candide.Entities.PlayerState
{
    public static class PlayerStateHelper
    {
        public const float WalkSpeed = 4f;

        /// <summary>One movement step: the position moves along the direction by speed times scale.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 UpdateMovement(Vector2 position, Vector2 direction, ref float scale) =>
            position + direction * WalkSpeed * scale;
    }
}

namespace Candide.Graphics
{
    public static class StyleHelper
    {
        public static readonly Color TextYellowColor = new(255, 214, 90);

        /// <summary>Raised for each text drawn, since no renderer or font is loaded here.</summary>
        public static event Action<string, Vector2, Color> TextDrawn;

        public static void DrawText(SpriteBatch batch, string text, Vector2 position, Color color) =>
            TextDrawn?.Invoke(text, position, color);
    }
}

namespace Candide.World
{
    /// <summary>The map of the server's world, with the tiles the player has revealed.</summary>
    public sealed class WorldMap
    {
        private readonly bool[,] _revealed;

        public WorldMap(WorldTile[,] tiles)
        {
            Tiles = tiles;
            _revealed = new bool[tiles.GetLength(0), tiles.GetLength(1)];
            Current = this;
        }

        public static WorldMap Current { get; private set; }
        public WorldTile[,] Tiles { get; }
        public int Width => Tiles.GetLength(0);
        public int Height => Tiles.GetLength(1);

        public bool IsRevealed(int x, int y) => _revealed[x, y];
        public void Reveal(int x, int y) => _revealed[x, y] = true;

        /// <summary>A structure's colour over the ground's; transparent where the table has none.</summary>
        public Color ColorAt(int x, int y)
        {
            var tile = Tiles[x, y];
            if (SharedData.StructureMapColors.TryGetValue(tile.Structure, out var color))
                return color;
            return SharedData.GroundMapColors.TryGetValue(tile.Ground, out color) ? color : Color.Transparent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Draw(SpriteBatch batch, bool interior)
        {
        }
    }
}

namespace Candide.MainMenu.Ui.Steps
{
    public sealed class CreateWorldWindow
    {
        private readonly GameDescription _gameDescription;
        private readonly CandideVerticalStackPanel _createMenuPanel = new();
        private readonly CandideIconLabelButton _saveBtn = new() { Text = "Create" };
        private readonly CandideIconLabelButton _backButton = new() { Text = "Back" };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CreateWorldWindow()
        {
            _gameDescription = new GameDescription { Name = "New World", Seed = Environment.TickCount };
            _createMenuPanel.AddChild(new CandideTextLabel { Text = "Create world" });
            _createMenuPanel.AddChild(_saveBtn);
            _createMenuPanel.AddChild(_backButton);
            MainPanel.AddChild(_createMenuPanel);
        }

        public string WorldName { get => _gameDescription.Name; set => _gameDescription.Name = value; }
        public int Seed { get => _gameDescription.Seed; set => _gameDescription.Seed = value; }
        public int WorldSize { get; set; } = 160;
        public CandideVerticalStackPanel MainPanel { get; } = new();
        public int? Width { get; set; } = 420;
        public int? MaxHeight { get; set; } = 520;
        public WorldGenerator Generator { get; private set; }
        public bool Saved { get; private set; }

        /// <summary>The create button: generates the world from a new config, then saves it.</summary>
        public void OnSaveClicked()
        {
            ShowGeneratingUi();
            var config = WorldGenerationManager.CreateGameConfig(_gameDescription.Seed, WorldSize);
            Generator = new WorldGenerator();
            Generator.Generate(config);
            FinishGenerating();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowGeneratingUi() => _createMenuPanel.Visible = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FinishGenerating() =>
            Saved = GameSaveManager.SaveNewGameToDirectory(
                Path.Combine(GameSaveManager.SavesDirectory, _gameDescription.GameId.ToString()), _gameDescription);
    }

    /// <summary>One saved world in the list: its text lines and the tooltip shown over it.</summary>
    public sealed class WorldListEntry
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorldListEntry(GameDescription description)
        {
            Description = description;
            TextLines.Add(description.Name);
        }

        public GameDescription Description { get; }
        public List<string> TextLines { get; } = [];
        public List<CandideUiElement> Tooltip { get; } = [];
    }

    public sealed class WorldListWindow
    {
        public List<WorldListEntry> Entries { get; } =
            GameSaveManager.LoadGameDescriptions().Select(description => new WorldListEntry(description)).ToList();
    }
}
