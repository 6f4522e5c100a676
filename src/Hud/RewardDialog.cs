/*
 * Runs a modal reward screen driven by three outside calls: Show captures the reward amount, a
 * bonus count from the session and an optional profile line, then opens the screen; Update
 * advances two timers and turns clicks into actions; Draw renders the backdrop, panel, text and
 * two buttons. Update and Draw both rebuild the button rectangles from the current screen size, so
 * the hit areas always match what is drawn. A click counts only after the mouse button has been
 * released once and 0.6 seconds have passed since opening. Either button closes the screen, and
 * the menu button also resets the game.
 */
#nullable disable

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Menus;
using Color = Microsoft.Xna.Framework.Color;

namespace Hud
{
    /// <summary>
    /// A modal end-of-run screen. Shows the reward earned, any bonus and the
    /// player's profile line, and offers a primary button and a main-menu button.
    /// </summary>
    internal class RewardDialog
    {
        // ─── Public API ───────────────────────────────────────────────────────────

        public bool IsOpen() => this.isOpen;

        /// <summary>Show the screen with the given reward amount.</summary>
        public void Show(int amount)
        {
            // Each opening resets both timers, so the fade-in and the click delay start over, and
            // stores the current mouse state so the first Update compares against it.
            var session = GameSession.GetInstance();
            this.rewardAmount = amount;
            // The bonus count is taken once here, so flags unlocked while the screen is open do
            // not change the text until the next Show.
            this.bonusCount = session.CountUnlockedFlags();
            this.profileLine = RewardDialog.BuildProfileLine();
            this.isOpen = true;
            this.pulseTime = 0f;
            this.openTime = 0f;
            this.waitForRelease = true; // ignore mouse input until released so click doesn't immediately trigger
            this.previousMouse = ScaledMouse.GetScaledState();
            session.IsMouseVisible = true; // mouse cursor visible on this screen
        }

        private static string BuildProfileLine()
        {
            // Without a token the line is empty, and Draw then skips it, moving the footer hint up
            // by 30 pixels.
            if (!PlayerProfile.HasToken) return StringTable.Empty();
            return StringTable.RoguelikeLabelPrefix() + PlayerProfile.RoguelikeLabel;
        }

        private void Close()
        {
            this.isOpen = false;
            var session = GameSession.GetInstance();
            // A null helmet counts as not open, so the cursor is hidden unless a menu is open.
            if (!(session.helmet?.IsOpen ?? false) && !session.GetIsMenuOpen())
            {
                session.IsMouseVisible = false; // hide unless the loot picker or a menu is open
            }
        }

        /// <summary>Returns true if the screen consumes the given mouse position.</summary>
        public bool IsOpenAt(Point position) => this.isOpen; // absorb all mouse input while open

        // ─── Update ───────────────────────────────────────────────────────────────

        public void Update(GameTime gameTime)
        {
            if (!this.isOpen) return;
            var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.pulseTime += elapsed;
            this.openTime += elapsed;

            // Compute rects here too so click detection works even before first draw
            this.LayoutButtons();

            var mouse = ScaledMouse.GetScaledState();
            if (this.waitForRelease)
            {
                // While the button is still held, every frame returns here. On the frame it is
                // released the flag clears, but that frame still returns, so only a later fresh
                // press can count.
                if (mouse.LeftButton == ButtonState.Released) this.waitForRelease = false;
                this.previousMouse = mouse;
                return;
            }

            // Only the frame where the button goes from released to pressed counts, so holding it
            // down never fires twice.
            bool clicked = mouse.LeftButton == ButtonState.Pressed && this.previousMouse.LeftButton == ButtonState.Released;
            // The state is stored before the delay check, so a press made during the first 0.6
            // seconds is used up and does not fire once the delay ends.
            this.previousMouse = mouse;

            if (!clicked || this.openTime < 0.6f) return;

            // The two rectangles are 36 pixels apart and never overlap, so at most one branch runs
            // per click.
            if (this.primaryButton.Contains(mouse.Position))
            {
                var session = GameSession.GetInstance();
                // The notice and a starting time of 0 go into the session's two message lists
                // together.
                session.Messages.Add(StringTable.PrimaryActionNotice());
                session.MessageTimes.Add(0f);
                AudioManager.PlaySoundAt(session.EffectHost.Effect24());
                this.Close();
            }
            else if (this.menuButton.Contains(mouse.Position))
            {
                var session = GameSession.GetInstance();
                AudioManager.PlaySoundAt(session.EffectHost.Effect24());
                // Close runs before ResetGame, so the screen is already shut and the cursor
                // visibility is already settled when the reset starts.
                this.Close();
                session.ResetGame();
            }
        }

