/*
 * Text and shape helpers for the tooltip renderer: rarity colour lookups, word wrapping for plain
 * and marked-up text, and small routines that draw separators, underlines, bullets and label boxes
 * with the shared PixelTexture and font. The drawing helpers receive small structs by ref that
 * carry the batch, row position, tint and horizontal cursor. DrawLabelPanel writes the cursor's
 * new X back, so consecutive calls place their boxes side by side. Two placement classes compute a
 * tooltip's top-left corner from its size, and ChangeTracker reports when a key has changed
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using App.Strings;
using EvvaBex;
using EvvaBex.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud
{
    internal partial class TooltipRenderer
    {
        // Remembers the last key it was given and reports whether a new key differs from it.
        private class ChangeTracker
        {
            private long trackedId;
            private long trackedX;
            private long trackedY;
            /// <summary>
            /// Without this flag, a first call with the key (0, 0, 0) would equal the default
            /// fields and would not be reported as a change.
            /// </summary>
            private bool hasValue;

            // Returns true when the key differs from the stored one (or nothing is stored yet),
            // and stores the new key in the same call.
            public bool Update(long id, long x = 0L, long y = 0L)
            {
                // The old key is copied before it is overwritten, so the comparison below uses the
                // previous values. For example, Update(5) then Update(5) returns true and then
                // false, and a following Update(5, 1) returns true.
                long previousId = trackedId;
                long previousX = trackedX;
                long previousY = trackedY;
                trackedId = id;
                trackedX = x;
                trackedY = y;
                bool result = !hasValue || previousId != id || previousX != x || previousY != y;
                hasValue = true;
                return result;
            }

            public string label = StringTable.t();
        }

        private enum MotionKind
        {
            Primary = 0,
            Secondary = 1,
            Tertiary = 2,
            Quaternary = 3
        }

        // Draws a horizontal divider; with a label, the label sits centred between two shorter lines.
        private void DrawSeparator(SpriteBatch batch, Vector2 position, int width, Color color, string label = null)
        {
            if (!string.IsNullOrEmpty(label))
            {
                // The label is measured and drawn at the same 0.65 scale, so the line gaps match
                // the text that is drawn.
                float labelScale = 0.65f;
                Vector2 labelSize = font.MeasureString(label) * labelScale;
                // Each side line gets half of what remains after the label and an 8-pixel gap on
                // each side. For example, width 200 and a label 40 wide give (200 - 40 - 16) / 2 =
                // 72.
                int lineWidth = (width - (int)labelSize.X - 16) / 2;
                batch.Draw(PixelTexture, new Rectangle((int)position.X, (int)position.Y + 5, lineWidth, 1), color * 0.4f);
                Vector2 labelPosition = new Vector2(position.X + (float)lineWidth + 8f, position.Y);
                // The label is drawn twice: first a black copy at 40% alpha, offset by one pixel
                // as a shadow, then the tinted text on top.
                batch.DrawString(font, label, labelPosition + new Vector2(1f, 1f), Color.Black * 0.4f, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
                batch.DrawString(font, label, labelPosition, color * 0.8f, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
                // The right line starts after the left line, the label and both gaps (72 + 40 + 16
                // = 128 in the example above), so it ends at x + 200.
                batch.Draw(PixelTexture, new Rectangle((int)position.X + lineWidth + (int)labelSize.X + 16, (int)position.Y + 5, lineWidth, 1), color * 0.4f);
            }
            else
            {
                // Without a label, a single full-width line is drawn at position.Y with no 5-pixel
                // offset and is fainter, at 30% alpha.
                batch.Draw(PixelTexture, new Rectangle((int)position.X, (int)position.Y, width, 1), color * 0.3f);
            }
        }

        // Frame colour of a tooltip for the given rarity.
        private Color GetRarityColor(rarity itemRarity)
        {
            // Any rarity not listed falls back to white, the same as COMMON.
            switch (itemRarity)
            {
                case rarity.COMMON:
                    return Color.White;
                case rarity.RARE:
                    return new Color(30, 144, 255);
                case rarity.MYTHIC:
                    return new Color(186, 85, 211);
                case rarity.LEGENDARY:
                    return new Color(255, 165, 0);
                case rarity.GODLY:
                    return new Color(220, 20, 60);
                case rarity.CURSED:
                    return Color.DarkOrchid;
                default:
                    return Color.White;
            }
        }

        // Background fill of a tooltip for the given rarity: dark versions of the frame colours,
        // so text drawn on top stays legible.
        private Color GetRarityBackground(rarity itemRarity)
        {
            switch (itemRarity)
            {
                case rarity.COMMON:
                    return new Color(60, 60, 70);
                case rarity.RARE:
                    return new Color(20, 40, 80);
                case rarity.MYTHIC:
                    return new Color(50, 20, 70);
                case rarity.LEGENDARY:
                    return new Color(70, 40, 15);
                case rarity.GODLY:
                    return new Color(70, 15, 25);
                case rarity.CURSED:
                    return new Color(45, 12, 60);
                default:
                    // The fallback fill (30, 30, 40) differs from COMMON's fill, so an unlisted
                    // rarity gets a darker background than a common one.
                    return new Color(30, 30, 40);
            }
        }

        /// <summary>
        /// Returns true if any segment on the line is flagged as highlighted. An empty line returns
        /// false.
        /// </summary>
        private static bool HasHighlightedSegment(List<ValueTuple<string, bool>> line)
        {
            foreach (ValueTuple<string, bool> segment in line)
            {
                if (segment.Item2)
                {
                    return true;
                }
            }
            return false;
        }

        // Wraps text into lines of segments. Words are separated by spaces; inside a word, '|' toggles
        // between plain and highlighted segments, and highlighted segments are measured at highlightScale.
        private List<List<ValueTuple<string, bool>>> WrapRichText(string text, float maxWidth, float scale, float highlightScale)
        {
            // Null or empty text returns an empty list rather than one empty line.
            List<List<ValueTuple<string, bool>>> lines = new List<List<ValueTuple<string, bool>>>();
            if (string.IsNullOrEmpty(text))
            {
                return lines;
            }
            List<ValueTuple<string, bool>> currentLine = new List<ValueTuple<string, bool>>();
            float lineWidth = 0f;
            // The separator from StringTable.DL() is measured once at the base scale. Its width is
            // counted between words, and the same string is added as a plain segment between them.
            float spaceWidth = font.MeasureString(StringTable.DL()).X * scale;
            // Empty entries are kept by the split and then skipped, so runs of spaces collapse to
            // a single separator.
            foreach (string word in text.Split(' ', StringSplitOptions.None))
            {
                if (word.Length == 0)
                {
                    continue;
                }
                // Segments at odd indexes are highlighted: "a|b|c" gives a plain, b highlighted
                // and c plain, and "|x" highlights x because segment 0 is empty. Each word is
                // split on its own, so highlighting never carries over into the next word.
                string[] segments = word.Split('|', StringSplitOptions.None);
                float wordWidth = 0f;
                for (int i = 0; i < segments.Length; i++)
                {
                    if (segments[i].Length > 0)
                    {
                        // A highlighted segment 10 wide at scale 1 with highlightScale 1.2 counts
                        // as 12.
                        wordWidth += font.MeasureString(segments[i]).X * scale * ((i & 1) == 1 ? highlightScale : 1f);
                    }
                }
                // A line is broken only when it already holds something, so a word wider than
                // maxWidth is placed alone on its own line without being split.
                if (currentLine.Count > 0 && lineWidth + spaceWidth + wordWidth > maxWidth)
                {
                    lines.Add(currentLine);
                    currentLine = new List<ValueTuple<string, bool>>();
                    lineWidth = 0f;
                }
                // The separator goes only between words, so no line starts with it.
                if (currentLine.Count > 0)
                {
                    currentLine.Add(new ValueTuple<string, bool>(StringTable.DL(), false));
                    lineWidth += spaceWidth;
                }
                for (int j = 0; j < segments.Length; j++)
                {
                    if (segments[j].Length > 0)
                    {
                        currentLine.Add(new ValueTuple<string, bool>(segments[j], (j & 1) == 1));
                    }
                }
                lineWidth += wordWidth;
            }
            if (currentLine.Count > 0)
            {
                lines.Add(currentLine);
            }
            return lines;
        }

        /// <summary>
        /// Returns a new list on each call; call WrapInto directly to reuse an existing list.
        /// </summary>
        private List<string> WrapPlainText(string text, float maxWidth, SpriteFont spriteFont, float scale)
        {
            List<string> lines = new List<string>();
            WrapInto(lines, text, maxWidth, spriteFont, scale);
            return lines;
        }

        // Word-wraps text into the given list, reusing the shared builder to avoid garbage.
        private void WrapInto(List<string> lines, string text, float maxWidth, SpriteFont spriteFont, float scale)
        {
            // The target list is cleared first, so on return it holds only the lines of this text.
            lines.Clear();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // The builder is the shared measureBuffer field. It is cleared both before and after
            // use, so it is left empty for the next caller.
            StringBuilder builder = measureBuffer;
            builder.Clear();
            int start = 0;
            // The loop stops once no space is left. A trailing space produces one final empty
            // word, which leaves a space at the end of the last line.
            while (start <= text.Length)
            {
                int space = text.IndexOf(' ', start);
                int end = space < 0 ? text.Length : space;
                int wordStart = start;
                int wordLength = end - start;
                start = end + 1;
                int previousLength = builder.Length;
                if (previousLength != 0)
                {
                    builder.Append(' ');
                }
                builder.Append(text, wordStart, wordLength);
                // The whole candidate line is measured. If it is too wide and already held text,
                // it is cut back to its previous length, emitted, and restarted with the current
                // word. For example, with maxWidth 50, two words 30 wide and a space 5 wide, "aa
                // bb" measures 65, so "aa" is emitted and "bb" starts the next line.
                if (spriteFont.MeasureString(builder).X * scale > maxWidth && previousLength != 0)
                {
                    builder.Length = previousLength;
                    lines.Add(builder.ToString());
                    builder.Clear();
                    builder.Append(text, wordStart, wordLength);
                }
                if (space < 0)
                {
                    break;
                }
            }
            // The last line is added here, because the loop adds a line only when a word
            // overflows.
            if (builder.Length != 0)
            {
                lines.Add(builder.ToString());
            }
            builder.Clear();
        }

        private void DrawUnderline(int x, ref DrawContext context, ref UnderlineStyle style)
        {
            // A zero or negative width draws nothing.
            if (style.Width > 0)
            {
                // The black shadow sits one pixel below the tinted line, at Y + 7 and Y + 6.
                context.Batch.Draw(PixelTexture, new Rectangle(x, context.Y + 7, style.Width, 1), Color.Black * 0.5f);
                context.Batch.Draw(PixelTexture, new Rectangle(x, context.Y + 6, style.Width, 1), context.Tint * 0.55f);
            }
        }

        private void DrawBullet(float x, ref DrawContext context, ref UnderlineStyle style)
        {
            Vector2 position = new Vector2(x, (float)context.Y + 6.5f);
            // Two squares, each rotated 45 degrees about the same origin, form the bullet: an
            // outer one scaled by 8 in the context tint at 35%, and an inner one scaled by 4 in
            // the style's tint, half the size of the outer.
            context.Batch.Draw(PixelTexture, position, null, context.Tint * 0.35f, (float)Math.PI / 4f, new Vector2(0.5f, 0.5f), new Vector2(8f), SpriteEffects.None, 0f);
            context.Batch.Draw(PixelTexture, position, null, style.Tint, (float)Math.PI / 4f, new Vector2(0.5f, 0.5f), new Vector2(4f), SpriteEffects.None, 0f);
        }

        // Grows the extent to fit the texture's size.
        private static void ExpandExtent(Texture2D texture, ref Extent extent)
        {
            // A null texture leaves the extent unchanged. Each dimension only grows and never
            // shrinks.
            if (texture != null)
            {
                extent.Width = Math.Max(extent.Width, (float)texture.Width);
                extent.Height = Math.Max(extent.Height, (float)texture.Height);
            }
        }

        // Draws a small tinted box with the text inside and advances the cursor past it.
        private void DrawLabelPanel(string text, Color color, ref PanelState panel, ref TextCursor cursor)
        {
            Vector2 textSize = font.MeasureString(text) * cursor.Scale;
            // The box is 12 pixels wider than the text, 6 on each side, and is inset 2 pixels from
            // the panel's top and bottom. For example, text 40 wide with Top 100 and Height 24
            // gives the box (x, 102, 52, 20).
            Rectangle rectangle = new Rectangle((int)cursor.X, panel.Top + 2, (int)textSize.X + 12, panel.Height - 4);
            Rectangle border = rectangle;
            // The border is drawn first, one pixel larger on every side, and the fill is drawn
            // over it, leaving a one-pixel outline at 35% of the panel alpha.
            border.Inflate(1, 1);
            panel.Batch.Draw(PixelTexture, border, color * (0.35f * panel.Alpha));
            panel.Batch.Draw(PixelTexture, rectangle, color * (0.12f * panel.Alpha));
            // The text is centred vertically using the font's LineSpacing at the cursor scale
            // rather than the measured text height.
            panel.Batch.DrawString(font, text, new Vector2((float)(rectangle.X + 6), (float)rectangle.Y + ((float)rectangle.Height - (float)font.LineSpacing * cursor.Scale) / 2f), color * (0.95f * panel.Alpha), 0f, Vector2.Zero, cursor.Scale, SpriteEffects.None, 0f);
            // The cursor moves to the box's right edge plus an 8-pixel gap, ready for the next
            // panel.
            cursor.X = rectangle.Right + 8;
        }

        [Serializable]
        private sealed class CharFilter
        {
            public static readonly CharFilter Instance;

            public static Comparison<(string EncodedToken, ElementType Type, string DisplayName)> SortComparison;

            public static Func<char, bool> CharFilter2;

            static CharFilter()
            {
                Instance = new CharFilter();
            }

            /// <summary>
            /// Sorts by the ElementType item first, then by an ordinal comparison of the first
            /// string. The third item is never compared.
            /// </summary>
            internal int Compare(ValueTuple<string, ElementType, string> first, ValueTuple<string, ElementType, string> second)
            {
                int result = first.Item2.CompareTo(second.Item2);
                if (result != 0) return result;
                return string.CompareOrdinal(first.Item1, second.Item1);
            }

            internal bool IsPrintable(char c)
            {
                // Accepts only ASCII characters from space to tilde, inclusive.
                return c >= ' ' && c <= '~';
            }
        }

        private sealed class FixedPlacement
        {
            public Vector2 Position;

            /// <summary>
            /// The size argument is ignored; the stored position is always returned.
            /// </summary>
            internal Vector2 GetPosition(Point size)
            {
                return Position;
            }
        }

        private sealed class RectangleOffset
        {
            public Rectangle Anchor;

            public float Progress;

            internal Vector2 ComputePosition(Point size)
            {
                // The tooltip is centred over the anchor and placed 10 pixels above it. If its top
                // would land above y = 10, it moves to 10 pixels below the anchor instead.
                float x = (float)Anchor.X + (float)(Anchor.Width - size.X) / 2f;
                float y = Anchor.Y - size.Y - 10;
                if (y < 10f)
                {
                    y = Anchor.Bottom + 10;
                }
                // Progress 0 shifts the tooltip 6 pixels down and Progress 1 shifts it by none.
                // For example, anchor (100, 50, 40, 20) with size (80, 60) gives x = 80 and y =
                // -20, which flips to 80 and becomes 83 at Progress 0.5.
                y += (1f - Progress) * 6f;
                return new Vector2(x, y);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct UnderlineStyle
        {
            /// <summary>
            /// The underline length in pixels. Zero or less suppresses the underline.
            /// </summary>
            public int Width;

            /// <summary>
            /// The colour of the inner diamond of the bullet. The underline uses the context tint
            /// instead.
            /// </summary>
            public Color Tint;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct PanelState
        {
            public TooltipRenderer Owner;

            public int Top;

            public int Height;

            public SpriteBatch Batch;

            /// <summary>
            /// Multiplies every alpha used by DrawLabelPanel, so 0 makes the whole panel invisible.
            /// </summary>
            public float Alpha;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct DrawContext
        {
            public SpriteBatch Batch;

            public TooltipRenderer Owner;

            /// <summary>
            /// Top of the current text row. The underline and the bullet are placed at fixed
            /// offsets from it.
            /// </summary>
            public int Y;

            public Color Tint;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct Extent
        {
            public float Width;

            public float Height;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct TextCursor
        {
            public float Scale;

            /// <summary>
            /// Horizontal draw position. DrawLabelPanel advances it after each box.
            /// </summary>
            public float X;
        }
    }
}
