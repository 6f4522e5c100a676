/*
 * Runs one frame of game logic. Mouse and keyboard are read once at the start. The frame then goes
 * to one of several paths: a map-transition tick, a full-screen panel while the HUD is hidden, the
 * board-only Gameplay2 mode, a suspended name-entry screen, or the full world simulation. Most
 * exits copy this frame's input into PreviousMouse and Keyboard before base.Update, so the next
 * frame can detect presses by comparing against them. World systems advance with simTime, which
 * runs at double speed while IsMenuActive() holds; panels, timers and waves use the real gameTime.
 */
using EvvaBex.Scenes;
using EvvaBex.Settings;
using EvvaBex.Shop;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Myra;
using Myra.Graphics2D.UI;
using Myra.Graphics2D.Brushes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Runtime.CompilerServices;
using Boss;
using Buffers;
using Game;
using Game.Ui;
using Gameplay.Ui;
using Localization;
using f;

namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{
	/// <summary>
	/// MonoGame calls this override once per frame. The early returns keep later sections from
	/// seeing input that an earlier panel already handled, so the order of the blocks sets input
	/// priority.
	/// </summary>
	protected override void Update(GameTime gameTime)
	{
		Profiler.A();
		SetElapsed(gameTime.TotalGameTime);
		UpdateRender3DState();
		// mouse and keys are this frame's states. Keyboard and PreviousMouse still hold last
		// frame's states until the end of the path, so checks such as "down in keys, up in
		// Keyboard" fire only on the frame a key goes down.
		Microsoft.Xna.Framework.Input.MouseState mouse = MouseInput.A();
		Microsoft.Xna.Framework.Input.KeyboardState keys = Microsoft.Xna.Framework.Input.Keyboard.GetState();
		// DefaultScale is the frame delta in seconds, for example about 0.0167 at 60 frames per
		// second.
		DefaultScale = (float)gameTime.ElapsedGameTime.TotalSeconds;
		GameTime simTime = gameTime;
		if (IsMenuActive())
		{
			// Total time is kept and only the elapsed span is doubled. A 16 ms frame advances
			// anything driven by simTime by 32 ms, while code given gameTime still sees 16 ms.
			simTime = new GameTime(gameTime.TotalGameTime, TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds * 2.0));
		}
		SoundPlayer.C();
		// LogTimes is emptied every frame. Each Messages.Add later in this method is paired with a
		// LogTimes.Add(0f).
		LogTimes.Clear();
		Animator?.A(gameTime);
		Notifier.A((float)gameTime.ElapsedGameTime.TotalSeconds);
		// While isNewMap is set, only TickSequence runs. No world update, click handling or Escape
		// handling takes place.
		if (isNewMap)
		{
			TickSequence();
			Keyboard = keys;
			PreviousMouse = mouse;
			base.Update(gameTime);
		}
		else
		{
			// With the window unfocused, the previous states are overwritten with the current
			// ones. A press edge (pressed now, released before) therefore cannot be seen this
			// frame.
			if (!base.IsActive)
			{
				PreviousMouse = mouse;
				Keyboard = keys;
			}
			// The !isMenuOpen guard, together with setting isMenuOpen inside, makes this reload
			// run only once. Later frames skip it even if both ActiveBattle checks still hold.
			if (ActiveBattle != null && !isMenuOpen && ActiveBattle.B() && ActiveBattle.b())
			{
				tileMap.LoadWithBlockers(ActiveBattle.j(), ActiveBattle.K());
				tileMap.AltRects = ActiveBattle.k();
				tileMap.BuildRoomBounds();
				// tileGrid takes the tile array's two dimensions, so an 80 by 60 Tiles array gives
				// an 80 by 60 tileGrid. Its cells start as null.
				tileGrid = new Tile[tileMap.Tiles.GetLength(0), tileMap.Tiles.GetLength(1)];
				// Enemies is rebuilt from the AltRects that were just assigned, so AltRects must
				// be set before this line.
				Enemies = new EnemySpawner(tileMap.AltRects);
				isMenuOpen = true;
				ActiveBattle.m();
			}
			// A fresh left click on GetButtonBounds2 during a custom-map preview returns to the
			// editor. The return skips base.Update and leaves PreviousMouse unchanged for this
			// frame.
			if (isCustomMapPreview && HudVisible && !isSuspended && mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton == ButtonState.Released && GetButtonBounds2().Contains(mouse.Position))
			{
				ResumeEditor();
				return;
			}
			// With the HUD hidden, particles and effects advance in real time. The first open
			// screen in the list below then takes the whole frame and returns, so the list order
			// decides which screen wins when more than one is open.
			if (!HudVisible)
			{
				Particles().Update(gameTime);
				AdvanceEffects(gameTime);
				if (Boss.X.c())
				{
					if (craftingMenu == null)
					{
						// The menu is built on first use and reused on later frames.
						craftingMenu = new Buffers.h(Font, PixelTexture);
					}
					craftingMenu.A(gameTime, mouse, PreviousMouse);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
				if (ammoBar != null && isLoadingShown)
				{
					ammoBar.A(gameTime, mouse, PreviousMouse, keys);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
				if (achievements != null && hoverActive)
				{
					achievements.A(gameTime, mouse, PreviousMouse, keys);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
				if (errorDialog != null && ignoreInput)
				{
					// This dialog and the later screens receive both keys and the previous
					// Keyboard, so they can detect key edges themselves.
					errorDialog.A(gameTime, mouse, PreviousMouse, keys, Keyboard);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
				if (leaderboardPanel != null && isAwaitingInput)
				{
					leaderboardPanel.A(gameTime, mouse, PreviousMouse, keys, Keyboard);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
				if (Mode == GameState.Title && mapList != null && mapList.IsActive)
				{
					mapList.Update(gameTime, mouse, keys, Keyboard);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
				if (Mode == GameState.Options && mapEditor != null && mapEditor.IsActive)
				{
					mapEditor.Update(gameTime, mouse, keys, Keyboard);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
				if (customMapPending && mapPreview != null && mapPreview.A())
				{
					mapPreview.A(gameTime, mouse, PreviousMouse, keys, Keyboard);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
				if (awaitingChoice && accountScreen != null && accountScreen.A())
				{
					// accountSession.e() runs on every frame the account screen is shown, before
					// the screen's own update.
					accountSession?.e();
					accountScreen.A(gameTime, mouse, PreviousMouse, keys, Keyboard);
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
					return;
				}
			}
			// This timeout fires when the HUD is visible, comboCount is not zero, crafting is off,
			// and more than sessionLength has passed since lastSaveTime in UTC. It posts a
			// localized message and calls SwitchModeAsync(false).
			if (HudVisible && comboCount != 0 && !isCrafting && DateTime.UtcNow - lastSaveTime > sessionLength)
			{
				Messages.Add(LocalizedText.EX());
				LogTimes.Add(0f);
				SwitchModeAsync(false);
			}
			// UpdateSettingsSlider runs on every path below, both in Gameplay2 and in the world
			// path.
			UpdateSettingsSlider();
			// In Gameplay2 with an active board and settings present, only Escape, chat, settings
			// and the camera controller are updated. The world simulation in the else branch does
			// not run.
			if (HudVisible && Mode == GameState.Gameplay2 && HasActiveBoard() && GameSettings != null)
			{
				// Holding Escape calls GameSettings.H() only once, because the previous Keyboard
				// state must show the key up. The call is also skipped while HasActiveSession() is
				// true.
				if (keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape) && !Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape) && !HasActiveSession())
				{
					GameSettings.H();
				}
				UpdateChatInput(gameTime);
				GameSettings.A(gameTime);
				CameraController?.A(gameTime);
				Keyboard = keys;
				PreviousMouse = mouse;
				base.Update(gameTime);
			}
			else
			{
				// Escape is ignored while the loading panel is shown and ammoBar.A() is true.
				// Otherwise a single press closes at most one thing: the loading panel first, then
				// a pending move, the name-box focus, a selection, and then the first open panel
				// in the chain below.
				if (keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape) && !Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape) && (!isLoadingShown || ammoBar == null || !ammoBar.A()))
				{
					if (isLoadingShown && ammoBar != null)
					{
						// Settings are saved before the loading panel is closed and isLoadingShown
						// is cleared.
						SettingsManager.Save();
						ammoBar.C();
						isLoadingShown = false;
					}
					else if (Board != null)
					{
						if (isHovered)
						{
							CancelPendingMove();
						}
						else if (hasFocus)
						{
							hasFocus = false;
						}
						else if (!ClearSelection() && (Highlight == null || !Highlight.u()))
						{
							if (dialogue != null && dialogue.A())
							{
								dialogue.c();
							}
							else if (ScreenManager != null && ScreenManager.a())
							{
								ScreenManager.D();
							}
							else if (SelectionListener != null && SelectionListener.B())
							{
								SelectionListener.c();
							}
							else if (Resources.B())
							{
								Resources.D();
							}
							else if (Achievements?.A() ?? false)
							{
								Achievements.B();
							}
							else if (progressPanel.A())
							{
								progressPanel.b();
							}
							else if (manaPanel.A())
							{
								manaPanel.a();
							}
							else if (chatPanel.A())
							{
								chatPanel.a();
							}
							else if (actionTimer.A())
							{
								actionTimer.B();
							}
							else if (Compass == null || !Compass.B())
							{
								if (ChatBox != null && ChatBox.b())
								{
									// An open ChatBox consumes the press even when ChatBox.B() is
									// false, so later entries in the chain are not reached.
									if (ChatBox.B())
									{
										ChatBox.C();
									}
								}
								else if (WeaponWheel != null && WeaponWheel.E())
								{
									WeaponWheel.F();
								}
								else if (Journal != null && Journal.A())
								{
									Journal.a();
								}
								else if (MapLegend != null && MapLegend.A())
								{
									MapLegend.a();
								}
								else if (ActionQueue.a())
								{
									ActionQueue.b();
								}
								else if (Synchronizer != null && Synchronizer.B())
								{
									Synchronizer.d();
								}
								else if (Board.M())
								{
									Board.m();
								}
								else if (Board.F())
								{
									Board.O();
								}
								else if ((!isSuspended || !isLoadingShown) && (!isSuspended || profile == null || !profile.d()))
								{
									if (isSuspended)
									{
										ResetSelectionState();
									}
									else if (Target() != null && !HasActiveSession())
									{
										SetTarget((GameContext)null);
										Highlight?.l();
										Board.k();
									}
									else if (HudVisible)
									{
										// The settings menu opens only when nothing else took the
										// press and the HUD is visible.
										BuildSettingsMenu();
									}
								}
							}
						}
					}
				}
				// These four key handlers run every frame on this path, whatever the Escape chain
				// did.
				HandleInteractKey(keys);
				HandleInventoryKey(keys);
				HandleSpecialKeys(keys);
				HandleHelpKey(keys);
				// menuBlocked stops menu-button, focused-button and error-button handling while
				// the HUD is hidden and sourceChanged is set.
				bool menuBlocked = !HudVisible && sourceChanged;
				if (Enumerable.Count(menuButtons) > 0 && !isInitialized && base.IsActive && !menuBlocked)
				{
					// Buttons is cleared and refilled from menuButtons each frame, so it mirrors
					// menuButtons and never builds up duplicates.
					Buttons.Clear();
					Buttons.AddRange(menuButtons);
					for (int i = 0; i < Buttons.Count; i++)
					{
						Buttons[i].A(mouse);
					}
				}
				if (!isInitialized && base.IsActive && !menuBlocked && IsMenuReady() && focusedButton != null)
				{
					// The button is placed 24 pixels in from the bottom-right corner using its ptl
					// and ptm sizes. On a 1920 by 1080 screen a 200 by 50 button lands at (1696,
					// 1006).
					focusedButton.A(new Vector2(ScreenWidth - focusedButton.ptl - 24, ScreenHeight - focusedButton.ptm - 24));
					focusedButton.A(mouse);
				}
				if (!isInitialized && base.IsActive && !menuBlocked && IsMenuReady() && AccountSession.B() && backgroundTexture != null)
				{
					// isLocked holds whether the left button was down on the previous pass through
					// this block. The error dialog opens on release: down last frame, up now, with
					// the pointer over GetButtonBounds.
					bool leftDown = mouse.LeftButton == ButtonState.Pressed;
					if (!leftDown && isLocked && GetButtonBounds().Contains(mouse.Position))
					{
						ShowErrorDialog();
					}
					isLocked = leftDown;
				}
				else
				{
					// Resetting isLocked outside this state stops a press that began elsewhere
					// from counting as a release on the button later.
					isLocked = false;
				}
				if (isSuspended && profile != null && profile.A())
				{
					// While the loading panel is shown, it takes the input in place of the profile
					// screen.
					if (ammoBar != null && isLoadingShown)
					{
						ammoBar.A(gameTime, mouse, PreviousMouse, keys);
					}
					else
					{
						profile.A(gameTime, mouse, PreviousMouse, keys);
					}
					if (HasNoScreen())
					{
						Keyboard = keys;
						PreviousMouse = mouse;
						base.Update(gameTime);
						return;
					}
				}
				// A fresh left click in the suspended state sets hasFocus according to whether it
				// lands inside nameBoxBounds.
				if (isSuspended && mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton == ButtonState.Released)
				{
					if (nameBoxBounds.Contains(mouse.Position))
					{
						hasFocus = true;
					}
					else if (!nameBoxBounds.Contains(mouse.Position))
					{
						hasFocus = false;
					}
				}
				// When suspended with no screen open, only name typing is processed and the world
				// is not simulated this frame.
				if (isSuspended && HasNoScreen())
				{
					if (hasFocus)
					{
						UpdateNameInput();
					}
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
				}
				else
				{
					RebuildSelectableList();
					// The path finder is reset once per frame, before the player, units or enemies
					// move below.
					Creature.PathFinder.ResetBudget();
					if (Player != null && tileMap != null && !HasActiveSession())
					{
						Profiler.a(LocalizedText.Ex());
						// The player moves with simTime and so runs at double speed while a menu
						// is active. The block is skipped while HasActiveSession() is true.
						Player.A(simTime, tileMap.CellRects, Spawners);
						Profiler.a();
						Profiler.a(LocalizedText.EY());
						UpdateWorld(simTime);
						Profiler.a();
						Profiler.a(LocalizedText.Ey());
						PublishVisibleState();
						Profiler.a();
						if (ActiveBattle != null)
						{
							ActiveBattle?.A(Player.lte, Player.e(), Player.G());
						}
					}
					if (Camera != null && base.IsActive && !HasActiveSession() && Player != null)
					{
						// Space recenters once per press, on Hero.jle when hero mode applies and
						// otherwise on the player. The press is ignored while the name box has
						// focus or profile.C() is true.
						if (!(profile != null && profile.C()) && !hasFocus && keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Space) && Keyboard.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.Space))
						{
							if (IsActive2() && Hero != null && !Hero.aT())
							{
								Camera.a(Hero.jle);
							}
							else
							{
								Camera.a(Player);
							}
						}
						// In hero mode the camera also follows Hero.jle on every frame, not only
						// on Space.
						if (IsActive2() && Hero != null && !Hero.aT())
						{
							Camera.a(Hero.jle);
						}
						if (!Camera.b() && !IsActive2())
						{
							// Opposite keys cancel out. W with D gives (1, -1); the vector is not
							// normalized, so diagonal pans have a length of about 1.41.
							Vector2 pan = Vector2.Zero;
							if (keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.W) || keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Up))
							{
								pan.Y--;
							}
							if (keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.S) || keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Down))
							{
								pan.Y++;
							}
							if (keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.A) || keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Left))
							{
								pan.X--;
							}
							if (keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.D) || keys.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Right))
							{
								pan.X++;
							}
							if (pan != Vector2.Zero)
							{
								Camera.B(pan);
							}
						}
						if (!HasActiveSession())
						{
							HandleAbilityHotkeys(keys);
						}
						// Camera.A(Player) runs after any recentering or panning in this block.
						Camera.A(Player);
					}
					// isInitialized selects the text-input handler; otherwise chat input is
					// updated.
					if (isInitialized)
					{
						HandleTextInput();
					}
					else
					{
						UpdateChatInput(gameTime);
					}
					if (ActiveBattle != null)
					{
						ActiveBattle.i();
						// Messages is replaced by the list from ActiveBattle.H() every frame.
						// Later Messages.Add calls in this frame write into that list.
						Messages = ActiveBattle.H();
						int[,] grid = ActiveBattle.j();
						// The map is rebuilt only when ActiveBattle.B() holds and the current map
						// is not generated. Setting IsGenerated afterwards stops the rebuild from
						// repeating on the next frame.
						if (ActiveBattle.B() && !tileMap.IsGenerated)
						{
							tileMap = new DungeonMap(base.Content, base.GraphicsDevice);
							tileMap.LoadWithBlockers(grid, ActiveBattle.K());
							tileMap.AllocateGrids();
							// Grid building is skipped while a loading screen shows. Otherwise
							// IsDirty chooses between Bd() and BuildFixedMap().
							if (!IsLoadingScreen())
							{
								if (IsDirty)
								{
									tileMap.Bd();
								}
								else
								{
									tileMap.BuildFixedMap();
								}
							}
							if (tileMap.Hotspots != null && tileMap.Hotspots.Count > 0)
							{
								// The hotspot index is Player.A() modulo the hotspot count. A
								// value of 5 with 3 hotspots picks index 2. The spawn is the
								// nearest open tile to that hotspot within the limit of 12, turned
								// into screen space.
								Microsoft.Xna.Framework.Point hotspot = tileMap.Hotspots[Player.A() % tileMap.Hotspots.Count];
								Microsoft.Xna.Framework.Point spawnTile = tileMap.FindNearestOpenTile(hotspot, 12);
								Player.lte = TileToScreen(spawnTile);
							}
							tileMap.IsGenerated = true;
							// AltRects and room bounds are set after IsGenerated, and
							// entityPainter is created against the new map at the current screen
							// size.
							tileMap.AltRects = ActiveBattle?.k();
							tileMap.BuildRoomBounds();
							entityPainter = new EntityPainter(tileMap, Assets.A());
							entityPainter.A(ScreenWidth, ScreenHeight);
						}
						if (ActiveBattle.C() && ActiveBattle.c().Count > 0 && tileMap != null && !tileMap.IsVisible())
						{
							tileMap.SetDecorations(ActiveBattle.c());
							Messages.Add(LocalizedText.EZ() + ActiveBattle.c().Count + LocalizedText.Ez());
							LogTimes.Add(0f);
						}
						if (ActiveBattle.D() && tileMap != null)
						{
							// The biome name is matched without regard to case. Any name that does
							// not parse falls back to Lava.
							if (!Enum.TryParse<EvvaBex.RoguelikeBiome>(ActiveBattle.E(), ignoreCase: true, out var biome))
							{
								biome = EvvaBex.RoguelikeBiome.Lava;
							}
							tileMap.Apply(ActiveBattle.d(), biome);
							tileMap.BuildRoomBounds();
							ActiveBattle.e();
							// The count is placed between two localized strings, and the message
							// gets a matching LogTimes entry.
							Messages.Add(LocalizedText.EZ() + ActiveBattle.d().Count + LocalizedText.eA());
							LogTimes.Add(0f);
						}
					}
					if (Board != null)
					{
						Board.A(ScreenWidth, ScreenHeight, MouseInput.A());
						ApplyLoadedSave();
						if (Dispatcher != null && Dispatcher.A())
						{
							Dispatcher.A(gameTime);
						}
						// Difficulty input is handled when no screen is open, or on a loading
						// screen whose ActiveBattle has pbw set.
						bool difficultyActive = HasNoScreen() || (IsLoadingScreen() && ActiveBattle != null && ActiveBattle.pbw);
						if (DifficultyState != null && difficultyActive)
						{
							// wasUnset is read before DifficultyState.A() takes the mouse. The
							// unset-to-set change can then be seen on the exact frame it happens.
							// HasSaveLoaded keeps the difficulty from being applied twice.
							bool wasUnset = !DifficultyState.a();
							DifficultyState.A(MouseInput.A());
							if (wasUnset && DifficultyState.a() && !HasSaveLoaded)
							{
								ApplyDifficulty(DifficultyState.A());
								HasSaveLoaded = true;
								if (IsWorldReady())
								{
									// The three branches are chosen in order: IsWorldReady(), then
									// CanDeploy(), then the extraPanelOne lineup. The last two
									// also set IsEnemyAlive.
									actionTimer.A((GameContext)null);
								}
								else if (CanDeploy())
								{
									IsEnemyAlive = true;
									DialogBox.B();
								}
								else
								{
									IsEnemyAlive = true;
									List<Offer> lineup = extraPanelOne.B();
									extraPanelOne.A(lineup);
								}
								if (IsLoadingScreen() && ActiveBattle != null && ActiveBattle.pbw)
								{
									ActiveBattle.A(DifficultyState.A(), CurrentProfile);
								}
							}
							// While DifficultyState.e() holds, the frame ends here and all click
							// handling and simulation below are skipped.
							if (DifficultyState.e())
							{
								Keyboard = keys;
								PreviousMouse = mouse;
								base.Update(gameTime);
								return;
							}
						}
						// These two flags are taken before the click handlers run. The right-click
						// checks below test both these values and the current Board.d() and
						// isHovered.
						bool jobModalOpen = Board.d();
						bool richTribPickerOpen = isHovered;
						// The handlers run in a fixed order, and each sees any state the earlier
						// ones changed in this frame.
						ProcessLeftClick();
						HandleRightClick(mouse);
						UpdatePendingMove();
						HandleMouseClick();
						CameraController?.A(gameTime);
						HandleLeftClick(mouse);
						HandleRightClick2();
						HandleLeftRelease();
						HandleRightClick();
						HandleKeyboard();
						SelectionListener.A(gameTime);
						Resources.A(gameTime);
						UpdateInput(gameTime);
						progressPanel.A(gameTime);
						timer.c();
						TickCountdown((float)gameTime.ElapsedGameTime.TotalSeconds);
						UpdateBlockedSlots();
						actionTimer.A(gameTime);
						global::Game.Ui.Achievements.A((float)gameTime.ElapsedGameTime.TotalSeconds);
						NotificationPopup.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
						manaPanel.A(gameTime);
						chatPanel.A(gameTime);
						Profiler.a(LocalizedText.ea());
						// From here on, simulation systems advance with simTime rather than
						// gameTime.
						UpdateUnits(simTime);
						cursor.A(simTime, Spawners, tileMap?.CellRects, tileMap);
						Profiler.a();
						Profiler.a(LocalizedText.eB());
						Particles().Update(simTime);
						GetLighting().A((float)simTime.ElapsedGameTime.TotalSeconds);
						ProjectileLauncher.A(simTime);
						Boss.p.A(simTime);
						EmberField.Update(simTime);
						Sparkles.Update((float)simTime.ElapsedGameTime.TotalSeconds, GetAmbientLight(), tileMap, Camera);
						WaterRipples.UpdateRipples((float)simTime.ElapsedGameTime.TotalSeconds);
						ParticleRenderer.Advance((float)simTime.ElapsedGameTime.TotalSeconds);
						TrailRenderer.Update((float)simTime.ElapsedGameTime.TotalSeconds);
						EvvaBex.MapEditor.TriggerRunner.Update((float)simTime.ElapsedGameTime.TotalSeconds);
						FloatingText.A(simTime);
						Profiler.a();
						// The list is walked backwards so that RemoveAt does not shift unvisited
						// entries. A listener is updated, and removed in the same frame if A()
						// then reports true.
						for (int i = Listeners.Count - 1; i >= 0; i--)
						{
							Listeners[i].A(simTime);
							if (Listeners[i].A())
							{
								Listeners.RemoveAt(i);
							}
						}
						Profiler.a(LocalizedText.eb());
						// CanStartWave() chooses between UpdateScene and Enemies.a. Enemies.a also
						// takes the player's position.
						if (Enemies != null && CanStartWave())
						{
							UpdateScene(simTime);
						}
						else if (Enemies != null)
						{
							Enemies.a(simTime, Player.lte);
						}
						Profiler.a();
						Profiler.a(LocalizedText.eC());
						bossTrigger?.A(simTime);
						Profiler.a();
						ProcessAttackQueue(simTime);
						UpdateSpawnTimers(simTime);
						UpdateLogic(simTime);
						Boss.Q.A((float)simTime.ElapsedGameTime.TotalSeconds);
						Profiler.a(LocalizedText.ec());
						SpriteLibrary.ProcessLoadQueue(IsEndless);
						Profiler.a();
						Profiler.a(LocalizedText.eD());
						// Waves advance with real gameTime, so the double speed of simTime does
						// not affect them.
						UpdateWaves(gameTime);
						Profiler.a();
						// Same backward walk as the listeners: each item is updated, then removed
						// once IsExpired.
						for (int i = DroppedItems.Count - 1; i >= 0; i--)
						{
							DroppedItems[i].Update(simTime);
							if (DroppedItems[i].IsExpired)
							{
								DroppedItems.RemoveAt(i);
							}
						}
						MouseInput.A();
						HandleMouseInput(mouse, PreviousMouse);
						UpdateDragSelection(mouse, PreviousMouse);
						// leftClicked is a fresh press that did not happen while isPlaying. Any
						// open panel in the next check, or the pointer over soundBank or timer,
						// cancels it, so nothing below reacts to it.
						bool leftClicked = mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton == ButtonState.Released && !isPlaying;
						if (actionTimer.A() || manaPanel.A() || chatPanel.A() || Resources.b() || progressPanel.A() || (DialogBox?.a() ?? false) || (inventory?.a() ?? false) || (LootTable?.A() ?? false) || (WeaponWheel?.E() ?? false) || (Journal?.A() ?? false) || (MapLegend?.A() ?? false) || (Compass?.B() ?? false) || (ChatBox?.b() ?? false) || (AchievementTracker?.A() ?? false) || (CutsceneDirector?.A() ?? false) || (Achievements?.A() ?? false) || ActionQueue.a() || soundBank.A(mouse.Position) || timer.A(mouse.Position))
						{
							leftClicked = false;
						}
						// A bounds of Rectangle.Empty means the button was not laid out, so no
						// click can match it. A hit toggles placement mode and consumes the click.
						if (leftClicked && Hero != null && !Hero.aT() && leftBounds != Microsoft.Xna.Framework.Rectangle.Empty && leftBounds.Contains(mouse.Position))
						{
							SetPlacementMode(!IsActive2());
							SoundPlayer.A(Hud.O(), 1f, null, null, 5000f);
							leftClicked = false;
						}
						if (leftClicked && IsEndless && armorManager != null)
						{
							switch (armorManager.A(mouse, PreviousMouse))
							{
							case Buffers.i.bsp.a:
								IsEnemyAlive = !IsEnemyAlive;
								break;
							case Buffers.i.bsp.B:
								if (Animator != null && Animator.H())
								{
									Animator.M();
									SoundPlayer.A(Hud.O(), 1f, null, null, 5000f);
								}
								else
								{
									CanSpawn2 = false;
									// bossTimer is capped at 5 seconds. A value of 12.3 becomes
									// 5.0, while 3.0 is left unchanged.
									if (IsWorldReady() && bossTimer > 5.0)
									{
										bossTimer = 5.0;
									}
									SoundPlayer.A(Hud.O(), 1f, null, null, 5000f);
								}
								break;
							case Buffers.i.bsp.b:
							{
								// autoStart holds the inverted setting, and the delegate writes it
								// back through UpdateSetting. CanSpawn2 follows the inverse of the
								// new value only after stage 1.
								bool autoStart = !SettingsManager.Current.AutoStartWaves;
								SettingsManager.UpdateSetting(delegate(GameSettings settings)
								{
									settings.AutoStartWaves = autoStart;
								}, false);
								if (currentStage > 1)
								{
									CanSpawn2 = !autoStart;
								}
								SoundPlayer.A(Hud.O(), 1f, null, null, 5000f);
								break;
							}
							}
						}
						// Right clicks are cancelled by a shorter list of panels than left clicks.
						bool rightClicked = mouse.RightButton == ButtonState.Pressed && PreviousMouse.RightButton == ButtonState.Released && !isPlaying;
						if ((WeaponWheel?.E() ?? false) || (Compass?.B() ?? false) || (Journal?.A() ?? false) || (MapLegend?.A() ?? false) || (ChatBox?.b() ?? false) || ActionQueue.a() || Resources.B() || soundBank.A(mouse.Position))
						{
							rightClicked = false;
						}
						// Only the first slot under the pointer is checked, and the click is
						// consumed even when Hero.B(item) is false. If Player.A(item) is false,
						// the item becomes a DroppedItem at Hero.jle.
						if (rightClicked && IsWorldReady() && Hero != null && !Hero.aT() && slotRects.Count > 0)
						{
							foreach (var (slotBounds, item) in slotRects)
							{
								if (slotBounds.Contains(mouse.Position))
								{
									if (Hero.B(item))
									{
										if (!Player.A(item))
										{
											DroppedItems.Add(new DroppedItem(item, Hero.jle, item.A()));
										}
										StopArena();
										SoundPlayer.A(Hud.O(), 1f, null, null, 5000f);
									}
									rightClicked = false;
									break;
								}
							}
						}
						// A right click on the minimap sends the hero to the mapped point and
						// consumes the click. It only does so when a point is returned and no
						// modal or picker is open.
						if (rightClicked && IsActive2() && Hero != null && !Hero.aT() && !Hero.BB() && !actionTimer.A() && !manaPanel.A() && !chatPanel.A() && !jobModalOpen && !Board.d() && !richTribPickerOpen && !isHovered && !Board.M() && entityPainter != null && SettingsManager.Current.ShowMinimap && entityPainter.a(mouse.Position))
						{
							Vector2? minimapTarget = entityPainter.B(mouse.Position);
							if (minimapTarget.HasValue)
							{
								Hero.BT();
								if (IsEndlessMode())
								{
									Hero.BW();
								}
								Hero.d(minimapTarget.Value);
								rightClicked = false;
							}
						}
						if (rightClicked && Player != null && tileMap != null && !actionTimer.A() && !manaPanel.A() && !chatPanel.A() && !jobModalOpen && !Board.d() && !richTribPickerOpen && !isHovered && !Board.M() && !Board.L() && (Highlight == null || !Highlight.h() || !Highlight.c(mouse.Position)) && (entityPainter == null || !SettingsManager.Current.ShowMinimap || !entityPainter.a(mouse.Position)) && !IsOverAnyButton(mouse.Position))
						{
							// The screen point goes through Camera.b into world space. When
							// Camera.lxv is set, it is mapped again with Camera.B before being
							// used as the move target.
							Vector2 screenWorld = Camera.b(new Vector2(mouse.X, mouse.Y));
							Vector2 moveTarget = (global::Game.Camera.lxv ? global::Game.Camera.B(screenWorld.X, screenWorld.Y) : screenWorld);
							if (IsActive2() && Hero != null && !Hero.aT())
							{
								// A move is skipped while Hero.BB() is true. In endless mode it is
								// also skipped when Hero.A handles the clicked point.
								if (!Hero.BB() && (!IsEndlessMode() || !Hero.A(screenWorld, moveTarget, tileMap)))
								{
									Hero.BT();
									if (IsEndlessMode())
									{
										Hero.BW();
									}
									Hero.d(moveTarget);
									Hero.g(Hero.BX());
								}
							}
							else
							{
								Player.a(moveTarget);
							}
						}
						// In hero mode, the left click is offered in this order: skill hover
						// areas, the action button, the autocast toggle, ability slots, the bar,
						// owned board cells, tiles, and finally a move order. The first taker sets
						// handled.
						if (leftClicked)
						{
							Vector2 screenWorld2 = Camera.b(new Vector2(mouse.X, mouse.Y));
							Vector2 clickTarget = (global::Game.Camera.lxv ? global::Game.Camera.B(screenWorld2.X, screenWorld2.Y) : screenWorld2);
							bool overPanel = (Highlight != null && Highlight.c(mouse.Position)) || (enemySpawner != null && enemySpawner.A(mouse.Position));
							if (IsActive2() && Hero != null && !Hero.aT())
							{
								bool handled = false;
								foreach (var (area, spell) in hoverAreas)
								{
									if (area.Contains(mouse.Position))
									{
										CastTargetedSkill(spell, null);
										handled = true;
										break;
									}
								}
								if (!handled && actionButtonBounds != Microsoft.Xna.Framework.Rectangle.Empty && actionButtonBounds.Contains(mouse.Position))
								{
									Hero.jtn = !Hero.jtn;
									SoundPlayer.A(Hud.O(), 1f, null, null, 5000f);
									handled = true;
								}
								if (!handled && abilityButtonBounds != Microsoft.Xna.Framework.Rectangle.Empty && abilityButtonBounds.Contains(mouse.Position))
								{
									SettingsManager.Current.ItemAbilityAutoCast = !SettingsManager.Current.ItemAbilityAutoCast;
									SettingsManager.Save();
									SoundPlayer.A(Hud.O(), 1f, null, null, 5000f);
									handled = true;
								}
								if (!handled)
								{
									foreach (var (slotArea, abilityItem) in abilitySlotBounds)
									{
										if (slotArea.Contains(mouse.Position))
										{
											Hero.A(abilityItem, null);
											handled = true;
											break;
										}
									}
								}
								if (!handled && barBounds != Microsoft.Xna.Framework.Rectangle.Empty && barBounds.Contains(mouse.Position))
								{
									// A click on the bar is consumed with no action, so it cannot
									// fall through to a move order.
									handled = true;
								}
								if (!handled && IsWorldReady() && !Board.d())
								{
									if (Target() != null && IsPointerHandled(mouse))
									{
										handled = true;
									}
									else if (!Board.L() && !overPanel && (Synchronizer == null || !Synchronizer.K()))
									{
										foreach (GameContext cell in Cells.Values)
										{
											// Only cells where W() holds and mxu equals Player.A()
											// are tested. Each covers a square one tile wide at
											// myf.
											if (cell != null && cell.W() && cell.mxu == Player.A())
											{
												if (new Microsoft.Xna.Framework.Rectangle((int)cell.myf.X, (int)cell.myf.Y, tileMap.TileSize(), tileMap.TileSize()).Contains(clickTarget))
												{
													// A cell whose myh matches one of three localized
													// names opens the matching panel, after clearing any
													// target. Any other owned cell becomes the target.
													if (cell.myh == LocalizedText.ed() && Journal != null)
													{
														if (Target() != null)
														{
															SetTarget((GameContext)null);
															Highlight?.l();
														}
														Journal.A(cell);
														handled = true;
														break;
													}
													if (cell.myh == LocalizedText.eE() && MapLegend != null)
													{
														if (Target() != null)
														{
															SetTarget((GameContext)null);
															Highlight?.l();
														}
														MapLegend.A(cell);
														handled = true;
														break;
													}
													if (cell.myh == LocalizedText.ee() && WeaponWheel != null)
													{
														if (Target() != null)
														{
															SetTarget((GameContext)null);
															Highlight?.l();
														}
														WeaponWheel.rsr(cell);
														handled = true;
														break;
													}
													SetTarget(cell);
													Highlight?.a(cell);
													handled = true;
													break;
												}
											}
										}
										// A click that missed every owned cell clears the current
										// target.
										if (!handled && Target() != null)
										{
											SetTarget((GameContext)null);
											Highlight?.l();
										}
									}
								}
								if (!handled && IsEndlessMode() && !Board.L() && TryClickTile(clickTarget))
								{
									handled = true;
								}
								if (!handled && !Board.d() && !Board.L() && !overPanel && (Synchronizer == null || !Synchronizer.K()))
								{
									IssueMoveOrder(clickTarget, screenWorld2);
								}
							}
							else
							{
								// Outside hero mode, a click inside the target's own tile starts a
								// piece move from that tile. The click is then passed to
								// HandleClick when nothing above consumed it.
								if (Target() != null && !Target().nem && !isHovered && !Board.d())
								{
									Microsoft.Xna.Framework.Point tileCoord = Target().a();
									if (new Microsoft.Xna.Framework.Rectangle((int)Target().myf.X, (int)Target().myf.Y, tileMap.TileSize(), tileMap.TileSize()).Contains(clickTarget) && !Board.L() && !overPanel && (Synchronizer == null || !Synchronizer.K()))
									{
										BeginPieceMove(Target(), tileCoord);
									}
								}
								// modalOpen counts the board modal, or an open dialogue whose e()
								// is true.
								bool modalOpen = Board.d() || (dialogue != null && dialogue.A() && dialogue.e());
								if (Target() != null && !isHovered)
								{
									if (!IsPointerHandled(mouse) && !Board.L() && !overPanel && !modalOpen && (Synchronizer == null || !Synchronizer.K()))
									{
										HandleClick(clickTarget);
									}
								}
								else if (!isHovered && (Highlight == null || !Highlight.A(mouse, false)) && !Board.L() && !overPanel && !modalOpen && (Synchronizer == null || !Synchronizer.K()))
								{
									HandleClick(clickTarget);
								}
							}
							if (Board.M() && Board.P() == BoardPhase.D)
							{
								// If an item is already being dragged, the method saves input
								// state and returns here. The index check keeps i within
								// Player.g().
								for (int i = 0; i < Board.o().Count; i++)
								{
									MenuButton slotButton = Board.o()[i];
									if (new Microsoft.Xna.Framework.Rectangle((int)slotButton.a().X, (int)slotButton.a().Y, slotButton.ptl, slotButton.ptm).Contains(MouseInput.A().Position) && i < Player.g().Count)
									{
										if (DraggedItem != null)
										{
											Keyboard = keys;
											PreviousMouse = mouse;
											base.Update(gameTime);
											return;
										}
										DraggedItem = Player.g()[i];
										dragIndex = i;
										break;
									}
								}
							}
						}
						if (Mode == GameState.Gameplay2)
						{
							// Player.ltd is zeroed every frame in Gameplay2.
							Player.ltd = 0;
						}
					}
					// attackRange falls by the real frame time on every simulated frame and has no
					// lower bound here.
					attackRange -= (float)gameTime.ElapsedGameTime.TotalSeconds;
					// This one-shot clears IsLoading, and only once the world and hero are ready
					// and no blocking panel is open.
					if (IsLoading && IsWorldReady() && Hero != null && !actionTimer.A() && Achievements != null && !Achievements.A())
					{
						IsLoading = false;
						Achievements.a();
					}
					// Only the first active overlay in this chain is updated each frame. dialogue
					// and MessageLog below update on their own.
					if (CutsceneDirector != null && CutsceneDirector.A())
					{
						CutsceneDirector.A(gameTime);
					}
					else if (AchievementTracker != null && AchievementTracker.A())
					{
						AchievementTracker.A(gameTime);
					}
					else if (Achievements != null && Achievements.A())
					{
						Achievements.A(gameTime);
					}
					else if (Scoreboard != null && Scoreboard.A())
					{
						Scoreboard.A(mouse, gameTime);
					}
					else if (inventory != null && inventory.a())
					{
						inventory.A(gameTime);
					}
					else if (LootTable != null && LootTable.A())
					{
						LootTable.A(gameTime);
					}
					else if (Compass != null && Compass.B())
					{
						Compass.A(gameTime);
					}
					else if (ChatBox != null && ChatBox.b())
					{
						ChatBox.A(gameTime);
					}
					else if (WeaponWheel != null && WeaponWheel.E())
					{
						WeaponWheel.rsr(gameTime);
					}
					else if (Journal != null && Journal.A())
					{
						Journal.A(gameTime);
					}
					else if (MapLegend != null && MapLegend.A())
					{
						MapLegend.A(gameTime);
					}
					else if (DialogBox != null && DialogBox.a())
					{
						DialogBox.A(gameTime);
					}
					else if (extraPanelOne != null && extraPanelOne.A())
					{
						extraPanelOne.A(mouse, gameTime);
					}
					if (dialogue != null && dialogue.A())
					{
						dialogue.A(gameTime);
					}
					if (MessageLog != null && MessageLog.A() && !isSuspended)
					{
						MessageLog.A(gameTime);
					}
					Highlight?.A(gameTime);
					enemySpawner?.A(gameTime);
					// When enemySpawner.A() is false, any selected spell is cleared.
					if (enemySpawner != null && !enemySpawner.A())
					{
						SetSpell(null);
					}
					// The Synchronizer has three states. If B() holds, it updates with empty
					// rectangles. If a highlight is shown whose target lacks nem, it follows the
					// highlight's rectangles. Otherwise it is reset, and h() is called if E() is
					// set.
					if (Synchronizer != null && Synchronizer.B())
					{
						Synchronizer.A(Microsoft.Xna.Framework.Rectangle.Empty);
						Synchronizer.a(Microsoft.Xna.Framework.Rectangle.Empty);
						Synchronizer.A(gameTime);
					}
					else if (Synchronizer != null && HudVisible && Highlight != null && Highlight.h() && Highlight.L()?.nem != true)
					{
						Synchronizer.A(Highlight.j());
						Synchronizer.a(Highlight.K());
						if (!Synchronizer.E())
						{
							if (Highlight.c())
							{
								Synchronizer.H();
							}
							else
							{
								Synchronizer.g();
							}
						}
						Synchronizer.A(gameTime);
					}
					else if (Synchronizer != null)
					{
						Synchronizer.A(Microsoft.Xna.Framework.Rectangle.Empty);
						Synchronizer.a(Microsoft.Xna.Framework.Rectangle.Empty);
						if (Synchronizer.E())
						{
							Synchronizer.h();
						}
					}
					effects2?.A(gameTime);
					// The flag passed is true only in endless mode, with no battle or on a loading
					// screen, and with no mission active.
					armorManager?.A(gameTime, IsEndless && (ActiveBattle == null || IsLoadingScreen()) && !IsMissionActive());
					if (entityPainter != null)
					{
						entityPainter.A(ScreenWidth, ScreenHeight);
						// dragStart2 gets the minimap-mapped mouse point when the minimap is shown
						// or targets exist, and otherwise is null.
						this.dragStart2 = ((EvvaBex.Settings.SettingsManager.Current.ShowMinimap || this.HasTargets()) ? new Microsoft.Xna.Framework.Point?(this.entityPainter.A(global::Boss.MouseInput.A().Position)) : new Microsoft.Xna.Framework.Point?());
					}
					// Storing this frame's input last makes it the previous state for the next
					// frame's edge checks.
					Keyboard = keys;
					PreviousMouse = mouse;
					base.Update(gameTime);
				}
			}
		}
	}
}