        private Rectangle GetPanelBounds()
        {
            int screenWidth = GameSession.GetInstance().ScreenWidth;
            int screenHeight = GameSession.GetInstance().ScreenHeight;
            // The panel keeps a margin of at least 60 pixels left and right and 80 pixels top and
            // bottom. On 1280x720 it is 720x430 at (280, 145), because both maximums fit.
            int width = Math.Min(720, screenWidth - 120);
            int height = Math.Min(430, screenHeight - 160);
            return new Rectangle((screenWidth - width) / 2, (screenHeight - height) / 2, width, height);
        }

        private void LayoutButtons()
        {
            var panel = this.GetPanelBounds();
            // For that 720x430 panel the total width is 556, so left = 280 + 82 = 362 and top =
            // 575 - 52 - 34 = 489, which puts the menu button at x = 658.
            int buttonWidth = 260, buttonHeight = 52, gap = 36;
            int totalWidth = buttonWidth * 2 + gap;
            int left = panel.X + (panel.Width - totalWidth) / 2;
            int top = panel.Bottom - buttonHeight - 34;
            this.primaryButton = new Rectangle(left, top, buttonWidth, buttonHeight);
            this.menuButton = new Rectangle(left + buttonWidth + gap, top, buttonWidth, buttonHeight);
        }

        // ─── Drawing ──────────────────────────────────────────────────────────────

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!this.isOpen) return;
            var session = GameSession.GetInstance();
            var pixel = session.textures.GetTexture01();
            var font = session.Font;
            if (pixel == null || font == null) return;

            this.LayoutButtons();

            int screenWidth = session.ScreenWidth;
            int screenHeight = session.ScreenHeight;
            // The fade reaches full strength 0.4 seconds after opening. The pulse swings between 0
            // and 1 about every 2.5 seconds and drives the glow, title scale and primary-button
            // shimmer.
            float fade = MathHelper.Clamp(this.openTime * 2.5f, 0f, 1f);
            float pulse = (float)(Math.Sin(this.pulseTime * 2.5) * 0.5 + 0.5);
            var panel = this.GetPanelBounds();

            // Black backdrop (absorbs all game input while visible)
            spriteBatch.Draw(pixel, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * (0.86f * fade));

            // Radial rays behind the panel
            LootPicker.DrawRadialRays(spriteBatch, pixel, panel.Center.ToVector2(), new Rectangle(0, 0, screenWidth, screenHeight),
                Gold, 0.5f * fade, this.pulseTime);

            // Glow
            var glow = panel;
            // The glow rectangle sticks out 10 pixels on each side. The border and panel drawn
            // after it cover the middle, so only the rim shows.
            glow.Inflate(10, 10);
            spriteBatch.Draw(pixel, glow, Gold * ((0.2f + 0.12f * pulse) * fade));

            // Border
            var border = panel;
            // A 3-pixel frame is left visible around the panel once the gradient covers the
            // inside.
            border.Inflate(3, 3);
            spriteBatch.Draw(pixel, border, Color.Lerp(Gold, Violet, 0.35f) * (0.9f * fade));

