/*
 * Shows a modal upgrade window over the game while a run is active and turns mouse clicks into
 * upgrade purchases. Open arms a wait-for-release flag so the click that opened the window is not
 * taken as a purchase. Update then advances an animation clock, finds the card under the scaled
 * mouse, and on a fresh left press either calls TryUnlockUpgrade for that card or closes the
 * window when the press lands outside it. Draw reads the same session state each frame and derives
 * each card's owned, available and affordable flags to pick colours, status text and a progress
 * bar. Update and Draw share the window and cell layout helpers, so the hit areas match the drawn
 * cards.
 */
namespace Menus
{
    using System;
    using App.Rendering;
    using App.Strings;
    using Core;
    using Hud;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Full-screen upgrade overlay.  It lists the twelve upgrades in three labelled columns of
    /// four, colour-codes every card against the session's unlocked upgrades and costs, and
    /// buys an upgrade when its card is clicked.  Clicking outside the window closes it.
    /// </summary>
    internal class UpgradeScreen
    {
        /// <summary>
        /// block and block_h are the card width and height, gap is the horizontal space between
        /// columns, particles is how many background diamonds are drawn, and top_y is the offset of
        /// the first card row below the window top.
        /// </summary>
        private const int block = 280, block_h = 84, gap = 26, particles = 16, top_y = 118;

        private bool isOpen;
        private bool waitForRelease;
        /// <summary>
        /// -1 means no card is under the mouse. The value is recomputed only after the opening
        /// click has been released.
        /// </summary>
        private int hovered = -1;
        /// <summary>
        /// Seconds accumulated while the screen is open, because Update returns before adding time
        /// when closed. Every pulse, sweep and particle position is a function of this clock.
        /// </summary>
        private float time;
        /// <summary>
        /// Kept from the previous Update so a purchase fires only on the frame where the left
        /// button changes from released to pressed, not on every frame it is held.
        /// </summary>
        private MouseState previousMouse;
        private static readonly Color panelColor = new Color(12, 10, 20), accentColor = new Color(255, 215, 0);

        public bool IsOpen => isOpen;

        public void Toggle()
        {
            if (isOpen)
            {
                Close();
                return;
            }

            Open();
        }

        public void Open()
        {
            // Opening is refused outside an active run, so Toggle does nothing in that case.
            if (!GameSession.GetInstance().IsRunActive())
            {
                return;
            }

            isOpen = true;
            // Ignore the click that opened the screen until the button is released.
            waitForRelease = true;
        }

        public void Close()
        {
            isOpen = false;
        }

        // Deterministic pseudo-random value in [0, 1) for the drifting background particles.
        private static float Hash01(int seed)
        {
            double value = Math.Sin(seed * 12.9898) * 43758.5453;
            // Subtracting the floor keeps only the fractional part, so negative sine values still
            // map into [0, 1).
            return (float)(value - Math.Floor(value));
        }

        private static Rectangle GetWindowRect(int screen_w, int screen_h)
        {
            int width = 952;
            int height = 564;
            // Centred horizontally, and centred vertically but never above y = 40. On a 1280x720
            // screen this gives x = (1280 - 952) / 2 = 164 and y = max(40, 78) = 78.
            return new Rectangle((screen_w - width) / 2, Math.Max(40, (screen_h - height) / 2), width, height);
        }

        private static Rectangle GetCellRect(Rectangle window, int index)
        {
            // The column comes from GameConfig.RowOf and the row from index % 4, so indices 0 to
            // 3, 4 to 7 and so on each take rows 0 to 3.
            int column = GameConfig.RowOf(index);
            int row = index % 4;
            // For columns 0 to 2 the cards span 30 + 3 * 280 + 2 * 26 = 922 pixels, leaving 30
            // pixels on the right of the 952-wide window.
            int x = window.X + 30 + column * (block + gap);
            // Rows are 100 pixels apart, which leaves the 16-pixel gap filled by the connectors in
            // Draw. The last row ends 118 + 300 + 84 = 502 pixels below the window top.
            int y = window.Y + top_y + row * (block_h + 16);
            return new Rectangle(x, y, block, block_h);
        }

