/*
 * Keeps the run's wager entries and moves each one through acceptance, per-wave arming, progress
 * from game events, and a verdict of honored, failed or refunded. Outcome 0 marks an open entry, 1
 * an honored one and -1 a failed or refunded one. Honor and Fail return early on a settled entry,
 * so a verdict is applied only once. AdvanceWave arms entries for a wave, event handlers and the
 * frame tick feed their progress, and OnWaveStart settles whatever is still armed before disarming
 * everything and applying deadlines. Settled entries stay listed for a few seconds so the panel
 * can show their result, and only open entries are carried through save and load.
 */
using System;
using System.Collections.Generic;
using EvvaBex.Interfaces;
using EvvaBex.SaveLoad;
using f;
using Game;
using Game.Ui;
using Gameplay;
using Gameplay.Ui;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boss
{
    /// <summary>
    /// The run's wagers: accepting, tracking, settling, drawing and saving them.
    /// </summary>
    internal static class TrialManager
    {
        /// <summary>
        /// Lower bound of GetEnemyGoal, and the value GetSlotBonus returns while a Step0 entry is
        /// armed.
        /// </summary>
        internal const int MinEnemyGoal = 20;
        /// <summary>
        /// Goal for Step1 entries, and the upper bound of GetEnemyGoal.
        /// </summary>
        internal const int KillGoal = 50;
        /// <summary>
        /// Number of elite hits a Step2 entry needs.
        /// </summary>
        internal const int WaveStep = 5;
        /// <summary>
        /// Damage total a Step3 entry needs.
        /// </summary>
        internal const int DamageGoal = 1000;
        /// <summary>
        /// Added to the hero's DamageMult when a Step3 entry is honored.
        /// </summary>
        internal const float HealthBonusRate = 0.15f;
        /// <summary>
        /// Returned by GetSpeedMultiplier.
        /// </summary>
        internal const float SpeedBoost = 2.5f;
        /// <summary>
        /// Seconds on a Step4 entry's timer when it arms, and the denominator of its panel bar.
        /// </summary>
        internal const float ShortTimer = 30f;
        /// <summary>
        /// Seconds the hero must spend inside the Step6 ring to be honored.
        /// </summary>
        internal const float LongTimer = 45f;
        /// <summary>
        /// Radius of the Step6 ring in world units, compared squared against squared distances so
        /// no square root is taken.
        /// </summary>
        internal const float RingRadius = 450f;
        /// <summary>
        /// Goal for Step7 entries.
        /// </summary>
        internal const int KillCountGoal = 3;
        /// <summary>
        /// Added to the hero's AbilityDamageBonus when a Step7 entry is honored.
        /// </summary>
        internal const float SpeedPenalty = 0.3f;
        /// <summary>
        /// Goal for Step8 entries, as shown on the panel and bar; the settle check and the payout
        /// use a literal 5000 of the same value.
        /// </summary>
        internal const int GoldGoal = 5000;
        /// <summary>
        /// Minimum currentStage before Step4 can be offered.
        /// </summary>
        internal const int HealthRewardLimit = 4;
        /// <summary>
        /// CanOffer refuses any new entry once this many are open.
        /// </summary>
        internal const int MaxActiveTrials = 3;
        /// <summary>
        /// Step12 is offered only when HealthCurrent is at least this, so taking its one-point
        /// stake leaves at least 1.
        /// </summary>
        internal const int StackIncrement = 2;
        /// <summary>
        /// Rarity of each queued drop that Tick releases after a Step2 entry is honored.
        /// </summary>
        internal const rarity RewardRarity = rarity.LEGENDARY;
        /// <summary>
        /// Seconds a settled entry stays in the list before Tick removes it; the panel fades it out
        /// over the last 1.2 of these seconds.
        /// </summary>
        private const float FadeDuration = 7f;
        /// <summary>
        /// Set by OnBossSlain, cleared by Reset, and carried through save and load.
        /// </summary>
        internal static bool TrophyPending;
        /// <summary>
        /// Reward drops still owed. Tick releases one per call in which game.CanAct() is true, so
        /// several honors in one frame are spread over later frames.
        /// </summary>
        private static int pendingRewards;

        #region State

        /// <summary>
        /// Entries in acceptance order, which is also the panel's drawing order; settled entries
        /// linger until their fade ends.
        /// </summary>
        private static readonly List<TrialEntry> trials = new List<TrialEntry>();
        /// <summary>
        /// -1 means no boss has been slain yet this run.
        /// </summary>
        internal static int LastSlainBoss = -1;
        /// <summary>
        /// Exposes the live list read-only, so callers see later changes.
        /// </summary>
        internal static IReadOnlyList<TrialEntry> GetTrials() => trials;

        /// <summary>
        /// Counts open entries only; settled entries that are still fading do not count toward
        /// MaxActiveTrials.
        /// </summary>
        internal static int CountActive()
        {
            int count = 0;
            foreach (TrialEntry trial in trials) if (trial.Outcome == 0) count++;
            return count;
        }

        /// <summary>
        /// True when an open entry of this kind exists, armed or not; CanOffer uses it to refuse
        /// duplicates.
        /// </summary>
        internal static bool IsActive(ProgressStage kind)
        {
            foreach (TrialEntry trial in trials) if (trial.Outcome == 0 && trial.Kind == kind) return true;
            return false;
        }

        /// <summary>
        /// Like IsActive, but the entry must also be armed for the current wave.
        /// </summary>
        private static bool IsArmed(ProgressStage kind)
        {
            foreach (TrialEntry trial in trials) if (trial.Outcome == 0 && trial.Armed && trial.Kind == kind) return true;
            return false;
        }

        /// <summary>
        /// Returns 20 while an open Step0 entry is armed for the wave, otherwise 0.
        /// </summary>
        internal static int GetSlotBonus() => trials.Count > 0 && IsArmed(ProgressStage.Step0) ? MinEnemyGoal : 0;

        /// <summary>
        /// Returns the boost from the moment a Step3 entry is accepted until AdvanceWave triggers
        /// it on a challenge wave; returns 1 after that, or when no such entry is open.
        /// </summary>
        internal static float GetSpeedMultiplier()
        {
            foreach (TrialEntry trial in trials) if (trial.Outcome == 0 && trial.Kind == ProgressStage.Step3 && !trial.Triggered) return SpeedBoost;
            return 1f;
        }

        /// <summary>
        /// True while an open Step10 entry is armed for the wave.
        /// </summary>
        internal static bool IsPenaltyActive() => trials.Count > 0 && IsArmed(ProgressStage.Step10);

        /// <summary>
        /// Clears every entry along with the boss and reward state, for a fresh run.
        /// </summary>
        internal static void Reset()
        {
            trials.Clear();
            LastSlainBoss = -1;
            TrophyPending = false;
            pendingRewards = 0;
        }

        #endregion

        #region Names and acceptance

        /// <summary>
        /// Maps each kind to its localized display name, with a fallback for any value outside
        /// Step0 to Step12.
        /// </summary>
        internal static string GetTrialName(ProgressStage kind)
        {
            switch (kind)
            {
                case ProgressStage.Step0: return LocalizedText.aKw();
                case ProgressStage.Step1: return LocalizedText.aKX();
                case ProgressStage.Step2: return LocalizedText.aKx();
                case ProgressStage.Step3: return LocalizedText.aKY();
                case ProgressStage.Step4: return LocalizedText.aKy();
                case ProgressStage.Step5: return LocalizedText.aKZ();
                case ProgressStage.Step6: return LocalizedText.aKz();
                case ProgressStage.Step7: return LocalizedText.akA();
                case ProgressStage.Step8: return LocalizedText.aka();
                case ProgressStage.Step9: return LocalizedText.akB();
                case ProgressStage.Step10: return LocalizedText.akb();
                case ProgressStage.Step11: return LocalizedText.akC();
                case ProgressStage.Step12: return LocalizedText.akc();
                default: return LocalizedText.akD();
            }
        }

        /// <summary>
        /// Step11 and Step12 take a stake at acceptance and are honored by a boss kill on a
        /// checkpoint wave. When their deadline passes without them ever arming, they are refunded
        /// instead of failed. They also get their own log and panel wording.
        /// </summary>
        internal static bool IsBuffKind(ProgressStage kind) => kind == ProgressStage.Step11 || kind == ProgressStage.Step12;

        /// <summary>The next multiple of five strictly after <paramref name="value"/>.</summary>
        internal static int RoundUpToFive(int value) => value / 5 * 5 + 5;

        /// <summary>
        /// Leaves multiples of five unchanged: 7 becomes 10 and 10 stays 10, while
        /// RoundUpToFive(10) gives 15.
        /// </summary>
        internal static int RoundToFive(int value) => value % 5 != 0 ? RoundUpToFive(value) : value;

        /// <summary>
        /// Corruption plus 10, kept between 20 and 50: corruption 5 gives 20, 25 gives 35, and 60
        /// gives 50.
        /// </summary>
        internal static int GetEnemyGoal()
        {
            int n = MainGame.Instance().Corruption;
            return Math.Min(KillGoal, Math.Max(n + 10, MinEnemyGoal));
        }

        /// <summary>
        /// Half the player's gold, rounded down to a multiple of 100 and kept between 0 and 50000;
        /// with no player it is 0. For example, 1234 gold gives 617, then 600, and 150000 gold
        /// gives 75000, which is clamped to 50000.
        /// </summary>
        internal static long GetStakeAmount()
        {
            return Math.Clamp((MainGame.Instance().Player?.Gold ?? 0) / 2L / 100 * 100, 0L, 50000L);
        }

        /// <summary>
        /// Refuses when no hero is on screen, when the kind is already open, or when
        /// MaxActiveTrials entries are open. It then applies a condition per kind. Step1 and Step4
        /// are not offered once the hero already holds the flag their reward sets. Step11 needs a
        /// stake of at least 500, which means at least 1000 gold.
        /// </summary>
        internal static bool CanOffer(ProgressStage kind)
        {
            MainGame game = MainGame.Instance();
            Hero hero = game.GetScreen();
            if (hero == null || IsActive(kind) || CountActive() >= MaxActiveTrials) return false;
            switch (kind)
            {
                case ProgressStage.Step1: return !hero.GuardianAngel;
                case ProgressStage.Step4: return !hero.EchoCast && game.currentStage >= HealthRewardLimit;
                case ProgressStage.Step5: return game.HealthMax < 5;
                case ProgressStage.Step9: return game.Corruption <= 40;
                case ProgressStage.Step11: return GetStakeAmount() >= 500;
                case ProgressStage.Step12: return game.HealthCurrent >= StackIncrement;
                default: return true;
            }
        }

        /// <summary>
        /// Does nothing until the world is ready. Most kinds get a deadline four waves after
        /// acceptance, and the switch sets goals and overrides deadlines per kind. Step11 and
        /// Step12 collect their stake here, which Honor and Refund later pay against.
        /// </summary>
        internal static void Accept(ProgressStage kind)
        {
            MainGame game = MainGame.Instance();
            if (!game.IsWorldReady()) return;
            // A currentStage of 0 is treated as wave 1.
            int wave = Math.Max(1, game.currentStage);
            TrialEntry trial = new TrialEntry
            {
                Kind = kind,
                AcceptedWave = wave,
                DeadlineWave = wave + 4,
            };
            switch (kind)
            {
                case ProgressStage.Step1: trial.Goal = KillGoal; break;
                case ProgressStage.Step2: trial.Goal = WaveStep; break;
                case ProgressStage.Step3: trial.Goal = DamageGoal; break;
                case ProgressStage.Step6: trial.Goal = 45; break;
                case ProgressStage.Step7: trial.Goal = KillCountGoal; break;
                // Fixed at acceptance from the current corruption, so later changes to corruption
                // do not move the goal.
                case ProgressStage.Step9: trial.Goal = GetEnemyGoal(); break;
                // Accepted at wave 7, the deadline becomes 10; accepted at wave 10, it stays 10.
                case ProgressStage.Step5: trial.DeadlineWave = RoundToFive(wave); break;
                // Settles at the next multiple of five strictly after acceptance: wave 10 gives
                // 15, and wave 12 also gives 15.
                case ProgressStage.Step8:
                    trial.Goal = GoldGoal;
                    trial.DeadlineWave = RoundUpToFive(wave);
                    break;
                case ProgressStage.Step11:
                    trial.DeadlineWave = RoundToFive(wave);
                    trial.Stake = GetStakeAmount();
                    // The stake is deducted at once and never takes gold below zero; with 1234
                    // gold, the 600 stake leaves 634.
                    if (game.Player is not null) game.Player.Gold = (int)Math.Max(0L, game.Player.Gold - trial.Stake);
                    break;
                case ProgressStage.Step12:
                    trial.DeadlineWave = RoundToFive(wave);
                    trial.Stake = 1L;
                    // One health point is the stake, but health never drops below 1 here.
                    game.HealthCurrent = Math.Max(1, game.HealthCurrent - 1);
                    break;
            }

            trials.Add(trial);
            // Buff kinds and plain wagers get different wording around the name.
            Log((IsBuffKind(kind) ? LocalizedText.iN() : LocalizedText.akd()) + GetTrialName(kind) + (IsBuffKind(kind) ? LocalizedText.ake() : LocalizedText.akE()));
        }

        #endregion

        #region Progress

        /// <summary>
        /// Resets each open entry's per-wave state and decides whether it is armed for this wave,
        /// based on the caller's challengeWave and checkpointWave flags. Entries whose deadline is
        /// already behind the wave are reset but never armed, which leaves them for OnWaveStart to
        /// settle. Step8 is the only kind that can be settled here.
        /// </summary>
        internal static void AdvanceWave(int wave, bool challengeWave, bool checkpointWave)
        {
            if (trials.Count == 0) return;
            MainGame game = MainGame.Instance();
            bool refreshStats = false;
            foreach (TrialEntry trial in trials)
            {
                if (trial.Outcome != 0) continue;
                // These fields are cleared for every open entry, including those past their
                // deadline, so nothing from the previous wave carries into this one.
                trial.Armed = false;
                trial.GoalReached = false;
                trial.Timer = 0f;
                trial.HoldTime = 0f;
                trial.Countdown = 0f;
                trial.Anchored = false;
                if (wave > trial.DeadlineWave) continue;
                switch (trial.Kind)
                {
                    case ProgressStage.Step1:
                    case ProgressStage.Step6:
                        trial.Progress = 0;
                        // Step1 and Step6 restart their count every wave and arm only on challenge
                        // waves. An armed Step6 then waits 2.5 seconds in Tick before its ring is
                        // anchored.
                        trial.Armed = challengeWave;
                        if (trial.Armed && trial.Kind == ProgressStage.Step6) trial.Countdown = 2.5f;
                        break;
                    case ProgressStage.Step0:
                    case ProgressStage.Step3:
                    case ProgressStage.Step4:
                    case ProgressStage.Step10:
                        // These four kinds fire only once. Triggered stays true afterwards, so a
                        // later challenge wave does not arm them again.
                        if (!challengeWave || trial.Triggered) break;
                        trial.Triggered = true;
                        trial.Armed = true;
                        if (trial.Kind == ProgressStage.Step3)
                        {
                            trial.Progress = 0;
                            ShowBanner(GetTrialName(trial.Kind), new Color(255, 90, 70));
                            // The literal 1000 matches DamageGoal.
                            Log($"{LocalizedText.akF()}{1000}{LocalizedText.akf()}");
                            break;
                        }

                        if (trial.Kind == ProgressStage.Step0)
                        {
                            // Stats are recalculated once after the loop, not once per entry.
                            refreshStats = true;
                            ShowBanner(GetTrialName(trial.Kind), new Color(215, 70, 230));
                            // The figure shown is corruption plus 20, the same amount GetSlotBonus
                            // now returns.
                            Log($"{LocalizedText.akG()}{game.Corruption + 20}{LocalizedText.akg()}");
                            break;
                        }

                        if (trial.Kind == ProgressStage.Step10)
                        {
                            ShowBanner(GetTrialName(trial.Kind), new Color(120, 220, 255));
                            Log(LocalizedText.akH());
                            break;
                        }

                        // Only Step4 reaches this point; its timer starts at 30 seconds and Tick
                        // drains it.
                        trial.Timer = ShortTimer;
                        if (!game.IsSelecting()) game.IsGrounded = true;
                        ShowBanner(GetTrialName(trial.Kind), new Color(200, 160, 255));
                        Log($"{LocalizedText.akh()}{ShortTimer.ToString(LocalizedText.Dr())}{LocalizedText.akI()}");
                        break;
                    case ProgressStage.Step2:
                        // Step2 is armed on every wave, so elite hits always count.
                        trial.Armed = true;
                        // Stake is reused to remember the last wave that raised SlideCount.
                        // SlideCount therefore grows by one per challenge wave after the accepted
                        // one, even if AdvanceWave runs twice for the same wave.
                        if (!challengeWave || wave <= trial.AcceptedWave || trial.Stake == wave) break;
                        trial.Stake = wave;
                        game.SlideCount++;
                        break;
                    case ProgressStage.Step7:
                    case ProgressStage.Step9:
                        trial.Armed = true;
                        break;
                    case ProgressStage.Step5:
                    case ProgressStage.Step11:
                    case ProgressStage.Step12:
                        // These kinds arm only on checkpoint waves. Triggered records that they
                        // armed at least once, and OnWaveStart reads it to choose refund over
                        // failure for the buff kinds.
                        trial.Armed = checkpointWave;
                        if (trial.Armed) trial.Triggered = true;
                        break;
                    // The guard settles Step8 only on a checkpoint wave after the accepted one; on
                    // other waves no case matches and the entry stays open.
                    case ProgressStage.Step8 when checkpointWave && wave > trial.AcceptedWave:
                        long gold = game.Player?.Gold ?? 0;
                        // Checks the gold held at this moment, counting a missing player as 0
                        // gold.
                        if (gold >= 5000) Honor(trial);
                        else Fail(trial, $"{LocalizedText.aki()}{gold}{LocalizedText.akJ()}");
                        break;
                }
            }

            // Uses game.Hero alone, whereas Honor falls back to GetScreen.
            if (refreshStats) game.Hero?.RecalculateStats();
        }

        /// <summary>
        /// Adds one to each armed, open Step1 entry that has not reached its goal, and marks it
        /// reached when the count hits Goal. OnWaveStart honors Step1 only when the count stayed
        /// below Goal, so reaching Goal forfeits that wave. With Goal 50, the fiftieth call sets
        /// GoalReached.
        /// </summary>
        internal static void TickProgress()
        {
            if (trials.Count == 0) return;
            foreach (TrialEntry trial in trials)
                if (trial.Outcome == 0 && trial.Armed && trial.Kind == ProgressStage.Step1 && !trial.GoalReached)
                {
                    trial.Progress++;
                    if (trial.Progress >= trial.Goal)
                    {
                        trial.GoalReached = true;
                        Log(LocalizedText.akj());
                    }
                }
        }

        /// <summary>
        /// Marks each armed, open Step7 entry as reached for this wave, which stops OnWaveStart
        /// from counting the wave toward its goal.
        /// </summary>
        internal static void TickCompletion()
        {
            if (trials.Count == 0) return;
            foreach (TrialEntry trial in trials)
                if (trial.Outcome == 0 && trial.Armed && trial.Kind == ProgressStage.Step7 && !trial.GoalReached)
                {
                    trial.GoalReached = true;
                    Log(LocalizedText.akK());
                }
        }

        /// <summary>
        /// Called with each hit's target and damage. Honor only changes fields, so the list is not
        /// modified while the loop walks it.
        /// </summary>
        internal static void OnDamageDealt(Creature target, int amount)
        {
            if (trials.Count == 0 || target is null) return;
            // A target counts as elite when any one of these five checks holds.
            bool isElite = target.IsStunned() || target.IsEmpowered() || target.HasSpecial() || target.IsHighlighted() || target.IsShrunk();
            for (int i = 0; i < trials.Count; i++)
            {
                TrialEntry trial = trials[i];
                if (trial.Outcome != 0 || !trial.Armed) continue;
                switch (trial.Kind)
                {
                    case ProgressStage.Step3:
                        // Every hit adds at least 1, so zero-damage hits still count; with Goal
                        // 1000, the entry is honored once the sum reaches 1000.
                        trial.Progress += Math.Max(1, amount);
                        if (trial.Progress >= trial.Goal) Honor(trial);
                        break;
                    case ProgressStage.Step2:
                        if (!isElite) break;
                        trial.Progress++;
                        if (trial.Progress >= trial.Goal) Honor(trial);
                        break;
                    case ProgressStage.Step4:
                        // The target must be shrunk at the moment of the hit.
                        if (target.IsShrunk()) Honor(trial);
                        break;
                }
            }
        }

        /// <summary>
        /// Records the boss and sets TrophyPending even when no entries exist, then settles armed
        /// Step5 entries and armed buff kinds.
        /// </summary>
        internal static void OnBossSlain(int boss)
        {
            LastSlainBoss = boss;
            TrophyPending = true;
            if (trials.Count == 0) return;
            MainGame game = MainGame.Instance();
            for (int i = 0; i < trials.Count; i++)
            {
                TrialEntry trial = trials[i];
                if (trial.Outcome != 0 || !trial.Armed) continue;
                if (trial.Kind == ProgressStage.Step5)
                {
                    // With fieldOfView 100 and Stamina 60, above is 40 and half is 50, so the
                    // entry is honored unless IsBlocking is set. With Stamina 40, above is 60,
                    // which exceeds 50, so it fails.
                    float half = game.fieldOfView * 0.5f;
                    float above = game.fieldOfView - game.Stamina;
                    if (!game.IsBlocking && above <= half) Honor(trial);
                    else Fail(trial, $"{LocalizedText.akk()}{above.ToString(LocalizedText.Dr())}{LocalizedText.akL()}{half.ToString(LocalizedText.Dr())}{LocalizedText.akl()}");
                    continue;
                }

                // Buff kinds arm only on checkpoint waves, so a boss slain on such a wave honors
                // them.
                if (IsBuffKind(trial.Kind)) Honor(trial);
            }
        }

        #endregion

        #region Per frame

        /// <summary>
        /// Runs when a room is cleared and acts only on armed entries. Most armed kinds fail here,
        /// Step7's current wave stops counting, and Step1 and Step6 are disarmed, so OnWaveStart
        /// neither honors nor fails them for this wave.
        /// </summary>
        internal static void OnRoomCleared()
        {
            if (trials.Count == 0) return;
            bool refreshStats = false;
            for (int i = 0; i < trials.Count; i++)
            {
                TrialEntry trial = trials[i];
                if (trial.Outcome != 0 || !trial.Armed) continue;
                switch (trial.Kind)
                {
                    // Failing Step0 disarms it, which ends its slot bonus, so stats are
                    // recalculated after the loop.
                    case ProgressStage.Step0:
                        refreshStats = true;
                        Fail(trial, LocalizedText.akM());
                        break;

                    case ProgressStage.Step3:
                    case ProgressStage.Step4:
                    case ProgressStage.Step5:
                    case ProgressStage.Step10:
                        Fail(trial, LocalizedText.akM());
                        break;
                    // Buff kinds fail with their own reason text and keep nothing of the stake.
                    case ProgressStage.Step11:
                    case ProgressStage.Step12:
                        Fail(trial, LocalizedText.akm());
                        break;
                    case ProgressStage.Step7:
                        trial.GoalReached = true;
                        break;
                    case ProgressStage.Step1:
                    case ProgressStage.Step6:
                        trial.Armed = false;
                        break;
                }
            }

            if (refreshStats) MainGame.Instance().Hero?.RecalculateStats();
        }

        /// <summary>
        /// Settles what each armed, open entry achieved in the wave just ended, then disarms every
        /// open entry and applies deadlines. The armed branch runs before the deadline check, so an
        /// entry honored here is not also failed by its deadline.
        /// </summary>
        internal static void OnWaveStart(int wave)
        {
            if (trials.Count == 0) return;
            MainGame game = MainGame.Instance();
            bool refreshStats = false;
            for (int i = 0; i < trials.Count; i++)
            {
                TrialEntry trial = trials[i];
                if (trial.Outcome != 0) continue;
                if (trial.Armed)
                {
                    switch (trial.Kind)
                    {
                        case ProgressStage.Step1:
                            // Honored only when the count stayed below Goal. Reaching Goal, or
                            // being disarmed by a room clear, forfeits the wave, and the wager
                            // continues until its deadline.
                            if (!trial.GoalReached && trial.Progress < trial.Goal) Honor(trial);
                            break;
                        case ProgressStage.Step0:
                            refreshStats = true;
                            Honor(trial);
                            break;
                        case ProgressStage.Step10:
                            Honor(trial);
                            break;
                        // A Step4 entry that is still armed means no hit on a shrunk target landed
                        // in time.
                        case ProgressStage.Step4:
                            Fail(trial, LocalizedText.akN());
                            break;
                        case ProgressStage.Step3:
                            // A Step3 entry that is still armed fell short of its damage total;
                            // the reason shows progress against goal.
                            Fail(trial, $"{LocalizedText.aki()}{trial.Progress}{LocalizedText.Kt()}{trial.Goal}{LocalizedText.akn()}");
                            break;
                        case ProgressStage.Step7:
                            // Each armed wave in which GoalReached stayed false adds one; with
                            // Goal 3, the third such wave honors the entry.
                            if (trial.GoalReached) break;
                            trial.Progress++;
                            if (trial.Progress >= trial.Goal) Honor(trial);
                            break;
                        case ProgressStage.Step9:
                            // Compared with the goal fixed at acceptance; below it, the entry
                            // waits for a later wave.
                            if (game.Corruption >= trial.Goal) Honor(trial);
                            break;
                    }
                }

                trial.Armed = false;
                // From the deadline wave onward, every still-open entry is settled. Step11 and
                // Step12 entries that never armed get their stake back through Refund, and every
                // other entry fails. With DeadlineWave 10, the call for wave 10 settles the entry.
                if (trial.Outcome != 0 || wave < trial.DeadlineWave) continue;
                if (IsBuffKind(trial.Kind) && !trial.Triggered) Refund(trial);
                else Fail(trial, LocalizedText.akO());
            }

            if (refreshStats) game.Hero?.RecalculateStats();
        }

        /// <summary>
        /// Called with elapsed seconds. It releases at most one queued reward drop, then walks the
        /// list backwards so that RemoveAt does not skip entries, removing settled ones once their
        /// fade is over. Timed kinds advance only while spawning is on and the hero is alive.
        /// </summary>
        internal static void Tick(float delta)
        {
            MainGame game = MainGame.Instance();
            if (pendingRewards > 0 && game.CanAct())
            {
                pendingRewards--;
                game.DropLoot(RewardRarity, 3);
            }

            if (trials.Count == 0) return;
            Hero hero = game.Hero;
            // When this is false, armed countdowns, timers and hold times pause instead of
            // running.
            bool live = game.CanSpawn && hero is not null && !hero.IsDead();
            for (int i = trials.Count - 1; i >= 0; i--)
            {
                TrialEntry trial = trials[i];
                if (trial.Outcome != 0)
                {
                    trial.FadeTime += delta;
                    if (trial.FadeTime >= FadeDuration) trials.RemoveAt(i);
                    continue;
                }

                if (!trial.Armed || !live) continue;
                if (trial.Kind == ProgressStage.Step6)
                {
                    if (!trial.Anchored)
                    {
                        trial.Countdown -= delta;
                        if (trial.Countdown <= 0f)
                        {
                            // The anchor is the hero's position when the countdown runs out, and
                            // it stays fixed for the rest of the wave.
                            trial.Anchor = hero.Position;
                            trial.Anchored = true;
                            game.Particles()?.SpawnShockwaveRing(trial.Anchor, RingRadius, new Color(255, 210, 110), 0.7f, 10f);
                            Log($"{LocalizedText.ako()}{45f.ToString(LocalizedText.Dr())}{LocalizedText.akP()}");
                        }
                    }
                    else if (Vector2.DistanceSquared(hero.Position, trial.Anchor) <= RingRadius * RingRadius)
                    {
                        // Time accrues only while the hero is inside the ring; leaving pauses it
                        // without resetting it. Progress is the whole seconds held, so 12.7
                        // seconds shows as 12.
                        trial.HoldTime += delta;
                        trial.Progress = (int)trial.HoldTime;
                        if (trial.HoldTime >= LongTimer) Honor(trial);
                    }
                }
                else if (trial.Kind == ProgressStage.Step4 && !game.HasShieldCharge())
                {
                    // The timer drains only while the player has no shield charge, and the entry
                    // fails when it reaches 0.
                    trial.Timer -= delta;
                    if (trial.Timer <= 0f) Fail(trial, LocalizedText.akN());
                }
            }
        }

        #endregion

        #region Verdicts

        /// <summary>
        /// Settles an open entry as honored, grants the reward for its kind, logs it, and plays
        /// effects on a living hero. It returns at once on a settled entry, so several events
        /// honoring the same entry grant only one reward.
        /// </summary>
        private static void Honor(TrialEntry trial)
        {
            if (trial.Outcome != 0) return;
            trial.Outcome = 1;
            trial.Armed = false;
            MainGame game = MainGame.Instance();
            // Falls back to GetScreen when game.Hero is null. If both are null, hero rewards are
            // skipped, while health, gold and item rewards still apply.
            Hero hero = game.Hero ?? game.GetScreen();
            // Item tiers follow the current stage, with a minimum of 1.
            int tier = Math.Max(1, game.currentStage);
            string reward;
            Color color;
            switch (trial.Kind)
            {
                case ProgressStage.Step0:
                    reward = LocalizedText.akp();
                    Item godlyItem = ItemFactory.CreateItem(tier, rarity.GODLY, false) as Item;
                    if (godlyItem is not null) CardPainter.ShowItem(godlyItem);
                    break;
                case ProgressStage.Step1:
                    reward = LocalizedText.Vo();
                    if (hero is not null) hero.GuardianAngel = true;
                    break;
                case ProgressStage.Step2:
                    reward = LocalizedText.akQ();
                    // The drop is only queued here; Tick releases it.
                    pendingRewards++;
                    break;
                case ProgressStage.Step3:
                    reward = LocalizedText.akq();
                    if (hero is not null)
                    {
                        hero.DamageMult += HealthBonusRate;
                        hero.RecalculateStats();
                    }

                    break;
                case ProgressStage.Step4:
                    reward = LocalizedText.akR();
                    if (hero is not null) hero.EchoCast = true;
                    break;
                case ProgressStage.Step5:
                    reward = LocalizedText.akr();
                    game.HealthMax++;
                    game.HealthCurrent = Math.Min(game.HealthMax, game.HealthCurrent + 1);
                    break;
                case ProgressStage.Step6:
                    if (hero is not null)
                    {
                        // The first honor sets Bulwark and adds 10 armor; each later one adds 20.
                        bool upgrade = hero.Bulwark;
                        hero.Bulwark = true;
                        hero.ArmorBonus += upgrade ? 20 : 10;
                        hero.RecalculateStats();
                        reward = upgrade ? LocalizedText.aks() : LocalizedText.akS();
                    }
                    else reward = LocalizedText.Vl();

                    break;
                case ProgressStage.Step7:
                    reward = LocalizedText.akT();
                    if (hero is not null)
                    {
                        hero.AbilityDamageBonus += SpeedPenalty;
                        hero.RecalculateStats();
                    }

                    break;
                case ProgressStage.Step8:
                    // The literal 5000 equals GoldGoal.
                    reward = $"{5000}{LocalizedText.JQ()}";
                    if (game.Player is not null) game.Player.Gold += 5000;
                    break;
                case ProgressStage.Step9:
                    reward = LocalizedText.akt();
                    Item bonusItem = ItemFactory.CreateRandomItem(tier) as Item;
                    if (bonusItem is not null)
                    {
                        bonusItem.AddEffect(EffectKind.Blessed);
                        CardPainter.ShowItem(bonusItem);
                    }

                    break;
                case ProgressStage.Step10:
                    reward = LocalizedText.akU();
                    if (hero is not null) hero.EngineerStacks++;
                    break;
                case ProgressStage.Step11:
                    // Pays twice the stake taken at acceptance, so a 600 stake returns 1200, a net
                    // gain of 600. Stakes are capped at 50000, so the doubled amount fits the int
                    // cast.
                    reward = $"{trial.Stake * 2}{LocalizedText.JQ()}";
                    if (game.Player is not null) game.Player.Gold += (int)(trial.Stake * 2);
                    break;
                case ProgressStage.Step12:
                    reward = LocalizedText.aku();
                    // Heals 2, first raising HealthMax by one when the heal would exceed it and
                    // HealthMax is below 5. With HealthMax 4 and HealthCurrent 3, HealthMax
                    // becomes 5 and HealthCurrent becomes 5.
                    if (game.HealthCurrent + 2 > game.HealthMax && game.HealthMax < 5) game.HealthMax++;
                    game.HealthCurrent = Math.Min(game.HealthMax, game.HealthCurrent + 2);
                    break;
                default:
                    reward = LocalizedText.akV();
                    break;
            }

            hero?.SetCharging(true);
            // The panel shows ResultText until the entry fades.
            trial.ResultText = LocalizedText.akv() + reward;
            Log($"{LocalizedText.GN()}{(IsBuffKind(trial.Kind) ? LocalizedText.akW() : LocalizedText.akD())}{LocalizedText.Fz()}{GetTrialName(trial.Kind)}{LocalizedText.akw()}{reward}{LocalizedText.bS()}");
            color = new Color(255, 215, 100);
            // Effects are skipped when the hero is missing or dead; the reward above has already
            // been applied.
            if (hero is not null && !hero.IsDead())
            {
                game.Particles()?.SpawnDivinePillar(hero.Position, 40, Color.White, color, 620f, 60f);
                game.Particles()?.SpawnShockwaveRing(hero.Position, 520f, color, 0.7f, 12f);
                FloatingText.Spawn($"{LocalizedText.akX()}{(int)trial.Kind}{LocalizedText.bZ()}{trial.AcceptedWave}", IsBuffKind(trial.Kind) ? LocalizedText.akY() : LocalizedText.akx(), hero.Position + new Vector2(0f, -230f), color, false, false, null, false, false, 1.9f, false, 0f);
            }
        }

        /// <summary>
        /// Returns a buff kind's stake: gold for Step11, or one health point capped at HealthMax
        /// for Step12. It closes the entry with Outcome -1, like a failure, but with its own result
        /// text. Unlike Honor and Fail it does not check Outcome; OnWaveStart calls it only for
        /// open entries.
        /// </summary>
        private static void Refund(TrialEntry trial)
        {
            MainGame game = MainGame.Instance();
            if (trial.Kind == ProgressStage.Step11 && game.Player is not null) game.Player.Gold += (int)trial.Stake;
            else if (trial.Kind == ProgressStage.Step12) game.HealthCurrent = Math.Min(game.HealthMax, game.HealthCurrent + 1);
            trial.Outcome = -1;
            trial.Armed = false;
            trial.ResultText = LocalizedText.aky();
            Log(LocalizedText.iN() + GetTrialName(trial.Kind) + LocalizedText.akZ());
        }

        /// <summary>
        /// Closes an open entry as failed, with no reward and no stake returned, and does nothing
        /// on a settled entry. The reason goes into the log only, not into ResultText.
        /// </summary>
        private static void Fail(TrialEntry trial, string reason)
        {
            if (trial.Outcome != 0) return;
            trial.Outcome = -1;
            trial.Armed = false;
            trial.ResultText = IsBuffKind(trial.Kind) ? LocalizedText.aLA() : LocalizedText.akz();
            Log($"{LocalizedText.GN()}{(IsBuffKind(trial.Kind) ? LocalizedText.akW() : LocalizedText.akD())}{LocalizedText.Fz()}{GetTrialName(trial.Kind)}{LocalizedText.DK()}{(IsBuffKind(trial.Kind) ? LocalizedText.aLB() : LocalizedText.aLa())}{LocalizedText.q()}{reason}{LocalizedText.BL()}");
        }

        /// <summary>
        /// Messages and LogTimes are appended in pairs, so the same index in each refers to the
        /// same message; each new message's time starts at 0.
        /// </summary>
        private static void Log(string message)
        {
            MainGame game = MainGame.Instance();
            game.Messages.Add(message);
            game.LogTimes.Add(0f);
        }

        /// <summary>
        /// Floats the text above a living hero; no banner appears when the hero is missing or dead.
        /// </summary>
        private static void ShowBanner(string text, Color color)
        {
            Hero hero = MainGame.Instance().Hero;
            if (hero is null || hero.IsDead()) return;
            FloatingText.Spawn(LocalizedText.aLb() + text, LocalizedText.aLC() + text.ToUpperInvariant(), hero.Position + new Vector2(0f, -210f), color, false, false, null, false, false, 1.6f, false, 0f);
        }

        #endregion

        #region Presentation

        /// <summary>
        /// Builds the second line of a panel row: the result text once the entry is settled,
        /// otherwise live progress for its kind, partly read from game state at draw time.
        /// </summary>
        private static string GetDetail(TrialEntry trial)
        {
            MainGame game = MainGame.Instance();
            if (trial.Outcome != 0) return trial.ResultText ?? (trial.Outcome > 0 ? LocalizedText.aLc() : LocalizedText.akz());
            switch (trial.Kind)
            {
                case ProgressStage.Step0:
                    return trial.Armed ? $"{LocalizedText.aLd()}{20}{LocalizedText.aLE()}" : LocalizedText.aLD();
                case ProgressStage.Step1:
                    if (!trial.Armed) return LocalizedText.aLD();
                    // Shows progress against Goal - 1, the highest count that is still honored,
                    // because reaching Goal forfeits the wave.
                    return trial.GoalReached ? LocalizedText.aLF() : $"{LocalizedText.aLe()}{trial.Progress}{LocalizedText.cp()}{trial.Goal - 1}";
                case ProgressStage.Step2:
                    return $"{LocalizedText.aLf()}{trial.Progress}{LocalizedText.cp()}{trial.Goal}{LocalizedText.aLG()}{trial.DeadlineWave}{LocalizedText.cd()}";
                case ProgressStage.Step3:
                    return trial.Armed ? $"{LocalizedText.aLg()}{trial.Progress}{LocalizedText.cp()}{trial.Goal}" : LocalizedText.aLD();
                case ProgressStage.Step4:
                    return trial.Armed ? $"{LocalizedText.aLH()}{Math.Max(0f, trial.Timer).ToString(LocalizedText.Dr())}{LocalizedText.IZ()}" : LocalizedText.aLD();
                case ProgressStage.Step5:
                    // Shows how much room is left before the deficit exceeds half of fieldOfView,
                    // never below 0; with fieldOfView 100 and Stamina 60, this is 10.
                    return trial.Armed ? $"{LocalizedText.aLh()}{Math.Max(0f, game.fieldOfView * 0.5f - (game.fieldOfView - game.Stamina)).ToString(LocalizedText.Dr())}{LocalizedText.IZ()}" : LocalizedText.aLI();
                case ProgressStage.Step6:
                    return !trial.Armed ? LocalizedText.aLD() : trial.Anchored ? $"{LocalizedText.aLJ()}{trial.Progress}{LocalizedText.cp()}{trial.Goal}{LocalizedText.IZ()}" : LocalizedText.aLi();
                case ProgressStage.Step7:
                    return !trial.GoalReached ? $"{LocalizedText.aLj()}{trial.Progress}{LocalizedText.cp()}{trial.Goal}" : $"{LocalizedText.aLj()}{trial.Progress}{LocalizedText.cp()}{trial.Goal}{LocalizedText.aLK()}";
                case ProgressStage.Step8:
                    return $"{LocalizedText.aLk()}{Math.Min(game.Player?.Gold ?? 0, 999999999)}{LocalizedText.cp()}{trial.Goal}{LocalizedText.aLL()}{trial.DeadlineWave}{LocalizedText.aLl()}";
                case ProgressStage.Step9:
                    return $"{LocalizedText.aLM()}{trial.Goal}{LocalizedText.aLm()}{game.Corruption}{LocalizedText.aHP()}";
                case ProgressStage.Step10:
                    return trial.Armed ? LocalizedText.aLN() : LocalizedText.aLD();
                case ProgressStage.Step11:
                    return $"{trial.Stake}{LocalizedText.aLn()}";
                case ProgressStage.Step12:
                    return LocalizedText.aLO();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Fraction of the panel bar to fill, from 0 to 1; settled entries show a full bar.
        /// </summary>
        private static float GetFill(TrialEntry trial)
        {
            if (trial.Outcome != 0) return 1f;
            switch (trial.Kind)
            {
                case ProgressStage.Step1:
                    // Inverted: the bar starts full and empties as the count nears Goal - 1, so
                    // with Goal 50, a count of 49 empties it. Math.Max keeps a Goal of 1 or less
                    // from dividing by zero.
                    return trial.Armed ? 1f - MathHelper.Clamp((float)trial.Progress / Math.Max(1, trial.Goal - 1), 0f, 1f) : 0f;
                case ProgressStage.Step4:
                    return trial.Armed ? MathHelper.Clamp(trial.Timer / ShortTimer, 0f, 1f) : 0f;
                case ProgressStage.Step6:
                    return MathHelper.Clamp(trial.HoldTime / LongTimer, 0f, 1f);
                case ProgressStage.Step8:
                    // Gold against goal; Math.Max keeps a zero goal loaded from a save from
                    // dividing by zero.
                    return MathHelper.Clamp((float)(MainGame.Instance().Player?.Gold ?? 0) / Math.Max(1, trial.Goal), 0f, 1f);
                case ProgressStage.Step9:
                    return MathHelper.Clamp((float)MainGame.Instance().Corruption / Math.Max(1, trial.Goal), 0f, 1f);
                case ProgressStage.Step2:
                case ProgressStage.Step3:
                case ProgressStage.Step7:
                    return MathHelper.Clamp((float)trial.Progress / Math.Max(1, trial.Goal), 0f, 1f);
                default:
                    // Kinds without a measure show a full bar while armed and an empty one
                    // otherwise.
                    return trial.Armed ? 1f : 0f;
            }
        }

        /// <summary>
        /// Draws one row per entry, stacked downward from (left, top) in list order, and draws
        /// nothing without a font or a pixel texture.
        /// </summary>
        internal static void DrawTrialPanel(SpriteBatch spriteBatch, SpriteFont font, Texture2D pixel, int screenWidth, int screenHeight, float time, int left, int top)
        {
            if (trials.Count == 0 || font is null || pixel is null) return;
            // Scales by the smaller of width/1920 and height/1080, kept within 0.7 to 1.2: at
            // 1280x720 the ratio 0.667 becomes 0.7, and at 2560x1440 the ratio 1.333 becomes 1.2.
            float scale = MathHelper.Clamp(Math.Min(screenWidth / 1920f, screenHeight / 1080f), 0.7f, 1.2f);
            int width = (int)(440f * scale), height = (int)(68f * scale), gap = (int)(7f * scale);
            int x = left, y = top;
            Color bg = new Color(12, 10, 22);
            foreach (TrialEntry trial in trials)
            {
                // Gold for honored, red for failed or refunded, orange for open buff kinds, green
                // for armed entries, and a muted lavender for the rest.
                Color accent = trial.Outcome > 0 ? new Color(255, 215, 100) : trial.Outcome < 0 ? new Color(235, 80, 100) : IsBuffKind(trial.Kind) ? new Color(255, 170, 70) : trial.Armed ? new Color(120, 230, 160) : new Color(160, 150, 200);
                // A settled row keeps full opacity until its FadeTime passes 5.8 seconds, then
                // fades linearly to 0 at 7 seconds, when Tick removes it.
                float fade = trial.Outcome != 0 ? MathHelper.Clamp((FadeDuration - trial.FadeTime) / 1.2f, 0f, 1f) : 1f;
                // Armed rows pulse between 0.5 and 1 times full brightness.
                float pulse = trial.Armed ? 0.75f + 0.25f * MathF.Sin(time * 4f) : 1f;
                Rectangle r = new Rectangle(x, y, width, height);
                spriteBatch.Draw(pixel, r, bg * (0.78f * fade));
                spriteBatch.Draw(pixel, new Rectangle(r.X, r.Y, Math.Max(2, (int)(4f * scale)), r.Height), accent * (fade * pulse));
                spriteBatch.Draw(pixel, new Rectangle(r.X, r.Y, r.Width, 1), accent * (0.35f * fade));
                spriteBatch.Draw(pixel, new Rectangle(r.X, r.Bottom - 1, r.Width, 1), Color.Black * (0.6f * fade));
                int inset = (int)(12f * scale), fit = width - inset - (int)(8f * scale);
                string head = (IsBuffKind(trial.Kind) ? LocalizedText.aLP() : LocalizedText.aLo()) + GetTrialName(trial.Kind);
                // Shrinks the heading to fit the row width, never past 0.98 times the panel scale;
                // Math.Max avoids dividing by zero on an empty string.
                float hScale = Math.Min(0.98f * scale, fit / Math.Max(1f, font.MeasureString(head).X));
                // Each text is drawn twice, with a black copy one pixel down and right drawn
                // first, which gives a drop shadow.
                spriteBatch.DrawString(font, head, new Vector2(r.X + inset + 1f, r.Y + 5f * scale + 1f), Color.Black * fade, 0f, Vector2.Zero, hScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, head, new Vector2(r.X + inset, r.Y + 5f * scale), accent * fade, 0f, Vector2.Zero, hScale, SpriteEffects.None, 0f);
                string detail = GetDetail(trial);
                float dScale = Math.Min(0.88f * scale, fit / Math.Max(1f, font.MeasureString(detail).X));
                float line2 = r.Y + 5f * scale + font.LineSpacing * 0.98f * scale;
                spriteBatch.DrawString(font, detail, new Vector2(r.X + inset + 1f, line2 + 1f), Color.Black * fade, 0f, Vector2.Zero, dScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, detail, new Vector2(r.X + inset, line2), new Color(232, 228, 245) * fade, 0f, Vector2.Zero, dScale, SpriteEffects.None, 0f);
                int barH = Math.Max(3, (int)(4f * scale));
                Rectangle bar = new Rectangle(r.X + inset, r.Bottom - barH - 2, width - inset * 2, barH);
                spriteBatch.Draw(pixel, bar, Color.Black * (0.55f * fade));
                // The filled part of the bar is the inner bar width times GetFill.
                spriteBatch.Draw(pixel, new Rectangle(bar.X, bar.Y, (int)(bar.Width * GetFill(trial)), bar.Height), accent * (0.9f * fade));
                y += height + gap;
            }
        }

        /// <summary>
        /// Draws the anchored ring of every armed, open Step6 entry in world space, plus an inner
        /// ring that grows as hold time builds. Returns early when the ring texture is missing.
        /// </summary>
        internal static void DrawShockwaves(SpriteBatch spriteBatch)
        {
            if (trials.Count == 0) return;
            MainGame game = MainGame.Instance();
            Texture2D ring = game.pixelTexture2?.GetTexture();
            if (ring is null) return;
            float now = (float)game.Elapsed().TotalSeconds;
            foreach (TrialEntry trial in trials)
            {
                if (trial.Outcome != 0 || !trial.Armed || !trial.Anchored || trial.Kind != ProgressStage.Step6) continue;
                // Warm gold while the hero stands inside the ring, red-orange while outside.
                Color c = game.Hero is not null && Vector2.DistanceSquared(game.Hero.Position, trial.Anchor) <= RingRadius * RingRadius ? new Color(255, 215, 110) : new Color(255, 120, 90);
                float pulse = 0.7f + 0.3f * MathF.Sin(now * 3.2f);
                DrawRing(spriteBatch, ring, trial.Anchor, RingRadius, c * (0.85f * pulse), 6);
                DrawRing(spriteBatch, ring, trial.Anchor, RingRadius - 27f, c * 0.28f, 3);
                float fill = MathHelper.Clamp(trial.HoldTime / LongTimer, 0f, 1f);
                // The growing ring's radius is RingRadius times the hold fraction, so at 22.5 of
                // 45 seconds it sits at 225; it is skipped while nearly zero.
                if (fill > 0.01f) DrawRing(spriteBatch, ring, trial.Anchor, RingRadius * fill, Color.White * 0.22f, 3);
                game.GetSelectionManager()?.MarkArea(trial.Anchor, RingRadius, 1f);
            }
        }

        /// <summary>
        /// Approximates a circle with 56 straight segments between consecutive points converted to
        /// screen space. Each segment is drawn rotated along its direction and scaled by its length
        /// and thickness, with origin (0, 0.5) centering the thickness on the line. Segments
        /// shorter than half a pixel are not drawn, but prev still advances.
        /// </summary>
        private static void DrawRing(SpriteBatch spriteBatch, Texture2D texture, Vector2 center, float radius, Color color, int thickness)
        {
            Vector2 prev = Camera.WorldToScreen(center.X + radius, center.Y);
            for (int k = 1; k <= 56; k++)
            {
                float t = k * MathHelper.TwoPi / 56f;
                Vector2 cur = Camera.WorldToScreen(center.X + MathF.Cos(t) * radius, center.Y + MathF.Sin(t) * radius);
                Vector2 d = cur - prev;
                float dist = d.Length();
                if (dist > 0.5f) spriteBatch.Draw(texture, prev, null, color, MathF.Atan2(d.Y, d.X), new Vector2(0f, 0.5f), new Vector2(dist, thickness), SpriteEffects.None, 0f);
                prev = cur;
            }
        }

        #endregion

        #region Save carriage

        /// <summary>
        /// Replaces what data held and writes only open entries, so settled ones are dropped.
        /// Armed, Triggered, timers and the anchor are not written, so a loaded entry resumes from
        /// these six values alone.
        /// </summary>
        internal static void SaveState(RoguelikeSaveData data)
        {
            data.Trials.Clear();
            foreach (TrialEntry trial in trials)
                if (trial.Outcome == 0)
                    data.Trials.Add(new RoguelikeSavedTrial
                    {
                        Kind = (int)trial.Kind,
                        AcceptedWave = trial.AcceptedWave,
                        DeadlineWave = trial.DeadlineWave,
                        Progress = trial.Progress,
                        Goal = trial.Goal,
                        Stake = trial.Stake,
                    });
            data.LastSlainBoss = LastSlainBoss;
            data.TrophyPending = TrophyPending;
        }

        /// <summary>
        /// Replaces all entries with those in data, skipping null records and kinds outside 0 to
        /// Step12. Queued reward drops are cleared rather than restored. Only the six saved fields
        /// are set on each loaded entry.
        /// </summary>
        internal static void LoadState(RoguelikeSaveData data)
        {
            trials.Clear();
            pendingRewards = 0;
            LastSlainBoss = data.LastSlainBoss;
            TrophyPending = data.TrophyPending;
            if (data.Trials is null) return;
            foreach (RoguelikeSavedTrial saved in data.Trials)
            {
                if (saved is null || saved.Kind < 0 || saved.Kind > (int)ProgressStage.Step12) continue;
                trials.Add(new TrialEntry
                {
                    Kind = (ProgressStage)saved.Kind,
                    AcceptedWave = saved.AcceptedWave,
                    DeadlineWave = saved.DeadlineWave,
                    Progress = Math.Max(0, saved.Progress),
                    Goal = saved.Goal,
                    Stake = saved.Stake,
                });
            }
        }

        #endregion
    }
}
