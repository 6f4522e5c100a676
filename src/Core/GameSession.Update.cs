/*
 * Runs one frame of the game session. A single Update sends input and time to whichever modal
 * screen owns the frame, such as update notice, settings, credits, menus, editors or the versus
 * panel, and returns after it. Otherwise it builds or refreshes the map from ActiveDialog,
 * resolves Escape, advances player, world, board, effects, spawners and waves, routes left and
 * right clicks to one consumer each, and updates the open panels. Most exits store the current
 * keyboard and mouse into previousKeyboard and PreviousMouse and call base.Update, and every
 * "pressed now, not before" test relies on that. HandleLeftClick runs a tower's action on a fresh
 * press inside the viewport, and sends an activation tag first when a dialog session is connected.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaBex;
using EvvaBex.Settings;
using App.Rendering;
using App.Strings;
using Effects2;
using Hud;
using Items;
using Menus;
using Enemy = Effects2.Enemy;

namespace Core
{
    public partial class GameSession : Game
    {
        /// <summary>
        /// UI and menu code below takes gameTime. Player, world, entity, effect and spawner code
        /// takes stepTime, which differs only in the paused-and-hidden case.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Opens the profiler frame before any BeginSample and EndSample pair below, so those
            // samples fall inside this frame.
            Profiler.BeginFrame();
            SetElapsedTime(gameTime.TotalGameTime);
            ApplyRenderSettings();
            MouseState mouse = ScaledMouse.GetScaledState();
            KeyboardState keyboard = Keyboard.GetState();
            // DefaultScale holds the real frame length in seconds, for example about 0.0167 at 60
            // fps. The doubling applied to stepTime just below does not change it.
            DefaultScale = (float)gameTime.ElapsedGameTime.TotalSeconds;
            GameTime stepTime = gameTime;

            // Keeps the total time but doubles the step. A 16.7 ms frame becomes a 33.3 ms step,
            // which is seen only by the calls that take stepTime.
            if (IsPausedAndHidden())
            {
                stepTime = new GameTime(gameTime.TotalGameTime, TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds * 2));
            }

            global::Effects2.AudioManager.UpdateActiveSounds();
            // MessageTimes is emptied at the start of every frame. The 0f entries added later
            // alongside new Messages lines therefore only last until the next frame.
            MessageTimes.Clear();
            ActiveDialog2?.Update(gameTime);
            Toasts.Advance((float)gameTime.ElapsedGameTime.TotalSeconds);

            // While confirmAccepted is set, only the sequence advances. Input is still recorded
            // and base.Update still runs, so press edges are correct when normal updating resumes.
            if (confirmAccepted)
            {
                UpdateSequence();
                previousKeyboard = keyboard;
                PreviousMouse = mouse;
                base.Update(gameTime);
                return;
            }

            // Copying the current state into the previous state makes every "pressed now but not
            // before" test later in this frame fail. Nothing is acted on as a new press while the
            // window is unfocused.
            if (!base.IsActive)
            {
                PreviousMouse = mouse;
                previousKeyboard = keyboard;
            }
            // The map from ActiveDialog is applied once, guarded by wasSuspended, and then
            // acknowledged. DecorBounds is assigned before the room rects and the spawner are
            // built from it.
            if (ActiveDialog != null && !wasSuspended && ActiveDialog.GetIsLoaded() && ActiveDialog.GetIsPaused())
            {
                Grid.LoadTilesWithObstacles(ActiveDialog.GetTileIds(), ActiveDialog.GetTileFlags());
                Grid.DecorBounds = ActiveDialog.GetCollisionRects();
                Grid.BuildRoomRects();
                // Reallocated to the grid's current width and height, so its indices line up with
                // Grid.grid after the new tiles are loaded.
                tileKinds = new TileKind[Grid.grid.GetLength(0), Grid.grid.GetLength(1)];
                ActiveLevel = new EnemySpawner(Grid.DecorBounds);
                wasSuspended = true;
                ActiveDialog.RequestRoster();
            }
            // In typing mode with no dialog pending, a fresh left click on the bottom button
            // resumes the editor preview and leaves the method at once, skipping everything after
            // it.
            if (inputConsumed && IsTyping && !isDialogPending && mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton != ButtonState.Pressed)
            {
                if (GetBottomButtonBounds().Contains(mouse.Position))
                {
                    ResumeEditorPreview();
                    return;
                }
            }
            // Outside typing mode, the first open screen in this fixed order takes the whole frame
            // and returns: update notice, settings, credits, account menu, character select, map
            // editor, map list, map select, versus panel. When several are open, the earlier one
            // gets the input.
            if (!IsTyping)
            {
                this.GetParticleSystem().Update(gameTime);
                UpdateFrame(gameTime);
                if (UpdateChecker.IsUpdatePending)
                {
                    // Created on the first frame an update is pending, then reused on later
                    // frames.
                    gameOverDialog ??= new GameOverDialog(Font, pixelTexture);
                    gameOverDialog.Update(gameTime, mouse, PreviousMouse);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
                if (SettingsDialog != null && settingsChanged)
                {
                    SettingsDialog.Update(gameTime, mouse, PreviousMouse, keyboard);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
                if (credits != null && creditsOpen)
                {
                    credits.Update(gameTime, mouse, PreviousMouse, keyboard);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
                if (accountMenu != null && accountMenuOpen)
                {
                    accountMenu.Update(gameTime, mouse, PreviousMouse, keyboard, previousKeyboard);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
                if (characterSelect != null && isWaitingInput)
                {
                    characterSelect.Update(gameTime, mouse, PreviousMouse, keyboard, previousKeyboard);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
                // The map editor and map list are each only checked in their own Mode, so the same
                // objects can stay active without intercepting other modes.
                if (Mode == Alignment.MapEditor && mapEditor != null && mapEditor.IsActive)
                {
                    mapEditor.Update(gameTime, mouse, keyboard, previousKeyboard);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
                if (Mode == Alignment.LevelEditor && mapList != null && mapList.IsActive)
                {
                    mapList.Update(gameTime, mouse, keyboard, previousKeyboard);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
                if (isConfirmShown && mapSelect?.IsActive is true)
                {
                    mapSelect.Update(gameTime, mouse, PreviousMouse, keyboard, previousKeyboard);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
                if (versusOpen && versusPanel?.IsOpen() is true)
                {
                    // SaveSlotSource is refreshed only while the versus panel owns the frame, and
                    // before the panel's own update.
                    SaveSlotSource?.Update();
                    versusPanel.Update(gameTime, mouse, PreviousMouse, keyboard, previousKeyboard);
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
            }

            // Session length is measured in UTC wall-clock time from lastSaveTime, not in game
            // time. The session-closed flag stops repeat triggering once the return has begun.
            if (IsTyping && saveAttempts != 0 && !saveQueued && ((DateTime.UtcNow - lastSaveTime) > DayLength))
            {
                // The timeout line goes into Messages with a time of 0, and the ranked result is
                // then submitted with false.
                Messages.Add(StringTable.SessionTimeoutMessage());
                MessageTimes.Add(0f);
                SubmitRankedResult(false);
            }
            // Runs on every frame that gets past the modal screens above, in every mode.
            UpdateSettingsPanel();

            // In main mode with a board and an input controller, typing mode hands the frame to
            // InputController. Chat, controller and selection update, then the frame ends, so no
            // world, board or panel update below runs on this path.
            if (IsTyping && Mode == Alignment.Main && HasBoard() && InputController != null)
            {
                // Escape only toggles pause from the unpaused state, and the edge test makes a
                // held key act once.
                if (keyboard.IsKeyDown(Keys.Escape) && !previousKeyboard.IsKeyDown(Keys.Escape) && !IsPaused())
                {
                    InputController.TogglePause();
                }

                this.UpdateChatInput(gameTime);
                InputController.Update(gameTime);
                SelectionController?.Update(gameTime);

                previousKeyboard = keyboard;
                PreviousMouse = ScaledMouse.GetScaledState();
                base.Update(gameTime);
                return;
            }
            // An Escape press either saves and closes an open settings dialog or, with a Board
            // present, walks the chain below. Only the first matching condition acts, so each
            // press backs out of one layer in this priority order.
            if (keyboard.IsKeyDown(Keys.Escape) && !previousKeyboard.IsKeyDown(Keys.Escape))
            {
                if (settingsChanged && SettingsDialog != null)
                {
                    SettingsManager.Save();
                    SettingsDialog.Close();
                    settingsChanged = false;
                }

                else if (Board != null)
                {
                    // Branches with empty bodies still match and absorb the press without closing
                    // anything. This happens when ClearSelection returns true, when naming is in
                    // progress, when the command bar or hint panel is open, or when a pending
                    // dialog has settings or the name dialog open.
                    if (hasPendingMove)
                        CancelPendingMove();
                    else if (altPanelVisible)
                        altPanelVisible = false;
                    else if (ClearSelection()) { }
                    else if (Actions?.IsNaming() is true) { }
                    else if (InfoPanel?.IsOpen is true)
                        InfoPanel.Close();
                    else if (Menu?.IsOpen is true)
                        Menu.Close();
                    else if (Leaderboard?.IsOpen is true)
                        Leaderboard.Close();
                    else if (Economy.IsOpen())
                        Economy.Close();
                    else if (OverlayMenu?.IsOpen is true)
                        OverlayMenu.Close();
                    else if (Hud3.IsOpen)
                        Hud3.Close();
                    else if (ClickHandler.IsOpen)
                        ClickHandler.Hide();
                    else if (Collision.IsOpen)
                        Collision.Hide();
                    else if (AnimationQueue.IsOpen)
                        AnimationQueue.Close();
                    else if (CommandBar?.IsOpen is true) { }
                    else if (HintPanel?.IsOpen is true) { }
                    else if (BannerOverlay?.IsOpen() is true)
                        BannerOverlay.Close();
                    else if (MusicPlayer?.IsOpen is true)
                        MusicPlayer.Close();
                    else if (EventBanner?.IsOpen is true)
                        EventBanner.Close();
                    else if (Hud?.IsInspecting() is true)
                        Hud.CloseInspect();
                    else if (Board.IsOpen())
                        Board.CloseWithoutSaving();
                    else if (Board.IsAutoMapOpen())
                        Board.CancelLinkPick();
                    else if (isDialogPending && settingsChanged) { }
                    else if (isDialogPending && NameInputDialog?.IsOpen() is true) { }
                    else if (isDialogPending)
                        ResetSession();
                    else if (GetPendingEntity() != null && !IsPaused())
                    {
                        // With a pending entity and the game unpaused, Escape drops the selection,
                        // clears the action panel and hides the board preview. The main menu is
                        // built only when nothing above matched and typing mode is on.
                        SetPendingEntity((Building)null);
                        Actions?.Clear();
                        Board.HidePreview();
                    }
                    else if (IsTyping)
                        BuildMainMenu();
                }
            }
            // These key handlers run on every frame that reaches here, including frames where
            // Escape already acted above.
            HandleOpenPanelKey(keyboard);
            HandleInventoryKey(keyboard);
            HandleMenuKeys(keyboard);
            HandleHealKey(keyboard);
            // Outside typing mode, a set wasRightDown blocks the button, slot and portrait updates
            // below for this frame.
            bool menuBlocked = !IsTyping && wasRightDown;
            if (Embers.Count() > 0 && !showMessage && base.IsActive && !menuBlocked)
            {
                // Units is refilled from Embers each frame and the loop walks Units, so the loop
                // runs over the entries as they were gathered here.
                Units.Clear();
                Units.AddRange(Embers);
                for (int i = 0; i < Units.Count; i++)
                {
                    Units[i].Update(mouse);
                }
            }
            if (!showMessage && base.IsActive && !menuBlocked && IsStartSelected() && selectedSlot != null)
            {
                // Anchors the slot 24 pixels in from the bottom-right corner. On a 1920x1080
                // screen with a 200x60 slot this gives (1696, 996).
                selectedSlot.SetPosition(new Vector2(ScreenWidth - selectedSlot.width - 24, ScreenHeight - selectedSlot.height - 24));
                selectedSlot.Update(mouse);
            }
            if (!showMessage && base.IsActive && !menuBlocked && IsStartSelected() && PlayerProfile.HasToken && ParticleTexture != null)
            {
                // saveInProgress holds last frame's button state, so the info screen opens on
                // release, not press. The check is a frame with the button up after a frame with
                // it down, with the cursor on the portrait.
                bool pressed = mouse.LeftButton == ButtonState.Pressed;
                if (!pressed && saveInProgress)
                {
                    if (GetPortraitBounds().Contains(mouse.Position))
                    {
                        ShowInfoScreen();
                    }
                }
                saveInProgress = pressed;
            }
            else
            {
                // Cleared whenever the block above is skipped, so a press that started while
                // blocked cannot complete as a portrait click later.
                saveInProgress = false;
            }
            if (isDialogPending && NameInputDialog != null && NameInputDialog.IsVisible())
            {
                // An open settings dialog takes the input in place of the name dialog stacked
                // under it.
                if (SettingsDialog != null && settingsChanged)
                {
                    SettingsDialog.Update(gameTime, mouse, PreviousMouse, keyboard);
                }
                else
                {
                    NameInputDialog.Update(gameTime, mouse, PreviousMouse, keyboard);
                }
                // Once the name dialog flow reports no dialog, the frame ends here, before any
                // world or board update.
                if (IsNoDialog())
                {
                    previousKeyboard = keyboard;
                    PreviousMouse = ScaledMouse.GetScaledState();
                    base.Update(gameTime);
                    return;
                }
            }
            // Every fresh left click while a dialog is pending sets altPanelVisible: true when it
            // lands inside altPanelBounds, false anywhere else.
            if (isDialogPending && mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton != ButtonState.Pressed)
            {
                if (altPanelBounds.Contains(mouse.Position))
                {
                    altPanelVisible = true;
                }
                else if (!altPanelBounds.Contains(mouse.Position))
                {
                    altPanelVisible = false;
                }
            }

            // A pending dialog with IsNoDialog ends the frame here. Name keys are read only while
            // the alt panel is visible.
            if (isDialogPending && IsNoDialog())
            {
                if (altPanelVisible)
                {
                    ReadNameKeys();
                }
                previousKeyboard = keyboard;
                PreviousMouse = ScaledMouse.GetScaledState();
                base.Update(gameTime);
                return;
            }
            RefreshEntityList();
            // The pathfinder budget is reset once per frame, before the player, world and enemy
            // updates that draw on it.
            Enemy.PathFinder.ResetBudget();
            // Player, world and selection targets advance only while unpaused. The hero's
            // position, moving flag and state are sent after the player update, so peers get this
            // frame's values.
            if (LocalPlayer != null && Grid != null && !IsPaused())
            {
                Profiler.BeginSample(StringTable.ProfilePlayer());
                LocalPlayer.Update(stepTime, Grid.TileBounds, Animations);
                Profiler.EndSample();
                Profiler.BeginSample(StringTable.ProfileWorld());
                this.UpdateWorld(stepTime);
                Profiler.EndSample();
                Profiler.BeginSample(StringTable.ProfileSelection());
                RefreshSelectionTargets();
                Profiler.EndSample();
                if (ActiveDialog != null)
                {
                    ActiveDialog?.SendHeroMovement(LocalPlayer.Position, LocalPlayer.IsMoving, LocalPlayer.GetState());
                }
            }
            if (Camera2 != null && base.IsActive && !IsPaused() && LocalPlayer != null)
            {
                // A Space press re-centres the view. With GetIsFading set and player alive it
                // moves the camera to player, otherwise it switches to following LocalPlayer. The
                // press is ignored while the name dialog's action is pressed or the alt panel is
                // shown.
                if (!(NameInputDialog?.IsActionPressed() is true || altPanelVisible) && keyboard.IsKeyDown(Keys.Space) && previousKeyboard.IsKeyUp(Keys.Space))
                {
                    if (GetIsFading() && player != null && !player.IsDead2())
                    {
                        Camera2.MoveTo(player.Position);
                    }
                    else
                    {
                        Camera2.Follow(LocalPlayer);
                    }
                }
                // In the same fading state the camera is moved to player on every frame, Space or
                // not, so it stays locked on that position.
                if (GetIsFading() && player != null && !player.IsDead2())
                {
                    Camera2.MoveTo(player.Position);
                }

                // Manual panning only works when follow is off and not fading. Each held direction
                // adds one unit and opposite keys cancel: W with S gives Y 0 and no pan, while W
                // with D gives (1, -1), which is passed to PanBy as it is.
                if (!Camera2.FollowEnabled && !GetIsFading())
                {
                    Vector2 pan = Vector2.Zero;
                    if (keyboard.IsKeyDown(Keys.W) || keyboard.IsKeyDown(Keys.Up))
                    {
                        pan.Y--;
                    }
                    if (keyboard.IsKeyDown(Keys.S) || keyboard.IsKeyDown(Keys.Down))
                    {
                        pan.Y++;
                    }
                    if (keyboard.IsKeyDown(Keys.A) || keyboard.IsKeyDown(Keys.Left))
                    {
                        pan.X--;
                    }
                    if (keyboard.IsKeyDown(Keys.D) || keyboard.IsKeyDown(Keys.Right))
                    {
                        pan.X++;
                    }
                    if (pan != Vector2.Zero)
                    {
                        Camera2.PanBy(pan);
                    }
                }

                if (!IsPaused())
                {
                    HandleHotkeys(keyboard);
                }
                // The camera update runs after any pan, within the same frame.
                Camera2.Update(LocalPlayer);
            }

            // Typed text goes to the message input while showMessage is set, otherwise to chat.
            if (showMessage)
            {
                HandleTextInput();
            }
            else
            {
                UpdateChatInput(gameTime);
            }

            if (ActiveDialog != null)
            {
                ActiveDialog.Tick();
            }
            // A Tick that refused the join or found the lobby full has reset the game.
            if (ActiveDialog != null)
            {
                // Messages is replaced by the dialog's log lines on every frame the dialog exists.
                Messages = ActiveDialog.GetLogLines();
                int[,] tiles = ActiveDialog.GetTileIds();
                // Runs the first time the dialog reports a loaded map while the grid is unbuilt. A
                // new TileMap is loaded and reset, a start room is built unless ready, the player
                // is placed, and IsBuilt is set so this does not repeat for the same grid.
                if (ActiveDialog.GetIsLoaded() && !Grid.IsBuilt)
                {
                    Grid = new TileMap(base.Content, base.GraphicsDevice);
                    Grid.LoadTilesWithObstacles(tiles, ActiveDialog.GetTileFlags());
                    Grid.ResetTiles();
                    if (!GetIsReady())
                    {
                        Grid.BuildStartRoom();
                    }
                    if (Grid.Connectors != null && Grid.Connectors.Count > 0)
                    {
                        // The connector is chosen by LocalPlayer.Level modulo the connector count.
                        // Level 7 with 3 connectors picks index 1, and the player is placed at the
                        // centre of the nearest open cell found from it with the argument 12.
                        Microsoft.Xna.Framework.Point connector = Grid.Connectors[LocalPlayer.Level % Grid.Connectors.Count];
                        Microsoft.Xna.Framework.Point openCell = Grid.FindNearestOpenCell(connector, 12);
                        LocalPlayer.Position = CellCenter(openCell);
                    }
                    Grid.IsBuilt = true;
                    // As in the earlier load branch, DecorBounds is assigned before
                    // BuildRoomRects. The minimap is rebuilt for this new grid and laid out to the
                    // screen size.
                    Grid.DecorBounds = ActiveDialog?.GetCollisionRects();
                    Grid.BuildRoomRects();
                    Minimap = new MinimapPanel(Grid, textures.GetTexture01());
                    Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
                }
                // Decorations are applied only while syncing and before the grid is visible, and
                // their count is logged as a message line.
                if (ActiveDialog.GetIsSyncing() && ActiveDialog.GetDecorations().Count > 0 && Grid != null && !Grid.IsVisible())
                {
                    Grid.SetDecorations(ActiveDialog.GetDecorations());
                    Messages.Add(StringTable.CountPrefix() + ActiveDialog.GetDecorations().Count + StringTable.DecorationsSuffix());
                    MessageTimes.Add(0f);
                }
                if (ActiveDialog.GetIsDirty() && Grid != null)
                {
                    // Convert biome string to RoguelikeBiome enum, default to Lava if not specified
                    RoguelikeBiome biome;
                    string biomeStr = ActiveDialog.GetSessionName();
                    // The parse ignores case, so "lava" and "LAVA" both give RoguelikeBiome.Lava.
                    // A null name makes TryParse return false.
                    if (!Enum.TryParse<RoguelikeBiome>(biomeStr, true, out biome))
                    {
                        biome = RoguelikeBiome.Lava;
                    }

                    Grid.PaintCells(ActiveDialog.GetSpawnPoints(), biome);

                    // Room rects are rebuilt after painting, and the dirty flag is then cleared,
                    // so this block runs once per change the dialog reports.
                    Grid.BuildRoomRects();
                    ActiveDialog.ClearDirty();
                    Messages.Add(StringTable.CountPrefix() + ActiveDialog.GetSpawnPoints().Count + StringTable.PaintedCellsSuffix());
                    MessageTimes.Add(0f);
                }
            }

            if (Board != null)
            {
                Board.Update(ScreenWidth, ScreenHeight, ScaledMouse.GetScaledState());
                HandleLoadResult();
                if (Sidebar?.IsActive() is true)
                {
                    Sidebar.Update(gameTime);
                }
                // The quest panel only takes input with no dialog, or as host of a ready session.
                bool canChoose = IsNoDialog() || (GetIsReady() && ActiveDialog != null && ActiveDialog.IsHost);
                if (Quest != null && canChoose)
                {
                    // The preview state is captured before Quest.Update so the block below fires
                    // on the one frame the preview switches on. IsBossSpawned then keeps it from
                    // firing again.
                    bool wasIncomplete = !Quest.GetShowPreview();
                    Quest.Update(ScaledMouse.GetScaledState());
                    if (wasIncomplete && Quest.GetShowPreview() && !IsBossSpawned)
                    {
                        // After the difficulty is set, exactly one opening runs. An active layout
                        // opens the animation queue. A startable round pauses waves and shows the
                        // starter offer. Otherwise waves pause and the secondary offers open. A
                        // ready host then sends both the selected difficulty and Difficulty.
                        SetDifficulty(Quest.GetSelectedDifficulty());
                        IsBossSpawned = true;
                        if (HasActiveLayout())
                        {
                            AnimationQueue.Open((Building)null);
                        }
                        else if (CanStartRound())
                        {
                            IsWavePaused = true;
                            Lobby.OpenStarterOffer();
                        }
                        else
                        {
                            IsWavePaused = true;
                            List<MenuItem2> items = ActionPanel.BuildSecondaryOffers();
                            ActionPanel.Open(items);
                        }
                        if (GetIsReady() && ActiveDialog != null && ActiveDialog.IsHost)
                        {
                            ActiveDialog.SendDifficulty(Quest.GetSelectedDifficulty(), Difficulty);
                        }
                    }
                    // While the quest panel is open the frame ends here, so no board input, entity
                    // or wave update runs.
                    if (Quest.GetIsOpen())
                    {
                        previousKeyboard = keyboard;
                        PreviousMouse = ScaledMouse.GetScaledState();
                        base.Update(gameTime);
                        return;
                    }
                }

                // Drag and pending-move state are captured before the handlers below can change
                // them. The right-click move checks later test both the captured and the current
                // values, so a click that ends a drag or move this frame does not also move a
                // unit.
                bool wasDragging = Board.IsEnabled;
                bool hadPendingMove = hasPendingMove;
                // The handlers run in this fixed order each frame, and each sees state left by the
                // ones before it. HandleLeftClick in this list reads the same left-press edge that
                // the leftClick logic further down uses.
                HandleMouseClick();
                HandleRightClick(mouse);
                UpdatePendingMove();
                ProcessMouseInput();
                SelectionController?.Update(gameTime);
                HandleLeftClick(mouse);
                HandleRightClick2();
                HandleLeftRelease();
                HandleRightClick();
                HandleKeys();
                Leaderboard.Update(gameTime);
                Economy.Update(gameTime);
                Hud3.Update(gameTime);
                Shop.Update();
                // The timer uses the real frame length, not stepTime.
                TickTimer((float)gameTime.ElapsedGameTime.TotalSeconds);
                UpdateCompletionFlags();
                AnimationQueue.Update(gameTime);

                ToastOverlay.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                ClickHandler.Update(gameTime);
                Collision.Update(gameTime);

                Profiler.BeginSample(StringTable.ProfileEntities());
                // Entities and hit tests advance by stepTime, so they run at double step in the
                // paused-and-hidden case.
                UpdateEntities(stepTime);
                HitTester.Update(stepTime, Animations, Grid?.TileBounds, Grid);
                Profiler.EndSample();

                Profiler.BeginSample(StringTable.ProfileEffects());
                GetParticleSystem().Update(stepTime);
                GetCamera().UpdateTrails((float)stepTime.ElapsedGameTime.TotalSeconds);

                AttackEffects.Update(stepTime);
                ParticleField.Update(stepTime);
                ParticleField.Update(stepTime);
                Sparkles.Update((float)stepTime.ElapsedGameTime.TotalSeconds, GetLightingLevel(), Grid, Camera2);
                RippleSystem.Update((float)stepTime.ElapsedGameTime.TotalSeconds);
                ParticleBatch.AddTime((float)stepTime.ElapsedGameTime.TotalSeconds);
                TrailRenderer.Update((float)stepTime.ElapsedGameTime.TotalSeconds);

                global::EvvaBex.MapEditor.TriggerRunner.Update((float)stepTime.ElapsedGameTime.TotalSeconds);

                FloatingTextManager.Update(stepTime);

                Profiler.EndSample();
                // The loop walks backwards so RemoveAt does not skip anything. Removing index 2 of
                // 5 shifts indices 3 and 4 down, and those have already been visited.
                for (int i = Spawners.Count - 1; i >= 0; i--)
                {
                    Spawners[i].Update(stepTime);
                    if (Spawners[i].IsExpired)
                    {
                        Spawners.RemoveAt(i);
                    }
                }
                Profiler.BeginSample(StringTable.ProfileSpawner());

                // While a wave runs, all level objects update. Otherwise only enemies update,
                // given the local player's position.
                if (ActiveLevel != null && IsWaveRunning())
                {
                    UpdateObjects(stepTime);
                }
                else if (ActiveLevel != null)
                {
                    ActiveLevel.UpdateEnemiesOnly(stepTime, LocalPlayer.Position);
                }
                Profiler.EndSample();

                Profiler.BeginSample(StringTable.ProfileEncounter());
                Encounter?.Update(stepTime);
                Profiler.EndSample();

                ProcessQueues(stepTime);
                TickWaveTimers(stepTime);
                PopupEffect.TickAll((float)stepTime.ElapsedGameTime.TotalSeconds);

                Profiler.BeginSample(StringTable.ProfileSprites());
                SpriteCache.ProcessQueue(IsLoading);
                Profiler.EndSample();

                Profiler.BeginSample(StringTable.ProfileWaves());
                UpdateWaves(gameTime);
                Profiler.EndSample();

                // Rewards, including loot beacons dropped by the item transfer below, are updated
                // and pruned with the same backwards walk.
                for (int i = Rewards.Count - 1; i >= 0; i--)
                {
                    Rewards[i].Update(stepTime);
                    if (Rewards[i].IsExpired)
                    {
                        Rewards.RemoveAt(i);
                    }
                }
                ScaledMouse.GetScaledState();
                ProcessPointerInput(mouse, PreviousMouse);
                HandleSelectionDrag(mouse, PreviousMouse);

                // A fresh left press not already handled this frame. It is dropped when any listed
                // overlay is open or the cursor is over the shop, and each consumer below clears
                // it, so at most one of them acts on a click.
                bool leftClick = mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton != ButtonState.Pressed && !interactionHandled;
                if (AnimationQueue.IsOpen || ClickHandler.IsOpen || Collision.IsOpen || Economy.IsOpen() || Hud3.IsOpen || (Lobby?.IsShowing is true) || (helmet?.IsOpen is true) || (AnimationPlayer?.IsOpen is true) || (BannerOverlay?.IsOpen() is true) || (MusicPlayer?.IsOpen is true) || (EventBanner?.IsOpen is true) || (CommandBar?.IsOpen is true) || (HintPanel?.IsOpen is true) || (Sound?.IsOpen() is true) || (ScoreBoard?.IsOpen() is true) || (OverlayMenu?.IsOpen is true) || Shop.Contains(mouse.Position))
                {
                    leftClick = false;
                }
                if (leftClick && player != null && !player.IsDead2() && abilityBarBounds != Rectangle.Empty && abilityBarBounds.Contains(mouse.Position))
                {
                    // Clicking the ability bar sets aim mode to the opposite of GetIsFading's
                    // current value, then consumes the click.
                    SetAimMode(!GetIsFading());
                    global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect24(), 1f, null, null, 5000f);
                    leftClick = false;
                }
                // Wave panel clicks are read only while loading with a recorder present. An icon
                // click toggles wave pause. A start click goes to an actionable ActiveDialog2 if
                // there is one, and otherwise hides the cursor and, with an active layout, lowers
                // TimeLimit to 5: 30 becomes 5, while 3 is left as it is.
                if (leftClick && IsLoading && ReplayRecorder != null)
                {
                    AutoStartSetter setter = new AutoStartSetter();
                    switch (ReplayRecorder.GetClickedAction(mouse, PreviousMouse))
                    {
                        case WavePanel.PanelAction.IconClick:
                            IsWavePaused = !IsWavePaused;
                            break;
                        case WavePanel.PanelAction.StartClick:
                            if (ActiveDialog2 != null && ActiveDialog2.IsActionable())
                            {
                                ActiveDialog2.OnActionPressed();
                                global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect24(), 1f, null, null, 5000f);
                                break;
                            }
                            IsCursorVisible = false;
                            if (HasActiveLayout() && TimeLimit > 5)
                            {
                                TimeLimit = 5.0;
                            }
                            global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect24(), 1f, null, null, 5000f);
                            break;
                        case WavePanel.PanelAction.ToggleClick:
                            // The flipped AutoStartWaves value is placed on the setter first,
                            // because UpdateSetting applies the change through setter.Apply. The
                            // cursor follows the new value only after stage 1.
                            setter.autoStart = !SettingsManager.Current.AutoStartWaves;
                            SettingsManager.UpdateSetting(setter.Apply, false);
                            if (stage > 1)
                            {
                                IsCursorVisible = !setter.autoStart;
                            }
                            global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect24(), 1f, null, null, 5000f);
                            break;
                    }
                }

                // Right clicks are blocked by a shorter list of overlays than left clicks.
                bool rightClick = mouse.RightButton == ButtonState.Pressed && PreviousMouse.RightButton != ButtonState.Pressed && !interactionHandled;
                if (BannerOverlay?.IsOpen() is true || CommandBar?.IsOpen is true || MusicPlayer?.IsOpen is true || EventBanner?.IsOpen is true || HintPanel?.IsOpen is true)
                {
                    rightClick = false;
                }
                // In an active layout, right-clicking an item slot moves that item from player to
                // LocalPlayer. If LocalPlayer cannot take it, a LootBeacon is dropped at player's
                // position. The click is consumed whenever it lands in a slot, even if removal
                // fails.
                if (rightClick && HasActiveLayout() && player != null && !player.IsDead2() && DirtyRects.Count > 0)
                {
                    foreach (var entry in DirtyRects)
                    {
                        Rectangle slotBounds = entry.Item1;
                        global::Items.ItemDefinition item = entry.Item2;
                        if (slotBounds.Contains(mouse.Position))
                        {
                            if (player.TryRemoveItem(item))
                            {
                                if (!LocalPlayer.TryAddItem(item))
                                {
                                    Rewards.Add(new LootBeacon(item, player.Position, item.Icon));
                                }
                                CloseOverlay();
                                global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect24(), 1f, null, null, 5000f);
                            }
                            rightClick = false;
                            break;
                        }
                    }
                }
                // While fading, a right click inside the shown minimap sends player to the
                // matching world point, provided no drag, pending move, open board or listed
                // overlay is involved. If ToWorldPosition returns null the click stays live, but
                // the next branch excludes minimap clicks, so nothing moves.
                if (rightClick && GetIsFading() && player != null && !player.IsDead2() && !AnimationQueue.IsOpen && !ClickHandler.IsOpen && !Collision.IsOpen && !wasDragging && !Board.IsEnabled && !hadPendingMove && !hasPendingMove && !Board.IsOpen() && Minimap != null && SettingsManager.Current.ShowMinimap && Minimap.IsInsidePanel(mouse.Position))
                {
                    var minimapTarget = Minimap.ToWorldPosition(mouse.Position);
                    if (minimapTarget.HasValue)
                    {
                        player.SetMoveTarget(minimapTarget.Value);
                        rightClick = false;
                    }
                }
                // A right click on open world, not over the action panel, the shown minimap or any
                // slot, becomes a move. It goes to player while fading with player alive, and to
                // LocalPlayer's destination otherwise.
                if (rightClick && LocalPlayer != null && Grid != null && !AnimationQueue.IsOpen && !ClickHandler.IsOpen && !Collision.IsOpen && !wasDragging && !Board.IsEnabled && !hadPendingMove && !hasPendingMove && !Board.IsOpen() && !Board.IsPointerOver())
                {
                    if (Actions == null || !Actions.IsVisible() || !Actions.ContainsPoint(mouse.Position))
                    {
                        if (Minimap == null || !SettingsManager.Current.ShowMinimap || !Minimap.IsInsidePanel(mouse.Position))
                        {
                            if (!HitsAnySlot(mouse.Position))
                            {
                                Vector2 screenTarget = Camera2.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
                                // With isometric mode on, the camera's world point is converted
                                // again through IsoGrid. Otherwise the camera point is used
                                // directly.
                                Vector2 worldTarget = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(screenTarget.X, screenTarget.Y) : screenTarget;
                                if (GetIsFading() && player != null && !player.IsDead2())
                                {
                                    player.SetMoveTarget(worldTarget);
                                }
                                else
                                {
                                    LocalPlayer.SetDestination(worldTarget);
                                }
                            }
                        }
                    }
                }
                if (leftClick)
                {
                    Vector2 screenPoint = Camera2.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
                    Vector2 worldPoint = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(screenPoint.X, screenPoint.Y) : screenPoint;
                    bool overPanel = (Actions?.ContainsPoint(mouse.Position) ?? false) || (hudPanel?.ContainsPoint(mouse.Position) ?? false);
                    // While fading with a live player, the click goes to the first match in this
                    // order: ability zones, then the auto-attack button, then ViewBounds (which
                    // just swallows it), then building selection in an active layout, and finally
                    // HandleTap.
                    if (GetIsFading() && player != null && !player.IsDead2())
                    {
                        bool handled = false;
                        foreach (var zone in HitZones)
                        {
                            Rectangle zoneBounds = zone.Item1;
                            Upgrade ability = zone.Item2;
                            if (zoneBounds.Contains(mouse.Position))
                            {
                                UseAbility(ability, (Vector2?)null);
                                handled = true;
                                break;
                            }
                        }
                        if (!handled && actionButtonBounds != Rectangle.Empty && actionButtonBounds.Contains(mouse.Position))
                        {
                            player.AutoAttack = !player.AutoAttack;
                            global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect24(), 1f, null, null, 5000f);
                            handled = true;
                        }
                        if (!handled && ViewBounds != Rectangle.Empty && ViewBounds.Contains(mouse.Position))
                        {
                            handled = true;
                        }
                        if (!handled && HasActiveLayout() && !Board.IsEnabled)
                        {
                            if (GetPendingEntity() != null && HandleActionPanelClick(mouse))
                            {
                                handled = true;
                            }
                            else if (!Board.IsPointerOver() && !overPanel && (Hud == null || !Hud.IsMouseOver()))
                            {
                                // Only buildings with health on the local player's level are
                                // hit-tested, each as a one-tile square from its position. With a
                                // 32-pixel tile at (64, 96) it covers x from 64 up to 96 and y
                                // from 96 up to 128. The first hit ends the loop.
                                foreach (Building building in BuildingsByCell.Values)
                                {
                                    if (building?.HasHealth() is true && building.Group == LocalPlayer.Level)
                                    {
                                        Rectangle buildingBounds = new Rectangle((int)building.Position.X, (int)building.Position.Y, Grid.GetTileSize(), Grid.GetTileSize());
                                        if (buildingBounds.Contains(worldPoint))
                                        {
                                            // Music, event and banner buildings open their own
                                            // panel, after dropping any pending selection. Any
                                            // other building hit becomes the pending entity and
                                            // the action panel's target.
                                            if (building.Kind == StringTable.MusicBuildingKind() && MusicPlayer != null)
                                            {
                                                if (GetPendingEntity() != null)
                                                {
                                                    SetPendingEntity((Building)null);
                                                    Actions?.Clear();
                                                }
                                                MusicPlayer.Open(building);
                                                handled = true;
                                                break;
                                            }
                                            if (building.Kind == StringTable.EventBuildingKind() && EventBanner != null)
                                            {
                                                if (GetPendingEntity() != null)
                                                {
                                                    SetPendingEntity((Building)null);
                                                    Actions?.Clear();
                                                }
                                                EventBanner.Open(building);
                                                handled = true;
                                                break;
                                            }
                                            if (building.Kind == StringTable.BannerBuildingKind() && BannerOverlay != null)
                                            {
                                                if (GetPendingEntity() != null)
                                                {
                                                    SetPendingEntity((Building)null);
                                                    Actions?.Clear();
                                                }
                                                BannerOverlay.Open(building);
                                                handled = true;
                                                break;
                                            }
                                            SetPendingEntity(building);
                                            Actions?.SetTarget(building);
                                            handled = true;
                                            break;
                                        }
                                    }
                                }
                                // A click that hit no building drops the previous selection.
                                if (!handled && GetPendingEntity() != null)
                                {
                                    SetPendingEntity((Building)null);
                                    Actions?.Clear();
                                }
                            }
                        }
                        if (!handled && !Board.IsEnabled && !Board.IsPointerOver() && !overPanel && (Hud == null || !Hud.IsMouseOver()))
                        {
                            HandleTap(worldPoint);
                        }
                    }
                    else
                    {
                        // Outside fading, clicking the tile of a selected, idle entity with no
                        // move pending starts moving it from that tile. Otherwise SelectAt runs,
                        // unless a panel, the board, the HUD or an open info panel under the
                        // cursor takes the click.
                        if (GetPendingEntity() != null && !GetPendingEntity().IsMoving && !hasPendingMove && !Board.IsEnabled)
                        {
                            Microsoft.Xna.Framework.Point tile = GetPendingEntity().TilePoint();
                            Rectangle pendingBounds = new Rectangle((int)GetPendingEntity().Position.X, (int)GetPendingEntity().Position.Y, Grid.GetTileSize(), Grid.GetTileSize());
                            if (pendingBounds.Contains(worldPoint) && !Board.IsPointerOver() && !overPanel && (Hud == null || !Hud.IsMouseOver()))
                            {
                                BeginMove(GetPendingEntity(), tile);
                            }
                        }
                        bool blocked = Board.IsEnabled || (InfoPanel != null && InfoPanel.IsOpen && InfoPanel.ContainsMouse());
                        if (GetPendingEntity() != null && !hasPendingMove)
                        {
                            if (!HandleActionPanelClick(mouse) && !Board.IsPointerOver() && !overPanel && !blocked && (Hud?.IsMouseOver() is not true))
                            {
                                SelectAt(worldPoint);
                            }
                        }
                        else if (!hasPendingMove)
                        {
                            if (!(Actions?.HandleMouse(mouse, false) is true) && !Board.IsPointerOver() && !overPanel && !blocked && (Hud?.IsMouseOver() is not true))
                            {
                                SelectAt(worldPoint);
                            }
                        }
                    }
                    // With the inventory open, pressing a slot that holds an item starts dragging
                    // it. The index check skips empty slots: 8 slots with 3 items leaves slots 3
                    // to 7 inert. If an item is already being dragged, the frame ends right there.
                    if (Board.IsOpen() && Board.GetMode() == PanelMode.Inventory)
                    {
                        for (int i = 0; i < Board.GetSlots().Count; i++)
                        {
                            HoverButton slot = Board.GetSlots()[i];
                            Rectangle slotBounds = new Rectangle((int)slot.GetPosition().X, (int)slot.GetPosition().Y, slot.width, slot.height);
                            if (slotBounds.Contains(ScaledMouse.GetScaledState().Position) && i < LocalPlayer.Items.Count)
                            {
                                if (DraggedItem != null)
                                {
                                    previousKeyboard = keyboard;
                                    PreviousMouse = ScaledMouse.GetScaledState();
                                    base.Update(gameTime);
                                    return;
                                }
                                DraggedItem = LocalPlayer.Items[i];
                                SelectedIndex2 = i;
                                break;
                            }
                        }
                    }
                }
                // In main mode, the local player's gold (Target) is reset to 0 on every frame that
                // reaches this point.
                if (Mode == Alignment.Main)
                {
                    LocalPlayer.Gold = 0;
                }
            }
            // Counts down by real elapsed time each frame. A value of 0.5 becomes about 0.483
            // after one 60 fps frame.
            wheelZoom -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The flag is cleared before the overlay opens, so the announcement opens it once.
            if (bonusAnnounced && HasActiveLayout() && player != null && !AnimationQueue.IsOpen && OverlayMenu != null && !OverlayMenu.IsOpen)
            {
                bonusAnnounced = false;
                OverlayMenu.Open();
            }

            // Only the first open panel in this chain updates each frame, so the order here
            // decides priority. The info panel, tutorial and HUD below update independently of it.
            if (ScoreBoard != null && ScoreBoard.IsOpen())
            {
                ScoreBoard.Update(gameTime);
            }
            else if (Sound != null && Sound.IsOpen())
            {
                Sound.Update(gameTime);
            }
            else if (OverlayMenu != null && OverlayMenu.IsOpen)
            {
                OverlayMenu.Update(gameTime);
            }
            else if (quests != null && quests.IsActive)
            {
                quests.Update(mouse, gameTime);
            }
            else if (helmet != null && helmet.IsOpen)
            {
                helmet.Update(gameTime);
            }
            else if (AnimationPlayer != null && AnimationPlayer.IsOpen)
            {
                AnimationPlayer.Update(gameTime);
            }
            else if (CommandBar != null && CommandBar.IsOpen)
            {
                CommandBar.Update(gameTime);
            }
            else if (HintPanel != null && HintPanel.IsOpen)
            {
                HintPanel.Update(gameTime);
            }
            else if (BannerOverlay != null && BannerOverlay.IsOpen())
            {
                BannerOverlay.Update(gameTime);
            }
            else if (MusicPlayer != null && MusicPlayer.IsOpen)
            {
                MusicPlayer.Update(gameTime);
            }
            else if (EventBanner != null && EventBanner.IsOpen)
            {
                EventBanner.Update(gameTime);
            }
            else if (Lobby != null && Lobby.IsShowing)
            {
                Lobby.Update(gameTime);
            }
            else if (ActionPanel != null && ActionPanel.IsOpen())
            {
                ActionPanel.Update(mouse, gameTime);
            }

            if (InfoPanel != null && InfoPanel.IsOpen)
            {
                InfoPanel.Update(gameTime);
            }

            // The tutorial does not advance while a dialog is pending.
            if (Tutorial != null && Tutorial.IsEnabled && !isDialogPending)
            {
                Tutorial.Update(gameTime);
            }
            Actions?.Update(gameTime);
            hudPanel?.Update(gameTime);
            // A hidden HUD panel clears the active entity on every frame it stays hidden.
            if (hudPanel != null && !hudPanel.IsVisible)
            {
                SetActiveEntity((Enemy)null);
            }
            // Inspect mode clears both anchors. In typing mode with a visible action panel whose
            // target is null or not moving, the HUD is anchored to the panel and shown expanded or
            // compact to match it. In every other case the anchors are cleared and the HUD hidden.
            if (Hud != null && Hud.IsInspecting())
            {
                Hud.SetAnchor(Rectangle.Empty);
                Hud.SetDetailAnchor(Rectangle.Empty);
                Hud.Update(gameTime);
            }
            else if (Hud != null && IsTyping && Actions != null && Actions.IsVisible() && Actions.Target?.IsMoving != true)
            {
                Hud.SetAnchor(Actions.Bounds);
                Hud.SetDetailAnchor(Actions.Slot1Bounds);
                if (!Hud.IsShown())
                {
                    if (Actions.IsExpanded())
                    {
                        Hud.ShowExpanded();
                    }
                    else
                    {
                        Hud.ShowCompact();
                    }
                }
                Hud.Update(gameTime);
            }
            else if (Hud != null)
            {
                Hud.SetAnchor(Rectangle.Empty);
                Hud.SetDetailAnchor(Rectangle.Empty);
                if (Hud.IsShown())
                {
                    Hud.Hide();
                }
            }
            Hud2?.Update(gameTime);
            // The recorder's flag is true only while loading, with no session or a ready one, and
            // no dialog open.
            ReplayRecorder?.Update(gameTime, IsLoading && (ActiveDialog == null || GetIsReady()) && !IsDialogOpen());
            if (Minimap != null)
            {
                Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
                // hoveredCell is null when the minimap is hidden and nothing listens. Otherwise it
                // is the minimap target under the cursor, which may itself be null.
                hoveredCell = !SettingsManager.Current.ShowMinimap && !HasListeners() ? ((Microsoft.Xna.Framework.Point?)null) : Minimap.FindTargetAt(ScaledMouse.GetScaledState().Position);
            }

            // Stored last so the next frame's press-edge tests compare against this frame's input.
            previousKeyboard = keyboard;
            PreviousMouse = ScaledMouse.GetScaledState();
            base.Update(gameTime);
        }

        /// <summary>
        /// Called from Update on every board frame. It acts only on a fresh left press inside
        /// ViewportBounds, and only when some building passes IsTower. The first such building is
        /// the target, and if none passes the method returns without effect.
        /// </summary>
        public void HandleLeftClick(MouseState mouse)
        {
            if (mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton != ButtonState.Pressed)
            {
                if (mouse.LeftButton == ButtonState.Pressed)
                {
                    if (ViewportBounds.Contains(mouse.Position))
                    {
                        InstanceMatch match = new InstanceMatch
                        {
                            target = BuildingsByCell.Values.FirstOrDefault(DelegateCache.matchActor ??= new Func<Building, bool>(DelegateCache.Instance.IsTower))
                        };
                        if (match.target == null)
                        {
                            return;
                        }
                        if (ActiveDialog != null)
                        {
                            // The cell is the key of the first dictionary entry that match.Matches
                            // accepts. If none is accepted, FirstOrDefault yields a default pair
                            // and the key is (0, 0).
                            Microsoft.Xna.Framework.Point cell = BuildingsByCell.FirstOrDefault(match.Matches).Key;
                            // Activation commands are throttled: nothing is sent or run until
                            // LocalPlayer.Gold reaches MaxSpawnInterval.
                            if (LocalPlayer.Gold < GetInstance().MaxSpawnInterval)
                            {
                                return;
                            }
                            // The tag carries the building's cell and CurrentIndex and is sent
                            // before the local action runs. Without a dialog the action runs
                            // directly, with no gold check.
                            GetInstance().ActiveDialog.SendObjectTag(cell, StringTable.ActivateCommand(), match.target.CurrentIndex);
                        }
                        match.target.TryRunAction(false, false);
                    }
                }
            }
        }
    }
}
