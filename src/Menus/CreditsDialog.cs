/*
 * Shows a credits panel of sound titles and authors grouped into sections. Show opens it, and then
 * Update and Draw are called each frame. Update advances the opening animation and the pulse
 * timer, and it recomputes the scroll range from the section layout. It closes the panel on the
 * close button, on Escape, or on a click outside the panel, and a click on the license link starts
 * a shell process. Draw uses the same bounds helpers as Update, grows the panel vertically as it
 * opens, and skips rows that fall outside the content area.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;

namespace Menus
{
    /// <summary>
    /// Credits panel listing the licensed sounds, grouped by section,
    /// with each sound's title and author.
    /// </summary>
    public class CreditsDialog
    {
        private const string LicenseUrl = "https://creativecommons.org/licenses/by/4.0/";
        private const string LicenseLinkText = "License to Sounds";
        private const float LicenseLinkScale = 0.75f;
        private const int PanelMaxWidth = 720;
        private const int PanelMaxHeight = 560;
        private const int SectionHeaderHeight = 46;
        private const int EntryRowHeight = 34;
        private const int SectionSpacing = 18;

        /// <summary>
        /// One credited sound inside a credits group: its title and author.
        /// </summary>
        private class SoundCredit
        {
            public string Title;
            public string Author;
            public SoundCredit(string name, string author)
            {
                Title = name;
                Author = author;
            }
        }

        /// <summary>
        /// A titled group of credits. With no entries passed, the section stays empty and Draw
        /// gives it a placeholder row instead.
        /// </summary>
        private class CreditSection
        {
            public string Header;
            /// <summary>
            /// Initialised inline, so Entries is non-null even when the params array is empty.
            /// </summary>
            public List<SoundCredit> Entries = new List<SoundCredit>();
            public CreditSection(string value, params SoundCredit[] entries)
            {
                Header = value;
                Entries.AddRange(entries);
            }
        }
        private readonly SpriteFont font;
        private readonly Texture2D pixel;
        private bool visible;
        /// <summary>
        /// Set to 0 by Show and raised by 4 per second in Update, so the opening animation takes a
        /// quarter of a second. Draw uses it to fade the backdrop and scale the panel height.
        /// </summary>
        private float openProgress;
        /// <summary>
        /// Accumulates seconds while the panel is visible and is not reset by Show. It drives the
        /// sine pulse in Draw.
        /// </summary>
        private float pulseTime;
        /// <summary>
        /// Pixels scrolled down from the top of the content, clamped to the range 0 to maxScroll in
        /// Update.
        /// </summary>
        private float scrollOffset;
        /// <summary>
        /// Assigned only in Update, so Draw uses the value from the latest Update call.
        /// </summary>
        private float maxScroll;
        private readonly List<CreditSection> sections;
        private readonly Color panelColor = new(16, 11, 13);
        private readonly Color accentColor = new(205, 95, 35);
        private readonly Color highlightColor = new(255, 200, 100);
        private readonly Color textColor = new(225, 210, 185);
        private readonly Color mutedColor = new(150, 135, 120);
        private readonly Color borderColor = new(85, 62, 95);

        public bool IsVisible => visible;
        /// <summary>Raised when the panel closes.</summary>
        public Action OnClose;

        public CreditsDialog(SpriteFont font, Texture2D pixel)
        {
            this.font = font;
            this.pixel = pixel;
            sections = BuildSections();
        }

        /// <summary>
        /// Builds five sections in a fixed order. The second holds three credits, two of which
        /// share one author string, and the last has no entries.
        /// </summary>
        private static List<CreditSection> BuildSections()
        {
            var groups = new List<CreditSection>();
            groups.Add(new CreditSection(StringTable.awZ(), new SoundCredit(StringTable.awz(), StringTable.aXA())));
            groups.Add(new CreditSection(StringTable.aXa(), new SoundCredit(StringTable.aXB(), StringTable.aXb()), new SoundCredit(StringTable.aXC(), StringTable.aXc()), new SoundCredit(StringTable.bO(), StringTable.aXc())));
            groups.Add(new CreditSection(StringTable.aXD(), new SoundCredit(StringTable.awz(), StringTable.aXd())));
            groups.Add(new CreditSection(StringTable.aXE(), new SoundCredit(StringTable.aXe(), StringTable.aXF())));
            groups.Add(new CreditSection(StringTable.aXf()));
            return groups;
        }

        /// <summary>
        /// Resets progress and scroll so each opening replays the animation from the top. pulseTime
        /// keeps running.
        /// </summary>
        public void Show() { visible = true; openProgress = 0f; scrollOffset = 0f; }
        /// <summary>
        /// Only clears visibility and does not raise OnClose; Close is the path that notifies
        /// listeners.
        /// </summary>
        public void Hide() { visible = false; }

        public void Update(GameTime gameTime, MouseState mouse, MouseState prevMouse, KeyboardState keyboard)
        {
            if (!visible) return;
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            pulseTime += elapsed;
            // At 60 frames per second, elapsed is about 0.0167, so each frame adds about 0.067 and
            // the value reaches 1 after about 15 frames.
            if (openProgress < 1f) openProgress = Math.Min(1f, openProgress + elapsed * 4f);
            int screenWidth = GameSession.GetInstance().ScreenWidth;
            int screenHeight = GameSession.GetInstance().ScreenHeight;
            Rectangle panel = GetPanelBounds(screenWidth, screenHeight);
            Rectangle content = GetContentBounds(panel);
            // With the five sections this gives 98+166+98+98+98 = 558. A full 560-high panel has a
            // content height of 405, so maxScroll is 153.
            maxScroll = Math.Max(0, GetContentHeight() - content.Height);
            // ScrollWheelValue is cumulative, so the frame-to-frame difference is this frame's
            // movement. A delta of +120 scrolls up by 36 pixels.
            int scrollDelta = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
            if (panel.Contains(mouse.Position) && scrollDelta != 0)
                scrollOffset = MathHelper.Clamp(scrollOffset - scrollDelta * 0.3f, 0f, maxScroll);
            Rectangle closeButton = GetCloseButtonBounds(panel);
            // Pressed now and released last frame, so a held button acts only once.
            if (closeButton.Contains(mouse.Position) && mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released)
            { Close(); }
            Rectangle licenseLink = GetLicenseLinkBounds(panel);
            // Starts the target from StringTable.aXG() through the shell. Any exception is caught
            // and ignored, so the game continues and the panel stays open.
            if (licenseLink.Contains(mouse.Position) && mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released)
            {
                try
                {
                    Process.Start(new ProcessStartInfo { FileName = StringTable.aXG(), UseShellExecute = true });
                }
                catch
                {
                }
            }
            // The previous keyboard comes from GameSession rather than a parameter. The early
            // return skips the outside-click check below.
            if (keyboard.IsKeyDown(Keys.Escape) && GameSession.GetInstance().previousKeyboard.IsKeyUp(Keys.Escape))
            { Close(); return; }
            // The close button and the link lie inside the panel, so a click on them never also
            // reaches this branch.
            if (!panel.Contains(mouse.Position) && mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released)
            { Close(); }
        }

        /// <summary>
        /// Hides before invoking OnClose, so the handler already sees IsVisible as false.
        /// </summary>
        private void Close()
        {
            Hide();
            OnClose?.Invoke();
            // The null-conditional chain skips the sound when the session, the host or the effect
            // is missing.
            if (GameSession.GetInstance()?.EffectHost?.Effect24() != null) AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
        }

        /// <summary>
        /// Capped at 720 by 560 and kept 20 pixels inside each screen edge, then centred. A 1280 by
        /// 720 screen gives a 720 by 560 panel at (280, 80).
        /// </summary>
        private Rectangle GetPanelBounds(int sw, int sh)
        {
            int width = Math.Min(720, sw - 40);
            int height = Math.Min(560, sh - 40);
            return new Rectangle((sw - width) / 2, (sh - height) / 2, width, height);
        }
        private Rectangle GetContentBounds(Rectangle rect)
        {
            // Insets 30 pixels on each side, 70 at the top for the title and 85 at the bottom for
            // the link and close button. A 560-high panel yields 405 pixels of content height.
            return new Rectangle(rect.X + 30, rect.Y + 70, rect.Width - 60, rect.Height - 70 - 85);
        }
        private Rectangle GetCloseButtonBounds(Rectangle rect)
        {
            int width = 150;
            int height = 46;
            // A 150 by 46 button centred horizontally, with its bottom edge 22 pixels above the
            // panel's bottom.
            return new Rectangle(rect.X + (rect.Width - width) / 2, rect.Bottom - height - 22, width, height);
        }
        private Rectangle GetLicenseLinkBounds(Rectangle rect)
        {
            // The hit area is the text measured at 0.75 scale, 24 pixels from the panel's left
            // edge and vertically centred on the close button. It therefore matches the drawn link
            // text.
            Vector2 size = font.MeasureString(StringTable.aXg()) * 0.75f;
            Rectangle closeButton = GetCloseButtonBounds(rect);
            return new Rectangle(rect.X + 24, closeButton.Center.Y - (int)(size.Y / 2f), (int)size.X, (int)size.Y);
        }
        /// <summary>
        /// Mirrors the cursor advances in Draw: 46 per header, 34 per entry, one placeholder row
        /// for an empty section, and 18 of spacing. Change both together or the scroll range will
        /// not match the drawn content.
        /// </summary>
        private int GetContentHeight()
        {
            int height = 0;
            foreach (CreditSection item in sections)
            {
                height += 46;
                height += Math.Max(1, item.Entries.Count) * 34;
                height += 18;
            }

            return height;
        }


        /// <summary>
        /// Draws the backdrop, glow, border, panel body and accent lines first. Once mostly open,
        /// it adds the title, the scrolled sections, the scroll arrows, the link and the close
        /// button.
        /// </summary>
        public void Draw(SpriteBatch sb, int sw, int sh)
        {
            if (!visible) return;
            sb.Draw(pixel, new Rectangle(0, 0, sw, sh), Color.Black * (0.7f * openProgress));
            // While barely open, only the dimmed backdrop is drawn.
            if (openProgress < 0.1f) return;
            Rectangle panel = GetPanelBounds(sw, sh);
            // The frame stays vertically centred on the panel. For a 560-high panel at progress
            // 0.5, it is 280 high.
            Rectangle frame = new Rectangle(panel.X, panel.Center.Y - (int)(panel.Height * openProgress) / 2, panel.Width, (int)(panel.Height * openProgress));
            // Maps the sine into the range 0 to 1, with a period of pi seconds.
            float pulse = (float)Math.Sin(pulseTime * 2f) * 0.5f + 0.5f;
            Rectangle glow = frame;
            glow.Inflate(10, 10);
            sb.Draw(pixel, glow, accentColor * ((0.1f + pulse * 0.06f) * openProgress));
            Rectangle border = frame;
            border.Inflate(2, 2);
            sb.Draw(pixel, border, Color.Lerp(borderColor, accentColor, 0.6f) * (0.8f * openProgress));
            sb.Draw(pixel, frame, panelColor * (0.97f * openProgress));
            sb.Draw(pixel, new Rectangle(frame.X + 8, frame.Y, frame.Width - 16, 1), accentColor * ((0.35f + 0.15f * pulse) * openProgress));
            sb.Draw(pixel, new Rectangle(frame.X + 8, frame.Bottom - 1, frame.Width - 16, 1), accentColor * ((0.35f + 0.15f * pulse) * openProgress));
            // Text and controls wait until 0.85 so they do not spill past the still-growing frame.
            if (openProgress < 0.85f) return;
            string title = StringTable.aXH();
            Vector2 titleSize = font.MeasureString(title);
            Vector2 titlePos = new Vector2(frame.X + (frame.Width - titleSize.X) / 2f, frame.Y + 20);
            sb.DrawString(font, title, titlePos + new Vector2(2f, 2f), Color.Black * 0.6f);
            sb.DrawString(font, title, titlePos, highlightColor);
            // Rows are laid out against the full panel's content area, not the animated frame.
            Rectangle content = GetContentBounds(panel);
            int cursorY = content.Y - (int)scrollOffset;
            foreach (CreditSection section in sections)
            {
                // The delegate captures cursorY, but DrawIfVisible runs it immediately, before
                // cursorY advances, so it sees the header's position.
                DrawIfVisible(content, cursorY, 46, delegate
                {
                    const float scale = 0.95f;
                    sb.DrawString(font, section.Header, new Vector2(content.X + 1, cursorY + 7), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    sb.DrawString(font, section.Header, new Vector2(content.X, cursorY + 6), accentColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    Vector2 nameSize = font.MeasureString(section.Header) * scale;
                    // The rule sits at the header text's vertical middle, 14 pixels after its end.
                    // It is skipped when no room remains.
                    int ruleY = cursorY + (int)(6f + nameSize.Y / 2f);
                    int ruleX = content.X + (int)nameSize.X + 14;
                    if (ruleX < content.Right)
                        sb.Draw(pixel, new Rectangle(ruleX, ruleY, content.Right - ruleX, 1), accentColor * 0.3f);
                });
                cursorY += 46;
                // An empty section still takes one 34-pixel row, matching Math.Max(1, …) in
                // GetContentHeight.
                if (section.Entries.Count == 0)
                {
                    DrawIfVisible(content, cursorY, 34, delegate
                    {
                        sb.DrawString(font, StringTable.GetString6800(), new Vector2(content.X + 24, cursorY + 4), mutedColor * 0.7f, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                    });
                    cursorY += 34;
                }

                foreach (SoundCredit entry in section.Entries)
                {
                    // A per-iteration copy of the row position for the delegate.
                    int rowY = cursorY;
                    DrawIfVisible(content, rowY, 34, delegate
                    {
                        sb.Draw(pixel, new Rectangle(content.X + 10, rowY + 12, 5, 5), highlightColor * 0.7f);
                        Vector2 entryPos = new Vector2(content.X + 26, rowY + 4);
                        sb.DrawString(font, entry.Title, entryPos + new Vector2(1f, 1f), Color.Black * 0.6f);
                        sb.DrawString(font, entry.Title, entryPos, highlightColor);
                        Vector2 entrySize = font.MeasureString(entry.Title);
                        float authorX = entryPos.X + entrySize.X + 18f;
                        float available = content.Right - authorX;
                        Vector2 authorSize = font.MeasureString(entry.Author);
                        // The author text is scaled to fit the rest of the row, up to 0.8. For
                        // example, 200 pixels available for a 400-pixel name gives 0.5. At 0.3 or
                        // below, or with an empty author, nothing is drawn.
                        float authorScale = Math.Min(0.8f, available / Math.Max(1f, authorSize.X));
                        if (authorScale > 0.3f && !string.IsNullOrEmpty(entry.Author))
                        {
                            // Vertically centres the scaled author text against the title's
                            // height.
                            float authorY = rowY + 4 + (entrySize.Y - authorSize.Y * authorScale) / 2f;
                            sb.DrawString(font, entry.Author, new Vector2(authorX, authorY), textColor * 0.85f, 0f, Vector2.Zero, authorScale, SpriteEffects.None, 0f);
                        }
                    });
                    cursorY += 34;
                }

                cursorY += 18;
            }

            // Scroll affordances.
            if (maxScroll > 0f)
            {
                // The up marker appears only when content is scrolled past the top.
                if (scrollOffset > 0f)
                    sb.DrawString(font, StringTable.HD(), new Vector2(content.Right - 8, content.Y - 4), highlightColor * (0.5f + 0.3f * pulse));
                // The down marker appears only while more content lies below.
                if (scrollOffset < maxScroll)
                    sb.DrawString(font, StringTable.aXh(), new Vector2(content.Right - 8, content.Bottom - 18), highlightColor * (0.5f + 0.3f * pulse));
            }

            // License link and close button.
            MouseState mouse = ScaledMouse.GetScaledState();
            // Hover here uses the ScaledMouse state fetched above, not the mouse passed to Update.
            Rectangle closeButton = GetCloseButtonBounds(panel);
            bool closeHovered = closeButton.Contains(mouse.Position);
            Rectangle licenseLink = GetLicenseLinkBounds(panel);
            Color linkColor = (licenseLink.Contains(mouse.Position) ? highlightColor : mutedColor);
            sb.DrawString(font, StringTable.aXg(), new Vector2(licenseLink.X + 1, licenseLink.Y + 1), Color.Black * 0.6f, 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
            sb.DrawString(font, StringTable.aXg(), new Vector2(licenseLink.X, licenseLink.Y), linkColor, 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
            // A 1-pixel underline one pixel below the link, tinted like the text.
            sb.Draw(pixel, new Rectangle(licenseLink.X, licenseLink.Bottom + 1, licenseLink.Width, 1), linkColor * 0.7f);
            Rectangle closeBorder = closeButton;
            closeBorder.Inflate(2, 2);
            sb.Draw(pixel, closeBorder, (closeHovered ? accentColor : borderColor) * 0.8f);
            // When hovered, the fill switches to a fixed dark colour instead of the panel colour.
            sb.Draw(pixel, closeButton, closeHovered ? new Color(42, 24, 18) : panelColor);
            string closeLabel = StringTable.aXI();
            Vector2 closeLabelSize = font.MeasureString(closeLabel);
            Vector2 closeLabelPos = new Vector2(closeButton.X + (closeButton.Width - closeLabelSize.X) / 2f, closeButton.Y + (closeButton.Height - closeLabelSize.Y) / 2f);
            sb.DrawString(font, closeLabel, closeLabelPos + new Vector2(1f, 2f), Color.Black * 0.7f);
            sb.DrawString(font, closeLabel, closeLabelPos, closeHovered ? highlightColor : textColor);
        }

        /// <summary>
        /// Runs the draw when the row overlaps the given rectangle, with inclusive edges. Rows that
        /// only partly overlap are drawn whole without clipping, so edge rows can extend past the
        /// content area.
        /// </summary>
        private static void DrawIfVisible(Rectangle panel, int y, int h, Action draw)
        {
            if (y + h >= panel.Y && y <= panel.Bottom)
            {
                draw();
            }
        }
    }
}
