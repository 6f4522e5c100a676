/*
 * Draws the match HUD and result overlay, decides when the hero may act or interact, and starts,
 * ends and reports on a networked VersusSession held in Animator. StartMission ends any current
 * session before building a new one, then either hosts or joins and starts the run. UpdateGame and
 * HandleDeath share one respawn routine: promote PendingHero, move or reset the hero at a map
 * position, restore full health and re-centre the camera. Messages and LogTimes are parallel lists
 * and are always appended together. The later setup helpers need tileMap to exist before the grid,
 * spawner and painters are built from it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Boss;
using Gameplay.Ui;
using Localization;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        private static float timeScale = 1f;

        private static readonly TimeSpan sessionLength = TimeSpan.FromHours(24);

        /// <summary>
        /// Keys come from localized text calls, so lookups must use the same strings those calls
        /// return; two equal keys would make the Add-based initializer throw during type
        /// initialization.
        /// </summary>
        private static readonly Dictionary<string, Color> namedColors = new Dictionary<string, Color>
        {
            { LocalizedText.ky(), Color.Gray },
            { LocalizedText.kZ(), Color.DeepSkyBlue },
            { LocalizedText.kz(), Color.MediumPurple },
            { LocalizedText.LA(), Color.Orange },
            { LocalizedText.La(), Color.Gold },
            { LocalizedText.LB(), Color.OrangeRed },
            { LocalizedText.Lb(), Color.Magenta },
            { LocalizedText.LC(), Color.Cyan },
            { LocalizedText.Lc(), Color.Yellow }
        };

        private static readonly Color accentColor = new Color(120, 205, 255);

        /// <summary>
        /// Color times a float scales all four channels, so this is also 95% alpha, not just a
        /// darker white.
        /// </summary>
        private static readonly Color dimColor = Color.White * 0.95f;

        /// <summary>
        /// Built once from the shared sorter instance, so sorts can reuse this delegate instead of
        /// allocating one per call.
        /// </summary>
        private static readonly Comparison<ParticleData> nodeComparer = new Comparison<ParticleData>(ItemSorting.instance.CompareDrawOrder);

        private static readonly object sharedMarker = new object();

        private static readonly Comparison<ScoredEntry> entryComparer = new Comparison<ScoredEntry>(ItemSorting.instance.CompareSortKey);

        /// <summary>
        /// The eight cells around a grid cell, row by row from top-left, with the centre (0,0) left
        /// out; negative Y is the row above.
        /// </summary>
        private static readonly Point[] neighborOffsets = new Point[]
        {
            new Point(-1, -1),
            new Point(0, -1),
            new Point(1, -1),
            new Point(-1, 0),
            new Point(1, 0),
            new Point(-1, 1),
            new Point(0, 1),
            new Point(1, 1)
        };

        /// <summary>
        /// Index i stands for top-row digit key i+1, so index 0 is key 1 and index 3 is key 4.
        /// </summary>
        private static readonly Keys[] abilityKeys = new Keys[] { Keys.D1, Keys.D2, Keys.D3, Keys.D4 };

        private static readonly string[] menuLabels = BuildNumberCache();

        private static readonly string[] helpLabels = BuildNumberLabels();

        private static readonly Dictionary<int, global::Game.Creature> cachedSprites = new Dictionary<int, global::Game.Creature>();

        /// <summary>
        /// Draws nothing unless endless mode, defending and not suspended all hold and both the
        /// pixel texture and font exist; then the order is score panel, hero tier bar, respawn hint
        /// and countdown, and last the full-screen result overlay once a lane is chosen.
        /// </summary>
        private void DrawHud3()
        {
            if (!IsEndlessMode() || !IsDefending || isSuspended) return;
            TextDrawData textData = default(TextDrawData);
            Texture2D pixel = pixelTexture2.A();
            SpriteFont font = Font;
            if (pixel == null || font == null) return;
            textData.Batch = spriteBatch;
            textData.Font = AltFont ?? font;
            // With no alternate font the base font is reused at size 2; a separate AltFont is
            // drawn at size 1.
            textData.Size = textData.Font == font ? 2f : 1f;
            int seconds = (int)GetElapsedSeconds();
            // Splits whole seconds into minutes and a formatted remainder, e.g. 125 s gives 2 and
            // 5; a fixed text replaces the clock when the session is not Active.
            string timeText = Active ? $"{seconds / 60}{LocalizedText.Fa()}{(seconds % 60).ToString(LocalizedText.FB())}" : LocalizedText.km();
            string leftScore = SideAttacks[0].ToString();
            string rightScore = SideAttacks[1].ToString();
            // Horizontally centred 470x90 box; on a 1280-wide screen X is (1280-470)/2 = 405.
            Rectangle panel = new Rectangle((ScreenWidth - 470) / 2, 10, 470, 90);
            Color leftColor = GetTeamColor(0);
            Color rightColor = GetTeamColor(1);
            textData.Batch.Draw(pixel, panel, new Color(9, 13, 26) * 0.9f);
            // The top 4 px stripe is split in half by team colour, matching the 2 px side borders
            // below.
            textData.Batch.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width / 2, 4), leftColor);
            textData.Batch.Draw(pixel, new Rectangle(panel.Center.X, panel.Y, panel.Width / 2, 4), rightColor);
            textData.Batch.Draw(pixel, new Rectangle(panel.X, panel.Y, 2, panel.Height), leftColor * 0.7f);
            textData.Batch.Draw(pixel, new Rectangle(panel.Right - 2, panel.Y, 2, panel.Height), rightColor * 0.7f);
            textData.Batch.Draw(pixel, new Rectangle(panel.X, panel.Bottom - 1, panel.Width, 1), Color.White * 0.18f);
            Vector2 footerSize = MeasureText(LocalizedText.kN(), 0.44f, ref textData);
            // Footer text sits 5 px above the panel bottom, and the score row is centred between
            // panel.Y+4 and that footer; e.g. Y=10, bottom=100, footer height 20 gives footerY 75
            // and centerY 14+30 = 44.
            int footerY = panel.Bottom - (int)footerSize.Y - 5;
            int centerY = panel.Y + 4 + (footerY - panel.Y - 4) / 2;
            Vector2 leftSize = MeasureText(leftScore, 0.95f, ref textData);
            Vector2 rightSize = MeasureText(rightScore, 0.95f, ref textData);
            Vector2 timeSize = MeasureText(timeText, 0.72f, ref textData);
            DrawShadowedText(leftScore, new Vector2(panel.X + 28, (float)centerY - leftSize.Y / 2f), 0.95f, Color.Lerp(leftColor, Color.White, 0.25f), ref textData);
            DrawShadowedText(rightScore, new Vector2((float)panel.Right - 28f - rightSize.X, (float)centerY - rightSize.Y / 2f), 0.95f, Color.Lerp(rightColor, Color.White, 0.25f), ref textData);
            DrawShadowedText(timeText, new Vector2((float)panel.Center.X - timeSize.X / 2f, (float)centerY - timeSize.Y / 2f), 0.72f, Color.White, ref textData);
            textData.Batch.Draw(pixel, new Rectangle(panel.X + 14, footerY - 3, panel.Width - 28, 1), Color.White * 0.14f);
            string leftBreaches = $"{LocalizedText.kn()}{SideBreaches[0]}";
            string rightBreaches = $"{LocalizedText.kn()}{SideBreaches[1]}";
            DrawShadowedText(leftBreaches, new Vector2(panel.X + 16, footerY), 0.44f, Color.Lerp(leftColor, Color.White, 0.55f), ref textData);
            // Right-aligned by measuring the string at the same 0.44 scale it is drawn at.
            DrawShadowedText(rightBreaches, new Vector2((float)panel.Right - 16f - MeasureText(rightBreaches, 0.44f, ref textData).X, footerY), 0.44f, Color.Lerp(rightColor, Color.White, 0.55f), ref textData);
            Hero hero = GetScreen();
            // Puts the tier bar 238 px above the screen bottom, e.g. y 482 on a 720-high screen.
            int barY = ScreenHeight - 64 - 24 - 150;
            if (hero != null)
            {
                int barWidth = 360;
                Rectangle bar = new Rectangle((ScreenWidth - barWidth) / 2, barY, barWidth, 12);
                // A tier level of 100 or more counts as maxed and fills the bar; otherwise fill is
                // WeaponTier/TierStat clamped to 0..1, e.g. 30/120 gives 0.25, or 90 of 360 px.
                bool maxed = hero.TierLevel() >= 100;
                float fill = (maxed ? 1f : MathHelper.Clamp((float)hero.WeaponTier() / (float)hero.TierStat(), 0f, 1f));
                textData.Batch.Draw(pixel, bar, Color.Black * 0.6f);
                textData.Batch.Draw(pixel, new Rectangle(bar.X, bar.Y, (int)((float)bar.Width * fill), bar.Height), new Color(150, 110, 255));
                // The maxed form adds an extra localized suffix after the level.
                string tierText = (maxed ? $"{LocalizedText.kO()}{hero.TierLevel()}{LocalizedText.ko()}" : $"{LocalizedText.kO()}{hero.TierLevel()}");
                string statsText = $"{Player.ltd.ToString(LocalizedText.DN())}{LocalizedText.kP()}{Kills}{LocalizedText.kp()}{Deaths}{LocalizedText.kQ()}{GetOrCreateCounter(Player.A()).B}";
                textData.Batch.DrawString(font, tierText, new Vector2(bar.X, bar.Y - 22), Color.White, 0f, Vector2.Zero, 0.66f, SpriteEffects.None, 0f);
                Vector2 statsSize = font.MeasureString(statsText) * 0.66f;
                // Stats are right-aligned to the bar's right edge, 22 px above it, in the same row
                // as the tier text.
                textData.Batch.DrawString(font, statsText, new Vector2((float)bar.Right - statsSize.X, bar.Y - 22), new Color(255, 225, 120), 0f, Vector2.Zero, 0.66f, SpriteEffects.None, 0f);
            }
            if (SelectedLane < 0)
            {
                // The hint shows only while the session is Active and no screen hero exists.
                string hint = ((hero == null && Active) ? LocalizedText.kq() : null);
                if (hint != null)
                {
                    Vector2 hintSize = MeasureText(hint, 0.6f, ref textData);
                    DrawShadowedText(hint, new Vector2((ScreenWidth - hintSize.X) / 2f, panel.Bottom + 10), 0.6f, new Color(255, 235, 170), ref textData);
                }
            }
            // The respawn countdown needs a screen hero while Hero is missing or dead; a negative
            // countdownTotal turns it off.
            if (SelectedLane < 0 && hero != null && (Hero == null || Hero.IsDead()) && countdownTotal >= 0.0)
            {
                // Rounds up and floors at zero, e.g. total 10 with 7.2 s elapsed gives ceil(2.8) =
                // 3.
                int remaining = Math.Max(0, (int)Math.Ceiling(countdownTotal - Elapsed().TotalSeconds));
                string countdownText = $"{LocalizedText.kR()}{remaining}";
                Vector2 countdownSize = font.MeasureString(countdownText) * 1.5f;
                Vector2 position = new Vector2((ScreenWidth - countdownSize.X) / 2f, ScreenHeight * 0.3f);
                // The black copy is offset 3 px and drawn first so the coloured text lands on top
                // of it.
                textData.Batch.DrawString(font, countdownText, position + new Vector2(3f, 3f), Color.Black * 0.75f, 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0f);
                textData.Batch.DrawString(font, countdownText, position, new Color(255, 120, 110), 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0f);
                string subText = LocalizedText.kr();
                Vector2 subSize = font.MeasureString(subText) * 0.7f;
                textData.Batch.DrawString(font, subText, new Vector2((ScreenWidth - subSize.X) / 2f, position.Y + countdownSize.Y + 6f), Color.White * 0.8f, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            }
            // Everything below is the end-of-match overlay, reached only once SelectedLane is 0 or
            // more.
            if (SelectedLane < 0) return;
            textData.Batch.Draw(pixel, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.45f);
            // A win is when the selected lane equals the current owner slot; that choice also
            // picks gold or red for the banner.
            string resultText = ((SelectedLane == CurrentOwnerSlot()) ? LocalizedText.cK() : LocalizedText.kS());
            Vector2 resultSize = font.MeasureString(resultText) * 3f;
            Vector2 position2 = new Vector2((ScreenWidth - resultSize.X) / 2f, ScreenHeight * 0.3f);
            textData.Batch.DrawString(font, resultText, position2 + new Vector2(4f, 4f), Color.Black * 0.8f, 0f, Vector2.Zero, 3f, SpriteEffects.None, 0f);
            textData.Batch.DrawString(font, resultText, position2, (SelectedLane == CurrentOwnerSlot()) ? new Color(255, 220, 110) : new Color(255, 100, 90), 0f, Vector2.Zero, 3f, SpriteEffects.None, 0f);
            string winnerText = GetOwnerTag(SelectedLane) + LocalizedText.ks();
            Vector2 winnerSize = font.MeasureString(winnerText) * 0.85f;
            textData.Batch.DrawString(font, winnerText, new Vector2((ScreenWidth - winnerSize.X) / 2f, position2.Y + resultSize.Y + 10f), Color.White, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
        }

        internal float GetAmbientR() => ambientR;

        internal float GetAmbientG() => ambientG;

        internal float GetAmbientB() => ambientB;

        /// <summary>
        /// Draws a pill holding the label and the seconds rounded up (2.1 shows 3), then moves x
        /// past it plus an 8 px gap so calls in a row lay out left to right; for zero or negative
        /// seconds nothing is drawn and x is unchanged.
        /// </summary>
        private void DrawTextTag(ref int x, int y, string label, float seconds, Color color)
        {
            if (seconds <= 0f) return;
            SpriteFont font = Font;
            string s = $"{label}{LocalizedText.kT()}{(int)Math.Ceiling(seconds)}{LocalizedText.IZ()}";
            Vector2 size = font.MeasureString(s) * 0.58f;
            Rectangle rect = new Rectangle(x, y, (int)size.X + 16, (int)size.Y + 8);
            spriteBatch.Draw(pixelTexture2.A(), rect, new Color(11, 16, 30) * 0.85f);
            spriteBatch.Draw(pixelTexture2.A(), new Rectangle(rect.X, rect.Bottom - 2, rect.Width, 2), color);
            spriteBatch.DrawString(font, s, new Vector2(rect.X + 8, rect.Y + 4), color, 0f, Vector2.Zero, 0.58f, SpriteEffects.None, 0f);
            x += rect.Width + 8;
        }

        /// <summary>
        /// True only when the world is ready in Playing mode, IsEndless holds, CanSpawn is false,
        /// biomeTimer is negative and the hero is alive, and no listed panel, dialog or chat box
        /// reports open; a null panel counts as closed.
        /// </summary>
        internal bool CanAct()
        {
            if (IsWorldReady() && Mode == GameState.Playing && IsEndless && !CanSpawn && biomeTimer < 0f && Hero != null && !Hero.IsDead())
            {
                if (!(extraPanelOne?.IsActive() ?? false) && !(DialogBox?.a() ?? false) && !(inventory?.a() ?? false) && !(Scoreboard?.A() ?? false) && !(LootTable?.A() ?? false) && !(AchievementTracker?.A() ?? false) && !(Compass?.B() ?? false))
                {
                    return !(ChatBox?.IsActive() ?? false);
                }
            }
            return false;
        }

        /// <summary>
        /// The stage passed on is at least 1, so stage 0 or below is sent as 1.
        /// </summary>
        internal void DropLoot(EvvaBex.Interfaces.rarity rarity, int count)
        {
            inventory?.A(Math.Max(1, currentStage), rarity, count);
        }

        /// <summary>
        /// The trial panel goes 12 px under hudBounds when that has width; otherwise it uses x 20
        /// and 30% of screen height.
        /// </summary>
        private void DrawMissionHints()
        {
            if (IsWorldReady() && HudVisible && Mode == GameState.Playing && pixelTexture2 != null && TrialManager.GetTrials().Count > 0)
            {
                if (!(extraPanelOne?.IsActive() ?? false))
                {
                    Rectangle bounds = hudBounds;
                    int x = ((bounds.Width > 0) ? bounds.X : 20);
                    int y = ((bounds.Width > 0) ? (bounds.Bottom + 12) : ((int)((float)ScreenHeight * 0.3f)));
                    TrialManager.DrawTrialPanel(spriteBatch, Font, pixelTexture2.A(), ScreenWidth, ScreenHeight, (float)Elapsed().TotalSeconds, x, y);
                }
            }
        }

        internal bool IsMissionActive() => Animator != null && Animator.HasStarted();

        internal bool IsDead() => CanSpawn;

        internal int GetStage() => currentStage;

        /// <summary>
        /// Like CanAct but asks for a screen hero instead of a live Hero, and checks only the
        /// dialog, the first extra panel and the achievement tracker.
        /// </summary>
        internal bool CanInteract()
        {
            if (IsWorldReady() && Mode == GameState.Playing && GetScreen() != null && IsEndless && !CanSpawn && biomeTimer < 0f)
            {
                if (!(DialogBox?.a() ?? false))
                {
                    if (!(extraPanelOne?.IsActive() ?? false))
                    {
                        return !(AchievementTracker?.A() ?? false);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps seed and resume as a tuple after hiding the account screen; StartMission clears it
        /// again.
        /// </summary>
        private void QueueAction(long seed, bool resume)
        {
            isAwaitingInput = false;
            ShowAccountScreen(false, true);
            pendingAction = (seed, resume);
        }

        /// <summary>
        /// pendingAction is cleared first, so a failed start with no account session still drops
        /// the queued request.
        /// </summary>
        private void StartMission(long seed, bool resume, bool hosting, string joinCode)
        {
            pendingAction = null;
            AccountSession session = accountSession;
            if (session == null)
            {
                Messages.Add(LocalizedText.kt());
                LogTimes.Add(0f);
                ShowLeaderboard();
                return;
            }
            // Any existing session is left before the new one is built, so Animator never holds
            // more than one.
            EndMission();
            session.f();
            Animator = new VersusSession(session, hosting, joinCode);
            // Hosting opens with fixed localized arguments and the number 4; joining passes only
            // the join code.
            if (hosting)
            {
                session.A(true, LocalizedText.kU(), LocalizedText.ku(), 4);
            }
            else
            {
                session.A(joinCode);
            }
            StartRoguelikeRun(seed, resume);
            Messages.Add(hosting ? LocalizedText.kv() : LocalizedText.kV());
            LogTimes.Add(0f);
        }

        /// <summary>
        /// The field is nulled before Leave runs, so code reached from Leave sees no session, and a
        /// second call does nothing.
        /// </summary>
        private void EndMission()
        {
            if (Animator != null)
            {
                VersusSession session = Animator;
                Animator = null;
                session.Leave();
            }
        }

        /// <summary>
        /// Appending to both lists keeps message and age at the same index; each new entry starts
        /// at age 0.
        /// </summary>
        internal void LogMessage(string message)
        {
            Messages.Add(message);
            LogTimes.Add(0f);
        }

        /// <summary>
        /// Clears CanSpawn2 and caps bossTimer at 5, e.g. 12.0 becomes 5.0 while 3.0 stays.
        /// </summary>
        internal void ResetIdle()
        {
            CanSpawn2 = false;
            if (bossTimer > 5.0)
            {
                bossTimer = 5.0;
            }
        }

        /// <summary>
        /// Has no effect outside endless mode.
        /// </summary>
        internal void FlagRefresh()
        {
            if (IsEndless)
            {
                CanSpawn2 = true;
            }
        }

        /// <summary>
        /// Resets the listed subsystems and the map, moves towers, then respawns the hero at the
        /// gate position that useGate selects; a dead hero is reset and a living one teleported,
        /// both back to full health.
        /// </summary>
        internal void UpdateGame(bool useGate)
        {
            if (tileMap == null || !IsWorldReady()) return;
            WeaponWheel?.F();
            Journal?.a();
            MapLegend?.a();
            LootTable?.B();
            Resources?.Close();
            Achievements?.B();
            Synchronizer?.d();
            global::Boss.D.a();
            global::Boss.d.A();
            global::Game.ResetHelper.A();
            BossAttacks.b();
            tileMap.ResetMap();
            RelocateTowers();
            // A waiting PendingHero is promoted only when no Hero is set, and is cleared so it is
            // used once.
            if (Hero == null && PendingHero != null)
            {
                Hero = PendingHero;
                PendingHero = null;
            }
            ShowTimer = false;
            if (Hero != null)
            {
                Vector2 spawn = tileMap.GetGatePosition(useGate);
                if (Hero.IsDead())
                {
                    Hero.ResetState(spawn);
                }
                else
                {
                    Hero.Teleport(spawn);
                }
                Hero.SetHealth(Hero.GetMaxHealth());
                SetPlacementMode(true);
                Camera?.a(Hero.Position);
                FloatingText.A(LocalizedText.kW(), LocalizedText.kw(), Hero.Position + new Vector2(0f, -260f), new Color(255, 215, 90), false, false, (Texture2D)null, false, false, 2.6f, false, 0f);
            }
        }

        /// <summary>
        /// A lost life takes one health; at zero or below it logs, switches to Gameplay2, sends the
        /// session back to the lobby, runs ProcessWaveAsync(true) and returns without respawning.
        /// </summary>
        internal void HandleDeath(bool lostLife)
        {
            if (tileMap == null || !IsWorldReady()) return;
            if (Hero == null && PendingHero != null)
            {
                Hero = PendingHero;
                PendingHero = null;
            }
            ShowTimer = false;
            TimerSeconds = 0f;
            if (lostLife)
            {
                HealthCurrent--;
                if (HealthCurrent <= 0)
                {
                    Messages.Add(LocalizedText.kX());
                    LogTimes.Add(0f);
                    CutsceneDirector?.A(currentStage);
                    CanSpawn = false;
                    Mode = GameState.Gameplay2;
                    Animator?.ResetToLobby();
                    ProcessWaveAsync(true);
                    return;
                }
                // Picks between two localized endings depending on whether exactly one life is
                // left.
                Messages.Add($"{LocalizedText.kx()}{HealthCurrent}{LocalizedText.DK()}" + ((HealthCurrent == 1) ? LocalizedText.jd() : LocalizedText.jD()) + LocalizedText.kY());
                LogTimes.Add(0f);
            }
            if (Hero != null)
            {
                // After a death the hero comes back at tileMap.Offset2() instead of the gate used
                // by UpdateGame.
                Vector2 spawn = tileMap.Offset2();
                if (Hero.IsDead())
                {
                    Hero.ResetState(spawn);
                }
                else
                {
                    Hero.Teleport(spawn);
                }
                Hero.SetHealth(Hero.GetMaxHealth());
                SetPlacementMode(true);
                Camera?.a(Hero.Position);
            }
            // Reached only when the run continues, so the false call never follows the game-over
            // path.
            ProcessWaveAsync(false);
        }

        private void DrawMissionUi()
        {
            if (Animator == null || !IsWorldReady() || Mode != GameState.Playing) return;
            Texture2D pixel = pixelTexture2?.A();
            if (pixel == null || Font == null) return;
            Rectangle area = ViewArea();
            int x = ((area.Width > 0) ? (area.X + 16) : 34);
            // Stacks below the stored HUD bottom plus 8, else 10 below the view area, else a fixed
            // y of 380.
            int y = ((GetHudBottom() > 0) ? (GetHudBottom() + 8) : ((area.Width > 0) ? (area.Bottom + 10) : 380));
            int bottom = Animator.DrawStatusPanel(spriteBatch, Font, pixel, x, y);
            // The HUD bottom is advanced only when it was already set, so later panels stack under
            // the status panel.
            if (GetHudBottom() > 0)
            {
                SetHudBottom(bottom);
            }
            Animator.DrawPhaseOverlay(spriteBatch, Font, pixel, ScreenWidth, ScreenHeight);
        }

        /// <summary>
        /// Falls back to the element's texture when the key map is null, lacks the key, or maps it
        /// to null.
        /// </summary>
        private static Texture2D ResolveTexture(string key, EvvaBex.ElementType element, ref Holder holder)
        {
            Texture2D texture;
            if (holder.Value.bG() == null || !holder.Value.bG().TryGetValue(key, out texture) || texture == null)
            {
                return holder.Value.A(element);
            }
            return texture;
        }

        /// <summary>
        /// Each RunStage method forwards to one other method with no extra work.
        /// </summary>
        private void RunStage1()
        {
            SetupMenuCallbacks();
        }

        private void RunStage2()
        {
            ContinueOrStart();
        }

        private void RunStage3()
        {
            ReturnToEditor();
        }

        private void RunStage4()
        {
            ShowMapList();
        }

        private void RunStage5()
        {
            ShowErrorDialog();
        }

        private void RunStage6()
        {
            ShowLoadingScreen();
        }

        private void RunStage7()
        {
            QuitGame();
        }

        private void RunStage8()
        {
            ShowConfirmDialog();
        }

        /// <summary>
        /// True only for a non-null context whose myh matches the localized string, whose W() holds
        /// and whose mxu equals Player.A().
        /// </summary>
        private bool IsMatchingTarget(GameContext context)
        {
            if (context != null && context.myh == LocalizedText.Hs() && context.W())
            {
                return context.mxu == Player.A();
            }
            return false;
        }

        /// <summary>
        /// Uses row.Scale as the label x, row.Depth as the value's right edge and row.Spacing as y;
        /// each call moves Spacing down 24 px, with the value 2 px higher at scale 0.68.
        /// </summary>
        private void DrawRowLabel(string label, string value, Color valueColor, ref TextRenderData row)
        {
            spriteBatch.DrawString(row.Font, label, new Vector2(row.Scale, row.Spacing), row.Tint, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
            Vector2 size = row.Font.MeasureString(value) * 0.68f;
            spriteBatch.DrawString(row.Font, value, new Vector2(row.Depth - size.X, row.Spacing - 2f), valueColor, 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);
            row.Spacing += 24f;
        }

        private void RunStage9()
        {
            BuildTitleButtons();
        }

        private void RunStage10()
        {
            BuildPauseButtons();
        }

        private void RunStage11()
        {
            BuildCreditsButtons();
        }

        private void RunStage12()
        {
            ShowLeaderboard();
        }

        private void RunStage13()
        {
            BuildLoginButtons();
        }

        private void RunStage14()
        {
            BuildSettingsButtons();
        }

        private void LoadCustomMap(EvvaBex.MapEditor.CustomMapData map)
        {
            StartCustomMap(map);
        }

        private void HideIntro()
        {
            customMapPending = false;
        }

        /// <summary>
        /// Returns to Title, clears effects and menu buttons, makes a camera for the current
        /// viewport and clears isInitialized; ResetRunState and ResetSessionState take the same
        /// steps.
        /// </summary>
        private void ResetToTitle()
        {
            Mode = GameState.Title;
            ResetGameState();
            effects.Clear();
            Camera = new d(GraphicsDevice.Viewport);
            menuButtons.Clear();
            isInitialized = false;
        }

        /// <summary>
        /// Uses Generate, while the V2 and V3 loaders use GenerateSeededRooms; both set Player.lte
        /// to the map's centre pixel when a Player exists.
        /// </summary>
        private void LoadLevel()
        {
            tileMap = new global::Game.DungeonMap(Content, GraphicsDevice);
            tileMap.Generate();
            if (Player != null)
            {
                Player.lte = tileMap.GetCenterPixel();
            }
        }

        /// <summary>
        /// Needs tileMap loaded first, since the grid is sized from its Tiles array; the minimap
        /// and painter builders read tileMap as well.
        /// </summary>
        private void BuildTileGrid2()
        {
            tileGrid = new global::Game.Tile[tileMap.Tiles.GetLength(0), tileMap.Tiles.GetLength(1)];
            tileMap.BuildRoomBounds();
        }

        /// <summary>
        /// The spawner is built from the map's AltRects before RefreshEncounter runs.
        /// </summary>
        private void CreateMinimap()
        {
            Enemies = new global::Game.EnemySpawner(tileMap.AltRects);
            RefreshEncounter();
        }

        private void CreatePixelAndHud()
        {
            // A 1x1 white texture that draws tinted filled rectangles when stretched.
            pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
            pixelTexture.SetData(new Color[1] { Color.White });
            chatVisible = true;
            Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
            entityPainter = new global::Game.EntityPainter(tileMap, pixelTexture2.A());
            entityPainter.A(ScreenWidth, ScreenHeight);
            backgroundPainter = new global::Buffers.BackgroundPainter();
            backgroundPainter.A(pixelTexture2.A(), Font);
        }

        /// <summary>
        /// Shows the difficulty menu and clears HasSaveLoaded and hudReady.
        /// </summary>
        private void CreateMenu()
        {
            DifficultyState = new DifficultySelectMenu(Font, pixelTexture2, false, false);
            DifficultyState.Show();
            HasSaveLoaded = false;
            hudReady = false;
        }

        private void ResetRunState()
        {
            Mode = GameState.Title;
            ResetGameState();
            effects.Clear();
            Camera = new d(GraphicsDevice.Viewport);
            menuButtons.Clear();
            isInitialized = false;
        }

        /// <summary>
        /// Same steps as LoadLevel except for seeded room generation; LoadLevelV3 repeats this one.
        /// </summary>
        private void LoadLevelV2()
        {
            tileMap = new global::Game.DungeonMap(Content, GraphicsDevice);
            tileMap.GenerateSeededRooms();
            if (Player != null)
            {
                Player.lte = tileMap.GetCenterPixel();
            }
        }

        private void BuildTileGridV2()
        {
            tileGrid = new global::Game.Tile[tileMap.Tiles.GetLength(0), tileMap.Tiles.GetLength(1)];
            tileMap.BuildRoomBounds();
        }

        private void CreateMinimapV2()
        {
            Enemies = new global::Game.EnemySpawner(tileMap.AltRects);
            RefreshEncounter();
        }

        /// <summary>
        /// Same steps as CreatePixelAndHud, as are CreateMenuV2 and the V3 builders below for their
        /// counterparts.
        /// </summary>
        private void CreatePixelAndHudV2()
        {
            pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
            pixelTexture.SetData(new Color[1] { Color.White });
            chatVisible = true;
            Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
            entityPainter = new global::Game.EntityPainter(tileMap, pixelTexture2.A());
            entityPainter.A(ScreenWidth, ScreenHeight);
            backgroundPainter = new global::Buffers.BackgroundPainter();
            backgroundPainter.A(pixelTexture2.A(), Font);
        }

        private void CreateMenuV2()
        {
            DifficultyState = new DifficultySelectMenu(Font, pixelTexture2, false, false);
            DifficultyState.Show();
            HasSaveLoaded = false;
            hudReady = false;
        }

        private void ResetSessionState()
        {
            Mode = GameState.Title;
            ResetGameState();
            effects.Clear();
            Camera = new d(GraphicsDevice.Viewport);
            menuButtons.Clear();
            isInitialized = false;
        }

        private void LoadLevelV3()
        {
            tileMap = new global::Game.DungeonMap(Content, GraphicsDevice);
            tileMap.GenerateSeededRooms();
            if (Player != null)
            {
                Player.lte = tileMap.GetCenterPixel();
            }
        }

        private void BuildTileGridV3()
        {
            tileGrid = new global::Game.Tile[tileMap.Tiles.GetLength(0), tileMap.Tiles.GetLength(1)];
            tileMap.BuildRoomBounds();
        }

        private void CreateMinimapV3()
        {
            Enemies = new global::Game.EnemySpawner(tileMap.AltRects);
            RefreshEncounter();
        }

        private void CreatePixelAndHudV3()
        {
            pixelTexture = new Texture2D(GraphicsDevice, 1, 1);
            pixelTexture.SetData(new Color[1] { Color.White });
            chatVisible = true;
            Board = new BackgroundRenderer(pixelTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), pixelTexture2, Font);
            entityPainter = new global::Game.EntityPainter(tileMap, pixelTexture2.A());
            entityPainter.A(ScreenWidth, ScreenHeight);
            backgroundPainter = new global::Buffers.BackgroundPainter();
            backgroundPainter.A(pixelTexture2.A(), Font);
        }

        /// <summary>
        /// Win32 call into user32; the area is passed by ref so the native side can fill it, and
        /// the bool reports success.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect area, int flags);
    }
}
