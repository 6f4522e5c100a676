/*
 * Builds and tears down game sessions and handles typed text. Three entry points set up play: a
 * generated map, a loaded custom map (falling back to the generated one when the data is null), or
 * an empty grid. Each replaces the map, spawner, network session, inventory panel and overlays in
 * roughly the same order, and ResetGame undoes this and rebuilds the seven main-menu buttons.
 * Keyboard text is read against the shared previousKeyboard state, so a key counts only on the
 * frame it goes down. That text feeds either the name box or the chat line, where input with the
 * command prefix goes to RunChatCommand before anything is broadcast. Messages and MessageTimes
 * are kept as parallel lists, with one time entry added per message.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using EvvaBex.Interfaces;
using EvvaBex.MapEditor;
using Effects2;
using Hud;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra.Graphics2D;

namespace Core
{
  public partial class GameSession : Game
  {
    /// <summary>
    /// Starts a session on a freshly generated map. ResetLevel runs first so the per-level state is
    /// cleared before the new map, camera and spawner objects are created.
    /// </summary>
    private void InitializeNewGame()
    {
      this.Mode = Alignment.Playing;
      this.ResetLevel();
      this.Menu = new MonsterMenuPanel(this.Desktop);
      this.Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
      this.Embers.Clear();
      this.Grid = new TileMap(this.Content, this.GraphicsDevice);
      // The spawner is handed the map's DecorBounds dictionary right after the TileMap is
      // constructed, before Generate runs.
      this.ActiveLevel = new EnemySpawner(this.Grid.DecorBounds);
      // With pendingResize set and a SaveSlotSource available, the session is built from that
      // source and a notice is queued. Otherwise it is built from the pendingResize flag alone.
      if (this.pendingResize && this.SaveSlotSource != null)
      {
        this.ActiveDialog = new GameNetwork(true, this.SaveSlotSource);
        this.Messages.Add(StringTable.fx());
        this.MessageTimes.Add(0.0f);
      }
      else
        this.ActiveDialog = new GameNetwork(true, this.pendingResize);
      // ConnectAsync is started and not awaited, so the rest of the setup continues while it runs.
      this.ActiveDialog.ConnectAsync(StringTable.fy());
      this.Grid.Generate();
      // This must follow Generate, because the size of the per-cell TileKind array is taken from
      // the dimensions of the generated grid.
      this.tileKinds = new TileKind[this.Grid.grid.GetLength(0), this.Grid.grid.GetLength(1)];
      this.Grid.BuildRoomRects();
      this.RefreshEncounter();
      // The network session gets the map only after room rectangles are built and the encounter is
      // refreshed, so it sees the finished map.
      this.ActiveDialog.SetHostMap(this.Grid);
      this.chatPanelVisible = true;
      if (this.Grid.Connectors != null && this.Grid.Connectors.Count > 0)
      {
        // The spawn connector is picked by the player's Level modulo the connector count. With 3
        // connectors, level 4 gives index 1 and level 3 gives index 0. FindNearestOpenCell then
        // moves that point onto an open cell before it is converted to pixel coordinates.
        Point point = this.Grid.Connectors[this.LocalPlayer.Level % this.Grid.Connectors.Count];
        Point cell = this.Grid.FindNearestOpenCell(point, 12);
        this.LocalPlayer.Position = this.CellCenter(cell);
      }
      // A 1x1 white texture is created and shared with the InventoryPanel, which receives it
      // together with its background colour.
      this.overlayTexture = new Texture2D(this.GraphicsDevice, 1, 1);
      this.overlayTexture.SetData<Color>(new Color[1]{ Color.White });
      this.Board = new InventoryPanel(this.overlayTexture, this.ScreenWidth, this.ScreenHeight, new Color(33, 28, 28), this.textures, this.Font);
      if (this.ActiveDialog != null)
        this.LocalPlayer.Energy = 2000L;
      this.Minimap = new MinimapPanel(this.Grid, this.textures.GetTexture01());
      // The minimap needs the screen size straight after construction to place itself.
      this.Minimap.UpdateLayout(this.ScreenWidth, this.ScreenHeight);
      this.AudioManager = new LeaderboardOverlay();
      this.AudioManager.SetAssets(this.textures.GetTexture01(), this.Font);
    }

    /// <summary>
    /// Starts a session from saved map data, or runs InitializeNewGame when mapData is null. Tiles,
    /// mob spawners, player spawns and decorations come from the data instead of Generate.
    /// </summary>
    private void LoadCustomMap2(CustomMapData mapData)
    {
      if (mapData == null)
      {
        this.InitializeNewGame();
      }
      else
      {
        this.Mode = Alignment.Playing;
        this.ResetLevel();
        this.Menu = new MonsterMenuPanel(this.Desktop);
        this.Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
        this.Embers.Clear();
        this.Grid = new TileMap(this.Content, this.GraphicsDevice);
        // The grid is marked built right after loading, and its tiles are reset before any spawner
        // or connector is derived from it.
        this.Grid.LoadTilesWithObstacles(mapData.GetGridAsArray(), mapData.GetSubGridAsArray());
        this.Grid.IsBuilt = true;
        this.Grid.ResetTiles();
        this.Grid.DecorBounds.Clear();
        // Each mob spawner becomes a tile-aligned rectangle keyed by its cell, and points with a
        // negative coordinate are skipped. With a tile size of 32, cell (3,5) gives
        // Rectangle(96,160,32,32). A duplicate cell overwrites the earlier entry.
        foreach (PointData mobSpawner in mapData.MobSpawners)
        {
          Point index = mobSpawner.ToPoint();
          if (index.X >= 0 && index.Y >= 0)
            this.Grid.DecorBounds[index] = new Rectangle(index.X * this.Grid.GetTileSize(), index.Y * this.Grid.GetTileSize(), this.Grid.GetTileSize(), this.Grid.GetTileSize());
        }
        // Fallback when the data gives no usable spawner. Cells are scanned column by column,
        // skipping the outer border (x and y from 1 to size−2), and the first cell with grid value
        // 0 becomes the only spawner. The inner break leaves the y loop, and the check after it
        // leaves the x loop.
        if (this.Grid.DecorBounds.Count == 0)
        {
          for (int x = 1; x < this.Grid.GetWidth() - 1; ++x)
          {
            for (int y = 1; y < this.Grid.GetHeight() - 1; ++y)
            {
              if (this.Grid.grid[x, y] == 0)
              {
                Point key = new Point(x, y);
                this.Grid.DecorBounds[key] = new Rectangle(x * this.Grid.GetTileSize(), y * this.Grid.GetTileSize(), this.Grid.GetTileSize(), this.Grid.GetTileSize());
                break;
              }
            }
            if (this.Grid.DecorBounds.Count > 0)
              break;
          }
        }
        // Connectors are replaced, not appended to, by the map's player spawns, again dropping any
        // point with a negative coordinate.
        this.Grid.Connectors.Clear();
        foreach (PointData playerSpawn in mapData.PlayerSpawns)
        {
          Point point = playerSpawn.ToPoint();
          if (point.X >= 0 && point.Y >= 0)
            this.Grid.Connectors.Add(point);
        }
        if (mapData.Decorations != null && mapData.Decorations.Count > 0)
          this.Grid.SetDecorations(mapData.Decorations);
        // The spawner is created only after DecorBounds holds its final contents, whether those
        // came from the data or from the fallback.
        this.ActiveLevel = new EnemySpawner(this.Grid.DecorBounds);
        if (this.pendingResize && this.SaveSlotSource != null)
        {
          this.ActiveDialog = new GameNetwork(true, this.SaveSlotSource);
          this.Messages.Add(StringTable.fx());
          this.MessageTimes.Add(0.0f);
        }
        else
          this.ActiveDialog = new GameNetwork(true, this.pendingResize);
        this.ActiveDialog.ConnectAsync(StringTable.fy());
        // Unlike the generated path, the TileKind array here is sized from GetWidth and GetHeight.
        this.tileKinds = new TileKind[this.Grid.GetWidth(), this.Grid.GetHeight()];
        this.Grid.BuildRoomRects();
        this.ActiveDialog.SetHostMap(this.Grid);
        this.RefreshEncounter();
        this.CurrentMap = mapData;
        // CurrentMap is stored and towers are spawned from the same data after the host map and
        // encounter are set up.
        CustomMapTowerSpawner.SpawnAll(mapData);
        this.chatPanelVisible = true;
        // On a custom map the player always starts near the first connector, whatever the player's
        // level. When there are no connectors the position is left as it was.
        if (this.Grid.Connectors.Count > 0)
        {
          Point point = this.Grid.FindNearestOpenCell(this.Grid.Connectors[0], 12);
          this.LocalPlayer.Position = this.CellCenter(point);
        }
        this.overlayTexture = new Texture2D(this.GraphicsDevice, 1, 1);
        this.overlayTexture.SetData<Color>(new Color[1]{ Color.White });
        this.Board = new InventoryPanel(this.overlayTexture, this.ScreenWidth, this.ScreenHeight, new Color(33, 28, 28), this.textures, this.Font);
        // Energy is set to 2000 here without any condition.
        this.LocalPlayer.Energy = 2000L;
        this.Minimap = new MinimapPanel(this.Grid, this.textures.GetTexture01());
        this.Minimap.UpdateLayout(this.ScreenWidth, this.ScreenHeight);
        this.AudioManager = new LeaderboardOverlay();
        this.AudioManager.SetAssets(this.textures.GetTexture01(), this.Font);
        // The loaded map's name is appended to a fixed prefix and shown as a message.
        this.Messages.Add(StringTable.GJ() + mapData.Name);
        this.MessageTimes.Add(0.0f);
      }
    }

    /// <summary>
    /// Sets up play on an empty map with no network connect, minimap or per-cell TileKind data. The
    /// grid is constructed but never generated or loaded, and the spawner receives a new empty
    /// dictionary, so it has no spawn rectangles.
    /// </summary>
    private void InitializeBlankLevel()
    {
      this.Mode = Alignment.Playing;
      this.Effects.Clear();
      this.ResetLevel();
      this.Menu = new MonsterMenuPanel(this.Desktop);
      this.Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
      this.Embers.Clear();
      this.Grid = new TileMap(this.Content, this.GraphicsDevice);
      // tileKinds is set to null here, so any code reading it during this mode has to handle null.
      this.tileKinds = (TileKind[,]) null;
      this.ActiveLevel = new EnemySpawner(new Dictionary<Point, Rectangle>());
      // The first constructor argument is false here, while both map-based paths pass true, and
      // ConnectAsync is not called.
      this.ActiveDialog = new GameNetwork(false, this.pendingResize);
      this.showMessage = true;
      this.Caption = StringTable.t();
      this.overlayTexture = new Texture2D(this.GraphicsDevice, 1, 1);
      this.overlayTexture.SetData<Color>(new Color[1]{ Color.White });
      this.Board = new InventoryPanel(this.overlayTexture, this.ScreenWidth, this.ScreenHeight, new Color(33, 28, 28), this.textures, this.Font);
      if (this.ActiveDialog != null)
        this.LocalPlayer.Energy = 2000L;
      this.Minimap = (MinimapPanel) null;
      this.AudioManager = new LeaderboardOverlay();
      this.AudioManager.SetAssets(this.textures.GetTexture01(), this.Font);
    }

    /// <summary>
    /// Returns to the main menu. Session-wide flags and collections are cleared unconditionally.
    /// The in-game teardown inside the Grid check runs only when a map exists. The menu buttons are
    /// rebuilt at the end whatever state the session was in.
    /// </summary>
    public void ResetGame()
    {
      this.Mode = Alignment.MainMenu;
      this.Effects.Clear();
      GameSession.GetInstance().AmplifyUnlocked = false;
      this.SetTransitionActive(false);
      this.ClearDialog();
      this.player = null;
      this.FallbackScreen = null;
      this.Agents.Clear();
      this.SelectedIndex = 0;
      this.retryCount = 0;
      this.quests?.Reset();
      this.versusOpen = false;
      this.versusPanel?.Close();
      this.creditsOpen = false;
      this.credits?.Hide();
      this.smoothedValue = 0.0f;
      this.panelDragging = false;
      this.Encounter = null;
      this.IsGameOver2 = false;
      this.saveQueued = false;
      this.saveAttempts = 0;
      this.IsRanked = false;
      this.ClearUnlockedFlags();
      this.sessionStartTicks = 0L;
      this.sessionChecked = false;
      this.sessionValid = false;
      this.lastSessionCheck = 0L;
      this.isWaitingInput = false;
      this.CellOwners.Clear();
      PopupEffect.Clear();
      this.Orbs.Clear();
      this.PendingHeals.Clear();
      this.Motes.Clear();
      this.Embers.Clear();
      // The button list is set to null and is not used again until the seven menu buttons are
      // created below.
      this.Embers = (List<HoverButton>) null;
      // Grid works as the marker that a game was running. Everything in this block belongs to a
      // live session: map, camera, player, network callbacks, overlays and the per-cell and per-id
      // collections.
      if (this.Grid != null)
      {
        this.isDialogPending = false;
        this.Grid = (TileMap) null;
        this.Camera2 = (GameCamera) null;
        this.IsTyping = false;
        this.ActiveLevel = (EnemySpawner) null;
        this.stage = 1;
        this.IsLevelActive = false;
        this.TimeLimit = 10.0;
        this.IsLoading = true;
        this.IsCursorVisible = true;
        this.IsTyping = false;
        this.Camera2 = (GameCamera) null;
        this.LocalPlayer = null;
        this.Grid = (TileMap) null;
        this.ActiveLevel = (EnemySpawner) null;
        // Callbacks are unwired before the network reference is dropped, so the old session no
        // longer calls back into this object.
        this.ActiveDialog?.UnwireCallbacks();
        this.ActiveDialog = (GameNetwork) null;
        this.Board = (InventoryPanel) null;
        this.SetPendingEntity((Building) null);
        this.BuildingsByCell.Clear();
        this.chatPanelVisible = false;
        TriggerRunner.Clear();
        this.CurrentMap = (CustomMapData) null;
        this.inputConsumed = false;
        this.Minimap = (MinimapPanel) null;
        this.Encounter2?.Reset();
        this.Hud2?.Close();
        this.ScoreValue = 0;
        this.ActionLimit = 60;
        this.ActionTaken = false;
        this.SpawnCooldown = 0.0f;
        this.SpecialSpawned = false;
        this.MaxLives = 3;
        this.isTurnLocked = false;
        this.Held = null;
        this.Lobby?.Close();
        this.helmet = null;
        this.AnimationPlayer = null;
        this.focusedBuilding = null;
        this.Sound = null;
        this.ScoreBoard = null;
        this.OverlayMenu = null;
        this.BannerOverlay?.Close();
        this.BannerOverlay = null;
        this.MusicPlayer?.Close();
        this.MusicPlayer = null;
        this.EventBanner?.Close();
        this.EventBanner = null;
        this.CommandBar?.Close();
        this.CommandBar = null;
        this.HintPanel?.Close();
        this.HintPanel = null;
        this.Sidebar = null;
        ShockwaveEffect.Clear();
        this.Hud?.Reset();
        this.ResetRound2();
        this.InputController = null;
        this.GetCamera().ClearAll();
        this.SpawnInterval = 500;
        this.previousWheel = 0;
        this.MaxSpawnInterval = 1000;
        this.ChainCharges = 0;
        this.HintLimit = 0;
        this.HintPending = false;
        this.HintDismissed = false;
        this.HoverIndex = int.MinValue;
        this.IsHealthScaled = false;
        this.PlayerTargeted = false;
        this.ActiveIds.Clear();
        this.ArmorByCell.Clear();
        this.FreezeTimers.Clear();
        this.BurnTimers.Clear();
        this.ShockTimers.Clear();
        this.RangeByCell.Clear();
        this.Attackers.Clear();
        this.NextAttackTimes.Clear();
        this.SeenIds.Clear();
        this.BlockedIds.Clear();
        this.TaggedIds.Clear();
        this.MarkedIds.Clear();
        this.HiddenIds.Clear();
        this.LockedIds.Clear();
        this.CountByCell.Clear();
        this.LevelByCell.Clear();
        this.BonusByCell.Clear();
        this.IsGameOver = false;
        // BuildingsByCell is cleared and then replaced with a new empty dictionary.
        this.BuildingsByCell = new Dictionary<Point, Building>();
      }
      // Board and Grid are cleared again outside the block, so both are null after a reset even
      // when no map existed.
      this.Board = (InventoryPanel) null;
      this.Grid = (TileMap) null;
      // Seven buttons, each 320x60, are stacked with a 12-pixel gap. The stack height is
      // (60+12)*7−12 = 492, and the stack is centred then shifted down by 60. On a 1280x720
      // screen, left = 480 and top = (720−492)/2+60 = 174, and button i sits at 174 + 72*i.
      int buttonWidth = 320;
      int buttonHeight = 60;
      int spacing = 12;
      int left = (this.ScreenWidth - buttonWidth) / 2;
      int totalHeight = (buttonHeight + spacing) * 7 - spacing;
      int top = (this.ScreenHeight - totalHeight) / 2 + 60;
      this.Embers = new List<HoverButton>()
      {
        new HoverButton(this.blankTexture, this.Font, StringTable.EA(), new Vector2(left, top), buttonWidth, buttonHeight, false),
        new HoverButton(this.blankTexture, this.Font, StringTable.Ea(), new Vector2(left, top + buttonHeight + spacing), buttonWidth, buttonHeight, false),
        new HoverButton(this.blankTexture, this.Font, StringTable.EB(), new Vector2(left, top + (buttonHeight + spacing) * 2), buttonWidth, buttonHeight, false),
        new HoverButton(this.blankTexture, this.Font, StringTable.Eb(), new Vector2(left, top + (buttonHeight + spacing) * 3), buttonWidth, buttonHeight, false),
        new HoverButton(this.blankTexture, this.Font, StringTable.EC(), new Vector2(left, top + (buttonHeight + spacing) * 4), buttonWidth, buttonHeight, false),
        new HoverButton(this.blankTexture, this.Font, StringTable.Ec(), new Vector2(left, top + (buttonHeight + spacing) * 5), buttonWidth, buttonHeight, false),
        new HoverButton(this.blankTexture, this.Font, StringTable.ED(), new Vector2(left, top + (buttonHeight + spacing) * 6), buttonWidth, buttonHeight, false)
      };
      // The handler order must match the creation order above, because each handler is attached by
      // list index 0 to 6.
      this.Embers[0].AddClicked(new Action(this.OnMainMenuClicked));
      this.Embers[1].AddClicked(new Action(this.OnStartClicked));
      this.Embers[2].AddClicked(new Action(this.OnResetClicked));
      this.Embers[3].AddClicked(new Action(this.OnMapListClicked));
      this.Embers[4].AddClicked(new Action(this.OnInfoClicked));
      this.Embers[5].AddClicked(new Action(this.OnIntroClicked));
      this.Embers[6].AddClicked(new Action(this.OnQuitClicked));
      // Audio settings are applied again after the reset.
      this.ApplyAudioSettings();
    }

    /// <summary>
    /// Edits Subtitle from the keys that went down this frame, capped at 20 characters. Enter only
    /// clears altPanelVisible. The length is checked before appending, and KeyToText output that is
    /// null or empty is ignored.
    /// </summary>
    private void ReadNameKeys()
    {
      KeyboardState state = Keyboard.GetState();
      Keys[] pressedKeys = state.GetPressedKeys();
      bool shift = state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift);
      foreach (Keys key in pressedKeys)
      {
        if (!this.previousKeyboard.IsKeyDown(key))
        {
          if (key == Keys.Enter)
            this.altPanelVisible = false;
          else if (key == Keys.Back && this.Subtitle.Length > 0)
            this.Subtitle = this.Subtitle.Substring(0, this.Subtitle.Length - 1);
          else if (key == Keys.Space && this.Subtitle.Length < 20)
            this.Subtitle += StringTable.DL();
          else if (key != Keys.Enter && key != Keys.Back && this.Subtitle.Length < 20)
          {
            string text = this.KeyToText(key, shift);
            if (!string.IsNullOrEmpty(text))
              this.Subtitle += text;
          }
        }
      }
      // Saving the state makes a held key register once, not once per frame.
      this.previousKeyboard = state;
    }

    /// <summary>
    /// Draws the name box only when no dialog is open, Quest exists and shows its preview, the
    /// selected difficulty is Impossible or Legendary, and the game is not suspended. Otherwise it
    /// returns at once.
    /// </summary>
    private void DrawNameBox()
    {
      if (!this.IsNoDialog() || this.Quest == null || !this.Quest.GetShowPreview() || this.Quest.GetSelectedDifficulty() != DifficultyLevel.Impossible && this.Quest.GetSelectedDifficulty() != DifficultyLevel.Legendary || this.IsSuspended)
        return;
      int width = 300;
      int height = 50;
      int panelWidth = 378;
      // The box sits to the right of a 378-wide centred panel, 80 pixels past its edge. On a
      // 1280x720 screen, left = (1280−378)/2+378+80 = 909, so the 300-wide box starts at
      // 909+(378−300)/2 = 948 with top = 300.
      int left = (this.ScreenWidth - panelWidth) / 2 + panelWidth + 80;
      int top = this.ScreenHeight / 2 - 60;
      int labelGap = 25;
      // altPanelBounds is saved in a field as well as used for drawing here.
      this.altPanelBounds = new Rectangle(left + (panelWidth - width) / 2, top, width, height);
      string inputField = StringTable.Gj();
      float scale = 1.2f;
      Vector2 labelSize = this.Font.MeasureString(inputField) * scale;
      // The label is measured at 1.2x scale, centred over the box and raised by its own height
      // plus a 25-pixel gap. Its dark backing rectangle is padded by 10 pixels on each side
      // horizontally and by 5 pixels vertically.
      Vector2 labelPosition = new Vector2(this.altPanelBounds.X + (width - labelSize.X) / 2f, top - labelSize.Y - labelGap);
      Rectangle labelBackground = new Rectangle((int) (labelPosition.X - 10f), (int) (labelPosition.Y - 5f), (int) (labelSize.X + 20f), (int) (labelSize.Y + 10f));
      this.spriteBatch.Draw(this.pixelTexture, labelBackground, Color.Black * 0.6f);
      this.spriteBatch.DrawString(this.Font, inputField, labelPosition, Color.Gold, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
      // The fill and border colours both change with altPanelVisible, gold and dark slate when the
      // box is active and grey when it is not.
      this.spriteBatch.Draw(this.pixelTexture, this.altPanelBounds, this.altPanelVisible ? Color.DarkSlateGray : Color.DarkGray);
      int border = 2;
      Color borderColor = this.altPanelVisible ? Color.Gold : Color.Gray;
      // The border is drawn as four 2-pixel strips along the inside edges (top, bottom, left,
      // right), so it does not enlarge the box.
      this.spriteBatch.Draw(this.pixelTexture, new Rectangle(this.altPanelBounds.X, this.altPanelBounds.Y, this.altPanelBounds.Width, border), borderColor);
      this.spriteBatch.Draw(this.pixelTexture, new Rectangle(this.altPanelBounds.X, this.altPanelBounds.Bottom - border, this.altPanelBounds.Width, border), borderColor);
      this.spriteBatch.Draw(this.pixelTexture, new Rectangle(this.altPanelBounds.X, this.altPanelBounds.Y, border, this.altPanelBounds.Height), borderColor);
      this.spriteBatch.Draw(this.pixelTexture, new Rectangle(this.altPanelBounds.Right - border, this.altPanelBounds.Y, border, this.altPanelBounds.Height), borderColor);
      // An empty Subtitle shows placeholder text in grey. The extra suffix is added only while the
      // box is active and already holds text.
      string text = string.IsNullOrEmpty(this.Subtitle) ? StringTable.GK() : this.Subtitle;
      if (this.altPanelVisible && !string.IsNullOrEmpty(this.Subtitle))
        text += StringTable.FX();
      Color textColor = string.IsNullOrEmpty(this.Subtitle) ? Color.Gray : Color.White;
      Vector2 textSize = this.Font.MeasureString(text);
      Vector2 position = new Vector2(this.altPanelBounds.X + (this.altPanelBounds.Width - textSize.X) / 2f, this.altPanelBounds.Y + (this.altPanelBounds.Height - textSize.Y) / 2f);
      this.spriteBatch.DrawString(this.Font, text, position, textColor);
    }

    /// <summary>
    /// Handles the chat line each frame. It does nothing while Actions is naming or the chat panel
    /// is hidden. When idle it waits for a fresh Enter press to start editing. While editing it
    /// turns fresh key presses into edits of Title, capped at 50 characters.
    /// </summary>
    private void UpdateChatInput(GameTime gameTime)
    {
      var actions = this.Actions;
      if (actions != null && actions.IsNaming())
        return;
      if (!this.chatPanelVisible)
        return;
      KeyboardState state = Keyboard.GetState();
      Keys[] pressedKeys = state.GetPressedKeys();
      bool shift = state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift);
      // Title is reset on every idle frame, so editing always starts from an empty line.
      if (!this.isEditing)
      {
        if (state.IsKeyDown(Keys.Enter) && !this.previousKeyboard.IsKeyDown(Keys.Enter))
        {
          this.isEditing = true;
          this.Title = StringTable.t();
          this.previousKeyboard = state;
        }
        else
        {
          this.Title = StringTable.t();
          this.previousKeyboard = state;
        }
      }
      else
      {
        foreach (Keys key in pressedKeys)
        {
          if (!this.previousKeyboard.IsKeyDown(key))
          {
            // Enter with text sends it, and Enter on an empty line just leaves editing mode.
            if (key == Keys.Enter)
            {
              if (this.Title.Length > 0)
              {
                // Command input is tried first. On success previousKeyboard is saved before the
                // early return so that the same Enter is not read again next frame.
                if (this.RunChatCommand(this.Title))
                {
                  this.Title = StringTable.t();
                  this.previousKeyboard = state;
                  return;
                }
                string sender;
                // Without a profile token or a non-blank primary label, the sender is a fixed
                // prefix plus the player's level. Otherwise the profile label is used after
                // non-printable characters are stripped.
                if (!PlayerProfile.HasToken || string.IsNullOrWhiteSpace(PlayerProfile.PrimaryLabel))
                  sender = $"{StringTable.Gk()}{this.LocalPlayer.Level}";
                else
                  sender = GameSession.StripNonPrintable(PlayerProfile.PrimaryLabel);
                string message = StringTable.GL() + sender + StringTable.Fx() + this.Title;
                // A message goes over the network session when one exists. With no session it is
                // only added to the local message list.
                if (this.ActiveDialog != null)
                {
                  this.ActiveDialog?.BroadcastLog(message);
                }
                else
                {
                  this.Messages.Add(message);
                  this.MessageTimes.Add(0.0f);
                }
                this.Title = StringTable.t();
              }
              else
                this.isEditing = false;
            }
            else if (key == Keys.Escape)
            {
              this.Title = StringTable.t();
              this.isEditing = false;
            }
            else if (key == Keys.Back && this.Title.Length > 0)
              this.Title = this.Title.Substring(0, this.Title.Length - 1);
            else if (key == Keys.Space)
              this.Title += StringTable.DL();
            else if (key != Keys.Enter && key != Keys.Back && key != Keys.Escape && this.Title.Length < 50)
              this.Title += this.KeyToText(key, shift);
          }
        }
        this.previousKeyboard = state;
      }
    }

    /// <summary>
    /// Replaces the player spawn connectors with the given cells and moves the player to the one
    /// matching their level. A null or empty list instead places the player at the map's middle
    /// cell, and a map with no grid array only produces a message.
    /// </summary>
    public void SelectUnits(List<Point> points)
    {
      if (this.Grid == null)
        return;
      if (this.Grid.grid == null)
      {
        this.Messages.Add(StringTable.Gl());
        this.MessageTimes.Add(0.0f);
      }
      else
      {
        if (points == null || points.Count == 0)
        {
          // Integer halves of the map size pick the middle cell. A 40x30 map gives (20,15).
          Point point = new Point(this.Grid.GetWidth() / 2, this.Grid.GetHeight() / 2);
          this.CenterCameraOn(point);
          return;
        }
        else
        {
          this.Grid.Connectors.Clear();
          this.Grid.Connectors.AddRange((IEnumerable<Point>) points);
          this.Messages.Add(StringTable.GM() + this.LocalPlayer.Level.ToString() + StringTable.Gm());
          this.MessageTimes.Add(0.0f);
          Toasts.Show(StringTable.Gk() + this.LocalPlayer.Level.ToString() + StringTable.GN(), (string) null, ToastKind.Info, 4.5f, (string) null);
        }
        if (this.Grid.Connectors == null || this.Grid.Connectors.Count <= 0)
          return;
        // Level 1 takes the first connector, and the index is clamped at both ends. With 2
        // connectors, level 3 gives index 1 and level 0 gives index 0. The generated-map path uses
        // Level modulo the count instead.
        Point spawn = this.Grid.Connectors[Math.Clamp(this.LocalPlayer.Level - 1, 0, this.Grid.Connectors.Count - 1)];
        Point cell = this.Grid.FindNearestOpenCell(spawn, 12);
        this.LocalPlayer.Position = this.CellCenter(cell);
        this.LocalPlayer.Energy = 2000L;
      }
    }

    /// <summary>
    /// Despite the name, this moves LocalPlayer, not a camera, to the pixel centre of the cell and
    /// sets Energy to 2000. With a tile size of 32, cell (20,15) gives (656, 496).
    /// </summary>
    private void CenterCameraOn(Point cell)
    {
      float tileSize = this.Grid.GetTileSize();
      this.LocalPlayer.Position = new Vector2((cell.X + 0.5f) * tileSize, (cell.Y + 0.5f) * tileSize);
      this.LocalPlayer.Energy = 2000L;
    }

    /// <summary>
    /// Runs a chat command and returns true when the input begins with the command prefix and its
    /// first word matches a known command. The rest of the input is split on single spaces, and the
    /// first word is compared in lower case. A recognised command returns true even when its
    /// arguments are bad, so the text is never broadcast. Unknown words return false and the text
    /// is sent as chat.
    /// </summary>
    private bool RunChatCommand(string input)
    {
      if (string.IsNullOrEmpty(input) || !input.StartsWith(StringTable.bS()))
        return false;
      // Split always returns at least one element, so args[0] exists even when nothing follows the
      // prefix.
      string[] args = input.Substring(StringTable.bS().Length).Split(' ');
      string lower = args[0].ToLower();
      if (lower == StringTable.Gn())
      {
        this.SpawnBossFromCommand(args);
        return true;
      }
      // Most commands below add one message and one matching time entry, which keeps Messages and
      // MessageTimes the same length.
      if (lower == StringTable.Go())
      {
        if (!this.HasActiveLayout())
        {
          this.Messages.Add(StringTable.GV());
        }
        else
        {
          this.ColdPhase = true;
          this.Messages.Add(StringTable.Gv());
        }
        this.MessageTimes.Add(0.0f);
        return true;
      }
      // Three words share this branch, and each sets a different flag. GP sets RollPending, aq
      // sets FirePhase, and Gp (the remaining case) sets IcePhase. None of them do anything
      // without an active layout.
      if (lower == StringTable.GP() || lower == StringTable.Gp() || lower == StringTable.aq())
      {
        if (!this.HasActiveLayout())
        {
          this.Messages.Add(StringTable.GW() + lower + StringTable.Gw());
        }
        else
        {
          if (lower == StringTable.GP())
            this.RollPending = true;
          else if (lower == StringTable.aq())
            this.FirePhase = true;
          else
            this.IcePhase = true;
          this.Messages.Add(StringTable.GX() + lower.ToUpperInvariant() + StringTable.Gx());
        }
        this.MessageTimes.Add(0.0f);
        return true;
      }
      if (lower == StringTable.GR())
      {
        // When the amount is missing or not an integer, this shows nothing, yet it still counts as
        // handled.
        if (args.Length > 1 && int.TryParse(args[1], out int amount))
        {
          this.LocalPlayer.Gold += amount;
          this.Messages.Add($"{StringTable.GY()}{amount}{StringTable.Bm()}");
          this.MessageTimes.Add(0.0f);
        }
        return true;
      }
      if (lower == StringTable.Gr())
      {
        if (!this.HasActiveLayout() || this.player == null || this.player.IsDead2())
        {
          this.Messages.Add(StringTable.Gy());
        }
        else
        {
          // Relocation needs an active layout and a living player. The camera is then moved to the
          // player's new position when a camera exists.
          this.player.Relocate(this.Grid.GetOffset2());
          this.Camera2?.MoveTo(this.player.Position);
          this.Messages.Add(StringTable.GZ());
        }
        this.MessageTimes.Add(0.0f);
        return true;
      }
      if (lower == StringTable.GS())
      {
        if (args.Length > 1 && int.TryParse(args[1], out int wave))
        {
          // StartRound does its own checks for a wave below 1 and for a client session.
          this.StartRound(wave);
        }
        else
        {
          this.Messages.Add(StringTable.Gz());
          this.MessageTimes.Add(0.0f);
        }
        return true;
      }
      // Three words are aliases for setting the player's level. The reply reports the resulting
      // level, critical damage and defense, read back after SetLevel.
      if (lower == StringTable.GO() || lower == StringTable.GQ() || lower == StringTable.GU())
      {
        if (this.player == null)
        {
          this.Messages.Add(StringTable.gA());
          this.MessageTimes.Add(0.0f);
        }
        else if (args.Length > 1 && int.TryParse(args[1], out int level))
        {
          this.player.SetLevel(level);
          this.Messages.Add($"{StringTable.ga()}{this.player.GetLevel()}{StringTable.DL()}{StringTable.gB()}{this.player.GetCriticalDamage()}{StringTable.gb()}{this.player.GetDefense()}{StringTable.gC()}");
          this.MessageTimes.Add(0.0f);
        }
        else
        {
          this.Messages.Add(StringTable.gc());
          this.MessageTimes.Add(0.0f);
        }
        return true;
      }
      if (lower == StringTable.Gu())
      {
        if (this.GetPendingEntity() == null)
        {
          this.Messages.Add(StringTable.gD());
          this.MessageTimes.Add(0.0f);
        }
        else if (args.Length > 1 && long.TryParse(args[1], out long value))
        {
          // Calls Regen with a 64-bit value on the pending entity and reports that value and the
          // entity's Damage, both formatted with the same format string.
          this.GetPendingEntity().Regen(value);
          this.Messages.Add(StringTable.gd() + this.GetPendingEntity().Kind + StringTable.gE() + value.ToString(StringTable.DO()) + StringTable.ge() + this.GetPendingEntity().Damage().ToString(StringTable.DO()) + StringTable.gF());
          this.MessageTimes.Add(0.0f);
        }
        else
        {
          this.Messages.Add(StringTable.gf());
          this.MessageTimes.Add(0.0f);
        }
        return true;
      }
      if (lower == StringTable.Gq())
      {
        if (this.GetPendingEntity() == null)
        {
          this.Messages.Add(StringTable.gD());
          this.MessageTimes.Add(0.0f);
        }
        else if (args.Length > 1 && long.TryParse(args[1], out long health))
        {
          // MaxHealth is set to ComputeSurvivability after the new health value has been applied,
          // and the same survivability value is reported.
          this.GetPendingEntity().Health(health);
          this.GetPendingEntity().MaxHealth(this.GetPendingEntity().ComputeSurvivability());
          this.Messages.Add(StringTable.gd() + this.GetPendingEntity().Kind + StringTable.gG() + health.ToString(StringTable.DO()) + StringTable.gg() + this.GetPendingEntity().ComputeSurvivability().ToString(StringTable.DO()) + StringTable.gH());
          this.MessageTimes.Add(0.0f);
        }
        else
        {
          this.Messages.Add(StringTable.gh());
          this.MessageTimes.Add(0.0f);
        }
        return true;
      }
      if (lower == StringTable.Gs())
      {
        if (this.Encounter == null)
        {
          this.Messages.Add(StringTable.gI());
          this.MessageTimes.Add(0.0f);
        }
        else
        {
          if (this.Encounter.TrySpawnHero())
            this.Messages.Add(StringTable.gi());
          else
            this.Messages.Add(StringTable.gJ());
          this.MessageTimes.Add(0.0f);
        }
        return true;
      }
      if (lower == StringTable.GT())
      {
        // With no argument, mode becomes StringTable.t() and matches none of the three phase
        // words, so the phase is left as it was and the usage-style message is shown.
        string mode = args.Length > 1 ? args[1].ToLower() : StringTable.t();
        if (!(mode == StringTable.gj()))
        {
          if (mode == StringTable.gK())
          {
            this.LightingSource.CurrentPhase = SkyColorBlender.SkyPhase.Dark;
            this.Messages.Add(StringTable.gl());
          }
          else if (mode == StringTable.gk())
          {
            this.LightingSource.CurrentPhase = SkyColorBlender.SkyPhase.Cycle;
            this.Messages.Add(StringTable.gM());
          }
          else
            this.Messages.Add(StringTable.gm());
        }
        else
        {
          this.LightingSource.CurrentPhase = SkyColorBlender.SkyPhase.Bright;
          this.Messages.Add(StringTable.gL());
        }
        // Bright and Dark add a second message during an active layout. The second time entry uses
        // the same condition so the two lists stay paired.
        if (this.HasActiveLayout() && (mode == StringTable.gj() || mode == StringTable.gK()))
          this.Messages.Add(StringTable.gN());
        this.MessageTimes.Add(0.0f);
        if (this.HasActiveLayout() && (mode == StringTable.gj() || mode == StringTable.gK()))
          this.MessageTimes.Add(0.0f);
        return true;
      }
      // Seven lines are added, each with its own time entry.
      if (lower == StringTable.Gt())
      {
        this.Messages.Add(StringTable.gn());
        this.Messages.Add(StringTable.gO());
        this.Messages.Add(StringTable.go());
        this.Messages.Add(StringTable.gP());
        this.Messages.Add(StringTable.gp());
        this.Messages.Add(StringTable.gQ());
        this.Messages.Add(StringTable.gq());
        this.MessageTimes.Add(0.0f);
        this.MessageTimes.Add(0.0f);
        this.MessageTimes.Add(0.0f);
        this.MessageTimes.Add(0.0f);
        this.MessageTimes.Add(0.0f);
        this.MessageTimes.Add(0.0f);
        this.MessageTimes.Add(0.0f);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Starts wave `wave` at once. Values below 1 are refused, and so is a network session that is
    /// not the host, while having no session at all is allowed. The spawner is reset, score and
    /// timers are set back to their starting values, and AdvanceTurn receives the new stage.
    /// </summary>
    internal void StartRound(int wave)
    {
      if (wave < 1)
      {
        this.Messages.Add(StringTable.gR());
        this.MessageTimes.Add(0.0f);
      }
      else
      {
        GameNetwork network = this.ActiveDialog;
        if (network != null && !network.IsHost)
        {
          this.Messages.Add(StringTable.gr());
          this.MessageTimes.Add(0.0f);
        }
        else
        {
          this.ActiveLevel?.Reset();
          this.Hud2?.Close();
          this.stage = wave;
          this.ScoreValue = 0;
          this.IsLevelActive = true;
          this.IsLoading = false;
          this.IsCursorVisible = false;
          this.TimeLimit = 10.0;
          this.levelLoaded = false;
          this.IsDeckDealt = false;
          this.SpecialSpawned = false;
          this.AdvanceTurn(this.stage);
          this.Messages.Add($"{StringTable.gS()}{this.stage}{StringTable.BL()}");
          this.MessageTimes.Add(0.0f);
        }
      }
    }
  }
}