            // Panel gradient
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, panel,
                new Color(30, 22, 8), PanelColor, 0.98f * fade);
            // These effects are drawn after the gradient, so they sit on top of it and under the
            // text.
            LootPicker.DrawAura(spriteBatch, pixel, panel, Gold, this.pulseTime, 0, 5, 0.8f * fade);
            LootPicker.DrawEmbers(spriteBatch, pixel, panel, Gold, this.pulseTime, 0, 26, 0.9f * fade);
            LootPicker.DrawSweepGlint(spriteBatch, pixel, panel, this.pulseTime, 0.5f * fade);

            // Title
            string title = StringTable.RewardTitle();
            // The scale swings between 2.4 and 2.46. The size is measured at the current scale, so
            // the title stays centered as it pulses.
            float titleScale = 2.4f + 0.06f * pulse;
            var titleSize = font.MeasureString(title) * titleScale;
            var titlePos = new Vector2((float)panel.Center.X - titleSize.X / 2f, (float)(panel.Y + 34));
            // The title is drawn three times: a black shadow offset by 4 pixels, a violet echo
            // offset by 2, then the main text on top.
            spriteBatch.DrawString(font, title, titlePos + new Vector2(4f, 4f), Color.Black * (0.7f * fade), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePos + new Vector2(2f, 2f), Violet * (0.6f * fade), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePos, Color.Lerp(Gold, Color.White, 0.25f * pulse) * fade, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);

            // Ornament rule under the title
            int ruleWidth = (int)(panel.Width * 0.5f);
            // The rule is half the panel's width and sits 12 pixels below the measured bottom of
            // the title.
            spriteBatch.Draw(pixel, new Rectangle(panel.Center.X - ruleWidth / 2, (int)(titlePos.Y + titleSize.Y + 12f), ruleWidth, 2), Gold * (0.8f * fade));

            // Summary lines beneath the title: reward, bonus, profile line when present, then the hint.
            int lineY = (int)(titlePos.Y + titleSize.Y + 34f);
            DrawCentered(spriteBatch, font, StringTable.RewardAmountPrefix() + this.rewardAmount + StringTable.RewardAmountSuffix(), panel.Center.X, lineY, Color.White * fade, 1f);
            lineY += 36;
            // For example, a bonus count of 3 shows 45 as the first number and 3 as the count,
            // with the plural suffix. A count of 1 shows 15 with no suffix.
            string bonusLine = this.bonusCount > 0
                ? StringTable.BonusPrefix() + 15 * this.bonusCount + StringTable.BonusMiddle() + this.bonusCount + StringTable.BonusCountPrefix() + ((this.bonusCount > 1) ? StringTable.PluralSuffix() : StringTable.Empty()) + StringTable.BonusSuffix()
                : StringTable.NoBonus();
            DrawCentered(spriteBatch, font, bonusLine, panel.Center.X, lineY, Gold * (0.95f * fade), 0.85f);
            lineY += 30;
            if (this.profileLine.Length > 0)
            {
                DrawCentered(spriteBatch, font, this.profileLine, panel.Center.X, lineY, SoftText * (0.9f * fade), 0.85f);
                lineY += 30;
            }
            DrawCentered(spriteBatch, font, StringTable.FooterHint(), panel.Center.X, lineY, MutedText * fade, 0.8f);

            // Buttons
            var mousePosition = ScaledMouse.GetScaledState().Position;
            // The mouse is read again here only for hover highlighting; clicks are decided in
            // Update.
            this.DrawButton(spriteBatch, pixel, font, this.primaryButton, StringTable.PrimaryButton(), Gold, mousePosition, fade, pulse, isPrimary: true);
            this.DrawButton(spriteBatch, pixel, font, this.menuButton, StringTable.MainMenuButton(), MutedText, mousePosition, fade, pulse, isPrimary: false);
        }

        /// <summary>
        /// The text is centered horizontally from its scaled measured width; y is the top of the
        /// text, not its middle.
        /// </summary>
        private static void DrawCentered(SpriteBatch spriteBatch, SpriteFont font, string text, int centerX, int y, Color color, float scale)
        {
            var size = font.MeasureString(text) * scale;
            spriteBatch.DrawString(font, text, new Vector2(centerX - size.X / 2f, (float)y), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        private void DrawButton(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Rectangle bounds, string label, Color accent, Point mousePosition, float fade, float pulse, bool isPrimary)
        {
            // When hovered, both the border and the label turn white instead of their normal
            // colors.
            bool hovered = bounds.Contains(mousePosition);
            // Only the primary button's border pulses; the menu button's border stays at 0.6
            // alpha.
            float borderAlpha = isPrimary ? 0.6f + 0.35f * pulse : 0.6f;
            spriteBatch.Draw(pixel, new Rectangle(bounds.X - 2, bounds.Y - 2, bounds.Width + 4, bounds.Height + 4), (hovered ? Color.White : accent) * (borderAlpha * fade));
            spriteBatch.Draw(pixel, bounds, PanelColor * (0.96f * fade));
            // The primary button gets an extra faint gold wash over the dark fill, pulsing between
            // 0.08 and 0.14 alpha.
            if (isPrimary) spriteBatch.Draw(pixel, bounds, Gold * (0.08f + 0.06f * pulse) * fade);
            var labelSize = font.MeasureString(label);
            // The label is drawn at scale 1 and centered on both axes inside the button.
            spriteBatch.DrawString(font, label, new Vector2((float)bounds.X + (bounds.Width - labelSize.X) / 2f, (float)bounds.Y + (bounds.Height - labelSize.Y) / 2f), (hovered ? Color.White : isPrimary ? Gold : SoftText) * fade);
        }

        // ─── State ────────────────────────────────────────────────────────────────

        private bool isOpen;
        private float pulseTime;
        /// <summary>
        /// The open time drives the fade and the 0.6-second click delay. It advances along with the
        /// pulse time but is kept as a separate field.
        /// </summary>
        private float openTime;
        /// <summary>
        /// This is set on every Show and cleared in Update once the left button is seen released.
        /// </summary>
        private bool waitForRelease;
        private const float ClickDelay = 0.6f;
        private MouseState previousMouse;
        private int rewardAmount;
        private int bonusCount;
        /// <summary>
        /// This starts as the empty string and is replaced on every Show.
        /// </summary>
        private string profileLine = StringTable.Empty();
        /// <summary>
        /// These are empty until the first Update or Draw after Show calls LayoutButtons.
        /// </summary>
        private Rectangle primaryButton;
        private Rectangle menuButton;

        // ─── Colors ───────────────────────────────────────────────────────────────

        private static readonly Color PanelColor = new Color(12, 10, 22);
        private static readonly Color Gold = new Color(255, 215, 0);
        private static readonly Color Violet = new Color(180, 100, 255);
        private static readonly Color SoftText = new Color(200, 190, 230);
        private static readonly Color MutedText = new Color(140, 130, 170);
    }
}
