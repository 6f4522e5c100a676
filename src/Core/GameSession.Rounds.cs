/*
 * Runs the round flow for this game mode. A round moves from setup, where each player holds a side
 * value of 0 or 1 in StockById, to locked (isAutoPlay set by LoseRound), where players toggle
 * ready flags in FlagsById, to started (HasStartTime set by WinRound) once every connected player
 * is ready. On the host, changes are applied and then sent with BroadcastPlayerStats; on a client,
 * local state is written first and the change is sent through ActiveDialog. RestoreState replaces
 * both per-player dictionaries wholesale. The file also covers per-player upgrade bitmasks checked
 * against goal progress, end-of-room rewards, per-team throttled shot queues, timed cell markers
 * and zone lookups.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using EvvaBex.Interfaces;
using Effects2;
using Hud;
using Items;
using Menus;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Enemy = Effects2.Enemy;
using BossController = App.Rendering.BossController;



namespace Core
{
	public partial class GameSession : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Draws each timed marker in CostMap, which maps a cell to an absolute expiry time in
        /// elapsed-game seconds. Expired entries are skipped but not removed here. The pulse is
        /// sin(now*4) mapped from -1..1 into 0..1, so the tint alpha swings between 0.28 and 0.50
        /// about every 1.57 seconds.
        /// </summary>
        private void DrawTimedMarkers(SpriteBatch spriteBatch)
        {
            if (!CanSpawnEnemies() || CostMap.Count == 0 || Grid == null)
            {
                return;
            }
            double now = GetElapsedTime().TotalSeconds;
            float pulse = (float)(Math.Sin(now * 4.0) * 0.5 + 0.5);
            foreach (var item in CostMap)
            {
                double remaining = item.Value - now;
                if (remaining <= 0.0)
                {
                    continue;
                }
                Point cell = item.Key;
                Color tint = Color.OrangeRed * (0.28f + 0.22f * pulse);
                // Isometric mode with the external projector draws no tile, only the countdown and
                // label; flat mode fills the whole tile rectangle.
                if (IsoGrid.IsometricEnabled && !IsoGrid.ExternalProjectorEnabled)
                {
                    IsoGrid.DrawTileFitted(spriteBatch, textures.GetTexture022(), cell.X, cell.Y, tint);
                }
                else if (!IsoGrid.IsometricEnabled)
                {
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(cell.X * Grid.GetTileSize(), cell.Y * Grid.GetTileSize(), Grid.GetTileSize(), Grid.GetTileSize()), tint);
                }
                Microsoft.Xna.Framework.Vector2 center = IsoGrid.TileCenterToWorld(cell.X, cell.Y);
                // Rounds up, so 2.3 seconds left shows as 3 and the text reaches 0 only after the
                // entry has already expired and been skipped.
                string countdownText = ((int)Math.Ceiling(remaining)).ToString() + StringTable.Is();
                Microsoft.Xna.Framework.Vector2 countdownSize = Font.MeasureString(countdownText) * 1.4f;
                Microsoft.Xna.Framework.Vector2 countdownPos = new Microsoft.Xna.Framework.Vector2(center.X - countdownSize.X / 2f, center.Y - countdownSize.Y / 2f);
                // Each string is drawn twice, first as a 70% black shadow offset down and right,
                // then in colour on top, so draw order matters.
                spriteBatch.DrawString(Font, countdownText, countdownPos + new Microsoft.Xna.Framework.Vector2(2f, 2f), Color.Black * 0.7f, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.4f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, countdownText, countdownPos, Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1.4f, SpriteEffects.None, 0f);
                Microsoft.Xna.Framework.Vector2 labelSize = Font.MeasureString(StringTable.IT()) * 0.7f;
                // The label sits centred above the countdown with a 4-pixel gap, using the
                // countdown's top edge rather than the tile centre.
                Microsoft.Xna.Framework.Vector2 labelPos = new Microsoft.Xna.Framework.Vector2(center.X - labelSize.X / 2f, countdownPos.Y - labelSize.Y - 4f);
                spriteBatch.DrawString(Font, StringTable.IT(), labelPos + Microsoft.Xna.Framework.Vector2.One, Color.Black * 0.7f, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, StringTable.IT(), labelPos, Color.OrangeRed, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Tells peers to hide the object only when an entry actually existed, so removing an
        /// unknown cell sends nothing.
        /// </summary>
        private void RemoveTimedMarker(Point cell)
        {
            if (CostMap.Remove(cell))
            {
                ActiveDialog?.SendObjectSetScale(cell, 0f);
            }
        }

        /// <summary>
        /// A non-positive duration clears the marker locally without the network notice that
        /// RemoveTimedMarker sends. Otherwise the expiry is stored as an absolute time and
        /// overwrites any earlier one: at now = 100 s and seconds = 3 the entry becomes 103.
        /// </summary>
        internal void SetTimedMarker(Point cell, float seconds)
        {
            if (seconds <= 0f)
            {
                _ = CostMap.Remove(cell);
                return;
            }
            CostMap[cell] = GetElapsedTime().TotalSeconds + (double)seconds;
        }

        /// <summary>
        /// True only during setup (not yet locked) with a grid that reports itself ready.
        /// </summary>
        internal bool IsBoardReady()
        {
            if (CanSpawnEnemies() && !isAutoPlay)
            {
                var grid = Grid;
                if (grid != null && grid.IsReady)
                {
                    return true;
                }
            }
            return false;
        }

        internal bool IsSpecialActive()
        {
            if (!isDialogPending)
            {
                return false;
            }
            return NameInputDialog?.IsVisible() ?? false;
        }

        /// <summary>
        /// Picks the local player's side during setup. The value is clamped, so 5 becomes 1 and -2
        /// becomes 0. The host stores and broadcasts directly. A client writes its own entry at
        /// once for immediate feedback and sends the choice, and that entry lasts until the next
        /// RestoreState replaces the dictionary.
        /// </summary>
        internal void SetCellValue(int value)
        {
            if (!CanSpawnEnemies() || isAutoPlay || LocalPlayer == null)
            {
                return;
            }
            value = Math.Clamp(value, 0, 1);
            if (ActiveDialog.IsHost)
            {
                StoreCellValue(LocalPlayer.Level, value);
                return;
            }
            StockById[LocalPlayer.Level] = value;
            ActiveDialog.SendWorldEvent(LocalPlayer.Level, value);
        }

        /// <summary>
        /// Host-side store for a side choice that may come from a peer, so the value is clamped
        /// again here before it is broadcast.
        /// </summary>
        internal void StoreCellValue(int playerId, int value)
        {
            if (CanSpawnEnemies() && !isAutoPlay)
            {
                StockById[playerId] = Math.Clamp(value, 0, 1);
                ActiveDialog.BroadcastPlayerStats();
            }
        }

        /// <summary>
        /// Ready toggling is allowed only in the locked phase and before the round has started. A
        /// missing entry reads as false, so the first toggle marks the player ready.
        /// </summary>
        internal void ToggleFlag()
        {
            if (!CanSpawnEnemies() || !isAutoPlay || HasStartTime || LocalPlayer == null)
            {
                return;
            }
            _ = FlagsById.TryGetValue(LocalPlayer.Level, out bool current);
            bool next = !current;
            if (ActiveDialog.IsHost)
            {
                SetFlagAndCheck(LocalPlayer.Level, next);
                return;
            }
            FlagsById[LocalPlayer.Level] = next;
            ActiveDialog.SendWorldToggle(LocalPlayer.Level, next);
        }

        /// <summary>
        /// Every id from ConnectedPlayerIds must have a true entry; a missing entry counts as not
        /// ready. If that sequence is empty, allReady stays true and the round starts.
        /// </summary>
        internal void SetFlagAndCheck(int playerId, bool ready)
        {
            if (!CanSpawnEnemies() || !isAutoPlay || HasStartTime)
            {
                return;
            }
            FlagsById[playerId] = ready;
            bool allReady = true;
            foreach (int id in ActiveDialog.ConnectedPlayerIds())
            {
                if (!(FlagsById.TryGetValue(id, out var isReady) && isReady))
                {
                    allReady = false;
                    break;
                }
            }
            if (allReady)
            {
                WinRound();
            }
            // Broadcasts after a possible WinRound, so peers receive the started state together
            // with the flags.
            ActiveDialog.BroadcastPlayerStats();
        }

        /// <summary>
        /// Host-only side assignment for a player who has no entry yet. The host's own entry is
        /// seeded first from ToTileIndex so it is included in the balance count. A newcomer gets 1
        /// when zeros outnumber ones, otherwise 0: with values {0,0,1} the newcomer gets 1, and
        /// with a tie {0,1} it gets 0. Any value other than 0 counts as a one. Players who already
        /// have an entry keep it.
        /// </summary>
        internal void ClaimCell(int playerId)
        {
            if (!CanSpawnEnemies() || isAutoPlay || ActiveDialog == null || !ActiveDialog.IsHost)
            {
                return;
            }
            if (LocalPlayer != null && !StockById.ContainsKey(LocalPlayer.Level))
            {
                StockById[LocalPlayer.Level] = ToTileIndex(LocalPlayer.Level);
            }
            if (!StockById.ContainsKey(playerId))
            {
                int zeroCount = 0;
                int oneCount = 0;
                foreach (int value in StockById.Values)
                {
                    if (value == 0)
                    {
                        zeroCount++;
                    }
                    else
                    {
                        oneCount++;
                    }
                }
                StockById[playerId] = ((zeroCount > oneCount) ? 1 : 0);
            }
            ActiveDialog.BroadcastPlayerStats();
        }

        internal void StartTimer()
        {
            // A negative ProgressRatio means the countdown is stopped, so this only starts a
            // stopped timer, and only during setup.
            if (!CanSpawnEnemies() || isAutoPlay || ProgressRatio >= 0f)
            {
                return;
            }
            var network = ActiveDialog;
            if (network != null && !network.IsHost)
            {
                return;
            }
            // Five seconds, counted down by TickTimer using frame elapsed time.
            ProgressRatio = 5f;
            ActiveDialog.BroadcastPlayerStats();
            // Messages and MessageTimes are parallel lists; every message added in this file is
            // paired with a 0 time entry so they stay the same length.
            Messages.Add(StringTable.It());
            MessageTimes.Add(0f);
        }

        internal void StopTimer()
        {
            if (!CanSpawnEnemies() || isAutoPlay || ProgressRatio < 0f)
            {
                return;
            }
            var network = ActiveDialog;
            if (network != null && !network.IsHost)
            {
                return;
            }
            // -1 is the stopped marker that StartTimer and TickTimer test for with < 0.
            ProgressRatio = -1f;
            ActiveDialog.BroadcastPlayerStats();
            Messages.Add(StringTable.IU());
            MessageTimes.Add(0f);
        }

        /// <summary>
        /// Host and clients both count down from frame time, but only the host ends the round at
        /// zero. A client, or a session with no ActiveDialog, clamps at 0 instead, because a
        /// negative value would read as stopped and halt the display. Example: at 0.05 s left and a
        /// 0.1 s frame, the host calls LoseRound while a client shows 0.
        /// </summary>
        internal void TickTimer(float elapsed)
        {
            if (!CanSpawnEnemies() || isAutoPlay || ProgressRatio < 0f)
            {
                return;
            }
            ProgressRatio -= elapsed;
            var network = ActiveDialog;
            if (network != null && network.IsHost)
            {
                if (ProgressRatio <= 0f)
                {
                    LoseRound();
                }
            }
            else if (ProgressRatio < 0f)
            {
                ProgressRatio = 0f;
            }
        }

        /// <summary>
        /// Enters the locked phase once; the isAutoPlay guard makes repeated calls harmless. It
        /// stops the countdown, has the host release its transport hold and broadcast, then moves
        /// the local player to a team start point.
        /// </summary>
        internal void LoseRound()
        {
            if (!isAutoPlay)
            {
                isAutoPlay = true;
                ProgressRatio = -1f;
                var network = ActiveDialog;
                if (network != null && network.IsHost)
                {
                    ActiveDialog.ReleaseTransportHold();
                    ActiveDialog.BroadcastPlayerStats();
                }
                PlaceExit();
                Messages.Add(StringTable.Iu());
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Entries carry (player id, side value, ready flag) and replace both dictionaries
        /// completely. The timer is taken only on clients so the host keeps its own authoritative
        /// countdown. Phase flags are replayed in order, locked before started, and each transition
        /// method ignores a phase already reached.
        /// </summary>
        internal void RestoreState(bool started, bool locked, float timer, List<(int, int, bool)> entries)
        {
            StockById.Clear();
            FlagsById.Clear();
            foreach (var item in entries)
            {
                StockById[item.Item1] = item.Item2;
                FlagsById[item.Item1] = item.Item3;
            }
            if (ActiveDialog != null && !ActiveDialog.IsHost)
            {
                ProgressRatio = timer;
            }
            if (locked && !isAutoPlay)
            {
                LoseRound();
            }
            if (started && !HasStartTime)
            {
                WinRound();
            }
        }

        /// <summary>
        /// Starting always passes through LoseRound first when the round is not yet locked, so the
        /// timer stop and player placement still happen when a client jumps straight to started.
        /// FadeTimer records the start moment that the minute-count goal measures from, and a stage
        /// of 0 is raised to 1 before spawning.
        /// </summary>
        internal void WinRound()
        {
            if (!HasStartTime)
            {
                if (!isAutoPlay)
                {
                    LoseRound();
                }
                HasStartTime = true;
                FadeTimer = GetElapsedTime().TotalSeconds;
                SpawnTileByCode(Math.Max(1, stage));
                Messages.Add(StringTable.IV());
                MessageTimes.Add(0f);
            }
        }

        private void PlaceExit()
        {
            var hunt = Grid;
            if (CanSpawnEnemies() && hunt != null)
            {
                var seeker = LocalPlayer;
                if (seeker != null)
                {
                    // Side 0 starts from the sample origin shifted 2 cells right; any other side
                    // starts from the sample end shifted 2 cells left. The shifted point is then
                    // resolved to a nearby open cell before the player is moved to that cell's
                    // centre.
                    int teamNumber = ToTileIndex(seeker.Level);
                    Point spawn = ((teamNumber == 0) ? hunt.GetSampleOrigin() : hunt.GetSampleEnd());
                    spawn.X += ((teamNumber == 0) ? 2 : (-2));
                    seeker.Position = CellCenter(hunt.FindNearestOpenCell(spawn, 12));
                }
            }
        }

        /// <summary>
        /// Returns to setup: not locked, not started, timer stopped, and all per-player, marker,
        /// hint and score state cleared.
        /// </summary>
        internal void ResetRound()
        {
            HasStartTime = false;
            isAutoPlay = false;
            ProgressRatio = -1f;
            FadeTimer = 0.0;
            StockById.Clear();
            FlagsById.Clear();
            PriceById.Clear();
            CostMap.Clear();
            HintedTiles.Clear();
            FrontierCells.Clear();
            PlayerScore = 0L;
            RivalScore = 0L;
            scoreSynced = false;
            scoreChanged = false;
        }

        /// <summary>
        /// Applies only to buildings of the fC kind owned by a special-room group once the round
        /// has started. The lifetime is set, not added, to now + 30 s, so repeated calls keep it 30
        /// seconds ahead without stacking.
        /// </summary>
        private void ExtendLifetime(Building building)
        {
            if (!(building == null) && !(building.Kind != StringTable.fC()) && CanSpawnEnemies() && HasStartTime && IsSpecialRoom(building.Group))
            {
                building.elapsedTime = GetElapsedTime().TotalSeconds + 30.0;
            }
        }

        /// <summary>
        /// Upgrades are bits in one int per player: index 3 tests bit value 8. Callers in this file
        /// keep the index within 0 to 11; a player with no entry has none.
        /// </summary>
        internal bool HasUpgrade(int playerId, int index)
        {
            if (PriceById.TryGetValue(playerId, out var bits))
            {
                return (bits & (1 << index)) != 0;
            }
            return false;
        }

        /// <summary>
        /// Latches two completion flags for the opposing side (1 minus the player's team). Each
        /// flag turns true once its watched cell no longer holds a living building owned by that
        /// side's player id, and it is never cleared here except by ResetRound. The method stops
        /// checking once both flags are set. The flags feed the HighMuted and Max goal tiers.
        /// </summary>
        private void UpdateCompletionFlags()
        {
            var hunt = Grid;
            if (!CanSpawnEnemies() || !HasStartTime || hunt == null || (scoreSynced && scoreChanged))
            {
                return;
            }
            int teamNumber = 1 - GetPlayerTeam();
            int seekPlayerId = FlipSide(teamNumber);
            Point seekerW = ((teamNumber == 0) ? hunt.GetStepSize() : hunt.GetGridOffset());
            Point seekerS = ((teamNumber == 0) ? hunt.GetSampleOrigin() : hunt.GetSampleEnd());
            if (!scoreSynced && (!BuildingsByCell.TryGetValue(seekerW, out Building wall) || wall == null || !wall.HasHealth() || wall.Group != seekPlayerId))
            {
                scoreSynced = true;
            }
            if (!scoreChanged && (!BuildingsByCell.TryGetValue(seekerS, out var wall2) || wall2 == null || !wall2.HasHealth() || wall2.Group != seekPlayerId))
            {
                scoreChanged = true;
            }
        }

        /// <summary>
        /// Measures progress for one upgrade's goal by its tier. Target is at least 1, so a cost of
        /// 0 still needs progress 1. The boolean tiers report 1 or 0, and unknown tiers always
        /// report 0. The method returns whether progress has reached the target.
        /// </summary>
        internal bool TryEvaluateGoal(int index, out long progress, out long target)
        {
            GameConfig.Item ch = GameConfig.Entries[index];
            target = Math.Max(1L, ch.Cost);
            switch (ch.Tier)
            {
                case GameConfig.Tier.Low:
                    progress = PlayerScore;
                    break;
                case GameConfig.Tier.LowMuted:
                    progress = RivalScore;
                    break;
                case GameConfig.Tier.Mid:
                    progress = (LocalPlayer?.Gold ?? 0);
                    break;
                case GameConfig.Tier.MidMuted:
                    {
                        // Counts only living buildings owned by the local player.
                        long count = 0L;
                        foreach (Building wall3 in BuildingsByCell.Values)
                        {
                            if (wall3 != null && wall3.HasHealth() && wall3.Group == LocalPlayer.Level)
                            {
                                count++;
                            }
                        }
                        progress = count;
                        break;
                    }
                case GameConfig.Tier.High:
                    {
                        // Sums startTick across the local player's buildings, dead ones included,
                        // with a saturating add so a huge total stops at the limit instead of
                        // wrapping.
                        long total = 0L;
                        foreach (Building wall4 in BuildingsByCell.Values)
                        {
                            if (wall4 != null && wall4.Group == LocalPlayer.Level)
                            {
                                total = EnemySpawner.SaturatingAdd(total, wall4.startTick);
                            }
                        }
                        progress = total;
                        break;
                    }
                case GameConfig.Tier.HighMuted:
                    progress = (scoreSynced ? 1 : 0);
                    break;
                case GameConfig.Tier.Max:
                    progress = (scoreChanged ? 1 : 0);
                    break;
                case GameConfig.Tier.MaxMuted:
                    // Whole minutes since the round started: 150 seconds gives 2. Before the start
                    // this is 0.
                    progress = ((!HasStartTime) ? 0 : ((long)((GetElapsedTime().TotalSeconds - FadeTimer) / 60.0)));
                    break;
                default:
                    progress = 0L;
                    break;
            }
            return progress >= target;
        }

        /// <summary>
        /// Checks run in a fixed order: valid index 0 to 11, not already owned (silent false),
        /// prerequisite owned (message), then goal met (message with progress/target). Only after
        /// all pass is the bit set, sent to peers, announced and played as a sound at the player's
        /// position.
        /// </summary>
        internal bool TryUnlockUpgrade(int index)
        {
            if (!CanSpawnEnemies() || LocalPlayer == null || index < 0 || index >= 12)
            {
                return false;
            }
            int id = LocalPlayer.Level;
            if (HasUpgrade(id, index))
            {
                return false;
            }
            // A negative result means the upgrade has no prerequisite.
            int prereq = GameConfig.PreviousIndex(index);
            if (prereq >= 0 && !HasUpgrade(id, prereq))
            {
                Messages.Add(StringTable.Iv());
                MessageTimes.Add(0f);
                return false;
            }
            if (!TryEvaluateGoal(index, out var progress, out var target))
            {
                Messages.Add($"{StringTable.IW()}{GameConfig.Entries[index].Icon}{StringTable.FJ()}{progress.ToString(StringTable.DO())}{StringTable.cp()}{target.ToString(StringTable.DO())}{StringTable.gF()}");
                MessageTimes.Add(0f);
                return false;
            }
            AddUpgrade(id, index);
            ActiveDialog?.SendEntityUpdate(id, index);
            Messages.Add(StringTable.Iw() + GameConfig.Entries[index].Title + StringTable.IX());
            MessageTimes.Add(0f);
            global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect17(), 2.5f, LocalPlayer.Position, Camera2.Position);
            return true;
        }

        /// <summary>
        /// ORs the bit in, so granting twice is harmless; out-of-range indexes are ignored.
        /// </summary>
        internal void AddUpgrade(int playerId, int index)
        {
            if (index < 0 || index >= 12)
            {
                return;
            }
            int current = (PriceById.TryGetValue(playerId, out var bits) ? bits : 0);
            PriceById[playerId] = current | (1 << index);
        }

        /// <summary>
        /// Per-team cap used by ProcessQueues: 60, or 80 when the group owns upgrade 9.
        /// </summary>
        internal int GetCapacity(int group)
        {
            return 60 + ((CanSpawnEnemies() && HasUpgrade(group, 9)) ? 20 : 0);
        }

        internal bool HasBoard()
        {
            return Grid != null && Grid.IsHovered();
        }

        internal float GetSpeedMultiplier()
        {
            return HasBoard() ? 2 : 1;
        }

        internal bool IsOutsideBoard(Point cell)
        {
            return HasBoard() && !Grid.BoardCells().Contains(cell);
        }

        /// <summary>
        /// Flat mode divides by tile size and truncates toward zero: with 32-pixel tiles, x = 70
        /// maps to column 2, and x = -10 maps to column 0 rather than -1.
        /// </summary>
        private Point ToCellPoint(Microsoft.Xna.Framework.Vector2 position)
        {
            if (!IsoGrid.IsometricEnabled)
            {
                return new Point((int)(position.X / (float)Grid.GetTileSize()), (int)(position.Y / (float)Grid.GetTileSize()));
            }
            // Without a board or an editing layout, the point snaps to the nearest solid tile
            // instead of the exact projected tile.
            if (!HasBoard() && !HasActiveLayout())
            {
                return IsoGrid.FindNearestSolidTile(Grid.Walls, position.X, position.Y);
            }
            return IsoGrid.WorldToTile(position.X, position.Y);
        }

        internal bool HasActiveLayout()
        {
            return Grid != null && Grid.IsEditing();
        }

        internal bool HasExit()
        {
            return Grid != null && Grid.IsLocked();
        }

        internal bool HasPendingHeal()
        {
            if (HasActiveLayout())
            {
                return glowTimer > 0f;
            }
            return false;
        }

        /// <summary>
        /// Drains ShieldStrength by frame time while damage is possible and no heal is pending.
        /// When it reaches zero, Invulnerable is set, which makes the guard above skip later calls,
        /// so the expiry effects run once until something clears that flag.
        /// </summary>
        private void UpdateCountdown(float elapsed)
        {
            if (!CanDamage || Invulnerable || !IsLevelActive || IsLoading || HasPendingHeal())
            {
                return;
            }
            ShieldStrength -= elapsed;
            if (ShieldStrength > 0f)
            {
                return;
            }
            ShieldStrength = 0f;
            Invulnerable = true;
            player?.TriggerNova();
            // On a boss turn only a living boss is scaled and enraged; if the boss is dead,
            // nothing further happens and no message is shown.
            if (IsBossTurn)
            {
                Enemy boss = BossController.CurrentBoss;
                if (boss != null && boss.IsAlive())
                {
                    boss.ApplyScaling(2.0, 1.0, true);
                    BossController.EnrageBoss();
                    Messages.Add(StringTable.Ix());
                    MessageTimes.Add(0f);
                }
            }
            else
            {
                // Otherwise every living enemy with a negative Lane is scaled, and the message
                // reports how many, with a separate text when none were affected.
                ActionTaken = true;
                SpawnCooldown = 0f;
                int count = 0;
                if (ActiveLevel != null)
                {
                    foreach (Enemy p in ActiveLevel.GetEnemies().Values)
                    {
                        if (p != null && p.IsAlive() && p.Lane < 0)
                        {
                            p.ApplyScaling(2.0, 2.0, false);
                            count++;
                        }
                    }
                }
                Camera2?.StartShake(8f, 0.5f);
                Messages.Add((count <= 0) ? StringTable.IY() : ($"{StringTable.Iy()}{count}{StringTable.IZ()}"));
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Returns the per-room modifiers to neutral. ApplyRoundRewards ends with this, so each
        /// queued reward is paid once.
        /// </summary>
        internal void ResetEffects()
        {
            CurrentRoomKind = Setting.Normal;
            HudScale = 1f;
            MapScale = 1f;
            DamageMultiplier = 1f;
            EnemyScale = 1f;
            BossScale = 1f;
            ForceSpecial = false;
            ForceElite = false;
            ForceTreasure = false;
            ForceRest = false;
            ImplodeQueued = false;
            ImplodeArmed = false;
            ImplodeCount = 0;
            OverrideTint = null;
        }

        internal float GetDamageScale()
        {
            if (HasActiveLayout() && ImplodeArmed)
            {
                return 0f;
            }
            return 1f;
        }

        /// <summary>
        /// Shielded only while a layout is being edited: always when the selection is locked,
        /// otherwise only in a Guarded room.
        /// </summary>
        internal bool IsShielded()
        {
            if (HasActiveLayout())
            {
                if (!IsSelectionLocked)
                {
                    return CurrentRoomKind == Setting.Guarded;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pays each queued room reward independently, in order: gold for implosions, a GODLY item
        /// for treasure, a rest item, an elite item, then an extra life. Each block adds one
        /// MessageTimes entry for its messages. Items that do not fit the inventory drop as a
        /// LootBeacon at the caster, or at the local player when there is no caster.
        /// </summary>
        private void ApplyRoundRewards(int level)
        {
            Caster sp = player ?? FallbackScreen;
            if (ImplodeCount > 0)
            {
                // Gold is paid only when a caster exists and has no pending refresh; it is
                // ImplodeCount times 3, so 4 implosions give 12 gold. Otherwise only a message
                // reports the count.
                bool earned = sp != null && !sp.HasPendingRefresh;
                if (earned)
                {
                    int amount = ImplodeCount * 3;
                    LocalPlayer.Gold += amount;
                    Messages.Add(StringTable.Iz() + amount + StringTable.Bm());
                    if (sp != null)
                    {
                        Color spBaseR = new Color(110, 220, 255);
                        string abS = StringTable.iA() + level;
                        string abT = StringTable.ia() + amount;
                        FloatingTextManager.Show(abS, abT, sp.Position + new Microsoft.Xna.Framework.Vector2(0f, -220f), spBaseR, false, false, null, false, false, 2f, false, 0f);
                        ParticleSystem spHost = GetParticleSystem();
                        spHost?.SpawnNovaPulse(sp.Position, 400f, spBaseR, 60, 460f, 30, 1.2f);
                    }
                    global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect15(), 1f, null, null);
                }
                else
                {
                    Messages.Add(StringTable.iB() + ImplodeCount.ToString() + StringTable.ib());
                }
                MessageTimes.Add(0f);
            }
            if (ForceTreasure)
            {
                if (ItemFactory.CreateItemOfRarity(Math.Max(1, level), rarity.GODLY, false) is global::Items.ItemDefinition shareItem)
                {
                    if (LocalPlayer.TryAddItem(shareItem))
                    {
                        Messages.Add(StringTable.iC() + shareItem.Name + StringTable.ic());
                    }
                    else
                    {
                        Rewards.Add(new LootBeacon(shareItem, (sp != null) ? sp.Position : LocalPlayer.Position, shareItem.Icon));
                        Messages.Add(StringTable.iD() + shareItem.Name + StringTable.id());
                    }
                    MessageTimes.Add(0f);
                    CloseOverlay();
                }
            }
            if (ForceRest)
            {
                // 75% chance of rarity value 2, otherwise 3.
                rarity gambPool = (rarity)(random.NextDouble() < 0.75 ? 2 : 3);
                if (ItemFactory.CreateItemOfRarity(Math.Max(1, level), gambPool, false) is global::Items.ItemDefinition gambItem)
                {
                    if (LocalPlayer.TryAddItem(gambItem))
                    {
                        Messages.Add(StringTable.iE() + gambItem.Name + StringTable.FJ() + gambItem.Summarize() + StringTable.gF());
                    }
                    else
                    {
                        Rewards.Add(new LootBeacon(gambItem, (sp != null) ? sp.Position : LocalPlayer.Position, gambItem.Icon));
                        Messages.Add(StringTable.ie() + gambItem.Name + StringTable.id());
                    }
                    MessageTimes.Add(0f);
                    CloseOverlay();
                }
            }
            if (ForceElite)
            {
                double jr = random.NextDouble();
                // One roll chooses the pool: below 0.6 gives rarity value 1, below 0.9 gives 2,
                // otherwise 3, for a 60/30/10 split.
                rarity jewelPool = (rarity)((jr < 0.6) ? 1 : ((jr < 0.9) ? 2 : 3));
                if (ItemFactory.CreateItemOfRarity(Math.Max(1, level), jewelPool, false) is global::Items.ItemDefinition jewelItem)
                {
                    if (LocalPlayer.TryAddItem(jewelItem))
                    {
                        Messages.Add(StringTable.iF() + jewelItem.Name + StringTable.FJ() + jewelItem.Summarize() + StringTable.gF());
                    }
                    else
                    {
                        Rewards.Add(new LootBeacon(jewelItem, (sp != null) ? sp.Position : LocalPlayer.Position, jewelItem.Icon));
                        Messages.Add(StringTable.@if() + jewelItem.Name + StringTable.id());
                    }
                    MessageTimes.Add(0f);
                    CloseOverlay();
                }
            }
            if (ImplodeQueued)
            {
                // MaxLives rises by one only while below MaxRerolls; at the cap a different
                // message is shown instead.
                if (MaxLives < MaxRerolls)
                {
                    MaxLives++;
                    Messages.Add(StringTable.iG() + MaxLives + StringTable.cp() + MaxRerolls + StringTable.gF());
                    if (sp != null)
                    {
                        Microsoft.Xna.Framework.Color gAccent = new Microsoft.Xna.Framework.Color(255, 225, 120);
                        string abT = StringTable.ig() + level;
                        FloatingTextManager.Show(abT, StringTable.iH(), sp.Position + new Microsoft.Xna.Framework.Vector2(0f, -220f), gAccent, false, false, null, false, false, 2f, false, 0f);
                        ParticleSystem host = GetParticleSystem();
                        host?.SpawnGlowingUpwardParticles(sp.Position, 24, gAccent, 1.8f);
                    }
                }
                else
                {
                    Messages.Add(StringTable.ih());
                }
                MessageTimes.Add(0f);
            }
            ResetEffects();
        }

        internal bool HasPendingDialog()
        {
            return ActionPanel?.IsOpen() ?? false;
        }

        /// <summary>
        /// A round can start only on a standard or marked grid that is not a tutorial or collapsed,
        /// has no editing layout, hover board or lock, and has no tutorial running.
        /// </summary>
        internal bool CanStartRound()
        {
            if (Grid != null && (Grid.IsStandard() || Grid.IsMarked()) && !Grid.IsTutorial() && !Grid.IsCollapsed() && !HasActiveLayout() && !HasBoard() && !HasExit())
            {
                return Tutorial == null;
            }
            return false;
        }

        internal bool HasBonusSlots()
        {
            if (HasActiveLayout())
            {
                return StreakBest > 0;
            }
            return false;
        }

        /// <summary>
        /// Counts modifiers that differ from the neutral values ResetRound2 sets: multipliers above
        /// 1, GemScale below 1, positive counters, and pending loot. This is always 0 outside
        /// layout editing.
        /// </summary>
        internal int CountActiveEffects()
        {
            if (!HasActiveLayout())
            {
                return 0;
            }
            int count = 0;
            if (HpMultiplier > 1f)
            {
                count++;
            }
            if (AttackMultiplier2 > 1f)
            {
                count++;
            }
            if (DropChance > 1f)
            {
                count++;
            }
            if (ShieldTurns > 0)
            {
                count++;
            }
            if (ShieldMax > 0)
            {
                count++;
            }
            if (CoinScale > 1f)
            {
                count++;
            }
            if (GemScale < 1f)
            {
                count++;
            }
            if (StreakCount > 0)
            {
                count++;
            }
            if (StreakBest > 0)
            {
                count++;
            }
            if (StreakBonus > 0)
            {
                count++;
            }
            if (LootPending)
            {
                count++;
            }
            if (PendingSpawns > 0)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Full teardown to defaults, including room modifiers, effects, boss state and counters.
        /// These neutral values are what CountActiveEffects compares against, so a new modifier
        /// needs both a reset here and a check there.
        /// </summary>
        private void ResetRound2()
        {
            ResetEffects();
            CommandBar?.Reset();
            IsTimeUpQueued = false;
            ResetGameState();
            MaxSlots = 2;
            Economy.Reset();
            isClosing = false;
            BoltEffects.Clear();
            OrbEffects.Reset();
            SpellEffects.ClearAll();
            BossController.ResetBossState();
            OrbitalEffects.ResetSpirits();
            LastAlpha = -1f;
            bannerShown = false;
            glowTimer = 0f;
            HpMultiplier = 1f;
            AttackMultiplier2 = 1f;
            DropChance = 1f;
            BiomeData.CurrentKind = BiomeKind.Default;
            AmbientEffects.ResetState();
            ShieldTurns = 0;
            ShieldMax = 0;
            CoinScale = 1f;
            GemScale = 1f;
            StreakCount = 0;
            StreakBest = 0;
            StreakBonus = 0;
            LootPending = false;
            PendingSpawns = 0;
            SpawnedCount = 0;
            SpawnLimit = 0;
            SpawnWave = 0;
            ImplosionPending = false;
            ChestScale = 1f;
            ComboCount = 0;
            MaxRerolls = 3;
            IsInventoryOpen = false;
            IsDragging = false;
            IsSelectionLocked = false;
            RollPending = (FirePhase = (IcePhase = false));
            BannerTitle = null;
            BannerSubtitle = null;
            ClearPendingTower();
            // Lighting gets a fresh random seed and 4 instead of 3 when the boss level-one check
            // holds.
            Lighting.Configure(random.Next(), (HasBossLevelOne()) ? 4 : 3);
            HintPanel?.Close();
            ShockwaveEffect.Clear();
            if (Grid != null && Grid.IsEditing())
            {
                Grid.ResetLayout();
            }
        }

        /// <summary>
        /// Paused while editing or naming. The account menu pauses only when both the open flag is
        /// set and the menu reports itself open.
        /// </summary>
        internal bool IsPaused()
        {
            if (isEditing)
            {
                return true;
            }
            if (!(Actions?.IsNaming() ?? false))
            {
                if (accountMenuOpen)
                {
                    return accountMenu?.IsOpen ?? false;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty list, never null, when there are no player agents or an AI group has no
        /// active slot. AI groups take the fC building at each matching zone's Offset. Non-AI
        /// groups take the fC building at every zone's Origin without filtering by group, keeping
        /// only human-owned ones.
        /// </summary>
        internal List<Building> GetCellsAt(int group)
        {
            var result = new List<Building>();
            if (!HasPlayerAgents())
            {
                return result;
            }
            bool isAiGroup = AutoBuilder.IsAutoTeam(group);
            if (isAiGroup && !(Encounter?.HasActiveSlot(group) ?? false))
            {
                return result;
            }
            foreach (LayoutMetrics zone in Grid.GetZones())
            {
                if (isAiGroup && GetCellIndex(zone) != group)
                {
                    continue;
                }
                Building wall = FindTile(isAiGroup ? zone.Offset : zone.Origin, StringTable.fC(), isAiGroup);
                if (wall != null)
                {
                    result.Add(wall);
                }
            }
            return result;
        }

        /// <summary>
        /// Queues a shot from source to target under the source's team. A team seen for the first
        /// time gets its cooldown primed at 0.15 s, so its first pair can fire on the next
        /// ProcessQueues pass.
        /// </summary>
        internal void QueueAction(Building source, Building target)
        {
            if (source == null || target == null)
            {
                return;
            }
            int teamId = source.Group;
            if (!QueuedSpawns.TryGetValue(teamId, out var teamQueue))
            {
                teamQueue = new Queue<TilePair>();
                QueuedSpawns[teamId] = teamQueue;
                CooldownTimers[teamId] = 0.15f;
            }
            teamQueue.Enqueue(new TilePair { First = source, Second = target });
        }

        /// <summary>
        /// Fires at most one queued pair per team each 0.15 seconds. When the mode is not driving
        /// play or there is no active level, every queue is emptied and its team key kept, so stale
        /// shots never fire later.
        /// </summary>
        private void ProcessQueues(GameTime gameTime)
        {
            if (QueuedSpawns.Count == 0)
            {
                return;
            }
            bool driven = (HasPlayerAgents() && IsLevelActive && !ActionTaken) || (CanSpawnEnemies() && HasStartTime);
            if (!driven || ActiveLevel == null)
            {
                foreach (var drained in QueuedSpawns.Values)
                {
                    drained.Clear();
                }
                return;
            }
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (var kvp in QueuedSpawns)
            {
                int teamId = kvp.Key;
                Queue<TilePair> teamQueue = kvp.Value;
                // The stored accumulator is capped at 0.15 so idle time cannot bank shots. With
                // 0.1 s frames, a team goes 0.1, then 0.2 and fires, resetting to 0, so it fires
                // every second frame.
                float accu = (CooldownTimers.TryGetValue(teamId, out float prev) ? (prev + elapsed) : elapsed);
                CooldownTimers[teamId] = Math.Min(accu, 0.15f);
                if (teamQueue.Count == 0 || !(accu >= 0.15f))
                {
                    continue;
                }
                CooldownTimers[teamId] = 0f;
                // The pair is dequeued before validation, so a pair with a dead building, or one
                // drawn while the team is at GetCapacity, is dropped rather than retried.
                TilePair hop = teamQueue.Dequeue();
                if (hop.First == null || !hop.First.HasHealth() || hop.Second == null || !hop.Second.HasHealth() || ActiveLevel.CountOfKind(teamId) >= GetCapacity(teamId))
                {
                    continue;
                }
                hop.First.FireShot(ActiveLevel, hop.Second.GetAnchorPoint());
                float now = (float)GetElapsedTime().TotalSeconds;
                // BestScore holds the last time this sound played, limiting it to once per 0.3
                // seconds across all teams.
                if (now - BestScore > 0.3f)
                {
                    BestScore = now;
                    global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect12(), 0.6f, hop.Second.GetAnchorPoint(), Camera2.Position);
                }
            }
        }

        /// <summary>
        /// int.MinValue is the no-encounter sentinel that callers test before using the tier as a
        /// team number.
        /// </summary>
        private int GetCellIndex(LayoutMetrics zone)
        {
            return Encounter?.GetSlotTier(zone.Corner) ?? int.MinValue;
        }

        /// <summary>
        /// Returns a building only if one is alive at the cell, matches the kind, and its AI
        /// ownership equals aiOwned; otherwise null.
        /// </summary>
        private Building FindTile(Point cell, string kind, bool aiOwned)
        {
            if (!BuildingsByCell.TryGetValue(cell, out var wall) || wall == null || !wall.HasHealth())
            {
                return null;
            }
            if (wall.Kind != kind)
            {
                return null;
            }
            if (AutoBuilder.IsAutoTeam(wall.Group) != aiOwned)
            {
                return null;
            }
            return wall;
        }

        /// <summary>
        /// Converts a world position to a tile and returns the index of the first zone whose bounds
        /// hold it, or -1.
        /// </summary>
        internal int GetCellAt(Microsoft.Xna.Framework.Vector2 position)
        {
            if (!HasPlayerAgents())
            {
                return -1;
            }
            int cellX = (int)(position.X / Grid.GetTileSize());
            int cellY = (int)(position.Y / Grid.GetTileSize());
            foreach (LayoutMetrics zone in Grid.GetZones())
            {
                if (zone.Bounds.Contains(cellX, cellY))
                {
                    return zone.Index;
                }
            }
            return -1;
        }

        internal bool IsBoardCell(Point cell)
        {
            if (HasPlayerAgents())
            {
                foreach (LayoutMetrics zone in Grid.GetZones())
                {
                    // Each negated inequality is an equality test, so any of the zone's four key
                    // points counts as a board cell.
                    if (!(cell != zone.Origin) || !(cell != zone.Offset) || !(cell != zone.Anchor) || !(cell != zone.Pivot))
                    {
                        return true;
                    }
                }
                return false;
            }
            // Without player agents, the four fixed grid points of this mode count instead.
            if (CanSpawnEnemies())
            {
                return cell == Grid.GetSampleOrigin() || cell == Grid.GetSampleEnd() || cell == Grid.GetStepSize() || cell == Grid.GetGridOffset();
            }
            return false;
        }

        /// <summary>
        /// True only when at least one zone has an active AI slot and none of those zones still has
        /// a living AI fC building at its Offset. With no active slots, the result is false.
        /// </summary>
        private bool HasUnlockedTile()
        {
            if (!HasPlayerAgents() || Encounter == null)
            {
                return false;
            }
            bool anyClaimed = false;
            foreach (LayoutMetrics zone in Grid.GetZones())
            {
                int teamNumber = GetCellIndex(zone);
                if (teamNumber != int.MinValue && Encounter.HasActiveSlot(teamNumber))
                {
                    anyClaimed = true;
                    if (FindTile(zone.Offset, StringTable.fC(), true) != null)
                    {
                        return false;
                    }
                }
            }
            return anyClaimed;
        }

        /// <summary>
        /// Host-side pass (clients return early) that ensures each zone's player buildings at
        /// Origin and Anchor, and AI buildings at Offset and Pivot for active slots, exist and
        /// carry the given level. The local actor id falls back to 1 when there is no local player.
        /// </summary>
        internal void RefreshVisibility(int level)
        {
            if (!HasPlayerAgents())
            {
                return;
            }
            var network = ActiveDialog;
            if (network != null && !network.IsHost)
            {
                return;
            }
            int actorId = LocalPlayer?.Level ?? 1;
            foreach (LayoutMetrics zone in Grid.GetZones())
            {
                RevealTile(zone.Origin, StringTable.fC(), actorId, level);
                RevealTile(zone.Anchor, StringTable.fb(), actorId, level);
                int teamNumber = GetCellIndex(zone);
                if (teamNumber != int.MinValue && Encounter.HasActiveSlot(teamNumber))
                {
                    RevealTile(zone.Offset, StringTable.fC(), teamNumber, level);
                    RevealTile(zone.Pivot, StringTable.fb(), teamNumber, level);
                }
            }
        }

        /// <summary>
        /// An existing living building of the same kind and group only has its level set; one that
        /// does not match is left untouched. An empty cell gets a new entity. For the fb kind, any
        /// saved snapshot in CellOwners is restored and removed, and the host announces each
        /// restored item to peers.
        /// </summary>
        private void RevealTile(Point cell, string kind, int group, int level)
        {
            if (BuildingsByCell.TryGetValue(cell, out var wall) && wall != null)
            {
                if (wall.HasHealth() && wall.Kind == kind && wall.Group == group)
                {
                    SetLevel(wall, level);
                }
            }
            else if (TryPlaceEntity(cell, kind, group, true, out var nw, false))
            {
                SetLevel(nw, level);
                if (kind == StringTable.fb() && CellOwners.TryGetValue(cell, out var rList))
                {
                    nw.RestoreSnapshot(rList);
                    CellOwners.Remove(cell);
                    var network = ActiveDialog;
                    if (network != null && network.IsHost && rList.Targets != null)
                    {
                        foreach (global::Items.ItemDefinition r in rList.Targets)
                        {
                            ActiveDialog.SendItemSpawn(cell, r.Sockets, r);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grows a base value by 10% per level above 1, with the level clamped to 1..300: base 100
        /// at level 3 gives 100 * 1.21 = 121. The product is capped at the shown constant before
        /// the cast to long.
        /// </summary>
        private static long ScaleByLevel(long baseValue, int level)
        {
            double growth = Math.Pow(1.1, Math.Clamp(level, 1, 300) - 1);
            return (long)Math.Min((double)baseValue * growth, 2.305843009213694E+18);
        }

        /// <summary>
        /// 10 plus the triangular number of the clamped level, minus 1: level 1 gives 10 and level
        /// 4 gives 10 + 10 - 1 = 19. The clamp at one million keeps n*(n+1)/2 near 5e11, well
        /// within long.
        /// </summary>
        private static long ComputeThreshold(int level)
        {
            long n = Math.Clamp(level, 1, 1000000);
            return (long)(10 + n * (n + 1) / 2 - 1);
        }
    }
}
