/*
 * Runs a modal result panel whose state is driven by Update and read by DrawDialog each frame.
 * Open resets the animation timers and pauses the session's waves. Update advances fade, panelAge
 * and the three hover ramps, then turns Esc and left-click edges into actions. DrawDialog uses
 * those shared values to draw the dim backdrop, the opening burst, the pop-in panel, both cards
 * and the footer button. Both Update and DrawDialog rebuild the layout from the current viewport.
 * Both stand down while the session has a pending action or its Economy screen is open.
 */
using System;
using App.Rendering;
using App.Strings;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

// ------------------------------------------------------------
// ResultDialog - modal panel with two option cards and a close
// button.
//
// The left card starts a new building placement, and the right
// card closes the related screens. Each card can show a pulsing
// badge with a pending count.
//
// Input and drawing are suspended while another modal screen is
// open. When drawing resumes, the fade restarts from a low value.
// ------------------------------------------------------------
namespace Hud
{
    internal class ResultDialog
    {
        private static readonly Color PanelColor = new Color(12, 18, 34);
        private static readonly Color CardColor = new Color(14, 22, 44);
        private static readonly Color AccentColor = new Color(64, 132, 222);
        private static readonly Color HeadlineColor = new Color(120, 205, 255);
        private static readonly Color BadgeColor = new Color(255, 210, 90);
        private static readonly Color LeftCardColor = new Color(80, 200, 120);
        private static readonly Color RightCardColor = new Color(180, 100, 255);

        /// <summary>
        /// Timings are seconds of panelAge. FadeSpeed is alpha per second, so a fade from 0 reaches
        /// 1 in 0.2 s, before both the 0.25 s click guard and the 0.30 s pop-in end.
        /// </summary>
        private const float PopInSeconds = 0.30f;
        private const float BurstSeconds = 0.55f;
        private const float FadeSpeed = 5.0f;
        private const float ClickGuardSeconds = 0.25f;

        private bool open;
        /// <summary>
        /// Global opacity in [0, 1]. Update raises it, every drawn colour is multiplied by it, and
        /// DrawDialog pulls it back down after a hidden spell.
        /// </summary>
        private float fade;
        /// <summary>
        /// Seconds since Open. It advances in Update even while the dialog is suspended, and drives
        /// the pop-in, the burst and the click guard.
        /// </summary>
        private float panelAge;
        /// <summary>
        /// Set by DrawDialog while another screen suspends drawing, and consumed on the next
        /// visible draw.
        /// </summary>
        private bool wasHidden;
        /// <summary>
        /// Hover amounts in [0, 1], ramped at 6 per second, so a full highlight builds or fades in
        /// about 0.17 s.
        /// </summary>
        private float leftHover;
        private float rightHover;
        private float closeHover;

        /// <summary>
        /// Recomputed from the viewport on every Update and DrawDialog, so a resized window is
        /// picked up the next frame.
        /// </summary>
        private Rectangle panel;
        private Rectangle leftCard;
        private Rectangle rightCard;
        private Rectangle closeButton;

        /// <summary>
        /// Previous-frame input, kept so only a released-to-pressed change counts as a click or key
        /// press.
        /// </summary>
        private MouseState uiPrevMouse;
        private KeyboardState uiPrevKeyboard;

        // Title font and 1x1 pixel texture, pulled lazily from the
        // session on first draw.
        private SpriteFont fontTitle;
        private Texture2D uiPix;

        // Open/close state
        // ----------------

        public bool IsOpen
        {
            get { return open; }
            private set { open = value; }
        }

        public void Open()
        {
            IsOpen = true;
            // Resetting fade and panelAge replays the fade-in, pop-in, burst and click guard on
            // every Open, including one made while the dialog is already open.
            fade = 0f;
            panelAge = 0f;
            closeHover = rightHover = leftHover = 0f;
            // Drain the mouse and keyboard edges so the click that
            // opened the dialog cannot trigger a card.
            uiPrevMouse = ScaledMouse.GetScaledState();
            uiPrevKeyboard = Keyboard.GetState();
            // Open always sets the wave pause, and Close clears it only under the pending-dialog
            // check.
            GameSession.GetInstance().IsWavePaused = true;
        }

