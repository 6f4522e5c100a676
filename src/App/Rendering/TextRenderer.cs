using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;

namespace App.Rendering
{
    /// <summary>
    /// Shared SpriteFont caption primitives: centered text with an optional
    /// offset drop shadow (3px by default), and gently waving toast captions.
    /// </summary>
    public static class TextRenderer
    {
        /// <summary>One colored piece of a multi-colored run; empty text is skipped.</summary>
        public readonly struct TextSegment
        {
            /// <summary>
            /// Null or empty text gives the segment zero width, and it is not drawn.
            /// </summary>
            public readonly string Text;
            public readonly Color Tint;

            public TextSegment(string text, Color tint)
            {
                Text = text;
                Tint = tint;
            }
        }

        /// <summary>
        /// Draw <paramref name="text"/> centered at <paramref name="center"/>:
        /// an offset shadow behind when a shadow color is given, then the fill
        /// at exactly the supplied color.
        /// </summary>
        public static void DrawTextCentered(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 center, Color fillColor, float lineScale, float lineDip = 1.5f, Color? shadowColor = null, Vector2? shadowOffset = null)
        {
            // A null font or empty text draws nothing.
            if (font == null || string.IsNullOrEmpty(text)) return;
            float width = font.MeasureString(text).X;
            // Passes the unscaled width. The private overload applies the scale itself.
            DrawTextCentered(spriteBatch, font, text, width, center, fillColor, lineScale, lineDip, shadowColor, shadowOffset);
        }

