/*
 * Shows a modal end-of-run panel. Open stores a result value and the session's ScoreTarget, builds
 * the location and profile lines, pauses waves and arms a wait for mouse release. Update advances
 * two timers and recomputes the button bounds. A fresh press inside the button closes the panel
 * and resets the game, but only after the button has been seen released and ClickDelay seconds
 * have passed. Draw fades everything in with fadeTime, pulses accents with pulseTime, and stacks
 * text lines downward from the title. While open, BlocksPoint claims every screen point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud {
    internal class DeathScreen {
        /// <summary>
        /// Seconds of fadeTime before a click counts. The fade reaches full opacity after 1/1.4 ≈
        /// 0.71 s, so the button is fully visible before it responds.
        /// </summary>
        const float ClickDelay = 1.2f;
        bool open;
        float pulseTime, fadeTime;
        /// <summary>
        /// Set by Open so a press still held when the panel appears is not taken as a click. Update
        /// skips frames until it sees the left button released.
        /// </summary>
        bool waitForRelease;
        /// <summary>
        /// Last frame's mouse state, used so that only a released-to-pressed transition counts as a
        /// click.
        /// </summary>
        MouseState previousMouse;
        int resultValue, sessionValue;
        bool showNotice;
        Rectangle buttonRect;
        string locationText = App.Strings.StringTable.t(), profileText = App.Strings.StringTable.t();
        static readonly Color Background = new Color(14, 8, 12), Accent = new Color(235, 60, 45), Ember = new Color(255, 140, 40),
            TextLight = new Color(215, 190, 190), TextMuted = new Color(150, 120, 125);

        public bool IsOpen() => open;

        public void Open(int value) {
            Core.GameSession session = Core.GameSession.GetInstance();
            resultValue = value;
            sessionValue = session.ScoreTarget;
            string currentMap = App.Rendering.BossController.CurrentTitle;
            // Prefixes BossController.CurrentTitle when it is non-null; otherwise a fixed
            // alternative string is used.
            locationText = currentMap != null ? App.Strings.StringTable.BCJ() + currentMap : App.Strings.StringTable.BCi();
            showNotice = session.IsRankedRunActive();
            profileText = Menus.PlayerProfile.HasToken ? App.Strings.StringTable.BbV() + Menus.PlayerProfile.RoguelikeLabel : App.Strings.StringTable.t();
            open = true;
            pulseTime = 0f;
            fadeTime = 0f;
            waitForRelease = true;
            // Capturing the mouse here gives the release wait a baseline from the moment of
            // opening.
            previousMouse = App.Rendering.ScaledMouse.GetScaledState();
            session.IsWavePaused = true;
        }

        /// <summary>
        /// The point is ignored, so while the panel is open all input at any position is claimed.
        /// </summary>
        public bool BlocksPoint(Point point) => open;

        public void Update(GameTime gameTime) {
            if (!open) return;
            float eTime = (float) gameTime.ElapsedGameTime.TotalSeconds;
            pulseTime += eTime;
            fadeTime += eTime;
            // Recomputed every frame so hit-testing follows screen-size changes; Draw does the
            // same before drawing.
            UpdateButtonRect();
            MouseState cMS = App.Rendering.ScaledMouse.GetScaledState();
            if (waitForRelease) {
                if (cMS.LeftButton == ButtonState.Released) waitForRelease = false;
                previousMouse = cMS;
                return;
            }
            // Holding the button down yields only one click, on the frame the press begins.
            bool clicked = cMS.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
            previousMouse = cMS;
            // previousMouse is updated before this early return, so edge detection stays correct.
            // A press made during the delay is dropped, not queued.
            if (!clicked || fadeTime < ClickDelay) return;
            if (buttonRect.Contains(cMS.Position)) {
                Core.GameSession session = Core.GameSession.GetInstance();
                Effects2.AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1f, null, null, 5000f);
                // The panel closes before ResetGame runs.
                open = false;
                session.ResetGame();
            }
        }

        Rectangle GetPanelRect() {
            int screenWidth = Core.GameSession.GetInstance().ScreenWidth, screenHeight = Core.GameSession.GetInstance().ScreenHeight;
            // Caps the panel at 720x460, keeping 60 px side and 80 px top/bottom margins. For
            // example, an 800x600 screen gives 680x440 placed at (60, 80).
            int panelWidth = Math.Min(720, screenWidth - 120), panelHeight = Math.Min(460, screenHeight - 160);
            return new Rectangle((screenWidth - panelWidth) / 2, (screenHeight - panelHeight) / 2, panelWidth, panelHeight);
        }

        void UpdateButtonRect() {
            Rectangle panel = GetPanelRect();
            int buttonWidth = 300, buttonHeight = 54;
            // Centers the 300x54 button horizontally, 34 px above the panel's bottom. With the
            // 800x600 example the panel bottom is 520, so the button's top is 520 - 54 - 34 = 432.
            buttonRect = new Rectangle(panel.Center.X - buttonWidth / 2, panel.Bottom - buttonHeight - 34, buttonWidth, buttonHeight);
        }

        public void Draw(SpriteBatch spriteBatch) {
            if (!open) return;
            Core.GameSession session = Core.GameSession.GetInstance();
            Texture2D pixel = session.textures.GetTexture01();
            SpriteFont font = session.Font;
            // Without the pixel texture or font nothing is drawn, but Update still handles clicks.
            if (pixel == null || font == null) return;
            UpdateButtonRect();
            int width = session.ScreenWidth, height = session.ScreenHeight;
            // fade goes from 0 to 1 over about 0.71 s. pulse swings between 0 and 1 with a period
            // of 2π/1.8 ≈ 3.5 s.
            float fade = MathHelper.Clamp(fadeTime * 1.4f, 0f, 1f);
            float pulse = (float) (Math.Sin(pulseTime * 1.8) * 0.5 + 0.5);
            Rectangle panel = GetPanelRect();

            // Layers are drawn back to front: the dimmed backdrop, rays, outer glow, border, and
            // then the gradient panel fill over the border's middle.
            spriteBatch.Draw(pixel, new Rectangle(0, 0, width, height), Color.Black * (0.92f * fade));
            LootPicker.DrawRadialRays(spriteBatch, pixel, panel.Center.ToVector2(), new Rectangle(0, 0, width, height), Accent, 0.35f * fade, pulseTime * 0.6f, 0, 1f);

            Rectangle glow = panel;
            glow.Inflate(10, 10);
            spriteBatch.Draw(pixel, glow, Accent * ((0.16f + 0.1f * pulse) * fade));

            Rectangle border = panel;
            border.Inflate(3, 3);
            spriteBatch.Draw(pixel, border, Color.Lerp(Accent, Ember, 0.3f) * (0.85f * fade));

            LootPicker.DrawVerticalGradient(spriteBatch, pixel, panel, new Color(38, 10, 12), Background, 0.98f * fade);
            LootPicker.DrawAura(spriteBatch, pixel, panel, Accent, pulseTime, 0, 4, 0.6f * fade);
            LootPicker.DrawEmbers(spriteBatch, pixel, panel, Ember, pulseTime, 0, 20, 0.7f * fade);

            string title = App.Strings.StringTable.ago();
            float titleScale = 2.6f + 0.05f * pulse;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePos = new Vector2(panel.Center.X - titleSize.X / 2f, panel.Y + 36);
            // The title is drawn three times: a black shadow offset 5 px, an ember echo offset 2
            // px, then the main text.
            spriteBatch.DrawString(font, title, titlePos + new Vector2(5f, 5f), Color.Black * (0.75f * fade), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePos + new Vector2(2f, 2f), Ember * (0.45f * fade), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePos, Color.Lerp(Accent, Color.White, 0.18f * pulse) * fade, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            int lineWidth = (int) (panel.Width * 0.5f);
            spriteBatch.Draw(pixel, new Rectangle(panel.Center.X - lineWidth / 2, (int) (titlePos.Y + titleSize.Y + 12f), lineWidth, 2), Accent * (0.8f * fade));
            // Body lines start 34 px below the title and advance by fixed steps. Optional lines
            // add their 28 px only when drawn, so later lines close the gap.
            int y = (int) (titlePos.Y + titleSize.Y + 34f);
            DrawCentered(spriteBatch, font, locationText, panel.Center.X, y, Color.White * fade, 1f);
            y += 36;
            DrawCentered(spriteBatch, font, App.Strings.StringTable.BCj() + resultValue + App.Strings.StringTable.agQ() + sessionValue + App.Strings.StringTable.BCK(), panel.Center.X, y,
                TextLight * (0.95f * fade), 0.9f);
            y += 30;
            if (showNotice) {
                DrawCentered(spriteBatch, font, App.Strings.StringTable.BCk(), panel.Center.X, y, Accent * (0.9f * fade), 0.85f);
                y += 28;
            }
            // The profile line appears only when profileText has characters.
            if (profileText.Length > 0) {
                DrawCentered(spriteBatch, font, profileText, panel.Center.X, y, TextMuted * (0.9f * fade), 0.85f);
                y += 28;
            }

            DrawCentered(spriteBatch, font, App.Strings.StringTable.BCL(), panel.Center.X, y, TextMuted * fade, 0.8f);
            // Hover is read from the current mouse state, independently of Update's click
            // handling.
            Point mouse = App.Rendering.ScaledMouse.GetScaledState().Position;
            DrawButton(spriteBatch, pixel, font, buttonRect, App.Strings.StringTable.BCl(), mouse, fade, pulse);
        }

        /// <summary>
        /// Subtracts half the scaled width from centerX; y is used as the top edge, not the
        /// vertical center.
        /// </summary>
        static void DrawCentered(SpriteBatch spriteBatch, SpriteFont font, string text, int centerX, int y, Color color, float scale) {
            Vector2 size = font.MeasureString(text) * scale;
            spriteBatch.DrawString(font, text, new Vector2(centerX - size.X / 2f, y), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// A 2 px larger outline goes first, then an opaque fill and a pulsing accent tint. Hover
        /// turns the outline and label white. The label is drawn unscaled and centered on both
        /// axes.
        /// </summary>
        void DrawButton(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle bounds, string label, Point mouse, float fade, float pulse) {
            bool hovered = bounds.Contains(mouse);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X - 2, bounds.Y - 2, bounds.Width + 4, bounds.Height + 4),
                (hovered ? Color.White : Accent) * ((0.6f + 0.3f * pulse) * fade));
            spriteBatch.Draw(pixel, bounds, Background * (0.96f * fade));
            spriteBatch.Draw(pixel, bounds, Accent * (0.08f + 0.05f * pulse) * fade);
            Vector2 labelSize = font.MeasureString(label);
            spriteBatch.DrawString(font, label, new Vector2(bounds.X + (bounds.Width - labelSize.X) / 2f, bounds.Y + (bounds.Height - labelSize.Y) / 2f),
                (hovered ? Color.White : Accent) * fade);
        }
    }
}
