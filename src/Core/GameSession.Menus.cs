/*
 * Draws the placement preview for a pending unit move, and builds the menus and level-start flows
 * of the game session. The menu methods work in one of three ways. Some rewire callbacks on the
 * shared map-select menu and set isConfirmShown. Some rebuild the Embers button list. Others pass
 * labelled step lists to StartSequence. The Start methods rebuild per-level state in a repeated
 * order: camera, TileMap grid, EnemySpawner, GameNetwork, a white overlay texture and
 * InventoryPanel, then a status message. Messages and MessageTimes are appended together
 * everywhere, one zero time per message, so their indexes stay paired. SaveSlotSource, the peer
 * session, is created lazily by whichever menu needs it first and is reused by later network
 * starts.
 */
using EvvaBex.MapEditor;
using App.Rendering;
using App.Strings;
using Effects2;
using Hud;
using Menus;

#nullable disable
namespace Core;

public partial class GameSession : Microsoft.Xna.Framework.Game
{
    /// <summary>
    /// Does nothing unless a move is pending and has a unit. It then draws a faded ghost of the
    /// unit at its origin, a tinted copy at the hovered cell, and a cell highlight on top.
    /// </summary>
    public void DrawCursorTile(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
    {
        if (!hasPendingMove || pendingUnit == null)
            return;
        // The scaled mouse position goes through the camera into world space and then to a cell. A
        // cell outside the grid ends the method before anything is drawn.
        Microsoft.Xna.Framework.Input.MouseState mouse = ScaledMouse.GetScaledState();
        Microsoft.Xna.Framework.Vector2 worldPosition = Camera2.ScreenToWorld(new Microsoft.Xna.Framework.Vector2(mouse.X, mouse.Y));
        Microsoft.Xna.Framework.Point cell = this.ToCellPoint(worldPosition);
        if (cell.X < 0 || cell.X >= Grid.GetWidth() || cell.Y < 0 || cell.Y >= Grid.GetHeight())
            return;
        Microsoft.Xna.Framework.Vector2 originPosition;
        Microsoft.Xna.Framework.Vector2 targetPosition;
        if (IsoGrid.IsometricEnabled)
        {
            Microsoft.Xna.Framework.Vector2 originCenter = IsoGrid.TileCenterToWorld(pendingOrigin.X, pendingOrigin.Y);
            Microsoft.Xna.Framework.Vector2 targetCenter = IsoGrid.TileCenterToWorld(cell.X, cell.Y);
            // In isometric mode the preview is a fixed 240-pixel square centred on the tile
            // centre, so its top-left corner is the centre minus 120 on each axis. For example, a
            // centre of (1000, 500) gives a top-left of (880, 380).
            int isoTileSize = 240;
            originPosition = new Microsoft.Xna.Framework.Vector2(originCenter.X - (float) (isoTileSize * 0.5), originCenter.Y - (float) (isoTileSize * 0.5));
            targetPosition = new Microsoft.Xna.Framework.Vector2(targetCenter.X - (float) (isoTileSize * 0.5), targetCenter.Y - (float) (isoTileSize * 0.5));
        }
        else
        {
            // In orthogonal mode the top-left corner is the cell times the tile size. With a tile
            // size of 64, cell (3, 5) gives (192, 320).
            originPosition = new Microsoft.Xna.Framework.Vector2(pendingOrigin.X * Grid.GetTileSize(), pendingOrigin.Y * Grid.GetTileSize());
            targetPosition = new Microsoft.Xna.Framework.Vector2(cell.X * Grid.GetTileSize(), cell.Y * Grid.GetTileSize());
        }
        if (pendingUnit.Sprite != null)
        {
            if (IsoGrid.IsometricEnabled)
            {
                int ghostSize = 240;
                // The origin ghost is drawn at 30% white, so the unit's current spot looks faded
                // while the target copy carries the tint.
                spriteBatch.Draw(pendingUnit.Sprite, new Microsoft.Xna.Framework.Rectangle((int) originPosition.X, (int) originPosition.Y, ghostSize, ghostSize), Microsoft.Xna.Framework.Color.White * 0.3f);
            }
            else
                spriteBatch.Draw(pendingUnit.Sprite, originPosition, Microsoft.Xna.Framework.Color.White * 0.3f);
        }
        bool isFree = Grid.IsFree(cell.X, cell.Y);
        // The player's cell comes from dividing the position by the tile size and truncating. The
        // Manhattan distance to the hovered cell then decides the tint. With the player at (4, 4),
        // hovering (9, 8) gives a distance of 5 + 4 = 9, which is green if the cell is free.
        // Hovering (10, 9) gives 11, which is red.
        Microsoft.Xna.Framework.Point playerCell = new Microsoft.Xna.Framework.Point((int) (LocalPlayer.Position.X / Grid.GetTileSize()), (int) (LocalPlayer.Position.Y / Grid.GetTileSize()));
        int distance = System.Math.Abs(cell.X - playerCell.X) + System.Math.Abs(cell.Y - playerCell.Y);
        Microsoft.Xna.Framework.Color tint = isFree && distance <= 10 ? Microsoft.Xna.Framework.Color.LightGreen * 0.7f : Microsoft.Xna.Framework.Color.Red * 0.7f;
        Building building;
        // A building on the cell overrides the free and range result. It gives cyan when the
        // building is enabled and is not the core kind, and red otherwise, even on a close free
        // cell.
        if (BuildingsByCell.TryGetValue(cell, out building))
        {
            if (!building.IsDisabled && building.Kind != StringTable.CoreBuildingKind())
                tint = Microsoft.Xna.Framework.Color.Cyan * 0.7f;
            else
                tint = Microsoft.Xna.Framework.Color.Red * 0.7f;
        }
        if (pendingUnit.Sprite != null)
        {
            if (IsoGrid.IsometricEnabled)
            {
                int previewSize = 240;
                spriteBatch.Draw(pendingUnit.Sprite, new Microsoft.Xna.Framework.Rectangle((int) targetPosition.X, (int) targetPosition.Y, previewSize, previewSize), tint);
            }
            else
                spriteBatch.Draw(pendingUnit.Sprite, targetPosition, tint);
        }
        // The highlight is drawn last so it sits above the preview. Isometric mode fits a tile
        // texture at 40% of the tint, and orthogonal mode fills a tile-sized pixel rectangle at
        // 30%.
        if (IsoGrid.IsometricEnabled)
            IsoGrid.DrawTileFitted(spriteBatch, textures.GetTexture022(), cell.X, cell.Y, tint * 0.4f);
        else
            spriteBatch.Draw(pixelTexture, new Microsoft.Xna.Framework.Rectangle((int) targetPosition.X, (int) targetPosition.Y, Grid.GetTileSize(), Grid.GetTileSize()), tint * 0.3f);
    }

    /// <summary>
    /// Reuses the single map-select menu, creating it only once. All eight of its callbacks are
    /// overwritten on every call, so the Standard view never runs handlers left by another menu
    /// method. Showing it sets isConfirmShown so other code knows the dialog is up.
    /// </summary>
    private void WireMainMenu()
    {
        if (mapSelect == null)
            mapSelect = new MapSelectMenu();
        mapSelect.OnPlay = new System.Action(ShowObjectives);
        mapSelect.OnNewMap = new System.Action(ShowUnitDetails);
        mapSelect.OnEdit = new System.Action(ShowResearch);
        mapSelect.OnDuplicate = new System.Action(ShowCredits);
        mapSelect.OnDelete = new System.Action(ShowOptions);
        mapSelect.OnBrowse = new System.Action(ShowHelp);
        mapSelect.OnMapChosen = new System.Action<CustomMapData>(this.ApplyCustomMap);
        mapSelect.OnClose = new System.Action(ClearConfirmFlag);
        mapSelect.Show(MapSelectMenu.MenuKind.Standard);
        isConfirmShown = true;
    }

    /// <summary>
    /// Clears the confirm flag, then passes StartSequence five labelled steps for the standard
    /// level (reset, map, tiles, spawner, UI) and CreateStandardMenu as the last argument.
    /// </summary>
    private void ShowOptionsMenu()
    {
        isConfirmShown = false;
        this.StartSequence(new (string, System.Action)[]
        {
            (StringTable.MenuFirstOption(), new System.Action(ResetStandardLevel)),
            (StringTable.MenuSecondOption(), new System.Action(BuildStandardMap)),
            (StringTable.MenuThirdOption(), new System.Action(AllocateStandardTiles)),
            (StringTable.MenuFourthOption(), new System.Action(CreateStandardSpawner)),
            (StringTable.MenuFifthOption(), new System.Action(CreateStandardUi))
        }, new System.Action(CreateStandardMenu));
    }

    /// <summary>
    /// Follows the same five-step pattern as the standard level, with the room-level methods and
    /// CreateRoomMenu.
    /// </summary>
    private void ShowPauseMenu()
    {
        isConfirmShown = false;
        this.StartSequence(new (string, System.Action)[]
        {
            (StringTable.MenuFirstOption(), new System.Action(ResetRoomLevel)),
            (StringTable.MenuSecondOption(), new System.Action(BuildRoomMap)),
            (StringTable.MenuThirdOption(), new System.Action(AllocateRoomTiles)),
            (StringTable.MenuFourthOption(), new System.Action(CreateRoomSpawner)),
            (StringTable.MenuFifthOption(), new System.Action(CreateRoomUi))
        }, new System.Action(CreateRoomMenu));
    }

    /// <summary>
    /// Follows the same five-step pattern with the tutorial-level methods and CreateTutorialMenu.
    /// </summary>
    private void ShowLevelSelectMenu()
    {
        isConfirmShown = false;
        this.StartSequence(new (string, System.Action)[]
        {
            (StringTable.MenuFirstOption(), new System.Action(ResetTutorialLevel)),
            (StringTable.MenuSecondOption(), new System.Action(BuildTutorialMap)),
            (StringTable.MenuThirdOption(), new System.Action(AllocateTutorialTiles)),
            (StringTable.MenuFourthOption(), new System.Action(CreateTutorialSpawner)),
            (StringTable.MenuFifthOption(), new System.Action(CreateTutorialUi))
        }, new System.Action(CreateTutorialMenu));
    }

    /// <summary>
    /// Follows the same five-step pattern with the skirmish-level methods and CreateSkirmishMenu.
    /// </summary>
    private void ShowSaveMenu()
    {
        isConfirmShown = false;
        this.StartSequence(new (string, System.Action)[]
        {
            (StringTable.MenuFirstOption(), new System.Action(ResetSkirmishLevel)),
            (StringTable.MenuSecondOption(), new System.Action(BuildSkirmishMap)),
            (StringTable.MenuThirdOption(), new System.Action(AllocateSkirmishTiles)),
            (StringTable.MenuFourthOption(), new System.Action(CreateSkirmishSpawner)),
            (StringTable.MenuFifthOption(), new System.Action(CreateSkirmishUi))
        }, new System.Action(CreateSkirmishMenu));
    }

    /// <summary>
    /// Resets the run's session-check state before queuing the run steps. characterId is stored in
    /// sessionStartTicks, fromSave in sessionChecked, and sessionValid, lastSessionCheck and
    /// sessionTask are cleared. The default characterId of 0 means no character is loaded.
    /// </summary>
    private void StartRoguelikeRun(long characterId = 0, bool fromSave = false)
    {
        isConfirmShown = false;
        isWaitingInput = false;
        sessionStartTicks = characterId;
        sessionChecked = fromSave;
        sessionValid = false;
        lastSessionCheck = 0L;
        sessionTask = null;
        IsDirty = false;
        // The asynchronous character load starts only for a positive id and when the profile has a
        // token. Otherwise sessionTask stays null.
        if (characterId > 0L && PlayerProfile.HasToken)
            sessionTask = EvvaBex.Leaderboard.EvvabexAccountApi.LoadRoguelikeCharacterAsync(PlayerProfile.Token, characterId);
        this.StartSequence(new (string, System.Action)[]
        {
            (StringTable.MenuFirstOption(), new System.Action(ResetRunLevel)),
            (StringTable.RunSecondOption(), new System.Action(BuildRunMap)),
            (StringTable.RunThirdOption(), new System.Action(AllocateRunTiles)),
            (StringTable.MenuFourthOption(), new System.Action(CreateRunSpawner)),
            (StringTable.MenuFifthOption(), new System.Action(CreateRunUi))
        }, new System.Action(CreateRunMenu));
    }

    /// <summary>
    /// Uses only three steps (reset, map, input), unlike the five-step level menus, and passes
    /// AnnounceBattle as the last argument.
    /// </summary>
    private void ShowShopMenu()
    {
        isConfirmShown = false;
        this.StartSequence(new (string, System.Action)[]
        {
            (StringTable.MenuFirstOption(), new System.Action(ResetBattleLevel)),
            (StringTable.ShopSecondOption(), new System.Action(BuildBattleMap)),
            (StringTable.ShopThirdOption(), new System.Action(CreateBattleInput))
        }, new System.Action(AnnounceBattle));
    }

    /// <summary>
    /// Hides the confirm dialog and opens the custom-map loading sequence with editor preview off.
    /// </summary>
    private void StartCustomMap(CustomMapData map)
    {
        isConfirmShown = false;
        this.ShowCustomMapMenu(map, false);
    }

    /// <summary>
    /// Without a profile token, a login-required message is posted and the account screen opens
    /// instead of the title menu.
    /// </summary>
    private void ShowStartMenu()
    {
        if (!PlayerProfile.HasToken)
        {
            Messages.Add(StringTable.LoginRequiredMessage());
            // Every message gets a matching zero entry in MessageTimes, so index i of both lists
            // always refers to the same message.
            MessageTimes.Add(0.0f);
            ShowInfoScreen();
        }
        else
            ShowTitleMenu();
    }

    /// <summary>
    /// Resets menu state and lays out four centred buttons. The stack height is (60 + 12) × 4 − 12
    /// = 276. On a 1920×1080 screen, left = (1920 − 320) / 2 = 800 and top = (1080 − 276) / 2 + 60
    /// = 462, so the stack sits 60 pixels below centre.
    /// </summary>
    private void ShowTitleMenu()
    {
        isConfirmShown = false;
        loadedMap = null;
        Effects.Clear();
        Embers.Clear();
        showMessage = false;
        int buttonWidth = 320;
        int buttonHeight = 60;
        int spacing = 12;
        int left = (ScreenWidth - buttonWidth) / 2;
        int totalHeight = (buttonHeight + spacing) * 4 - spacing;
        int top = (ScreenHeight - totalHeight) / 2 + 60;
        // The old list is cleared before being replaced, so any code still holding it sees it
        // empty.
        Embers = new System.Collections.Generic.List<HoverButton>()
        {
            new HoverButton(blankTexture, Font, StringTable.TitlePrimaryLabel(), new Microsoft.Xna.Framework.Vector2(left, top), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.SharedButtonLabel1(), new Microsoft.Xna.Framework.Vector2(left, top + (buttonHeight + spacing)), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.SharedButtonLabel2(), new Microsoft.Xna.Framework.Vector2(left, top + (buttonHeight + spacing) * 2), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.SharedButtonLabel3(), new Microsoft.Xna.Framework.Vector2(left, top + (buttonHeight + spacing) * 3), buttonWidth, buttonHeight, false)
        };
        // Handlers attach by index, so reordering the buttons above means reordering these lines
        // too.
        Embers[0].AddClicked(new System.Action(OnBrowseLevels));
        Embers[1].AddClicked(new System.Action(OnEditorMenu));
        Embers[2].AddClicked(new System.Action(OnBlankLevel));
        Embers[3].AddClicked(new System.Action(OnResetGame));
    }

    /// <summary>
    /// Creates and connects a peer session only when pendingResize is set and none exists yet.
    /// After that, every later call reuses it.
    /// </summary>
    private void ShowEditorMenu()
    {
        if (pendingResize && SaveSlotSource == null)
        {
            SaveSlotSource = new PeerSession();
            // The text and flag listeners are static cached delegates, built once with the ??=
            // pattern, so each registration passes the same delegate instance. The trace-list
            // listener is bound to this session.
            SaveSlotSource.AddConnectionListener(GameSession.DelegateCache.onTextChanged ?? (GameSession.DelegateCache.onTextChanged = new System.Action<string>(GameSession.DelegateCache.Instance.IgnoreText)));
            SaveSlotSource.AddConnectionListener(GameSession.DelegateCache.onFlagChanged ?? (GameSession.DelegateCache.onFlagChanged = new System.Action<bool>(GameSession.DelegateCache.Instance.IgnoreFlag)));
            SaveSlotSource.AddConnectionListener(new System.Action<System.Collections.Generic.List<TraceRecord>>(this.OnTracesReceived));
            SaveSlotSource.Connect();
        }
        if (mapSelect == null)
            mapSelect = new MapSelectMenu();
        // Only three callbacks are assigned here, so OnNewMap, OnEdit, OnDuplicate, OnDelete and
        // OnBrowse keep whatever WireMainMenu last set.
        mapSelect.OnPlay = new System.Action(OnNewGameConfirmed);
        mapSelect.OnMapChosen = new System.Action<CustomMapData>(this.OnCustomMapConfirmed);
        mapSelect.OnClose = new System.Action(OnConfirmCancelled);
        mapSelect.Show(MapSelectMenu.MenuKind.Alternate);
        isConfirmShown = true;
    }

    /// <summary>
    /// Marks a transition as active before building the six-button menu. IsTransitionActive later
    /// reads that mark to choose the editor or local-join paths.
    /// </summary>
    private void ResetAndShowMenu()
    {
        this.SetTransitionActive(true);
        this.ShowExtendedMenu();
    }

    /// <summary>
    /// Like ShowTitleMenu, but it also closes the versus state, clears resizeApplied and lays out
    /// six buttons. The stack height is 72 × 6 − 12 = 420, so on a 1080-pixel screen top = (1080 −
    /// 420) / 2 + 60 = 390.
    /// </summary>
    private void ShowExtendedMenu()
    {
        isConfirmShown = false;
        versusOpen = false;
        loadedMap = null;
        Effects.Clear();
        Embers.Clear();
        showMessage = false;
        resizeApplied = false;
        int buttonWidth = 320;
        int buttonHeight = 60;
        int spacing = 12;
        int left = (ScreenWidth - buttonWidth) / 2;
        int totalHeight = (buttonHeight + spacing) * 6 - spacing;
        int top = (ScreenHeight - totalHeight) / 2 + 60;
        Embers = new System.Collections.Generic.List<HoverButton>()
        {
            new HoverButton(blankTexture, Font, StringTable.ExtendedPrimaryLabel(), new Microsoft.Xna.Framework.Vector2(left, top), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.ExtendedSecondLabel(), new Microsoft.Xna.Framework.Vector2(left, top + (buttonHeight + spacing)), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.ExtendedThirdLabel(), new Microsoft.Xna.Framework.Vector2(left, top + (buttonHeight + spacing) * 2), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.SharedButtonLabel1(), new Microsoft.Xna.Framework.Vector2(left, top + (buttonHeight + spacing) * 3), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.SharedButtonLabel2(), new Microsoft.Xna.Framework.Vector2(left, top + (buttonHeight + spacing) * 4), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.SharedButtonLabel3(), new Microsoft.Xna.Framework.Vector2(left, top + (buttonHeight + spacing) * 5), buttonWidth, buttonHeight, false)
        };
        // Button order and handler order must match one to one, as in the title menu.
        Embers[0].AddClicked(new System.Action(OnBrowseLevelsAlt));
        Embers[1].AddClicked(new System.Action(OnEditorMapsFromBrowser));
        Embers[2].AddClicked(new System.Action(OnStartEditorMap));
        Embers[3].AddClicked(new System.Action(OnEditorMaps));
        Embers[4].AddClicked(new System.Action(OnStartBlankMap));
        Embers[5].AddClicked(new System.Action(OnAbandon));
    }

    /// <summary>
    /// Same peer-session setup as ShowEditorMenu, but with the other pair of cached delegates and
    /// with handlers for the default-level and custom-level flows.
    /// </summary>
    private void ShowEditorMapsMenu()
    {
        if (pendingResize && SaveSlotSource == null)
        {
            SaveSlotSource = new PeerSession();
            SaveSlotSource.AddConnectionListener(GameSession.DelegateCache.onTextUpdated ?? (GameSession.DelegateCache.onTextUpdated = new System.Action<string>(GameSession.DelegateCache.Instance.IgnoreTextAlt)));
            SaveSlotSource.AddConnectionListener(GameSession.DelegateCache.onFlagUpdated ?? (GameSession.DelegateCache.onFlagUpdated = new System.Action<bool>(GameSession.DelegateCache.Instance.IgnoreFlagAlt)));
            SaveSlotSource.AddConnectionListener(new System.Action<System.Collections.Generic.List<TraceRecord>>(this.OnTracesReceived));
            SaveSlotSource.Connect();
        }
        if (mapSelect == null)
            mapSelect = new MapSelectMenu();
        mapSelect.OnPlay = new System.Action(OnDefaultLevelConfirmed);
        mapSelect.OnMapChosen = new System.Action<CustomMapData>(this.OnCustomLevelConfirmed);
        mapSelect.OnClose = new System.Action(OnExtendedMenuCancelled);
        mapSelect.Show(MapSelectMenu.MenuKind.Alternate);
        isConfirmShown = true;
    }

    /// <summary>
    /// Generates a procedural level and starts a hosted session on it. The order matters: the grid
    /// must exist and be generated before the player is centred, before tileKinds is sized and
    /// before the rooms and spawner are built from it.
    /// </summary>
    private void StartDefaultLevel()
    {
        this.SetTransitionActive(true);
        Mode = Alignment.Playing;
        this.ResetLevel();
        Effects.Clear();
        Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
        Embers.Clear();
        showMessage = false;
        Grid = new TileMap(this.Content, this.GraphicsDevice);
        Grid.Generate();
        if (LocalPlayer != null)
            LocalPlayer.Position = Grid.GetCenterPosition();
        // tileKinds is sized from the generated grid's own dimensions, so it must come after
        // Generate.
        tileKinds = new TileKind[Grid.grid.GetLength(0), Grid.grid.GetLength(1)];
        Grid.BuildRoomRects();
        // BuildRoomRects runs before the spawner is given DecorBounds, so the spawner sees the
        // bounds as they stand after that call.
        ActiveLevel = new EnemySpawner(Grid.DecorBounds);
        // An existing peer session is reused when online. Otherwise a new network object is
        // created from the pendingResize (online) flag, and the log line records that flag.
        if (pendingResize && SaveSlotSource != null)
        {
            ActiveDialog = new GameNetwork(true, SaveSlotSource);
            ActiveDialog.GetLogLines().Add(StringTable.OnlineSessionStarted());
        }
        else
        {
            ActiveDialog = new GameNetwork(true, pendingResize);
            ActiveDialog.GetLogLines().Add($"{StringTable.OfflineSessionPrefix()}{pendingResize}{StringTable.OfflineSessionSuffix()}");
        }
        // The connection starts before the host map is assigned. StartLocalMap and StartHostedMap
        // use the reverse order.
        ActiveDialog.ConnectAsync(StringTable.DefaultSessionName());
        ActiveDialog.SetHostMap(Grid);
        chatPanelVisible = true;
        // A 1×1 white texture that InventoryPanel can tint to any colour. A fresh one is made on
        // every level start.
        overlayTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(this.GraphicsDevice, 1, 1);
        overlayTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[1]
        {
            Microsoft.Xna.Framework.Color.White
        });
        Board = new InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), textures, Font);
        Quest = new DifficultyMenu(Font, textures, false, false);
        Quest.Open();
        IsBossSpawned = false;
        if (ActiveDialog != null)
            LocalPlayer.ViewRange = 2000f;
        Minimap = new MinimapPanel(Grid, textures.GetTexture01());
        Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
        AudioManager = new LeaderboardOverlay();
        AudioManager.SetAssets(textures.GetTexture01(), Font);
        IsSuspended = false;
        Messages.Add(StringTable.LevelStartedMessage());
        MessageTimes.Add(0.0f);
    }

    /// <summary>
    /// A null map falls back to the generated level. Otherwise the grid comes from the map's tile
    /// and sub-grid arrays, with a TMX file loaded on top when a path is given.
    /// </summary>
    private void LoadCustomMap(CustomMapData map)
    {
        if (map == null)
        {
            this.StartDefaultLevel();
        }
        else
        {
            this.SetTransitionActive(true);
            Mode = Alignment.Playing;
            this.ResetLevel();
            Effects.Clear();
            Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
            Embers.Clear();
            showMessage = false;
            Grid = new TileMap(this.Content, this.GraphicsDevice);
            Grid.LoadTilesWithObstacles(map.GetGridAsArray(), map.GetSubGridAsArray());
            Grid.IsBuilt = true;
            Grid.ResetTiles();
            if (!string.IsNullOrWhiteSpace(map.TmxPath))
                Grid.TryLoadMap(map.TmxPath, this.GraphicsDevice);
            Grid.DecorBounds.Clear();
            // Each spawner with non-negative coordinates becomes one tile-sized rectangle keyed by
            // its cell. With a tile size of 64, spawner (3, 2) gives (192, 128, 64, 64). A
            // duplicate point overwrites its earlier entry.
            foreach (PointData mobSpawner in map.MobSpawners)
            {
                Microsoft.Xna.Framework.Point point = mobSpawner.ToPoint();
                if (point.X >= 0 && point.Y >= 0)
                    Grid.DecorBounds[point] = new Microsoft.Xna.Framework.Rectangle(point.X * Grid.GetTileSize(), point.Y * Grid.GetTileSize(), Grid.GetTileSize(), Grid.GetTileSize());
            }
            // With no valid spawners, the first interior cell whose grid value is 0 becomes the
            // only spawner. The scan goes column by column and skips the border ring, and both
            // loops stop after the first hit.
            if (Grid.DecorBounds.Count == 0)
            {
                for (int x = 1; x < Grid.GetWidth() - 1; ++x)
                {
                    for (int y = 1; y < Grid.GetHeight() - 1; ++y)
                    {
                        if (Grid.grid[x, y] == 0)
                        {
                            Microsoft.Xna.Framework.Point point = new Microsoft.Xna.Framework.Point(x, y);
                            Grid.DecorBounds[point] = new Microsoft.Xna.Framework.Rectangle(x * Grid.GetTileSize(), y * Grid.GetTileSize(), Grid.GetTileSize(), Grid.GetTileSize());
                            break;
                        }
                    }
                    if (Grid.DecorBounds.Count > 0)
                        break;
                }
            }
            // Player spawns are rebuilt as a list. Negative points are skipped and duplicates are
            // kept.
            Grid.Connectors.Clear();
            foreach (PointData playerSpawn in map.PlayerSpawns)
            {
                Microsoft.Xna.Framework.Point point = playerSpawn.ToPoint();
                if (point.X >= 0 && point.Y >= 0)
                    Grid.Connectors.Add(point);
            }
            // Decorations are applied only when the map has at least one.
            if (map.Decorations != null && map.Decorations.Count > 0)
                Grid.SetDecorations(map.Decorations);
            tileKinds = new TileKind[Grid.GetWidth(), Grid.GetHeight()];
            Grid.BuildRoomRects();
            ActiveLevel = new EnemySpawner(Grid.DecorBounds);
            // On the online path the notice goes to the on-screen messages, not to the network log
            // used by StartDefaultLevel.
            if (pendingResize && SaveSlotSource != null)
            {
                ActiveDialog = new GameNetwork(true, SaveSlotSource);
                Messages.Add(StringTable.OnlineSessionStarted());
                MessageTimes.Add(0.0f);
            }
            else
                ActiveDialog = new GameNetwork(true, pendingResize);
            ActiveDialog.ConnectAsync(StringTable.DefaultSessionName());
            ActiveDialog.SetHostMap(Grid);
            chatPanelVisible = true;
            // The player starts at the centre of the open cell that FindNearestOpenCell returns
            // for the first spawn, called with 12 as its second argument.
            if (Grid.Connectors.Count > 0)
            {
                Microsoft.Xna.Framework.Point spawnCell = Grid.FindNearestOpenCell(Grid.Connectors[0], 12);
                LocalPlayer.Position = this.CellCenter(spawnCell);
            }
            else
            {
                // Without spawns, the player goes to the centre of the first interior 0 cell in
                // column order. With a tile size of 64, cell (2, 3) gives (160, 224). The outer
                // loop ends as soon as the player position differs from Vector2.Zero.
                for (int x = 1; x < Grid.GetWidth() - 1; ++x)
                {
                    for (int y = 1; y < Grid.GetHeight() - 1; ++y)
                    {
                        if (Grid.grid[x, y] == 0)
                        {
                            LocalPlayer.Position = new Microsoft.Xna.Framework.Vector2((float) (x * Grid.GetTileSize()) + (float) Grid.GetTileSize() / 2f, (float) (y * Grid.GetTileSize()) + (float) Grid.GetTileSize() / 2f);
                            break;
                        }
                    }
                    if (LocalPlayer.Position != Microsoft.Xna.Framework.Vector2.Zero)
                        break;
                }
            }
            overlayTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(this.GraphicsDevice, 1, 1);
            overlayTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[1]
            {
                Microsoft.Xna.Framework.Color.White
            });
            Board = new InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), textures, Font);
            Quest = new DifficultyMenu(Font, textures, false, false);
            Quest.Open();
            IsBossSpawned = false;
            if (ActiveDialog != null)
                LocalPlayer.ViewRange = 2000f;
            Minimap = new MinimapPanel(Grid, textures.GetTexture01());
            Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
            AudioManager = new LeaderboardOverlay();
            AudioManager.SetAssets(textures.GetTexture01(), Font);
            IsSuspended = false;
            // The final message names the loaded map.
            Messages.Add($"{StringTable.CustomMapLoadedPrefix()}{map.Name}");
            MessageTimes.Add(0.0f);
        }
    }

    /// <summary>
    /// Starts an unbuilt 20×20 map. The new int array is all zeros, IsBuilt is false, tileKinds is
    /// null and the spawner starts empty.
    /// </summary>
    private void StartBlankMap()
    {
        this.SetTransitionActive(true);
        Mode = Alignment.Playing;
        Effects.Clear();
        this.ResetLevel();
        Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
        Embers.Clear();
        Grid = new TileMap(this.Content, this.GraphicsDevice);
        Grid.LoadTiles(new int[20, 20]);
        Grid.IsBuilt = false;
        tileKinds = null;
        ActiveLevel = new EnemySpawner(new System.Collections.Generic.Dictionary<Microsoft.Xna.Framework.Point, Microsoft.Xna.Framework.Rectangle>());
        // Passes false as the first network argument, unlike the level starts that pass true, and
        // makes no ConnectAsync call here.
        ActiveDialog = new GameNetwork(false, pendingResize);
        // Shows the message overlay with the default caption.
        showMessage = true;
        Caption = StringTable.DefaultCaption();
        overlayTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(this.GraphicsDevice, 1, 1);
        overlayTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[1]
        {
            Microsoft.Xna.Framework.Color.White
        });
        Board = new InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), textures, Font);
        if (ActiveDialog != null)
            LocalPlayer.ViewRange = 2000f;
        AudioManager = new LeaderboardOverlay();
        AudioManager.SetAssets(textures.GetTexture01(), Font);
        Messages.Add(StringTable.BlankMapMessage());
        MessageTimes.Add(0.0f);
    }

    /// <summary>
    /// Starts an empty editor map. resizeApplied and pendingResize are both set, and the network is
    /// built with (false, true) whatever the flag was before.
    /// </summary>
    private void StartEditorMap()
    {
        this.SetTransitionActive(true);
        Mode = Alignment.Playing;
        Effects.Clear();
        this.ResetLevel();
        Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
        // Null-conditional, so this works even when Embers was never created.
        Embers?.Clear();
        Grid = new TileMap(this.Content, this.GraphicsDevice);
        tileKinds = null;
        ActiveLevel = new EnemySpawner(new System.Collections.Generic.Dictionary<Microsoft.Xna.Framework.Point, Microsoft.Xna.Framework.Rectangle>());
        resizeApplied = true;
        pendingResize = true;
        showMessage = true;
        Caption = StringTable.DefaultCaption();
        ActiveDialog = new GameNetwork(false, true);
        overlayTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(this.GraphicsDevice, 1, 1);
        overlayTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[1]
        {
            Microsoft.Xna.Framework.Color.White
        });
        Board = new InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), textures, Font);
        // The loading message is posted before the blank-map message, so both appear in that
        // order.
        this.QueueLoadingStep();
        if (ActiveDialog != null)
            LocalPlayer.ViewRange = 2000f;
        // Clears the minimap, since there is no built grid to show.
        Minimap = null;
        AudioManager = new LeaderboardOverlay();
        AudioManager.SetAssets(textures.GetTexture01(), Font);
        Messages.Add(StringTable.BlankMapMessage());
        MessageTimes.Add(0.0f);
    }

    /// <summary>
    /// Mirrors StartEditorMap but rebuilds the monster menu panel. It posts only the loading
    /// message, with no final blank-map message.
    /// </summary>
    private void StartTestMap()
    {
        Mode = Alignment.Playing;
        Effects.Clear();
        this.ResetLevel();
        // This path does not call SetTransitionActive. Instead it builds a fresh monster menu panel.
        Menu = new MonsterMenuPanel(Desktop, 6, new Microsoft.Xna.Framework.Point?(), new Myra.Graphics2D.Thickness?());
        Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
        Embers?.Clear();
        Grid = new TileMap(this.Content, this.GraphicsDevice);
        tileKinds = null;
        ActiveLevel = new EnemySpawner(new System.Collections.Generic.Dictionary<Microsoft.Xna.Framework.Point, Microsoft.Xna.Framework.Rectangle>());
        resizeApplied = true;
        pendingResize = true;
        showMessage = true;
        Caption = StringTable.DefaultCaption();
        ActiveDialog = new GameNetwork(false, true);
        overlayTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(this.GraphicsDevice, 1, 1);
        overlayTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[1]
        {
            Microsoft.Xna.Framework.Color.White
        });
        Board = new InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), textures, Font);
        this.QueueLoadingStep();
        if (ActiveDialog != null)
            LocalPlayer.ViewRange = 2000f;
        Minimap = null;
        AudioManager = new LeaderboardOverlay();
        AudioManager.SetAssets(textures.GetTexture01(), Font);
    }

    /// <summary>
    /// Appends the loading message and its zero time together, keeping the two lists paired.
    /// </summary>
    private void QueueLoadingStep()
    {
        Messages.Add(StringTable.LoadingStepMessage());
        MessageTimes.Add(0.0f);
    }

    /// <summary>
    /// Opens the versus or level browser. resetAll is passed straight to SetTransitionActive, and
    /// outside versus mode any pending dialog trigger is cleared.
    /// </summary>
    private void ShowLevelBrowser(bool resetAll, bool versusMode = false)
    {
        this.SetTransitionActive(resetAll);
        if (!versusMode)
            this.pendingDialogTrigger = new (long, bool)?();
        // The panel is created and its five events subscribed only once, so repeat calls never add
        // duplicate handlers.
        if (versusPanel == null)
        {
            versusPanel = new VersusPanel();
            versusPanel.StartRequested += new System.Action(this.OnVersusRefresh);
            versusPanel.ItemSelected += new System.Action<TraceRecord>(this.OnTraceSelected);
            versusPanel.MessageSubmitted += new System.Action<string>(this.OnMapNameEntered);
            versusPanel.SecondaryPressed += new System.Action(this.OnVersusCancel);
            versusPanel.CloseRequested += new System.Action(this.OnVersusClosed);
        }
        // Creates and connects a peer session here if no earlier menu did, with log,
        // connection-state and trace listeners.
        if (SaveSlotSource == null)
        {
            SaveSlotSource = new PeerSession();
            SaveSlotSource.AddConnectionListener(new System.Action<string>(this.OnLogMessage));
            SaveSlotSource.AddConnectionListener(new System.Action<bool>(this.OnConnectionChanged));
            SaveSlotSource.AddConnectionListener(new System.Action<System.Collections.Generic.List<TraceRecord>>(this.OnTracesReceived));
            SaveSlotSource.Connect();
        }
        versusPanel.SetVersusMode(versusMode);
        // The item list is emptied and the log cleared before any refresh, so stale entries never
        // show.
        versusPanel.SetItems((System.Collections.Generic.List<TraceRecord>) null);
        versusPanel.Open();
        versusPanel.ClearLog();
        versusOpen = true;
        // When connected, a peer-list refresh is requested and the panel shows as busy. Otherwise
        // it shows a not-connected status.
        if (SaveSlotSource.IsConnected())
        {
            SaveSlotSource.RefreshPeerList();
            versusPanel.SetBusy(true);
        }
        else
            versusPanel.SetStatus(StringTable.NotConnectedStatus());
    }

    /// <summary>
    /// A null selection is ignored. Otherwise the record's Source is used as the map name.
    /// </summary>
    private void OnItemChosen(TraceRecord record)
    {
        if (record == null)
            return;
        this.LoadMapByName(record.Source);
    }

    private void OpenTemplateMap(string mapName)
    {
        // Empty or whitespace names are ignored, and in that case pendingResize (the online flag) is left unchanged.
        if (string.IsNullOrWhiteSpace(mapName))
            return;
        // pendingResize is set before the start method runs.
        pendingResize = true;
        if (this.IsTransitionActive())
        {
            this.StartEditorMap();
            // The caption is set after the start method because both start methods reset it to the
            // default caption.
            Caption = mapName;
        }
        else
        {
            this.StartTestMap();
            Caption = mapName;
        }
    }

    /// <summary>
    /// A blank name returns before the flag changes. Otherwise pendingResize is set, and the join
    /// path depends on the transition state.
    /// </summary>
    private void LoadMapByName(string mapName)
    {
        if (string.IsNullOrWhiteSpace(mapName))
            return;
        pendingResize = true;
        // IsTransitionActive decides between joining as a local map and joining as a hosted map. Both
        // reuse the existing peer session.
        if (this.IsTransitionActive())
            this.StartLocalMap(mapName);
        else
            this.StartHostedMap(mapName);
    }

    /// <summary>
    /// Joins mapName through the existing peer session. The host map is assigned before
    /// ConnectAsync, and one message is posted before setup and another after it.
    /// </summary>
    private void StartLocalMap(string mapName)
    {
        this.SetTransitionActive(true);
        Mode = Alignment.Playing;
        Effects.Clear();
        this.ResetLevel();
        Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
        Embers.Clear();
        Messages.Add(StringTable.JoiningLocalMessage());
        MessageTimes.Add(0.0f);
        Grid = new TileMap(this.Content, this.GraphicsDevice);
        tileKinds = null;
        ActiveLevel = new EnemySpawner(new System.Collections.Generic.Dictionary<Microsoft.Xna.Framework.Point, Microsoft.Xna.Framework.Rectangle>());
        resizeApplied = false;
        showMessage = false;
        Caption = StringTable.DefaultCaption();
        ActiveDialog = new GameNetwork(false, SaveSlotSource);
        overlayTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(this.GraphicsDevice, 1, 1);
        overlayTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[1]
        {
            Microsoft.Xna.Framework.Color.White
        });
        Board = new InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), textures, Font);
        ActiveDialog.SetHostMap(Grid);
        ActiveDialog.ConnectAsync(mapName);
        chatPanelVisible = true;
        // Clears wasSuspended so a new join does not carry over an earlier suspended state.
        wasSuspended = false;
        if (ActiveDialog != null)
            LocalPlayer.ViewRange = 2000f;
        Minimap = null;
        AudioManager = new LeaderboardOverlay();
        AudioManager.SetAssets(textures.GetTexture01(), Font);
        Messages.Add(StringTable.JoinedLocalMessage());
        MessageTimes.Add(0.0f);
    }

    /// <summary>
    /// Follows the same join steps as StartLocalMap, but builds a fresh monster menu panel and does
    /// not call SetTransitionActive.
    /// </summary>
    private void StartHostedMap(string mapName)
    {
        Mode = Alignment.Playing;
        Effects.Clear();
        this.ResetLevel();
        Menu = new MonsterMenuPanel(Desktop, 6, new Microsoft.Xna.Framework.Point?(), new Myra.Graphics2D.Thickness?());
        Camera2 = new GameCamera(this.GraphicsDevice.Viewport);
        Embers.Clear();
        Messages.Add(StringTable.JoiningHostedMessage());
        MessageTimes.Add(0.0f);
        Grid = new TileMap(this.Content, this.GraphicsDevice);
        tileKinds = null;
        ActiveLevel = new EnemySpawner(new System.Collections.Generic.Dictionary<Microsoft.Xna.Framework.Point, Microsoft.Xna.Framework.Rectangle>());
        resizeApplied = false;
        showMessage = false;
        Caption = StringTable.DefaultCaption();
        ActiveDialog = new GameNetwork(false, SaveSlotSource);
        overlayTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(this.GraphicsDevice, 1, 1);
        overlayTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[1]
        {
            Microsoft.Xna.Framework.Color.White
        });
        Board = new InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), textures, Font);
        ActiveDialog.SetHostMap(Grid);
        ActiveDialog.ConnectAsync(mapName);
        chatPanelVisible = true;
        wasSuspended = false;
        if (ActiveDialog != null)
            LocalPlayer.ViewRange = 2000f;
        Minimap = null;
        AudioManager = new LeaderboardOverlay();
        AudioManager.SetAssets(textures.GetTexture01(), Font);
        Messages.Add(StringTable.JoinedHostedMessage());
        MessageTimes.Add(0.0f);
    }

    /// <summary>
    /// Builds the settings overlay and wires its close callback once, then opens it and sets
    /// settingsChanged on every call.
    /// </summary>
    private void ShowIntroScreen()
    {
        if (SettingsDialog == null)
        {
            SettingsDialog = new SettingsOverlay(Font, pixelTexture);
            SettingsDialog.CloseCallback = new System.Action(this.OnSettingsApplied);
        }
        SettingsDialog.Open();
        settingsChanged = true;
    }

    private bool IsStartSelected()
    {
        // Returns false while transitioning, outside the main menu, or when there are no buttons.
        // Otherwise it compares the first button's label by string equality with the first label
        // of either main-menu builder (Initialize and ResetGame).
        if (IsTyping || Mode != Alignment.MainMenu || Embers == null || Embers.Count <= 0)
            return false;
        return Embers[0].label == StringTable.MenuButton1() || Embers[0].label == StringTable.EA();
    }

    /// <summary>
    /// Creates the credits dialog and its close callback once, then shows it and sets creditsOpen.
    /// </summary>
    private void ShowGameOverScreen()
    {
        if (credits == null)
        {
            credits = new CreditsDialog(Font, pixelTexture);
            credits.OnClose = new System.Action(this.OnNoticeClosed);
        }
        credits.Show();
        creditsOpen = true;
    }

    /// <summary>
    /// Creates the account menu and its Closed callback once, then opens it and sets
    /// accountMenuOpen. ShowStartMenu and ShowCharacterSelect both fall back to this screen when
    /// there is no token.
    /// </summary>
    private void ShowInfoScreen()
    {
        if (accountMenu == null)
        {
            accountMenu = new AccountMenu(Font, pixelTexture);
            accountMenu.Closed = new System.Action(this.OnAlertClosed);
        }
        accountMenu.Open();
        accountMenuOpen = true;
    }

    /// <summary>
    /// Hides the confirm dialog. Without a token it posts a login message and opens the account
    /// screen.
    /// </summary>
    private void ShowCharacterSelect()
    {
        isConfirmShown = false;
        if (!PlayerProfile.HasToken)
        {
            Messages.Add(StringTable.CharacterLoginRequiredMessage());
            MessageTimes.Add(0.0f);
            this.ShowInfoScreen();
        }
        else
        {
            // The panel and its four callbacks are set up once. Play and delete pass a long and a
            // bool, and create passes a bool.
            if (characterSelect == null)
            {
                characterSelect = new CharacterSelectPanel(Font, pixelTexture);
                characterSelect.OnClose = new System.Action(this.OnInputReceived);
                characterSelect.OnPlay = new System.Action<long, bool>(this.OnStartRun);
                characterSelect.OnDelete = new System.Action<long, bool>(this.OnScheduleDialog);
                characterSelect.OnCreate = new System.Action<bool>(this.OnStartNewRun);
            }
            characterSelect.Open();
            // Set only after the panel opens. StartRoguelikeRun clears it again.
            isWaitingInput = true;
        }
    }

    /// <summary>
    /// Switches to the map list mode, clears effects and buttons, and reuses one list screen,
    /// creating it only once.
    /// </summary>
    private void ShowMapList()
    {
        Mode = Alignment.MapList;
        Effects.Clear();
        Embers.Clear();
        if (mapList == null)
            mapList = new MapListScreen();
        mapList.Show();
    }

    /// <summary>
    /// Enters editor mode with the given map, reusing one editor screen across calls.
    /// </summary>
    public void ShowMapEditor(CustomMapData map)
    {
        Mode = Alignment.MapEditor;
        Embers.Clear();
        if (mapEditor == null)
            mapEditor = new MapEditorScreen();
        mapEditor.Show(map);
    }

    /// <summary>
    /// Enters editor mode like ShowMapEditor, but the editor loads the given TMX path instead of
    /// map data.
    /// </summary>
    public void ShowMapFromTmx(string tmxPath)
    {
        Mode = Alignment.MapEditor;
        Embers.Clear();
        if (mapEditor == null)
            mapEditor = new MapEditorScreen();
        mapEditor.ShowFromTmx(tmxPath);
    }

    /// <summary>
    /// Hides the editor if one exists, then returns to the map list.
    /// </summary>
    public void ExitMapEditor()
    {
        if (mapEditor != null)
            mapEditor.Hide();
        this.ShowMapList();
    }

    /// <summary>
    /// A 280×46 button centred horizontally, with its bottom edge 120 pixels above the screen
    /// bottom. On a 1920×1080 screen it sits at (820, 914).
    /// </summary>
    private Microsoft.Xna.Framework.Rectangle GetBottomButtonBounds()
    {
        int width = 280;
        int height = 46;
        return new Microsoft.Xna.Framework.Rectangle((ScreenWidth - width) / 2, ScreenHeight - height - 120, width, height);
    }

    /// <summary>
    /// Returns from a preview run to the editor. Mode is set after ResetGame, so MapEditor is what
    /// remains whatever ResetGame set. Without an editor the method stops after clearing.
    /// </summary>
    internal void ResumeEditorPreview()
    {
        inputConsumed = false;
        this.ResetGame();
        Mode = Alignment.MapEditor;
        Embers.Clear();
        Effects.Clear();
        if (mapEditor == null)
            return;
        mapEditor.ResumeFromPreview();
    }

    /// <summary>
    /// Each call builds a new MapLoader that holds this session and the map. All ten steps are
    /// bound to that one loader, so they share its state in the order listed. A null map returns
    /// before inputConsumed changes, and otherwise inputConsumed records whether this is an editor
    /// preview.
    /// </summary>
    public void ShowCustomMapMenu(CustomMapData map, bool editorPreview = false)
    {
        GameSession.MapLoader loader = new GameSession.MapLoader();
        loader.Owner = this;
        loader.MapData = map;
        if (loader.MapData == null)
            return;
        inputConsumed = editorPreview;
        this.StartSequence(new (string, System.Action)[]
        {
            (StringTable.CustomMapOption1(), new System.Action(loader.PrepareGrid)),
            (StringTable.CustomMapOption2(), new System.Action(loader.LoadTmx)),
            (StringTable.CustomMapOption3(), new System.Action(loader.PlaceMobSpawners)),
            (StringTable.CustomMapOption4(), new System.Action(loader.PlacePlayerSpawns)),
            (StringTable.CustomMapOption5(), new System.Action(loader.CreateSpawner)),
            (StringTable.CustomMapOption6(), new System.Action(loader.CreateInterface)),
            (StringTable.CustomMapOption7(), new System.Action(loader.FindStartPosition)),
            (StringTable.CustomMapOption8(), new System.Action(loader.InitializePathfinder)),
            (StringTable.CustomMapOption9(), new System.Action(loader.ApplyCustomMap)),
            (StringTable.CustomMapOption10(), new System.Action(loader.StartNewRun))
        }, (System.Action) null);
    }
}