        public void Close()
        {
            IsOpen = false;
            // The IsWavePaused flag is cleared only when HasPendingDialog() is false, so another owner that still needs
            // it keeps it set.
            if (!GameSession.GetInstance().HasPendingDialog())
            {
                GameSession.GetInstance().IsWavePaused = false;
            }
        }

        public bool IsHit(Point mouse)
        {
            // The mouse argument is not consulted: any point counts as a hit while the dialog is
            // open, and none when closed.
            return IsOpen;
        }

        // Layout
        // ------
        // Two cards side by side below the headline, and the close
        // button centred at the bottom.

        private void UpdateLayout()
        {
            Viewport viewport = GameSession.GetScreenViewport();
            // With a 1280x720 viewport the panel is 720x380 at (280, 170). On a 600-wide viewport
            // the 40 px margin wins and the width becomes 560.
            int panelWidth = Math.Min(720, viewport.Width - 40);
            int panelHeight = Math.Min(380, viewport.Height - 40);
            panel = new Rectangle(
                (viewport.Width - panelWidth) / 2,
                (viewport.Height - panelHeight) / 2,
                panelWidth, panelHeight);

            int outerMargin = 40;
            int cardGap = 24;
            // For a 720-wide panel, each card is (720 - 80 - 24) / 2 = 308 px wide.
            int cardWidth = (panelWidth - outerMargin * 2 - cardGap) / 2;
            // The 96 px above the cards hold the headline and subtitle, and the 88 px below hold
            // the close button. A 380 px panel therefore leaves 196 px cards.
            int cardHeight = panelHeight - 96 - 88;
            int cardY = panel.Y + 96;
            leftCard = new Rectangle(panel.X + outerMargin, cardY, cardWidth, cardHeight);
            rightCard = new Rectangle(leftCard.Right + cardGap, cardY, cardWidth, cardHeight);

            int buttonWidth = 190;
            int buttonHeight = 42;
            // The button top sits 64 px above the panel bottom and the cards end 88 px above it.
            // The click targets therefore never overlap.
            closeButton = new Rectangle(
                panel.Center.X - buttonWidth / 2,
                panel.Bottom - buttonHeight - 22,
                buttonWidth, buttonHeight);
        }

        // Input handling
        // --------------
        // Esc closes via the keyboard edge-detect pattern.

        public void Update(GameTime gameTime)
        {
            if (!IsOpen)
            {
                return;
            }

            // Fade and age advance before the suspension check, so both keep counting while
            // another screen covers the dialog.
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            fade = Math.Min(1f, fade + FadeSpeed * delta);
            panelAge += delta;

            UpdateLayout();

            GameSession session = GameSession.GetInstance();
            // While suspended, the previous states are refreshed every frame. Clicks and key
            // presses made on the other screen then cannot register as fresh edges once the dialog
            // resumes.
            if (session.HasPendingAction() || session.Economy.IsOpen())
            {
                uiPrevMouse = ScaledMouse.GetScaledState();
                uiPrevKeyboard = Keyboard.GetState();
                return;
            }

            MouseState currentMouse = ScaledMouse.GetScaledState();
            Point cursor = currentMouse.Position;

            // Each ramp moves toward 1 while the cursor is inside its rectangle and toward 0
            // otherwise, clamped so it never overshoots.
            leftHover = MathHelper.Clamp(
                leftHover + (leftCard.Contains(cursor) ? delta * 6f : -delta * 6f), 0f, 1f);
            rightHover = MathHelper.Clamp(
                rightHover + (rightCard.Contains(cursor) ? delta * 6f : -delta * 6f), 0f, 1f);
            closeHover = MathHelper.Clamp(
                closeHover + (closeButton.Contains(cursor) ? delta * 6f : -delta * 6f), 0f, 1f);

            KeyboardState currentKeyboard = Keyboard.GetState();
            bool escJustPressed = currentKeyboard.IsKeyDown(Keys.Escape)
                && !uiPrevKeyboard.IsKeyDown(Keys.Escape);
            // The keyboard state is stored before the Esc return so the same press is not seen
            // again next frame.
            uiPrevKeyboard = currentKeyboard;
            if (escJustPressed)
            {
                Close();
                return;
            }

            bool leftJustPressed = currentMouse.LeftButton == ButtonState.Pressed
                && uiPrevMouse.LeftButton == ButtonState.Released;
            // The mouse state is stored before the guard test, so a press made during the guard is
            // consumed and cannot fire once the guard ends.
            uiPrevMouse = currentMouse;

            // Guard the first moments after opening against a
            // lingering click.
            if (!leftJustPressed || panelAge < ClickGuardSeconds)
            {
                return;
            }

            // Cards are tested before the close button, but the layout keeps all three rectangles
            // disjoint, so at most one branch can match.
            if (leftCard.Contains(cursor))
            {
                // A null Building is passed to the session, and this branch returns without
                // closing the dialog.
                session.RegisterTower((Building)null);
                return;
            }

            if (rightCard.Contains(cursor))
            {
                // Right card closes the other screens but leaves this dialog open; OverlayMenu may be null
                // and is closed only if present.
                session.Economy.Close();
                session.OverlayMenu?.Close();
                return;
            }

            if (closeButton.Contains(cursor))
            {
                // Closing goes through Close so the wave-pause rule there applies to mouse and Esc
                // alike.
                Close();
            }
        }

