/*
 * Runs the round lifecycle of a match and the rewards and modifiers that hang off it. A lobby
 * phase lets each player pick team 0 or 1 (keyMap) while a host-driven countdown, held in aimAngle
 * with any negative value meaning "not running", leads to EndRound, which sets IsDefending. In
 * that defending phase players toggle ready locks (flagMap), and once every player is locked
 * CompleteLevel sets Active and starts the session clock. On the host, changes are applied and
 * then broadcast through ActiveBattle; clients write their own choice locally and send it on. Tile
 * marks keep absolute expiry times for the overlay, upgrades are a per-player bitmask, and
 * ApplyTurnEffects pays out every active modifier flag before ResetModifiers clears them all.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex.Interfaces;
using f;
using Game.Ui;
using Gameplay.Ui;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{
    #region Target Marks (client-side VFX)
    // point key -> expiry time (seconds, live game time)
    private void MarkTileWithLabel(Point tile, string kind, string label)
    {
        // An open mark is recorded once in openCells; marking the same tile again returns with no
        // message. Any other kind starts a 60-second timer instead.
        if (kind == LocalizedText.OpenMarkKind())
        {
            if (!openCells.Add(tile))
                return;
            Messages.Add(LocalizedText.MarkPrefix() + label + LocalizedText.MarkOpenedSuffix());
            LogTimes.Add(0f);
            return;
        }

        // The expiry is stored as an absolute time so DrawTileTimers can work out the remaining
        // time each frame. Marking the same tile again replaces its expiry and restarts the full
        // 60 seconds.
        damageByCell[tile] = Elapsed().TotalSeconds + 60.0;
        ActiveBattle?.SendTileTimer(tile, 60f);
        Messages.Add(LocalizedText.MarkPrefix() + label + LocalizedText.MarkTimerMiddle() + 60 + LocalizedText.MarkTimerSuffix());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Draws a pulsing tint and a countdown over each mark that has not yet expired. Expired
    /// entries are only skipped here and stay in damageByCell until removed elsewhere.
    /// </summary>
    private void DrawTileTimers(SpriteBatch spriteBatch)
    {
        if (!CanPlaceUnits() || damageByCell.Count == 0 || tileMap == null)
            return;
        double now = Elapsed().TotalSeconds;
        // Maps the sine into 0..1, so the tint alpha below swings between 0.28 and 0.50 with a
        // period of about 1.57 seconds.
        float pulse = (float)(System.Math.Sin(now * 4.0) * 0.5 + 0.5);
        foreach (KeyValuePair<Point, double> item in damageByCell)
        {
            double remaining = item.Value - now;
            if (!(remaining <= 0.0))
            {
                var tile = item.Key;
                var tint = Color.OrangeRed * (0.28f + 0.22f * pulse);
                // In isometric view with SkipTileOverlay set, no tile is tinted, but the countdown
                // text below is still drawn.
                if (global::Game.Camera.IsIsometric && !global::Game.Camera.SkipTileOverlay)
                {
                    global::Game.Camera.DrawIsoTile(spriteBatch, Assets.IsoTileTexture(), tile.X, tile.Y, tint);
                }
                else if (!global::Game.Camera.IsIsometric)
                {
                    spriteBatch.Draw(Assets.PixelTexture(), new Rectangle(tile.X * tileMap.GetTileSize(), tile.Y * tileMap.GetTileSize(), tileMap.GetTileSize(), tileMap.GetTileSize()), tint);
                }
                Vector2 center = global::Game.Camera.TileToWorld(tile.X, tile.Y);
                // Ceiling keeps the display from reading 0 while time remains: 59.3 seconds shows
                // as 60 and 0.2 shows as 1.
                string text = (int)System.Math.Ceiling(remaining) + LocalizedText.SecondsSuffix();
                var textSize = Font.MeasureString(text) * 1.4f;
                Vector2 textPosition = new Vector2(center.X - textSize.X / 2f, center.Y - textSize.Y / 2f);
                // A black copy is drawn 2 pixels down and right first, so the white text drawn
                // over it has a drop shadow at the same 1.4 scale used for measuring.
                spriteBatch.DrawString(Font, text, textPosition + new Vector2(2f, 2f), Color.Black * 0.7f, 0f, Vector2.Zero, 1.4f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, text, textPosition, Color.White, 0f, Vector2.Zero, 1.4f, SpriteEffects.None, 0f);
                var labelSize = Font.MeasureString(LocalizedText.MarkLabel()) * 0.7f;
                // The smaller label is centred horizontally and placed 4 pixels above the
                // countdown text.
                Vector2 labelPosition = new Vector2(center.X - labelSize.X / 2f, textPosition.Y - labelSize.Y - 4f);
                spriteBatch.DrawString(Font, LocalizedText.MarkLabel(), labelPosition + Vector2.One, Color.Black * 0.7f, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, LocalizedText.MarkLabel(), labelPosition, Color.OrangeRed, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            }
        }
    }

    // Removes a single mark.
    private void ClearTileTimer(Point tile)
    {
        // Peers are told only when a mark was actually removed; a timer of 0 is how removal is
        // sent.
        if (damageByCell.Remove(tile))
            ActiveBattle?.SendTileTimer(tile, 0f);
    }

    /// <summary>
    /// Applies a timer received from a peer without sending it again. A value of zero or less
    /// removes the mark, and a positive one is measured from the local clock, so the peers' clocks
    /// do not have to agree.
    /// </summary>
    internal void SetTileTimer(Point tile, float seconds)
    {
        if (seconds <= 0f)
        {
            damageByCell.Remove(tile);
            return;
        }
        damageByCell[tile] = Elapsed().TotalSeconds + seconds;
    }
    #endregion

    internal bool IsPlayable()
        => CanPlaceUnits() && !IsDefending && tileMap != null && tileMap.HasTeams;

    /// <summary>
    /// A null profile counts as having no pending choice.
    /// </summary>
    internal bool IsAwaitingChoice()
        => isSuspended && (profile?.HasPendingChoice() ?? false);

    /// <summary>
    /// Picks the local player's team during the lobby phase. The choice is clamped to 0 or 1, so 5
    /// becomes 1 and -3 becomes 0. The host goes through SetToggleState, which enforces team
    /// capacity. A client writes the value locally before sending it, so its own view changes at
    /// once.
    /// </summary>
    internal void SetSelectedToggle(int choice)
    {
        if (!CanPlaceUnits() || IsDefending || Player == null)
            return;
        choice = System.Math.Clamp(choice, 0, 1);
        if (ActiveBattle.IsHost)
        {
            SetToggleState(Player.GetId(), choice);
            return;
        }
        keyMap[Player.GetId()] = choice;
        ActiveBattle.SendToggleState(Player.GetId(), choice);
    }

    /// <summary>
    /// Applies a team choice for any player. Like SetSelectedToggle, it only works before the round
    /// has ended.
    /// </summary>
    internal void SetToggleState(int playerId, int choice)
    {
        if (!CanPlaceUnits() || IsDefending)
            return;
        choice = System.Math.Clamp(choice, 0, 1);

        if (!HasRoomFor(choice, playerId))
        {
            // When the team is full the choice is not stored, but the lobby is still broadcast
            // below, so every peer gets the unchanged assignment back.
            Messages.Add(LocalizedText.TeamFullPrefix() + GetOwnerTag(choice) + LocalizedText.TeamFullMiddle() + 3 + LocalizedText.TeamFullSuffix());
            LogTimes.Add(0f);
            ActiveBattle.BroadcastLobby();
            return;
        }

        keyMap[playerId] = choice;
        ActiveBattle.BroadcastLobby();
    }

    /// <summary>
    /// Flips the local player's ready lock. This is allowed only after EndRound and before
    /// CompleteLevel.
    /// </summary>
    internal void ToggleSelectedLock()
    {
        if (!CanPlaceUnits() || !IsDefending || Active || Player == null)
            return;
        bool locked;
        // A player with no entry counts as unlocked, so the first toggle locks.
        locked = !(flagMap.TryGetValue(Player.GetId(), out var current) && current);
        // In endless mode only locking must pass ValidateRound; unlocking is always allowed.
        if (locked && IsEndlessMode() && !ValidateRound())
            return;

        if (ActiveBattle.IsHost)
        {
            ApplyLockState(Player.GetId(), locked);
            return;
        }
        flagMap[Player.GetId()] = locked;
        ActiveBattle.SendLockState(Player.GetId(), locked);
    }

    /// <summary>
    /// Records one player's lock and completes the level once every player id reported by
    /// ActiveBattle has a true entry. A player with no entry counts as not ready. An empty id list
    /// leaves allLocked true and completes at once.
    /// </summary>
    internal void ApplyLockState(int playerId, bool locked)
    {
        if (!CanPlaceUnits() || !IsDefending || Active)
            return;
        flagMap[playerId] = locked;
        bool allLocked = true;
        foreach (int id in ActiveBattle.GetPlayerIds())
        {
            if (!(flagMap.TryGetValue(id, out var ready) && ready))
            {
                allLocked = false;
                break;
            }
        }

        // CompleteLevel runs before the broadcast, so the lobby state that goes out already
        // reflects the started match.
        if (allLocked)
            CompleteLevel();
        ActiveBattle.BroadcastLobby();
    }

    /// <summary>
    /// Host-only. Gives a player joining the lobby a team if they have none and leaves existing
    /// choices alone.
    /// </summary>
    internal void EnsureSlotEnabled(int playerId)
    {
        if (!CanPlaceUnits() || IsDefending || ActiveBattle == null || !ActiveBattle.IsHost)
            return;
        if (Player != null && !keyMap.ContainsKey(Player.GetId()))
            keyMap[Player.GetId()] = GetOwnerSlot(Player.GetId());
        if (!keyMap.ContainsKey(playerId))
        {
            int zeroCount = 0;
            int oneCount = 0;
            foreach (int value in keyMap.Values)
            {
                if (value == 0)
                    zeroCount++;
                else
                    oneCount++;
            }
            // The newcomer joins the smaller team, and ties go to team 0. With values {0, 0, 1},
            // zeroCount 2 > oneCount 1 gives 1; with {0, 1}, they are equal and give 0. Any
            // non-zero value is counted as team 1.
            keyMap[playerId] = zeroCount > oneCount ? 1 : 0;
        }
        ActiveBattle.BroadcastLobby();
    }

    /// <summary>
    /// Starts a 5-second countdown on the host. A countdown that is already running (aimAngle &gt;=
    /// 0) is not restarted.
    /// </summary>
    internal void StartCountdown()
    {
        if (!CanPlaceUnits() || IsDefending || aimAngle >= 0f)
            return;
        if (ActiveBattle != null && !ActiveBattle.IsHost)
            return;
        aimAngle = 5f;
        ActiveBattle.BroadcastLobby();
        Messages.Add(LocalizedText.CountdownStarted());
        LogTimes.Add(0f);
    }

    internal void StopCountdown()
    {
        if (!CanPlaceUnits() || IsDefending || aimAngle < 0f)
            return;
        if (ActiveBattle != null && !ActiveBattle.IsHost)
            return;
        // -1 is the "not running" value that every countdown guard tests with < 0.
        aimAngle = -1f;
        ActiveBattle.BroadcastLobby();
        Messages.Add(LocalizedText.CountdownCancelled());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Advances the countdown by the frame time. Only the host ends the round when it reaches zero;
    /// other instances hold at zero and wait for the host's state. With no ActiveBattle the else
    /// path is taken, so the countdown stops at zero without ending the round.
    /// </summary>
    internal void TickCountdown(float elapsed)
    {
        if (!CanPlaceUnits() || IsDefending || aimAngle < 0f)
            return;
        aimAngle -= elapsed;
        if (ActiveBattle != null && ActiveBattle.IsHost)
        {
            // For example, 0.01 left minus a 0.016 frame gives -0.006, which triggers EndRound,
            // and EndRound resets aimAngle to -1.
            if (aimAngle <= 0f)
                EndRound();
            return;
        }

        if (aimAngle < 0f)
            aimAngle = 0f;
    }

    /// <summary>
    /// Moves from the lobby into the defending phase; the IsDefending guard makes repeated calls do
    /// nothing. The host closes the lobby and broadcasts the new phase.
    /// </summary>
    internal void EndRound()
    {
        if (IsDefending)
            return;
        IsDefending = true;
        aimAngle = -1f;
        if (ActiveBattle != null && ActiveBattle.IsHost)
        {
            ActiveBattle.CloseLobby();
            ActiveBattle.BroadcastLobby();
        }

        // Endless mode shows its wave message instead, and does not move the player to the team
        // base or log the round-ended message.
        if (IsEndlessMode())
        {
            ShowWaveStartMessage();
            return;
        }

        PositionTargetMarker();
        Messages.Add(LocalizedText.RoundEnded());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Replaces both lobby maps with the received entries, so a player missing from the list loses
    /// both their team and their lock. Only clients take the countdown; the host keeps its own.
    /// </summary>
    internal void RestoreState(bool completed, bool ended, float countdown, List<(int, int, bool)> entries)
    {
        keyMap.Clear();
        flagMap.Clear();
        foreach ((int playerId, int choice, bool locked) in entries)
        {
            keyMap[playerId] = choice;
            flagMap[playerId] = locked;
        }
        if (ActiveBattle != null && !ActiveBattle.IsHost)
            aimAngle = countdown;
        // Phases only move forward here: false flags never undo a phase. EndRound runs before
        // CompleteLevel, which would also call EndRound itself if it were still needed.
        if (ended && !IsDefending)
            EndRound();
        if (completed && !Active)
            CompleteLevel();
    }

    /// <summary>
    /// Starts the match once; the Active guard makes repeated calls do nothing. sessionStart is the
    /// base for the MinutesPlayed upgrade progress.
    /// </summary>
    internal void CompleteLevel()
    {
        if (Active)
            return;

        if (!IsDefending)
            EndRound();
        Active = true;
        sessionStart = Elapsed().TotalSeconds;
        // Stage 0 or below is raised to 1 before it is applied.
        ApplyCategory(System.Math.Max(1, currentStage));
        Messages.Add(LocalizedText.MatchStarted());
        LogTimes.Add(0f);
    }

    /// <summary>
    /// Moves the player to an open tile near their own team's base, two tiles to the right of it
    /// for team 0 and two to the left for team 1, using the tile lookup with 12 as its second
    /// argument.
    /// </summary>
    private void PositionTargetMarker()
    {
        if (!CanPlaceUnits() || Player == null || tileMap == null)
            return;
        int team = GetOwnerSlot(Player.GetId());
        Point spawn = team == 0 ? tileMap.GetTeamZeroBase() : tileMap.GetTeamOneBase();
        spawn.X += team == 0 ? 2 : -2;
        Player.Position = TileToScreen(tileMap.FindOpenTileNear(spawn, 12));
    }

    /// <summary>
    /// Returns every round field to its pre-lobby value, including both objective flags, kill
    /// counters, all mark sets and the upgrade bitmasks, and then calls ResetGameState2.
    /// </summary>
    internal void ResetState3()
    {
        Active = false;
        IsDefending = false;
        aimAngle = -1f;
        sessionStart = 0.0;
        keyMap.Clear();
        flagMap.Clear();
        indexMap.Clear();
        damageByCell.Clear();
        lockedCells.Clear();
        openCells.Clear();
        EnemyKills = 0L;
        AllyKills = 0L;
        isTimeAttack = false;
        isSurvival = false;
        ResetGameState2();
    }

    /// <summary>
    /// Only outpost-kind contexts owned by a special owner are affected, and only while the match
    /// is Active. The expiry is set to 30 seconds from now, not added to the current value.
    /// </summary>
    private void ExtendEffectDuration(GameContext context)
    {
        if (context == null || context.Kind != LocalizedText.OutpostKind())
            return;
        if (!CanPlaceUnits() || !Active || !IsSpecialOwner(context.OwnerId))
            return;
        context.ExpiresAt = Elapsed().TotalSeconds + 30.0;
    }

    /// <summary>
    /// Tests bit `index` of the player's upgrade mask; index 9, for example, tests the value 512. A
    /// player with no mask has no upgrades.
    /// </summary>
    internal bool IsMarked(int playerId, int index)
    {
        return indexMap.TryGetValue(playerId, out var bits) && (bits & 1 << index) != 0;
    }

    /// <summary>
    /// Latches the two objective flags from the state of the enemy team's gate and base cells. Each
    /// flag only goes from false to true and is cleared only by ResetState3; once both are set the
    /// method returns at once.
    /// </summary>
    private void UpdateBlockedSlots()
    {
        if (!CanPlaceUnits() || !Active || tileMap == null)
            return;
        if (isTimeAttack && isSurvival)
            return;
        // Turns the local slot into the other team: 0 becomes 1 and 1 becomes 0.
        int enemyTeam = 1 - CurrentOwnerSlot();
        int enemyOwner = GetOwnerCode(enemyTeam);
        Point gate = enemyTeam == 0 ? tileMap.GetTeamZeroGate() : tileMap.GetTeamOneGate();
        Point home = enemyTeam == 0 ? tileMap.GetTeamZeroBase() : tileMap.GetTeamOneBase();
        // isTimeAttack is set when the enemy gate cell is missing, inactive or no longer owned by
        // the enemy owner code.
        if (!isTimeAttack && (!Cells.TryGetValue(gate, out var gateCell) || gateCell == null || !gateCell.IsActive() || gateCell.OwnerId != enemyOwner))
            isTimeAttack = true;

        if (!isSurvival && (!Cells.TryGetValue(home, out var homeCell) || homeCell == null || !homeCell.IsActive() || homeCell.OwnerId != enemyOwner))
            isSurvival = true;
    }

    /// <summary>
    /// Reports the current value and the goal for upgrade `index` and returns whether the goal is
    /// met. The index is not range-checked here; TryUnlockUpgrade limits it to 0..11.
    /// </summary>
    internal bool TryGetProgress(int index, out long progress, out long target)
    {
        Teams.TeamInfo info = Teams.Upgrades[index];
        // The goal is at least 1, so a configured goal of 0 still needs progress of 1. That also
        // makes the boolean conditions below (0 or 1) work as "flag set".
        target = System.Math.Max(1L, info.Target);
        switch (info.Condition)
        {
            case Teams.UpgradeCondition.EnemyKills:
                progress = EnemyKills;
                break;
            case Teams.UpgradeCondition.AllyKills:
                progress = AllyKills;
                break;
            case Teams.UpgradeCondition.Gold:
                progress = Player?.Gold ?? 0;
                break;
            case Teams.UpgradeCondition.CellsHeld:
                {
                    long count = 0L;
                    foreach (GameContext cell in Cells.Values)
                    {
                        if (cell != null && cell.IsActive() && cell.OwnerId == Player.GetId())
                            count++;
                    }

                    progress = count;
                    break;
                }

            case Teams.UpgradeCondition.BestCellScore:
                {
                    long best = 0L;
                    foreach (GameContext cell in Cells.Values)
                    {
                        // Unlike CellsHeld, this includes inactive cells, folding each owned
                        // cell's score into the result with Combine.
                        if (cell != null && cell.OwnerId == Player.GetId())
                            best = global::Game.EnemySpawner.Combine(best, cell.Score);
                    }

                    progress = best;
                    break;
                }

            case Teams.UpgradeCondition.TimeAttack:
                progress = isTimeAttack ? 1 : 0;
                break;
            case Teams.UpgradeCondition.Survival:
                progress = isSurvival ? 1 : 0;
                break;
            case Teams.UpgradeCondition.MinutesPlayed:
                // Counts whole minutes since CompleteLevel, so 150 seconds gives 2. Before the
                // match is active the progress is 0.
                progress = Active ? (long)((Elapsed().TotalSeconds - sessionStart) / 60.0) : 0L;
                break;
            default:
                progress = 0L;
                break;
        }
        return progress >= target;
    }

    /// <summary>
    /// Runs the checks in order: the index must be valid, the upgrade must not already be unlocked,
    /// its prerequisite (a negative value means none) must be unlocked, and the requirement must be
    /// met. Only the prerequisite and requirement failures post a message.
    /// </summary>
    internal bool TryUnlockUpgrade(int index)
    {
        if (!CanPlaceUnits() || Player == null || index < 0 || index >= 12)
            return false;

        int playerId = Player.GetId();
        if (IsMarked(playerId, index))
            return false;
        int prerequisite = Teams.GetPrerequisite(index);
        if (prerequisite >= 0 && !IsMarked(playerId, prerequisite))
        {
            Messages.Add(LocalizedText.UpgradePrerequisiteMissing());
            LogTimes.Add(0f);

            return false;
        }

        if (!TryGetProgress(index, out var progress, out var target))
        {
            // The message shows progress and goal, for example 3 and 10 for three of ten enemy
            // kills.
            Messages.Add(LocalizedText.UpgradeRequirementPrefix() + Teams.Upgrades[index].Label + LocalizedText.DetailSeparator() + progress.ToString(LocalizedText.NumberFormat()) + LocalizedText.ProgressSeparator() + target.ToString(LocalizedText.NumberFormat()) + LocalizedText.DetailSuffix());
            LogTimes.Add(0f);

            return false;
        }

        // Marks the upgrade locally first and then tells the peers, so the local state does not
        // wait on the network.
        MarkUpgrade(playerId, index);
        ActiveBattle?.SendUpgradeUnlocked(playerId, index);
        Messages.Add(LocalizedText.UpgradeUnlockedPrefix() + Teams.Upgrades[index].Name + LocalizedText.UpgradeUnlockedSuffix());
        LogTimes.Add(0f);
        SoundPlayer.Play(Hud.UnlockSound(), 2.5f, Player.Position, Camera.GetPosition(), 5000f);
        return true;
    }

    /// <summary>
    /// Sets one bit in the player's mask. Indexes outside 0..11 are ignored, and marking the same
    /// index again changes nothing.
    /// </summary>
    internal void MarkUpgrade(int playerId, int index)
    {
        if (index < 0 || index >= 12)
            return;
        int bits;
        bits = indexMap.TryGetValue(playerId, out var current) ? current : 0;
        indexMap[playerId] = bits | 1 << index;
    }

    /// <summary>
    /// The base capacity is 60, or 80 when upgrade 9 is unlocked.
    /// </summary>
    internal int GetSlotCapacity(int playerId)
    {
        return 60 + (CanPlaceUnits() && IsMarked(playerId, 9) ? 20 : 0);
    }

    internal bool HasLevel()
        => tileMap != null && tileMap.IsBounded();

    internal float GetSpeedMultiplier()
    {
        if (!HasLevel())
            return 1f;
        return 2f;
    }

    /// <summary>
    /// Without a bounded level no tile is outside; with one, any tile missing from the playable set
    /// is.
    /// </summary>
    internal bool IsTileOutside(Point tile)
    {
        return HasLevel() && !tileMap.GetPlayableTiles().Contains(tile);
    }

    /// <summary>
    /// In flat view the position is divided by the tile size and truncated toward zero, so a
    /// position of -0.5 tiles maps to 0. In isometric view the layout-specific conversion is used
    /// only when there is neither a bounded level nor an open world.
    /// </summary>
    private Point ToTileCoordinate(Vector2 position)
    {
        if (!global::Game.Camera.IsIsometric)
            return new Point((int)(position.X / (float)tileMap.GetTileSize()), (int)(position.Y / (float)tileMap.GetTileSize()));
        if (!HasLevel() && !IsWorldReady())
            return global::Game.Camera.WorldToTile(tileMap.Layout, position.X, position.Y);
        return global::Game.Camera.WorldToTile(position.X, position.Y);
    }

    internal bool IsWorldReady()
        => tileMap != null && tileMap.IsOpenWorld();

    internal bool HasActiveBoard()
        => tileMap != null && tileMap.HasBoard();

    internal bool HasShieldCharge()
        => IsWorldReady() && Difficulty > 0f;

    /// <summary>
    /// Counts Stamina down while charging and fires once when it reaches zero. IsBlocking, set at
    /// that moment, stops later frames from firing again. Nothing happens when a shield charge is
    /// active.
    /// </summary>
    private void UpdateDelayedEffect(float elapsed)
    {
        if (!IsCharging || IsBlocking)
            return;
        if (!CanSpawn || IsEndless)
            return;
        if (HasShieldCharge())
            return;
        Stamina -= elapsed;
        if (Stamina > 0f)
            return;
        Stamina = 0f;
        IsBlocking = true;
        Hero?.TriggerNova();
        // When retreating with a living boss, the boss is empowered and its intro starts. When
        // retreating with no living boss, only the nova has fired.
        if (IsRetreating)
        {
            global::Game.Creature boss = BossAttacks.GetBoss();
            if (boss != null && boss.HasHealth())
            {
                boss.Empower(2.0, 1.0, true);
                BossAttacks.StartIntro();
                Messages.Add(LocalizedText.BossEmpowered());
                LogTimes.Add(0f);
                return;
            }
        }
        else
        {
            // With the Choice14 emote, every living creature with a negative OwnerId, which this
            // code treats as an enemy, takes lethal damage instead of being empowered.
            if (EmoteWheel == Selection.Choice14)
            {
                ControlsLocked = true;
                cooldownTimer = 0f;
                if (Enemies != null)
                {
                    foreach (global::Game.Creature enemy in Enemies.GetAll())
                    {
                        if (enemy != null && enemy.HasHealth() && enemy.OwnerId < 0)
                        {
                            Particles()?.SpawnGlowingExplosionParticles(enemy.Position, 5, new Color(150, 110, 200), 0.8f);
                            enemy.TakeDamage(2305843009213693951L, EvvaBex.ElementType.None, null, true, null, 1f, false, null, false);
                        }
                    }
                }
                Camera?.Shake(6f, 0.4f);
                Messages.Add(LocalizedText.EnemiesPurged());
                LogTimes.Add(0f);

                return;
            }
            ControlsLocked = true;
            cooldownTimer = 0f;
            int empoweredCount = 0;
            if (Enemies != null)
            {
                foreach (global::Game.Creature enemy in Enemies.GetById().Values)
                {
                    if (enemy != null && enemy.HasHealth() && enemy.OwnerId < 0)
                    {
                        enemy.Empower(2.0, 2.0, false);
                        empoweredCount++;
                    }
                }
            }
            Camera?.Shake(8f, 0.5f);
            // With zero enemies empowered, a separate "none" message is posted instead of a count.
            Messages.Add((empoweredCount <= 0) ? LocalizedText.NoEnemiesEmpowered() : (LocalizedText.EnemiesEmpoweredPrefix() + empoweredCount + LocalizedText.EnemiesEmpoweredSuffix()));
            LogTimes.Add(0f);
        }
    }

    /// <summary>
    /// Returns 0 in endless mode and 0.0033 outside an open world. A positive AttackCooldown
    /// overrides the scaled value. Otherwise the base is scaled, so gainE 2 with FogDensity 0.5
    /// gives 0.0033 × 2 × 1.5 = 0.0099.
    /// </summary>
    internal double GetTickInterval()
    {
        if (IsEndlessMode())
            return 0.0;
        if (!IsWorldReady())
            return 0.0033;
        if (AttackCooldown > 0f)
            return AttackCooldown;
        return 0.0033 * gainE * (1f + FogDensity);
    }

    internal bool IsActiveAbility(Slot ability)
        => PhysicsBody == ability && PendingSpawns > 0 && IsWorldReady() && CanSpawn;

    internal float GetDamageMultiplier2()
    {
        if (!IsWorldReady() || !CanSpawn)
            return 1f;
        return gainF;
    }

    /// <summary>
    /// Slot.First and any other slot not listed get the unknown-text label.
    /// </summary>
    internal static string GetAbilityName(Slot ability)
    {
        return ability switch
        {
            Slot.Second => LocalizedText.AbilityNameSecond(),
            Slot.Third => LocalizedText.AbilityNameThird(),
            Slot.Fourth => LocalizedText.AbilityNameFourth(),
            Slot.Fifth => LocalizedText.AbilityNameFifth(),
            Slot.Sixth => LocalizedText.AbilityNameSixth(),
            _ => LocalizedText.UnknownText(),
        };
    }

    internal static string GetAbilityDescription(Slot ability)
    {
        return ability switch
        {
            Slot.Second => LocalizedText.AbilityDescriptionSecond(),
            Slot.Third => LocalizedText.AbilityDescriptionThird(),
            Slot.Fourth => LocalizedText.AbilityDescriptionFourth(),
            Slot.Fifth => LocalizedText.AbilityDescriptionFifth(),
            Slot.Sixth => LocalizedText.AbilityDescriptionSixth(),
            _ => LocalizedText.UnknownText(),
        };
    }

    /// <summary>
    /// Puts every per-turn modifier back to its neutral value (gains 1, flags false, slots at their
    /// first entry). ApplyTurnEffects calls it last, so each flag pays out once per turn.
    /// </summary>
    internal void ResetModifiers()
    {
        IsFlagged = false;
        IsMarked2 = false;
        gainF = 1f;
        IsAwake = false;
        gainG = 1f;
        AttackCooldown = 0f;
        PhysicsBody = Slot.First;
        EmoteWheel = Selection.Choice0;
        gainA = 1f;
        gainB = 1f;
        gainC = 1f;
        gainD = 1f;
        gainE = 1f;
        IsChatOpen = false;
        IsEmoteOpen = false;
        IsMapOpen = false;
        IsInventoryOpen = false;
        IsSkillTreeOpen = false;
        IsQuestOpen = false;
        PendingSpawns = 0;
        HighlightColor = null;
    }

    /// <summary>
    /// Defense becomes 0 only in an open world with IsQuestOpen set; otherwise it is 1.
    /// </summary>
    internal float GetDefenseMultiplier()
    {
        if (!IsWorldReady() || !IsQuestOpen)
            return 1f;
        return 0f;
    }

    internal bool CanUseAbility() => IsWorldReady() && IsOverlayVisible();

    /// <summary>
    /// Pays out each modifier flag set during the turn, then clears them all. The hero falls back
    /// to PendingHero. `level`, raised to at least 1, sets the item level, and its raw value is
    /// shown in the banners.
    /// </summary>
    private void ApplyTurnEffects(int level)
    {
        Hero hero = Hero ?? PendingHero;
        if (PendingSpawns > 0)
        {
            // The spawn bonus is 3 gold per pending spawn, so 4 spawns give 12. It is withheld
            // when there is no hero, or when the ability is Slot.Second and the hero has moved
            // this turn.
            if (hero != null && (PhysicsBody != Slot.Second || !hero.hasMovedThisTurn))
            {
                int reward = PendingSpawns * 3;
                Player.Gold += reward;
                Messages.Add(LocalizedText.SpawnRewardPrefix() + GetAbilityName(PhysicsBody) + LocalizedText.SpawnRewardMiddle() + reward + LocalizedText.SpawnRewardSuffix());
                if (hero != null)
                {
                    Color rewardColor = new Color(110, 220, 255);
                    FloatingText.Show(LocalizedText.RewardBannerPrefix() + level, LocalizedText.GoldGainPrefix() + reward, hero.Position + new Vector2(0f, -220f), rewardColor, false, false, null, false, false, 2f, false, 0f);
                    Particles()?.SpawnNovaPulse(hero.Position, 400f, rewardColor, 60, 460f, 30, 1.2f);
                }
                SoundPlayer.Play(Hud.RewardSound(), 1f, null, null, 5000f);
            }
            else
            {
                Messages.Add(LocalizedText.SpawnRewardMissedPrefix() + PendingSpawns + LocalizedText.SpawnRewardMissedSuffix());
            }
            LogTimes.Add(0f);
        }
        if (IsAwake && hero != null)
        {
            int previousTier = hero.TierLevel();
            hero.LevelUp();
            if (hero.TierLevel() > previousTier)
            {
                Color tierColor = new Color(200, 120, 255);
                Messages.Add(LocalizedText.TierUpPrefix() + hero.TierLevel() + LocalizedText.TierUpSuffix());
                FloatingText.Show(LocalizedText.TierBannerPrefix() + level, LocalizedText.TierBannerText(), hero.Position + new Vector2(0f, -220f), tierColor, false, false, null, false, false, 2f, false, 0f);
                Particles()?.SpawnGlowingUpwardParticles(hero.Position, 24, tierColor, 1.8f);
            }
            else
            {
                Messages.Add(LocalizedText.TierAlreadyMax());
            }
            LogTimes.Add(0f);
        }
        if (IsFlagged)
        {
            // 85% epic and 15% legendary. Each item flag below works the same way: the item goes
            // into the inventory or is dropped at the hero's position (or the player's if there is
            // no hero), and StopArena is called once for each item granted.
            rarity tier = Rng.NextDouble() < 0.85 ? rarity.EPIC : rarity.LEGENDARY;
            Item item = ItemFactory.Create(System.Math.Max(1, level), tier, false) as Item;
            if (item != null)
            {
                if (Player.TryAddItem(item))
                {
                    Messages.Add(LocalizedText.LootReceivedPrefix() + item.GetName() + LocalizedText.DetailSeparator() + item.GetRarityLabel() + LocalizedText.DetailSuffix());
                }
                else
                {
                    DroppedItems.Add(new DroppedItem(item, hero != null ? hero.Position : Player.Position, item.GetDisplayColor()));
                    Messages.Add(LocalizedText.LootDroppedPrefix() + item.GetName() + LocalizedText.LootDroppedSuffix());
                }
                LogTimes.Add(0f);
                StopArena();
            }
        }
        if (IsMarked2)
        {
            // A unique item is tried 20% of the time; if that roll fails or the factory returns
            // nothing, a godly item is made instead.
            Item item = Rng.NextDouble() < 0.2 ? ItemFactory.CreateUnique(System.Math.Max(1, level)) as Item : null;
            if (item == null)
            {
                item = ItemFactory.Create(System.Math.Max(1, level), rarity.GODLY, false) as Item;
            }
            if (item != null)
            {
                if (Player.TryAddItem(item))
                {
                    Messages.Add(LocalizedText.RelicReceivedPrefix() + item.GetName() + LocalizedText.DetailSeparator() + item.GetRarityLabel() + LocalizedText.DetailSuffix());
                }
                else
                {
                    DroppedItems.Add(new DroppedItem(item, hero != null ? hero.Position : Player.Position, item.GetDisplayColor()));
                    Messages.Add(LocalizedText.RelicDroppedPrefix() + item.GetName() + LocalizedText.LootDroppedSuffix());
                }
                LogTimes.Add(0f);
                StopArena();
            }
        }
        if (IsMapOpen)
        {
            Item item = ItemFactory.Create(System.Math.Max(1, level), rarity.GODLY, false) as Item;
            if (item != null)
            {
                if (Player.TryAddItem(item))
                {
                    Messages.Add(LocalizedText.GodlyReceivedPrefix() + item.GetName() + LocalizedText.GodlyReceivedSuffix());
                }
                else
                {
                    DroppedItems.Add(new DroppedItem(item, hero != null ? hero.Position : Player.Position, item.GetDisplayColor()));
                    Messages.Add(LocalizedText.GodlyDroppedPrefix() + item.GetName() + LocalizedText.LootDroppedSuffix());
                }
                LogTimes.Add(0f);
                StopArena();
            }
        }
        if (IsInventoryOpen)
        {
            // 75% rare and 25% epic.
            rarity tier = Rng.NextDouble() < 0.75 ? rarity.RARE : rarity.EPIC;
            Item item = ItemFactory.Create(System.Math.Max(1, level), tier, false) as Item;
            if (item != null)
            {
                if (Player.TryAddItem(item))
                {
                    Messages.Add(LocalizedText.CacheReceivedPrefix() + item.GetName() + LocalizedText.DetailSeparator() + item.GetRarityLabel() + LocalizedText.DetailSuffix());
                }
                else
                {
                    DroppedItems.Add(new DroppedItem(item, hero != null ? hero.Position : Player.Position, item.GetDisplayColor()));
                    Messages.Add(LocalizedText.CacheDroppedPrefix() + item.GetName() + LocalizedText.LootDroppedSuffix());
                }
                LogTimes.Add(0f);
                StopArena();
            }
        }
        if (IsEmoteOpen)
        {
            double roll = Rng.NextDouble();
            // The thresholds give 60% uncommon, 30% rare and 10% epic.
            rarity tier = roll < 0.6 ? rarity.UNCOMMON : (roll < 0.9 ? rarity.RARE : rarity.EPIC);
            Item item = ItemFactory.Create(System.Math.Max(1, level), tier, false) as Item;
            if (item != null)
            {
                if (Player.TryAddItem(item))
                {
                    Messages.Add(LocalizedText.LootReceivedPrefix() + item.GetName() + LocalizedText.DetailSeparator() + item.GetRarityLabel() + LocalizedText.DetailSuffix());
                }
                else
                {
                    DroppedItems.Add(new DroppedItem(item, hero != null ? hero.Position : Player.Position, item.GetDisplayColor()));
                    Messages.Add(LocalizedText.LootDroppedPrefix() + item.GetName() + LocalizedText.LootDroppedSuffix());
                }
                LogTimes.Add(0f);
                StopArena();
            }
        }
        if (IsSkillTreeOpen)
        {
            // Restores one life up to HealthMax; at full health only a message is posted.
            if (HealthCurrent < HealthMax)
            {
                HealthCurrent++;
                Messages.Add(LocalizedText.LifeGainedPrefix() + HealthCurrent + LocalizedText.ProgressSeparator() + HealthMax + LocalizedText.DetailSuffix());
                if (hero != null)
                {
                    FloatingText.Show(LocalizedText.LifeBannerPrefix() + level, LocalizedText.LifeBannerText(), hero.Position + new Vector2(0f, -220f), new Color(255, 225, 120), false, false, null, false, false, 2f, false, 0f);
                    Particles()?.SpawnGlowingUpwardParticles(hero.Position, 24, new Color(255, 225, 120), 1.8f);
                }
            }
            else
            {
                Messages.Add(LocalizedText.LifeAlreadyMax());
            }
            LogTimes.Add(0f);
        }
        ResetModifiers();
    }

    internal bool HasPendingRewards()
    {
        // A missing panel counts as having no pending rewards.
        return extraPanelOne?.IsVisible() ?? false;
    }

    internal bool CanDeploy()
    {
        // Deploying is possible only in campaign or skirmish maps that are not in editor or replay
        // mode and not in any of the open-world, bounded-level or board modes, and only while
        // MessageLog is null.
        if (tileMap != null && (tileMap.IsCampaign() || tileMap.IsSkirmish()) && !tileMap.IsEditor() && !tileMap.IsReplay() && !IsWorldReady() && !HasLevel() && !HasActiveBoard())
            return MessageLog == null;
        return false;
    }

    internal bool HasSpecialCharges()
        => IsWorldReady() && CooldownVolley > 0;
}
