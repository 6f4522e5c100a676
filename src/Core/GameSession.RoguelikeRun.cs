/*
 * Runs the turn cycle of a roguelike run and saves and restores it. The per-frame updates work on
 * the living enemies in ActiveLevel and on the player's Caster. UpdateCombatRound handles the
 * player's death once, spends a life or a bag item, and sets turnTimer and turnEnded. AdvanceTurn
 * then reads turnEnded to choose between an intermission and a completed stage, counts down the
 * run counters and saves. HandleLoadResult polls sessionTask, reads the JSON save and passes it to
 * RestoreRunState. BuildSaveData writes the same fields back, so the two methods share one field
 * mapping. Messages and MessageTimes are always appended together, as parallel lists.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Hud;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Enemy = Effects2.Enemy;
using BossController = App.Rendering.BossController;

namespace Core;

public partial class GameSession : Game
{
    internal void SetPhase(Setting fiFind, int faWave, bool faFloating)
    {
        // A positive ShockwaveEffect.Tier takes priority; otherwise the current stage is used. For
        // example, with Tier 0 and stage 7, tier is 7.
        int tier = ShockwaveEffect.Tier > 0 ? ShockwaveEffect.Tier : stage;
        Lighting.SetCheckpoint(tier, faWave);
        // When faFloating is true, Setting.A is passed in place of fiFind. The tier is passed
        // unchanged either way.
        CommandBar?.Apply(faFloating ? Setting.A : fiFind, tier);
    }

    private void ClearPendingTower()
    {
        // The field is cleared before any check, so it is null on return even when the building is
        // not in the grid map.
        Building pending = GuardEnemy;
        GuardEnemy = null;
        if (pending == null)
        {
            return;
        }
        // The cell entry is removed only if it still maps to this exact building. A different
        // building that now holds the cell is left in place.
        if (BuildingsByCell.TryGetValue(pending.TilePoint(), out var value) && value == pending)
        {
            BuildingsByCell.Remove(pending.TilePoint());
        }
    }

    private void UpdateDetonators(float faDelta)
    {
        // Runs only in a Setting.G room while a level is active.
        if (!HasActiveLayout() || CurrentRoomKind != Setting.G || !IsLevelActive)
        {
            return;
        }
        if (ActiveLevel == null)
        {
            return;
        }
        // Living enemies are counted in two disjoint groups. An enemy that is airborne counts as
        // airborne only, even if it is also visible. The airborne total also caps minion spawning
        // further down.
        int airborneCount = 0;
        int visibleCount = 0;
        foreach (Enemy item in ActiveLevel.ActiveEnemies)
        {
            if (item != null && item.IsAlive())
            {
                if (item.IsAirborne)
                {
                    airborneCount++;
                }
                else if (item.IsVisible)
                {
                    visibleCount++;
                }
            }
        }
        // While visible enemies exist, CooldownTimer counts down. This method does not reset it,
        // so after it expires the wipe below repeats on every frame that still has visible
        // enemies.
        if (visibleCount > 0)
        {
            CooldownTimer -= faDelta;
            if (CooldownTimer <= 0f)
            {
                Messages.Add(StringTable.iw());
                MessageTimes.Add(0f);
                foreach (Enemy item2 in ActiveLevel.ActiveEnemies)
                {
                    // This check uses IsVisible alone, so an enemy that is both airborne and
                    // visible is also hit here. The method returns afterwards, so the minion loop
                    // is skipped on that frame.
                    if (item2 != null && item2.IsAlive() && item2.IsVisible)
                    {
                        GetParticleSystem()?.SpawnImplosion(item2.Position, 420f, 24, new Color(150, 230, 120));
                        item2.TakeHit(2305843009213693951L, ElementType.None, null, true, null, 1f, false, null, false);
                    }
                }
                return;
            }
        }
        // When nothing visible is left, every living airborne enemy is removed with the same fixed
        // hit. If nothing airborne is left either, the method returns without doing anything.
        if (visibleCount == 0)
        {
            if (airborneCount <= 0)
            {
                return;
            }
            foreach (Enemy item3 in ActiveLevel.ActiveEnemies)
            {
                if (item3 != null && item3.IsAlive() && item3.IsAirborne)
                {
                    GetParticleSystem()?.SpawnGlowingExplosionParticles(item3.Position, 5, new Color(150, 230, 120), 0.8f);
                    item3.TakeHit(2305843009213693951L, ElementType.None, null, true, null, 1f, false, null, false);
                }
            }
            return;
        }
        // This is reached only while visible enemies exist and the cooldown has not expired. Each
        // visible enemy's Scale serves as a per-enemy countdown in seconds.
        foreach (Enemy item4 in ActiveLevel.ActiveEnemies)
        {
            if (item4 != null && item4.IsAlive() && item4.IsVisible)
            {
                item4.Scale -= faDelta;
                if (!(item4.Scale > 0f))
                {
                    // The countdown restarts at 2.6 seconds even when the cap blocks the spawn.
                    item4.Scale = 2.6f;
                    // airborneCount is incremented for each queued minion, so the cap of 26
                    // includes minions queued earlier in the same frame.
                    if (airborneCount < 26)
                    {
                        // Example: MaxHealth 1000 gives damage 20, and BaseDamage 10 gives r 15.
                        // Both values are floored at 1.
                        long damage = Math.Max(1L, (long)(item4.MaxHealth * 0.02f));
                        long r = Math.Max(1L, (long)(item4.BaseDamage * 1.5f));
                        // Stage 5 gives radius 450.
                        int radius = 430 + stage * 4;
                        // Random.Next excludes its upper bound, so each axis offset falls in the
                        // range -60 to 60.
                        Vector2 vector = new Vector2(random.Next(-60, 61), random.Next(-60, 61));
                        ActiveLevel.QueueMinion(item4.Position + vector, damage, radius, r, -1, 190);
                        airborneCount++;
                        GetParticleSystem()?.SpawnGlowingExplosionParticles(item4.Position, 5, new Color(150, 230, 120), 0.7f);
                    }
                }
            }
        }
    }

    private void UpdateBombardment(float faDelta)
    {
        // Runs only while shielded, while a level is active, and while Grid reports editing.
        if (!IsShielded() || !IsLevelActive)
        {
            return;
        }
        if (Grid == null || !Grid.IsEditing())
        {
            return;
        }
        bool isFast = CurrentRoomKind == Setting.H;
        // SpawnRate is the countdown to the next strike. It is refilled only once it reaches zero.
        SpawnRate -= faDelta;
        if (SpawnRate > 0f)
        {
            return;
        }
        // Stage 10 gives 3.0 seconds. The 1.8 floor is reached at stage 70. In a Setting.H room
        // the interval is halved, so stage 10 gives 1.5 seconds.
        float interval = MathHelper.Clamp(3.2f - stage * 0.02f, 1.8f, 3.2f);
        SpawnRate = (isFast ? (interval * 0.5f) : interval);
        // The lane advances before the switch, so successive strikes rotate through the three
        // Queue calls and their colours.
        SpawnLane = (SpawnLane + 1) % 3;
        Vector2 faSpark;
        int faCount;
        float faRadius;
        Color faColor;
        // About 35 percent of strikes aim near a living player. All others fall inside a disc
        // around Grid.GetOrigin.
        if (random.NextDouble() < 0.35 && player != null && !player.IsDead2())
        {
            // This is a random angle over a full turn in radians.
            float angle = (float)(random.NextDouble() * 6.2831854820251465);
            // The distance ranges from 1.5 to 4 tile sizes from the player.
            float distance = Grid.GetTileSize() * (1.5f + (float)random.NextDouble() * 2.5f);
            faSpark = player.Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance;
        }
        else
        {
            float angle2 = (float)(random.NextDouble() * 6.2831854820251465);
            // Taking the square root of a uniform value spreads points evenly over the disc's area
            // instead of bunching them at the centre. The disc radius is 0.85 times GetParallax.
            float distance2 = Grid.GetParallax() * 0.85f * MathF.Sqrt((float)random.NextDouble());
            faSpark = Grid.GetOrigin() + new Vector2(MathF.Cos(angle2), MathF.Sin(angle2)) * distance2;
        }
        // faCount is 1 or 2, and faRadius lies between 5 and 8.
        faCount = 1 + random.Next(2);
        faRadius = 5f + (float)random.NextDouble() * 3f;
        switch (SpawnLane)
        {
            case 0:
                BossController.QueueNovaA(faSpark, faCount, faRadius);
                faColor = new Color(255, 120, 40);
                break;
            case 1:
                BossController.QueueNovaB(faSpark, faCount, faRadius);
                faColor = new Color(140, 210, 255);
                break;
            default:
                BossController.QueueNovaC(faSpark, faCount, faRadius);
                faColor = new Color(215, 215, 240);
                break;
        }
        GetParticleSystem()?.SpawnGlowingExplosionParticles(faSpark, 10, faColor, 1f);
    }

    private void UpdateCombatRound(float faDelta)
    {
        if (!HasActiveLayout())
        {
            return;
        }
        if (IsDialogOpen())
        {
            return;
        }
        // This countdown starts three seconds after a non-final death, as set at the end of this
        // method. When it expires during an active level, the score is raised to at least
        // ActionLimit and the level and chain effects are reset.
        if (turnTimer > 0f)
        {
            turnTimer -= faDelta;
            if (turnTimer <= 0f && IsLevelActive)
            {
                ScoreValue = Math.Max(ScoreValue, ActionLimit);
                ActionTaken = true;
                ActiveLevel?.Reset();
                ChainLightning.Reset();
                TurnLocked = true;
            }
        }
        // isTurnLocked makes each death count only once. AdvanceTurn clears the lock.
        if (isTurnLocked)
        {
            return;
        }
        Caster fs = GetCurrentScreen();
        if (fs == null || !fs.IsDead2())
        {
            return;
        }
        isTurnLocked = true;
        bool flag = false;
        // With trait 81 and at least 50 bag items, the rarest bag item is lost instead of a life.
        // The comparison is strict, so among items of equal top rarity the first one found is
        // taken.
        if (fs.CountTrait((ItemTrait)81) > 0 && LocalPlayer.Items.Count >= 50)
        {
            IItem bestItem = null;
            foreach (IItem item in LocalPlayer.Items)
            {
                if (item != null && (bestItem == null || (int)item.Rarity > (int)bestItem.Rarity))
                {
                    bestItem = item;
                }
            }
            if (bestItem != null)
            {
                LocalPlayer.Items.Remove(bestItem);
                CloseOverlay();
                flag = true;
                Color faColor = new Color(200, 120, 255);
                GetParticleSystem()?.SpawnImplosion(fs.Position, 400f, 40, faColor);
                GetParticleSystem()?.SpawnDivinePillar(fs.Position, 40, Color.White, faColor, 600f, 60f);
                FloatingTextManager.Show(StringTable.iX(), StringTable.ix(), fs.Position + new Vector2(0f, -200f), faColor, false, false, null, false, false, 2f, false, 0f);
                Messages.Add(StringTable.iY() + bestItem.Name + StringTable.iy());
                MessageTimes.Add(0f);
            }
        }
        // A life is spent only when no item was sacrificed. Trait 56 additionally marks a second
        // wind as pending.
        if (!flag)
        {
            MaxLives--;
            if (fs.CountTrait((ItemTrait)56) > 0)
            {
                fs.HasSecondWindPending = true;
            }
        }
        // This blast runs whether a life or an item was spent.
        if (fs.HasLastLaugh)
        {
            Vector2 center = fs.Position;
            // Example: critical damage 250 gives 2500 to every living enemy within 1000 units
            // whose Lane differs from the caster's GetLevel.
            long blastDamage = Math.Max(1L, fs.GetCriticalDamage() * 10L);
            foreach (Enemy value in ActiveLevel.GetEnemies().Values)
            {
                if (value.IsAlive() && value.Lane != fs.GetLevel() && !(Vector2.Distance(center, value.Position) > 1000f))
                {
                    ApplyEntityEffect(value, blastDamage);
                }
            }
            Color color = new Color(255, 90, 40);
            GetParticleSystem()?.SpawnShockwaveRing(center, 1000f, color, 0.9f, 26f);
            GetParticleSystem()?.SpawnShockwaveRing(center, 650f, Color.White, 0.6f, 12f);
            GetParticleSystem()?.SpawnMeteorShockwave(center, 1000f, color, new Color(120, 30, 10), 1.6f);
            GetParticleSystem()?.SpawnNovaPulse(center, 1000f, Color.Lerp(color, Color.White, 0.4f), 100, 560f, 60, 1.5f);
            GetParticleSystem()?.SpawnDivinePillar(center, 60, Color.White, color, 700f, 80f);
            Camera2?.StartShake(12f, 0.55f);
            FloatingTextManager.Show(StringTable.iZ(), StringTable.iz(), center + new Vector2(0f, -200f), color, false, false, null, false, false, 2.2f, false, 0f);
            Messages.Add(StringTable.JA());
            MessageTimes.Add(0f);
        }
        // With no lives left, the run ends. The score board opens for the current stage, the level
        // stops, and the run is saved with true.
        if (MaxLives <= 0)
        {
            Messages.Add(StringTable.Ja());
            MessageTimes.Add(0f);
            ScoreBoard?.Open(stage);
            ActiveLevel?.Reset();
            IsLevelActive = false;
            Mode = Alignment.Ended;
            ActiveDialog2?.ResetSession();
            SaveRoguelikeRun(true);
            return;
        }
        // A different string is chosen when exactly one life remains.
        Messages.Add($"{StringTable.JB()}{MaxLives}{StringTable.DL()}" + ((MaxLives == 1) ? StringTable.JC() : StringTable.Jb()) + $"{StringTable.Jc()}{stage}{StringTable.BL()}");
        MessageTimes.Add(0f);
        // turnEnded marks the next AdvanceTurn as an intermission. turnTimer sets a three-second
        // delay.
        if (IsLevelActive)
        {
            turnTimer = 3f;
            turnEnded = true;
        }
    }

    private void AdvanceTurn()
    {
        // This clears the death lock set by UpdateCombatRound and resets the per-turn effects and
        // the pending tower.
        isTurnLocked = false;
        turnTimer = 0f;
        BoltEffects.Clear();
        OrbEffects.Reset();
        SpellEffects.ClearAll();
        BossController.ResetBossState();
        ChainLightning.Reset();
        ClearPendingTower();
        // turnEnded is read once and cleared, so only one AdvanceTurn after a death counts as an
        // intermission.
        bool fxIntermission = turnEnded;
        turnEnded = false;
        // A Setting.I room makes the counters below tick twice, but only on a completed stage.
        bool isDoubleTick = !fxIntermission && CurrentRoomKind == Setting.I;
        // An intermission counts as stage 0, so it never triggers the every-fifth-stage slot
        // bonus. Example: stage 11 gives completedStage 10, which adds one to MaxSlots.
        int completedStage = (fxIntermission ? 0 : (stage - 1));
        if (completedStage > 0 && completedStage % 5 == 0)
        {
            MaxSlots++;
            Messages.Add($"{StringTable.JD()}{completedStage}{StringTable.Jd()}");
            MessageTimes.Add(0f);
        }
        if (!fxIntermission)
        {
            Modifiers modifiers = BiomeData.CurrentBiome;
            if (modifiers != null && modifiers.Threshold > 0f && LocalPlayer != null && LocalPlayer.Gold > 0)
            {
                // Example: 250 gold at threshold 0.1 drains 25. With 3 gold, ceil(0.3) still
                // drains 1. The gold total is floored at 0.
                int drained = Math.Max(1, (int)Math.Ceiling(LocalPlayer.Gold * modifiers.Threshold));
                LocalPlayer.Gold = Math.Max(0, LocalPlayer.Gold - drained);
                Messages.Add($"{StringTable.GL()}{modifiers.DisplayName}{StringTable.JE()}{drained}{StringTable.Bm()}");
                MessageTimes.Add(0f);
            }
            // Each counter drops by one per completed stage and never goes below zero.
            if (ShieldMax > 0)
            {
                ShieldMax--;
            }
            if (StreakBest > 0)
            {
                StreakBest--;
            }
            if (StreakBonus > 0)
            {
                StreakBonus--;
            }
            if (SpawnedCount > 0)
            {
                SpawnedCount--;
            }
            if (SpawnLimit > 0)
            {
                SpawnLimit--;
            }
            if (SpawnWave > 0)
            {
                SpawnWave--;
            }
            // The second pass also reduces ShieldTurns, which the first pass leaves alone.
            if (isDoubleTick)
            {
                if (ShieldMax > 0)
                {
                    ShieldMax--;
                }
                if (StreakBest > 0)
                {
                    StreakBest--;
                }
                if (StreakBonus > 0)
                {
                    StreakBonus--;
                }
                if (ShieldTurns > 0)
                {
                    ShieldTurns--;
                }
                if (SpawnedCount > 0)
                {
                    SpawnedCount--;
                }
                if (SpawnLimit > 0)
                {
                    SpawnLimit--;
                }
                if (SpawnWave > 0)
                {
                    SpawnWave--;
                }
            }
            Caster caster = player ?? FallbackScreen;
            // Each trait 57 gives one extra pass over the four shield and streak counters. The
            // message appears only if the first pass lowered something.
            int purifyCount = ((caster != null) ? caster.CountTrait((ItemTrait)57) : 0);
            for (int i = 0; i < purifyCount; i++)
            {
                bool anyReduced = false;
                if (ShieldMax > 0)
                {
                    ShieldMax--;
                    anyReduced = true;
                }
                if (StreakBest > 0)
                {
                    StreakBest--;
                    anyReduced = true;
                }
                if (StreakBonus > 0)
                {
                    StreakBonus--;
                    anyReduced = true;
                }
                if (ShieldTurns > 0)
                {
                    ShieldTurns--;
                    anyReduced = true;
                }
                if (anyReduced && i == 0)
                {
                    Messages.Add(StringTable.Je());
                    MessageTimes.Add(0f);
                }
            }
            // MarkCount is added to BonusArmor on every completed stage, so the bonus accumulates.
            if (player != null && player.MarkCount > 0)
            {
                player.BonusArmor += player.MarkCount;
                player.RecalculateStats();
            }
        }
        // A waiting fallback caster becomes the player here, and the fallback slot is emptied.
        if (player == null && FallbackScreen != null)
        {
            player = FallbackScreen;
            FallbackScreen = null;
        }
        if (player != null)
        {
            Vector2 vector = Grid.GetOffset2();
            player.ClearTracking();
            // A dead player respawns at Grid.GetOffset2. A living player is only moved there.
            if (player.IsDead2())
            {
                player.Respawn(vector);
                Messages.Add(StringTable.iO() + player.GetClassName() + StringTable.@is());
                MessageTimes.Add(0f);
            }
            else
            {
                player.Relocate(vector);
            }
            // The shortfall between spawn ticks and elapsed ticks is offered to AbsorbDamage. The
            // gain is measured from the actual change, so it may be smaller than the request.
            // Example: elapsed 40 and spawn 100 request 60.
            if (!player.IsDead2() && player.GetElapsedTicks() < player.GetSpawnTicks())
            {
                long before = player.GetElapsedTicks();
                player.AbsorbDamage(player.GetSpawnTicks() - player.GetElapsedTicks());
                long gained = player.GetElapsedTicks() - before;
                if (gained > 0)
                {
                    Color faColor = new Color(255, 235, 150);
                    GetParticleSystem()?.SpawnDivinePillar(player.Position, 30, Color.White, faColor, 520f, 60f);
                    GetParticleSystem()?.SpawnGlowingUpwardParticles(player.Position, 20, faColor, 1.8f);
                    string faMessage = StringTable.JF() + player.GetLevel();
                    FloatingTextManager.Show(faMessage, StringTable.bm() + gained, player.Position + new Vector2(0f, -160f), Color.LightGreen, false, false, null, false, false, 1.4f, false, 0f);
                }
            }
            SetAimMode(true);
            Messages.Add(StringTable.Jf());
            MessageTimes.Add(0f);
        }
        // An intermission resets effects and the chosen level, then saves. A completed stage
        // applies rewards and saves before possibly calling TimeUp.
        if (fxIntermission)
        {
            if (ImplodeCount > 0)
            {
                Messages.Add($"{StringTable.JG()}{ImplodeCount.ToString(StringTable.DO())}{StringTable.Jg()}");
                MessageTimes.Add(0f);
            }
            ResetEffects();
            CommandBar?.ResetChosenLevel();
            Messages.Add($"{StringTable.JH()}{stage}{StringTable.Jh()}");
            MessageTimes.Add(0f);
            SaveRoguelikeRun(false);
        }
        else
        {
            ApplyRoundRewards(completedStage);
            SaveRoguelikeRun(false);
            // The run is saved before TimeUp is called. TimeUp runs only once GetIsReady is true
            // and at least 30 stages are complete.
            if (GetIsReady() && completedStage >= 30)
            {
                TimeUp();
            }
            else
            {
                AnimationPlayer?.Open();
            }
        }
    }

    internal bool IsRunActive()
    {
        return HasActiveLayout();
    }

    internal bool IsRankedRunActive()
    {
        // sessionChecked takes the Ranked flag of a restored save.
        return HasActiveLayout() && sessionChecked;
    }

    internal long CurrentCharacterId()
    {
        // HandleLoadResult replaces this with the server's CharacterId when that ID is positive.
        // BuildSaveData writes it back as CharacterId.
        return sessionStartTicks;
    }

    private void RequestSaveLoad()
    {
        if (Sidebar != null)
        {
            // Sidebar.Run with ReopenDifficultyMenu takes priority. Quest.Open is used only when
            // there is no Sidebar.
            Sidebar.Run(ReopenDifficultyMenu);
        }
        else
        {
            Quest?.Open();
        }
    }

    private void HandleLoadResult()
    {
        // IsDirty works as a one-time latch. It is set before the result is processed, so later
        // calls return straight away.
        if (!HasActiveLayout() || IsDirty)
        {
            return;
        }
        if (Quest == null)
        {
            return;
        }
        // With no pending request, the load flow is reopened instead.
        if (sessionTask == null)
        {
            IsDirty = true;
            RequestSaveLoad();
            return;
        }
        // The method is polled until the task completes, and it never blocks.
        if (!sessionTask.IsCompleted)
        {
            return;
        }
        IsDirty = true;
        Leaderboard.AccountApiResult accountApiResult = null;
        try
        {
            // Any exception from the task leaves the result null, which later leads to the failure
            // message and a reset.
            accountApiResult = sessionTask.Result;
        }
        catch
        {
        }
        sessionTask = null;
        SaveLoad.RoguelikeSaveData roguelikeSaveData = null;
        if (accountApiResult != null && accountApiResult.Success && accountApiResult.HasSave)
        {
            try
            {
                // A malformed save leaves roguelikeSaveData null and takes the same failure path.
                roguelikeSaveData = System.Text.Json.JsonSerializer.Deserialize<SaveLoad.RoguelikeSaveData>(accountApiResult.SaveJson);
            }
            catch
            {
            }
            if (accountApiResult.CharacterId > 0)
            {
                sessionStartTicks = accountApiResult.CharacterId;
            }
            lastSessionCheck = accountApiResult.CharacterPoints;
        }
        if (roguelikeSaveData == null || !RestoreRunState(roguelikeSaveData))
        {
            // Any non-empty server error message is shown first. If the request succeeded but had
            // no save, JI is shown. Otherwise StringTable.t() is used.
            string text = ((accountApiResult != null && accountApiResult.Error.Length > 0) ? (StringTable.FJ() + accountApiResult.Error + StringTable.cd()) : ((accountApiResult != null && accountApiResult.Success && !accountApiResult.HasSave) ? StringTable.JI() : StringTable.t()));
            Messages.Add(StringTable.Ji() + text + StringTable.JJ());
            MessageTimes.Add(0f);
            ResetGame();
        }
    }

    private bool RestoreRunState(SaveLoad.RoguelikeSaveData faData)
    {
        // A saved Impossible difficulty is restored as Normal.
        DifficultyLevel difficultyLevel = (DifficultyLevel)faData.Difficulty;
        if (difficultyLevel == DifficultyLevel.Impossible)
        {
            difficultyLevel = DifficultyLevel.Normal;
        }
        IsBossSpawned = true;
        isClosing = true;
        BiomeData.CurrentKind = BiomeData.BiomeKindAt(faData.Planet);
        if (BiomeData.CurrentBiome != null && Grid != null)
        {
            Grid.Biome = BiomeData.CurrentBiome.Biome;
        }
        sessionChecked = faData.Ranked;
        // A ranked run that has fallen is refused. The flags, the biome and sessionChecked set
        // above stay changed.
        if (faData.Ranked && faData.Fallen)
        {
            return false;
        }
        if (faData.Victory)
        {
            IsTimeUpQueued = true;
        }
        if (difficultyLevel == DifficultyLevel.Legendary)
        {
            // Contracts apply only on Legendary. A null list is treated as empty.
            ApplyUnlocks(faData.Contracts ?? new List<int>());
        }
        Quest.SelectDifficulty(difficultyLevel);
        SetDifficulty(difficultyLevel);
        bonusAnnounced = false;
        stage = Math.Max(1, faData.Wave);
        IsLevelActive = false;
        IsLoading = true;
        IsCursorVisible = true;
        ScoreValue = 0;
        PendingAmount = faData.RankTreePoints;
        CounterValues.Clear();
        if (faData.RankTreeRanks != null)
        {
            foreach (KeyValuePair<string, int> rankTreeRank in faData.RankTreeRanks)
            {
                CounterValues[rankTreeRank.Key] = rankTreeRank.Value;
            }
        }
        // These fields are copied one by one. BuildSaveData writes them back in the same pairing,
        // so both lists must change together.
        AttackMultiplier = faData.RankTreeHealthMult;
        DefenseMultiplier = faData.RankTreeDamageMult;
        SpeedMultiplier = faData.RankTreeAttackSpeedMult;
        CritBonus = faData.RankTreeCritBonus;
        GoldBonus = faData.RankTreeArmorFlat;
        SpeedBonus = faData.RankTreeDropBonus;
        ArmorBonus = faData.RankTreeShopDiscount;
        ExtraLives = faData.RankTreeEquipSlotBonus;
        HasRushBuff = faData.RankAbilityNova;
        HasVoidBuff = faData.RankAbilityVolley;
        HasStormBuff = faData.RankAbilityWard;
        HasFreezeBuff = faData.RankAbilityAvatar;
        MaxSlots = faData.TalentPoints;
        // The hero must exist before items and towers are restored, because both use player.
        SpawnHero((HeroClass)faData.HeroClass, null);
        if (player == null)
        {
            return false;
        }
        player.LoadFrom(faData);
        if (faData.Equipped != null)
        {
            List<global::Items.ItemDefinition> list = new List<global::Items.ItemDefinition>();
            foreach (SaveLoad.RoguelikeSavedItem item in faData.Equipped)
            {
                global::Items.ItemDefinition built = BuildItem(item);
                if (built != null)
                {
                    list.Add(built);
                }
            }
            // Towermancer items are added first. Any item that neither the hero nor the bag accepts
            // is dropped on the field as a LootBeacon, so it is not lost.
            list.Sort(DelegateCache.compareItems ?? (DelegateCache.compareItems = DelegateCache.Instance.CompareTowermancerFirst));
            foreach (global::Items.ItemDefinition item2 in list)
            {
                // Items that neither the hero nor the bag accepts become loot beacons at the
                // player's position.
                if (!player.TryAddItem(item2) && !LocalPlayer.TryAddItem(item2))
                {
                    Rewards.Add(new LootBeacon(item2, player.Position, item2.Icon));
                }
            }
        }
        if (faData.Bag != null && LocalPlayer != null)
        {
            foreach (SaveLoad.RoguelikeSavedItem item3 in faData.Bag)
            {
                global::Items.ItemDefinition bagItem = BuildItem(item3);
                if (bagItem != null)
                {
                    // The result of TryAddItem is ignored, so a bag item that does not fit is
                    // dropped.
                    LocalPlayer.TryAddItem(bagItem);
                }
            }
        }
        Building bank = FindTowerByType(StringTable.fc());
        if (bank != null)
        {
            if (faData.BankItems != null)
            {
                // Existing contents are cleared only when the save holds a bank list. At most 100
                // items are kept.
                bank.Effects2.Clear();
                foreach (SaveLoad.RoguelikeSavedItem item4 in faData.BankItems)
                {
                    global::Items.ItemDefinition bankItem = BuildItem(item4);
                    if (bankItem != null && bank.Effects2.Count < 100)
                    {
                        bank.Effects2.Add(bankItem);
                    }
                }
            }
            if (!string.IsNullOrEmpty(faData.BankName))
            {
                // The saved name is passed through StripNonPrintable before it is shown.
                bank.FallbackLabel = StripNonPrintable(faData.BankName);
            }
        }

        Building shop = FindTowerByType(StringTable.ee());
        if (shop != null)
        {
            // The shop tier is clamped to the range 1 to 100, and the mine tier is floored at 1.
            shop.Level2 = Math.Clamp(faData.ShopTier, 1, 100);
        }

        Building mine = FindTowerByType(StringTable.eT());
        if (mine != null)
        {
            mine.Level2 = Math.Max(1, faData.MineTier);
        }

        if (faData.PlacedTowers != null)
        {
            foreach (SaveLoad.RoguelikeSavedTower item5 in faData.PlacedTowers)
            {
                if (item5 == null || string.IsNullOrEmpty(item5.Type))
                {
                    continue;
                }
                Point faTile = new Point(item5.TileX, item5.TileY);
                // The saved tile is tried first, then the nearest open cell within 24. A tower
                // that fails both is skipped.
                if (!TryPlaceEntity(faTile, item5.Type, LocalPlayer.Level, false, out var faTower, true) || faTower == null)
                {
                    faTile = Grid.FindNearestOpenCell(faTile, 24);
                    if (!TryPlaceEntity(faTile, item5.Type, LocalPlayer.Level, false, out faTower, true) || faTower == null)
                    {
                        continue;
                    }
                }
                faTower.ApplyScaledReset(player);
                int targetTier = Math.Clamp(item5.Tier, 1, 500);
                // The tower is upgraded one action at a time until it reaches the saved tier,
                // capped at 500, or until an action fails. Example: a saved tier of 4 from level 1
                // takes up to three actions.
                while (faTower.Level2 < targetTier && faTower.TryRunAction(false, true)) { }
            }
        }
        previousWheel = Math.Max(0, faData.GoldMines);
        MaxSpawnInterval = Math.Max(1000, faData.GoldMineCost);
        // Example: saved lives 0 become 1. Saved lives 9 with MaxRerolls 5 become 5.
        MaxLives = Math.Clamp(faData.Lives, 1, Math.Max(1, MaxRerolls));
        if (LocalPlayer != null)
        {
            LocalPlayer.Gold = Math.Max(0, faData.Gold);
        }
        player.Relocate(Grid.GetOffset2());
        SetAimMode(true);
        Messages.Add($"{StringTable.Jj()}{stage}{StringTable.FJ()}{difficultyLevel}{StringTable.gF()}");
        MessageTimes.Add(0f);
        return true;
    }

    private SaveLoad.RoguelikeSaveData BuildSaveData()
    {
        // When there is neither a player nor a fallback caster, the method returns null and
        // nothing is built.
        Caster caster = player ?? FallbackScreen;
        if (caster == null)
        {
            return null;
        }
        // The new Dictionary copies CounterValues, so later rank changes do not alter this save.
        SaveLoad.RoguelikeSaveData roguelikeSaveData = new SaveLoad.RoguelikeSaveData
        {
            Wave = Math.Max(1, stage),
            Difficulty = (int)(Quest?.GetSelectedDifficulty() ?? DifficultyLevel.Normal),
            Lives = MaxLives,
            Gold = (LocalPlayer?.Gold ?? 0),
            Planet = (int)BiomeData.CurrentKind,
            CharacterId = sessionStartTicks,
            Ranked = sessionChecked,
            Fallen = sessionValid,
            Victory = IsTimeUpQueued,
            TalentPoints = MaxSlots,
            RankTreePoints = PendingAmount,
            RankTreeRanks = new Dictionary<string, int>(CounterValues),
            RankTreeHealthMult = AttackMultiplier,
            RankTreeDamageMult = DefenseMultiplier,
            RankTreeAttackSpeedMult = SpeedMultiplier,
            RankTreeCritBonus = CritBonus,
            RankTreeArmorFlat = GoldBonus,
            RankTreeDropBonus = SpeedBonus,
            RankTreeShopDiscount = ArmorBonus,
            RankTreeEquipSlotBonus = ExtraLives,
            RankAbilityNova = HasRushBuff,
            RankAbilityVolley = HasVoidBuff,
            RankAbilityWard = HasStormBuff,
            RankAbilityAvatar = HasFreezeBuff,
            GoldMines = previousWheel,
            GoldMineCost = MaxSpawnInterval
        };
        // Contracts store the index of each set flag.
        for (int i = 0; i < Flags.Length; i++)
        {
            if (Flags[i])
            {
                roguelikeSaveData.Contracts.Add(i);
            }
        }
        caster.SaveTo(roguelikeSaveData);
        foreach (global::Items.ItemDefinition item in caster.Abilities)
        {
            roguelikeSaveData.Equipped.Add(ToSavedItem(item));
        }
        if (LocalPlayer != null)
        {
            // Only ItemDefinition entries are saved. Other IItem types in the bag are skipped.
            foreach (IItem item2 in LocalPlayer.Items)
            {
                if (item2 is global::Items.ItemDefinition faItem)
                {
                    roguelikeSaveData.Bag.Add(ToSavedItem(faItem));
                }
            }
        }
        Building bank = FindTowerByType(StringTable.fc());
        if (bank != null)
        {
            roguelikeSaveData.BankName = bank.FallbackLabel ?? StringTable.t();
            foreach (global::Items.ItemDefinition item3 in bank.Effects2)
            {
                roguelikeSaveData.BankItems.Add(ToSavedItem(item3));
            }
        }
        Building shop = FindTowerByType(StringTable.ee());
        if (shop != null)
        {
            roguelikeSaveData.ShopTier = shop.Level2;
        }
        Building mine = FindTowerByType(StringTable.eT());
        if (mine != null)
        {
            roguelikeSaveData.MineTier = mine.Level2;
        }
        // Buildings on these six Grid tiles are left out of PlacedTowers.
        HashSet<Point> hashSet = new HashSet<Point> { Grid.GetBaseTile(), Grid.GetLastTile(), Grid.GetMinTile(), Grid.GetMaxTile(), Grid.GetAnchorTile(), Grid.GetFocusTile() };
        foreach (KeyValuePair<Point, Building> entry in BuildingsByCell)
        {
            Building value = entry.Value;
            // Only buildings for which HasHealth is true are saved.
            if (value != null && value.HasHealth() && !hashSet.Contains(entry.Key))
            {
                roguelikeSaveData.PlacedTowers.Add(new SaveLoad.RoguelikeSavedTower
                {
                    TileX = entry.Key.X,
                    TileY = entry.Key.Y,
                    Type = value.Kind,
                    Tier = value.Level2
                });
            }
        }
        return roguelikeSaveData;
    }

    private static SaveLoad.RoguelikeCharacterSummary BuildCharacterSummary(SaveLoad.RoguelikeSaveData faData)
    {
        // The item lists are assigned by reference, so the summary shares them with faData.
        // Missing bank and talent lists count as zero.
        return new SaveLoad.RoguelikeCharacterSummary
        {
            Equipped = faData.Equipped,
            Bag = faData.Bag,
            BankCount = (faData.BankItems?.Count ?? 0),
            TalentRanks = (faData.TalentRanks?.Count ?? 0),
            Xp = faData.Xp,
            Hotbar = faData.Hotbar,
            AbilityRanks = faData.AbilityRanks,
            UnlockedAbilities = faData.UnlockedAbilities,
            AbilityPoints = faData.AbilityPoints
        };
    }

    private void RelocateBlockedTowers()
    {
        if (Grid == null || BuildingsByCell.Count == 0)
        {
            return;
        }
        Rectangle rectangle = Grid.MapBounds();
        List<(Point oldKey, Building tower)> list = null;
        foreach (KeyValuePair<Point, Building> item in BuildingsByCell)
        {
            // Buildings inside MapBounds whose cell has a nonzero Grid.jxp value or is occupied
            // are collected first. The dictionary cannot change while it is being enumerated.
            if (rectangle.Contains(item.Key) && (Grid.jxp[item.Key.X, item.Key.Y] != 0 || Grid.IsOccupied(item.Key)))
            {
                (list ?? (list = new List<(Point, Building)>())).Add((item.Key, item.Value));
            }
        }
        if (list == null)
        {
            return;
        }
        foreach (var (point, tower) in list)
        {
            Point start = Grid.FindNearestOpenCell(point, 24);
            Point target = start;
            bool found = false;
            // The search scans squares of growing half-width 0 to 5 around the nearest open cell,
            // so at most an 11 by 11 area is checked. A building with no free cell there stays
            // where it is.
            for (int i = 0; i <= 5 && !found; i++)
            {
                for (int j = -i; j <= i && !found; j++)
                {
                    for (int k = -i; k <= i && !found; k++)
                    {
                        Point candidate = new Point(start.X + j, start.Y + k);
                        // A candidate must lie inside the grid, have a zero jxp value, be
                        // unoccupied and hold no building.
                        if (candidate.X >= 0 && candidate.Y >= 0 && candidate.X < Grid.Width() && candidate.Y < Grid.Height() && Grid.jxp[candidate.X, candidate.Y] == 0 && !Grid.IsOccupied(candidate) && !BuildingsByCell.ContainsKey(candidate))
                        {
                            target = candidate;
                            found = true;
                        }
                    }
                }
            }
            if (found && !BuildingsByCell.ContainsKey(target))
            {
                // The old key is removed before the new one is set, so the building appears under
                // only one cell.
                BuildingsByCell.Remove(point);
                tower.TilePoint(target);
                // The position is the tile index times the tile size. For example, tile (3, 2)
                // with 64-pixel tiles gives (192, 128).
                tower.Position = new Vector2(target.X * Grid.GetTileSize(), target.Y * Grid.GetTileSize());
                BuildingsByCell[target] = tower;
                GetParticleSystem()?.SpawnGlowingUpwardParticles(tower.GetAnchorPoint(), 8, new Color(180, 220, 255), 1.1f);
            }
        }
    }

    internal Building FindTowerByType(string faType)
    {
        // This returns the first match in dictionary order, or null. When several buildings share
        // a kind, which one is returned is not defined.
        foreach (Building value in BuildingsByCell.Values)
        {
            if (value != null && value.Kind == faType)
            {
                return value;
            }
        }
        return null;
    }

    private static SaveLoad.RoguelikeSavedItem ToSavedItem(global::Items.ItemDefinition faItem)
    {
        // Each saved field takes the member named on its line, whatever the names suggest. For
        // example, ItemId comes from Quantity. A null MaxCharges is stored as -1, and a null Name
        // becomes StringTable.t().
        return new SaveLoad.RoguelikeSavedItem
        {
            ItemId = faItem.Quantity,
            IconIndex = faItem.Charges,
            Name = (faItem.Name ?? StringTable.t()),
            Rarity = (int)faItem.Rarity,
            Damage = faItem.Weight,
            Crit = faItem.Value,
            Armor = faItem.MaxStack,
            Health = faItem.Durability,
            AttackSpeed = faItem.MinDamage,
            DamagePct = faItem.MaxDamage,
            HealthPct = faItem.Range,
            DoTPct = faItem.Speed,
            AbilityPct = faItem.Sharpness,
            Trait = (byte)faItem.Traits,
            Curse = (byte)faItem.Effect,
            Element = (byte)faItem.Element,
            WaveLevel = faItem.Rank,
            TowerType = faItem.Tags,
            AbilityId = (faItem.MaxCharges ?? (-1)),
            IsUniqueAbility = faItem.IsEnabled,
            ManaCost = faItem.Tier,
            Cooldown = faItem.Radius,
            AbilityName = faItem.Tooltip,
            Description = faItem.Subtitle
        };
    }
}