        // Draw
        // ----

        public void DrawDialog(SpriteBatch sb)
        {
            if (!IsOpen)
            {
                return;
            }
            // Drawing stops under the same condition that makes Update ignore input, and the skip
            // is remembered in wasHidden.
            if (GameSession.GetInstance().HasPendingAction() || GameSession.GetInstance().Economy.IsOpen())
            {
                wasHidden = true;
                return;
            }
            if (wasHidden)
            {
                wasHidden = false;
                // Capping fade at 0.25 makes the panel fade back in. At FadeSpeed 5, Update
                // restores full opacity in 0.15 s.
                fade = Math.Min(fade, 0.25f);
            }

            // The font and texture are cached once found. While either is still null the lookup is
            // retried next frame, and nothing at all is drawn, not even the backdrop.
            if (fontTitle == null)
            {
                fontTitle = GameSession.GetInstance().Font;
            }
            if (uiPix == null)
            {
                uiPix = GameSession.GetInstance().textures.GetTexture01();
            }
            if (fontTitle == null || uiPix == null)
            {
                return;
            }

            UpdateLayout();

            Viewport viewport = GameSession.GetScreenViewport();
            // Pulses and sweeps run on session elapsed time rather than panelAge, so they do not
            // restart when the dialog reopens.
            float pulseSeconds = (float)(GameSession.GetInstance().GetElapsedTime().TotalSeconds);
            Caster caster = GameSession.GetInstance().player;
            // The left badge shows rank plus experience of the session player, or 0 when there is
            // no player. A count of 0 hides the badge.
            int leftCount = caster != null ? caster.GetRank() + caster.GetExperience() : 0;
            int rightCount = GameSession.GetInstance().MaxSlots;

            // Background fills before any transform lands.
            sb.Draw(uiPix,
                new Rectangle(0, 0, viewport.Width, viewport.Height),
                Color.Black * (0.55f * fade));

            // The burst is drawn before the pop-in transform, so its rings and sparks are not
            // scaled with the panel.
            DrawBurst(sb, panel, HeadlineColor);

            // Pop-in: scale the panel around its centre for the
            // first moments after opening.
            bool popping = panelAge < PopInSeconds;
            // Pop-in requires ending the caller's batch and beginning one with a scaling matrix.
            // The batch is restarted at the end of the method.
            if (popping)
            {
                // BackEaseOut goes 0 → about 1.088 at half progress → 1, so the scale runs 0.9 →
                // about 1.009 → 1.0, overshooting slightly before settling.
                float popScale = 0.9f + 0.1f * BackEaseOut(panelAge / PopInSeconds);
                sb.End();
                // The matrix moves the panel centre to the origin, scales, moves it back, then
                // applies the UI scale. The panel therefore grows about its own centre in UI
                // coordinates.
                sb.Begin(SpriteSortMode.Deferred, null, null, null, null, null,
                    Matrix.CreateTranslation(-panel.Center.X, -panel.Center.Y, 0f)
                    * Matrix.CreateScale(popScale)
                    * Matrix.CreateTranslation(panel.Center.X, panel.Center.Y, 0f)
                    * GameSession.GetUiScaleMatrix());
            }

            // Panel chrome.
            Rectangle glow = panel;
            glow.Inflate(8, 8);
            sb.Draw(uiPix, glow, AccentColor * (0.2f * fade));
            DrawBorder(sb, panel, 2, AccentColor * (0.85f * fade));
            sb.Draw(uiPix, panel, PanelColor * fade);
            // A 62 px tinted header band with a 2 px divider at y + 60 separates the headline from
            // the body.
            sb.Draw(uiPix, new Rectangle(panel.X, panel.Y, panel.Width, 62),
                AccentColor * (0.1f * fade));
            sb.Draw(uiPix, new Rectangle(panel.X, panel.Y + 60, panel.Width, 2),
                AccentColor * (0.5f * fade));

            string headline = StringTable.Bed();
            // The 0.6 factor is half of the 1.2 draw scale, which centres the headline. The
            // subtitle's 0.36 and the close label's 0.425 halve their scales the same way.
            DrawText(sb, headline,
                new Vector2(panel.Center.X - fontTitle.MeasureString(headline).X * 0.6f, panel.Y + 16),
                HeadlineColor * fade, 1.2f);
            string subtitle = StringTable.BeE();
            DrawText(sb, subtitle,
                new Vector2(panel.Center.X - fontTitle.MeasureString(subtitle).X * 0.36f, panel.Y + 68),
                new Color(150, 165, 195) * fade, 0.72f);

            // Sweep offsets of 0 and 0.5 put the two cards' shine half a 3.2 s cycle apart, so
            // they never sweep together.
            DrawResultCard(sb, leftCard, LeftCardColor, leftHover, pulseSeconds, 0f,
                StringTable.Bee(), StringTable.BeF(), StringTable.Bef(), StringTable.BeG(), leftCount);
            DrawResultCard(sb, rightCard, RightCardColor, rightHover, pulseSeconds, 0.5f,
                StringTable.Beg(), StringTable.BeH(), StringTable.Beh(), StringTable.BeI(), rightCount);

            // Footer button.
            Color buttonFill = Color.Lerp(CardColor, AccentColor * 0.6f, closeHover * 0.5f);
            sb.Draw(uiPix, closeButton, buttonFill * fade);
            DrawBorder(sb, closeButton, 1,
                Color.Lerp(AccentColor, HeadlineColor, closeHover) * (0.9f * fade));
            string closeLabel = StringTable.BEw();
            DrawText(sb, closeLabel,
                new Vector2(closeButton.Center.X - fontTitle.MeasureString(closeLabel).X * 0.425f, closeButton.Y + 10),
                Color.Lerp(Color.White, HeadlineColor, closeHover) * fade, 0.85f);

            if (popping)
            {
                // The restarted batch carries only the UI scale matrix and default states. It
                // mirrors the batch that was ended.
                sb.End();
                sb.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            }
        }