        public void Update(GameTime game_time)
        {
            if (!isOpen)
            {
                return;
            }

            time += (float)game_time.ElapsedGameTime.TotalSeconds;
            GameSession session = GameSession.GetInstance();
            // A run ending while the screen is open closes it on the next update.
            if (!session.IsRunActive())
            {
                Close();
                return;
            }

            MouseState mouse = ScaledMouse.GetScaledState();
            if (waitForRelease)
            {
                if (mouse.LeftButton == ButtonState.Released)
                {
                    waitForRelease = false;
                }

                // Recording the mouse here means the first frame after release sees a released
                // previous state, so a later press counts as a new click.
                previousMouse = mouse;
                return;
            }

            Rectangle window = GetWindowRect(session.ScreenWidth, session.ScreenHeight);
            hovered = -1;
            // The first card containing the mouse wins. Cards do not overlap, so at most one
            // matches.
            for (int i = 0; i < 12; i++)
            {
                if (GetCellRect(window, i).Contains(mouse.Position))
                {
                    hovered = i;
                    break;
                }
            }

            if (mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released)
            {
                if (hovered >= 0)
                {
                    // A click inside the window that misses every card does nothing. Only clicks
                    // outside the window close it.
                    session.TryUnlockUpgrade(hovered);
                }
                else if (!window.Contains(mouse.Position))
                {
                    Close();
                }
            }

            previousMouse = mouse;
        }

        private static void DrawGradient(SpriteBatch sprite_batch, Texture2D texture, Rectangle rect, Color top, Color bottom, float alpha = 1f)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            // Step the gradient once per 1/12th of the rect so its overall top-to-bottom change
            // is exactly top -> bottom, no matter how tall the rect is.
            const int steps = 12;
            for (int i = 0; i < steps; i++)
            {
                // The long cast keeps Height * i from overflowing int. For a 5-pixel rect the band
                // starts run 0, 0, 0, 1, 1, 2, 2, 2, 3, 3, 4, 4, 5, so only five bands are drawn.
                int y = rect.Y + (int)((long)rect.Height * i / steps);
                int next = rect.Y + (int)((long)rect.Height * (i + 1) / steps);
                // Empty bands are skipped, and the skipped steps' colours are never drawn.
                if (next <= y)
                {
                    continue;
                }

                // The lerp weight is i / 11, so the last band is exactly the bottom colour,
                // whatever the rect height.
                sprite_batch.Draw(texture, new Rectangle(rect.X, y, rect.Width, next - y), Color.Lerp(top, bottom, (float)i / (steps - 1)) * alpha);
            }
        }

