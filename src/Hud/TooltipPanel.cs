/*
 * Shows a floating panel tied to a building, with a gold title, an optional summary strip of icon
 * and text runs, a word-wrapped description, a vertical stack of entries and an optional footer.
 * Show or ShowWithDetails stores the content and Hide clears it. Contains2, TryClick and Draw each
 * call UpdateLayout first, so the panel follows the building's current screen position and every
 * entry's Bounds is rewritten before it is hit-tested or drawn. Each entry is laid out and drawn
 * as a button, a label or a card depending on its Owner value. The wrapped description is cached
 * and shared by layout and drawing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud {
    public class TooltipPanel {
        /// <summary>
        /// Shared empty list assigned when no buttons are given, so the buttons field is never null
        /// and the loops over it need no null checks.
        /// </summary>
        private static readonly List<ToolbarButton> EmptyButtons = new List<ToolbarButton>();

        /// <summary>
        /// A null target means the panel is closed, whatever else is still stored.
        /// </summary>
        private Building target;

        private string title;
        private string footer;
        private List<ToolbarButton> buttons = EmptyButtons;
        private List<TextRun> summary;
        private string description;
        private readonly SpriteFont font;
        private readonly Texture2D pixel;
        private readonly Color glowColor = new Color(138, 43, 226);
        private readonly Color goldColor = new Color(255, 215, 0);
        private readonly Color borderColor = new Color(75, 0, 130);
        private readonly Color backgroundColor = new Color(20, 15, 35);

        /// <summary>
        /// The inner content width used throughout, 306, equals PanelWidth minus twice Padding, and
        /// 165 is half of PanelWidth. Several methods repeat these values as literals, so the
        /// literals and constants have to be changed together.
        /// </summary>
        private const int PanelWidth = 330;
        private const int Padding = 12;
        private const int TitleHeight = 28;
        private const int Spacing = 8;
        private const int LabelHeight = 42;
        private const int ButtonHeight = 42;
        private const int CardHeight = 50;
        private const float SummaryScale = 0.8f;
        private const float DescriptionScale = 0.56f;
        private const int SummaryIconSize = 18;

        /// <summary>
        /// Last rectangle computed by UpdateLayout, in UI coordinates.
        /// </summary>
        private Rectangle bounds;
        private readonly List<string> wrappedLines = new List<string>();
        /// <summary>
        /// These fields are the key for the cached wrap in wrappedLines. wrapCached stays false
        /// until the first wrap, so the starting width and scale never produce a hit.
        /// </summary>
        private int wrappedWidth = -1;
        private float wrappedScale = float.NaN;
        private bool wrapCached;
        private string wrappedText;
        /// <summary>
        /// Reused for every wrap so measuring a growing line does not allocate a new builder each
        /// time.
        /// </summary>
        private readonly StringBuilder wrapBuilder = new StringBuilder(128);

        /// <summary>
        /// A title or footer alone does not open the panel. It also needs a target and at least one
        /// button, a non-empty summary or a non-empty description.
        /// </summary>
        public bool IsOpen {
            get {
                return target != null && (buttons.Count > 0 || (summary != null && summary.Count > 0) || !string.IsNullOrEmpty(description));
            }
        }

        public TooltipPanel(SpriteFont font, Texture2D pixel) {
            this.font = font;
            this.pixel = pixel;
        }

        /// <summary>
        /// Returns the last computed layout and does not recompute it, so it can be stale until the
        /// next Contains2, TryClick or Draw.
        /// </summary>
        public Rectangle Bounds {
            get {
                return bounds;
            }
        }

        /// <summary>
        /// Clears any summary and description left by an earlier ShowWithDetails call. The buttons
        /// list is stored by reference, so later changes the caller makes to it show up at the next
        /// layout.
        /// </summary>
        public void Show(Building target, string title, List<ToolbarButton> buttons, string footer = null) {
            this.target = target;
            this.title = title ?? string.Empty;
            this.buttons = buttons ?? EmptyButtons;
            this.footer = footer;
            summary = null;
            description = null;
        }

        public void ShowWithDetails(Building target, string title, List<ToolbarButton> buttons, List<TextRun> summary, string description, string footer = null) {
            this.target = target;
            this.title = title ?? string.Empty;
            this.buttons = buttons ?? EmptyButtons;
            this.footer = footer;
            this.summary = summary;
            this.description = description;
        }

        /// <summary>
        /// Resets buttons to the shared empty list rather than null, which keeps IsOpen and the
        /// layout loops safe to run.
        /// </summary>
        public void Hide() {
            target = null;
            buttons = EmptyButtons;
            title = null;
            footer = null;
            summary = null;
            description = null;
        }

        /// <summary>
        /// Middle entries are fixed-height labels, Right entries are cards whose height depends on
        /// their content, and every other Owner gets the standard button height.
        /// </summary>
        private int GetButtonHeight(ToolbarButton btn) {
            switch (btn.Owner) {
                case Option.Middle:
                    return LabelHeight;
                case Option.Right:
                    return GetCardHeight(btn);
                default:
                    return ButtonHeight;
            }
        }

        /// <summary>
        /// A card only grows when it has both a Tooltip and at least one Line. The extra height is
        /// one 0.62-scaled line plus 2 pixels. For example, with LineSpacing 30 it becomes 50 + 18
        /// + 2 = 70.
        /// </summary>
        private int GetCardHeight(ToolbarButton layout) {
            return string.IsNullOrEmpty(layout.Tooltip) || layout.Lines == null || layout.Lines.Count <= 0
                           ? CardHeight
                           : CardHeight + (int)(font.LineSpacing * 0.62f) + 2;
        }

        private bool HasSummary {
            get {
                return summary != null && summary.Count > 0;
            }
        }

        /// <summary>
        /// Height of the summary strip, at least 18 pixels to fit the icons, plus 4. With
        /// LineSpacing 30: 30 × 0.8 = 24, Max(18, 24) = 24, giving 28. It returns 0 when there is
        /// no summary.
        /// </summary>
        private int GetSummaryHeight() {
            if (!HasSummary) {
                return 0;
            }

            float num = font.LineSpacing * 0.8f;
            return (int)Math.Max(18f, num) + 4;
        }

        /// <summary>
        /// Height between the title and the first entry, from the summary strip and the wrapped
        /// description lines. It adds a 2-pixel gap when both are present and 6 pixels of trailing
        /// space when either is. Example: summary 28, three lines at 30 × 0.56 = 16.8 gives
        /// (int)50.4 = 50, so the total is 28 + 50 + 2 + 6 = 86.
        /// </summary>
        private int GetHeaderHeight(int num) {
            int num2 = 0;
            int num3 = GetSummaryHeight();
            if (num3 > 0) {
                num2 += num3;
            }

            if (!string.IsNullOrEmpty(description)) {
                List<string> list = GetWrappedDescription(num, 0.56f);
                float num4 = font.LineSpacing * 0.56f;
                num2 += (int)(list.Count * num4);
                if (num3 > 0) {
                    num2 += 2;
                }
            }

            if (num2 > 0) {
                num2 += 6;
            }

            return num2;
        }

        /// <summary>
        /// Re-wraps only when the width, the scale or the description text differs by ordinal
        /// comparison. It returns the same list instance each time, and that list is overwritten on
        /// the next re-wrap, so callers must not keep it across calls.
        /// </summary>
        private List<string> GetWrappedDescription(int w, float j) {
            if (wrapCached && wrappedWidth == w && wrappedScale.Equals(j) && string.Equals(wrappedText, description, StringComparison.Ordinal)) {
                return wrappedLines;
            }

            WrapText(wrappedLines, description, w, j);
            wrappedText = description;
            wrappedWidth = w;
            wrappedScale = j;
            wrapCached = true;
            return wrappedLines;
        }

        /// <summary>
        /// Greedy word wrap. Each newline-separated paragraph is trimmed, blank paragraphs are
        /// dropped, and words are added to the current line until the scaled measured width would
        /// exceed maxWidth.
        /// </summary>
        private void WrapText(List<string> result, string text, int maxWidth, float scale) {
            result.Clear();
            if (string.IsNullOrEmpty(text)) {
                return;
            }

            StringBuilder stringBuilder = wrapBuilder;

            string[] array = text.Split('\n');
            foreach (string text2 in array) {
                string text3 = text2.Trim();
                if (text3.Length == 0) {
                    continue;
                }

                stringBuilder.Clear();
                string[] array2 = text3.Split(' ');
                foreach (string text4 in array2) {
                    // Length before this word is added, kept so the line can be rolled back if the
                    // word does not fit.
                    int length = stringBuilder.Length;
                    if (length > 0) {
                        stringBuilder.Append(' ');
                    }

                    stringBuilder.Append(text4);
                    // The length > 0 check means the first word of a line is never moved, so a
                    // single word wider than maxWidth stays whole on its own line.
                    if (length > 0 && font.MeasureString(stringBuilder).X * scale > maxWidth) {
                        // Truncating to the saved length removes both the joining space and the
                        // word, and the word then starts the next line.
                        stringBuilder.Length = length;
                        result.Add(stringBuilder.ToString());
                        stringBuilder.Clear();
                        stringBuilder.Append(text4);
                    }
                }

                if (stringBuilder.Length > 0) {
                    result.Add(stringBuilder.ToString());
                }
            }
        }

        /// <summary>
        /// Computes the panel size from its content, places it above the building or falls back to
        /// a bottom-center position, clamps it inside the viewport and then assigns each entry's
        /// Bounds.
        /// </summary>
        private void UpdateLayout() {
            if (!IsOpen) {
                return;
            }

            var viewport = GameSession.GetScreenViewport();
            int num = 0;
            // Sums the entry heights with an 8-pixel gap between neighbours, none after the last.
            // Two standard buttons give 42 + 8 + 42 = 92.
            for (int i = 0; i < buttons.Count; i++) {
                num += GetButtonHeight(buttons[i]);
                if (i < buttons.Count - 1) {
                    num += 8;
                }
            }

            int num2 = 306;
            int num3 = GetHeaderHeight(num2);
            // The footer height is its scaled measured height plus 8, or 0 when there is no
            // footer.
            int num4 = !string.IsNullOrEmpty(footer) ? (int)(font.MeasureString(footer).Y * 0.62f) + 8 : 0;
            // The total height is top padding, title, a 4-pixel gap, header, entries, footer and
            // bottom padding. Two buttons and no header or footer give 12 + 28 + 4 + 92 + 12 =
            // 148.
            int num5 = 12 + 28 + 4 + num3 + num + num4 + 12;
            int num8;
            int num9;
            if (TryGetAnchor(out Vector2 screenPosition, out float num6)) {
                // The vertical offset above the anchor, 132 in isometric mode or 160 otherwise,
                // scales with camera zoom so the panel clears the building at any zoom. The panel
                // is centered horizontally on the anchor and its bottom edge sits at that offset.
                float num7 = (IsoGrid.IsometricEnabled ? 132f : 160f) * num6;
                num8 = (int)(screenPosition.X - 165f);
                num9 = (int)(screenPosition.Y - num7 - (float)num5);
            } else {
                // With no anchor, the panel is centered horizontally and placed 28 pixels above
                // the bottom of the viewport.
                num8 = (viewport.Width - 330) / 2;
                num9 = viewport.Height - num5 - 28;
            }

            // These clamps keep an 8-pixel margin on every side. When the panel is larger than the
            // viewport, Max(8, …) keeps the left or top margin and lets the far edge overflow.
            if (num8 < 8) {
                num8 = 8;
            }

            if (num8 + 330 > viewport.Width - 8) {
                num8 = Math.Max(8, viewport.Width - 330 - 8);
            }

            if (num9 < 8) {
                num9 = 8;
            }

            if (num9 + num5 > viewport.Height - 8) {
                num9 = Math.Max(8, viewport.Height - num5 - 8);
            }

            bounds = new Rectangle(num8, num9, 330, num5);

            // Entries are stacked below the title and header at the padded left edge, each 306
            // wide.
            int num10 = bounds.X + 12;
            int num11 = num2;
            int num12 = bounds.Y + 12 + 28 + 4 + num3;
            foreach (ToolbarButton item in buttons) {
                int num13 = GetButtonHeight(item);
                item.Bounds = new Rectangle(num10, num12, num11, num13);
                num12 += num13 + 8;
            }
        }

        /// <summary>
        /// Finds where the building appears on screen. It takes the building's Position plus half a
        /// tile in each axis, passes that through IsoGrid.WorldToScreen and the camera transform,
        /// then divides by the UI scale to match the panel's coordinates. It returns false, with
        /// zoom left at 1, when there is no target, session camera or grid.
        /// </summary>
        private bool TryGetAnchor(out Vector2 anchor, out float zoom) {
            anchor = Vector2.Zero;
            zoom = 1f;
            Building building = target;
            GameCamera camera = GameSession.GetInstance()?.Camera2;
            TileMap map = GameSession.GetInstance()?.Grid;
            if (building == null || camera == null || map == null) {
                return false;
            }

            zoom = camera.Zoom;
            float num = map.GetTileSize();
            Vector2 worldPosition = building.Position + new Vector2(num / 2f, num / 2f);
            Vector2 screenPoint = IsoGrid.WorldToScreen(worldPosition.X, worldPosition.Y);
            anchor = camera.WorldToScreen(screenPoint) / GameSession.GetUiScale();
            return true;
        }

        /// <summary>
        /// Lays the panel out again first so the hit test matches where it would be drawn this
        /// frame.
        /// </summary>
        public bool Contains2(Point point) {
            if (!IsOpen) {
                return false;
            }

            UpdateLayout();
            return bounds.Contains(point);
        }

        /// <summary>
        /// Returns true for any point inside the panel, even if no entry is hit, so the caller can
        /// treat the click as handled. At most one callback runs: the first clickable entry whose
        /// Bounds contains the point.
        /// </summary>
        public bool TryClick(Point point) {
            if (!IsOpen) {
                return false;
            }

            UpdateLayout();
            if (!bounds.Contains(point)) {
                return false;
            }

            foreach (ToolbarButton item in buttons) {
                if (item.IsClickable && item.Bounds.Contains(point)) {
                    item.Callback();
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Draws a faint glow inflated by 6, a border inflated by 2 and then the background. Each
        /// later draw covers the middle of the one before, so only their outer rings remain
        /// visible.
        /// </summary>
        public void Draw(SpriteBatch batch) {
            if (!IsOpen) {
                return;
            }

            UpdateLayout();

            Rectangle destinationRectangle = bounds;
            destinationRectangle.Inflate(6, 6);
            batch.Draw(pixel, destinationRectangle, glowColor * 0.18f);

            Rectangle destinationRectangle2 = bounds;
            destinationRectangle2.Inflate(2, 2);
            batch.Draw(pixel, destinationRectangle2, borderColor * 0.85f);
            batch.Draw(pixel, bounds, backgroundColor * 0.97f);

            // Each text block is drawn twice: first a dark copy offset by one pixel as a shadow,
            // then the colored text on top.
            if (!string.IsNullOrEmpty(title)) {
                const float scale = 0.7f;
                Vector2 vector = font.MeasureString(title) * scale;
                Vector2 screenPosition =
                    new Vector2(bounds.X + (bounds.Width - vector.X) / 2f, bounds.Y + 8);
                batch.DrawString(font, title, screenPosition + new Vector2(1f, 1f), Color.Black * 0.7f, 0f,
                                 Vector2.Zero, scale, SpriteEffects.None, 0f);
                batch.DrawString(font, title, screenPosition, goldColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }

            DrawSummary(batch);

            // The mouse position comes from ScaledMouse so that hover tests use the same
            // coordinates as the entry Bounds.
            Point currentMousePosition = ScaledMouse.GetScaledState().Position;
            foreach (ToolbarButton item in buttons) {
                switch (item.Owner) {
                    case Option.Middle:
                        DrawLabel(batch, item);
                        break;
                    case Option.Right:
                        DrawCard(batch, item);
                        break;
                    default:
                        DrawButton(batch, item, currentMousePosition);
                        break;
                }
            }

            // The footer is centered horizontally with its bottom 12 pixels above the panel's
            // bottom edge, inside the space UpdateLayout reserved for it.
            if (!string.IsNullOrEmpty(footer)) {
                const float scale2 = 0.62f;
                Vector2 vector2 = font.MeasureString(footer) * scale2;
                Vector2 screenPosition2 =
                    new Vector2(bounds.X + (bounds.Width - vector2.X) / 2f, bounds.Bottom - 12 - vector2.Y);
                batch.DrawString(font, footer, screenPosition2 + new Vector2(1f, 1f), Color.Black * 0.6f, 0f,
                                 Vector2.Zero, scale2, SpriteEffects.None, 0f);
                batch.DrawString(font, footer, screenPosition2, Color.LightGray, 0f, Vector2.Zero, scale2,
                                 SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Draws the header area starting at the same vertical offset UpdateLayout uses, 12 + 28 +
        /// 4 below the panel top, so it fills the space reserved by GetHeaderHeight.
        /// </summary>
        private void DrawSummary(SpriteBatch batch) {
            bool flag = HasSummary;
            bool flag2 = !string.IsNullOrEmpty(description);
            if (!flag && !flag2) {
                return;
            }

            int maxWidth = 306;
            float num = bounds.X + 12;
            float num2 = bounds.Y + 12 + 28 + 4;
            if (flag) {
                int num3 = GetSummaryHeight();
                var rect = new Rectangle((int)num - 2, (int)num2 - 1, maxWidth + 4, num3);
                batch.Draw(pixel, rect, borderColor * 0.25f);
                float num4 = num;
                float num5 = font.LineSpacing * 0.8f;
                // Runs are placed left to right on the strip's vertical center line and are not
                // wrapped. An 18-pixel icon is centered with the -9 offset and moves the cursor by
                // 21, and each text advances it by its scaled width plus 10.
                float num6 = num2 + num3 / 2f;

                foreach (TextRun item in summary) {
                    if (string.IsNullOrEmpty(item.Text)) {
                        continue;
                    }

                    if (item.Icon != null) {
                        var rect2 = new Rectangle((int)num4, (int)(num6 - 9f), SummaryIconSize, SummaryIconSize);
                        batch.Draw(item.Icon, rect2, item.Tint);
                        num4 += 21f;
                    }

                    Vector2 vector = font.MeasureString(item.Text) * 0.8f;
                    Vector2 screenPosition = new Vector2(num4, num6 - num5 / 2f);
                    batch.DrawString(font, item.Text, screenPosition + new Vector2(1f, 1f), Color.Black * 0.6f, 0f,
                                     Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                    batch.DrawString(font, item.Text, screenPosition, item.Tint, 0f, Vector2.Zero, 0.8f,
                                     SpriteEffects.None, 0f);
                    num4 += vector.X + 10f;
                }

                // The extra 2 pixels match the gap GetHeaderHeight adds when a summary and a
                // description are both present.
                num2 += num3 + 2;
            }

            if (flag2) {
                // Uses the same width and scale as GetHeaderHeight, so this call hits the cached
                // wrap made during layout.
                List<string> list = GetWrappedDescription(maxWidth, 0.56f);
                float num7 = font.LineSpacing * 0.56f;
                for (int i = 0; i < list.Count; i++) {
                    string text = list[i];
                    Vector2 screenPosition2 = new Vector2(num, num2);
                    batch.DrawString(font, text, screenPosition2 + new Vector2(1f, 1f), Color.Black * 0.55f, 0f,
                                     Vector2.Zero, 0.56f, SpriteEffects.None, 0f);
                    batch.DrawString(font, text, screenPosition2, new Color(170, 170, 190), 0f, Vector2.Zero, 0.56f,
                                     SpriteEffects.None, 0f);
                    num2 += num7;
                }
            }
        }

        /// <summary>
        /// An entry is hovered when it is clickable and under the mouse. The border is gold when
        /// IsVisible is set, otherwise the item's Background when hovered, otherwise the panel
        /// border color. The fill checks IsSelected first, then IsVisible, then hover.
        /// </summary>
        private void DrawButton(SpriteBatch batch, ToolbarButton item, Point currentMousePosition) {
            Rectangle rectangle = item.Bounds;
            bool flag = item.IsClickable && rectangle.Contains(currentMousePosition);
            Color c = item.Background;

            var destinationRectangle = rectangle;
            destinationRectangle.Inflate(2, 2);
            var color = !item.IsVisible ? (flag ? c : borderColor) : goldColor;
            batch.Draw(pixel, destinationRectangle, color * 0.8f);
            batch.Draw(pixel, rectangle,
                                item.IsSelected
                                    ? new Color(45, 45, 45)
                                    : item.IsVisible
                                        ? new Color(28, 60, 32)
                                        : flag
                                            ? new Color(42, 36, 66)
                                            : backgroundColor);

            const float scale = 0.74f;
            Vector2 vector = font.MeasureString(item.Name) * scale;
            Vector2 screenPosition = new Vector2(rectangle.X + 10f, rectangle.Y + (rectangle.Height - vector.Y) / 2f);
            Color color2 = item.IsSelected ? Color.Gray : flag ? c : Color.White;
            batch.DrawString(font, item.Name, screenPosition + new Vector2(1f, 1f), Color.Black * 0.6f, 0f,
                                   Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.DrawString(font, item.Name, screenPosition, color2, 0f, Vector2.Zero, scale,
                                   SpriteEffects.None, 0f);

            // Caption wins over the Id. Without a Caption, a positive Id is shown followed by the
            // cost suffix, for example Id 25 gives "25" plus the suffix. An Id of 0 or less shows
            // nothing.
            string text = item.Caption ?? (item.Id > 0 ? $"{item.Id}{StringTable.GetCostSuffix()}" : null);
            if (!string.IsNullOrEmpty(text)) {
                const float scale2 = 0.72f;
                Vector2 vector2 = font.MeasureString(text) * scale2;
                Vector2 screenPosition2 =
                    new Vector2(rectangle.Right - vector2.X - 10f, rectangle.Y + (rectangle.Height - vector2.Y) / 2f);
                batch.DrawString(font, text, screenPosition2, item.IsSelected ? Color.Gray : goldColor, 0f, Vector2.Zero,
                                       scale2, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Labels are static, centered text with no hover state. A Background of exactly White is
        /// drawn as LightGray.
        /// </summary>
        private void DrawLabel(SpriteBatch batch, ToolbarButton item) {
            Rectangle rectangle = item.Bounds;

            var destinationRectangle = rectangle;
            destinationRectangle.Inflate(2, 2);
            batch.Draw(pixel, destinationRectangle, borderColor * 0.6f);
            batch.Draw(pixel, rectangle, new Color(35, 30, 50) * 0.9f);

            const float scale = 0.72f;
            Vector2 vector = font.MeasureString(item.Name) * scale;
            Vector2 screenPosition = new Vector2(rectangle.X + (rectangle.Width - vector.X) / 2f,
                                                      rectangle.Y + (rectangle.Height - vector.Y) / 2f);
            // Only an exact White match is replaced; any other Background is used unchanged as the
            // text color.
            Color color = item.Background == Color.White ? Color.LightGray : item.Background;
            batch.DrawString(font, item.Name, screenPosition + new Vector2(1f, 1f), Color.Black * 0.6f, 0f,
                                   Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.DrawString(font, item.Name, screenPosition, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Cards have a 3-pixel accent stripe on the left in HoverColor. An optional square icon
        /// has a side of height minus 12 (38 for a 50-pixel card), and when present the text starts
        /// 8 pixels to its right instead of at the 12-pixel indent.
        /// </summary>
        private void DrawCard(SpriteBatch batch, ToolbarButton item) {
            Rectangle rectangle = item.Bounds;

            var destinationRectangle = rectangle;
            destinationRectangle.Inflate(2, 2);
            batch.Draw(pixel, destinationRectangle, item.HoverColor * 0.55f);
            batch.Draw(pixel, rectangle, backgroundColor * 0.95f);
            batch.Draw(pixel, new Rectangle(rectangle.X, rectangle.Y, 3, rectangle.Height), item.HoverColor);

            int num = rectangle.Height - 12;
            int num2 = rectangle.X + 12;
            if (item.Icon != null) {
                var destinationRectangle2 = new Rectangle(rectangle.X + 8,
                                                                     rectangle.Y + (rectangle.Height - num) / 2, num,
                                                                     num);
                batch.Draw(item.Icon, destinationRectangle2, Color.White);
                num2 = destinationRectangle2.Right + 8;
            }

            bool flag = !string.IsNullOrEmpty(item.Tooltip);
            bool flag2 = item.Lines != null && item.Lines.Count > 0;
            // When the card has a Tooltip or Lines, the name is pinned 6 pixels from the top to
            // leave room beneath it. Otherwise it is centered vertically.
            bool flag3 = flag | flag2;

            const float scale = 0.72f;
            Vector2 vector = font.MeasureString(item.Name) * scale;
            float num3 = flag3 ? rectangle.Y + 6 : rectangle.Y + (rectangle.Height - vector.Y) / 2f;
            batch.DrawString(font, item.Name,
                                   new Vector2(num2 + 1, num3 + 1f), Color.Black * 0.6f, 0f, Vector2.Zero,
                                   scale, SpriteEffects.None, 0f);
            batch.DrawString(font, item.Name, new Vector2(num2, num3), item.HoverColor,
                                   0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

            const float scale2 = 0.62f;
            float num4 = font.LineSpacing * scale2;
            float num5 = num3 + vector.Y + 2f;
            // The Tooltip line goes directly under the name in the item's BorderColor, and the
            // Line runs start one scaled line plus 1 pixel below it.
            if (flag) {
                batch.DrawString(font, item.Tooltip,
                                       new Vector2(num2 + 1, num5 + 1f), Color.Black * 0.6f, 0f, Vector2.Zero,
                                       scale2, SpriteEffects.None, 0f);
                batch.DrawString(font, item.Tooltip, new Vector2(num2, num5), item.BorderColor,
                                       0f, Vector2.Zero, scale2, SpriteEffects.None, 0f);
                num5 += num4 + 1f;
            }

            if (!flag2) {
                return;
            }

            float num6 = num2;
            // Line runs sit on a single row, each advancing by its scaled width plus 7. Empty
            // texts are skipped.
            foreach (TextRun i in item.Lines) {
                if (string.IsNullOrEmpty(i.Text)) {
                    continue;
                }

                Vector2 vector2 = font.MeasureString(i.Text) * scale2;
                batch.DrawString(font, i.Text, new Vector2(num6 + 1f, num5 + 1f),
                                       Color.Black * 0.6f, 0f, Vector2.Zero, scale2, SpriteEffects.None, 0f);
                batch.DrawString(font, i.Text, new Vector2(num6, num5), i.Tint, 0f,
                                       Vector2.Zero, scale2, SpriteEffects.None, 0f);
                num6 += vector2.X + 7f;
            }
        }
    }
}