        // Draws one option card with its title, info chip, two
        // detail lines and an optional count badge.
        private void DrawResultCard(
            SpriteBatch sb, Rectangle r,
            Color cardColor, float hover,
            float pulseSeconds, float sweepOffset,
            string title, string info, string detailTop, string detailBottom,
            int badgeCount)
        {
            // A full hover grows the card by 3 px on every side. The hit rectangle r itself does
            // not change.
            int hoverGrow = (int)(hover * 3f);
            Rectangle outer = r;
            outer.Inflate(hoverGrow, hoverGrow);

            Rectangle aura = outer;
            aura.Inflate(5, 5);
            // Layers are drawn back to front: aura 5 px out, a 2 px border rectangle, the card
            // fill, a 4 px top stripe, an upper-half sheen and a 2 px bottom shadow.
            sb.Draw(uiPix, aura, cardColor * ((0.12f + 0.22f * hover) * fade));

            Rectangle border = outer;
            border.Inflate(2, 2);
            sb.Draw(uiPix, border,
                Color.Lerp(AccentColor, cardColor, 0.4f + hover * 0.6f) * (0.9f * fade));

            sb.Draw(uiPix, outer,
                Color.Lerp(CardColor, cardColor * 0.5f, hover * 0.18f) * fade);

            sb.Draw(uiPix,
                new Rectangle(outer.X, outer.Y, outer.Width, 4),
                cardColor * ((0.75f + 0.25f * hover) * fade));
            sb.Draw(uiPix,
                new Rectangle(outer.X, outer.Y + 4, outer.Width, outer.Height / 2 - 4),
                Color.White * (0.04f * fade));
            sb.Draw(uiPix,
                new Rectangle(outer.X, outer.Bottom - 2, outer.Width, 2),
                Color.Black * (0.3f * fade));

            // The shine sweep only runs below half hover. The factor 1 - hover * 2 fades it to
            // zero exactly at that threshold.
            if (hover < 0.5f)
            {
                // Each card sweeps during the first 28% of every 3.2 s cycle, about 0.9 s, and
                // rests for the remainder.
                float sweepPhase = (pulseSeconds / 3.2f + sweepOffset) % 1f;
                if (sweepPhase < 0.28f)
                {
                    float sweepProgress = sweepPhase / 0.28f;
                    // Sine envelope peaks mid-sweep; hover mutes it.
                    float sweepFade =
                        (float)Math.Sin(sweepProgress * Math.PI)
                        * (1f - hover * 2f)
                        * fade;
                    // For a 308 px card the band is 38 px wide and travels 384 px, from 38 px left
                    // of the card to past its right edge. It is clipped to 2 px inside both sides.
                    int sweepWidth = Math.Max(8, outer.Width / 8);
                    int sweepRange = outer.Width + sweepWidth * 2;
                    int sweepLeft = outer.X - sweepWidth + (int)(sweepProgress * sweepRange);
                    int sweepStart = Math.Max(outer.X + 2, sweepLeft);
                    int sweepEnd = Math.Min(outer.Right - 2, sweepLeft + sweepWidth);
                    if (sweepEnd > sweepStart)
                    {
                        sb.Draw(uiPix,
                            new Rectangle(sweepStart, outer.Y + 4,
                                sweepEnd - sweepStart, outer.Height - 6),
                            Color.White * (0.07f * sweepFade));
                    }
                }
            }

            float titleScale = 1.05f;
            // Sizes are measured at the draw scale so the centring and chip placement below use
            // on-screen pixels.
            Vector2 titleSize = fontTitle.MeasureString(title) * titleScale;
            DrawText(
                sb,
                title,
                new Vector2(outer.Center.X - titleSize.X / 2f, outer.Y + 18),
                Color.Lerp(cardColor, Color.White, 0.45f + 0.25f * hover) * fade,
                titleScale);
            float infoScale = 0.68f;
            Vector2 infoSize = fontTitle.MeasureString(info) * infoScale;
            // The chip sits 6 px under the title. It pads the info text by 10 px horizontally and
            // 4 px vertically, matching the text offset used below.
            Rectangle chip = new Rectangle(
                (int)(outer.Center.X - infoSize.X / 2f) - 10,
                (int)(outer.Y + 24 + titleSize.Y), (int)infoSize.X + 20, (int)infoSize.Y + 8);
            sb.Draw(uiPix, chip, new Color(20, 30, 52) * (0.9f * fade));
            DrawBorder(sb, chip, 1, cardColor * (0.5f * fade));
            DrawText(
                sb,
                info,
                new Vector2(chip.X + 10, chip.Y + 4),
                HeadlineColor * fade,
                infoScale);

            float subtleScale = 0.62f;
            Color subtleColor = new Color(150, 165, 195);
            Vector2 topSize = fontTitle.MeasureString(detailTop) * subtleScale;
            Vector2 bottomSize = fontTitle.MeasureString(detailBottom) * subtleScale;
            // The two detail lines are stacked under the chip with a 3 px gap, each centred on its
            // own width.
            DrawText(
                sb,
                detailTop,
                new Vector2(outer.Center.X - topSize.X / 2f, chip.Bottom + 12),
                subtleColor * fade, subtleScale);
            DrawText(
                sb,
                detailBottom,
                new Vector2(outer.Center.X - bottomSize.X / 2f, chip.Bottom + 12 + topSize.Y + 3f),
                subtleColor * fade, subtleScale);

            if (badgeCount > 0)
            {
                // Adding r.X to the phase makes the two cards' badge glows pulse out of step.
                float badgePulse = 0.5f + 0.5f * (float)Math.Sin(pulseSeconds * 6f + r.X * 0.01f);
                string badgeText = badgeCount.ToString();
                Vector2 badgeSize = fontTitle.MeasureString(badgeText) * 0.95f;
                int badgeWidth = Math.Max(30, (int)badgeSize.X + 14);
                int badgeHeight = Math.Max(28, (int)badgeSize.Y + 6);
                // The bob has no card offset, so both badges move together. Truncation keeps it
                // within about ±1 px most of the time.
                int bob = (int)(2.0 * Math.Sin(pulseSeconds * 6f));
                // The badge is centred on the card's top edge, with its centre 8 px in from the
                // right edge. It is at least 30x28 px.
                Rectangle badge = new Rectangle(
                    outer.Right - badgeWidth / 2 - 8,
                    outer.Y - badgeHeight / 2 + bob,
                    badgeWidth, badgeHeight);
                Rectangle badgeGlow = badge;
                badgeGlow.Inflate(4, 4);
                sb.Draw(uiPix, badgeGlow, BadgeColor * ((0.35f + 0.25f * badgePulse) * fade));
                sb.Draw(uiPix, badge, BadgeColor * fade);
                Vector2 badgeTextPosition = new Vector2(
                    badge.Center.X - badgeSize.X / 2f,
                    badge.Center.Y - badgeSize.Y / 2f);
                // The count is drawn directly without DrawText's drop shadow, in a dark colour on
                // the solid badge.
                sb.DrawString(fontTitle, badgeText, badgeTextPosition,
                    new Color(120, 40, 20) * fade, 0f, Vector2.Zero, 0.95f,
                    SpriteEffects.None, 0f);

                // The badge label is drawn only when a count is shown, near the card bottom,
                // pulsing with the same phase as the glow.
                string badgeLabel = StringTable.Bei();
                float labelScale = 0.58f;
                Vector2 labelSize = fontTitle.MeasureString(badgeLabel) * labelScale;
                DrawText(
                    sb,
                    badgeLabel,
                    new Vector2(outer.Center.X - labelSize.X / 2f, outer.Bottom - labelSize.Y - 10f),
                    BadgeColor * ((0.7f + 0.3f * badgePulse) * fade),
                    labelScale);
            }
        }