        public void Draw(SpriteBatch sprite_batch)
        {
            if (!isOpen)
            {
                return;
            }

            GameSession session = GameSession.GetInstance();
            Texture2D texture = session.textures.GetTexture01();
            SpriteFont font = session.Font;
            // Without the texture or the font nothing is drawn, and the screen stays open and
            // clickable.
            if (texture == null || font == null)
            {
                return;
            }

            int screen_w = session.ScreenWidth;
            int screen_h = session.ScreenHeight;
            Rectangle window = GetWindowRect(screen_w, screen_h);
            // Darkens the whole screen behind the window at 72 percent black.
            sprite_batch.Draw(texture, new Rectangle(0, 0, screen_w, screen_h), Color.Black * 0.72f);

            // Drifting diamonds behind the window.
            for (int i = 0; i < particles; i++)
            {
                // x spreads the particles from 60 pixels left of the window to 60 pixels right of
                // it.
                float x = window.X - 60 + (window.Width + 120) * Hash01(i * 17 + 3);
                float speed = 10f + Hash01(i * 29 + 5) * 20f;
                // The modulo wraps each particle's climb over Height + 60. With a 564-high window,
                // y runs from Bottom + 30 up to Top - 30 and then restarts at the bottom. The
                // hashed offset staggers their starting heights.
                float y = window.Bottom + 30 - (time * speed + Hash01(i * 7 + 1) * (window.Height + 60)) % (window.Height + 60);
                float size = 2f + Hash01(i * 11 + 9) * 3f;
                // Colours cycle through the first three palette entries with alpha between 0.1 and
                // 0.2.
                Color color = GameConfig.Palette[i % 3] * (0.1f + 0.1f * Hash01(i * 13));
                sprite_batch.Draw(texture, new Vector2(x, y), null, color, MathHelper.PiOver4, new Vector2(0.5f), new Vector2(size), SpriteEffects.None, 0f);
            }

            // pulse swings between 0 and 1 about every 3.5 seconds, and it drives the glow, the
            // outline and the title underline.
            float pulse = 0.5f + 0.5f * (float)Math.Sin(time * 1.8f);
            Rectangle glow = window;
            glow.Inflate(6, 6);
            // The inflated glow is drawn before the window fill, so mostly its 6-pixel rim stays
            // visible around the window.
            sprite_batch.Draw(texture, glow, new Color(90, 80, 130) * (0.2f + 0.1f * pulse));
            DrawGradient(sprite_batch, texture, window, new Color(18, 16, 32), new Color(8, 7, 16), 0.97f);
            DrawOutline(sprite_batch, texture, window, new Color(110, 95, 160) * (0.7f + 0.3f * pulse), 2);

            // Corner brackets.
            Color corner = accentColor * 0.65f;
            // Each corner gets a horizontal and a vertical 2-pixel strip of this length, forming
            // an L.
            int len = 14;
            sprite_batch.Draw(texture, new Rectangle(window.X, window.Y, len, 2), corner);
            sprite_batch.Draw(texture, new Rectangle(window.X, window.Y, 2, len), corner);
            sprite_batch.Draw(texture, new Rectangle(window.Right - len, window.Y, len, 2), corner);
            sprite_batch.Draw(texture, new Rectangle(window.Right - 2, window.Y, 2, len), corner);
            sprite_batch.Draw(texture, new Rectangle(window.X, window.Bottom - 2, len, 2), corner);
            sprite_batch.Draw(texture, new Rectangle(window.X, window.Bottom - len, 2, len), corner);
            sprite_batch.Draw(texture, new Rectangle(window.Right - len, window.Bottom - 2, len, 2), corner);
            sprite_batch.Draw(texture, new Rectangle(window.Right - 2, window.Bottom - len, 2, len), corner);

            // Title with underline.
            string title = StringTable.UpgradeTitle();
            Vector2 title_size = font.MeasureString(title) * 1.15f;
            Vector2 title_pos = new Vector2(window.Center.X - title_size.X / 2f, window.Y + 14);
            // Shadow pass offset by 2 pixels, drawn before the gold title at the same 1.15 scale
            // used for measuring.
            sprite_batch.DrawString(font, title, title_pos + new Vector2(2f, 2f), Color.Black * 0.7f, 0f, Vector2.Zero, 1.15f, SpriteEffects.None, 0f);
            sprite_batch.DrawString(font, title, title_pos, accentColor, 0f, Vector2.Zero, 1.15f, SpriteEffects.None, 0f);
            int line_w = (int)title_size.X + 40;
            int line_y = (int)(title_pos.Y + title_size.Y + 4f);
            sprite_batch.Draw(texture, new Rectangle(window.Center.X - line_w / 2, line_y, line_w, 1), accentColor * 0.35f);
            // A pulsing bright segment, one third of the underline width, is centred over the dim
            // full-width line.
            sprite_batch.Draw(texture, new Rectangle(window.Center.X - line_w / 6, line_y, line_w / 3, 1), accentColor * (0.6f + 0.3f * pulse));

            string subtitle = StringTable.UpgradeSubtitle();
            float sub_scale = 0.62f;
            Vector2 sub_size = font.MeasureString(subtitle) * sub_scale;
            sprite_batch.DrawString(font, subtitle, new Vector2(window.Center.X - sub_size.X / 2f, title_pos.Y + title_size.Y + 10f), new Color(200, 195, 220), 0f, Vector2.Zero, sub_scale, SpriteEffects.None, 0f);

            // Column headers.
            for (int column = 0; column < 3; column++)
            {
                // Index column * 4 has index % 4 == 0, so the header sits above the top card of
                // its column.
                Rectangle first = GetCellRect(window, column * 4);
                Color color = GameConfig.Palette[column];
                string label = GameConfig.Labels[column];
                float label_scale = 0.75f;
                Vector2 label_size = font.MeasureString(label) * label_scale;
                // The header box is label height + 10 tall and ends about 6 pixels above the card
                // top.
                Rectangle header = new Rectangle(first.X, (int)(first.Y - label_size.Y - 16f), first.Width, (int)label_size.Y + 10);
                sprite_batch.Draw(texture, header, color * 0.12f);
                sprite_batch.Draw(texture, new Rectangle(header.X, header.Bottom - 2, header.Width, 2), color * 0.75f);
                sprite_batch.DrawString(font, label, new Vector2(first.Center.X - label_size.X / 2f + 1f, header.Y + 5 + 1), Color.Black * 0.6f, 0f, Vector2.Zero, label_scale, SpriteEffects.None, 0f);
                sprite_batch.DrawString(font, label, new Vector2(first.Center.X - label_size.X / 2f, header.Y + 5), color, 0f, Vector2.Zero, label_scale, SpriteEffects.None, 0f);
            }

            int unlocked = session.LocalPlayer.Level;
            for (int i = 0; i < 12; i++)
            {
                GameConfig.Item entry = GameConfig.Entries[i];
                Rectangle cell = GetCellRect(window, i);
                Color color = GameConfig.Palette[GameConfig.RowOf(i)];
                // The value passed to HasUpgrade as the first argument comes from
                // LocalPlayer.Level.
                bool owned = session.HasUpgrade(unlocked, i);
                int previous = GameConfig.PreviousIndex(i);
                // A card is available when PreviousIndex reports no predecessor (negative) or when
                // that predecessor is owned.
                bool available = previous < 0 || session.HasUpgrade(unlocked, previous);
                bool is_hovered = hovered == i;
                long have, need;
                // Called for every card so have and need are always assigned. The status text and
                // progress bar below read them even for cards that are not affordable.
                bool affordable = session.TryEvaluateGoal(i, out have, out need);
                // ready needs all three conditions, and it selects the halo, gold border, shine
                // and brightened status.
                bool ready = !owned & available & affordable;

                // Connector to the next card in the column.
                if (i % 4 != 3)
                {
                    Rectangle link = new Rectangle(cell.Center.X - 2, cell.Bottom, 4, 16);
                    sprite_batch.Draw(texture, link, owned ? color * 0.9f : new Color(60, 55, 80));
                    if (owned)
                    {
                        sprite_batch.Draw(texture, new Rectangle(cell.Center.X - 1, cell.Bottom, 2, 16), Color.Lerp(color, Color.White, 0.5f) * (0.4f + 0.3f * (float)Math.Sin(time * 3f + i)));
                    }
                }

                if (ready)
                {
                    float ready_pulse = 0.5f + 0.5f * (float)Math.Sin(time * 4f + i * 0.7f);
                    // Drawn before the card fill, so only the 4-pixel ring outside the card
                    // remains visible.
                    Rectangle halo = cell;
                    halo.Inflate(4, 4);
                    sprite_batch.Draw(texture, halo, accentColor * (0.12f + 0.14f * ready_pulse));
                }

                // Fill priority is owned, then locked, then hovered. Hover only changes the top
                // colour of available, unowned cards.
                Color fill_top = owned ? Color.Lerp(new Color(26, 24, 42), color, 0.3f)
                    : !available ? new Color(16, 14, 24)
                    : is_hovered ? new Color(52, 48, 76)
                    : new Color(34, 31, 52);
                Color fill_bottom = owned ? Color.Lerp(new Color(12, 11, 22), color, 0.12f)
                    : !available ? new Color(10, 9, 16)
                    : new Color(18, 16, 28);
                DrawGradient(sprite_batch, texture, cell, fill_top, fill_bottom, 1f);
                sprite_batch.Draw(texture, new Rectangle(cell.X, cell.Y, cell.Width, 1), Color.White * (owned | is_hovered ? 0.18f : 0.08f));
                // A 4-pixel accent stripe on the left edge, in the column colour when available or
                // owned and grey when locked.
                sprite_batch.Draw(texture, new Rectangle(cell.X, cell.Y, 4, cell.Height), (available | owned ? color : new Color(60, 55, 80)) * (owned ? 1f : 0.65f));

                // Border alpha follows the same priority: owned is steady, ready pulses, a hovered
                // available card pulses faster, and everything else stays dim.
                float border_alpha = owned ? 0.9f
                    : ready ? 0.75f + 0.25f * (float)Math.Sin(time * 4f + i * 0.7f)
                    : is_hovered & available ? 0.7f + 0.2f * (float)Math.Sin(time * 5f)
                    : 0.35f;
                Color border = ready ? accentColor : available | owned ? color : new Color(50, 46, 66);
                DrawOutline(sprite_batch, texture, cell, border * border_alpha, 2);

                // Shine sweeping across cards that can be bought.
                if (ready)
                {
                    // The sweep repeats about every 2.2 seconds (1 / 0.45). It is visible only in
                    // the first 35 percent of each cycle, and the i * 0.21 offset staggers cards.
                    float phase = (time * 0.45f + i * 0.21f) % 1f;
                    if (phase < 0.35f)
                    {
                        // sweep_x travels from 30 pixels left of the card to 30 pixels past its
                        // right edge. Intersect clips both bands to the card, and a fully outside
                        // band has zero width and is skipped.
                        float sweep_x = cell.X - 30 + (cell.Width + 60) * (phase / 0.35f);
                        Rectangle wide = Rectangle.Intersect(new Rectangle((int)sweep_x, cell.Y + 1, 20, cell.Height - 2), cell);
                        if (wide.Width > 0)
                        {
                            sprite_batch.Draw(texture, wide, Color.White * 0.08f);
                        }

                        Rectangle narrow = Rectangle.Intersect(new Rectangle((int)sweep_x + 7, cell.Y + 1, 6, cell.Height - 2), cell);
                        if (narrow.Width > 0)
                        {
                            sprite_batch.Draw(texture, narrow, accentColor * 0.12f);
                        }
                    }
                }

                Color name_color = owned ? Color.White : available ? new Color(230, 228, 240) : new Color(110, 105, 130);
                sprite_batch.DrawString(font, entry.Title, new Vector2(cell.X + 13, cell.Y + 9), Color.Black * 0.6f, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                sprite_batch.DrawString(font, entry.Title, new Vector2(cell.X + 12, cell.Y + 8), name_color, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);

                if (owned)
                {
                    string badge = StringTable.OwnedBadge();
                    Vector2 badge_size = font.MeasureString(badge) * 0.5f;
                    // The badge is right-aligned with a 10-pixel margin from the card's right edge
                    // and 6 pixels of padding around half-scale text.
                    Rectangle badge_rect = new Rectangle(cell.Right - (int)badge_size.X - 22, cell.Y + 8, (int)badge_size.X + 12, (int)badge_size.Y + 6);
                    sprite_batch.Draw(texture, badge_rect, color * 0.3f);
                    DrawOutline(sprite_batch, texture, badge_rect, color * 0.8f, 1);
                    sprite_batch.DrawString(font, badge, new Vector2(badge_rect.X + 6, badge_rect.Y + 3), Color.Lerp(color, Color.White, 0.5f), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                }

                Color desc_color = available | owned ? new Color(185, 182, 205) : new Color(95, 90, 115);
                sprite_batch.DrawString(font, entry.Subtitle, new Vector2(cell.X + 12, cell.Y + 32), desc_color, 0f, Vector2.Zero, 0.58f, SpriteEffects.None, 0f);

                // A cost of one or less shows no count and no progress bar.
                bool single = need <= 1L;
                string status;
                // Status priority is owned, locked, affordable, then a cost with or without a
                // have/need count.
                if (owned)
                {
                    status = StringTable.OwnedPrefix() + entry.Icon;
                }
                else if (!available)
                {
                    status = StringTable.Locked();
                }
                else if (affordable)
                {
                    status = StringTable.ClickToUnlock();
                }
                else if (single)
                {
                    status = StringTable.CostPrefix() + entry.Icon;
                }
                else
                {
                    // Math.Min caps the shown count at the cost. For example, have 3 and need 10
                    // shows 3 and 10 between the progress delimiters.
                    status = StringTable.CostPrefix() + entry.Icon + StringTable.ProgressOpen()
                        + Math.Min(have, need).ToString(StringTable.CountFormat()) + StringTable.ProgressSeparator()
                        + need.ToString(StringTable.CountFormat()) + StringTable.ProgressClose();
                }

                Color status_color = owned ? color * 0.85f : !available ? new Color(95, 90, 115) : affordable ? accentColor : new Color(200, 170, 110);
                float status_scale = 0.58f;
                Vector2 status_size = font.MeasureString(status) * status_scale;
                // Text wider than 260 pixels is scaled down to fit exactly. A measured width of
                // 325 at 0.58 becomes 0.58 * 260 / 325 = 0.464.
                if (status_size.X > cell.Width - 20)
                {
                    status_scale *= (cell.Width - 20) / status_size.X;
                }

                if (ready)
                {
                    status_color = Color.Lerp(status_color, Color.White, 0.3f + 0.3f * (float)Math.Sin(time * 5f));
                }

                sprite_batch.DrawString(font, status, new Vector2(cell.X + 12, cell.Y + block_h - 24), status_color, 0f, Vector2.Zero, status_scale, SpriteEffects.None, 0f);

                // Progress towards the cost.
                if (!owned & available && !single)
                {
                    float progress = MathHelper.Clamp((float)have / (float)need, 0f, 1f);
                    // The bar is up to 276 pixels wide along the card's bottom edge, gold when
                    // affordable and in the column colour otherwise.
                    sprite_batch.Draw(texture, new Rectangle(cell.X + 2, cell.Bottom - 4, (int)((cell.Width - 4) * progress), 2), (affordable ? accentColor : color) * 0.8f);
                }
            }

            string footer = StringTable.FooterHint();
            float footer_scale = 0.6f;
            Vector2 footer_size = font.MeasureString(footer) * footer_scale;
            // The footer hint is centred and sits 10 pixels above the window bottom.
            sprite_batch.DrawString(font, footer, new Vector2(window.Center.X - footer_size.X / 2f, window.Bottom - footer_size.Y - 10f), new Color(150, 145, 170), 0f, Vector2.Zero, footer_scale, SpriteEffects.None, 0f);
        }

        // Outline of one rect with the given stroke thickness.
        private static void DrawOutline(SpriteBatch sprite_batch, Texture2D texture, Rectangle rect, Color color, int thickness)
        {
            // All four strips lie inside rect and overlap at the corners, so the outline never
            // grows the rect.
            sprite_batch.Draw(texture, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
            sprite_batch.Draw(texture, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
            sprite_batch.Draw(texture, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
            sprite_batch.Draw(texture, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
        }
    }
}
