/*
 * Sets up and switches game sessions and routes account-screen choices for the main game class.
 * Session setup runs in a fixed order: a reset clears state and rebuilds the camera, a level step
 * creates a fresh DungeonMap, and grid and spawner steps size themselves from that map. A
 * rendering step then builds painters and places starting units on the map. The account and
 * custom-map handlers keep shared flags (hasAccount, customMapPending, awaitingChoice,
 * pendingAction) in step before handing off to the next screen. The file also holds unit-ownership
 * predicates and small drawing helpers for shadowed text, sheared gradient bars and queued draw
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Boss;
using Buffers;
using EvvaBex.Interfaces;
using EvvaBex.Settings;
using Game;
using Game.Ui;
using Gameplay.Ui;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
    /// <summary>
    /// P/Invoke into the Windows user32 library; the result is written into the WorkAreaRect passed
    /// by ref, and the return value reports whether the call succeeded.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref WorkAreaRect pvParam, int fWinIni);

    /// <summary>
    /// Starts a session on Easy with a save treated as loaded, the HUD not ready and a new
    /// ProgressTracker as the message log.
    /// </summary>
    private void SetupDefaultSession()
    {
        DifficultyState = new DifficultySelectMenu(Font, pixelTexture2, false, false);
        DifficultyState.ShowDifficulty(DifficultyLevel.Easy);
        ApplyDifficulty(DifficultyLevel.Easy);
        HasSaveLoaded = true;
        hudReady = false;
        IsEnemyAlive = true;
        if (Player != null)
        {
            // Raises gold to a floor of 5000 without lowering it: 1200 becomes 5000, while 8000
            // stays 8000.
            Player.Gold = Math.Max(Player.Gold, 5000);
        }
        MessageLog = new ProgressTracker();
    }

    /// <summary>
    /// Puts the game back into Playing with effects and menu buttons cleared and isInitialized
    /// lowered; ResetRunStateB and ResetRunStateC perform the same steps.
    /// </summary>
    private void ResetRunStateA()
    {
        Mode = GameState.Playing;
        ResetGameState();
        effects.Clear();
        // A new camera is built from the current viewport, so it matches the present screen size.
        Camera = new Camera2D(GraphicsDevice.Viewport);
        menuButtons.Clear();
        isInitialized = false;
    }

    /// <summary>
    /// Replaces the map with a newly generated maze; any previous tileMap is dropped.
    /// </summary>
    private void CreateLevelStandard()
    {
        tileMap = new DungeonMap(Content, GraphicsDevice);
        tileMap.GenerateMaze();
        if (Player != null)
        {
            // The player, when one exists, is moved to the centre pixel of the new map.
            Player.Position = tileMap.GetCenterPixel();
        }
    }

    private void BuildTileGrid()
    {
        // The grid takes its dimensions from tileMap.Tiles, so this must run after a level has
        // been created; its cells start as default values.
        tileGrid = new Tile[tileMap.Tiles.GetLength(0), tileMap.Tiles.GetLength(1)];
        tileMap.BuildRoomBounds();
    }

    private void BuildSpawnIndex()
    {
        // Builds the spawner from the AltRects of the current map, so it must follow map creation.
        Enemies = new global::Game.EnemySpawner(tileMap.AltRects);
    }

    private void InitializeRendering()
    {
        // A 1x1 white texture that can be stretched and tinted when drawn.
        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        chatVisible = true;
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        // Painters depend on tileMap, pixelTexture2 and the screen size, so the map must exist
        // before this method runs.
        entityPainter = new EntityPainter(tileMap, pixelTexture2.GetTexture());
        entityPainter.Resize(ScreenWidth, ScreenHeight);
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.GetTexture(), Font);
        // Places a single starting unit at the map cursor, owned by the player; the out unit is
        // not kept.
        TryPlaceUnit(tileMap.Cursor(), LocalizedText.fJ(), Player.GetId(), false, out GameContext unit, false);
    }

    /// <summary>
    /// Shows the difficulty menu in its alternate mode and logs a start message with the number 300
    /// inserted between two localized pieces.
    /// </summary>
    private void SetupStartPrompt()
    {
        DifficultyState = new DifficultySelectMenu(Font, pixelTexture2, true, false);
        DifficultyState.Show();
        HasSaveLoaded = false;
        hudReady = false;
        Messages.Add($"{LocalizedText.LD()}{300}{LocalizedText.Ld()}");
        // Messages and LogTimes are appended in pairs so each message has a matching time,
        // starting at 0.
        LogTimes.Add(0f);
    }

    private void ResetRunStateB()
    {
        Mode = GameState.Playing;
        ResetGameState();
        effects.Clear();
        Camera = new Camera2D(GraphicsDevice.Viewport);
        menuButtons.Clear();
        isInitialized = false;
    }

    private void CreateLevelAlternate()
    {
        tileMap = new DungeonMap(Content, GraphicsDevice);
        // Same flow as CreateLevelStandard, but the map is generated as a lava cave.
        tileMap.GenerateLavaCave();
        if (Player != null)
        {
            Player.Position = tileMap.GetCenterPixel();
        }
    }

    private void BuildTileGridAlt()
    {
        tileGrid = new Tile[tileMap.Tiles.GetLength(0), tileMap.Tiles.GetLength(1)];
        tileMap.BuildRoomBounds();
    }

    private void BuildSpawnIndexAlt()
    {
        Enemies = new global::Game.EnemySpawner(tileMap.AltRects);
    }

    private void InitializeRenderingWithHud()
    {
        pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
        pixelTexture.SetData(new[] { Color.White });
        chatVisible = true;
        Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
        entityPainter = new EntityPainter(tileMap, pixelTexture2.GetTexture());
        entityPainter.Resize(ScreenWidth, ScreenHeight);
        backgroundPainter = new BackgroundPainter();
        backgroundPainter.Load(pixelTexture2.GetTexture(), Font);
        GameContext startUnit, unit;
        // Places six player-owned units at different map anchor points; unit is overwritten each
        // time, and only the last placement's result is kept, in startUnit.
        TryPlaceUnit(tileMap.Anchor(), LocalizedText.ee(), Player.GetId(), false, out unit, false);
        TryPlaceUnit(tileMap.Origin(), LocalizedText.eV(), Player.GetId(), false, out unit, false);
        TryPlaceUnit(tileMap.Cursor2(), LocalizedText.fe(), Player.GetId(), false, out unit, false);
        TryPlaceUnit(tileMap.Target(), LocalizedText.ed(), Player.GetId(), false, out unit, false);
        TryPlaceUnit(tileMap.End(), LocalizedText.eE(), Player.GetId(), false, out unit, false);
        TryPlaceUnit(tileMap.Start(), LocalizedText.ER(), Player.GetId(), false, out startUnit, false);
        // startUnit is null when the last placement produces no unit; labelling is then skipped,
        // and lockedTarget is set to null.
        if (startUnit != null)
        {
            startUnit.IsLabeled = true;
            startUnit.Label = LocalizedText.LE();
        }
        lockedTarget = startUnit;
        // Health starts at 3, and each HUD subsystem below is replaced with a new instance, which
        // drops any earlier state.
        HealthCurrent = 3;
        ShowTimer = false;
        ParticleFactory = null;
        inventory = new CardPainter();
        LootTable = new EnemySpawner2();
        AchievementTracker = new InputHandler();
        CutsceneDirector = new MissionTracker();
        Achievements = new AchievementLog();
        WeaponWheel = new CameraShake();
        Journal = new Cooldowns();
        MapLegend = new LightingSystem();
        Compass = new Ambience();
        ChatBox = new TimelinePicker();
        Dispatcher = new global::Game.Ui.EnemySpawner();
        // The row callback is wired before ResetState runs, so row changes raised from then on
        // reach OnRenderRowChanged.
        ChatBox.row = OnRenderRowChanged;
        ResetState();
    }

    /// <summary>
    /// Moves the camera to the new row, then applies a choice to the compass: Choice0 when the row
    /// is locked, otherwise the slot's own choice.
    /// </summary>
    private void OnRenderRowChanged(int row, Bounds.Slot slot)
    {
        camera.SetRow(row, slot.Value);
        Compass?.Apply(Bounds.IsLocked(row) ? Selection.Choice0 : slot.Choice, row);
    }

    private void AddInitialMessage()
    {
        // With a character id above zero, only a message is logged; otherwise the run is saved and
        // a three-part message is logged, with its middle part chosen by IsRanked.
        DifficultyState = new DifficultySelectMenu(Font, pixelTexture2, false, true);
        HasSaveLoaded = false;
        hudReady = false;
        if (CharacterId > 0L)
        {
            Messages.Add(LocalizedText.Le());
            LogTimes.Add(0f);
            return;
        }
        LeaderboardApplied = true;
        SaveRun();
        Messages.Add(LocalizedText.Hz() + (IsRanked ? LocalizedText.Lf() : LocalizedText.LF()) + LocalizedText.LG());
        LogTimes.Add(0f);
    }

    private void ResetRunStateC()
    {
        Mode = GameState.Playing;
        ResetGameState();
        effects.Clear();
        Camera = new Camera2D(GraphicsDevice.Viewport);
        menuButtons.Clear();
        isInitialized = false;
    }

    /// <summary>
    /// Builds an empty map and sizes the tile grid in one step, combining level creation with
    /// BuildTileGrid.
    /// </summary>
    private void CreateLevelAndGrid()
    {
        tileMap = new DungeonMap(Content, GraphicsDevice);
        tileMap.ClearToEmpty();
        if (Player != null)
        {
            Player.Position = tileMap.GetCenterPixel();
        }
        tileGrid = new Tile[tileMap.Tiles.GetLength(0), tileMap.Tiles.GetLength(1)];
        tileMap.BuildRoomBounds();
    }

    /// <summary>
    /// Shows chat, clears the particle factory and replaces GameSettings with a new Entity.
    /// </summary>
    private void ResetSession()
    {
        chatVisible = true;
        ParticleFactory = null;
        GameSettings = new Entity();
    }

    private void QueueLgMessage()
    {
        hudReady = false;
        Messages.Add(LocalizedText.Lg());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// The panel handlers below set hasAccount first and then hand off to the next screen or level
    /// builder.
    /// </summary>
    private void ShowPanel()
    {
        hasAccount = true;
        ShowAccountScreen(false, false);
    }

    private void ClosePanel()
    {
        hasAccount = false;
        SetupEditorCallbacks();
    }

    private void ClosePanelAndRefresh()
    {
        hasAccount = false;
        BuildEmptyLevel();
    }

    private void RunPostUpdate()
    {
        ResetGame();
    }

    /// <summary>
    /// ClearCustomMapAndRefresh and ClearCustomMapAndReset differ only in the IsDirty value they
    /// leave before building the default level.
    /// </summary>
    private void ClearCustomMapAndRefresh()
    {
        customMapPending = false;
        currentCustomMap = null;
        IsDirty = false;
        BuildDefaultLevel();
    }

    /// <summary>
    /// Keeps the chosen map as currentCustomMap and clears the pending flag before building the
    /// level from it.
    /// </summary>
    private void LoadCustomMap2(EvvaBex.MapEditor.CustomMapData mapData)
    {
        customMapPending = false;
        currentCustomMap = mapData;
        IsDirty = false;
        BuildCustomLevel(mapData);
    }

    private void ClearCustomMapAndReset()
    {
        customMapPending = false;
        currentCustomMap = null;
        IsDirty = true;
        BuildDefaultLevel();
    }

    private void ClearSelection3()
    {
        customMapPending = false;
        StartFreshGame();
    }

    private void ShowPanelWithFlag()
    {
        hasAccount = true;
        ShowAccountScreen(true, false);
    }

    private void ShowPanelAndBp()
    {
        hasAccount = true;
        SetupEditorListCallbacks();
    }

    private void ShowPanelAndBr()
    {
        hasAccount = true;
        StartPreviewSession();
    }

    private void HidePanelAndBp()
    {
        hasAccount = false;
        SetupEditorListCallbacks();
    }

    private void HidePanelAndBq()
    {
        hasAccount = false;
        StartBlankMap();
    }

    private void HideAndRefresh()
    {
        SetLoadingScreen(false);
        ResetGame();
    }

    private void ClearCustomMapAndBq()
    {
        customMapPending = false;
        currentCustomMap = null;
        StartNewMap();
    }

    private void LoadCustomMapDirect(EvvaBex.MapEditor.CustomMapData mapData)
    {
        customMapPending = false;
        currentCustomMap = mapData;
        LoadMapFromData(mapData);
    }

    private void ClearSelectionAndBp()
    {
        customMapPending = false;
        BuildEditorButtons();
    }

    private void StopMusicAndShowUi()
    {
        accountSession?.Stop();
        accountScreen.Show(true);
    }

    /// <summary>
    /// Closes the account screen and ends the wait for a choice. With a pending mission, the
    /// mission starts only when an account is given, and pendingAction is left set.
    /// </summary>
    private void ApplySavedMap(AccountInfo account)
    {
        accountScreen.Hide();
        awaitingChoice = false;
        if (pendingAction.HasValue)
        {
            if (account != null)
            {
                StartMission(pendingAction.Value.Item1, pendingAction.Value.Item2, false, account.GetName());
            }
            return;
        }
        // Without a pending action the account, which may be null, goes to OnAccountSelected.
        OnAccountSelected(account);
    }

    /// <summary>
    /// Same routing as ApplySavedMap, but keyed on a name: a null, empty or whitespace name starts
    /// no mission.
    /// </summary>
    private void ShowMessageText(string name)
    {
        accountScreen.Hide();
        awaitingChoice = false;
        if (pendingAction.HasValue)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                StartMission(pendingAction.Value.Item1, pendingAction.Value.Item2, false, name);
            }
            return;
        }
        StartTmxImport(name);
    }

    /// <summary>
    /// With a pending mission, the mission starts with the true flag and no name. Otherwise the
    /// account flag is set and the route depends on whether the loading screen is showing.
    /// </summary>
    private void ConfirmSelection()
    {
        accountScreen.Hide();
        awaitingChoice = false;
        if (pendingAction.HasValue)
        {
            StartMission(pendingAction.Value.Item1, pendingAction.Value.Item2, true, (string)null);
            return;
        }
        hasAccount = true;
        if (IsLoadingScreen())
        {
            SetupEditorListCallbacks();
            return;
        }
        SetupEditorCallbacks();
    }

    /// <summary>
    /// Cancelling a pending mission clears it and returns to the leaderboard. Otherwise the route
    /// depends on the loading screen, as in ConfirmSelection.
    /// </summary>
    private void CancelSelection()
    {
        accountScreen.Hide();
        awaitingChoice = false;
        if (pendingAction.HasValue)
        {
            pendingAction = null;
            ShowLeaderboard();
            return;
        }
        if (IsLoadingScreen())
        {
            BuildEditorButtons();
            return;
        }
        StartFreshGame();
    }

    /// <summary>
    /// Forwards text to the account screen only when it contains the localized marker; text is read
    /// only when accountScreen is set.
    /// </summary>
    private void ShowMatchingLine(string text)
    {
        if (accountScreen != null && text.Contains(LocalizedText.LH()))
        {
            accountScreen.SetMessage(text);
        }
    }

    /// <summary>
    /// A success outside a choice wait changes nothing; a failure always sets the failure status
    /// and message.
    /// </summary>
    private void ShowStatusLine(bool success)
    {
        if (success && awaitingChoice)
        {
            accountScreen.SetStatus(LocalizedText.Lh());
            accountScreen?.SetMessage(LocalizedText.LI());
            return;
        }
        if (!success)
        {
            accountScreen.SetStatus(LocalizedText.Li());
            accountScreen?.SetMessage(LocalizedText.LJ());
        }
    }

    /// <summary>
    /// Hands the account list to the account screen as it stands.
    /// </summary>
    private void CollectCreepPositions(List<AccountInfo> accounts)
    {
        accountScreen.SetAccounts(accounts);
    }

    private void ApplySettingsAndClear()
    {
        isLoadingShown = false;
        SettingsManager.ApplySettings();
    }

    private void ClearHover()
    {
        hoverActive = false;
    }

    private void ClearIgnoreInput()
    {
        ignoreInput = false;
    }

    private void ClearPreview()
    {
        isAwaitingInput = false;
    }

    /// <summary>
    /// Starts a run at once with the given seed, while ScheduleTimedAction passes the same
    /// arguments to QueueAction instead.
    /// </summary>
    private void StartTimedAction(long seed, bool ranked)
    {
        StartRoguelikeRun(seed, ranked);
    }

    private void ScheduleTimedAction(long seed, bool ranked)
    {
        QueueAction(seed, ranked);
    }

    /// <summary>
    /// Starts a run with seed 0.
    /// </summary>
    private void ScheduleZeroTimedAction(bool ranked)
    {
        StartRoguelikeRun(0L, ranked);
    }

    private void RunBkStep()
    {
        SetupMenuCallbacks();
    }

    private void RunBnStep()
    {
        ContinueOrStart();
    }

    private void RunBoStep()
    {
        ReturnToEditor();
    }

    private void RunBvStep()
    {
        ShowMapList();
    }

    private void RunBuStep()
    {
        ShowErrorDialog();
    }

    private void RunBsStep()
    {
        ShowLoadingScreen();
    }

    private void RunCxStep()
    {
        QuitGame();
    }

    private void RunCWStep()
    {
        ResetSelectionState();
    }

    private void RunAkStep()
    {
        ToggleFullscreen();
    }

    private void RunByStep()
    {
        ResetGame();
    }

    /// <summary>
    /// Matches living units of this kind owned by the player; the predicates below follow the same
    /// pattern with other kinds.
    /// </summary>
    private bool IsOwnedActiveTower(GameContext unit)
    {
        return unit.Kind == LocalizedText.fJ() && unit.IsAlive() && unit.OwnerId == Player.GetId();
    }

    /// <summary>
    /// Unlike the other predicates, this one has no IsAlive check, so dead units of this kind also
    /// match.
    /// </summary>
    private bool IsOwnedTypeA(GameContext unit)
    {
        return unit.Kind == LocalizedText.ee() && unit.OwnerId == Player.GetId();
    }

    private bool IsOwnedActiveSpawn(GameContext unit)
    {
        return unit.Kind == LocalizedText.eV() && unit.OwnerId == Player.GetId() && unit.IsAlive();
    }

    private bool IsOwnedHeroMatch(GameContext unit)
    {
        return unit.Kind == LocalizedText.Hr() && unit.OwnerId == Player.GetId() && unit.IsAlive();
    }

    private bool IsOwnedBossMatch(GameContext unit)
    {
        return unit.Kind == LocalizedText.Hs() && unit.OwnerId == Player.GetId() && unit.IsAlive();
    }

    /// <summary>
    /// The kind comes from Board, so Board must already be built.
    /// </summary>
    private bool IsOwnedMusicObject(GameContext unit)
    {
        return unit.Kind == Board.GetMusicKind() && unit.OwnerId == Player.GetId() && unit.IsAlive();
    }

    /// <summary>
    /// Records one draw command with a Timer value computed from its position. For example,
    /// position (10,20), Alpha 2 and offset 0.5 give 14.5 normally, or 10.5 when fading.
    /// </summary>
    private void AddDrawCommand(byte index, object tag, Vector2 position, bool isVisible, float depthOffset, ref DrawContext2 context)
    {
        ParticleData command = default;
        // When fading, only Y is scaled. Otherwise X+Y is scaled and 1 is subtracted. With float
        // maths, an Alpha of 0 yields infinity or NaN rather than an exception.
        command.Timer = context.IsFading
            ? position.Y / context.Alpha + depthOffset
            : (position.X + position.Y) / context.Alpha - 1f + depthOffset;
        command.Index = index;
        command.Tag = tag;
        command.Position = position;
        command.IsVisible = isVisible;
        commands.Add(command);
    }

    /// <summary>
    /// Returns the next value from Rng.
    /// </summary>
    private int NextRandomIndex(Affinity affinity)
    {
        return Rng.Next();
    }

    private bool IsOwnedBossTarget(GameContext unit)
    {
        return unit.Kind == LocalizedText.Hs() && unit.IsAlive() && unit.OwnerId == Player.GetId();
    }

    /// <summary>
    /// Shows the difficulty menu again when one exists; otherwise does nothing.
    /// </summary>
    private void RefreshOverlay()
    {
        DifficultyState?.Show();
    }

    /// <summary>
    /// Draws the bar one pixel row at a time, blending from startColor to endColor. With width 0 or
    /// less, or rows 0 or less, nothing is drawn.
    /// </summary>
    private void DrawGradientBar(float x, float width, float top, int rows, Color startColor, Color endColor, ref DrawContext context)
    {
        if (width <= 0f)
        {
            return;
        }
        for (int i = 0; i < rows; i++)
        {
            float y = top + i;
            // With 3 rows, t is 0, 0.5 and 1; a single row uses t = 0 to avoid dividing by zero.
            float t = rows > 1 ? (float)i / (rows - 1) : 0f;
            // Each row is shifted left by 0.75 per pixel below context.Rotation, giving a slanted
            // edge. For example, with Rotation 10, rows at y 10, 11 and 12 shift by 0, -0.75 and
            // -1.5.
            spriteBatch.Draw(context.Texture, new Vector2(context.Scale + x + (context.Rotation - y) * 0.75f, y), null, Color.Lerp(startColor, endColor, t), 0f, Vector2.Zero, new Vector2(width, 1f), SpriteEffects.None, 0f);
        }
    }

    private static void DrawShadowedText(string text, Vector2 position, float scale, Color color, ref TextDrawData data)
    {
        // The position is truncated to whole pixels so the text stays aligned to the pixel grid.
        position = new Vector2((int)position.X, (int)position.Y);
        // The shadow is drawn first, 2 pixels down-right at 80% black, so the real text covers it.
        data.Batch.DrawString(data.Font, text, position + new Vector2(2f, 2f), Color.Black * 0.8f, 0f, Vector2.Zero, scale * data.Size, SpriteEffects.None, 0f);
        data.Batch.DrawString(data.Font, text, position, color, 0f, Vector2.Zero, scale * data.Size, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Uses the same scale times data.Size as DrawShadowedText, so the measured size matches the
    /// drawn text without its shadow offset.
    /// </summary>
    private static Vector2 MeasureText(string text, float scale, ref TextDrawData data)
    {
        return data.Font.MeasureString(text) * (scale * data.Size);
    }

    /// <summary>
    /// A plain field holder for a draw: its placement plus start and end values for depth and
    /// alpha.
    /// </summary>
    private class DrawParams
    {
        public Vector2 Position;
        public Vector2 Origin;
        public float rotation;
        public Color tint;
        public float scale;
        public float startDepth;
        public float endDepth;
        public float startAlpha;
        public float endAlpha;
    }

    /// <summary>
    /// A plain field holder for a timed fade from startAlpha to endAlpha over the given duration.
    /// </summary>
    private class FadeParams
    {
        public Vector2 Position;
        public float duration;
        public float elapsed;
        public float startAlpha;
        public float endAlpha;
        public Color tint;
    }

    /// <summary>
    /// A plain field holder for a timed scale change, with a speed and a frame index.
    /// </summary>
    private class DeferredCall
    {
        public Vector2 Position;
        public float duration;
        public float elapsed;
        public float startScale;
        public float endScale;
        public float speed;
        public int frameIndex;
    }

    /// <summary>
    /// A plain field holder for tooltip text; lines, lineColors and lineOffsets are separate
    /// arrays, one entry per line.
    /// </summary>
    private sealed class TooltipContent
    {
        public string title;
        public string subtitle;
        public float width;
        public bool isWrapped;
        public string body;
        public Color textColor;
        public Vector2 offset;
        public string[] lines;
        public Color[] lineColors;
        public Vector2[] lineOffsets;
    }

    /// <summary>
    /// A holder for a column, row and layer position.
    /// </summary>
    internal sealed class Counter
    {
        public int column;
        public int row;
        public int layer;
    }
}
}