        // Back-out ease over progress in [0, 1]: overshoots
        // slightly, then settles at 1.
        private static float BackEaseOut(float progress)
        {
            float shifted = progress - 1f;
            // Progress 0 gives 1 - 2.70158 + 1.70158 = 0, and progress 1 gives 1. Values between
            // rise above 1 before returning.
            return 1f + 2.70158f * shifted * shifted * shifted + 1.70158f * shifted * shifted;
        }

        // Pseudo-random value hashed from a seed, in [0, 1).
        private static float Hash(int seed)
        {
            double value = Math.Sin(seed * 12.9898) * 43758.5453;
            // Only the fractional part of the scaled sine is kept. The same seed therefore gives
            // the same value on every frame.
            return (float)(value - Math.Floor(value));
        }

        // Expanding rings and a spray of sparks around the panel
        // while it opens.
        private void DrawBurst(SpriteBatch sb, Rectangle r, Color color)
        {
            if (panelAge >= BurstSeconds)
            {
                return;
            }

            float progress = panelAge / BurstSeconds;
            // Ease-out: at half the burst time the progress is 0.5 and eased is 0.75, so the
            // motion is fast early and slows toward the end.
            float eased = 1f - (1f - progress) * (1f - progress);

            for (int ring = 0; ring < 3; ring++)
            {
                // Each ring lags the previous by 0.12, starts fainter and fades as it expands.
                // Rings that have not started yet are skipped.
                float ringProgress = eased - ring * 0.12f;
                if (ringProgress <= 0f)
                {
                    continue;
                }
                Rectangle ringRect = r;
                // At eased 0.75 the rings are inflated by 52, 44 and 35 px.
                ringRect.Inflate((int)(ringProgress * 70f), (int)(ringProgress * 70f));
                DrawBorder(sb, ringRect, 2,
                    color * ((1f - ringProgress) * (0.35f - ring * 0.09f) * fade));
            }

            Point center = r.Center;
            Vector2 origin = new Vector2(0.5f);
            for (int spark = 0; spark < 14; spark++)
            {
                // Fourteen sparks are spaced evenly around the circle, rotated by a fixed 0.37
                // rad.
                float angle = spark / 14f * MathHelper.TwoPi + 0.37f;
                float cos = (float)Math.Cos(angle);
                float sin = (float)Math.Sin(angle);
                // The min term is the distance from the centre to the panel edge along the spark's
                // direction, so sparks start on the border. The 0.05 floor keeps the divisions
                // finite on the axes, and each spark then travels 60 to 150 px outward.
                float distance = Math.Min(
                        r.Width / 2f / Math.Max(0.05f, Math.Abs(cos)),
                        r.Height / 2f / Math.Max(0.05f, Math.Abs(sin)))
                    + eased * (60f + 90f * Hash(spark * 13 + 7));
                Vector2 position = new Vector2(center.X + cos * distance, center.Y + sin * distance);
                float sparkAlpha = (1f - progress) * fade;
                // Seeded hashes fix each spark's travel and size across frames, so sparks do not
                // flicker.
                float size = 2.5f + 2f * Hash(spark * 29 + 3);
                // The 1x1 texture is scaled about its centre and rotated 45°, drawing a diamond
                // with a half-size white core on top.
                sb.Draw(uiPix, position, null, color * (0.7f * sparkAlpha),
                    MathHelper.PiOver4, origin, new Vector2(size), SpriteEffects.None, 0f);
                sb.Draw(uiPix, position, null, Color.White * (0.5f * sparkAlpha),
                    MathHelper.PiOver4, origin, new Vector2(size * 0.5f), SpriteEffects.None, 0f);
            }
        }

