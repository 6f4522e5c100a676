/*
 * Nested types of MainGame: five async state machines that call the account and leaderboard
 * services, plus small enums and structs that only hold fields. Each MoveNext does its checks and
 * starts one service call. If the call has not finished, it stores the awaiter, sets State to 0
 * and returns, and the builder calls MoveNext again on completion; State 0 then means resume after
 * the await, and -2 marks the end. The machines that hold an Owner report each outcome by adding a
 * line to Messages and a 0f to LogTimes, so the two lists grow together. IntroStateMachine and
 * ModeSwitchStateMachine share comboCount: the first stores a match id there and starts only when
 * it is 0, and the second sends that id with the result and then sets it back to 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using Boss;
using EvvaBex.Interfaces;
using EvvaBex.Leaderboard;
using EvvaBex.SaveLoad;
using Game.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Three-way option with the default underlying values 0, 1 and 2.
        /// </summary>
        internal enum Choice
        {
            Primary,
            Secondary,
            Tertiary
        }

        private partial struct AccountFetchMachine : IAsyncStateMachine
        {
            /// <summary>
            /// Checks the session by passing AccountSession.pqe to ValidateSessionAsync. On success
            /// it pushes the returned username, email, ranked data and the whole result into
            /// AccountSession. Any error other than the "Another login detected" case is ignored.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                try
                {
                    AccountApiResult result;
                    TaskAwaiter<AccountApiResult> awaiter2;
                    // Any State other than 0 counts as a first entry and starts the call; State 0
                    // means the awaiter was stored before suspending.
                    if (num != 0)
                    {
                        awaiter2 = EvvabexAccountApi.ValidateSessionAsync(AccountSession.pqe).GetAwaiter();
                        if (!awaiter2.IsCompleted)
                        {
                            num = (State = 0);
                            Awaiter = awaiter2;
                            // Schedules MoveNext to run again when the task completes; returning
                            // here leaves State at 0 so the resume takes the else branch.
                            Builder.AwaitUnsafeOnCompleted(ref awaiter2, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter2 = Awaiter;
                        // Clears the stored awaiter so the finished task is not held by the state
                        // machine after resuming.
                        Awaiter = default(TaskAwaiter<AccountApiResult>);
                        num = (State = -1);
                    }
                    result = awaiter2.GetResult();
                    if (result.Success)
                    {
                        AccountSession.A(result.Username, result.Email, AccountSession.pqe);
                        AccountSession.A(result.Ranked);
                        AccountSession.A(result);
                    }
                    else if (result.Error.Contains("Another login detected"))
                    {
                        AccountSession.c();
                        AccountStore.Clear();
                    }
                }
                catch (Exception exception)
                {
                    // Marking -2 before SetException means a later MoveNext cannot be mistaken for
                    // a resume.
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            /// <summary>
            /// Gives the builder the boxed copy of this struct, so later resumptions run on that
            /// copy and keep its fields.
            /// </summary>
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields, which is fine because nothing here
        /// depends on field order.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ModeSwitchStateMachine : IAsyncStateMachine
        {
            public int State;

            public AsyncVoidMethodBuilder Builder;

            public MainGame Owner;

            /// <summary>
            /// Passed to SubmitRankedResultAsync and used to choose between "Victory" and "Defeat"
            /// in the result line.
            /// </summary>
            public bool IsWinning;

            /// <summary>
            /// Rank as it was before the submit, kept across the await so promotion or demotion
            /// lines can show the old rank next to the new one.
            /// </summary>
            private string PreviousRank;

            private TaskAwaiter<AccountApiResult> Awaiter;

            /// <summary>
            /// Submits a ranked result only when every guard holds, then reports the RP change and
            /// any rank change. The comboCount sent here is the match id that IntroStateMachine
            /// stored, and it is reset to 0 once the call returns, whether it succeeded or not.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                MainGame owner = Owner;
                try
                {
                    AccountApiResult result;
                    TaskAwaiter<AccountApiResult> awaiter2 = default(TaskAwaiter<AccountApiResult>);
                    bool skipped = false;
                    if (num != 0)
                    {
                        // When tileMap is null the tile checks are skipped; otherwise none of l,
                        // m, o or P may be true. The guard requires isCrafting to be false, and
                        // the next line sets it to true, so a second submission cannot start while
                        // this one is in flight.
                        if (!owner.isCrafting && owner.HasNoScreen() && AccountSession.B() && owner.DifficultyState != null && owner.DifficultyState.a() && !owner.IsWorldReady() && owner.HasAnyBonus() && (owner.tileMap == null || (!owner.tileMap.l() && !owner.tileMap.m() && !owner.tileMap.o() && !owner.tileMap.P())))
                        {
                            owner.isCrafting = true;
                            // Read before AccountSession.A(result.Ranked) runs below, so it still
                            // holds the rank from before this result.
                            PreviousRank = AccountSession.b();
                            awaiter2 = EvvabexAccountApi.SubmitRankedResultAsync(AccountSession.pqe, IsWinning, owner.HasBonusTier, owner.GetActiveBonus(), owner.comboCount, Localization.LocalizedText.BuU()).GetAwaiter();
                            if (!awaiter2.IsCompleted)
                            {
                                num = (State = 0);
                                Awaiter = awaiter2;
                                Builder.AwaitUnsafeOnCompleted(ref awaiter2, ref this);
                                return;
                            }
                        }
                        else
                        {
                            // With skipped set, the method falls through to SetResult and makes no
                            // call and writes no message.
                            skipped = true;
                        }
                    }
                    else
                    {
                        awaiter2 = Awaiter;
                        Awaiter = default(TaskAwaiter<AccountApiResult>);
                        num = (State = -1);
                    }
                    if (!skipped)
                    {
                        result = awaiter2.GetResult();
                        // Done before the success check, so a failed submit also ends the match
                        // and lets IntroStateMachine start a new one.
                        owner.comboCount = 0;
                        // A successful reply without ranked data changes nothing beyond the reset
                        // above and writes no message.
                        if (result.Success && result.Ranked.HasData)
                        {
                            AccountSession.A(result.Ranked);
                            string currentRank = AccountSession.b();
                            // A negative RpChange already prints its own minus sign, so only
                            // non-negative values get "+": 12 becomes "+12" and -8 stays "-8".
                            string sign = ((result.Ranked.RpChange >= 0) ? "+" : "");
                            // Chooses between two suffixes by whether AccountSession.pqg is at
                            // least 5, each starting with AccountSession.pqi.
                            string text = ((AccountSession.pqg >= 5) ? (AccountSession.pqi.ToString() + " will be killed soon") : (AccountSession.pqi.ToString() + " is alive"));
                            // A forfeit takes the place of the Victory or Defeat line but still
                            // shows the RP change and the current rank.
                            if (result.Ranked.Forfeited)
                            {
                                owner.Messages.Add("   [!] You forfeited. " + sign + result.Ranked.RpChange.ToString() + " RP. " + currentRank + " " + text + ".");
                                owner.LogTimes.Add(0f);
                            }
                            else
                            {
                                owner.Messages.Add("   Rank RP: " + (IsWinning ? "Victory" : "Defeat") + " | " + sign + result.Ranked.RpChange.ToString() + " RP. " + currentRank + " " + text + ".");
                                owner.LogTimes.Add(0f);
                            }
                            // Promotion and demotion are exclusive here, and a promotion message
                            // is checked first.
                            if (result.Ranked.Promoted)
                            {
                                owner.Messages.Add("   Promoted: " + PreviousRank + " is now " + currentRank);
                                owner.LogTimes.Add(0f);
                            }
                            else if (result.Ranked.Demoted)
                            {
                                owner.Messages.Add("   Demoted: " + PreviousRank + " is now " + currentRank);
                                owner.LogTimes.Add(0f);
                            }
                        }
                        else if (!result.Success)
                        {
                            // A successful reply without ranked data matches neither branch, so
                            // only real failures show the error text.
                            owner.Messages.Add("   Rank ledger: " + result.Error);
                            owner.LogTimes.Add(0f);
                        }
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    // Clearing the field on both exits keeps the string from being held once the
                    // machine has finished.
                    PreviousRank = null;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                PreviousRank = null;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct SaveCharacterStateMachine : IAsyncStateMachine
        {
            public int State;

            public AsyncVoidMethodBuilder Builder;

            public MainGame Owner;

            /// <summary>
            /// When true, the save also sets owner.IsFallen before the flag is copied into the save
            /// data.
            /// </summary>
            public bool MarkFallen;

            /// <summary>
            /// A field rather than a local because the code after the await still reads
            /// SaveData.Ranked; the serialized strings are only needed before the await, so locals
            /// are enough for them.
            /// </summary>
            private RoguelikeSaveData SaveData;

            private TaskAwaiter<AccountApiResult> Awaiter;

            /// <summary>
            /// Builds the save data, serializes it in full and as a summary, uploads both, and then
            /// applies any id, points and rank changes that come back. If IsActive() is false
            /// nothing happens and no message is written.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                string serialized = default(string), summarySerialized = default(string);
                int num = State;
                MainGame owner = Owner;
                try
                {
                    // On resume (num 0) the build step is skipped and control goes straight to the
                    // await below; on a first entry, ready becomes true only after both strings
                    // have been serialized.
                    bool ready = num == 0;
                    if (num != 0 && owner.IsActive())
                    {
                        if (!AccountSession.B())
                        {
                            // Shown when AccountSession.B() is false, and no upload is attempted.
                            owner.Messages.Add("   Cloud save skipped: sign in to save online.");
                            owner.LogTimes.Add(0f);
                        }
                        else
                        {
                            try
                            {
                                SaveData = owner.BuildSaveData();
                                // A null build result leaves ready false, so nothing is uploaded
                                // and no message appears.
                                if (SaveData != null)
                                {
                                    if (MarkFallen)
                                    {
                                        owner.IsFallen = true;
                                    }
                                    // Copied from owner.IsFallen, which keeps a fallen state set
                                    // by an earlier save even when MarkFallen is false this time.
                                    SaveData.Fallen = owner.IsFallen;
                                    serialized = JsonSerializer.Serialize(SaveData);
                                    summarySerialized = JsonSerializer.Serialize(MainGame.Summarize(SaveData));
                                    ready = true;
                                }
                            }
                            catch
                            {
                                owner.Messages.Add("   Cloud save failed.");
                                owner.LogTimes.Add(0f);
                            }
                        }
                    }
                    if (ready)
                    {
                        // This inner catch turns failures from the upload or from applying its
                        // result into a chat line, so they do not reach SetException.
                        try
                        {
                            AccountApiResult result;
                            TaskAwaiter<AccountApiResult> awaiter2;
                            if (num != 0)
                            {
                                // The contract count falls back to 0 when Contracts is null.
                                awaiter2 = EvvabexAccountApi.SaveRoguelikeCharacterAsync(AccountSession.pqe, owner.CharacterId, SaveData.Planet, SaveData.Ranked, SaveData.Difficulty, SaveData.Contracts?.Count ?? 0, SaveData.HeroClass, SaveData.Wave, SaveData.Lives, SaveData.Gold, SaveData.Level, SaveData.Fallen, SaveData.Victory, summarySerialized, serialized).GetAwaiter();
                                if (!awaiter2.IsCompleted)
                                {
                                    num = (State = 0);
                                    Awaiter = awaiter2;
                                    Builder.AwaitUnsafeOnCompleted(ref awaiter2, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter2 = Awaiter;
                                Awaiter = default(TaskAwaiter<AccountApiResult>);
                                num = (State = -1);
                            }
                            result = awaiter2.GetResult();
                            if (!result.Success)
                            {
                                owner.Messages.Add("   Cloud save faliure: " + ((result.Error.Length > 0) ? (":" + result.Error) : "."));
                                owner.LogTimes.Add(0f);
                            }
                            else
                            {
                                // Only a positive returned id replaces CharacterId; 0 or a
                                // negative id keeps the current one.
                                if (result.CharacterId > 0L)
                                {
                                    owner.CharacterId = result.CharacterId;
                                }
                                // Both values are captured before AccountSession.A(result) runs,
                                // so the comparisons below measure whatever that call changed.
                                long polarisBefore = AccountSession.pqm;
                                string rankBefore = AccountSession.C();
                                AccountSession.A(result);
                                // Reported only for ranked saves whose returned points go up; an
                                // equal or lower value writes no message here.
                                if (SaveData.Ranked && result.CharacterPoints > owner.CharacterPoints)
                                {
                                    string text = ProfileStore.A()?.mnu ?? "This polaris";
                                    List<string> messages = owner.Messages;
                                    DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(25, 2);
                                    handler.AppendLiteral("   Rank RP: ");
                                    handler.AppendFormatted(result.CharacterPoints, "N0");
                                    handler.AppendLiteral(" CP earned on ");
                                    handler.AppendFormatted(text);
                                    string str = handler.ToStringAndClear();
                                    string str2;
                                    // The " Ranked Runs" part is added only when pqm went up
                                    // during this save; otherwise the line ends right after the
                                    // profile name.
                                    if (AccountSession.pqm <= polarisBefore)
                                    {
                                        str2 = "";
                                    }
                                    else
                                    {
                                        handler = new DefaultInterpolatedStringHandler(20, 2);
                                        handler.AppendLiteral(" Ranked Runs  |  ");
                                        handler.AppendFormatted(AccountSession.pqm, "N0");
                                        handler.AppendLiteral(" ");
                                        handler.AppendFormatted(AccountSession.C());
                                        handler.AppendLiteral(".");
                                        str2 = handler.ToStringAndClear();
                                    }
                                    messages.Add(str + str2 + "!");
                                    owner.LogTimes.Add(0f);
                                    // A promotion is shown only when pqm rose and C() now returns
                                    // a different string than before.
                                    if (AccountSession.pqm > polarisBefore && AccountSession.C() != rankBefore)
                                    {
                                        owner.Messages.Add("   Promoted: " + rankBefore + " is now " + AccountSession.C());
                                        owner.LogTimes.Add(0f);
                                    }
                                }
                                // CharacterPoints never goes down: a reply of 400 against a stored
                                // 500 leaves 500.
                                owner.CharacterPoints = Math.Max(owner.CharacterPoints, result.CharacterPoints);
                            }
                        }
                        catch
                        {
                            owner.Messages.Add("   Cloud save failed.");
                            owner.LogTimes.Add(0f);
                        }
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    // The save data is released on both exits so the machine does not hold it
                    // after it finishes.
                    SaveData = null;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                SaveData = null;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct IntroStateMachine : IAsyncStateMachine
        {
            public int State;

            public AsyncVoidMethodBuilder Builder;

            public MainGame Owner;

            private TaskAwaiter<AccountApiResult> Awaiter;

            /// <summary>
            /// Starts a ranked match when no match id is held (comboCount 0) and every guard
            /// passes, then stores the returned id in comboCount for ModeSwitchStateMachine to
            /// submit later.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                MainGame owner = Owner;
                try
                {
                    AccountApiResult result;
                    TaskAwaiter<AccountApiResult> awaiter2 = default(TaskAwaiter<AccountApiResult>);
                    bool skipped = false;
                    if (num != 0)
                    {
                        // This is the opposite of the ModeSwitchStateMachine guard, with the added
                        // comboCount check, so a match that is already running blocks a second
                        // start.
                        if (owner.comboCount != 0 || owner.isCrafting || !owner.HasNoScreen() || !AccountSession.B() || owner.IsWorldReady() || !owner.HasAnyBonus() || (owner.tileMap != null && (owner.tileMap.l() || owner.tileMap.m() || owner.tileMap.o() || owner.tileMap.P())))
                        {
                            skipped = true;
                        }
                        else
                        {
                            // Set before the call, so it is updated even when the start fails.
                            owner.lastSaveTime = DateTime.UtcNow;
                            awaiter2 = EvvabexAccountApi.StartRankedMatchAsync(AccountSession.pqe, owner.HasBonusTier, owner.GetActiveBonus(), Localization.LocalizedText.BuU()).GetAwaiter();
                            if (!awaiter2.IsCompleted)
                            {
                                num = (State = 0);
                                Awaiter = awaiter2;
                                Builder.AwaitUnsafeOnCompleted(ref awaiter2, ref this);
                                return;
                            }
                        }
                    }
                    else
                    {
                        awaiter2 = Awaiter;
                        Awaiter = default(TaskAwaiter<AccountApiResult>);
                        num = (State = -1);
                    }
                    if (!skipped)
                    {
                        result = awaiter2.GetResult();
                        // A successful reply with a match id of 0 or less is treated as a failure,
                        // and comboCount stays 0.
                        if (result.Success && result.MatchId > 0)
                        {
                            owner.comboCount = result.MatchId;
                            // The best-of count follows HasBonusTier: 3 when it is true, otherwise
                            // 1.
                            owner.Messages.Add("   Ranked run started (Best of " + (owner.HasBonusTier ? "3" : "1") + "). If connection is lost or you quit without victory, you may forfeit Rank RP. Where: " + owner.GetActiveBonus().ToString() + ".");
                            owner.LogTimes.Add(0f);
                        }
                        else
                        {
                            owner.Messages.Add("   Could not start ranked run: " + result.Error + ".");
                            owner.LogTimes.Add(0f);
                        }
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct SubmitScoreStateMachine : IAsyncStateMachine
        {
            public int State;

            public AsyncVoidMethodBuilder Builder;

            public MainGame Owner;

            private TaskAwaiter<string> Awaiter;

            /// <summary>
            /// Computes a score, shows it, uploads it with a display name and an id, and then
            /// reports the upload reply. The inner catch turns any failure in the calculation or
            /// the upload into a chat line, and ResetSelectionState then does not run.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                MainGame owner = Owner;
                try
                {
                    try
                    {
                        int raisedSpeedScore;
                        int comboScore;
                        int secondsPerStage;
                        int speedFromTime;
                        int score;
                        string text;
                        int minimum;
                        double totalSeconds;
                        int floor;
                        int cap;
                        int timeBonus;
                        int stageBonus;
                        DefaultInterpolatedStringHandler handler;
                        TaskAwaiter<string> awaiter2;
                        if (num != 0)
                        {
                            // The stage squared times 100: stage 4 gives 1600.
                            raisedSpeedScore = (int)(Math.Pow(owner.currentStage, 2.0) * 100.0);
                            comboScore = (owner.MaxCombo + owner.ComboCount) * 2;
                            minimum = 1;
                            totalSeconds = owner.Elapsed().TotalSeconds;
                            // Whole seconds per stage, at least 1, which keeps the division below
                            // from dividing by zero. Example: 100 s over 4 stages gives 25.
                            secondsPerStage = Math.Max(minimum, (int)(totalSeconds / (double)owner.currentStage));
                            // Integer division: stage 4 gives 4*50/25 = 8. With MaxCombo 10 and
                            // ComboCount 5, the score is 1000 + 1600 + 30 + 8 = 2638.
                            speedFromTime = owner.currentStage * 50 / secondsPerStage;
                            score = 1000 + raisedSpeedScore + comboScore + speedFromTime;
                            if (owner.isBusy)
                            {
                                // The score is multiplied by 10 first and the bonuses are added
                                // after: 2638 becomes 26380.
                                score *= 10;
                                floor = 0;
                                cap = 300000;
                                totalSeconds = owner.Elapsed().TotalSeconds;
                                // Seconds are truncated before the multiply. 100 s gives 300000 -
                                // 12000 = 288000; at 2500 s or more the bonus reaches the floor of
                                // 0.
                                timeBonus = Math.Max(floor, cap - (int)totalSeconds * 120);
                                // Stage 4 gives 16*35 = 560, so the example total is 26380 +
                                // 288000 + 560 = 314940.
                                stageBonus = Math.Max(0, owner.currentStage * owner.currentStage * 35);
                                score += timeBonus + stageBonus;
                            }
                            // Impossible with BonusLevel 1 or less falls through to the Legendary
                            // test, fails it, and gets no multiplier.
                            if (owner.DifficultyState != null && owner.DifficultyState.A() == DifficultyLevel.Impossible && owner.BonusLevel > 1)
                            {
                                score *= owner.BonusLevel;
                            }
                            else if (owner.DifficultyState != null && owner.DifficultyState.A() == DifficultyLevel.Legendary)
                            {
                                // On Legendary with BonusTier 2 the score is multiplied by 7.
                                score *= 5 + owner.BonusTier;
                            }
                            // The name is the profile's b() if present, else nameInput, then
                            // AccountSession.pqc when still blank and B() holds, and finally
                            // "WAN0". The chosen name is trimmed.
                            text = owner.profile?.b() ?? owner.nameInput;
                            if (string.IsNullOrWhiteSpace(text) && AccountSession.B())
                            {
                                text = AccountSession.pqc;
                            }
                            text = ((!string.IsNullOrWhiteSpace(text)) ? text.Trim() : "WAN0");
                            List<string> messages = owner.Messages;
                            handler = new DefaultInterpolatedStringHandler(37, 1);
                            handler.AppendLiteral("  <*> Shutting down EvvaBex.  Score: ");
                            handler.AppendFormatted(score);
                            handler.AppendLiteral(" points.");
                            messages.Add(handler.ToStringAndClear());
                            owner.LogTimes.Add(0f);
                            // When B() holds, the id is "CLOUD:" plus pqc and pqe is passed.
                            // Otherwise a new Guid is made on each upload and null is passed.
                            awaiter2 = owner.leaderboard.SubmitScoreAsync(text, owner.currentStage, score, AccountSession.B() ? ("CLOUD:" + AccountSession.pqc) : Guid.NewGuid().ToString(), AccountSession.B() ? AccountSession.pqe : null).GetAwaiter();
                            if (!awaiter2.IsCompleted)
                            {
                                num = (State = 0);
                                Awaiter = awaiter2;
                                Builder.AwaitUnsafeOnCompleted(ref awaiter2, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter2 = Awaiter;
                            Awaiter = default(TaskAwaiter<string>);
                            num = (State = -1);
                        }
                        string msg = awaiter2.GetResult();
                        // The reply is passed through StripNonPrintable before it is shown.
                        string shortMsg = MainGame.StripNonPrintable(msg);
                        owner.Messages.Add("   Global Score upload: " + shortMsg);
                        owner.LogTimes.Add(0f);
                        // hudReady is set only when the reply contains neither "SUBMITTED" nor
                        // "Rate-limit".
                        if (!msg.Contains("SUBMITTED") && !msg.Contains("Rate-limit"))
                        {
                            owner.hudReady = true;
                        }
                        owner.ResetSelectionState();
                    }
                    catch (Exception e2)
                    {
                        string shortMsg = MainGame.StripNonPrintable(e2.Message);
                        owner.Messages.Add("   Global score upload error: " + shortMsg);
                        owner.LogTimes.Add(0f);
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                Builder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Draw settings that travel together: the owner, a texture, a scale and a rotation.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct DrawContext
        {
            public MainGame Owner;

            public Texture2D Texture;

            public float Scale;

            public float Rotation;
        }

        /// <summary>
        /// Sprite batch, font and size that travel together for text drawing.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct TextDrawData
        {
            public SpriteBatch Batch;

            public SpriteFont Font;

            public float Size;
        }

        /// <summary>
        /// Font settings for text drawing: the owner, a scale, spacing, tint and depth.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct TextRenderData
        {
            public MainGame Owner;

            public SpriteFont Font;

            public float Scale;

            public float Spacing;

            public Color Tint;

            public float Depth;
        }

        /// <summary>
        /// An owner with a fading flag and an alpha value.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct DrawContext2
        {
            public MainGame Owner;

            public bool IsFading;

            public float Alpha;
        }

        /// <summary>
        /// Wraps a single Atlas in a struct.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct Holder
        {
            public Atlas Value;
        }

        /// <summary>
        /// Six options with the default underlying values 0 through 5.
        /// </summary>
        internal enum Slot
        {
            First,
            Second,
            Third,
            Fourth,
            Fifth,
            Sixth
        }

        /// <summary>
        /// A string with the offset it is placed at.
        /// </summary>
        private struct PositionedText
        {
            public string Text;

            public Vector2 Offset;
        }

        /// <summary>
        /// Index is a byte, so it ranges from 0 to 255; Tag holds any object.
        /// </summary>
        private struct ParticleData
        {
            public float Timer;

            public byte Index;

            public object Tag;

            public Vector2 Position;

            public bool IsVisible;
        }

        /// <summary>
        /// Two GameContext values kept side by side.
        /// </summary>
        private struct OptionPair
        {
            public GameContext First;

            public GameContext Second;
        }

        /// <summary>
        /// A float score and an int rank, paired with a Point-to-GameContext entry.
        /// </summary>
        private struct ScoredEntry
        {
            public float Score;

            public int Rank;

            public KeyValuePair<Point, GameContext> Entry;
        }

        /// <summary>
        /// A rectangle stored as four edges rather than as a position and a size.
        /// </summary>
        private struct WorkAreaRect
        {
            public int Left;

            public int Top;

            public int Right;

            public int Bottom;
        }
    }
}