        // Precomputed-width variant: callers that already measured the text
        // pass it in to skip a second MeasureString.
        private static void DrawTextCentered(SpriteBatch spriteBatch, SpriteFont font, string text, float width, Vector2 center, Color fillColor, float lineScale, float lineDip, Color? shadowColor, Vector2? shadowOffset)
        {
            // Only X is stretched by lineDip. The default 1.5 makes glyphs 1.5× wider than
            // tall-scale.
            Vector2 scale = new Vector2(lineScale * lineDip, lineScale);
            float drawWidth = width * scale.X;
            // Centering is horizontal only; center.Y is the top of the text. Example: width 100,
            // lineScale 2, lineDip 1.5 gives a drawWidth of 300 and a start 150 left of center.
            Vector2 start = new Vector2(center.X - drawWidth / 2f, center.Y);

            if (shadowColor.HasValue)
                spriteBatch.DrawString(font, text, start + (shadowOffset ?? new Vector2(3f, 3f)), shadowColor.Value, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, start, fillColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Multi-segment variant: each non-empty segment draws with its own fill
        /// color but every segment shares the same shadow layer. Runs
        /// are laid out left-to-right with no extra spacing — the caller folds
        /// separators like ": " into the surrounding segment.
        /// </summary>
        public static void DrawSegmentsCentered(SpriteBatch spriteBatch, SpriteFont font, IReadOnlyList<TextSegment> segments, Vector2 center, float lineScale, float lineDip = 1.5f, Color? shadowColor = null, Vector2? shadowOffset = null)
        {
            if (font == null || segments == null || segments.Count == 0) return;
            // The span aliases a shared static buffer. It stays valid only until the next
            // RentScratch call, so it must be consumed before another layout runs.
            Span<float> widths = RentScratch(segments.Count);
            float drawScale = lineScale * lineDip;
            for (int i = 0; i < segments.Count; i++)
                widths[i] = string.IsNullOrEmpty(segments[i].Text)
                    ? 0f
                    : font.MeasureString(segments[i].Text).X * drawScale;
            // Unlike the single-string path, these widths are already multiplied by
            // lineScale·lineDip.
            DrawSegmentsCentered(spriteBatch, font, segments, widths, center, lineScale, lineDip, shadowColor, shadowOffset);
        }

        // Shared-measurement variant of the multi-segment draw: widths is the
        // per-segment advance already scaled to draw width. Pass 1 draws the
        // offset shadow behind every segment; pass 2 the segment's own fill,
        // advancing head by widths[i] so the next segment picks up at the
        // visually-correct spot.
        private static void DrawSegmentsCentered(SpriteBatch spriteBatch, SpriteFont font, IReadOnlyList<TextSegment> segments, Span<float> widths, Vector2 center, float lineScale, float lineDip, Color? shadowColor, Vector2? shadowOffset)
        {
            Vector2 drawScale = new Vector2(lineScale * lineDip, lineScale);
            float totalWidth = 0f;
            for (int i = 0; i < segments.Count; i++)
            {
                if (string.IsNullOrEmpty(segments[i].Text)) continue;
                // The total matches the advances used below because empty segments contribute
                // nothing to either.
                totalWidth += widths[i];
            }
            Vector2 start = new Vector2(center.X - totalWidth / 2f, center.Y);

            // Pass 1: shadow behind every glyph.
            if (shadowColor != null)
            {
                Vector2 shadowOff = shadowOffset ?? new Vector2(3f, 3f);
                // The shadow pass walks its own copy of the start point, so the fill pass below
                // starts from the same left edge.
                Vector2 head = start;
                for (int i = 0; i < segments.Count; i++)
                {
                    TextSegment seg = segments[i];
                    if (string.IsNullOrEmpty(seg.Text)) continue;
                    spriteBatch.DrawString(font, seg.Text, head + shadowOff, shadowColor.Value, 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
                    head.X += widths[i];
                }
            }

            // Pass 2: foreground, exact colors.
            Vector2 h = start;
            for (int i = 0; i < segments.Count; i++)
            {
                TextSegment seg = segments[i];
                if (string.IsNullOrEmpty(seg.Text)) continue;
                spriteBatch.DrawString(font, seg.Text, h, seg.Tint, 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
                h.X += widths[i];
            }
        }

        // Grow-only scratch buffer shared by the segment layouts so the
        // per-frame pass doesn't heap-allocate a width array each time.
        private static float[] scratchWidths = new float[8];

        private static Span<float> RentScratch(int count)
        {
            // Grows to at least double the current length. From 8, a request for 20 gives 20 and a
            // request for 12 gives 16. The buffer never shrinks.
            if (scratchWidths.Length < count) scratchWidths = new float[Math.Max(count, scratchWidths.Length * 2)];
            return new Span<float>(scratchWidths, 0, count);
        }

        /// <summary>
        /// Draw a waving caption raised above <paramref name="anchor"/>, with an
        /// optional shadow. Returns the position the caption was drawn at.
        /// </summary>
        public static Vector2 DrawWavingText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 anchor, Color fillColor, float baseScale = 6f, float lineDip = 1.6f, Color? shadowColor = null, float lift = 20f)
        {
            // With nothing to draw, the anchor itself is returned.
            if (font == null || string.IsNullOrEmpty(text)) return anchor;

            (float scale, float yOffset) = JiggleForFrame(baseScale);

            Vector2 originalSize = font.MeasureString(text);
            float toastHeight = originalSize.Y * scale;
            // The caption is raised by its scaled height plus lift, then bobbed. Example: font
            // height 10 at scale 6 plus lift 20 puts the top 80 above the anchor, ±6.
            Vector2 pos = new Vector2(anchor.X, anchor.Y - toastHeight - lift + yOffset);

            // Single-string toast: pass originalSize so the draw
            // doesn't re-measure the string we just measured above.
            DrawTextCentered(spriteBatch, font, text, originalSize.X, pos, fillColor, scale, lineDip, shadowColor, null);
            return pos;
        }

        /// <summary>
        /// Segment version of DrawWavingText. Uses the tallest segment's height for the lift and
        /// returns the draw position, or the anchor when there is nothing to draw.
        /// </summary>
        public static Vector2 DrawWavingSegments(SpriteBatch spriteBatch, SpriteFont font, IReadOnlyList<TextSegment> segments, Vector2 anchor, float baseScale = 6f, float lineDip = 1.6f, Color? shadowColor = null, float lift = 20f)
        {
            if (font == null || segments == null || segments.Count == 0) return anchor;

            (float scale, float yOffset) = JiggleForFrame(baseScale);

            // Track per-segment advances so the draw can avoid a
            // second MeasureString pass on the same runs below.
            Span<float> widths = RentScratch(segments.Count);
            float drawScale = scale * lineDip;
            float totalWidth = 0f;
            float maxHeight = 0f;
            for (int i = 0; i < segments.Count; i++)
            {
                if (string.IsNullOrEmpty(segments[i].Text))
                {
                    widths[i] = 0f;
                    continue;
                }
                Vector2 m = font.MeasureString(segments[i].Text);
                // Stored pre-scaled by scale·lineDip, because the private segment draw expects
                // draw-space advances.
                widths[i] = m.X * drawScale;
                totalWidth += widths[i];
                float segmentHeight = m.Y;
                if (segmentHeight > maxHeight) maxHeight = segmentHeight;
            }
            // Height is scaled by scale only, since lineDip stretches X alone.
            float toastHeight = maxHeight * scale;
            Vector2 pos = new Vector2(anchor.X, anchor.Y - toastHeight - lift + yOffset);

            // Uses the same scale from JiggleForFrame as the widths were measured with, so the
            // centering matches what is drawn.
            DrawSegmentsCentered(spriteBatch, font, segments, widths, pos, scale, lineDip, shadowColor, null);
            return pos;
        }

        // Subtle "alive" jiggle for toasts: a scale pulse (breath) composed with a
        // small sine-wave y offset, keyed off the world clock so the motion is
        // deterministic and low-frequency. Callers add the returned offset to the
        // toast top.
        private static (float Scale, float Yi) JiggleForFrame(float baseScale) {
            // Without a current session, time is 0. Breath is then 0.85 and the offset 0, so the
            // toast stays still at 0.85× size.
            var session = GameSession.GetInstance();
            var worldTime = (float)(session?.GetElapsedTime().TotalSeconds ?? 0.0);
            // Scale pulse at 6 rad/s, 0.7–1.0 range.
            float breath = 0.85f + 0.15f * (float)Math.Sin(worldTime * 6.0);
            // Breath runs from 0.7 to 1.0, so a baseScale of 6 pulses between 4.2 and 6.
            float scale = baseScale * breath;
            // Rise/fall at 3 rad/s, ±6 px.
            float yOffset = (float)Math.Sin(worldTime * 3.0) * 6f;
            return (scale, yOffset);
        }
    }
}
