/*
 * Draws the main menu and its surroundings each frame, and handles mouse moves of items between a
 * slotted target and the player's inventory. DrawMenu, DrawStatusPanel, DrawFocusedButton,
 * DrawBackground and DrawMessages all issue sprite draws through the shared spriteBatch, and they
 * share animTime for pulses and sways and fadeAlpha for the staggered entry. RenderOverlaySurface
 * opens and closes its own batch on a render target. HandleRightClick and HandleLeftRelease detect
 * button edges against PreviousMouse, move items between Target().Items and the player's
 * inventory, and mirror each change into ActiveBattle when one exists. GetCachedLabel keeps
 * Records index-aligned with Messages.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Boss;
using Buffers;
using Game;
using Game.Ui;
using Gameplay.Ui;
using Localization;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Win32 import; the work-area rectangle is passed by ref so the native call can fill it in
        /// place.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref WorkAreaRect pvParam, int fWinIni);

        /// <summary>
        /// Layers each button from back to front: shadow, glows, border, fill, sheens, brackets,
        /// flares, shimmer, accent, label. Each later rectangle covers the middle of the earlier
        /// ones, so only their rims stay visible.
        /// </summary>
        private void DrawMenu()
        {
            if (menuButtons == null || menuButtons.Count == 0)
                return;

            // Material ramps.
            Color deep = new Color(16, 11, 13);
            Color teal = new Color(42, 24, 18);
            Color hot = new Color(205, 95, 35);
            Color bright = new Color(255, 200, 100);
            Color steel = new Color(225, 210, 185);
            Color edge = new Color(85, 62, 95);
            Color ember = new Color(255, 125, 45);

            // isBossActive holds the previous call's left-button state, as set at the end of this
            // method. click is therefore true only on the frame the button goes down.
            MouseState mouse = MouseInput.GetState();
            bool leftDown = mouse.LeftButton == ButtonState.Pressed;
            bool click = leftDown && !isBossActive;

            // --- Plinth behind the stack: a dark slab with a hot top edge.
            if (menuButtons.Count > 0)
            {
                // The slab spans from the first button's top-left to the last button's bottom
                // edge, padded by 30 px on every side. It assumes the buttons are stacked top to
                // bottom and share the first button's width.
                MenuButton first = menuButtons[0];
                MenuButton last = menuButtons[menuButtons.Count - 1];
                int pad = 30;
                Rectangle slab = new Rectangle(
                    (int)first.GetPosition().X - pad,
                    (int)first.GetPosition().Y - pad,
                    first.Width + pad * 2,
                    (int)(last.GetPosition().Y - first.GetPosition().Y) + last.Height + pad * 2);

                // Vertical gradient slab.
                for (int i = 0; i < 12; i++)
                {
                    // Twelve bands with alpha peaking mid-slab. At i=0, t=0 gives alpha 0.22; at
                    // i=5, t≈0.455 gives gradient≈0.909 and alpha≈0.47; at i=11 alpha is back to
                    // 0.22. Each band is one pixel taller than Height/12 so integer division
                    // leaves no gaps.
                    float t = i / 11.0f;
                    float gradient = 1.0f - Math.Abs(t - 0.5f) * 2.0f;
                    float alpha = 0.22f + gradient * 0.28f;
                    Rectangle band = new Rectangle(slab.X, slab.Y + i * slab.Height / 12, slab.Width, slab.Height / 12 + 1);
                    spriteBatch.Draw(PixelTexture, band, new Color(8, 5, 9) * alpha);
                }

                // Pulsing hot edge lines bracketing the stack.
                float pulse = 0.35f + 0.15f * (float)Math.Sin(animTime * 1.7f);
                // pulse swings between 0.2 and 0.5, so the top and bottom edges breathe. The side
                // edges stay at a fixed 0.15.
                spriteBatch.Draw(PixelTexture, new Rectangle(slab.X + 8, slab.Y, slab.Width - 16, 1), hot * pulse);
                spriteBatch.Draw(PixelTexture, new Rectangle(slab.X + 8, slab.Bottom, slab.Width - 16, 1), hot * pulse);
                spriteBatch.Draw(PixelTexture, new Rectangle(slab.X, slab.Y + 8, 1, slab.Height - 16), hot * 0.15f);
                spriteBatch.Draw(PixelTexture, new Rectangle(slab.Right - 1, slab.Y + 8, 1, slab.Height - 16), hot * 0.15f);
            }

            // index counts buttons for the entry stagger and the shimmer phase. Both the skip path
            // and the end of the loop body advance it once per button.
            int index = 0;
            foreach (MenuButton button in menuButtons)
            {
                // Each button starts its entry 0.07 of fadeAlpha after the previous one and takes
                // 0.35 to finish. Example: fadeAlpha 0.3 and index 2 give (0.3-0.14)/0.35≈0.457.
                // Buttons whose entry is still zero are not drawn at all.
                float entry = MathHelper.Clamp((fadeAlpha - index * 0.07f) / 0.35f, 0.0f, 1.0f);
                if (entry <= 0.0f) { index++; continue; }

                // Ease-out curve. With entry 0.457, ease = 1-0.543² ≈ 0.705, and slide =
                // (int)(0.295*-70) = -20, so the button is drawn 20 px left of its resting spot.
                float ease = 1.0f - (1.0f - entry) * (1.0f - entry); // ease-out
                int slide = (int)((1.0f - ease) * -70.0f);
                float hoverAmount = button.GetHover();
                Rectangle rect = new Rectangle((int)button.GetPosition().X + slide, (int)button.GetPosition().Y,
                    button.Width, button.Height);

                // The hit test uses the slid but not yet inflated rectangle, so a button mid-entry
                // is hit where it is drawn.
                bool hover = rect.Contains(mouse.Position);
                int grow = (int)(3.0f * hoverAmount);
                rect.Inflate(grow, grow);

                // A fresh press over a button spawns a 20-particle smoke burst at its center.
                if (click && hover)
                    this.Particles().SpawnMenuSmoke(new Vector2(rect.Center.X, rect.Center.Y), 20, ember * 0.85f, 1.5f, 1.4f);

                // Continuous pulse so the lit edge is alive whenever the button is hot.
                float charge = (float)Math.Sin(animTime * 5) * 0.5f + 0.5f;

                // --- Drop shadow.
                Rectangle shadow = rect;
                shadow.Offset(0, 4);
                shadow.Inflate(1, 1);
                // The shadow fades in with ease, so a sliding button's shadow appears with it.
                spriteBatch.Draw(PixelTexture, shadow, Color.Black * (0.45f * ease));

                // --- Ambient hover glow halo.
                if (hoverAmount > 0.02f && glowTexture != null)
                {
                    Color halo = Color.Lerp(hot, bright, 0.4f + 0.4f * charge);
                    Vector2 center = new Vector2(rect.Center.X, rect.Center.Y);
                    // The halo is about 1.3–1.42 times the button's width and 3.4–3.9 times its
                    // height, growing with charge. A second, tighter, whiter bloom is drawn over
                    // it.
                    float hw = rect.Width * (1.30f + 0.12f * charge);
                    float hh = rect.Height * (3.4f + 0.5f * charge);
                    spriteBatch.Draw(glowTexture, new Rectangle((int)(center.X - hw / 2), (int)(center.Y - hh / 2), (int)hw, (int)hh),
                        halo * (hoverAmount * 0.6f));
                    // Tight inner bloom so the text sits inside a torch.
                    spriteBatch.Draw(glowTexture, new Rectangle((int)(center.X - rect.Width * 0.55f), (int)(center.Y - rect.Height * 1.15f),
                        (int)(rect.Width * 1.1f), (int)(rect.Height * 2.3f)), Color.Lerp(halo, Color.White, 0.35f) * (hoverAmount * 0.38f));
                }

                // --- Soft outer warm glow.
                if (hoverAmount > 0.02f)
                {
                    Rectangle glow = rect;
                    // This rectangle grows from 5 to 9 px beyond the button as hoverAmount goes
                    // from 0 to 1.
                    glow.Inflate(5 + (int)(4 * hoverAmount), 5 + (int)(4 * hoverAmount));
                    spriteBatch.Draw(PixelTexture, glow, hot * (hoverAmount * (0.14f + charge * 0.08f)));
                }
                // --- Secondary inner glow line.
                if (hoverAmount > 0.02f)
                {
                    Color inner = Color.Lerp(hot, bright, charge);
                    // Three nested rectangles, inflated by 8, 6 and 4 px, with alpha 0.11/g. The
                    // outermost is faintest and the overlap brightens toward the button edge.
                    for (int g = 3; g >= 1; g--)
                    {
                        Rectangle lg = rect;
                        lg.Inflate(2 + g * 2, 2 + g * 2);
                        spriteBatch.Draw(PixelTexture, lg, inner * (hoverAmount * 0.11f / g));
                    }
                }

                // --- Border: edge -> hot by charge.
                Rectangle border = rect;
                // The border is drawn before the fill, and the fill then covers its middle. Only a
                // 2 px ring remains, blending from edge toward a hot-bright mix as hover rises.
                border.Inflate(2, 2);
                Color edgeC = Color.Lerp(edge, Color.Lerp(hot, bright, 0.5f * charge), hoverAmount);
                spriteBatch.Draw(PixelTexture, border, edgeC * ((0.45f + hoverAmount * 0.55f) * ease));

                // --- Gradient fill with a top highlight and bottom shade.
                Color fill = Color.Lerp(deep, teal, hoverAmount);
                spriteBatch.Draw(PixelTexture, rect, fill * ease);
                // A faint highlight covers the top third and a dark shade covers the bottom
                // quarter, each inset by 1 px at the sides.
                Rectangle sheenA = new Rectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height / 3);
                spriteBatch.Draw(PixelTexture, sheenA, Color.Lerp(Color.White, bright, hoverAmount) * 0.05f);
                Rectangle sheenB = new Rectangle(rect.X + 1, rect.Bottom - rect.Height / 4, rect.Width - 2, rect.Height / 4);
                spriteBatch.Draw(PixelTexture, sheenB, Color.Black * 0.25f);

                // --- Neon corner brackets.
                int arm = 8;
                int th = 2;
                Color corner = Color.Lerp(edge, bright, hoverAmount);
                spriteBatch.Draw(PixelTexture, new Rectangle(rect.X, rect.Y, arm, th), corner);
                spriteBatch.Draw(PixelTexture, new Rectangle(rect.X, rect.Y, th, arm), corner);
                spriteBatch.Draw(PixelTexture, new Rectangle(rect.Right - arm, rect.Y, arm, th), corner);
                spriteBatch.Draw(PixelTexture, new Rectangle(rect.Right - th, rect.Y, th, arm), corner);
                spriteBatch.Draw(PixelTexture, new Rectangle(rect.X, rect.Bottom - th, arm, th), corner);
                spriteBatch.Draw(PixelTexture, new Rectangle(rect.X, rect.Bottom - arm, th, arm), corner);
                spriteBatch.Draw(PixelTexture, new Rectangle(rect.Right - arm, rect.Bottom - th, arm, th), corner);
                spriteBatch.Draw(PixelTexture, new Rectangle(rect.Right - th, rect.Bottom - arm, th, arm), corner);

                // --- Bright corner star flares on hover.
                if (hoverAmount > 0.02f && glowTexture != null)
                {
                    // Flare squares have a half-size of 9 px at rest and up to 18 px at full
                    // hover, each centered on a corner point.
                    int fr = 9 + (int)(9 * hoverAmount);
                    Color flare = Color.Lerp(bright, Color.White, 0.3f) * (hoverAmount * (0.45f + 0.3f * charge));
                    Point[] corners = new Point[]
                    {
                        new Point(rect.X, rect.Y), new Point(rect.Right, rect.Y),
                        new Point(rect.X, rect.Bottom), new Point(rect.Right, rect.Bottom),
                    };
                    foreach (Point cp in corners)
                        spriteBatch.Draw(glowTexture, new Rectangle(cp.X - fr, cp.Y - fr, fr * 2, fr * 2), flare);
                }

                // --- Hover shimmer sweep.
                if (hoverAmount > 0.05f)
                {
                    // The sweep cycles through [0,1.6) and is drawn only while below 1, leaving a
                    // pause between passes. index*0.31 gives each button a different phase. bandX
                    // travels from band px left of the button to band px past its right edge.
                    float sweep = (animTime * 0.75f + index * 0.31f) % 1.6f;
                    if (sweep < 1.0f)
                    {
                        // For a 300 px button, band = max(28, 50) = 50. Strips are 3 px wide every
                        // 3 px and are clipped to the interior between X+2 and Right-5. t is a
                        // triangle that peaks at the band's center.
                        int band = Math.Max(28, rect.Width / 6);
                        int bandX = rect.X - band + (int)((rect.Width + band * 2) * sweep);
                        Color shimC = Color.Lerp(bright, Color.White, 0.5f);
                        for (int x = 0; x < band; x += 3)
                        {
                            int sx = bandX + x;
                            if (sx < rect.X + 2 || sx > rect.Right - 5) continue;
                            float t = 1.0f - Math.Abs(x - band / 2.0f) / (band / 2.0f);
                            spriteBatch.Draw(PixelTexture, new Rectangle(sx, rect.Y + 2, 3, rect.Height - 4),
                                shimC * (hoverAmount * 0.15f * t));
                        }
                    }
                }

                // --- Left accent bar + lit dot.
                {
                    // The accent bar grows from 35% to 80% of the button height with hover.
                    int barH = (int)(rect.Height * (0.35f + 0.45f * hoverAmount));
                    {
                        Rectangle acc = new Rectangle(rect.X, rect.Center.Y - barH / 2, 3, barH);
                        spriteBatch.Draw(PixelTexture, acc, Color.Lerp(edge, bright, hoverAmount) * ((0.5f + hoverAmount * 0.5f) * ease));
                        if (hoverAmount > 0.02f)
                        {
                            int pip = 5 + (int)(4 * hoverAmount);
                            // The pip slides from about 24 px in toward 14 px in as hoverAmount
                            // goes from 0 to 1.
                            int slideAcc = 14 + (int)((1.0f - hoverAmount) * 10);
                            Color pipC = bright * (hoverAmount * (0.65f + charge * 0.25f));
                            spriteBatch.Draw(PixelTexture, new Rectangle(rect.X + slideAcc, rect.Center.Y - pip / 2, pip, pip), pipC);
                        }

                        // Trailing scanline (under hover).
                        if (hoverAmount > 0.02f)
                        {
                            // The scanline starts 24 px in and, at full hover, stops 24 px before
                            // the right edge.
                            int hw = (int)((rect.Width - 48) * hoverAmount);
                            Rectangle scan = new Rectangle(rect.X + 24, rect.Bottom - 7, hw, 2);
                            spriteBatch.Draw(PixelTexture, scan, Color.Lerp(hot, bright, charge) * (hoverAmount * 0.85f));
                        }

                        // --- Label with glow.
                        if (Font != null && !string.IsNullOrEmpty(button.Text))
                        {
                            Vector2 fullSize = Font.MeasureString(button.Text);
                            int right = 34;
                            // The text fits the space past the 34 px left inset, less 16 px, and
                            // is capped at 1.15. Example: width 300 with text 200 wide gives
                            // 250/200 = 1.25, so 1.15 is used. Max(1, ...) avoids dividing by a
                            // zero width.
                            float scale = Math.Min(1.15f, (rect.Width - right - 16) / Math.Max(1f, fullSize.X));
                            Vector2 scaled = fullSize * scale;
                            // The label is centered vertically by its scaled height and nudged up
                            // to 8 px right on hover.
                            Vector2 pos = new Vector2(rect.X + right + 8.0f * hoverAmount, rect.Y + (rect.Height - scaled.Y) / 2.0f);

                            // Draw order is a dark offset shadow, then four copies offset 2 px up,
                            // down, left and right as a glow on hover, then the main text.
                            spriteBatch.DrawString(Font, button.Text, pos + new Vector2(1, 2), Color.Black * (0.7f * ease), 0, Vector2.Zero, scale, SpriteEffects.None, 0f);

                            if (hoverAmount > 0.02f)
                            {
                                Color glowC = bright * (hoverAmount * (0.30f + 0.12f * charge) * ease);
                                spriteBatch.DrawString(Font, button.Text, pos + new Vector2(-2, 0), glowC, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
                                spriteBatch.DrawString(Font, button.Text, pos + new Vector2(2, 0), glowC, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
                                spriteBatch.DrawString(Font, button.Text, pos + new Vector2(0, -2), glowC, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
                                spriteBatch.DrawString(Font, button.Text, pos + new Vector2(0, 2), glowC, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
                            }
                            Color hot2 = Color.Lerp(bright, Color.White, 0.45f * hoverAmount);
                            Color textC = Color.Lerp(steel, hot2, hoverAmount) * ease;
                            spriteBatch.DrawString(Font, button.Text, pos, textC, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);
                        }

                        // Emit smoke only once the entry has settled to full ease.
                        if (entry >= 1.0f)
                        {
                            // Per frame, smoke appears with chance 0.12 at rest, rising to 0.5 at
                            // full hover. Math.Max(7, ...) keeps the upper bound above the lower
                            // bound of 6 for narrow buttons.
                            float emitChance = 0.12f + hoverAmount * 0.38f;
                            if (RandomRange.NextFloat(Rng, 0.0f, 1.0f) < emitChance)
                            {
                                float sx = rect.X + Rng.Next(6, Math.Max(7, rect.Width - 6));
                                this.Particles().SpawnMenuSmoke(new Vector2(sx, rect.Bottom - 4), 1, ember * (0.32f + hoverAmount * 0.18f), 0.5f, 0.9f + hoverAmount * 0.3f);
                            }
                        }
                        index++;
                    }
                }
            }
            // Stores this frame's button state for the next call's press-edge test.
            isBossActive = leftDown;
        }

        /// <summary>
        /// Returns a square in the top-right corner with a side of 8.5% of screen height, clamped
        /// to 64–100 px. A 1080-high screen gives 91 px at x = ScreenWidth-121; a 720-high screen
        /// gives 64 px.
        /// </summary>
        private Rectangle GetButtonBounds()
        {
            int rh = (int)MathHelper.Clamp(ScreenHeight * 0.085f, 64f, 100f);
            return new Rectangle(ScreenWidth - rh - 30, 22, rh, rh);
        }

        /// <summary>
        /// Draws the rank frame and labels only when the menu is ready, a session is logged in and
        /// backgroundTexture is loaded.
        /// </summary>
        private void DrawStatusPanel()
        {
            if (!IsMenuReady()) return;
            if (!AccountSession.IsLoggedIn()) return;
            if (backgroundTexture == null) return;

            Rectangle rect = GetButtonBounds();
            bool hover = rect.Contains(MouseInput.GetState().Position);
            float glow = 0.5f + 0.5f * (float)Math.Sin(animTime * 3f);

            Rectangle plinth = rect;
            // The plinth extends 14 px left and right and 12 px up and down, plus 46 px more at
            // the bottom to hold the two text lines. It is sized before the hover inflate, so it
            // stays fixed.
            plinth.Inflate(14, 12);
            plinth.Height += 46;
            Rectangle shadow = plinth;
            shadow.Offset(0, 4);
            spriteBatch.Draw(PixelTexture, shadow, Color.Black * 0.4f);
            spriteBatch.Draw(PixelTexture, plinth, new Color(16, 11, 13) * 0.85f);

            Color hot = new Color(205, 95, 35);
            Color bright = new Color(255, 200, 100);
            Color edge = hover ? Color.Lerp(hot, bright, glow) : hot;
            float edgeA = hover ? 0.9f : 0.55f;
            // Top and bottom edges use full edgeA; the side edges use 60% of it.
            spriteBatch.Draw(PixelTexture, new Rectangle(plinth.X, plinth.Y, plinth.Width, 1), edge * edgeA);
            spriteBatch.Draw(PixelTexture, new Rectangle(plinth.X, plinth.Bottom - 1, plinth.Width, 1), edge * edgeA);
            spriteBatch.Draw(PixelTexture, new Rectangle(plinth.X, plinth.Y, 1, plinth.Height), edge * (edgeA * 0.6f));
            spriteBatch.Draw(PixelTexture, new Rectangle(plinth.Right - 1, plinth.Y, 1, plinth.Height), edge * (edgeA * 0.6f));

            // Hover enlarges only the frame by 3 px. The text below follows rect.Bottom, so it
            // moves down 3 px too.
            if (hover)
                rect.Inflate(3, 3);
            DrawFrame(spriteBatch, backgroundTexture, AccountSession.Rank, rect, 1.0f);

            string levelLabel = AccountSession.GetRankLabel();
            // Ranks of 5 and above take the veteran suffix after the medal count.
            string medalText = AccountSession.Rank >= 5 ? AccountSession.Medals.ToString() + LocalizedText.MedalSuffixVeteran() : AccountSession.Medals.ToString() + LocalizedText.MedalSuffix();
            float tscale = 0.8f;
            Vector2 textSize = Font.MeasureString(levelLabel) * tscale;
            // Both lines are centered on the plinth. The medal line sits 2 px below the scaled
            // level label.
            Vector2 textPos = new Vector2(
                plinth.Center.X - textSize.X / 2f,
                rect.Bottom + 8);
            spriteBatch.DrawString(Font, levelLabel, textPos + new Vector2(1, 1), Color.Black * 0.7f,
                0, Vector2.Zero, tscale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, levelLabel, textPos,
                hover ? Color.White : bright, 0, Vector2.Zero, tscale, SpriteEffects.None, 0f);

            float mscale = 0.65f;
            Vector2 mSize = Font.MeasureString(medalText) * mscale;
            Vector2 mPos = new Vector2(
                plinth.Center.X - mSize.X / 2f,
                textPos.Y + textSize.Y + 2);
            spriteBatch.DrawString(Font, medalText, mPos, new Color(225, 210, 185) * 0.8f,
                0, Vector2.Zero, mscale, SpriteEffects.None, 0f);
        }
        /// <summary>
        /// Draws one button pinned 24 px from the bottom-right corner. Its position is reset every
        /// frame before it is read, so screen-size changes are followed.
        /// </summary>
        private void DrawFocusedButton()
        {
            if (!IsMenuReady()) return;
            if (focusedButton == null) return;

            Color deep = new Color(16, 11, 13);
            Color teal = new Color(42, 24, 18);
            Color hot = new Color(205, 95, 35);
            Color bright = new Color(255, 200, 100);
            Color steel = new Color(225, 210, 185);
            Color edge = new Color(85, 62, 95);

            focusedButton.SetPosition(new Vector2(
                ScreenWidth - focusedButton.Width - 24,
                ScreenHeight - focusedButton.Height - 24));

            // Here charge is the button's hover value, not a time pulse, so every tint below
            // follows the hover.
            float charge = focusedButton.GetHover();
            Rectangle rect = new Rectangle((int)focusedButton.GetPosition().X, (int)focusedButton.GetPosition().Y, focusedButton.Width, focusedButton.Height);

            int grow = (int)(2 * charge);
            rect.Inflate(grow, grow);

            Rectangle shadow = rect;
            shadow.Offset(0, 3);
            spriteBatch.Draw(PixelTexture, shadow, Color.Black * 0.45f);

            if (charge > 0.02f)
            {
                Rectangle halo = rect;
                halo.Inflate(4 + (int)(3 * charge), 4 + (int)(3 * charge));
                spriteBatch.Draw(PixelTexture, halo, hot * (charge * 0.16f));
            }

            Rectangle border = rect;
            border.Inflate(2, 2);
            spriteBatch.Draw(PixelTexture, border, Color.Lerp(edge, hot, charge) * (0.45f + charge * 0.45f));

            spriteBatch.Draw(PixelTexture, rect, Color.Lerp(deep, teal, charge));
            spriteBatch.Draw(PixelTexture, new Rectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, 1), Color.White * (0.12f + 0.2f * charge));

            // Brackets are drawn only on the top-left and bottom-right corners, with 6 px arms.
            Color corner = Color.Lerp(edge, bright, charge);
            spriteBatch.Draw(PixelTexture, new Rectangle(rect.X, rect.Y, 6, 2), corner);
            spriteBatch.Draw(PixelTexture, new Rectangle(rect.X, rect.Y, 2, 6), corner);
            spriteBatch.Draw(PixelTexture, new Rectangle(rect.Right - 6, rect.Bottom - 2, 6, 2), corner);
            spriteBatch.Draw(PixelTexture, new Rectangle(rect.Right - 2, rect.Bottom - 6, 2, 6), corner);

            if (Font != null)
            {
                string label = focusedButton.Text;
                Vector2 size = Font.MeasureString(label);
                // The label is capped at 0.9 scale and fitted within the width less 20 px, then
                // centered both ways by its scaled size.
                float fit = Math.Min(0.9f, (rect.Width - 20) / Math.Max(1f, size.X));
                Vector2 pos = new Vector2(
                    rect.X + (rect.Width - size.X * fit) / 2f,
                    rect.Y + (rect.Height - size.Y * fit) / 2f);
                spriteBatch.DrawString(Font, label, pos + new Vector2(1, 2), Color.Black * 0.7f, 0, Vector2.Zero, fit, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, label, pos, Color.Lerp(steel, bright, charge), 0, Vector2.Zero, fit, SpriteEffects.None, 0f);
            }
        }
        private void DrawBackground()
        {
            // Vignette: v one-pixel lines on each side, where v is a third of the shorter screen
            // side. falloff = ((1-i/v)*0.4)², giving 0.16 at the edge and 0.04 halfway. The top,
            // left and right lines are black at 30% of that; the bottom lines fade from a warm
            // tint to black at 50%.
            int v = Math.Min(ScreenWidth, ScreenHeight) / 3;
            for (int i = 0; i < v; i++)
            {
                float falloff = (1.0f - (float)i / (float)v) * 0.4f;
                falloff *= falloff;
                Rectangle top = new Rectangle(0, i, ScreenWidth, 1);
                spriteBatch.Draw(PixelTexture, top, Color.Black * (falloff * 0.3f));
                Rectangle bottom = new Rectangle(0, ScreenHeight - i - 1, ScreenWidth, 1);
                Color bottomTint = Color.Lerp(
                    new Color(30, 10, 5), Color.Black, (float)i / (float)v);
                spriteBatch.Draw(PixelTexture, bottom, bottomTint * (falloff * 0.5f));
                Rectangle left = new Rectangle(i, 0, 1, ScreenHeight);
                spriteBatch.Draw(PixelTexture, left, Color.Black * (falloff * 0.3f));
                Rectangle right = new Rectangle(ScreenWidth - i - 1, 0, 1, ScreenHeight);
                spriteBatch.Draw(PixelTexture, right, Color.Black * (falloff * 0.3f));
            }
            // A light beam sways by ±20% of the screen width around the center. It is built from
            // 50 bands over the top 60% of the screen.
            float sway = (float)Math.Sin(animTime * 0.5f) * ScreenWidth * 0.2f;
            float beamW = 200f;
            float beamX = ScreenWidth / 2 + sway - beamW / 2f;
            for (int i = 0; i < 50; i++)
            {
                // Band width grows from 200 toward about 592 px while alpha falls from 0.03 toward
                // zero. Each band is centered on the same beam axis and is 1 px taller than its
                // share, so no gaps appear.
                float f = i / 50.0f;
                float a = (1.0f - f) * 0.03f;
                float width = beamW * (1.0f + f * 2.0f);
                Rectangle band = new Rectangle(
                    (int)(beamX + (beamW - width) / 2f),
                    (int)(f * ScreenHeight * 0.6f),
                    (int)width,
                    (int)(ScreenHeight * 0.6f / 50 + 1));
                spriteBatch.Draw(PixelTexture, band, new Color(255, 220, 180) * a);
            }
        }
        /// <summary>
        /// Draws the loading title and the current map name at fixed offsets from screen center,
        /// and only once isInitialized is set.
        /// </summary>
        private void DrawMessages()
        {
            if (!isInitialized)
                return;

            spriteBatch.DrawString(Font, LocalizedText.LoadingTitle(),
                new Vector2(ScreenWidth / 2 - 100, ScreenHeight / 2 - 50),
                Color.White);
            spriteBatch.DrawString(Font, currentMapName + LocalizedText.LoadingMapSuffix(),
                new Vector2(ScreenWidth / 2 - 100, ScreenHeight / 2),
                Color.Yellow);
        }
        /// <summary>
        /// Renders the highlighted dialog into its own render target when it is flagged for a redraw.
        /// </summary>
        private void RenderOverlaySurface()
        {
            ModalDialog h = Highlight;
            // The flag is cleared first, so the dialog is rendered at most once per request, even
            // on the empty-bounds path.
            if (h == null || !h.NeedsRedraw)
                return;
            h.NeedsRedraw = false;

            Rectangle bounds = h.GetBounds();
            // The 12 px margin gives room for drawing outside the dialog's bounds. Empty bounds or
            // a missing spriteBatch drop the target instead of drawing.
            bounds.Inflate(12, 12);
            if (bounds.Width <= 0 || bounds.Height <= 0 || spriteBatch == null)
            {
                h.DiscardTarget();
                return;
            }

            h.EnsureTarget(GraphicsDevice, bounds, GetUiScale());
            GraphicsDevice.SetRenderTarget(h.GetTarget());
            // The target is cleared to transparent so only the dialog's own pixels cover the scene
            // when it is composited.
            GraphicsDevice.Clear(Color.Transparent);

            // Opens its own batch with the UI scale. In XNA/MonoGame, Begin throws if the same
            // batch is already begun, so this must run outside any other Begin/End pair.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null,
                     Matrix.CreateScale(GetUiScale()));
            h.IsRenderingToTarget = true;
            try
            {
                // Tile details and the synchronizer are drawn into the same target as the dialog
                // content.
                h.DrawContent(spriteBatch);
                DrawTileDetails();
                Synchronizer?.Draw(spriteBatch);
            }
            finally
            {
                // The finally block restores the flag, ends the batch and returns drawing to the
                // back buffer even if drawing throws. CompleteRender runs only after a successful
                // draw.
                h.IsRenderingToTarget = false;
                spriteBatch.End();
                GraphicsDevice.SetRenderTarget(null);
            }

            h.CompleteRender();
        }
        /// <summary>
        /// Tests only occupied slots, indices below Items.Count, and returns true on the first hit.
        /// </summary>
        private bool IsOverAnyButton(Point mouse)
        {
            if (this.Target() == null) return false;
            for (int i = 0; i < this.Target().Items.Count; i++)
            {
                if (this.GetSlotRect(i).Contains(mouse))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Acts on the frame the right button goes down. The target must exist and be unlocked, and
        /// the board must be ready and in Preparation.
        /// </summary>
        public void HandleRightClick()
        {
            MouseState ms = MouseInput.GetState();
            if (ms.RightButton == ButtonState.Pressed
                && PreviousMouse.RightButton == ButtonState.Released)
            {
                if (this.Target() == null || this.Target().IsLocked || !Board.IsReady()
                    || Board.GetPhase() != BoardPhase.Preparation) return;
                MouseState state = MouseInput.GetState();
                Vector2 mousePos = new Vector2(state.X, state.Y);
                // Only the first slot under the cursor is handled. An empty slot simply ends the
                // loop.
                for (int i = 0; i < this.Target().GetSlotCount(); i++)
                {
                    if (this.GetSlotRect(i).Contains(mousePos))
                    {
                        if (i < this.Target().Items.Count)
                        {
                            // With 50 or more items the inventory counts as full; a message is
                            // queued with a zero time and nothing moves.
                            if (Player.GetInventory().Count >= 50)
                            {
                                Messages.Add(LocalizedText.InventoryFull());
                                LogTimes.Add(0f);
                                break;
                            }
                            f.Item item = this.Target().Items[i];
                            Player.GetInventory().Add(item);
                            this.Target().Items.RemoveAt(i);
                            // The battle cell is the target's world position divided by 300 on
                            // each axis, truncated. Example: (650, 320) gives cell (2, 1).
                            Point cell = new Point(
                                (int)(this.Target().WorldPosition.X / 300f),
                                (int)(this.Target().WorldPosition.Y / 300f));
                            ActiveBattle?.RemoveItem(cell, item.GetId());
                            if (Board.GetPhase() != BoardPhase.Preparation) break;
                            Board.RefreshSlots();
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Acts on the frame the left button is released while an item is dragged. Every path below
        /// clears the drag state, index -1 meaning none.
        /// </summary>
        private void HandleLeftRelease()
        {
            if (DraggedItem != null)
            {
                MouseState ms = MouseInput.GetState();
                if (ms.LeftButton == ButtonState.Released
                    && PreviousMouse.LeftButton == ButtonState.Pressed)
                {
                    if (this.Target() != null && !this.Target().IsLocked)
                    {
                        for (int i = 0; i < this.Target().GetSlotCount(); i++)
                        {
                            Rectangle slotRect = this.GetSlotRect(i);
                            if (slotRect.Contains(MouseInput.GetState().Position))
                            {
                                // On an occupied slot the items swap: the old one goes to the
                                // inventory and the dragged one takes its index. ActiveBattle
                                // drops the old id and places the new one.
                                if (i < this.Target().Items.Count)
                                {
                                    f.Item item = this.Target().Items[i];
                                    Player.GetInventory().Add(item);
                                    this.Target().Items[i] = DraggedItem;
                                    ActiveBattle?.RemoveItem(this.Target().GetCell(), item.GetId());
                                    ActiveBattle?.PlaceItem(this.Target().GetCell(), DraggedItem.GetId(), DraggedItem);
                                }
                                else
                                {
                                    // On an empty slot the dragged item is appended to the end of
                                    // Items, not inserted at index i.
                                    this.Target().Items.Add(DraggedItem);
                                    ActiveBattle?.PlaceItem(this.Target().GetCell(), DraggedItem.GetId(), DraggedItem);
                                }
                                // The inventory Add above appends at the end, so dragIndex still
                                // points at the dragged item when it is removed here. Dropping
                                // outside every slot leaves the item in the inventory.
                                Player.GetInventory().RemoveAt(dragIndex);
                                if (Board.GetPhase() != BoardPhase.Preparation) break;
                                Board.RefreshSlots();
                                break;
                            }
                        }
                        DraggedItem = null;
                        dragIndex = -1;
                    }
                    else
                    {
                        DraggedItem = null;
                        dragIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the tooltip for Messages[index], padding Records with nulls so the two lists
        /// stay index-aligned. A cached entry is reused only when its title is the very same string
        /// instance as the message. Equal text held in a different instance is rebuilt with
        /// BuildLine and stored back.
        /// </summary>
        private TooltipContent GetCachedLabel(int index)
        {
            while (Records.Count <= index)
                Records.Add(null);
            string line = Messages[index];
            TooltipContent cached = Records[index];
            if (cached != null && ReferenceEquals(cached.title, line))
                return cached;
            cached = BuildLine(line);
            Records[index] = cached;
            return cached;
        }
    }
}
