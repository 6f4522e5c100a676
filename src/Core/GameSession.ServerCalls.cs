/*
 * Holds GameSession's map-loading helpers and its calls to the account and leaderboard services.
 * The MapLoader helpers place the player, build the minimap, apply a custom map and open a run.
 * The async methods check the login session, start and submit ranked matches, save roguelike runs
 * to the cloud and post leaderboard scores. Each of them reports back only by adding a line to
 * Messages with a matching 0f entry in MessageTimes. StartRankedMatch stores the server's match id
 * in saveAttempts, which SubmitRankedResult sends and then clears, and saveQueued makes both
 * methods return early while it is set.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using App.Rendering;
using App.Strings;
using EvvaBex.Interfaces;
using EvvaBex.Leaderboard;
using EvvaBex.MapEditor;
using EvvaBex.SaveLoad;
using Effects2;
using Hud;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    public partial class GameSession : Game
    {
        private sealed partial class MapLoader
        {
            /// <summary>
            /// Uses the first spawn point, moved to the nearest open cell by FindNearestOpenCell,
            /// and centres the player in that tile. For example, with tile size 32, cell (3,5)
            /// gives position (112,176).
            /// </summary>
            internal void FindStartPosition()
            {
                if (Owner.Grid.GetSpawnPoints().Count > 0)
                {
                    Point spawnCell = Owner.Grid.FindNearestOpenCell(Owner.Grid.GetSpawnPoints()[0], 12);
                    Owner.LocalPlayer.Position = new Vector2(
                        spawnCell.X * Owner.Grid.GetTileSize() + Owner.Grid.GetTileSize() / 2f,
                        spawnCell.Y * Owner.Grid.GetTileSize() + Owner.Grid.GetTileSize() / 2f);
                    return;
                }

                // With no spawn points, the loop scans column by column, skips the border ring,
                // and takes the first cell whose value is 0. If no cell matches, Position is left
                // unchanged.
                for (int x = 1; x < Owner.Grid.Width() - 1; x++)
                {
                    for (int y = 1; y < Owner.Grid.Height() - 1; y++)
                    {
                        if (Owner.Grid.Cells[x, y] == 0)
                        {
                            Owner.LocalPlayer.Position = new Vector2(
                                x * Owner.Grid.GetTileSize() + Owner.Grid.GetTileSize() / 2f,
                                y * Owner.Grid.GetTileSize() + Owner.Grid.GetTileSize() / 2f);
                            break;
                        }
                    }

                    // The inner break only leaves the y loop. The outer loop stops once Position
                    // differs from Vector2.Zero, which any assignment above produces whenever the
                    // tile size is positive, since x and y start at 1.
                    if (Owner.LocalPlayer.Position != Vector2.Zero)
                    {
                        break;
                    }
                }
            }

            /// <summary>
            /// Builds the minimap from whatever Owner.Grid holds at the moment of the call, then
            /// lays it out for the current screen size.
            /// </summary>
            internal void InitializePathfinder()
            {
                Owner.Minimap = new MinimapPanel(Owner.Grid, Owner.textures.GetTexture01());
                Owner.Minimap.UpdateLayout(Owner.ScreenWidth, Owner.ScreenHeight);
            }

            internal void ApplyCustomMap()
            {
                // Records the loaded custom map as the session's current map before spawning every
                // tower it defines.
                Owner.CurrentMap = MapData;
                CustomMapTowerSpawner.SpawnAll(MapData);
            }

            internal void StartNewRun()
            {
                // Assigns a new LeaderboardOverlay to AudioManager and gives it the shared texture
                // and font, then clears IsSuspended so the run is not left paused.
                Owner.AudioManager = new LeaderboardOverlay();
                Owner.AudioManager.SetAssets(Owner.textures.GetTexture01(), Owner.Font);
                Owner.IsSuspended = false;
                Owner.Messages.Add(StringTable.CustomMapStartedPrefix() + MapData.Name);
                // Messages and MessageTimes are parallel lists, so every Add to one is paired with
                // an Add to the other to keep their indexes aligned.
                Owner.MessageTimes.Add(0f);
            }
        }

        private struct TextAnchor
        {
            /// <summary>
            /// Pairs a piece of text with the screen position it is drawn at.
            /// </summary>
            public string Text;
            public Vector2 Position;
        }

        private struct DrawEntry
        {
            public float Scale;
            public byte Layer;
            public object Tag;
            public Vector2 Offset;
            public bool IsVisible;
        }

        private struct TileEntry
        {
            public float Weight;
            public int Index;
            /// <summary>
            /// Carries one grid point and building pair together with a weight and an index.
            /// </summary>
            public KeyValuePair<Point, Building> Entry;
        }

        private struct GridBounds
        {
            /// <summary>
            /// Inclusive or exclusive use of these bounds is set by the code that fills them, not
            /// by the struct.
            /// </summary>
            public int MinX;
            public int MinY;
            public int MaxX;
            public int MaxY;
        }

        private struct TilePair
        {
            public Building First;
            public Building Second;
        }

        private struct TextDrawInfo
        {
            public GameSession Owner;
            public SpriteFont Font;
            public float Scale;
            public float Spacing;
            public Color Tint;
            public float Depth;
        }

        private struct RenderState
        {
            public GameSession Owner;
            public bool IsActive;
            public float Timer;
        }

        /// <summary>
        /// Checks the stored token against the account service and refreshes the profile from the
        /// answer.
        /// </summary>
        private async void CheckAccountAsync()
        {
            string token = PlayerProfile.Token;
            var result = await EvvabexAccountApi.ValidateSessionAsync(token);
            // The session may have changed while the check was in flight.
            if (PlayerProfile.Token != token) return;
            if (result.Success)
            {
                // The current token is passed back in unchanged; only the labels and ranked and
                // account details are refreshed.
                PlayerProfile.SetLabels(result.Username, result.Email, PlayerProfile.Token);
                PlayerProfile.ApplyRankedInfo(result.Ranked);
                PlayerProfile.ApplyAccountInfo(result);
            }
            else if (result.Error.Contains(StringTable.SessionExpiredCode()))
            {
                // Only an error containing the session-expired code logs the player out and clears
                // the stored account. Other failures, such as network errors, leave the login in
                // place.
                PlayerProfile.Reset();
                AccountStore.Clear();
            }
        }

        /// <summary>
        /// Sends the outcome of the ranked match opened by StartRankedMatch. The checks below
        /// return silently unless a dialog-free, logged-in, previewed, power-up-holding state with
        /// no layout or grid interaction is active.
        /// </summary>
        private async void SubmitRankedResult(bool isRanked)
        {
            if (saveQueued)
            {
                return;
            }

            if (!IsNoDialog() || !PlayerProfile.HasToken)
            {
                return;
            }

            if (Quest == null || !Quest.GetShowPreview())
            {
                return;
            }

            if (HasActiveLayout())
            {
                return;
            }

            if (!HasAnyPowerUp())
            {
                return;
            }

            if (Grid != null && (Grid.IsVisible() || Grid.IsLocked() || Grid.IsEditing() || Grid.IsHovered()))
            {
                return;
            }

            // Set before the await, so a second call made while the request is in flight returns
            // at the first check.
            saveQueued = true;
            // Captured before ApplyRankedInfo replaces it, so the promotion or demotion message
            // can show the old rank.
            string previousRank = PlayerProfile.RankTitle;
            AccountApiResult matchResult = await EvvabexAccountApi.SubmitRankedResultAsync(
                PlayerProfile.Token,
                isRanked,
                HasBoost,
                GetActiveLevel(),
                saveAttempts,
                StringTable.ClientVersion());
            // Cleared after every response, success or not. This releases the saveAttempts check
            // in StartRankedMatch.
            saveAttempts = 0;

            // A successful reply without ranked data produces no message at all.
            if (matchResult.Success && matchResult.Ranked.HasData)
            {
                PlayerProfile.ApplyRankedInfo(matchResult.Ranked);
                string rankName = PlayerProfile.RankTitle;
                // Only non-negative changes get an explicit plus sign, because negative numbers
                // already carry their minus from ToString. For example, 20 shows as "+20" and -15
                // as "-15".
                string sign = matchResult.Ranked.RpChange >= 0 ? StringTable.PlusSign() : StringTable.Empty();
                // Division 5 and above uses a different RP suffix from the lower divisions.
                string pointsSuffix = PlayerProfile.Division >= 5
                    ? PlayerProfile.Rp.ToString() + StringTable.RpSuffixHigh()
                    : PlayerProfile.Rp.ToString() + StringTable.RpSuffix();
                if (matchResult.Ranked.Forfeited)
                {
                    Messages.Add(StringTable.ForfeitPrefix() + sign + matchResult.Ranked.RpChange.ToString() + StringTable.RpArrow() + rankName + StringTable.Separator() + pointsSuffix + StringTable.Closing());
                    MessageTimes.Add(0f);
                }
                else
                {
                    Messages.Add(StringTable.ResultPrefix() + (isRanked ? StringTable.RankedTag() : StringTable.UnrankedTag()) + StringTable.ResultSeparator() + sign + matchResult.Ranked.RpChange.ToString() + StringTable.RpArrow() + rankName + StringTable.Separator() + pointsSuffix + StringTable.Closing());
                    MessageTimes.Add(0f);
                }

                // At most one of promotion or demotion is announced, and promotion is checked
                // first.
                if (matchResult.Ranked.Promoted)
                {
                    Messages.Add(StringTable.PromotedPrefix() + previousRank + StringTable.RankArrow() + rankName);
                    MessageTimes.Add(0f);
                }
                else if (matchResult.Ranked.Demoted)
                {
                    Messages.Add(StringTable.DemotedPrefix() + previousRank + StringTable.RankArrow() + rankName);
                    MessageTimes.Add(0f);
                }
            }
            else if (!matchResult.Success)
            {
                Messages.Add(StringTable.RankedSyncFailedPrefix() + matchResult.Error);
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Serializes the current run and uploads it along with a summary, then reports any points
        /// gained.
        /// </summary>
        private async void SaveRoguelikeRun(bool markFallen)
        {
            if (!IsRunActive())
            {
                return;
            }

            if (!PlayerProfile.HasToken)
            {
                Messages.Add(StringTable.NotLoggedInMessage());
                MessageTimes.Add(0f);
                return;
            }

            RoguelikeSaveData saveData;
            string saveJson;
            string summaryJson;
            // Failures while building or serializing the data are caught here and shown as a save
            // failure, without any network call. A null save returns silently.
            try
            {
                saveData = BuildSaveData();
                if (saveData == null)
                {
                    return;
                }

                // sessionValid (the fallen flag) only ever becomes true here, so once a run is marked fallen, every
                // later save of it also sends Fallen = true.
                if (markFallen)
                {
                    sessionValid = true;
                }

                // Fallen always comes from the sticky flag rather than from markFallen directly.
                saveData.Fallen = sessionValid;
                saveJson = JsonSerializer.Serialize(saveData);
                summaryJson = JsonSerializer.Serialize(BuildCharacterSummary(saveData));
            }
            catch
            {
                Messages.Add(StringTable.SaveFailedMessage());
                MessageTimes.Add(0f);
                return;
            }

            try
            {
                var accountResult = await EvvabexAccountApi.SaveRoguelikeCharacterAsync(
                    PlayerProfile.Token,
                    sessionStartTicks,
                    saveData.Planet,
                    saveData.Ranked,
                    saveData.Difficulty,
                    saveData.Contracts?.Count ?? 0,
                    saveData.HeroClass,
                    saveData.Wave,
                    saveData.Lives,
                    saveData.Gold,
                    saveData.Level,
                    saveData.Fallen,
                    saveData.Victory,
                    summaryJson,
                    saveJson);

                if (!accountResult.Success)
                {
                    Messages.Add(string.Concat(
                        StringTable.CloudSaveFailedPrefix(),
                        accountResult.Error.Length > 0
                            ? string.Concat(StringTable.ErrorSeparator(), accountResult.Error)
                            : StringTable.NoErrorDetail()));
                    MessageTimes.Add(0f);
                    return;
                }

                // The server's character id replaces sessionStartTicks when it is positive, so
                // later saves of this run send that id.
                if (accountResult.CharacterId > 0L)
                {
                    sessionStartTicks = accountResult.CharacterId;
                }

                // The previous points and label are read before ApplyAccountInfo overwrites them,
                // so any gain and label change can be detected.
                long previousPoints = PlayerProfile.RoguelikePoints;
                string previousLabel = PlayerProfile.RoguelikeLabel;
                PlayerProfile.ApplyAccountInfo(accountResult);

                // Announces only ranked saves whose character points beat the best value seen so
                // far in this session.
                if (saveData.Ranked && accountResult.CharacterPoints > lastSessionCheck)
                {
                    string biomeName = BiomeData.CurrentBiome?.DisplayName ?? StringTable.UnknownBiome();
                    string headline = StringTable.ResultPrefix()
                        + accountResult.CharacterPoints.ToString(StringTable.NumberFormat())
                        + StringTable.BiomeSeparator()
                        + biomeName;
                    string totals;
                    // The totals part stays empty unless the account's roguelike points actually
                    // rose.
                    if (PlayerProfile.RoguelikePoints <= previousPoints)
                    {
                        totals = StringTable.Empty();
                    }
                    else
                    {
                        totals = StringTable.PointsPrefix()
                            + PlayerProfile.RoguelikePoints.ToString(StringTable.NumberFormat())
                            + StringTable.Separator()
                            + PlayerProfile.RoguelikeLabel
                            + StringTable.Closing();
                    }

                    Messages.Add(string.Concat(headline, totals, StringTable.MessageEnd()));
                    MessageTimes.Add(0f);

                    if (PlayerProfile.RoguelikePoints > previousPoints && PlayerProfile.RoguelikeLabel != previousLabel)
                    {
                        Messages.Add(string.Concat(StringTable.PromotedPrefix(), previousLabel, StringTable.RankArrow(), PlayerProfile.RoguelikeLabel));
                        MessageTimes.Add(0f);
                    }
                }

                // Works as a high-water mark. If saves return 1200, then 900, then 1100, it stays
                // at 1200, and only the first save is announced.
                lastSessionCheck = Math.Max(lastSessionCheck, accountResult.CharacterPoints);
            }
            catch
            {
                Messages.Add(StringTable.SaveFailedMessage());
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Opens a ranked match on the server. It refuses while a match id is still held in
        /// saveAttempts or a submission is queued, and it uses the same UI guards as
        /// SubmitRankedResult except the quest preview check.
        /// </summary>
        internal async void StartRankedMatch()
        {
            if (saveAttempts != 0 || saveQueued)
            {
                return;
            }

            if (!IsNoDialog() || !PlayerProfile.HasToken)
            {
                return;
            }

            if (HasActiveLayout())
            {
                return;
            }

            if (!HasAnyPowerUp())
            {
                return;
            }

            if (Grid != null && (Grid.IsVisible() || Grid.IsLocked() || Grid.IsEditing() || Grid.IsHovered()))
            {
                return;
            }

            // The timestamp is taken before the request, so it is updated even when the start
            // fails.
            lastSaveTime = DateTime.UtcNow;
            AccountApiResult matchResult = await EvvabexAccountApi.StartRankedMatchAsync(
                PlayerProfile.Token,
                HasBoost,
                GetActiveLevel(),
                StringTable.ClientVersion());

            if (matchResult.Success && matchResult.MatchId > 0)
            {
                // A positive MatchId is kept in saveAttempts, and SubmitRankedResult later sends
                // it with the result.
                saveAttempts = matchResult.MatchId;
                Messages.Add(StringTable.RankedMatchStartedPrefix() + (HasBoost ? StringTable.BoostOnLabel() : StringTable.BoostOffLabel()) + StringTable.LevelSeparator() + GetActiveLevel().ToString() + StringTable.RankedMatchStartedSuffix());
                MessageTimes.Add(0f);
            }
            else
            {
                Messages.Add(StringTable.RankedStartFailedPrefix() + matchResult.Error + StringTable.RankedStartFailedSuffix());
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Computes a score, picks a display name and identity, and posts the score to the
        /// leaderboard. Example: stage 4, 200 s elapsed, ScoreTarget+ScoreValue 30 gives
        /// 1000+1600+60+(4*50/50=4) = 2664.
        /// </summary>
        private async void SubmitScore()
        {
            try
            {
                int stageBonus = (int)(Math.Pow(stage, 2d) * 100d);
                int scoreBonus = (ScoreTarget + ScoreValue) * 2;
                // The result is floored at 1 so that the speed bonus divisor is never zero.
                int secondsPerStage = Math.Max(1, (int)(GetElapsedTime().TotalSeconds / stage));
                int speedBonus = stage * 50 / secondsPerStage;
                int score = 1000 + stageBonus + scoreBonus + speedBonus;
                // In this mode the score is multiplied by 10 and then gains bonuses. The time
                // bonus drops 120 per whole second, so 200 s gives 276000, and stops at 0 from
                // 2500 s. The depth bonus is stage²×35, so stage 4 gives 560.
                if (IsGameOver2)
                {
                    score *= 10;
                    int timeBonus = Math.Max(0, 300000 - (int)GetElapsedTime().TotalSeconds * 120);
                    int depthBonus = Math.Max(0, stage * stage * 35);
                    score += timeBonus + depthBonus;
                }

                // Only one difficulty multiplier applies. Impossible multiplies by its tier when
                // the tier is above 1; otherwise Legendary multiplies by 5+BoostLevel.
                if (Quest != null && Quest.GetSelectedDifficulty() == DifficultyLevel.Impossible && ImpossibleTier > 1)
                {
                    score *= ImpossibleTier;
                }
                else if (Quest != null && Quest.GetSelectedDifficulty() == DifficultyLevel.Legendary)
                {
                    score *= 5 + BoostLevel;
                }

                // The name comes from the dialog's status text, then Subtitle, then the profile
                // label when logged in, and finally a default; the result is trimmed.
                string playerName = NameInputDialog?.StatusText() ?? Subtitle;
                if (string.IsNullOrWhiteSpace(playerName) && PlayerProfile.HasToken)
                {
                    playerName = PlayerProfile.PrimaryLabel;
                }

                playerName = string.IsNullOrWhiteSpace(playerName) ? StringTable.DefaultPlayerName() : playerName.Trim();
                Messages.Add(StringTable.ScoreSubmittingPrefix() + score.ToString() + StringTable.ScoreSubmittingSuffix());
                MessageTimes.Add(0f);

                string response = await Leaderboard2.SubmitScoreAsync(
                    playerName,
                    stage,
                    score,
                    PlayerProfile.HasToken ? StringTable.AccountIdPrefix() + PlayerProfile.PrimaryLabel : Guid.NewGuid().ToString(),
                    PlayerProfile.HasToken ? PlayerProfile.Token : null);
                // The response is shown only after non-printable characters are stripped.
                string cleanResponse = StripNonPrintable(response);
                Messages.Add(StringTable.ScoreSubmittedPrefix() + cleanResponse);
                MessageTimes.Add(0f);
                // The session is suspended only when the response contains neither the error
                // marker nor the failure marker. ResetSession runs either way unless an exception
                // occurs.
                if (!response.Contains(StringTable.ErrorMarker()) && !response.Contains(StringTable.FailureMarker()))
                {
                    IsSuspended = true;
                }

                ResetSession();
            }
            catch (Exception ex)
            {
                // Any exception skips ResetSession and shows the sanitized message instead.
                string cleanMessage = StripNonPrintable(ex.Message);
                Messages.Add(StringTable.ScoreSubmitFailedPrefix() + cleanMessage);
                MessageTimes.Add(0f);
            }
        }
    }
}