        // Draws one UI string with a 1 px black drop shadow.
        private void DrawText(
            SpriteBatch sb, string text, Vector2 position,
            Color color, float scale)
        {
            // The shadow alpha depends on fade only, not on the text colour's alpha.
            sb.DrawString(fontTitle, text, position + Vector2.One,
                Color.Black * (fade * 0.6f), 0f, Vector2.Zero, scale,
                SpriteEffects.None, 0f);
            sb.DrawString(fontTitle, text, position, color,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        // DrawBorder: frame of the given thickness inside a rectangle.
        private void DrawBorder(SpriteBatch sb, Rectangle outer, int thickness, Color borderColor)
        {
            // All four strips lie inside outer, so the frame never enlarges the rectangle it
            // outlines.
            sb.Draw(uiPix,
                new Rectangle(outer.X, outer.Y, outer.Width, thickness),
                borderColor);
            sb.Draw(uiPix,
                new Rectangle(outer.X, outer.Bottom - thickness, outer.Width, thickness),
                borderColor);
            sb.Draw(uiPix,
                new Rectangle(outer.X, outer.Y, thickness, outer.Height),
                borderColor);
            sb.Draw(uiPix,
                new Rectangle(outer.Right - thickness, outer.Y, thickness, outer.Height),
                borderColor);
        }
    }
}
