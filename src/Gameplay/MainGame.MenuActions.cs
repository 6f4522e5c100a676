/*
 * Moves MainGame between menus, editor screens and play sessions, and draws the tile-placement
 * preview used while dragging a focused object. Menu entry points either hand RunSequence a list
 * of localized load-step labels paired with setup actions plus a completion callback, or rebuild
 * world state directly: map, camera, spawner, battle, renderers and starting gold. Each of these
 * is stored in a MainGame field shared by the partial class, so any step here overwrites what the
 * previous session left behind. Menus, dialogs, screens and the account session are created lazily
 * on first use and then reused, so their event handlers are attached only once.
 */
namespace Gameplay;

using EvvaBex.Leaderboard;
using EvvaBex.MapEditor;
using Game;
using Game.Ui;
using Gameplay.Ui;
using Boss;
using Buffers;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public partial class MainGame : Microsoft.Xna.Framework.Game {
    /// <summary>
    /// Win32 SystemParametersInfo declared for P/Invoke; WorkAreaRect is passed by reference so the
    /// native call can write into it.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect value, int win);

    /// <summary>
    /// Draws a faint ghost of the focused sprite at the drag start tile, a tinted copy under the
    /// hovered tile, and a tile highlight, using the tint to show whether the hovered tile can take
    /// the object.
    /// </summary>
    public void DrawPlacementPreview(SpriteBatch spriteBatch) {
        // Nothing is drawn unless the cursor is over the game area and a focus target exists.
        if (!isHovered || focusTarget == null) {
            return;
        }
        MouseState mouse = MouseInput.GetState();
        Vector2 world = Camera.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
        // Screen cursor is converted to world space through the camera before it is turned into a
        // tile, so zoom and scroll are accounted for.
        Point tile = ToTileCoordinate(world);
        // X is checked against Rows() and Y against Columns(), matching how the map indexes its
        // tiles; a cursor off the map draws nothing.
        if (tile.X < 0 || tile.X >= tileMap.Rows() || tile.Y < 0 || tile.Y >= tileMap.Columns()) {
            return;
        }
        bool isometric = global::Game.Camera.IsIsometric;
        // Isometric sprites are drawn into a fixed 240 by 240 square.
        int isoSize = 240;
        Vector2 startPos;
        Vector2 targetPos;
        if (isometric) {
            Vector2 startCenter = global::Game.Camera.GridToScreen(dragStartPoint.X, dragStartPoint.Y);
            Vector2 targetCenter = global::Game.Camera.GridToScreen(tile.X, tile.Y);
            // GridToScreen gives a tile centre, so half the square is subtracted to get the
            // top-left corner: a centre of (500, 300) gives (380, 180).
            startPos = new Vector2(startCenter.X - isoSize * 0.5f, startCenter.Y - isoSize * 0.5f);
            targetPos = new Vector2(targetCenter.X - isoSize * 0.5f, targetCenter.Y - isoSize * 0.5f);
        } else {
            // In the flat view a tile's pixel corner is its index times the tile size, so tile (3,
            // 4) with 32 pixel tiles starts at (96, 128).
            startPos = new Vector2(dragStartPoint.X * tileMap.TileSize(), dragStartPoint.Y * tileMap.TileSize());
            targetPos = new Vector2(tile.X * tileMap.TileSize(), tile.Y * tileMap.TileSize());
        }

        if (focusTarget.Sprite != null) {
            if (global::Game.Camera.IsIsometric) {
                // Ghost at the drag start, drawn at 30% strength; multiplying a Color by a float
                // scales all four channels.
                spriteBatch.Draw(focusTarget.Sprite, new Rectangle((int)startPos.X, (int)startPos.Y, isoSize, isoSize), Color.White * 0.3f);
            } else {
                spriteBatch.Draw(focusTarget.Sprite, startPos, Color.White * 0.3f);
            }
        }

        bool open = tileMap.IsOpen(tile.X, tile.Y);
        // Player pixel position divided by tile size, truncated to an integer tile index.
        Point playerTile = new Point((int)(Player.Position.X / tileMap.TileSize()), (int)(Player.Position.Y / tileMap.TileSize()));
        // Manhattan distance in tiles from the player to the hovered tile.
        int distance = Math.Abs(tile.X - playerTile.X) + Math.Abs(tile.Y - playerTile.Y);
        // Green only for an open tile within 10 steps: player at (5, 5) and target (9, 11) gives 4
        // + 6 = 10 and shows green, while (9, 12) gives 11 and shows red.
        Color tint = open && distance <= 10 ? Color.LightGreen * 0.7f : Color.Red * 0.7f;
        // An occupied cell overrides the distance check: cyan when the occupant is unlocked and
        // its owner differs from the localized no-owner text, red otherwise.
        if (Cells.TryGetValue(tile, out GameContext occupant)) {
            tint = !occupant.IsLocked && occupant.Owner != LocalizedText.NoOwner()
                ? Color.Cyan * 0.7f
                : Color.Red * 0.7f;
        }

        if (focusTarget.Sprite != null) {
            if (global::Game.Camera.IsIsometric) {
                spriteBatch.Draw(focusTarget.Sprite, new Rectangle((int)targetPos.X, (int)targetPos.Y, isoSize, isoSize), tint);
            } else {
                spriteBatch.Draw(focusTarget.Sprite, targetPos, tint);
            }
        }

        // The isometric view highlights the diamond tile through the camera and stops here, so the
        // square highlight below is only for the flat view.
        if (global::Game.Camera.IsIsometric) {
            global::Game.Camera.DrawTileHighlight(spriteBatch, pixelTexture2.TileTexture(), tile.X, tile.Y, tint * 0.4f);
            return;
        }
        Rectangle highlight = new Rectangle((int)targetPos.X, (int)targetPos.Y, tileMap.TileSize(), tileMap.TileSize());
        // The square highlight uses the 1x1 pixel texture stretched to one tile, drawn more
        // faintly than the sprite tint.
        spriteBatch.Draw(PixelTexture, highlight, tint * 0.3f);
    }

    /// <summary>
    /// Binds the shared MainMenu to the campaign: the six stage buttons map in order to RunStage9
    /// through RunStage14, then the Campaign section is shown.
    /// </summary>
    private void SetupMenuCallbacks() {
        if (mapPreview == null) {
            mapPreview = new MainMenu();
        }
        // Handlers are reassigned on every call because the same MainMenu instance is rebound for
        // the editor views; a handler not set here keeps whatever an earlier setup gave it.
        mapPreview.OnFirst = RunStage9;
        mapPreview.OnSecond = RunStage10;
        mapPreview.OnThird = RunStage11;
        mapPreview.OnFourth = RunStage12;
        mapPreview.OnFifth = RunStage13;
        mapPreview.OnSixth = RunStage14;
        mapPreview.OnCustomMap = LoadCustomMap;
        mapPreview.OnClose = HideIntro;
        mapPreview.Show(MainMenu.Section.Campaign);
        // Marks the map-choice menu as open; every other entry point in this file that starts a
        // run clears this flag first.
        customMapPending = true;
    }

    /// <summary>
    /// Hands RunSequence five labelled setup steps (reset, level, grid, map, rendering) and
    /// CreateMenu as the completion callback. The pause, settings and credits variants below follow
    /// the same five-label pattern with their own actions and final callback.
    /// </summary>
    private void BuildTitleButtons() {
        customMapPending = false;
        RunSequence(new (string, Action)[] {
            (LocalizedText.LoadStepReset(), ResetToTitle),
            (LocalizedText.LoadStepLevel(), LoadLevel),
            (LocalizedText.LoadStepGrid(), BuildTileGrid2),
            (LocalizedText.LoadStepMap(), CreateMinimap),
            (LocalizedText.LoadStepRendering(), CreatePixelAndHud)
        }, CreateMenu);
    }

    private void BuildPauseButtons() {
        customMapPending = false;
        RunSequence(new (string, Action)[] {
            (LocalizedText.LoadStepReset(), ResetRunState),
            (LocalizedText.LoadStepLevel(), LoadLevelV2),
            (LocalizedText.LoadStepGrid(), BuildTileGridV2),
            (LocalizedText.LoadStepMap(), CreateMinimapV2),
            (LocalizedText.LoadStepRendering(), CreatePixelAndHudV2)
        }, CreateMenuV2);
    }

    private void BuildSettingsButtons() {
        customMapPending = false;
        RunSequence(new (string, Action)[] {
            (LocalizedText.LoadStepReset(), ResetSessionState),
            (LocalizedText.LoadStepLevel(), LoadLevelV3),
            (LocalizedText.LoadStepGrid(), BuildTileGridV3),
            (LocalizedText.LoadStepMap(), CreateMinimapV3),
            (LocalizedText.LoadStepRendering(), CreatePixelAndHudV3)
        }, SetupDefaultSession);
    }

    private void BuildCreditsButtons() {
        customMapPending = false;
        RunSequence(new (string, Action)[] {
            (LocalizedText.LoadStepReset(), ResetRunStateA),
            (LocalizedText.LoadStepLevel(), CreateLevelStandard),
            (LocalizedText.LoadStepGrid(), BuildTileGrid),
            (LocalizedText.LoadStepMap(), BuildSpawnIndex),
            (LocalizedText.LoadStepRendering(), InitializeRendering)
        }, SetupStartPrompt);
    }

    /// <summary>
    /// Starts a roguelike run; a characterId of 0 (the default) means no saved character, and
    /// isRanked is stored as given.
    /// </summary>
    private void StartRoguelikeRun(long characterId = 0L, bool isRanked = false) {
        customMapPending = false;
        // Clears all per-run leaderboard and character state so nothing carries over from an
        // earlier run.
        isAwaitingInput = false;
        CharacterId = characterId;
        IsRanked = isRanked;
        IsFallen = false;
        CharacterPoints = 0L;
        AccountLookupTask = null;
        LeaderboardApplied = false;
        // An account lookup is started only for a positive character id while signed in; otherwise
        // AccountLookupTask stays null.
        if (characterId > 0L && global::Game.Ui.AccountSession.IsSignedIn()) {
            // The returned task is stored, not awaited, so code elsewhere must check its
            // completion.
            AccountLookupTask = EvvabexAccountApi.LoadRoguelikeCharacterAsync(global::Game.Ui.AccountSession.Token, characterId);
        }
        RunSequence(new (string, Action)[] {
            (LocalizedText.LoadStepReset(), ResetRunStateB),
            (LocalizedText.LoadStepRunLevel(), CreateLevelAlternate),
            (LocalizedText.LoadStepRunGrid(), BuildTileGridAlt),
            (LocalizedText.LoadStepMap(), BuildSpawnIndexAlt),
            (LocalizedText.LoadStepRendering(), InitializeRenderingWithHud)
        }, AddInitialMessage);
    }

    /// <summary>
    /// Shorter sequence with three steps: level and grid are built by one combined action, followed
    /// by a session reset, then QueueLgMessage.
    /// </summary>
    private void BuildLoginButtons() {
        customMapPending = false;
        RunSequence(new (string, Action)[] {
            (LocalizedText.LoadStepReset(), ResetRunStateC),
            (LocalizedText.LoadStepLevelAndGrid(), CreateLevelAndGrid),
            (LocalizedText.LoadStepSession(), ResetSession)
        }, QueueLgMessage);
    }

    /// <summary>
    /// Clears the pending flag, then loads the chosen map through LoadCustomMap with false as its
    /// second argument.
    /// </summary>
    private void StartCustomMap(CustomMapData map) {
        customMapPending = false;
        LoadCustomMap(map, false);
    }

    /// <summary>
    /// Signed-out players get a message and the error dialog instead of a new game.
    /// </summary>
    private void ContinueOrStart() {
        if (!global::Game.Ui.AccountSession.IsSignedIn()) {
            // Messages and LogTimes are parallel lists: each message added in this file is
            // followed by a 0 entry in LogTimes so the two stay the same length.
            Messages.Add(LocalizedText.NotSignedIn());
            LogTimes.Add(0f);
            ShowErrorDialog();
            return;
        }
        StartFreshGame();
    }

    /// <summary>
    /// Rebuilds the main menu as four stacked buttons, dropping any custom map, effects and old
    /// buttons.
    /// </summary>
    private void StartFreshGame() {
        customMapPending = false;
        currentCustomMap = null;
        effects.Clear();
        menuButtons.Clear();
        isInitialized = false;

        string[] labels = {
            LocalizedText.PlayMenuStart(),
            LocalizedText.MenuOptionA(),
            LocalizedText.MenuOptionB(),
            LocalizedText.MenuOptionC()
        };
        // Layout: buttons are 320 by 60 with 12 pixel gaps. Four buttons need 72 * 4 - 12 = 276
        // pixels; on a 1280 by 720 screen, left = 480 and top = (720 - 276) / 2 + 60 = 282,
        // placing the buttons at y 282, 354, 426 and 498.
        int width = 320;
        int height = 60;
        int gap = 12;
        int left = (ScreenWidth - width) / 2;
        int totalHeight = (height + gap) * labels.Length - gap;
        // The extra 60 shifts the stack below true centre.
        int top = (ScreenHeight - totalHeight) / 2 + 60;

        menuButtons = new List<MenuButton>();
        for (int i = 0; i < labels.Length; i++) {
            menuButtons.Add(new MenuButton(buttonTexture, Font, labels[i], new Vector2(left, top + (height + gap) * i), width, height, false));
        }
        // Handlers are bound by index, so they must stay aligned with the order of the labels
        // array.
        menuButtons[0].SetClickHandler(ShowPanel);
        menuButtons[1].SetClickHandler(ClosePanel);
        menuButtons[2].SetClickHandler(ClosePanelAndRefresh);
        menuButtons[3].SetClickHandler(RunPostUpdate);
    }

    /// <summary>
    /// Binds the shared MainMenu to the editor section and, when an account is in use, starts an
    /// account session if none exists yet.
    /// </summary>
    private void SetupEditorCallbacks() {
        if (hasAccount && accountSession == null) {
            accountSession = new global::Gameplay.Ui.AccountSession();
            // Status and connection callbacks are no-ops here; only the loaded-accounts callback
            // does work. A session created here keeps these no-op callbacks even if
            // ShowAccountScreen runs later, since that method only builds a session when none
            // exists.
            accountSession.OnStatus(_ => { });
            accountSession.OnConnectionChanged(_ => { });
            accountSession.OnAccountsLoaded(CollectCreepPositions);
            // Start is called after every callback is registered.
            accountSession.Start();
        }
        if (mapPreview == null) {
            mapPreview = new MainMenu();
        }
        mapPreview.OnFirst = ClearCustomMapAndRefresh;
        mapPreview.OnCustomMap = LoadCustomMap2;
        mapPreview.OnAlternate = ClearCustomMapAndReset;
        mapPreview.OnClose = ClearSelection3;
        mapPreview.Show(MainMenu.Section.Editor);
        customMapPending = true;
    }

    /// <summary>
    /// Shows the loading screen, then rebuilds the editor's button menu.
    /// </summary>
    private void ReturnToEditor() {
        SetLoadingScreen(true);
        BuildEditorButtons();
    }

    /// <summary>
    /// Resets editor-choice, custom map, effects, buttons and the loaded and initialized flags,
    /// then lays out six buttons.
    /// </summary>
    private void BuildEditorButtons() {
        customMapPending = false;
        awaitingChoice = false;
        currentCustomMap = null;
        effects.Clear();
        menuButtons.Clear();
        isInitialized = false;
        isLoaded = false;

        string[] labels = {
            LocalizedText.EditorMenuNew(),
            LocalizedText.EditorMenuOpen(),
            LocalizedText.EditorMenuImport(),
            LocalizedText.MenuOptionA(),
            LocalizedText.MenuOptionB(),
            LocalizedText.MenuOptionC()
        };
        int width = 320;
        int height = 60;
        int gap = 12;
        int left = (ScreenWidth - width) / 2;
        // Same layout rule as the play menu with six buttons: 72 * 6 - 12 = 420 pixels tall, so on
        // a 720 pixel screen top = (720 - 420) / 2 + 60 = 210.
        int totalHeight = (height + gap) * labels.Length - gap;
        int top = (ScreenHeight - totalHeight) / 2 + 60;

        menuButtons = new List<MenuButton>();
        for (int i = 0; i < labels.Length; i++) {
            menuButtons.Add(new MenuButton(buttonTexture, Font, labels[i], new Vector2(left, top + (height + gap) * i), width, height, false));
        }
        menuButtons[0].SetClickHandler(ShowPanelWithFlag);
        menuButtons[1].SetClickHandler(ShowPanelAndBp);
        menuButtons[2].SetClickHandler(ShowPanelAndBr);
        menuButtons[3].SetClickHandler(HidePanelAndBp);
        menuButtons[4].SetClickHandler(HidePanelAndBq);
        menuButtons[5].SetClickHandler(HideAndRefresh);
    }

    /// <summary>
    /// Editor list variant of SetupEditorCallbacks with different handlers.
    /// </summary>
    private void SetupEditorListCallbacks() {
        if (hasAccount && accountSession == null) {
            accountSession = new global::Gameplay.Ui.AccountSession();
            accountSession.OnStatus(_ => { });
            accountSession.OnConnectionChanged(_ => { });
            accountSession.OnAccountsLoaded(CollectCreepPositions);
            accountSession.Start();
        }
        if (mapPreview == null) {
            mapPreview = new MainMenu();
        }
        mapPreview.OnFirst = ClearCustomMapAndBq;
        mapPreview.OnCustomMap = LoadCustomMapDirect;
        mapPreview.OnClose = ClearSelectionAndBp;
        // OnAlternate is cleared explicitly so a handler left by SetupEditorCallbacks on the
        // shared menu cannot fire in this view.
        mapPreview.OnAlternate = null;
        mapPreview.Show(MainMenu.Section.Editor);
        customMapPending = true;
    }

    /// <summary>
    /// Starts play on a freshly generated dungeon and rebuilds every per-session object from
    /// scratch.
    /// </summary>
    private void StartNewMap() {
        SetLoadingScreen(true);
        Mode = GameState.Playing;
        ResetGameState();
        effects.Clear();
        // A new camera sized to the current viewport replaces the old one, discarding any previous
        // scroll or zoom.
        Camera = new ViewCamera(GraphicsDevice.Viewport);
        menuButtons.Clear();
        isInitialized = false;
        tileMap = new DungeonMap(Content, GraphicsDevice);
        tileMap.Generate();
        if (Player != null) {
            // Player starts at the map's centre pixel when a player object exists.
            Player.Position = tileMap.GetCenterPixel();
        }
        // tileGrid takes its dimensions from the generated Tiles array.
        tileGrid = new Tile[tileMap.Tiles.GetLength(0), tileMap.Tiles.GetLength(1)];
        // Room bounds are built before the enemy spawner is created from AltRects.
        tileMap.BuildRoomBounds();
        Enemies = new EnemySpawner(tileMap.AltRects);
        if (hasAccount && accountSession != null) {
            ActiveBattle = new Battle(true, accountSession);
            // With a live account session the battle uses it; otherwise it gets only the
            // hasAccount flag, and the log line includes that flag's value as text.
            ActiveBattle.GetLog().Add(LocalizedText.AccountSessionActive());
        } else {
            ActiveBattle = new Battle(true, hasAccount);
            ActiveBattle.GetLog().Add($"{LocalizedText.OfflineSessionPrefix()}{hasAccount}{LocalizedText.SessionSuffix()}");
        }
        ActiveBattle.SetMapName(LocalizedText.DefaultMapName());
        ActiveBattle.SetMap(tileMap);
        chatVisible = true;
        // A 1x1 white texture is created so solid colour rectangles can be drawn by stretching and
        // tinting it.
        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        DifficultyState = new DifficultySelectMenu(Font, pixelTexture2, false, false);
        DifficultyState.Show();
        HasSaveLoaded = false;
        if (ActiveBattle != null) {
            // Every session start in this file sets starting gold to 2000 once a battle exists.
            Player.Gold = 2000f;
        }
        entityPainter = new EntityPainter(tileMap, pixelTexture2.MainTexture());
        entityPainter.Resize(ScreenWidth, ScreenHeight);
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.MainTexture(), Font);
        hudReady = false;
        Messages.Add(LocalizedText.NewMapStarted());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Builds a play session from saved custom map data; null data falls back to a generated
    /// dungeon through StartNewMap.
    /// </summary>
    private void LoadMapFromData(CustomMapData data) {
        if (data == null) {
            StartNewMap();
            return;
        }
        SetLoadingScreen(true);
        Mode = GameState.Playing;
        ResetGameState();
        effects.Clear();
        Camera = new ViewCamera(GraphicsDevice.Viewport);
        menuButtons.Clear();
        isInitialized = false;
        tileMap = new DungeonMap(Content, GraphicsDevice);
        // Grid and blocker layers come from the map data; the map is then flagged as generated and
        // its grids allocated. A TMX file is loaded only when a non-blank path is stored.
        tileMap.LoadWithBlockers(data.GetGridAsArray(), data.GetSubGridAsArray());
        tileMap.IsGenerated = true;
        tileMap.AllocateGrids();
        if (!string.IsNullOrWhiteSpace(data.TmxPath)) {
            tileMap.LoadMap2(data.TmxPath, GraphicsDevice);
        }

        int size = tileMap.TileSize();
        tileMap.AltRects.Clear();
        // Mob spawners with a negative coordinate are skipped; a repeated cell overwrites its
        // earlier entry because AltRects is keyed by cell.
        foreach (PointData spawner in data.MobSpawners) {
            Point cell = spawner.ToPoint();
            if (cell.X >= 0 && cell.Y >= 0) {
                tileMap.AltRects[cell] = new Rectangle(cell.X * size, cell.Y * size, size, size);
            }
        }
        // With no valid spawner, the first open tile (value 0) is used, scanning inner tiles only:
        // x from 1, and y from 1 within each x. If Tiles[1, *] has no 0 but Tiles[2, 3] is 0, the
        // one spawner is at (2, 3) with rectangle (2 * size, 3 * size, size, size).
        if (tileMap.AltRects.Count == 0) {
            for (int x = 1; x < tileMap.Rows() - 1; x++) {
                for (int y = 1; y < tileMap.Columns() - 1; y++) {
                    if (tileMap.Tiles[x, y] == 0) {
                        tileMap.AltRects[new Point(x, y)] = new Rectangle(x * size, y * size, size, size);
                        // The inner break only ends the y loop; the count check below then ends
                        // the x loop.
                        break;
                    }
                }
                if (tileMap.AltRects.Count > 0) {
                    break;
                }
            }
        }

        tileMap.Hotspots.Clear();
        // Player spawn points with a negative coordinate are dropped.
        foreach (PointData spawn in data.PlayerSpawns) {
            Point cell = spawn.ToPoint();
            if (cell.X >= 0 && cell.Y >= 0) {
                tileMap.Hotspots.Add(cell);
            }
        }
        // Decorations are applied only when the list exists and is non-empty.
        if (data.Decorations != null && data.Decorations.Count > 0) {
            tileMap.SetDecorations(data.Decorations);
        }

        // tileGrid here is sized from Rows() and Columns().
        tileGrid = new Tile[tileMap.Rows(), tileMap.Columns()];
        tileMap.BuildRoomBounds();
        Enemies = new EnemySpawner(tileMap.AltRects);
        if (hasAccount && accountSession != null) {
            ActiveBattle = new Battle(true, accountSession);
            Messages.Add(LocalizedText.AccountSessionActive());
            LogTimes.Add(0f);
        } else {
            ActiveBattle = new Battle(true, hasAccount);
        }
        ActiveBattle.SetMapName(LocalizedText.DefaultMapName());
        ActiveBattle.SetMap(tileMap);
        chatVisible = true;

        // The player starts at the open tile FindNearestOpenTile returns for the first spawn
        // point, with 12 passed as its second argument.
        if (tileMap.Hotspots.Count > 0) {
            Point start = tileMap.FindNearestOpenTile(tileMap.Hotspots[0], 12);
            Player.Position = TileToScreen(start);
        } else {
            // Without spawn points the player goes to the centre of the first inner open tile:
            // tile (2, 3) with 32 pixel tiles gives (80, 112).
            for (int x = 1; x < tileMap.Rows() - 1; x++) {
                for (int y = 1; y < tileMap.Columns() - 1; y++) {
                    if (tileMap.Tiles[x, y] == 0) {
                        Player.Position = new Vector2(x * tileMap.TileSize() + tileMap.TileSize() / 2f, y * tileMap.TileSize() + tileMap.TileSize() / 2f);
                        break;
                    }
                }
                // The outer loop stops once Player.Position is no longer Vector2.Zero after a
                // column pass.
                if (Player.Position != Vector2.Zero) {
                    break;
                }
            }
        }

        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        DifficultyState = new DifficultySelectMenu(Font, pixelTexture2, false, false);
        DifficultyState.Show();
        HasSaveLoaded = false;
        if (ActiveBattle != null) {
            Player.Gold = 2000f;
        }
        entityPainter = new EntityPainter(tileMap, pixelTexture2.MainTexture());
        entityPainter.Resize(ScreenWidth, ScreenHeight);
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.MainTexture(), Font);
        hudReady = false;
        // The log line appends the map's name to the localized loaded text.
        Messages.Add(LocalizedText.CustomMapLoaded() + data.Name);
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Starts an empty 20 by 20 map for editing: tiles default to 0, the map is not marked
    /// generated, and no tile grid, spawner or entity painter is created.
    /// </summary>
    private void StartBlankMap() {
        SetLoadingScreen(true);
        Mode = GameState.Playing;
        effects.Clear();
        ResetGameState();
        Camera = new ViewCamera(GraphicsDevice.Viewport);
        menuButtons.Clear();
        tileMap = new DungeonMap(Content, GraphicsDevice);
        tileMap.Tiles = new int[20, 20];
        tileMap.IsGenerated = false;
        tileGrid = null;
        // The battle here is built with false as its first argument, unlike the generated and
        // custom map sessions.
        ActiveBattle = new Battle(false, hasAccount);
        isInitialized = true;
        currentMapName = LocalizedText.UntitledMap();
        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        if (ActiveBattle != null) {
            Player.Gold = 2000f;
        }
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.MainTexture(), Font);
        Messages.Add(LocalizedText.BlankMapStarted());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Starts an empty untitled session with an empty spawner and no entity painter, marking the
    /// session loaded, initialized and account-backed.
    /// </summary>
    private void StartPreviewSession() {
        SetLoadingScreen(true);
        Mode = GameState.Playing;
        effects.Clear();
        ResetGameState();
        Camera = new ViewCamera(GraphicsDevice.Viewport);
        menuButtons?.Clear();
        tileMap = new DungeonMap(Content, GraphicsDevice);
        tileGrid = null;
        Enemies = new EnemySpawner(new Dictionary<Point, Rectangle>());
        isLoaded = true;
        hasAccount = true;
        isInitialized = true;
        currentMapName = LocalizedText.UntitledMap();
        ActiveBattle = new Battle(false, true);
        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        AddReadyMessage();
        if (ActiveBattle != null) {
            Player.Gold = 2000f;
        }
        entityPainter = null;
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.MainTexture(), Font);
        Messages.Add(LocalizedText.BlankMapStarted());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Same setup as StartPreviewSession but also creates a DesktopMenu, skips the loading screen
    /// and adds only the ready message.
    /// </summary>
    private void StartDebugSession() {
        Mode = GameState.Playing;
        effects.Clear();
        ResetGameState();
        ScreenManager = new DesktopMenu(UiDesktop, 6, null, null);
        Camera = new ViewCamera(GraphicsDevice.Viewport);
        menuButtons?.Clear();
        tileMap = new DungeonMap(Content, GraphicsDevice);
        tileGrid = null;
        Enemies = new EnemySpawner(new Dictionary<Point, Rectangle>());
        isLoaded = true;
        hasAccount = true;
        isInitialized = true;
        currentMapName = LocalizedText.UntitledMap();
        ActiveBattle = new Battle(false, true);
        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        AddReadyMessage();
        if (ActiveBattle != null) {
            Player.Gold = 2000f;
        }
        entityPainter = null;
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.MainTexture(), Font);
    }

    private void AddReadyMessage() {
        Messages.Add(LocalizedText.ReadyMessage());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Shows the account screen and connects or refreshes the account session. keepPendingAction
    /// false discards any queued action.
    /// </summary>
    private void ShowAccountScreen(bool showLoading, bool keepPendingAction = false) {
        SetLoadingScreen(showLoading);
        if (!keepPendingAction) {
            pendingAction = null;
        }
        // Screen events are subscribed only when the screen is first created, so repeated calls
        // never attach duplicate handlers.
        if (accountScreen == null) {
            accountScreen = new AccountScreen2();
            accountScreen.Closed += StopMusicAndShowUi;
            accountScreen.AccountSelected += ApplySavedMap;
            accountScreen.MessageShown += ShowMessageText;
            accountScreen.Confirmed += ConfirmSelection;
            accountScreen.Cancelled += CancelSelection;
        }
        if (accountSession == null) {
            accountSession = new global::Gameplay.Ui.AccountSession();
            accountSession.OnStatus(ShowMatchingLine);
            accountSession.OnConnectionChanged(ShowStatusLine);
            accountSession.OnAccountsLoaded(CollectCreepPositions);
            accountSession.Start();
        }
        accountScreen.SetReturning(keepPendingAction);
        // The account list and status are cleared before showing, so stale results from an earlier
        // visit are not displayed.
        accountScreen.SetAccounts(null);
        accountScreen.ClearStatus();
        accountScreen.Show();
        awaitingChoice = true;
        // When already connected, accounts are requested now and the screen shows its loading
        // state; otherwise only a connecting status is shown.
        if (accountSession.IsConnected()) {
            accountSession.RequestAccounts();
            accountScreen.SetLoading(true);
            return;
        }
        accountScreen.SetStatus(LocalizedText.ConnectingAccount());
    }

    /// <summary>
    /// A null selection is ignored; otherwise the account's name is used as the map name to load.
    /// </summary>
    private void OnAccountSelected(AccountInfo account) {
        if (account == null) {
            return;
        }
        LoadMapByName(account.GetName());
    }

    /// <summary>
    /// Blank or whitespace names are ignored. The loading screen state picks between the preview
    /// and debug sessions.
    /// </summary>
    private void StartTmxImport(string name) {
        if (string.IsNullOrWhiteSpace(name)) {
            return;
        }
        hasAccount = true;
        if (IsLoadingScreen()) {
            StartPreviewSession();
            // The name is set after the session starts because both start methods reset
            // currentMapName to the untitled text.
            currentMapName = name;
            return;
        }
        StartDebugSession();
        currentMapName = name;
    }

    /// <summary>
    /// Blank names are ignored; with the loading screen active the map loads as a file, otherwise
    /// remotely.
    /// </summary>
    private void LoadMapByName(string name) {
        if (string.IsNullOrWhiteSpace(name)) {
            return;
        }
        hasAccount = true;
        if (IsLoadingScreen()) {
            LoadMapFile(name);
            return;
        }
        LoadRemoteMap(name);
    }

    /// <summary>
    /// Sets up an empty session for a named map file: loaded and initialized are cleared and the
    /// battle gets the account session.
    /// </summary>
    private void LoadMapFile(string name) {
        SetLoadingScreen(true);
        Mode = GameState.Playing;
        effects.Clear();
        ResetGameState();
        Camera = new ViewCamera(GraphicsDevice.Viewport);
        menuButtons.Clear();
        Messages.Add(LocalizedText.LoadingMapFile());
        LogTimes.Add(0f);
        tileMap = new DungeonMap(Content, GraphicsDevice);
        tileGrid = null;
        Enemies = new EnemySpawner(new Dictionary<Point, Rectangle>());
        isLoaded = false;
        isInitialized = false;
        currentMapName = LocalizedText.UntitledMap();
        ActiveBattle = new Battle(false, accountSession);
        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        // The battle receives the map before its name.
        ActiveBattle.SetMap(tileMap);
        ActiveBattle.SetMapName(name);
        chatVisible = true;
        isMenuOpen = false;
        if (ActiveBattle != null) {
            Player.Gold = 2000f;
        }
        entityPainter = null;
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.MainTexture(), Font);
        Messages.Add(LocalizedText.MapFileLoaded());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Remote counterpart of LoadMapFile: it creates a DesktopMenu and does not switch on the
    /// loading screen.
    /// </summary>
    private void LoadRemoteMap(string name) {
        Mode = GameState.Playing;
        effects.Clear();
        ResetGameState();
        ScreenManager = new DesktopMenu(UiDesktop, 6, null, null);
        Camera = new ViewCamera(GraphicsDevice.Viewport);
        menuButtons.Clear();
        Messages.Add(LocalizedText.LoadingRemoteMap());
        LogTimes.Add(0f);
        tileMap = new DungeonMap(Content, GraphicsDevice);
        tileGrid = null;
        Enemies = new EnemySpawner(new Dictionary<Point, Rectangle>());
        isLoaded = false;
        isInitialized = false;
        currentMapName = LocalizedText.UntitledMap();
        ActiveBattle = new Battle(false, accountSession);
        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        ActiveBattle.SetMap(tileMap);
        ActiveBattle.SetMapName(name);
        chatVisible = true;
        isMenuOpen = false;
        if (ActiveBattle != null) {
            Player.Gold = 2000f;
        }
        entityPainter = null;
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.MainTexture(), Font);
        Messages.Add(LocalizedText.RemoteMapLoaded());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Opens the settings panel held in ammoBar, creating it and its close handler on first use,
    /// and sets isLoadingShown.
    /// </summary>
    private void ShowLoadingScreen() {
        if (ammoBar == null) {
            ammoBar = new SettingsPanel(Font, PixelTexture);
            ammoBar.OnClose = ApplySettingsAndClear;
        }
        ammoBar.Open();
        isLoadingShown = true;
    }

    /// <summary>
    /// True only when the HUD is hidden, the game is in the Menu state and the first button carries
    /// the localized ready label; the count check comes first so an empty list never reaches the
    /// index.
    /// </summary>
    private bool IsMenuReady =>
        !HudVisible
        && Mode == GameState.Menu
        && menuButtons != null
        && menuButtons.Count > 0
        && menuButtons[0].Text == LocalizedText.MenuReadyLabel();

    /// <summary>
    /// Opens the achievements panel, creating it once, and sets hoverActive; the panel's close
    /// handler is ClearHover.
    /// </summary>
    private void ShowConfirmDialog() {
        if (achievements == null) {
            achievements = new Achievements2(Font, PixelTexture);
            achievements.OnClose = ClearHover;
        }
        achievements.Open();
        hoverActive = true;
    }

    /// <summary>
    /// Opens the error dialog, creating it once, and sets ignoreInput; its close request calls
    /// ClearIgnoreInput.
    /// </summary>
    private void ShowErrorDialog() {
        if (errorDialog == null) {
            errorDialog = new AccountScreen(Font, PixelTexture);
            errorDialog.CloseRequested = ClearIgnoreInput;
        }
        errorDialog.Open();
        ignoreInput = true;
    }

    /// <summary>
    /// The leaderboard needs a signed-in account; otherwise a message and the error dialog are
    /// shown instead.
    /// </summary>
    private void ShowLeaderboard() {
        customMapPending = false;
        if (!global::Game.Ui.AccountSession.IsSignedIn()) {
            Messages.Add(LocalizedText.LeaderboardSignInRequired());
            LogTimes.Add(0f);
            ShowErrorDialog();
            return;
        }
        // Panel callbacks are bound once at creation; select, confirm and create each route to a
        // timed-action scheduler.
        if (leaderboardPanel == null) {
            leaderboardPanel = new LeaderboardPanel(Font, PixelTexture);
            leaderboardPanel.OnClose = ClearPreview;
            leaderboardPanel.OnSelect = StartTimedAction;
            leaderboardPanel.OnConfirm = ScheduleTimedAction;
            leaderboardPanel.OnCreate = ScheduleZeroTimedAction;
        }
        leaderboardPanel.Open();
        // isAwaitingInput is cleared again when StartRoguelikeRun begins a run.
        isAwaitingInput = true;
    }

    /// <summary>
    /// Switches to the Title state, clears effects and buttons, and shows the map list screen,
    /// creating it on first use.
    /// </summary>
    private void ShowMapList() {
        Mode = GameState.Title;
        effects.Clear();
        menuButtons.Clear();
        if (mapList == null) {
            mapList = new MapListScreen();
        }
        mapList.Show();
    }

    /// <summary>
    /// Opens the shared editor screen on the given map in the Options state.
    /// </summary>
    public void ShowMapEditor(CustomMapData map) {
        Mode = GameState.Options;
        menuButtons.Clear();
        if (mapEditor == null) {
            mapEditor = new MapEditorScreen();
        }
        mapEditor.Show(map);
    }

    /// <summary>
    /// Same as ShowMapEditor but the editor opens from a TMX file path.
    /// </summary>
    public void ShowMapEditorFromTmx(string tmxPath) {
        Mode = GameState.Options;
        menuButtons.Clear();
        if (mapEditor == null) {
            mapEditor = new MapEditorScreen();
        }
        mapEditor.ShowFromTmx(tmxPath);
    }

    /// <summary>
    /// Hides the editor when it exists, then returns to the map list.
    /// </summary>
    public void CloseMapEditor() {
        mapEditor?.Hide();
        ShowMapList();
    }

    /// <summary>
    /// Button rectangle 280 by 46, centred horizontally with its bottom edge 120 pixels above the
    /// screen bottom: on 1280 by 720 it is (500, 554, 280, 46).
    /// </summary>
    private Rectangle GetButtonBounds2() {
        int width = 280;
        int height = 46;
        return new Rectangle((ScreenWidth - width) / 2, ScreenHeight - height - 120, width, height);
    }

    /// <summary>
    /// Leaves custom map preview, resets the game and returns to the editor state; the editor
    /// resumes only when it has been created.
    /// </summary>
    internal void ResumeEditor() {
        isCustomMapPreview = false;
        ResetGame();
        Mode = GameState.Options;
        menuButtons.Clear();
        effects.Clear();
        mapEditor?.ResumeFromPreview();
    }
}
