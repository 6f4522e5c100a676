/*
 * Runs the wave cycle, the attack queue, building and guard levelling, and world drawing for the
 * main game. Each frame, UpdateWaves switches between a countdown while IsEndless is set and a
 * running wave that ends once ComboCount reaches MinCombo or every active boss building is gone.
 * After the wave ends it advances the stage, pays rewards and starts the next countdown.
 * EnqueueAttack fills per-owner queues, and ProcessAttackQueue releases one attack per owner every
 * 0.15 s. UpdateRanges and RefreshTile place and level units through ApplyLevel, while DrawWorld
 * and DrawTile draw the units in Cells, gather the dead ones and remove them after the loop, with
 * RememberUpgrade keeping guard state in lootByCell for the next placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boss;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Counts the twelve fields checked here that differ from their neutral value. The gain
        /// fields count when above 1 and gainL when below 1, which matches ResetState setting them
        /// all to 1. Cooldowns, MaxJumps and SlideCount count when positive, and IsGrounded counts
        /// when true. The result is between 0 and 12, and it is 0 whenever the world is not ready.
        /// </summary>
        internal int CountActiveModifiers()
        {
            if (!this.IsWorldReady())
            {
                return 0;
            }

            int count = 0;
            if (this.gainH > 1f)
            {
                count++;
            }

            if (this.gainI > 1f)
            {
                count++;
            }

            if (this.gainJ > 1f)
            {
                count++;
            }

            if (this.CooldownAvatar > 0)
            {
                count++;
            }

            if (this.CooldownNova > 0)
            {
                count++;
            }

            if (this.gainK > 1f)
            {
                count++;
            }

            if (this.gainL < 1f)
            {
                count++;
            }

            if (this.MaxJumps > 0)
            {
                count++;
            }

            if (this.CooldownVolley > 0)
            {
                count++;
            }

            if (this.CooldownStrike > 0)
            {
                count++;
            }

            if (this.IsGrounded)
            {
                count++;
            }

            if (this.SlideCount > 0)
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// Turns BonusPercent into a fraction. For example, Corruption 20 plus a slot bonus of 5
        /// gives 25, which returns 0.25. Returns 0 when the world is not ready.
        /// </summary>
        internal float SpeedMultiplier()
        {
            if (!this.IsWorldReady())
            {
                return 0f;
            }

            return (float)this.BonusPercent() / 100f;
        }

        /// <summary>
        /// Adds the trial slot bonus to Corruption. Unlike its callers, this does not check
        /// IsWorldReady.
        /// </summary>
        internal int BonusPercent()
        {
            return this.Corruption + TrialManager.GetSlotBonus();
        }

        /// <summary>
        /// Neutral mode scores 0 whatever the selection. Choice2 scores 10, the five listed choices
        /// score 5, and every other selection scores -5.
        /// </summary>
        internal static int GetModeScore(global::Game.Ui.Selection selection, bool neutral)
        {
            if (neutral)
            {
                return 0;
            }

            switch (selection)
            {
                case global::Game.Ui.Selection.Choice2:
                    {
                        return 10;
                    }

                case global::Game.Ui.Selection.Choice0:
                case global::Game.Ui.Selection.Choice3:
                case global::Game.Ui.Selection.Choice4:
                case global::Game.Ui.Selection.Choice15:
                case global::Game.Ui.Selection.Choice16:
                    {
                        return 5;
                    }
            }

            return -5;
        }

        /// <summary>
        /// Sets the contribution of one source to Corruption, which stays within 0..50.
        /// SelectedSlot remembers the last source and SelectionCount the change it actually made.
        /// When the same source calls again, that change is taken back first, so the new amount
        /// replaces the old one instead of adding to it. Example: Corruption 10, source 3 adds 15,
        /// giving 25 with SelectionCount 15. Source 3 then sets 5: 25-15=10, so Corruption ends at
        /// 15. A different source adds on top, and source 3's earlier part then stays.
        /// </summary>
        internal void AdjustCount(int source, int amount)
        {
            if (!IsWorldReady())
            {
                return;
            }

            int previous = Corruption;
            if (source == SelectedSlot)
            {
                Corruption -= SelectionCount;
            }

            // The clamp keeps the baseline in range even if Corruption was changed elsewhere.
            // SelectionCount stores the clamped change, so a later call undoes exactly what was
            // applied. Example: at 15, adding 40 clamps to 50, so 35 is recorded.
            int baseline = Math.Clamp(Corruption, 0, 50);
            Corruption = Math.Clamp(baseline + amount, 0, 50);
            SelectedSlot = source;
            SelectionCount = Corruption - baseline;
            // If the value did not change, there is no stat refresh, message or banner.
            if (Corruption == previous)
            {
                return;
            }

            // Hero stats are refreshed because BonusPercent and SpeedMultiplier read Corruption.
            Hero?.RefreshStats();
            bool increased = Corruption > previous;
            Messages.Add(increased ? Localization.LocalizedText.CorruptionRisePrefix() + Corruption + Localization.LocalizedText.CorruptionSuffix() : Localization.LocalizedText.CorruptionFallPrefix() + Corruption + Localization.LocalizedText.CorruptionSuffix());
            // Every message in Messages gets a matching LogTimes entry starting at 0, and the two
            // lists are appended together throughout this file.
            LogTimes.Add(0f);

            // The floating banner is shown only for a living hero, 90 units above the hero's
            // position. It is purple when Corruption rises and green when it falls.
            if (Hero != null && !Hero.IsDead())
            {
                string title = Localization.LocalizedText.CorruptionSourcePrefix() + source + Localization.LocalizedText.CorruptionSourceSeparator() + Corruption;
                string subtitle = increased ? Localization.LocalizedText.CorruptionRiseBanner() + Corruption + Localization.LocalizedText.BannerSuffix() : Localization.LocalizedText.CorruptionFallBanner() + Corruption + Localization.LocalizedText.BannerSuffix();
                global::Gameplay.Ui.FloatingText.Spawn(title, subtitle, Hero.Position + new Vector2(0f, -90f), increased ? new Color(215, 70, 230) : new Color(130, 235, 150), false, false, null, false, false, 1f, false, 0f);
            }
        }

        /// <summary>
        /// Returns the run to its starting values: all gains set to 1, cooldowns and counters to 0,
        /// HealthMax 3 and TalentPoints 2. The subsystems and helper flags are cleared too. The
        /// tile map is rebuilt only when it reports itself dirty.
        /// </summary>
        private void ResetState()
        {
            Corruption = 0;
            // -1 matches no source, so the next AdjustCount subtracts nothing before applying its
            // amount.
            SelectedSlot = -1;
            SelectionCount = 0;
            SpreadSpawner.Reset();
            TrialManager.Reset();
            ResetModifiers();
            Compass?.Reset();
            ReachedVictory = false;
            ResetRunState2();
            TalentPoints = 2;
            Resources.Reset();
            IsRestored = false;
            Achievements.Reset();
            ImplosionEffects.Clear();
            TrapSystem.Clear();
            global::Game.ResetHelper.Reset();
            BossAttacks.Reset();
            AuraSystem.Clear();
            biomeTimer = -1f;
            biomeChanged = false;
            Difficulty = 0f;
            gainH = 1f;
            gainI = 1f;
            gainJ = 1f;
            ProfileStore.CurrentLevel = global::Boss.Level.Unset;
            ScreenShake.Reset();
            CooldownAvatar = 0;
            CooldownNova = 0;
            gainK = 1f;
            gainL = 1f;
            MaxJumps = 0;
            CooldownVolley = 0;
            CooldownStrike = 0;
            IsGrounded = false;
            SlideCount = 0;
            CooldownRally = 0;
            CooldownShield = 0;
            CooldownBlink = 0;
            IsWallSliding = false;
            gainM = 1f;
            FrameIndex = 0;
            HealthMax = 3;
            SetTrackingEnabled(false);
            SetHovered(false);
            SetOverlayVisible(false);
            isConnected = isPublic = isRecording = false;
            bannerTitle = null;
            bannerSubtitle = null;
            ClearSelection2();
            // Reseeds the camera with a fresh random seed, passing 4 instead of 3 when HasTierOne
            // is true.
            camera.Reseed(Rng.Next(), HasTierOne() ? 4 : 3);
            ChatBox?.Clear();
            ObjectPool.Clear();

            if (tileMap != null && tileMap.IsDirty())
            {
                tileMap.Rebuild();
            }
        }

        /// <summary>
        /// True while input is locked or the highlight is active. Otherwise it is true only when
        /// ignoreInput is set and an error dialog is open. A null Highlight or errorDialog counts
        /// as inactive or closed.
        /// </summary>
        internal bool HasActiveSession()
        {
            if (!inputLocked)
            {
                if (!(Highlight?.IsActive() ?? false))
                {
                    if (ignoreInput)
                    {
                        return errorDialog?.IsOpen() ?? false;
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For a player-side owner, collects the living building at layout.Origin in every layout;
        /// the owner value only picks the side. For a boss-side owner, the trigger must be active
        /// for that owner, and only layouts whose centre belongs to the owner are checked, at
        /// layout.Size. FindBuilding checks kind, liveness and side. Returns an empty list when
        /// there are no queued spawns.
        /// </summary>
        internal List<GameContext> GetUnitsOfType(int owner)
        {
            List<GameContext> units = new List<GameContext>();
            if (!HasQueuedSpawns())
            {
                return units;
            }

            bool bossSide = global::Gameplay.Ui.BossTrigger.IsBossOwner(owner);
            if (bossSide)
            {
                if (!(bossTrigger?.IsActive(owner) ?? false))
                {
                    return units;
                }
            }

            foreach (global::Game.TileLayout layout in tileMap.GetLayouts())
            {
                if (!bossSide || this.GetIndexOf(layout) == owner)
                {
                    GameContext unit = this.FindBuilding((bossSide ? layout.Size : layout.Origin), Localization.LocalizedText.BuildingKind(), bossSide);
                    if (unit != null)
                    {
                        units.Add(unit);
                    }
                }
            }

            return units;
        }

        /// <summary>
        /// Attacks are queued per attacker owner in FIFO order, and null pairs are ignored. A new
        /// queue starts its timer at the 0.15 s threshold, so its first attack can fire on the next
        /// processed frame. Later enqueues leave the timer unchanged.
        /// </summary>
        internal void EnqueueAttack(GameContext attacker, GameContext target)
        {
            if (attacker == null || target == null)
            {
                return;
            }

            int owner = attacker.Owner;
            Queue<OptionPair> queue;
            if (!queuedEffects.TryGetValue(owner, out queue))
            {
                queue = new Queue<OptionPair>();
                queuedEffects[owner] = queue;
                effectTimers[owner] = 0.15f;
            }

            queue.Enqueue(new OptionPair()
            {
                First = attacker,
                Second = target
            });
        }

        /// <summary>
        /// Releases at most one queued attack per owner each 0.15 s, about 6.7 per second. This
        /// runs only while spawning or placing is allowed and Enemies exists. Otherwise every queue
        /// is emptied, but the dictionary entries and timers stay in place.
        /// </summary>
        private void ProcessAttackQueue(GameTime gameTime)
        {
            if (queuedEffects.Count == 0)
            {
                return;
            }

            bool spawning = this.HasQueuedSpawns() && CanSpawn && !ControlsLocked;
            bool placing = this.CanPlaceUnits() && Active;
            if ((spawning || placing) && Enemies != null)
            {
                float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
                foreach (KeyValuePair<int, Queue<MainGame.OptionPair>> entry in queuedEffects)
                {
                    int owner = entry.Key;
                    Queue<MainGame.OptionPair> queue = entry.Value;
                    // Without a stored timer, this frame's delta is the starting value.
                    float timer = delta;
                    if (effectTimers.TryGetValue(owner, out var stored))
                    {
                        float previous = stored;
                        timer = previous + delta;
                    }

                    // The stored timer is capped at 0.15, but the check uses the uncapped sum.
                    // Example: stored 0.14 plus 0.0167 gives 0.1567, which fires and resets to 0.
                    // An idle owner holds at 0.15, so its next attack fires on the next frame.
                    effectTimers[owner] = Math.Min(timer, 0.15f);
                    if (queue.Count != 0 && timer >= 0.15f)
                    {
                        effectTimers[owner] = 0f;
                        MainGame.OptionPair pair = queue.Dequeue();
                        // The pair is dequeued either way. It is dropped without attacking if
                        // either unit is dead or the owner's enemy count has reached its slot
                        // capacity.
                        if (pair.First != null && pair.First.IsAlive() && pair.Second != null && pair.Second.IsAlive() && Enemies.CountFor(owner) < GetSlotCapacity(owner))
                        {
                            pair.First.Attack(Enemies, pair.Second.GetCenter());
                            float now = (float)this.Elapsed().TotalSeconds;
                            // minRatio holds the time of the last attack sound, so sounds play at
                            // most once per 0.3 s across all owners, at volume 0.6 within 5000
                            // units.
                            if (now - minRatio > 0.3f)
                            {
                                minRatio = now;
                                SoundPlayer.Play(this.Hud.AttackSound(), 0.6f, pair.Second.GetCenter(), Camera.GetCenter(), 5000f);
                            }
                        }
                    }
                }

                return;
            }

            foreach (Queue<MainGame.OptionPair> pending in queuedEffects.Values)
            {
                pending.Clear();
            }
        }

        /// <summary>
        /// Owner of the layout centre according to bossTrigger. The int.MinValue sentinel stands
        /// for no trigger, and callers skip layouts that return it.
        /// </summary>
        private int GetIndexOf(global::Game.TileLayout layout)
        {
            return bossTrigger?.GetOwnerAt(layout.Center) ?? -2147483648;
        }

        /// <summary>
        /// Returns null unless the cell holds a living unit of the given kind whose owner is on the
        /// requested side.
        /// </summary>
        private GameContext FindBuilding(Point cell, string kind, bool bossSide)
        {
            if (!Cells.TryGetValue(cell, out GameContext unit) || unit == null || !unit.IsAlive())
            {
                return null;
            }

            if (unit.Kind != kind)
            {
                return null;
            }

            if (global::Gameplay.Ui.BossTrigger.IsBossOwner(unit.Owner) != bossSide)
            {
                return null;
            }

            return unit;
        }

        /// <summary>
        /// Turns a world position into tile coordinates by truncating division. For example, with
        /// TileSize 32, (100,70) becomes column 3, row 2. Returns the Index of the first layout
        /// whose Bounds contain that tile, or -1 when no layout does or there are no queued spawns.
        /// </summary>
        internal int GetCellIndexAt(Vector2 position)
        {
            if (!HasQueuedSpawns())
            {
                return -1;
            }

            int column = (int)(position.X / (float)tileMap.TileSize());
            int row = (int)(position.Y / (float)tileMap.TileSize());
            foreach (global::Game.TileLayout layout in tileMap.GetLayouts())
            {
                if (layout.Bounds.Contains(column, row))
                {
                    return layout.Index;
                }
            }

            return -1;
        }

        /// <summary>
        /// With queued spawns, a cell is occupied if it is one of the four reserved points of any
        /// layout. In placement mode, the four map markers count instead. Otherwise nothing counts
        /// as occupied.
        /// </summary>
        internal bool IsOccupied(Point cell)
        {
            if (this.HasQueuedSpawns())
            {
                foreach (global::Game.TileLayout layout in tileMap.GetLayouts())
                {
                    if (cell == layout.Origin || cell == layout.Size || cell == layout.Anchor || cell == layout.Padding)
                    {
                        return true;
                    }
                }

                return false;
            }

            if (!this.CanPlaceUnits())
            {
                return false;
            }

            if (cell != tileMap.MarkerA() && cell != tileMap.MarkerB() && cell != tileMap.MarkerC())
            {
                return cell == tileMap.MarkerD();
            }

            return true;
        }

        /// <summary>
        /// True only when at least one layout has an active boss owner and none of those layouts
        /// still has a boss-side building at layout.Size. The loop returns false on the first
        /// standing building. UpdateWaves uses this as a second way to end a wave.
        /// </summary>
        private bool HasTargetsInRange()
        {
            if (!this.HasQueuedSpawns() || bossTrigger == null)
            {
                return false;
            }

            bool found = false;
            foreach (global::Game.TileLayout layout in tileMap.GetLayouts())
            {
                int owner = this.GetIndexOf(layout);
                if (owner == -2147483648)
                {
                    continue;
                }

                if (!bossTrigger.IsActive(owner))
                {
                    continue;
                }

                found = true;
                if (this.FindBuilding(layout.Size, Localization.LocalizedText.BuildingKind(), true) != null)
                {
                    return false;
                }
            }

            return found;
        }

        /// <summary>
        /// Hosts and single-player only. In each layout, a building at Origin and a guard at Anchor
        /// are placed or levelled for the local player, whose id is 1 when Player is null. Layouts
        /// with an active boss owner also get a boss building at Size and a guard at Padding.
        /// </summary>
        internal void UpdateRanges(int level)
        {
            if (!HasQueuedSpawns())
            {
                return;
            }

            if (ActiveBattle != null && !ActiveBattle.IsHost)
            {
                return;
            }

            int playerId = Player?.GetId() ?? 1;
            foreach (global::Game.TileLayout layout in tileMap.GetLayouts())
            {
                this.RefreshTile(layout.Origin, Localization.LocalizedText.BuildingKind(), playerId, level);
                this.RefreshTile(layout.Anchor, Localization.LocalizedText.GuardKind(), playerId, level);
                int owner = this.GetIndexOf(layout);
                // This sentinel check also guards the bossTrigger use below, because GetIndexOf
                // returns int.MinValue when bossTrigger is null.
                if (owner == -2147483648)
                {
                    continue;
                }

                if (!bossTrigger.IsActive(owner))
                {
                    continue;
                }

                this.RefreshTile(layout.Size, Localization.LocalizedText.BuildingKind(), owner, level);
                this.RefreshTile(layout.Padding, Localization.LocalizedText.GuardKind(), owner, level);
            }
        }

        /// <summary>
        /// An occupied cell is only levelled, and only when its unit is alive and has the same kind
        /// and owner; otherwise it is left as it is. An empty cell gets a newly placed unit. A new
        /// guard then takes the state stored by RememberUpgrade for that cell, and the entry is
        /// removed so it is restored once. The host also sends each restored item to peers.
        /// </summary>
        private void RefreshTile(Point cell, string kind, int owner, int level)
        {
            GameContext unit;
            if (Cells.TryGetValue(cell, out unit) && unit != null)
            {
                if (unit.IsAlive() && unit.Kind == kind && unit.Owner == owner)
                {
                    this.SetLevel(unit, level);
                }

                return;
            }

            if (!this.TryPlaceUnit(cell, kind, owner, true, out GameContext placed, false))
            {
                return;
            }

            this.SetLevel(placed, level);
            GameContext.TileState state;
            if (kind == Localization.LocalizedText.GuardKind() && lootByCell.TryGetValue(cell, out state))
            {
                placed.Restore(state);
                lootByCell.Remove(cell);
                if (ActiveBattle != null && ActiveBattle.IsHost && state.Items != null)
                {
                    foreach (global::Loot.Item item in state.Items)
                    {
                        ActiveBattle.SendLoot(cell, item.GetId(), item);
                    }
                }
            }
        }

        /// <summary>
        /// baseCost × 1.1^(level−1), with level clamped to 1..300 and the result capped at a fixed
        /// ceiling before the cast to long. Example with 750: level 1 gives 750, level 2 gives 825,
        /// and level 3 gives 907.5, truncated to 907.
        /// </summary>
        private static long ScaleCost(long baseCost, int level)
        {
            double factor = Math.Pow(1.1, Math.Clamp(level, 1, 300) - 1);
            return (long)Math.Min((double)baseCost * factor, (double)2.305843009213694E+18);
        }

        /// <summary>
        /// 10 + n(n+1)/2 − 1, with n clamped to 1..1000000 and computed in long so the product
        /// cannot overflow int. Levels 1, 2 and 3 give 10, 12 and 15.
        /// </summary>
        private static long CumulativeCost(int level)
        {
            long clamped = Math.Clamp(level, 1, 1000000);
            return (long)10 + clamped * (clamped + (long)1) / (long)2 - (long)1;
        }

        /// <summary>
        /// Applies the difference between the current and the target level, both raised to at least
        /// 1, so a lower target gives negative differences. In endless mode, ApplyLevelUpgrade does
        /// the work. Otherwise a guard grows its power by the CumulativeCost difference and its
        /// investment by the ScaleCost(750) difference: from level 1 to 3, that is power +5 and
        /// investment 907−750=157. A building gets only the ScaleCost(2000) difference, and any
        /// other kind only gets its new UpgradeLevel.
        /// </summary>
        private static void ApplyLevel(GameContext unit, int level)
        {
            level = Math.Max(1, level);
            int current = Math.Max(1, unit.UpgradeLevel);
            if (Instance() != null && Instance().IsEndlessMode())
            {
                ApplyLevelUpgrade(unit, level, current);
                unit.UpgradeLevel = level;
                return;
            }

            if (unit.Kind == Localization.LocalizedText.GuardKind())
            {
                unit.SetPower(global::Game.EnemySpawner.Grow(unit.GetPower(), CumulativeCost(level) - CumulativeCost(current)));
                unit.AddInvestment(ScaleCost(750L, level) - ScaleCost(750L, current));
            }
            else if (unit.Kind == Localization.LocalizedText.BuildingKind())
            {
                unit.AddInvestment(ScaleCost(2000L, level) - ScaleCost(2000L, current));
            }

            unit.UpgradeLevel = level;
        }

        /// <summary>
        /// Does nothing when the effective levels already match. Only the host sends the change to
        /// peers, so clients apply levels through SetLevelAt without sending them back.
        /// </summary>
        private void SetLevel(GameContext unit, int level)
        {
            if (Math.Max(1, level) == Math.Max(1, unit.UpgradeLevel))
            {
                return;
            }

            ApplyLevel(unit, level);
            if (ActiveBattle != null && ActiveBattle.IsHost)
            {
                ActiveBattle.SendLevel(unit.GetCell(), level);
            }
        }

        /// <summary>
        /// Only living guards and buildings are levelled here, and nothing is sent. With equal
        /// levels, outside endless mode, every difference is zero, so only UpgradeLevel is written.
        /// </summary>
        internal void SetLevelAt(Point cell, int level)
        {
            GameContext unit;
            if (Cells.TryGetValue(cell, out unit) && unit != null && unit.IsAlive())
            {
                if (unit.Kind != Localization.LocalizedText.GuardKind())
                {
                    if (unit.Kind != Localization.LocalizedText.BuildingKind())
                    {
                        return;
                    }
                }

                ApplyLevel(unit, level);
            }
        }

        /// <summary>
        /// Stores a dying guard's state in lootByCell, together with its cumulative power and
        /// scaled investment, so RefreshTile can restore it when a guard is placed on that cell
        /// again. Skipped on non-host clients and when no spawns are queued.
        /// </summary>
        private void RememberUpgrade(GameContext unit, Point cell)
        {
            if (!HasQueuedSpawns() || unit == null || unit.Kind != Localization.LocalizedText.GuardKind())
            {
                return;
            }

            if (ActiveBattle != null && !ActiveBattle.IsHost)
            {
                return;
            }

            int level = Math.Max(1, unit.UpgradeLevel);
            lootByCell[cell] = unit.CaptureState(CumulativeCost(level), ScaleCost(750L, level));
        }

        /// <summary>
        /// Each active target adds a bonus of AuraStrength clamped to 1..5 to the power of every
        /// other living unit with the same owner whose world centre lies within the target's range.
        /// For example, AuraStrength 0 gives 1 and 9 gives 5. The power is added on every call, so
        /// repeated calls and overlapping sources add up.
        /// </summary>
        private void MergeNeighbourLevels()
        {
            List<GameContext> sources = (from unit in this.Cells.Values where ItemSorting.instance.IsActiveTarget(unit) select unit).ToList<GameContext>();
            if (sources.Count == 0)
            {
                return;
            }

            foreach (GameContext source in sources)
            {
                int bonus = Math.Clamp(source.AuraStrength, 1, 5);
                Vector2 center = source.GetWorldCenter();
                foreach (GameContext neighbour in this.Cells.Values)
                {
                    if (neighbour != null && neighbour.IsAlive() && neighbour != source && neighbour.Owner == source.Owner && Vector2.Distance(center, neighbour.GetWorldCenter()) <= (float)source.GetRange())
                    {
                        neighbour.SetPower(neighbour.GetPower() + bonus);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the Affinity values that pass IsNonZeroKind and orders them by NextRandomIndex.
        /// OrderBy computes each key once per element. Resets selectedIndex to the start of the new
        /// list.
        /// </summary>
        private void LoadEnemyKinds()
        {
            Array values = Enum.GetValues(typeof(global::Game.Affinity));
            this.Effects = (from kind in values.Cast<global::Game.Affinity>()
                            where ItemSorting.instance.IsNonZeroKind(kind)
                            orderby this.NextRandomIndex(kind)
                            select kind).ToList<global::Game.Affinity>();
            this.selectedIndex = 0;
        }

        /// <summary>
        /// Moves the wave cycle forward each frame. While IsEndless is set, bossTimer counts down
        /// and the next wave starts at zero. While it is clear, the wave ends once ComboCount
        /// reaches MinCombo or HasTargetsInRange is true. ControlsLocked then waits for the enemies
        /// to be gone before the stage advances and a new countdown starts. Clients in a battle
        /// only run the countdown and reset unit stats; they never advance the stage.
        /// </summary>
        private void UpdateWaves(GameTime gameTime)
        {
            // Runs only with no screen open or on the loading screen, and not while isBusy.
            if (!this.HasNoScreen() && !this.IsLoadingScreen())
            {
                return;
            }

            if (this.isBusy)
            {
                return;
            }

            bool isClient = this.IsLoadingScreen() && this.ActiveBattle != null && !this.ActiveBattle.IsHost;
            if (this.Cells == null)
            {
                return;
            }

            // On every stage divisible by 5, stage 0 included, the offer panel is rolled once.
            // hasRolledItems blocks another roll until the next stage advance. IsEnemyAlive marks
            // the panel as pending.
            if (!isClient && this.extraPanelOne != null && !this.extraPanelOne.IsOpen() && !this.hasRolledItems && this.currentStage % 5 == 0)
            {
                this.hasRolledItems = true;
                this.IsEnemyAlive = true;
                List<global::Buffers.Offer> offers = this.IsWorldReady() ? this.extraPanelOne.RollRunOffers() : this.extraPanelOne.RollOffers();
                this.extraPanelOne.Show(offers);
            }

            // Once a screen is present with the pending flag set, the flag is cleared and a
            // closing message is logged. While the flag is set and no screen is present, the rest
            // of the update waits.
            if (this.IsEnemyAlive && !this.HasNoScreen())
            {
                this.IsEnemyAlive = false;
                this.Messages.Add(Localization.LocalizedText.OffersClosedMessage());
                this.LogTimes.Add(0f);
            }

            if (this.IsEnemyAlive && this.HasNoScreen())
            {
                return;
            }

            // IsBattleOpen requires a screen in world mode. Otherwise it needs a living core,
            // owned by any non-negative owner on the loading screen or by the local player
            // elsewhere. Without one, the update stops here.
            if (this.IsWorldReady())
            {
                if (this.GetScreen() == null)
                {
                    this.IsBattleOpen = false;
                    return;
                }

                this.IsBattleOpen = true;
            }
            else
            {
                bool coreFound = false;
                if (this.IsLoadingScreen())
                {
                    foreach (GameContext unit in this.Cells.Values)
                    {
                        if (unit.Kind == Localization.LocalizedText.CoreKind() && unit.IsAlive() && unit.Owner >= 0)
                        {
                            coreFound = true;
                            break;
                        }
                    }
                }
                else
                {
                    int playerId = this.Player.GetId();
                    foreach (GameContext unit in this.Cells.Values)
                    {
                        if (unit.Kind == Localization.LocalizedText.CoreKind() && unit.IsAlive() && unit.Owner == playerId)
                        {
                            coreFound = true;
                            break;
                        }
                    }
                }

                if (!coreFound)
                {
                    this.IsBattleOpen = false;
                    return;
                }

                this.IsBattleOpen = true;
            }

            // A playing Animator pauses the countdown.
            if (this.IsEndless && this.Animator != null && this.Animator.IsPlaying())
            {
                return;
            }

            // CanSpawn2 is set at wave end when auto-start is off. It holds the countdown only
            // while no screen is present; in any other case it is cleared and the update
            // continues.
            if (this.CanSpawn2)
            {
                if (this.HasNoScreen() && this.IsEndless)
                {
                    return;
                }

                this.CanSpawn2 = false;
            }

            if (this.IsEndless)
            {
                // The countdown sound plays once, at 4 s or less. isBossPaused stops it from
                // repeating and is cleared when the wave starts.
                this.bossTimer -= gameTime.ElapsedGameTime.TotalSeconds;
                if (this.bossTimer <= 4d && !this.isBossPaused)
                {
                    this.isBossPaused = true;
                    SoundPlayer.Play(this.Hud.CountdownSound(), 1f, null, null, 5000f);
                }

                if (this.bossTimer <= 0d)
                {
                    // In world mode from stage 2, the wave cannot start until the Compass has
                    // resolved the stage. The timer is held at 0, and the chat box is opened for
                    // the stage (or HandleTileSelect runs) unless an open, unfocused chat, a busy
                    // pool or a pending compass blocks it. Every branch returns, so this is
                    // retried each frame.
                    bool waitForCompass = this.IsWorldReady() && this.Compass != null && this.currentStage >= 2 && !this.Compass.IsResolved(this.currentStage);
                    if (waitForCompass)
                    {
                        this.bossTimer = 0d;
                        bool blocked = false;
                        if (this.ChatBox != null)
                        {
                            if (this.ChatBox.IsOpen())
                            {
                                blocked = !this.ChatBox.IsFocused();
                            }
                        }

                        if (!blocked)
                        {
                            if (ObjectPool.IsBusy())
                            {
                                blocked = true;
                            }
                            else
                            {
                                blocked = this.Compass.IsPending();
                            }
                        }

                        if (!blocked)
                        {
                            if (this.ChatBox != null)
                            {
                                this.ChatBox.OpenFor(this.currentStage);
                                return;
                            }

                            this.HandleTileSelect(this.currentStage);
                        }

                        return;
                    }

                    if (this.Compass?.IsPending() ?? false)
                    {
                        this.bossTimer = 0d;
                        return;
                    }

                    // Per-wave damage, gold and kill stats are zeroed for every unit, on clients
                    // too.
                    foreach (GameContext unit in this.Cells.Values)
                    {
                        unit.DamageDealt = (long)0;
                        unit.DamageTaken = (long)0;
                        unit.GoldEarned = (long)0;
                        unit.ResetWaveStats();
                        unit.KillCount = 0;
                    }

                    // The host or a single player starts the wave, adds ComboCount to MaxCombo and
                    // resets it. ProcessWaveAsync is started but not awaited.
                    if (!isClient)
                    {
                        this.AdvanceWave(this.currentStage);
                        this.CanSpawn = true;
                        this.MaxCombo += this.ComboCount;
                        this.ComboCount = 0;
                        this.ProcessWaveAsync(false);
                    }

                    this.IsEndless = false;
                    this.isBossPaused = false;
                }
            }
            else if (!isClient)
            {
                if (!this.ControlsLocked)
                {
                    // A wave-end condition can only be flagged when not in world mode, or when not
                    // charging, or when blocking.
                    if ((!this.IsWorldReady() || !this.IsCharging || this.IsBlocking) && (this.ComboCount >= this.MinCombo || this.HasTargetsInRange()))
                    {
                        this.ControlsLocked = true;
                        this.cooldownTimer = 0f;
                        this.Messages.Add(Localization.LocalizedText.WaveEndingMessage());
                        this.LogTimes.Add(0f);
                    }
                }
                else
                {
                    // cooldownTimer counts the time since the wave end was flagged. Outside world
                    // mode, after 120 s the remaining enemies are cleared so the stage can
                    // advance.
                    this.cooldownTimer = this.cooldownTimer + (float)gameTime.ElapsedGameTime.TotalSeconds;
                    bool advance = this.Enemies == null || !this.Enemies.HasAlive();
                    if (!advance && this.cooldownTimer >= 120f && !this.IsWorldReady())
                    {
                        this.Enemies?.Clear();
                        advance = true;
                    }

                    if (advance)
                    {
                        int finishedStage = this.currentStage;
                        int reward = 1000;
                        // The reward is fixed at 1000 gold. With a level set, finishing stage 300
                        // or higher ends the run instead of advancing.
                        if (this.HasLevel() && finishedStage >= 300)
                        {
                            this.ExpireRun();
                        }
                        else
                        {
                            // A repeat, in world mode with SkipNextTick set, keeps the same stage.
                            // It skips the trial start, the milestone animation and all rewards,
                            // and logs a repeat message instead.
                            bool repeat = this.IsWorldReady() && this.SkipNextTick;
                            if (!repeat)
                            {
                                this.currentStage++;
                            }

                            if (this.IsWorldReady() && !repeat)
                            {
                                TrialManager.OnWaveStart(finishedStage);
                            }

                            if (!repeat && this.IsWorldReady() && global::Boss.Bounds.IsMilestone(finishedStage))
                            {
                                this.Animator?.Play();
                            }

                            this.IsEndless = true;
                            this.CanSpawn2 = !EvvaBex.Settings.SettingsManager.Current.AutoStartWaves;
                            this.ControlsLocked = false;
                            // The countdown lasts 15 s in world mode and 10 s otherwise. Spawning
                            // stays off until it ends.
                            this.bossTimer = this.IsWorldReady() ? 15 : 10;
                            this.CanSpawn = false;
                            this.hasRolledItems = false;
                            this.TickRitual();
                            this.ResetTimedBoosts();
                            if (this.IsWorldReady())
                            {
                                Achievements.Reset();
                                ImplosionEffects.Clear();
                                TrapSystem.Clear();
                                global::Game.ResetHelper.Reset();
                                BossAttacks.Reset();
                                bool lateTutorial = this.IsTutorialRunning() && finishedStage >= 30;
                                // The dialog, with ResetState2 as its callback, is skipped for
                                // repeats, for stages divisible by 5 (where offers roll) and for
                                // late tutorial stages. In those cases ResetState2 runs directly.
                                if (!repeat && !lateTutorial && this.currentStage % 5 != 0 && this.DialogBox != null)
                                {
                                    this.DialogBox.Show(this.currentStage, 1, new Action(ResetState2), false);
                                }
                                else
                                {
                                    ResetState2();
                                }
                            }

                            this.effects2?.Clear();
                            if (!repeat)
                            {
                                // In world mode the hero may change the reward. For example, if it
                                // returns 1200, the message shows 1200 with a bonus of 200.
                                int earned = this.IsWorldReady() && this.Hero != null ? this.Hero.ApplyGoldBonus(reward) : reward;
                                this.Player.Gold += earned;
                                this.Messages.Add(earned == reward ? Localization.LocalizedText.GoldRewardPrefix() + reward + Localization.LocalizedText.GoldRewardSuffix() : Localization.LocalizedText.GoldRewardPrefix() + earned + Localization.LocalizedText.GoldBonusPrefix() + (earned - reward) + Localization.LocalizedText.GoldBonusSuffix());
                                this.LogTimes.Add(0f);
                                this.Hero?.OnWaveCleared();
                                // Every cleared stage above 0 also gives 5 gems.
                                if (finishedStage > 0 && (this.HasNoScreen() || this.IsLoadingScreen()))
                                {
                                    this.Player.Gems += 5;
                                    this.Messages.Add(Localization.LocalizedText.GemRewardMessage());
                                    this.LogTimes.Add(0f);
                                }
                            }
                            else
                            {
                                this.Messages.Add(Localization.LocalizedText.WaveRepeatPrefix() + finishedStage + Localization.LocalizedText.WaveRepeatSuffix());
                                this.LogTimes.Add(0f);
                            }

                            if (this.IsLoadingScreen() && this.ActiveBattle != null && this.ActiveBattle.IsHost)
                            {
                                this.ActiveBattle.SendWaveAdvanced(finishedStage, this.currentStage, reward);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On the loading screen with a battle, only the host may start, and only with CanSpawn
        /// set. Any other host may always start. Without a battle, CanSpawn decides, and any other
        /// non-host gets false.
        /// </summary>
        private bool CanStartWave()
        {
            if (this.IsLoadingScreen() && this.ActiveBattle != null)
            {
                return this.ActiveBattle.IsHost && this.CanSpawn;
            }

            if (this.ActiveBattle != null && this.ActiveBattle.IsHost)
            {
                return true;
            }

            return (this.ActiveBattle == null || this.ActiveBattle != null && this.ActiveBattle.IsHost) && this.CanSpawn;
        }

        /// <summary>
        /// Creates a projectile with fixed speed parameters and the given damage and adds it to the
        /// player's list, so Player must be non-null.
        /// </summary>
        public void SpawnProjectile(Vector2 origin, Vector2 target, long damage)
        {
            global::Game.Projectile projectile = new global::Game.Projectile(origin, target, 1100f, 5500f, damage, this.pixelTexture2.ProjectileTexture(), null);
            this.Player.Projectiles.Add(projectile);
        }

        /// <summary>
        /// True when the unit or the map data is missing. False when the truncated tile lies
        /// outside the grid. Otherwise true only for Path tiles. DrawWorld and DrawTile use this to
        /// decide which units to draw.
        /// </summary>
        private bool IsOnPath(GameContext unit)
        {
            if (unit == null || this.tileMap == null || this.tileMap.Tiles == null)
            {
                return true;
            }

            int column = (int)(unit.Position.X / (float)this.tileMap.TileSize());
            int row = (int)(unit.Position.Y / (float)this.tileMap.TileSize());
            if (column < 0 || row < 0 || column >= this.tileMap.Tiles.GetLength(0) || row >= this.tileMap.Tiles.GetLength(1))
            {
                return false;
            }

            return this.tileMap.Tiles[column, row] == global::Game.Tile.Path;
        }

        /// <summary>
        /// Draws in this order: cells around the target, move-target highlights, tile timers, the
        /// lower overlay, enemies, and units (depth-sorted and interleaved with map layers in
        /// isometric view). Then the upper overlay, the remaining map layers and unit overlays
        /// follow. Dead cells are removed only after every loop, because removing from Cells while
        /// it is being enumerated throws.
        /// </summary>
        public void DrawWorld()
        {
            // cellOrder is reused each frame as the list of dead cells that DrawTile fills.
            List<Point> removed = this.cellOrder;
            removed.Clear();
            this.nearbyBuffer.Clear();
            if (this.Target() != null && this.Target().IsAlive() && !this.Target().IsHidden)
            {
                Point center = this.Target().GetCell();
                TimeSpan elapsed = this.Elapsed();
                // The pulse swings between 0.7 and 1.0 over about 2.1 s.
                float pulse = (float)(Math.Sin((double)((float)elapsed.TotalSeconds * 3f)) * 0.15 + 0.85);
                for (int i = 0; i < this.neighborOffsets.Length; i++)
                {
                    Point offset = this.neighborOffsets[i];
                    Point cell = new Point(center.X + offset.X, center.Y + offset.Y);
                    if (cell.X >= 0 && cell.Y >= 0 && cell.X < this.tileMap.Width() && cell.Y < this.tileMap.Height())
                    {
                        GameContext neighbour;
                        // Neighbours with an element get a tint in that element's colour; other
                        // in-bounds cells get a faint white fill.
                        if (this.Cells.TryGetValue(cell, out neighbour) && neighbour.IsAlive() && neighbour.GetElement() != default)
                        {
                            Color tint = ElementColors.ForElement(neighbour.GetElement());
                            if (global::Game.Camera.IsIsometric)
                            {
                                global::Game.Camera.FillTile(this.spriteBatch, this.pixelTexture2.TileTexture(), cell.X, cell.Y, tint * (0.35f * pulse));
                            }
                            else
                            {
                                Rectangle area = new Rectangle(cell.X * this.tileMap.TileSize(), cell.Y * this.tileMap.TileSize(), this.tileMap.TileSize(), this.tileMap.TileSize());
                                this.spriteBatch.Draw(this.pixelTexture2.Pixel(), area, tint * (0.25f * pulse));
                                // A 3-pixel border is drawn on each edge at a stronger alpha than
                                // the fill.
                                int border = 3;
                                this.spriteBatch.Draw(this.pixelTexture2.Pixel(), new Rectangle(area.X, area.Y, area.Width, border), tint * (0.6f * pulse));
                                this.spriteBatch.Draw(this.pixelTexture2.Pixel(), new Rectangle(area.X, area.Bottom - border, area.Width, border), tint * (0.6f * pulse));
                                this.spriteBatch.Draw(this.pixelTexture2.Pixel(), new Rectangle(area.X, area.Y, border, area.Height), tint * (0.6f * pulse));
                                this.spriteBatch.Draw(this.pixelTexture2.Pixel(), new Rectangle(area.Right - border, area.Y, border, area.Height), tint * (0.6f * pulse));
                            }
                        }
                        else if (global::Game.Camera.IsIsometric)
                        {
                            global::Game.Camera.FillTile(this.spriteBatch, this.pixelTexture2.TileTexture(), cell.X, cell.Y, Color.White * (0.1f * pulse));
                        }
                        else
                        {
                            Rectangle area = new Rectangle(cell.X * this.tileMap.TileSize(), cell.Y * this.tileMap.TileSize(), this.tileMap.TileSize(), this.tileMap.TileSize());
                            this.spriteBatch.Draw(this.pixelTexture2.Pixel(), area, Color.White * (0.08f * pulse));
                        }
                    }
                }
            }

            if (global::Game.Camera.IsIsometric && this.Target() != null && this.Target().IsAlive() && !this.Target().IsHidden)
            {
                global::Game.Camera.HighlightAt(this.spriteBatch, this.pixelTexture2.TileTexture(), this.Target().Position.X, this.Target().Position.Y, Color.LimeGreen * 0.6f);
            }

            if (this.dragStart2.HasValue && this.Player != null)
            {
                TimeSpan elapsed = this.Elapsed();
                // glow runs from 0 to 1, so the gold alpha runs from 0.35 to 0.65.
                float glow = (float)(Math.Sin((double)((float)elapsed.TotalSeconds * 4f)) * 0.5 + 0.5);
                Color highlight = Color.Gold * (0.35f + 0.3f * glow);
                foreach (GameContext unit in this.Cells.Values)
                {
                    if (unit == null || !unit.IsAlive() || unit.Owner != this.Player.GetId() || !unit.MoveTarget.HasValue)
                    {
                        continue;
                    }

                    // Only units whose move target falls in the dragged cell are highlighted.
                    if (new Point((int)(unit.MoveTarget.Value.X / (float)this.tileMap.TileSize()), (int)(unit.MoveTarget.Value.Y / (float)this.tileMap.TileSize())) != this.dragStart2.Value)
                    {
                        continue;
                    }

                    if (global::Game.Camera.IsIsometric)
                    {
                        global::Game.Camera.HighlightAt(this.spriteBatch, this.pixelTexture2.TileTexture(), unit.Position.X, unit.Position.Y, highlight);
                    }
                    else
                    {
                        this.spriteBatch.Draw(this.pixelTexture2.Pixel(), new Rectangle((int)unit.Position.X, (int)unit.Position.Y, this.tileMap.TileSize(), this.tileMap.TileSize()), highlight);
                    }
                }
            }

            this.DrawTileTimers(this.spriteBatch);
            if (!global::Game.Camera.IsIsometric)
            {
                Overlay.DrawBelow(this.spriteBatch);
            }

            if (this.Enemies != null)
            {
                this.Enemies.Draw(this.spriteBatch);
            }

            bool isometric = global::Game.Camera.IsIsometric && this.tileMap != null;
            // drawnDepth tracks how far the map layers have been drawn. DrawTile draws the layers
            // up to each unit's depth, and the rest are drawn after the units.
            float drawnDepth = float.NegativeInfinity;
            if (isometric)
            {
                this.Reactions.Clear();
                float inverseTile = 1f / (float)this.tileMap.TileSize();
                int rank = 0;
                foreach (KeyValuePair<Point, GameContext> entry in this.Cells)
                {
                    if (entry.Value == null)
                    {
                        continue;
                    }

                    // The score is the isometric depth (X+Y)/TileSize. Rank records the
                    // enumeration order alongside it for entryComparer.
                    this.Reactions.Add(new MainGame.ScoredEntry
                    {
                        Score = ((entry.Value.Position.X + entry.Value.Position.Y) * inverseTile),
                        Rank = rank++,
                        Entry = entry
                    });
                }

                this.Reactions.Sort(this.entryComparer);
                this.sortedCells.Clear();
                foreach (MainGame.ScoredEntry scored in this.Reactions)
                {
                    this.sortedCells.Add(scored.Entry);
                }
            }

            if (isometric)
            {
                foreach (KeyValuePair<Point, GameContext> entry in this.sortedCells)
                {
                    this.DrawTile(entry, true, removed, ref drawnDepth);
                }
            }
            else
            {
                foreach (KeyValuePair<Point, GameContext> entry in this.Cells)
                {
                    this.DrawTile(entry, false, removed, ref drawnDepth);
                }
            }

            if (!global::Game.Camera.IsIsometric)
            {
                Overlay.DrawAbove(this.spriteBatch);
            }

            if (isometric)
            {
                this.tileMap.DrawLayerRange(this.spriteBatch, drawnDepth, float.PositiveInfinity);
                drawnDepth = float.PositiveInfinity;
            }

            // If attackRange is 0 or less at this point, it is set back to 0.85 after the overlays
            // are drawn.
            bool resetTimer = (this.attackRange <= 0f);
            foreach (GameContext unit in this.Cells.Values)
            {
                if (unit.IsAlive())
                {
                    if (this.IsOnPath(unit) || unit.IsAlwaysVisible())
                    {
                        unit.DrawOverlay(this.spriteBatch);
                    }
                }
            }

            if (resetTimer)
            {
                this.attackRange = 0.85f;
            }

            // Dead cells are removed only now, and any active battle is told about each removal.
            foreach (Point cell in removed)
            {
                if (Instance().ActiveBattle != null)
                {
                    Instance().ActiveBattle.SendRemoval(cell);
                }

                this.Cells.Remove(cell);
            }
        }

        /// <summary>
        /// Handles dead and living cells differently. A dead unit notifies the trigger, keeps guard
        /// state and is passed to HandleUnitArrived. Then it is queued for removal, and any chest
        /// loot is moved into the inventory. A living unit off the path is skipped. In isometric
        /// view it is added to nearbyBuffer after the map layers up to its depth are drawn;
        /// otherwise DrawSelection draws it.
        /// </summary>
        private void DrawTile(KeyValuePair<Point, GameContext> entry, bool isometric, List<Point> removed, ref float drawnDepth)
        {
            if (!entry.Value.IsAlive())
            {
                this.bossTrigger?.OnUnitRemoved(entry.Value, entry.Key);
                this.RememberUpgrade(entry.Value, entry.Key);
                this.HandleUnitArrived(entry.Value, entry.Key);
                // Loot is moved only from the local player's chests, until the inventory holds 50
                // items. For example, with 48 items and a chest of 5, 2 are taken and 3 are left.
                // The loot list is cleared afterwards, so leftover items appear only in the
                // message.
                if (entry.Value.Kind == Localization.LocalizedText.ChestKind() && entry.Value.Owner == this.Player.GetId() && entry.Value.Loot.Count > 0)
                {
                    int taken = 0;
                    foreach (global::Loot.Item item in entry.Value.Loot)
                    {
                        if (this.Player.Inventory().Count >= 50)
                        {
                            break;
                        }

                        this.Player.Inventory().Add((global::Gameplay.Ui.Item)item);
                        taken++;
                    }

                    int left = entry.Value.Loot.Count - taken;
                    entry.Value.Loot.Clear();
                    this.Synchronizer?.MarkDirty();
                    this.Messages.Add(left <= 0 ? Localization.LocalizedText.LootPrefix() + entry.Value.Name + Localization.LocalizedText.LootCountSeparator() + taken + Localization.LocalizedText.LootSuffix() : Localization.LocalizedText.LootPrefix() + entry.Value.Name + Localization.LocalizedText.LootCountSeparator() + taken + Localization.LocalizedText.LootOverflowSeparator() + left + Localization.LocalizedText.LootOverflowSuffix());
                    this.LogTimes.Add(0f);
                }

                MenuRenderer.Remove(entry.Value);
                removed.Add(entry.Key);
                if (entry.Value.Kind == Localization.LocalizedText.BeaconKind())
                {
                    entry.Value.DeathFade = 1f;
                }

                // Losing the local player's own core switches the mode and starts the mode change.
                if (entry.Value.Kind == Localization.LocalizedText.CoreKind() && entry.Value.Owner == this.Player.GetId())
                {
                    this.Mode = GameState.Gameplay2;
                    this.SwitchModeAsync(false);
                    this.TryRefresh(this.isBusy);
                }

                return;
            }

            if (!this.IsOnPath(entry.Value))
            {
                return;
            }

            if (isometric)
            {
                float depth = (entry.Value.Position.X + entry.Value.Position.Y) / (float)this.tileMap.TileSize();
                if (depth > drawnDepth)
                {
                    this.tileMap.DrawLayerRange(this.spriteBatch, drawnDepth, depth);
                    drawnDepth = depth;
                }

                this.nearbyBuffer.Add(entry.Value);
                return;
            }

            this.DrawSelection(entry.Value);
        }
    }
}
