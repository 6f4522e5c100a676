/*
 * Places buildings on the grid after a chain of cell and per-owner count checks, picks textures
 * for building kinds, attaches projectile or tether effects to a building found by id, and turns
 * the mouse position into a selection of a seeker, a building or an enemy. BuildingsByCell is the
 * shared state: placement adds to it, and selection, effect spawning, turn-state checks and
 * per-frame updates all scan its values. Turn handling closes overlays, clears effects and resets
 * layout, then respawns or relocates the player and saves the roguelike run; lives are counted
 * down in HandleTurnAction. A PlayerSession held in ActiveDialog2 is opened or left here, and log
 * text goes into the parallel Messages and MessageTimes lists, which must grow together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using App.Strings;
using EvvaBex;

namespace Core
{
    public partial class GameSession : Microsoft.Xna.Framework.Game
    {
        private static float UiScale = 1f;
        private static readonly TimeSpan DayLength = TimeSpan.FromHours(24);
        /// <summary>
        /// Keys come from StringTable at type initialization; the collection initializer adds
        /// entries one by one, so two equal keys would throw while the type is being initialized.
        /// </summary>
        private static readonly Dictionary<string, Microsoft.Xna.Framework.Color> colorByName = new Dictionary<string, Microsoft.Xna.Framework.Color>
        {
            { StringTable.jS(), Microsoft.Xna.Framework.Color.Gray },
            { StringTable.js(), Microsoft.Xna.Framework.Color.DeepSkyBlue },
            { StringTable.jT(), Microsoft.Xna.Framework.Color.MediumPurple },
            { StringTable.jt(), Microsoft.Xna.Framework.Color.Orange },
            { StringTable.jU(), Microsoft.Xna.Framework.Color.Gold },
            { StringTable.ju(), Microsoft.Xna.Framework.Color.OrangeRed },
            { StringTable.jV(), Microsoft.Xna.Framework.Color.Magenta },
            { StringTable.jv(), Microsoft.Xna.Framework.Color.Cyan },
            { StringTable.jW(), Microsoft.Xna.Framework.Color.Yellow }
        };
        private static readonly Microsoft.Xna.Framework.Color accentColor = new Microsoft.Xna.Framework.Color(120, 205, 255);
        private static readonly Microsoft.Xna.Framework.Color dimWhite = Microsoft.Xna.Framework.Color.White * 0.95f;
        /// <summary>
        /// Both comparison delegates are taken from DelegateCache.Instance once, when the type is
        /// initialized, and reused by every sort that receives them.
        /// </summary>
        private static readonly Comparison<DrawEntry> entryComparer = GameSession.DelegateCache.Instance.CompareDrawEntries;
        /// <summary>
        /// The eight cells around a cell, listed row by row from top-left to bottom-right; (0,0) is
        /// left out, so the cell itself is never its own neighbor.
        /// </summary>
        private static readonly Microsoft.Xna.Framework.Point[] neighborOffsets = new[]
        {
            new Microsoft.Xna.Framework.Point(-1, -1), new Microsoft.Xna.Framework.Point(0, -1), new Microsoft.Xna.Framework.Point(1, -1),
            new Microsoft.Xna.Framework.Point(-1, 0),  new Microsoft.Xna.Framework.Point(1, 0),
            new Microsoft.Xna.Framework.Point(-1, 1),  new Microsoft.Xna.Framework.Point(0, 1),  new Microsoft.Xna.Framework.Point(1, 1)
        };
        private static readonly object HighlightMarker = new object();
        private static readonly Comparison<TileEntry> pieceComparer = GameSession.DelegateCache.Instance.CompareTileEntries;
        private static readonly string[] labelNames = BuildNumberStrings();

        /// <summary>
        /// Compares kind with StringTable values in order and returns the texture of the first
        /// match; a kind that matches none gets GetTexture132. Some kinds share a texture, such as
        /// eE and jH, or JZ and ed.
        /// </summary>
        internal Microsoft.Xna.Framework.Graphics.Texture2D GetBuildingTexture(string kind)
        {
            switch (kind)
            {
                case var _ when kind == StringTable.fH(): return textures.GetTexture302();
                case var _ when kind == StringTable.Hu(): return textures.GetTexture61();
                case var _ when kind == StringTable.HV(): return textures.GetTexture62();
                case var _ when kind == StringTable.ER(): return textures.GetTexture402();
                case var _ when kind == StringTable.ee(): return textures.GetSprite17();
                case var _ when kind == StringTable.eT(): return textures.GetTexture382();
                case var _ when kind == StringTable.Ek(): return textures.GetTexture33();
                case var _ when kind == StringTable.EL(): return textures.GetTexture412();
                case var _ when kind == StringTable.El(): return textures.GetTexture432();
                case var _ when kind == StringTable.je(): return textures.GetTexture342();
                case var _ when kind == StringTable.eE(): return textures.GetTexture02();
                case var _ when kind == StringTable.jD(): return textures.GetTexture362();
                case var _ when kind == StringTable.jf(): return textures.GetSprite32();
                case var _ when kind == StringTable.jJ(): return textures.GetTexture35();
                case var _ when kind == StringTable.ja(): return textures.GetSprite19();
                case var _ when kind == StringTable.jF(): return textures.GetSprite51();
                case var _ when kind == StringTable.jd(): return textures.GetSprite30();
                case var _ when kind == StringTable.jG(): return textures.GetSprite25();
                case var _ when kind == StringTable.fa(): return textures.GetSprite31();
                case var _ when kind == StringTable.jj(): return textures.GetTexture37();
                case var _ when kind == StringTable.jk(): return textures.GetSprite49();
                case var _ when kind == StringTable.jC(): return textures.GetSprite67();
                case var _ when kind == StringTable.jH(): return textures.GetTexture02();
                case var _ when kind == StringTable.jc(): return textures.GetTexture12();
                case var _ when kind == StringTable.JZ(): return textures.GetSprite63();
                case var _ when kind == StringTable.hP(): return textures.GetSprite65();
                case var _ when kind == StringTable.jK(): return textures.GetSprite61();
                case var _ when kind == StringTable.jg(): return textures.GetSprite69();
                // If GetTexture08 returns null, the texture from GetTexture06 is used instead.
                case var _ when kind == StringTable.fb(): return textures.GetTexture08() ?? textures.GetTexture06();
                // Same fallback pattern: a null from GetTexture09 falls back to GetTexture052.
                case var _ when kind == StringTable.fC(): return textures.GetTexture09() ?? textures.GetTexture052();
                case var _ when kind == StringTable.fB(): return textures.GetTexture06();
                case var _ when kind == StringTable.jb(): return textures.GetSprite55();
                case var _ when kind == StringTable.jI(): return textures.GetTexture14();
                case var _ when kind == StringTable.jh(): return textures.GetTexture04();
                case var _ when kind == StringTable.fc(): return textures.GetTexture10();
                case var _ when kind == StringTable.ed(): return textures.GetSprite63();
                case var _ when kind == StringTable.jB(): return textures.GetSprite53();
                case var _ when kind == StringTable.jA(): return textures.GetTexture16();
                case var _ when kind == StringTable.HO(): return textures.GetSprite58();
                case var _ when kind == StringTable.jE(): return textures.GetSprite59();
                case var _ when kind == StringTable.HP(): return textures.GetTexture20();
                case var _ when kind == StringTable.ji(): return textures.GetTexture18();
                default: return textures.GetTexture132();
            }
        }

        /// <summary>
        /// Returns true only when every check passes; it then builds the Building at the cell's
        /// pixel position, registers it in BuildingsByCell and sets placed. Any rejection returns
        /// false with placed left null. ignoreLimit lifts only the eT count check; the HO, HP,
        /// special-key and auto-team caps still apply.
        /// </summary>
        internal bool TryPlaceEntity(Microsoft.Xna.Framework.Point cell, string kind, int owner, bool broadcast, out global::App.Rendering.Building placed, bool ignoreLimit = false)
        {
            // The filter carries owner and kind so that its predicate methods can be handed to
            // Enumerable.Count for the per-owner caps below.
            GameSession.OwnerFilter filter = new GameSession.OwnerFilter();
            filter.ownerGroup = owner;
            filter.abilityName = kind;
            placed = null;
            if (Grid == null) return false;
            // Coordinates are zero-based: on a grid 10 wide, X runs 0 to 9 and X = 10 is rejected.
            if (cell.X < 0 || cell.Y < 0 || cell.X >= Grid.GetWidth() || cell.Y >= Grid.GetHeight()) return false;
            if (!Grid.IsFree(cell.X, cell.Y)) return false;
            // One building per cell; this check also keeps the BuildingsByCell.Add below from
            // throwing on a duplicate key.
            if (BuildingsByCell.ContainsKey(cell)) return false;
            // Kinds fb and fC skip the board-cell, walkability and auto-team capacity checks.
            bool isExempt = filter.abilityName == StringTable.fb() || filter.abilityName == StringTable.fC();
            if (IsBoardCell(cell) && !isExempt) return false;
            if (!isExempt && IsWalkable(cell, filter.ownerGroup)) return false;
            if (IsOutsideBoard(cell)) return false;
            if (HasBoard() && IsSpecialKey(filter.abilityName)) return false;
            if (CanSpawnEnemies() && filter.abilityName == StringTable.HP()) return false;
            // While CanSpawnEnemies is true and auto-play is off, any owner of zero or more is
            // refused; only negative owners get past.
            if (CanSpawnEnemies() && !isAutoPlay && filter.ownerGroup >= 0) return false;
            if (filter.abilityName == StringTable.eT() && !ignoreLimit)
            {
                // Owners where IsAutoTeam is true are capped at two; other owners are capped at
                // GetThreatLevel, so a threat level of 3 with three already placed refuses a
                // fourth, and a level of 0 refuses every one.
                int count = Enumerable.Count<global::App.Rendering.Building>(BuildingsByCell.Values, filter.IsOwnedTower);
                if (global::Menus.AutoBuilder.IsAutoTeam(filter.ownerGroup))
                {
                    if (count >= 2) return false;
                }
                else
                {
                    if (count >= GetThreatLevel(filter.ownerGroup)) return false;
                }
            }
            // HO is capped at three per owner through IsOwnedSupport, and HP at one through
            // IsOwnedDefense.
            if (filter.abilityName == StringTable.HO() && Enumerable.Count<global::App.Rendering.Building>(BuildingsByCell.Values, filter.IsOwnedSupport) >= 3) return false;
            if (filter.abilityName == StringTable.HP() && Enumerable.Count<global::App.Rendering.Building>(BuildingsByCell.Values, filter.IsOwnedDefense) >= 1) return false;
            // Owners for which AutoBuilder.IsAutoTeam is false are refused a special-key kind once the
            // count through filter.IsOwnedSpecial reaches six.
            if (!global::Menus.AutoBuilder.IsAutoTeam(filter.ownerGroup) && IsSpecialKey(filter.abilityName) && Enumerable.Count<global::App.Rendering.Building>(BuildingsByCell.Values, filter.IsOwnedSpecial) >= 6) return false;
            if (global::Menus.AutoBuilder.IsAutoTeam(filter.ownerGroup) && !isExempt)
            {
                // The cap is Encounter.Capacity, or 3 when Encounter is null; with capacity 3 and
                // three buildings counted by IsOwnedNamed, a fourth is refused.
                int limit = Encounter?.Capacity ?? 3;
                if (Enumerable.Count<global::App.Rendering.Building>(BuildingsByCell.Values, filter.IsOwnedNamed) >= limit) return false;
            }
            // Pixel position is cell times tile size: with a tile size of 32, cell (4, 2) becomes
            // (128, 64).
            Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2(cell.X * Grid.GetTileSize(), cell.Y * Grid.GetTileSize());
            Microsoft.Xna.Framework.Graphics.Texture2D texture = GetBuildingTexture(filter.abilityName);
            global::App.Rendering.Building created = new global::App.Rendering.Building((int)position.X, (int)position.Y, filter.abilityName, texture, null);
            created.Group = filter.ownerGroup;
            created.TilePoint(cell);
            global::App.Rendering.Building building = created;
            // The id is set before the building is registered; the broadcast below sends
            // building.CurrentIndex, and SpawnVisualEffect later finds buildings by that value.
            building.AssignId();
            ExtendLifetime(building);
            BuildingsByCell.Add(cell, building);
            placed = building;
            Profiler.AddNote(StringTable.jL() + filter.abilityName + StringTable.jl() + cell.X + StringTable.ce() + cell.Y + StringTable.jM() + filter.ownerGroup + StringTable.jm() + BuildingsByCell.Count + StringTable.cd());
            // Only a host with an ActiveDialog sends the placement, and only when broadcast is
            // true; otherwise the placement stays local.
            if (broadcast && ActiveDialog != null && ActiveDialog.IsHost)
            {
                ActiveDialog.SendObjectDamage(cell, filter.abilityName, filter.ownerGroup, building.CurrentIndex, false, 1.45f);
            }
            return true;
        }

        /// <summary>
        /// Looks for the building whose CurrentIndex equals sourceId by scanning BuildingsByCell;
        /// if none matches, nothing is spawned. Instant shots become beam-colored projectiles;
        /// other shots become a ChainTetherElement when variant is 1, or a projectile for any other
        /// variant.
        /// </summary>
        public void SpawnVisualEffect(int sourceId, Microsoft.Xna.Framework.Vector2 start, Microsoft.Xna.Framework.Vector2 end, long damage, bool isInstant, bool flag, float lifetime, EvvaBex.ElementType element, int variant)
        {
            global::App.Rendering.Building source = null;
            foreach (global::App.Rendering.Building candidate in BuildingsByCell.Values)
            {
                if (candidate.CurrentIndex == sourceId)
                {
                    source = candidate;
                    break;
                }
            }
            if (source == null) return;
            string kind = source.Kind;
            // Kind jD gets GetSprite20; every other kind gets GetTexture282.
            Microsoft.Xna.Framework.Graphics.Texture2D texture = kind switch
            {
                _ when kind == StringTable.jD() => textures.GetSprite20(),
                _ when kind == StringTable.jF() => textures.GetTexture282(),
                _ when kind == StringTable.jJ() => textures.GetTexture282(),
                _ when kind == StringTable.jj() => textures.GetTexture282(),
                _ when kind == StringTable.je() => textures.GetTexture282(),
                _ => textures.GetTexture282()
            };
            if (isInstant)
            {
                // isLightning is decided by ResolveDisplayName, not by Kind.
                bool isLightning = source.ResolveDisplayName() == StringTable.jc();
                if (isLightning)
                {
                    // LastScale holds when the sound last played, and it is shared by all sources,
                    // so lightning shots at 1.00 s and 1.05 s play one sound between them.
                    float now = (float)this.GetElapsedTime().TotalSeconds;
                    if (now - LastScale > 0.1f) // 100 ms cooldown
                    {
                        LastScale = now;
                        global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect12(), 0.7f, start, Camera2.Position, 5000f);
                    }
                }
                global::Effects2.Projectile projectile = new global::Effects2.Projectile(start, end, 800f, source.AttackRange(), 0L, texture, source);
                projectile.d(true);
                projectile.E(true);
                projectile.A(element);
                projectile.IsLightning = isLightning;
                projectile.UseCustomColor = isLightning;
                // Lightning uses Building.GlowColor; otherwise Spirit gets AliceBlue, None gets
                // Yellow, and every other element takes its color from ElementSpread.ElementColor.
                projectile.BeamColor = isLightning ? global::App.Rendering.Building.GlowColor : (element == ElementType.Spirit ? Microsoft.Xna.Framework.Color.AliceBlue : (element == ElementType.None ? Microsoft.Xna.Framework.Color.Yellow : ElementSpread.ElementColor(element)));
                projectile.c(true);
                source.AddProjectile(projectile);
            }
            else
            {
                // The tether is built with 700f as its third argument, while both projectile paths
                // use 800f.
                if (variant == 1)
                {
                    global::Effects.ChainTetherElement tether = new global::Effects.ChainTetherElement(start, end, 700f, source.AttackRange(), 0L, texture, source);
                    tether.A(flag);
                    tether.Duration(lifetime);
                    tether.A(element);
                    tether.c(true);
                    global::Effects.ChainTetherElement chained = tether;
                    source.AddProjectile(chained);
                }
                else
                {
                    global::Effects2.Projectile shot = new global::Effects2.Projectile(start, end, 800f, source.AttackRange(), 0L, texture, source);
                    shot.A(flag);
                    shot.Duration(lifetime);
                    shot.A(element);
                    shot.c(true);
                    {
                        global::Effects2.Projectile fired = shot;
                        source.AddProjectile(fired);
                        // The burst effect is added only for kind fb, and only on this
                        // non-instant, non-tether path.
                        if (source.Kind == StringTable.fb())
                        {
                            source.SpawnBurstEffect();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each wrapper only forwards to the method it names; what appears on screen is decided by
        /// that target, not by the wrapper's name.
        /// </summary>
        private void ShowInventory() => WireMainMenu();
        private void ShowMainMenu() => ShowStartMenu();
        private void ShowBuildMenu() => ResetAndShowMenu();
        private void ShowStatusBar() => ShowMapList();
        private void ShowTechTree() => ShowInfoScreen();
        private void ShowMinimap() => ShowIntroScreen();
        private void ExitToMenu() => QuitGame();
        private void ShowEventLog() => ShowGameOverScreen();
        private void ShowObjectives() => ShowOptionsMenu();
        private void ShowUnitDetails() => ShowPauseMenu();
        private void ShowResearch() => ShowSaveMenu();
        private void ShowCredits() => ShowCharacterSelect();
        private void ShowOptions() => ShowShopMenu();
        private void ShowHelp() => ShowLevelSelectMenu();
        private void ApplyCustomMap(EvvaBex.MapEditor.CustomMapData map) => StartCustomMap(map);
        private void ClearConfirmFlag() => isConfirmShown = false;

        /// <summary>
        /// Returns true only while the board is open in Inventory mode and the scaled cursor lies
        /// inside a fixed rectangle. The rectangle starts at (380, 70) and is 3 × (56 + 10) + 30 =
        /// 228 wide and 3 × 66 + 60 + 15 = 273 tall. Rectangle.Contains leaves out the right and
        /// bottom edges, so x = 608 is outside.
        /// </summary>
        public bool IsMouseOverPanel()
        {
            // The scaled mouse state is in the same coordinate space as the fixed panel numbers
            // below.
            Microsoft.Xna.Framework.Input.MouseState mouse = global::App.Rendering.ScaledMouse.GetScaledState();
            // The panel blocks input only while the board is open in Inventory mode.
            if (Board.GetMode() == global::Menus.PanelMode.Inventory && Board.IsOpen())
            {
                Microsoft.Xna.Framework.Vector2 point = new Microsoft.Xna.Framework.Vector2(mouse.X, mouse.Y);
                int slotSize = 56;
                int spacing = 10;
                int columns = 3;
                int padding = 15;
                int panelX = 380;
                int topY = 120;
                Microsoft.Xna.Framework.Rectangle panel = new Microsoft.Xna.Framework.Rectangle(panelX, topY - 50, columns * (slotSize + spacing) + padding * 2, 3 * (slotSize + spacing) + 60 + padding);
                if (panel.Contains(point)) return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the selection on each call, then selects at most one target, in this priority: a
        /// seeker hit by HitTester, then a building in the cell under the cursor, then the first
        /// enemy whose bounds contain the point.
        /// </summary>
        public void ProcessMouseInput()
        {
            SelectionController.Reset();
            // While any listed overlay is open, every building's blocked state is cleared and
            // nothing is selected.
            if (Leaderboard != null && Leaderboard.IsOpen || Economy.IsOpen() || Hud3.IsOpen || (OverlayMenu?.IsOpen ?? false) || (InfoPanel != null && InfoPanel.IsOpen))
            {
                foreach (global::App.Rendering.Building building in BuildingsByCell.Values) building.IsBlockedState(false);
                return;
            }
            Microsoft.Xna.Framework.Input.MouseState mouse = global::App.Rendering.ScaledMouse.GetScaledState();
            // Over the inventory panel the method returns without clearing building states, unlike
            // the two early returns around it.
            if (IsMouseOverPanel()) return;
            if (Actions != null && Actions.HasTarget && Actions.ContainsPoint(new Microsoft.Xna.Framework.Point(mouse.X, mouse.Y))) { foreach (global::App.Rendering.Building building in BuildingsByCell.Values) building.IsBlockedState(false); return; }
            // Screen to world goes through the camera first and then, in isometric mode, through
            // IsoGrid.ScreenToWorld.
            Microsoft.Xna.Framework.Vector2 world = Camera2.ScreenToWorld(new Microsoft.Xna.Framework.Vector2(mouse.X, mouse.Y));
            Microsoft.Xna.Framework.Vector2 worldPoint = global::Effects2.IsoGrid.IsometricEnabled ? global::Effects2.IsoGrid.ScreenToWorld(world.X, world.Y) : world;
            Seeker hit = HitTester.HitTest(worldPoint);
            if (hit != null) { SelectionController.SetProgress(hit.Body); return; }
            // Cells come from truncating division: point (70, 40) with a tile size of 32 gives
            // cell (2, 1). A point at -10 truncates to 0, so it maps to cell 0 rather than to -1.
            int cellX = (int)(worldPoint.X / GetInstance().Grid.GetTileSize());
            int cellY = (int)(worldPoint.Y / GetInstance().Grid.GetTileSize());
            Microsoft.Xna.Framework.Point cell = new Microsoft.Xna.Framework.Point(cellX, cellY);
            global::App.Rendering.Building selected = null;
            foreach (global::App.Rendering.Building building in BuildingsByCell.Values)
            {
                // Each building's cell is recomputed from its Position. The loop keeps going after
                // a match so that every building's blocked state is cleared, and the first match
                // is the one kept.
                int buildingX = (int)(building.Position.X / GetInstance().Grid.GetTileSize());
                int buildingY = (int)(building.Position.Y / GetInstance().Grid.GetTileSize());
                Microsoft.Xna.Framework.Point buildingCell = new Microsoft.Xna.Framework.Point(buildingX, buildingY);
                building.IsBlockedState(false);
                if (buildingCell == cell && selected == null) selected = building;
            }
            // Only the selected building is set to blocked state true.
            if (selected != null) { SelectionController.SetProgress(selected); selected.IsBlockedState(true); return; }
            foreach (global::Effects2.Enemy enemy in ActiveLevel.GetEnemies().Values)
            {
                if (enemy.GetBounds().Contains(worldPoint.ToPoint())) { SelectionController.SetProfile(enemy); return; }
            }
        }

        /// <summary>
        /// Skips drawing and drops any hover while an overlay is open. Otherwise it draws the
        /// selection at the cursor, then draws hoveredUnit at hoverPosition and clears it, so a
        /// hover shows only if it is set again before the next call.
        /// </summary>
        public void ProcessPointerRelease()
        {
            if (AnimationQueue.IsOpen || ClickHandler.IsOpen || Collision.IsOpen || Economy.IsOpen() || Hud3.IsOpen || (OverlayMenu?.IsOpen ?? false) || (BannerOverlay?.IsOpen() ?? false) || (CommandBar?.IsOpen ?? false) || (MusicPlayer?.IsOpen ?? false) || (HintPanel?.IsOpen ?? false) || (EventBanner?.IsOpen ?? false))
            {
                hoveredUnit = null;
                return;
            }
            SelectionController.Draw(spriteBatch, new Microsoft.Xna.Framework.Vector2(global::App.Rendering.ScaledMouse.GetScaledState().X, (float)global::App.Rendering.ScaledMouse.GetScaledState().Y));
            if (hoveredUnit != null)
            {
                SelectionController.DrawAtPosition(spriteBatch, hoverPosition, hoveredUnit, 1f);
                hoveredUnit = null;
            }
        }

        /// <summary>
        /// Clears embers and the pending-dialog flag. The settings dialog is closed and the
        /// settings applied only when settingsChanged is set. The name dialog's status text is
        /// copied into Subtitle before the dialog is closed.
        /// </summary>
        private void ResetSession()
        {
            Embers.Clear();
            this.isDialogPending = false;
            if (settingsChanged && SettingsDialog != null) { SettingsDialog.Close(); settingsChanged = false; EvvaBex.Settings.SettingsManager.ApplySettings(); }
            if (NameInputDialog != null) { this.Subtitle = NameInputDialog.StatusText(); NameInputDialog.Close(); }
        }

        /// <summary>
        /// Looks for a building of kind fH that still has health and whose Group equals
        /// LocalPlayer.Level. Without one, while Playing and with no active layout, it draws the
        /// paused view and stops. Otherwise, while loading, the ReplayRecorder panel is drawn when
        /// it exists and no match is running.
        /// </summary>
        private void UpdateTurnState()
        {
            bool hasHeadquarters = false;
            int localLevel = LocalPlayer.Level;
            foreach (global::App.Rendering.Building building in BuildingsByCell.Values)
            {
                if (((building.Kind == StringTable.fH() && building.HasHealth()) && building.Group == localLevel))
                {
                    hasHeadquarters = true;
                    break;
                }
            }
            if (!hasHeadquarters && Mode == Alignment.Playing && !HasActiveLayout())
            {
                DrawPaused();
                return;
            }
            if (IsLoading)
            {
                if (ActiveDialog == null || this.IsTransitionActive())
                {
                    if (ReplayRecorder != null && !IsDialogOpen())
                    {
                        // The icon shows only while IsTransitionActive is false.
                        Microsoft.Xna.Framework.Graphics.Texture2D icon = this.IsTransitionActive() ? null : textures.GetTexture452();
                        // Highlighted either when there is no dialog and the cursor is visible, or
                        // when the session reports it is actionable.
                        bool highlighted = (this.IsNoDialog() && IsCursorVisible) || (ActiveDialog2 != null && ActiveDialog2.IsActionable());
                        ReplayRecorder.Title = ActiveDialog2?.BuildStatusText();
                        ReplayRecorder.ButtonLabel = ActiveDialog2?.BuildHintText();
                        // The last argument is true only when there is no dialog and the session
                        // is either missing or ended.
                        ReplayRecorder.Draw(spriteBatch, this.ScreenWidth, this.ScreenHeight, TimeLimit, stage, IsWavePaused, icon, highlighted, this.IsNoDialog() && (ActiveDialog2 == null || ActiveDialog2.IsEnded()));
                    }
                }
            }
        }

        /// <summary>
        /// Animations is cleared before the null check, so with no active level the list stays
        /// empty instead of keeping old enemies.
        /// </summary>
        private void RefreshEntityList()
        {
            Animations.Clear();
            if (ActiveLevel == null) return;
            foreach (global::Effects2.Enemy enemy in ActiveLevel.GetEnemies().Values) Animations.Add(enemy);
        }

        /// <summary>
        /// Each building gets the Animations list as it was last built by RefreshEntityList,
        /// together with the grid's tile bounds.
        /// </summary>
        private void UpdateEntities(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (BuildingsByCell == null) return;
            foreach (global::App.Rendering.Building building in BuildingsByCell.Values) building.Update(gameTime, Animations, Grid.TileBounds);
        }

        private void QuitGame()
        {
            base.Exit();
        }

        internal bool IsDialogOpen()
        {
            return ActiveDialog2 != null && ActiveDialog2.IsInMatch();
        }

        internal bool IsPausedState()
        {
            return IsLevelActive;
        }

        internal int GetTurnCounter()
        {
            return stage;
        }

        /// <summary>
        /// All conditions must hold at once; for example, a LastAlpha of 0 or more, or an open
        /// Lobby, ActionPanel or Sound panel, blocks the turn end.
        /// </summary>
        internal bool CanEndTurn()
        {
            return (HasActiveLayout() && Mode == Alignment.Playing && GetCurrentScreen() != null && IsLoading && !IsLevelActive && LastAlpha < 0f && !(Lobby?.IsShowing ?? false) && !(ActionPanel?.IsOpen() ?? false) && !(Sound?.IsOpen() ?? false));
        }

        /// <summary>
        /// Stores seed and flag in pendingDialogTrigger after opening the level browser; OpenDialog
        /// clears this pending value.
        /// </summary>
        private void ScheduleDialog(long seed, bool flag)
        {
            this.isWaitingInput = false;
            this.ShowLevelBrowser(false, true);
            this.pendingDialogTrigger = (seed, flag);
        }

        /// <summary>
        /// The pending trigger is cleared first, so it is used up even when SaveSlotSource is null;
        /// in that case a message is logged and character select is shown. Otherwise the old
        /// session is left, the peer session is reset, and a new PlayerSession is made. A host
        /// starts the session and a client joins with code, and then the run starts with seed.
        /// </summary>
        private void OpenDialog(long seed, bool flag, bool host, string code)
        {
            this.pendingDialogTrigger = default(ValueTuple<long, bool>?);
            global::App.Rendering.PeerSession session = SaveSlotSource;
            if (session == null)
            {
                this.Messages.Add(StringTable.jN());
                this.MessageTimes.Add(0f);
                this.ShowCharacterSelect();
                return;
            }
            // The previous session leaves before the shared peer session is reset and reused.
            this.ClearDialog();
            session.Reset();
            this.ActiveDialog2 = new global::Effects2.PlayerSession(session, host, code);
            if (host) session.StartSession(true, StringTable.jn(), StringTable.jO());
            else session.JoinSession(code);
            this.StartRoguelikeRun(seed, flag);
            this.Messages.Add(host ? StringTable.jP() : StringTable.jo());
            this.MessageTimes.Add(0f);
        }

        /// <summary>
        /// The field is set to null before Leave runs, so ActiveDialog2 reads null during Leave,
        /// and a second call does nothing.
        /// </summary>
        private void ClearDialog()
        {
            if (this.ActiveDialog2 == null)
            {
                return;
            }
            global::Effects2.PlayerSession session = this.ActiveDialog2;
            this.ActiveDialog2 = null;
            session.Leave();
        }

        /// <summary>
        /// Messages and MessageTimes stay index-aligned; every new entry starts with time 0.
        /// </summary>
        internal void AddLogMessage(string message)
        {
            this.Messages.Add(message);
            this.MessageTimes.Add(0f);
        }

        /// <summary>
        /// Hides the cursor and clamps TimeLimit to at most 5.0: a value of 12 becomes 5, and 3
        /// stays 3.
        /// </summary>
        internal void CapElapsedTime()
        {
            this.IsCursorVisible = false;
            if (this.TimeLimit > 5.0)
            {
                this.TimeLimit = 5.0;
            }
        }

        /// <summary>
        /// The cursor is made visible only while loading; otherwise nothing changes.
        /// </summary>
        internal void MarkPendingInput()
        {
            if (!this.IsLoading)
            {
                return;
            }
            this.IsCursorVisible = true;
        }

        /// <summary>
        /// Does nothing without a grid or an active layout. It closes overlays, clears bolt, orb
        /// and spell effects, resets boss state and layout, and relocates blocked towers. It then
        /// moves the player to the side position for side and shows a floating text above them.
        /// </summary>
        internal void AdvanceTurn(bool side)
        {
            if (this.Grid == null || !this.HasActiveLayout())
            {
                return;
            }
            this.BannerOverlay?.Close();
            this.MusicPlayer?.Close();
            this.EventBanner?.Close();
            this.AnimationPlayer?.Close();
            this.Economy?.Close();
            this.OverlayMenu?.Close();
            this.Hud?.Collapse();
            global::Effects2.BoltEffects.Clear();
            global::Effects2.OrbEffects.Reset();
            global::Effects2.SpellEffects.ClearAll();
            global::App.Rendering.BossController.ResetBossState();
            this.Grid.ResetLayout();
            this.RelocateBlockedTowers();
            // FallbackScreen is moved into player only when player is null, and is cleared so that
            // it is used once.
            if (this.player == null && this.FallbackScreen != null)
            {
                this.player = this.FallbackScreen;
                this.FallbackScreen = null;
            }
            this.isTurnLocked = false;
            // isTurnLocked is already cleared at this point, even when there is no player to move.
            if (this.player == null)
            {
                return;
            }
            Microsoft.Xna.Framework.Vector2 spawn = this.Grid.GetSidePosition(side);
            // A dead player is respawned at the spawn point; a live one is only relocated there.
            if (this.player.IsDead2()) this.player.Respawn(spawn); else this.player.Relocate(spawn);
            this.player.SetElapsedTicks(this.player.GetSpawnTicks());
            this.SetAimMode(true);
            this.Camera2?.MoveTo(this.player.Position);
            // The text is placed 260 pixels above the player.
            global::Menus.FloatingTextManager.Show(StringTable.jp(), StringTable.jQ(), this.player.Position + new Microsoft.Xna.Framework.Vector2(0f, -260f), new Microsoft.Xna.Framework.Color(255, 215, 90), false, false, null, false, false, 2.6f, false, 0f);
        }

        /// <summary>
        /// Works like AdvanceTurn but moves the player to GetOffset2, leaves overlays and effects
        /// as they are, resets turnTimer, and can count down a life. It ends by saving the run with
        /// false unless lives run out.
        /// </summary>
        internal void HandleTurnAction(bool lostLife)
        {
            if (this.Grid == null || !this.HasActiveLayout())
            {
                return;
            }
            if (this.player == null && this.FallbackScreen != null)
            {
                this.player = this.FallbackScreen;
                this.FallbackScreen = null;
            }
            this.isTurnLocked = false;
            this.turnTimer = 0f;
            if (lostLife)
            {
                // Each lost life costs one. At zero or below, the game ends, SaveRoguelikeRun gets
                // true and the player is not moved.
                this.MaxLives--;
                if (this.MaxLives <= 0)
                {
                    this.Messages.Add(StringTable.jq());
                    this.MessageTimes.Add(0f);
                    this.ScoreBoard?.Open(this.stage);
                    this.IsLevelActive = false;
                    Mode = Alignment.GameOver;
                    ActiveDialog2?.ResetSession();
                    this.SaveRoguelikeRun(true);
                    return;
                }
                // For example, MaxLives 3 with a lost life becomes 2, and the message uses Jb; JC
                // is chosen only when exactly one life is left.
                this.Messages.Add(StringTable.jR() + this.MaxLives + StringTable.DL() + ((this.MaxLives == 1) ? StringTable.JC() : StringTable.Jb()) + StringTable.jr());
                this.MessageTimes.Add(0f);
            }
            if (this.player != null)
            {
                Microsoft.Xna.Framework.Vector2 spawn = this.Grid.GetOffset2();
                if (this.player.IsDead2()) this.player.Respawn(spawn); else this.player.Relocate(spawn);
                this.player.SetElapsedTicks(this.player.GetSpawnTicks());
                this.SetAimMode(true);
                this.Camera2?.MoveTo(this.player.Position);
            }
            // Saved with false even when no life was lost and no player was moved.
            this.SaveRoguelikeRun(false);
        }

        /// <summary>
        /// With Bounds wider than 0, x is Bounds.X + 16, otherwise 34. If GetStage is above 0, y is
        /// GetStage + 8 and the panel's returned bottom is stored back through SetStage. For
        /// example, a stage of 200 draws at y 208. Otherwise y is Bounds.Bottom + 10, or 380 when
        /// Bounds has no width.
        /// </summary>
        private void DrawDialogPanel()
        {
            if (ActiveDialog2 == null || !HasActiveLayout() || Mode != Alignment.Playing) return;
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = textures?.GetTexture01();
            if (pixel == null || Font == null) return;
            Microsoft.Xna.Framework.Rectangle bounds = Bounds;
            int x = bounds.Width > 0 ? bounds.X + 16 : 34;
            int y = GetStage() > 0 ? GetStage() + 8 : (bounds.Width > 0 ? bounds.Bottom + 10 : 380);
            int bottom = ActiveDialog2.DrawStatusPanel(spriteBatch, Font, pixel, x, y);
            if (GetStage() > 0) SetStage(bottom);
            ActiveDialog2.DrawCenterOverlay(spriteBatch, Font, pixel, this.ScreenWidth, this.ScreenHeight);
        }

        /// <summary>
        /// True only for a building of kind HP that has health and whose Group equals
        /// LocalPlayer.Level; null gives false.
        /// </summary>
        private bool IsHqEntity(global::App.Rendering.Building building)
        {
            return building != null && building.Kind == StringTable.HP() && building.HasHealth() && building.Group == LocalPlayer.Level;
        }

        /// <summary>
        /// Draws the label at (info.Scale, info.Spacing) at scale 0.62. The value is drawn at scale
        /// 0.68, right-aligned so it ends at info.Depth, and 2 pixels higher. A value 100 wide
        /// measures 68, so it is drawn at Depth − 68. Spacing then moves down 24 for the next row.
        /// </summary>
        private void DrawLabelWithValue(string label, string value, Microsoft.Xna.Framework.Color valueColor, ref TextDrawInfo info)
        {
            spriteBatch.DrawString(info.Font, label, new Microsoft.Xna.Framework.Vector2(info.Scale, info.Spacing), info.Tint, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.62f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            Microsoft.Xna.Framework.Vector2 valueSize = info.Font.MeasureString(value) * 0.68f;
            spriteBatch.DrawString(info.Font, value, new Microsoft.Xna.Framework.Vector2(info.Depth - valueSize.X, info.Spacing - 2f), valueColor, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.68f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            info.Spacing += 24f;
        }
    }
}
