/*
 * Draws an animated circular gauge. A dark dial fills from the bottom with tinted liquid up to
 * current/maximum, under a glass highlight, a riveted bezel, a glowing halo, a faceted heart badge
 * above the dial and outlined numeric labels. Every texture is generated once on the CPU by
 * per-pixel shader functions in -1..1 coordinates with y pointing down, supersampled 3x3 and
 * stored premultiplied, then reused and tinted at draw time. DrawGauge is meant to run once per
 * frame with a rising time value; the smoothed fill, a slower trailing level and the cached label
 * strings live in static fields, so every gauge drawn here shares one animation state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Menus
{
    internal static class GaugeRenderer
    {
        private const int TextureSize = 192;
        private const float HaloScale = 1.5f;
        private const float BezelOuterRadius = 0.97f;

        private const float DialRadius = 0.8f;
        private const float HeartScale = 0.84f;

        /// <summary>
        /// Twelve-point heart outline with y pointing down, so the tip at 0.94 is at the bottom;
        /// scaling by 0.84 about the origin puts its top at -0.672 and its tip at 0.7896. Static
        /// initializers run in textual order, so this must stay above the fields derived from it.
        /// </summary>
        private static readonly Vector2[] HeartOutline = ScalePolygon(
            new Vector2[] { new Vector2(0f, -0.4f), new Vector2(0.3f, -0.8f), new Vector2(0.66f, -0.8f), new Vector2(0.95f, -0.46f), new Vector2(0.9f, 0.04f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0.94f), new Vector2(-0.5f, 0.5f), new Vector2(-0.9f, 0.04f), new Vector2(-0.95f, -0.46f), new Vector2(-0.66f, -0.8f), new Vector2(-0.3f, -0.8f) },
            0.84f,
            Vector2.Zero);

        /// <summary>
        /// Pivot for the facets: the inner polygon, the fan triangles and the light directions in
        /// HeartPixel are all measured from here.
        /// </summary>
        private static readonly Vector2 HeartCenter = new Vector2(0f, -0.02f) * 0.84f;

        /// <summary>
        /// Inner facet polygon: the outline shrunk to 56% toward HeartCenter vertex by vertex, so
        /// index i in both arrays pairs up into the ring of quads that HeartPixel shades.
        /// </summary>
        private static readonly Vector2[] HeartInner = ScalePolygon(HeartOutline, 0.56f, HeartCenter);

        /// <summary>
        /// Rim band polygons, 7% and 15% larger than the outline, scaled about a point slightly
        /// below the origin.
        /// </summary>
        private static readonly Vector2[] HeartRimInner = ScalePolygon(HeartOutline, 1.07f, new Vector2(0f, 0.02f));

        private static readonly Vector2[] HeartRimOuter = ScalePolygon(HeartOutline, 1.15f, new Vector2(0f, 0.02f));

        /// <summary>
        /// Vertical extent of HeartOutline (-0.8 and 0.94 times 0.84), used by HeartPixel to darken
        /// the heart gradually toward its tip.
        /// </summary>
        private static readonly float HeartTop = -0.672f;

        private static readonly float HeartBottom = 0.78959996f;

        /// <summary>
        /// Procedurally built textures, created together by EnsureTextures; heartTexture is created
        /// last and doubles as the flag that the whole set exists.
        /// </summary>
        private static Texture2D dialTexture;

        private static Texture2D liquidTexture;

        private static Texture2D highlightTexture;

        private static Texture2D bezelTexture;

        private static Texture2D haloTexture;

        private static Texture2D heartTexture;

        private static Texture2D heartRimTexture;

        private static Texture2D heartGlintTexture;

        /// <summary>
        /// Smoothed fill fraction shown on screen; -1 means the next draw snaps both levels to the
        /// target instead of easing.
        /// </summary>
        private static float displayedLevel = -1f;

        /// <summary>
        /// Lagging level that marks recently lost fill; it never sits below displayedLevel.
        /// </summary>
        private static float trailLevel;

        /// <summary>
        /// Time of the previous draw, -1 before the first, so the first frame gets a zero step.
        /// </summary>
        private static double lastTime = -1d;

        /// <summary>
        /// Last values formatted into the labels; long.MinValue makes the first draw format all
        /// three, unless a value is itself long.MinValue.
        /// </summary>
        private static long cachedCurrent = long.MinValue;

        private static long cachedMaximum = long.MinValue;

        private static long cachedBonus = long.MinValue;

        private static string currentText = App.Strings.StringTable.t();

        private static string maximumText = App.Strings.StringTable.t();

        private static string bonusText = App.Strings.StringTable.t();

        /// <summary>
        /// Draws the gauge centred on center with a diameter of size pixels; time is in seconds and
        /// drives both the easing and the pulsing. The SpriteBatch must already be begun, and the
        /// textures hold premultiplied alpha, which matches SpriteBatch's default AlphaBlend state.
        /// </summary>
        public static void DrawGauge(SpriteBatch spriteBatch, SpriteFont font, Vector2 center, float size, long current, long maximum, long bonus, double time)
        {
            EnsureTextures(spriteBatch.GraphicsDevice);
            // Texture creation failed; nothing is drawn this frame and creation is tried again on
            // the next call.
            if (heartTexture == null)
            {
                return;
            }

            // Frame step clamped to 0..0.1 s, so a stall or a backwards time jump cannot overshoot
            // the easing or the trail decay.
            float delta = ((lastTime < 0.0) ? 0f : ((float)Math.Clamp(time - lastTime, 0.0, 0.1)));
            lastTime = time;
            float seconds = (float)time;
            // Fill fraction 0..1, shown empty when maximum is not positive; e.g. 30 of 120 gives
            // 0.25.
            float target = ((maximum > 0) ? MathHelper.Clamp((float)((double)current / (double)maximum), 0f, 1f) : 0f);
            if (displayedLevel < 0f)
            {
                displayedLevel = target;
                trailLevel = target;
            }

            // Exponential ease toward the target at rate 12 per second, independent of frame rate:
            // at 60 fps delta is about 0.0167, so each frame closes 1 - e^-0.2, about 18%, of the
            // remaining gap.
            displayedLevel += (target - displayedLevel) * (1f - MathF.Exp(-12f * delta));
            // The trail jumps up with gains but drains at 0.35 per second after losses; a drop
            // from 0.8 to 0.5 leaves a pale band that takes about 0.86 s to close.
            if (trailLevel < displayedLevel)
            {
                trailLevel = displayedLevel;
            }
            else
            {
                trailLevel = Math.Max(displayedLevel, trailLevel - delta * 0.35f);
            }

            // Below 30% the gauge switches to a faster, stronger red throb; pulse oscillates
            // between 0 and 1.
            bool critical = target < 0.3f;
            float pulse = 0.5f + 0.5f * MathF.Sin(seconds * (critical ? 9f : 2.6f));
            float scale = size / 192f;
            Vector2 topLeft = center - new Vector2(size / 2f);
            // Halo is a faint dark red normally, and a brighter red throbbing with pulse when
            // critical.
            Color haloColor = ((!critical) ? (new Color(150, 26, 20) * (0.26f + 0.08f * pulse)) : (new Color(255, 50, 50) * (0.35f + 0.35f * pulse)));
            // The halo texture covers 1.5 times the gauge, so its ring lands at the bezel's outer
            // edge (see HaloPixel).
            float haloSize = size * 1.5f;
            spriteBatch.Draw(haloTexture, center - new Vector2(haloSize / 2f), null, haloColor, 0f, Vector2.Zero, haloSize / 192f, SpriteEffects.None, 0f);
            spriteBatch.Draw(dialTexture, topLeft, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            // A tiny surface bob of ±0.006 of the fill, suppressed when the gauge is empty so it
            // cannot rise above the bottom.
            float wobble = MathF.Sin(seconds * 2.1f) * 0.006f;
            int surfaceRow = LevelToRow((displayedLevel > 0.001f) ? (displayedLevel + wobble) : 0f);
            int trailRow = LevelToRow(trailLevel);
            // Rows grow downward, so the trail band lies above the surface when trailRow <
            // surfaceRow. Both liquid draws cut a horizontal strip from the same texture and shift
            // the destination by the same row, so the strip lines up with the disc it came from.
            if (trailRow < surfaceRow)
            {
                spriteBatch.Draw(liquidTexture, topLeft + new Vector2(0f, trailRow * scale), new Rectangle(0, trailRow, 192, surfaceRow - trailRow), new Color(255, 200, 190) * 0.75f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }

            if (surfaceRow < 192)
            {
                // Steady red normally; when critical the liquid throbs between dark and bright red
                // with pulse.
                Color liquidColor = ((!critical) ? new Color(176, 16, 30) : (Color.Lerp(new Color(150, 10, 22), new Color(255, 60, 60), pulse)));
                spriteBatch.Draw(liquidTexture, topLeft + new Vector2(0f, surfaceRow * scale), new Rectangle(0, surfaceRow, 192, 192 - surfaceRow), liquidColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                // Redraws the top three rows of the liquid in a bright colour as a surface line;
                // Math.Min keeps the strip inside the texture.
                int edgeHeight = Math.Min(3, 192 - surfaceRow);
                spriteBatch.Draw(liquidTexture, topLeft + new Vector2(0f, surfaceRow * scale), new Rectangle(0, surfaceRow, 192, edgeHeight), new Color(255, 110, 90), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }

            spriteBatch.Draw(highlightTexture, topLeft, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.Draw(bezelTexture, topLeft, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            // Heart is 44% of the gauge size and swells with the pulse by up to 3.5%, or 9% when
            // critical. It is drawn about the texture centre (origin 96) at 47.5% of size above
            // the gauge centre, sitting over the top of the bezel.
            float heartScale = size * 0.44f * (1f + ((!critical) ? 0.035f : 0.09f) * pulse) / 192f;
            Vector2 heartOrigin = new Vector2(96f);
            Vector2 heartPosition = center + new Vector2(0f, (0f - size) * 0.475f);
            // Draw order builds the badge: a half-transparent black rim copy shifted down as a
            // drop shadow, the rim itself, the grayscale heart tinted by heartColor, then the
            // white glint whose alpha wobbles with time.
            spriteBatch.Draw(heartRimTexture, heartPosition + new Vector2(0f, size * 0.025f), null, Color.Black * 0.5f, 0f, heartOrigin, heartScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(heartRimTexture, heartPosition, null, Color.White, 0f, heartOrigin, heartScale, SpriteEffects.None, 0f);
            Color heartColor = (critical ? Color.Lerp(new Color(170, 10, 24), new Color(255, 56, 56), pulse) : Color.Lerp(new Color(206, 18, 36), new Color(236, 32, 48), pulse));
            spriteBatch.Draw(heartTexture, heartPosition, null, heartColor, 0f, heartOrigin, heartScale, SpriteEffects.None, 0f);
            float glintAlpha = 0.55f + 0.3f * MathF.Sin(seconds * 1.7f) + (critical ? (0.15f * pulse) : 0f);
            spriteBatch.Draw(heartGlintTexture, heartPosition, null, Color.White * MathHelper.Clamp(glintAlpha, 0f, 1f), 0f, heartOrigin, heartScale, SpriteEffects.None, 0f);
            // Without a font only the graphics are drawn.
            if (font == null)
            {
                return;
            }

            // Labels are reformatted only when a value changes, avoiding string building every
            // frame; negative amounts show as 0.
            if (current != cachedCurrent)
            {
                cachedCurrent = current;
                currentText = FormatAmount(Math.Max(0L, current));
            }

            if (maximum != cachedMaximum)
            {
                cachedMaximum = maximum;
                maximumText = App.Strings.StringTable.axr() + FormatAmount(Math.Max(0L, maximum));
            }

            if (bonus != cachedBonus)
            {
                cachedBonus = bonus;
                // A bonus label is built only for positive bonuses.
                bonusText = ((bonus > 0) ? (App.Strings.StringTable.bm() + FormatAmount(bonus)) : App.Strings.StringTable.t());
            }

            // Text scales with the gauge: the current amount just below centre, the maximum lower
            // and smaller, the bonus above centre. Widths are capped at 62% of the gauge for the
            // current amount and at 82% and 75% of that for the others.
            float maxTextWidth = size * 0.62f;
            DrawOutlinedText(spriteBatch, font, currentText, center + new Vector2(0f, size * 0.03f), size * 0.0105f, maxTextWidth, Color.White);
            DrawOutlinedText(spriteBatch, font, maximumText, center + new Vector2(0f, size * 0.22f), size * 0.0058f, maxTextWidth * 0.82f, new Color(255, 215, 205));
            if (bonusText.Length > 0)
            {
                DrawOutlinedText(spriteBatch, font, bonusText, center + new Vector2(0f, (0f - size) * 0.15f), size * 0.0058f, maxTextWidth * 0.75f, new Color(150, 215, 255));
            }
        }

        /// <summary>
        /// Makes the next DrawGauge snap fill and trail to the current value instead of animating
        /// from the old one; the cached labels and lastTime are kept.
        /// </summary>
        public static void Reset()
        {
            displayedLevel = -1f;
        }

        /// <summary>
        /// Maps a fill fraction to the texture row of the liquid surface. The liquid disc spans 0.8
        /// of the half-width, 76.8 pixels, around row 96, so level 0 gives 172.8, rounded to 173,
        /// level 0.5 gives 96 and level 1 gives 19.2, rounded to 19.
        /// </summary>
        private static int LevelToRow(float level)
        {
            float halfSpan = 76.8f;
            return (int)Math.Clamp(MathF.Round(96f + halfSpan - 2f * halfSpan * MathHelper.Clamp(level, 0f, 1f)), 0f, 192f);
        }

        /// <summary>
        /// Draws text centred on position with a black outline made of four diagonal copies. If the
        /// text at the requested scale is wider than maxWidth, the scale shrinks to fit exactly.
        /// The outline offset is at least one pixel and grows with the scale.
        /// </summary>
        private static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, float scale, float maxWidth, Color color)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Vector2 textSize = font.MeasureString(text);
                if (textSize.X * scale > maxWidth)
                {
                    scale = maxWidth / textSize.X;
                }

                Vector2 origin = textSize / 2f;
                float offset = Math.Max(1f, 1.6f * scale);
                spriteBatch.DrawString(font, text, position + new Vector2(0f - offset, 0f - offset), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, position + new Vector2(offset, 0f - offset), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, position + new Vector2(0f - offset, offset), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, position + new Vector2(offset, offset), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, position, color, 0f, origin, scale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Amounts below one million use the table's format string. Larger ones are stepped down by
        /// thousands and get one of five suffixes: 2,500,000 becomes 2.5 with suffixes[0], and
        /// 1.5e12 goes 1,500,000, then 1500, then 1.5 with suffixes[2]. The number format is chosen
        /// by the scaled value: 100 and up, 10 and up, or below 10.
        /// </summary>
        private static string FormatAmount(long amount)
        {
            if (amount < 1000000L)
            {
                return amount.ToString(App.Strings.StringTable.DO(), System.Globalization.CultureInfo.InvariantCulture);
            }

            string[] suffixes = new string[5]
            {
            App.Strings.StringTable.auE(),
            App.Strings.StringTable.aub(),
            App.Strings.StringTable.aXq(),
            App.Strings.StringTable.axS(),
            App.Strings.StringTable.axs()
            };
            double value = (double)amount / 1000000.0;
            int suffixIndex = 0;
            // Stops at the last suffix; long.MaxValue ends at about 9.22 with suffixes[4].
            while (value >= 1000.0 && suffixIndex < suffixes.Length - 1)
            {
                value /= 1000.0;
                suffixIndex++;
            }

            string format = ((value >= 100.0) ? App.Strings.StringTable.DS() : ((value >= 10.0) ? App.Strings.StringTable.Jv() : App.Strings.StringTable.axT()));
            return value.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + suffixes[suffixIndex];
        }

        /// <summary>
        /// Builds every texture when none exist or the heart texture has been disposed. Any
        /// exception leaves heartTexture null, which DrawGauge treats as "skip drawing" and which
        /// makes the next call try again.
        /// </summary>
        private static void EnsureTextures(GraphicsDevice device)
        {
            if (heartTexture != null && !heartTexture.IsDisposed)
            {
                return;
            }

            try
            {
                dialTexture = CreateTexture(device, 192, DialPixel);
                liquidTexture = CreateTexture(device, 192, ShadingPixel);
                highlightTexture = CreateTexture(device, 192, HighlightPixel);
                bezelTexture = CreateTexture(device, 192, BezelPixel);
                haloTexture = CreateTexture(device, 192, HaloPixel);
                heartRimTexture = CreateTexture(device, 192, HeartRimPixel);
                heartGlintTexture = CreateTexture(device, 192, HeartGlintPixel);
                // Created last, so a non-null heartTexture means the others were created in the
                // same pass.
                heartTexture = CreateTexture(device, 192, HeartPixel);
            }
            catch
            {
                heartTexture = null;
            }
        }

        /// <summary>
        /// Renders a square texture by calling shader at nine evenly spread sub-pixel points per
        /// pixel, where -1..1 spans the texture and y points down. Colours are multiplied by their
        /// alpha before averaging, so transparent samples add no colour and the result is
        /// premultiplied alpha.
        /// </summary>
        private static Texture2D CreateTexture(GraphicsDevice device, int size, Func<float, float, Vector4> shader)
        {
            Color[] pixels = new Color[size * size];
            for (int row = 0; row < size; row++)
            {
                for (int column = 0; column < size; column++)
                {
                    Vector4 accumulated = Vector4.Zero;
                    for (int sampleY = 0; sampleY < 3; sampleY++)
                    {
                        for (int sampleX = 0; sampleX < 3; sampleX++)
                        {
                            // Sample centres sit at 1/6, 1/2 and 5/6 of the pixel; e.g. column 0
                            // of 192 gives x from about -0.9983 to -0.9913.
                            float x = ((float)column + ((float)sampleX + 0.5f) / 3f) / (float)size * 2f - 1f;
                            float y = ((float)row + ((float)sampleY + 0.5f) / 3f) / (float)size * 2f - 1f;
                            Vector4 sample = shader(x, y);
                            accumulated += new Vector4(sample.X * sample.W, sample.Y * sample.W, sample.Z * sample.W, sample.W);
                        }
                    }

                    accumulated /= 9f;
                    pixels[row * size + column] = new Color(accumulated.X, accumulated.Y, accumulated.Z, accumulated.W);
                }
            }

            Texture2D texture = new Texture2D(device, size, size);
            texture.SetData(pixels);
            return texture;
        }

        /// <summary>
        /// Scales points toward or away from pivot by factor, returning a new array in the same
        /// vertex order.
        /// </summary>
        private static Vector2[] ScalePolygon(Vector2[] points, float factor, Vector2 pivot)
        {
            Vector2[] result = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                result[i] = pivot + (points[i] - pivot) * factor;
            }

            return result;
        }

        /// <summary>
        /// Even-odd ray test that counts the edges crossed by a ray from (x, y) toward +x. The
        /// strict &gt; on both ends counts a vertex shared by two edges once, and only edges whose
        /// ends lie on opposite sides of y reach the division, so its denominator is never zero.
        /// </summary>
        private static bool PointInPolygon(Vector2[] polygon, float x, float y)
        {
            bool inside = false;
            int i = 0;
            int j = polygon.Length - 1;
            while (i < polygon.Length)
            {
                Vector2 current = polygon[i];
                Vector2 previous = polygon[j];
                if ((((current.Y > y) != (previous.Y > y)) && x < (previous.X - current.X) * (y - current.Y) / (previous.Y - current.Y) + current.X))
                {
                    inside = !inside;
                }

                j = i++;
            }

            return inside;
        }

        /// <summary>
        /// Signs of the three edge cross products; the point is inside, or on an edge, when no two
        /// signs disagree, whatever the triangle's winding.
        /// </summary>
        private static bool PointInTriangle(Vector2 a, Vector2 b, Vector2 c, float x, float y)
        {
            float d1 = (x - b.X) * (a.Y - b.Y) - (a.X - b.X) * (y - b.Y);
            float d2 = (x - c.X) * (b.Y - c.Y) - (b.X - c.X) * (y - c.Y);
            float d3 = (x - a.X) * (c.Y - a.Y) - (c.X - a.X) * (y - a.Y);
            bool hasNegative = d1 < 0f || d2 < 0f || d3 < 0f;
            bool hasPositive = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(hasNegative && hasPositive);
        }

        /// <summary>
        /// Distance from (x, y) to the nearest point of the segment, found by clamping the
        /// projection parameter to 0..1; the 1e-6 floor keeps a zero-length segment from dividing
        /// by zero.
        /// </summary>
        private static float DistanceToSegment(Vector2 start, Vector2 end, float x, float y)
        {
            Vector2 segment = end - start;
            Vector2 toPoint = new Vector2(x, y) - start;
            float t = MathHelper.Clamp(Vector2.Dot(toPoint, segment) / Math.Max(1E-06f, segment.LengthSquared()), 0f, 1f);
            return (toPoint - segment * t).Length();
        }

        /// <summary>
        /// Maps a direction to 0..1 by how closely it faces a light from the upper left (negative y
        /// is up): 1 facing it, 0 facing away, and 0.5 for a zero vector with no direction.
        /// </summary>
        private static float LightFactor(Vector2 direction)
        {
            if (direction.LengthSquared() < 1E-08f)
            {
                return 0.5f;
            }

            direction.Normalize();
            return Vector2.Dot(direction, new Vector2(-0.55f, -0.83f)) * 0.5f + 0.5f;
        }

        /// <summary>
        /// Grayscale heart that is tinted at draw time. Inside the inner polygon the point is found
        /// in one of the fan triangles from HeartCenter; outside it, in one of the quads between
        /// outline edge i and inner edge i, split into two triangles. Each facet gets one flat
        /// shade from its light direction plus an alternating bias so neighbours differ; the 0.7
        /// and 0.5 defaults cover points no triangle test matched.
        /// </summary>
        private static Vector4 HeartPixel(float x, float y)
        {
            if (!PointInPolygon(HeartOutline, x, y))
            {
                return Vector4.Zero;
            }

            int count = HeartOutline.Length;
            float shade;
            if (PointInPolygon(HeartInner, x, y))
            {
                shade = 0.7f;
                for (int i = 0; i < count; i++)
                {
                    Vector2 a = HeartInner[i];
                    Vector2 b = HeartInner[(i + 1) % count];
                    if (PointInTriangle(HeartCenter, a, b, x, y))
                    {
                        float facetBias = ((i % 2 == 0) ? 0.16f : -0.1f);
                        shade = 0.62f + facetBias + 0.22f * LightFactor((a + b) * 0.5f - HeartCenter);
                        break;
                    }
                }
            }
            else
            {
                shade = 0.5f;
                for (int i = 0; i < count; i++)
                {
                    var next = (i + 1) % count;
                    if (PointInTriangle(HeartOutline[i], HeartOutline[next], HeartInner[next], x, y) || PointInTriangle(HeartOutline[i], HeartInner[next], HeartInner[i], x, y))
                    {
                        float facetBias = ((i % 2 == 0) ? (-0.06f) : 0.07f);
                        shade = 0.3f + facetBias + 0.58f * LightFactor((HeartOutline[i] + HeartOutline[next]) * 0.5f - HeartCenter);
                        break;
                    }
                }
            }

            // Darkens linearly by up to 18% from HeartTop down to the tip; the shade is kept in
            // 0.08..1, and alpha is 1 everywhere inside the outline.
            shade *= 1f - 0.18f * MathHelper.Clamp((y - HeartTop) / (HeartBottom - HeartTop), 0f, 1f);
            float value = MathHelper.Clamp(shade, 0.08f, 1f);
            return new Vector4(value, value, value, 1f);
        }

        /// <summary>
        /// Rim drawn behind the opaque heart: dark between the two rim polygons, and inside
        /// HeartRimInner a crimson gradient lit from the upper left, of which only the band beyond
        /// the heart outline shows.
        /// </summary>
        private static Vector4 HeartRimPixel(float x, float y)
        {
            if (!PointInPolygon(HeartRimOuter, x, y))
            {
                return Vector4.Zero;
            }

            if (!PointInPolygon(HeartRimInner, x, y))
            {
                return new Vector4(0.078431375f, 0.007843138f, 0.023529412f, 1f);
            }

            float light = LightFactor(new Vector2(x, y));
            return Vector4.Lerp(new Vector4(0.27450982f, 0.019607844f, 0.05490196f, 1f), new Vector4(0.5019608f, 0.047058824f, 0.101960786f, 1f), light);
        }

        /// <summary>
        /// White highlight overlay whose alpha comes from a narrow glow along the facet lines plus
        /// two sparkles.
        /// </summary>
        private static Vector4 HeartGlintPixel(float x, float y)
        {
            if (!PointInPolygon(HeartOutline, x, y))
            {
                return Vector4.Zero;
            }

            int count = HeartOutline.Length;
            // Nearest distance to any facet line: inner polygon edges, spokes from outline to
            // inner vertices, and spokes from the centre, the last weighted by 1.6 so they look
            // thinner. The start value of 10 lies far beyond the texture.
            float edgeDistance = 10f;
            for (int i = 0; i < count; i++)
            {
                int next = (i + 1) % count;
                edgeDistance = Math.Min(edgeDistance, DistanceToSegment(HeartInner[i], HeartInner[next], x, y));
                edgeDistance = Math.Min(edgeDistance, DistanceToSegment(HeartOutline[i], HeartInner[i], x, y));
                edgeDistance = Math.Min(edgeDistance, DistanceToSegment(HeartCenter, HeartInner[i], x, y) * 1.6f);
            }

            // Gaussian falloff of width 0.011, about one texel (2/192 ≈ 0.0104), peaking at 0.55
            // and dimmed on the side facing away from the light.
            float edgeGlow = MathF.Exp((0f - edgeDistance * edgeDistance) / 0.000121f) * 0.55f;
            edgeGlow *= 0.35f + 0.65f * LightFactor(new Vector2(x, y) - HeartCenter);
            // Two round sparkles near the tops of the two lobes, the left one wider and brighter.
            float dx1 = x + 0.3696f;
            float dy1 = y + 0.42f;
            float dx2 = x - 0.43679997f;
            float dy2 = y + 0.47039998f;
            float sparkle = 0.95f * MathF.Exp((0f - (dx1 * dx1 + dy1 * dy1)) / 0.004f) + 0.55f * MathF.Exp((0f - (dx2 * dx2 + dy2 * dy2)) / 0.002f);
            return new Vector4(1f, 1f, 1f, MathHelper.Clamp(edgeGlow + sparkle, 0f, 1f));
        }

        /// <summary>
        /// Glow ring. Multiplying the radius by 1.5 converts to gauge coordinates, because the halo
        /// is drawn at 1.5 times the gauge size, so the peak at 0.95 (texture radius about 0.633)
        /// sits near the bezel's outer edge. It fades faster inward than outward.
        /// </summary>
        private static Vector4 HaloPixel(float x, float y)
        {
            float ring = MathF.Sqrt(x * x + y * y) * 1.5f - 0.95f;
            float alpha = ((ring < 0f) ? MathF.Exp((0f - ring * ring) / 0.02f) : MathF.Exp((0f - ring * ring) / 0.035f));
            return new Vector4(1f, 1f, 1f, MathHelper.Clamp(alpha, 0f, 1f));
        }

        /// <summary>
        /// Converts 0..255 channels to the 0..1 range the shaders return.
        /// </summary>
        private static Vector4 Rgb(float red, float green, float blue, float alpha = 1f)
        {
            return new Vector4(red / 255f, green / 255f, blue / 255f, alpha);
        }

        private static Vector4 LerpClamped(Vector4 from, Vector4 to, float amount)
        {
            return Vector4.Lerp(from, to, MathHelper.Clamp(amount, 0f, 1f));
        }

        /// <summary>
        /// Dark dial disc, slightly larger than the 0.8 liquid radius so it tucks under the bezel,
        /// whose inner edge is 0.78. It fades from purple at the centre to near black at the rim
        /// and is 96% opaque.
        /// </summary>
        private static Vector4 DialPixel(float x, float y)
        {
            float radius = MathF.Sqrt(x * x + y * y);
            if (radius > 0.82f)
            {
                return Vector4.Zero;
            }

            Vector4 color = LerpClamped(Rgb(30f, 14f, 30f, 1f), Rgb(8f, 10f, 20f, 1f), radius / 0.8f);
            color.W = 0.96f;
            return color;
        }

        /// <summary>
        /// Grayscale liquid disc, tinted per draw. It darkens toward the rim (42% at radius 0.8)
        /// and by up to 22% in the lower half, plus a soft bright spot to the lower right.
        /// </summary>
        private static Vector4 ShadingPixel(float x, float y)
        {
            float radius = MathF.Sqrt(x * x + y * y);
            if (radius > 0.81f)
            {
                return Vector4.Zero;
            }

            float t = radius / 0.8f;
            float shade = (1f - 0.42f * t * t) * (1f - 0.22f * Math.Max(0f, y / 0.8f));
            float dx = x - 0.22f;
            float dy = y - 0.3f;
            float value = MathHelper.Clamp(shade + 0.16f * MathF.Exp((0f - (dx * dx + dy * dy)) / 0.06f), 0f, 1f);
            return new Vector4(value, value, value, 1f);
        }

        /// <summary>
        /// Glass gloss over the liquid: a curved streak along radius 0.58 centred on the upper-left
        /// direction (-3π/4 with y down), a small spot up-left and a faint sheen lower right, with
        /// alpha capped at 0.9.
        /// </summary>
        private static Vector4 HighlightPixel(float x, float y)
        {
            float radius = MathF.Sqrt(x * x + y * y);
            if (radius > 0.8f)
            {
                return Vector4.Zero;
            }

            // Angle away from the streak's centre, wrapped to -π..π and scaled by 0.58, so the
            // Gaussian over 0.19 covers about ±0.33 rad.
            float angle = MathHelper.WrapAngle(MathF.Atan2(y, x) - -2.3561945f) * 0.58f;
            float radial = radius - 0.58f;
            float arc = MathF.Exp((0f - angle * angle) / 0.0361f - radial * radial / 0.003025f);
            float dx1 = x + 0.2f;
            float dy1 = y + 0.5f;
            float spot = MathF.Exp((0f - (dx1 * dx1 + dy1 * dy1)) / 0.006f);
            float dx2 = x - 0.34f;
            float dy2 = y - 0.4f;
            float sheen = MathF.Exp((0f - (dx2 * dx2 + dy2 * dy2)) / 0.03f);
            float alpha = MathHelper.Clamp(0.55f * arc + 0.75f * spot + 0.14f * sheen, 0f, 0.9f);
            return new Vector4(1f, 1f, 1f, alpha);
        }

        /// <summary>
        /// Ring between radius 0.78 and 0.97, with t running 0..1 across it. The outer 11% on each
        /// side is a flat dark edge. The middle part, u, gets a rounded sine profile, upper-left
        /// lighting from the outward normal, a two-step brown ramp split at tone 0.55 and a thin
        /// bevel highlight near u 0.16.
        /// </summary>
        private static Vector4 BezelPixel(float x, float y)
        {
            float radius = MathF.Sqrt(x * x + y * y);
            if (radius < 0.78000003f || radius > 0.97f)
            {
                return Vector4.Zero;
            }

            float t = (radius - 0.78000003f) / 0.19f;
            Vector4 dark = Rgb(10f, 6f, 4f);
            if (t < 0.11f || t > 0.89f)
            {
                return dark;
            }

            float u = (t - 0.11f) / 0.78f;
            float bulge = MathF.Sin(u * MathF.PI);
            float nx = ((radius > 0.0001f) ? (x / radius) : 0f);
            float ny = ((radius > 0.0001f) ? (y / radius) : 0f);
            float light = (nx * -0.6f + ny * -0.8f) * 0.5f + 0.5f;
            float tone = MathHelper.Clamp(0.08f + 0.42f * light + 0.4f * bulge * (0.35f + 0.65f * light), 0f, 1f);
            Vector4 color = ((tone < 0.55f) ? LerpClamped(Rgb(20f, 11f, 7f), Rgb(66f, 40f, 24f), tone / 0.55f) : LerpClamped(Rgb(66f, 40f, 24f), Rgb(132f, 88f, 52f), (tone - 0.55f) / 0.45f));
            float bevel = MathF.Exp((0f - (u - 0.16f) * (u - 0.16f)) / 0.006f);
            color = LerpClamped(color, Rgb(176f, 122f, 70f), 0.6f * bevel * (0.55f + 0.45f * light));
            float angle = MathF.Atan2(y, x);
            // Four rivets: |WrapAngle(4θ)|/4 is the angle to the nearest multiple of π/2, placing
            // rivets right, below, left and above at u 0.58. Multiplying by radius gives arc
            // length, and the radial offset in u is weighted by 0.03. Within 0.03 the rivet is
            // bright brass, and from 0.03 to 0.045 it is a dark ring.
            float rivetAngle = MathF.Abs(MathHelper.WrapAngle(angle * 4f)) / 4f;
            float rivetX = rivetAngle * radius;
            float distanceSquared = rivetX * rivetX + (u - 0.58f) * (u - 0.58f) * 0.03f;
            float rivetDistance = MathF.Sqrt(distanceSquared);
            if (rivetDistance < 0.045f)
            {
                color = ((rivetDistance < 0.03f) ? Rgb(196f, 146f, 92f) : Rgb(10f, 6f, 4f));
            }

            return color;
        }
    }
}
