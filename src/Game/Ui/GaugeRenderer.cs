/*
 * Draws a round counter gauge in MonoGame. A red fill inside the disc drops as value/limit drops,
 * a faceted emblem sits on top, and up to three text readouts are shown. DrawGauge runs once per
 * frame. It builds the textures on first use, smooths the progress, steps a small spring
 * simulation for sway, lift, agitation and heat, then draws the layers back to front. The fill is
 * drawn by a loaded Effect when one is available and otherwise by row-clipped copies of a
 * generated texture. Every texture comes from a per-pixel function that BuildTexture supersamples.
 * All state is static, so only one gauge is tracked at a time.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Gameplay;
using Localization;

namespace Game.Ui
{
    /// <summary>
    /// Circular counter gauge: a disc whose red fill drains with the remaining fraction,
    /// a faceted emblem on top and the count readouts. All shapes are generated
    /// procedurally at a fixed resolution and cached; the fill is drawn by a shader
    /// when it can be loaded and by clipped sprites otherwise.
    /// </summary>
    internal static class GaugeRenderer
    {
        #region Parameters

        const int TextureSize = 192;  // generated texture resolution (square)
        /// <summary>
        /// The fallback halo sprite is drawn at this multiple of the gauge size. Halo() also uses
        /// it, so its ring lands at the intended radius once the sprite is enlarged.
        /// </summary>
        const float HaloScale = 1.5f;
        /// <summary>
        /// Outer edge of the rim band in normalized texture space, where -1..1 spans the whole
        /// texture. The inner edge is fixed at 0.78 inside Rim().
        /// </summary>
        const float RimOuter = 0.97f;
        /// <summary>
        /// Disc radius in normalized texture space. Underlay, Glass and Glint divide by it for
        /// radial gradients, and Glint also uses it as its cut-off.
        /// </summary>
        const float DiscRadius = 0.8f;
        const float OutlineScale = 0.84f;

        /// <summary>
        /// Only the shader path uses this. It maps smoothed progress onto the fill level sent to
        /// the effect, so a full gauge gives 0.93 before lift is added.
        /// </summary>
        const float FillScale = 0.93f;
        /// <summary>
        /// A jolt of this many units per second on either axis drives the sway or lift target to
        /// its full amplitude. Faster jolts are clamped.
        /// </summary>
        const float SpeedRange = 900f;
        const float SwayAmplitude = 0.42f;
        const float SwayStiffness = 70f;
        const float PulseRate = 2.6f;
        const float LiftStiffness = 110f;
        const float LiftDamping = 5f;
        /// <summary>
        /// The heat accumulator wraps modulo this value in UpdateMotion, so it stays bounded
        /// however long the game runs.
        /// </summary>
        const float HeatWrap = 125.66371f;

        #endregion

        #region Generated textures

        /// <summary>
        /// Every texture is TextureSize square and is built together in EnsureTextures.
        /// emblemTexture is built last, so a non-null value means the whole set is ready.
        /// </summary>
        static Texture2D underlayTexture, fillTexture, glintTexture, rimTexture, haloTexture, emblemTexture, emblemBackTexture, emblemSheenTexture;

        /// <summary>
        /// effectLoaded means a load was attempted, not that it worked. effect stays null after a
        /// failed load, and the parameters can be null even when the effect loaded.
        /// </summary>
        static Effect effect;
        static bool effectLoaded;
        static EffectParameter timeParam, heatParam, fillParam, peakParam, tiltParam, agitationParam, alarmParam, pulseParam;

        #endregion

        #region State

        // Emblem outline and the polygons derived from it, in normalized texture coordinates.
        static readonly Vector2[] Outline = ScalePolygon(new Vector2[]
        {
            new Vector2(0f, -0.4f), new Vector2(0.3f, -0.8f), new Vector2(0.66f, -0.8f),
            new Vector2(0.95f, -0.46f), new Vector2(0.9f, 0.04f), new Vector2(0.5f, 0.5f),
            new Vector2(0f, 0.94f), new Vector2(-0.5f, 0.5f), new Vector2(-0.9f, 0.04f),
            new Vector2(-0.95f, -0.46f), new Vector2(-0.66f, -0.8f), new Vector2(-0.3f, -0.8f)
        }, OutlineScale, Vector2.Zero);
        /// <summary>
        /// Pivot for the emblem facets. InnerOutline is scaled toward it, the facet triangles fan
        /// out from it, and the lighting directions in Emblem and EmblemSheen are measured from it.
        /// </summary>
        static readonly Vector2 Center = new Vector2(0f, -0.02f) * OutlineScale;
        /// <summary>
        /// The inner face is the outline shrunk to 56% about Center. The ring between it and
        /// Outline forms the bevelled border.
        /// </summary>
        static readonly Vector2[] InnerOutline = ScalePolygon(Outline, 0.56f, Center);
        /// <summary>
        /// BorderOutline and ShadowOutline are enlarged copies of the outline, both pivoted
        /// slightly below the origin. EmblemBack colours the band between the two dark and the
        /// border area lit.
        /// </summary>
        static readonly Vector2[] BorderOutline = ScalePolygon(Outline, 1.07f, new Vector2(0f, 0.02f));
        static readonly Vector2[] ShadowOutline = ScalePolygon(Outline, 1.15f, new Vector2(0f, 0.02f));
        /// <summary>
        /// Vertical extent of the emblem. Emblem() uses it to normalize y so the shading darkens by
        /// up to 18% from top to bottom.
        /// </summary>
        static readonly float OutlineTop = -0.672f;
        static readonly float OutlineBottom = 0.78959996f;

        /// <summary>
        /// A negative value means no frame has been drawn yet. The next draw then snaps
        /// smoothedProgress and peakProgress to the real progress instead of easing up from zero.
        /// </summary>
        static float smoothedProgress = -1f;
        /// <summary>
        /// Trails above smoothedProgress after a drop and sinks back to it at 0.35 per second,
        /// which leaves a lighter band showing how much was lost.
        /// </summary>
        static float peakProgress;
        /// <summary>
        /// -1 means no draw has happened yet. The first draw then gets a zero time step, and
        /// IsWithinWindow returns false.
        /// </summary>
        static double lastTime = -1d;

        /// <summary>
        /// Screen anchor from the previous frame. Its change per second gives the velocity that
        /// drives sway and lift.
        /// </summary>
        static Vector2 lastAnchor;
        static bool hasAnchor;
        /// <summary>
        /// sway and lift are damped springs. agitation and alarm are 0..1 levels, and heat is a
        /// wrapped accumulator. All of them feed the shader.
        /// </summary>
        static Vector2 smoothedVelocity;
        static float sway;
        static float swayVelocity;
        static float lift;
        static float liftVelocity;
        static float agitation;
        static float heat;
        static float alarm;
        /// <summary>
        /// Progress from the previous frame. A fall of more than 0.0005 since then triggers an
        /// automatic kick in UpdateMotion.
        /// </summary>
        static float lastProgress = -1f;
        /// <summary>
        /// Flips sign on every kick, so successive hits push the sway left and right in turn.
        /// </summary>
        static float kickDirection = 1f;

        static long lastValue = long.MinValue, lastLimit = long.MinValue, lastBonus = long.MinValue; // last drawn counter values
        static string valueText = LocalizedText.t(), limitText = LocalizedText.t(), bonusText = LocalizedText.t();

        /// <summary>
        /// Origin and Scale record the center and size from the most recent DrawGauge call.
        /// </summary>
        public static Vector2 Origin { get; private set; }

        public static float Scale { get; private set; }

        #endregion

        #region Rendering

        /// <summary>
        /// The caller must have begun spriteBatch, because the shader path ends and restarts it.
        /// That path then leaves it begun in Deferred mode with the UI matrix. time is in seconds.
        /// anchor and anchorScale tell UpdateMotion how far the gauge moved on screen. A null font
        /// skips all text.
        /// </summary>
        public static void DrawGauge(SpriteBatch spriteBatch, SpriteFont font, Vector2 center, float size, long value, long limit, long bonus, double time, Vector2 anchor = default(Vector2), float anchorScale = 1f)
        {
            // Texture building is retried on every call until it works. Until then nothing is
            // drawn.
            EnsureTextures(spriteBatch.GraphicsDevice);
            if (emblemTexture == null)
            {
                return;
            }
            Origin = center;
            Scale = size;
            // rawDelta is never negative, so a clock that goes backwards gives zero. Motion
            // velocity uses rawDelta uncapped. delta is capped at 0.1 s so a long stall cannot
            // make the smoothing or springs jump.
            float rawDelta = ((lastTime < 0d) ? 0f : ((float)Math.Max(0d, time - lastTime)));
            float delta = Math.Min(rawDelta, 0.1f);
            lastTime = time;
            float seconds = (float)time;
            // A limit of zero or less gives progress 0. Otherwise value/limit is worked out in
            // double and clamped to 0..1, so 150/100 gives 1 and -5/100 gives 0.
            float progress = ((limit > 0L) ? MathHelper.Clamp((float)((double)value / (double)limit), 0f, 1f) : 0f);
            if (smoothedProgress < 0f)
            {
                smoothedProgress = progress;
                peakProgress = progress;
            }
            // Exponential ease toward the target, independent of frame rate. At 60 fps, delta is
            // about 0.0167, so each frame closes about 18% of the gap.
            smoothedProgress += (progress - smoothedProgress) * (1f - MathF.Exp(-12f * delta));
            if (peakProgress < smoothedProgress)
            {
                peakProgress = smoothedProgress;
            }
            else
            {
                peakProgress = Math.Max(smoothedProgress, peakProgress - delta * 0.35f);
            }
            // Under 30% the gauge goes into its low state: the pulse speeds up from 2.6 to 9
            // rad/s, alarm eases toward 1, and the halo, fill and emblem colours change.
            bool low = progress < 0.3f;
            float pulse = 0.5f + 0.5f * MathF.Sin(seconds * (low ? 9f : PulseRate));
            alarm += ((low ? 1f : 0f) - alarm) * (1f - MathF.Exp(-6f * delta));
            UpdateMotion(delta, rawDelta, anchor, anchorScale, progress);
            float scale = size / TextureSize;
            Vector2 topLeft = center - new Vector2(size / 2f);
            // Only the fallback path draws the halo here. The shader path hands the enlarged quad
            // to the effect in DrawShaded.
            bool useShader = EnsureEffect();
            if (!useShader)
            {
                Color haloColor = (low ? new Color(255, 50, 50) * (0.35f + 0.35f * pulse) : new Color(150, 26, 20) * (0.26f + 0.08f * pulse));
                float haloSize = size * HaloScale;
                spriteBatch.Draw(haloTexture, center - new Vector2(haloSize / 2f), (Rectangle?)null, haloColor, 0f, Vector2.Zero, haloSize / TextureSize, SpriteEffects.None, 0f);
            }
            // Underlay
            spriteBatch.Draw(underlayTexture, topLeft, (Rectangle?)null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            // A small slosh of ±0.006 added to the fill level, so even a steady gauge moves a
            // little.
            float wobble = MathF.Sin(seconds * 2.1f) * 0.006f;
            if (useShader)
            {
                DrawShaded(spriteBatch, center, size, seconds, pulse, wobble);
            }
            else
            {
                // Below 0.001 progress the fill row is worked out from 0, so the red area is just
                // the few bottom rows FillRow leaves for zero.
                int fillTop = FillRow((smoothedProgress > 0.001f) ? (smoothedProgress + wobble) : 0f);
                int peakTop = FillRow(peakProgress);
                // peakTop is above fillTop only while the peak trails a recent drop. The band
                // between the two rows is drawn in a pale tint.
                if (peakTop < fillTop)
                {
                    Color color = new Color(255, 200, 190) * 0.75f;
                    spriteBatch.Draw(fillTexture, topLeft + new Vector2(0f, (float)peakTop * scale), new Rectangle?(new Rectangle(0, peakTop, TextureSize, fillTop - peakTop)), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                }
                // The clip rectangle and the draw position both start at fillTop, so only the
                // lower rows of the disc texture appear, in place. A 3-row light strip on top of
                // them marks the surface.
                if (fillTop < TextureSize)
                {
                    Color color2 = (low ? Color.Lerp(new Color(150, 10, 22), new Color(255, 60, 60), pulse) : new Color(176, 16, 30));
                    spriteBatch.Draw(fillTexture, topLeft + new Vector2(0f, (float)fillTop * scale), new Rectangle?(new Rectangle(0, fillTop, TextureSize, TextureSize - fillTop)), color2, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    int height = Math.Min(3, TextureSize - fillTop);
                    spriteBatch.Draw(fillTexture, topLeft + new Vector2(0f, (float)fillTop * scale), new Rectangle?(new Rectangle(0, fillTop, TextureSize, height)), new Color(255, 110, 90), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                }
            }
            // Glint and rim over the disc
            spriteBatch.Draw(glintTexture, topLeft, (Rectangle?)null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.Draw(rimTexture, topLeft, (Rectangle?)null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            // The emblem spans 44% of the gauge and breathes with the pulse, by up to 3.5%
            // normally and 9% in the low state. It sits 0.475 size above the center.
            float emblemScale = size * 0.44f * (1f + (low ? 0.09f : 0.035f) * pulse) / TextureSize;
            // Origin at the texture center, which is half of TextureSize, so the emblem scales
            // about its middle.
            Vector2 emblemOrigin = new Vector2(96f);
            Vector2 emblemPosition = center + new Vector2(0f, -size * 0.475f);
            // Emblem with a soft shadow under it
            spriteBatch.Draw(emblemBackTexture, emblemPosition + new Vector2(0f, size * 0.025f), (Rectangle?)null, Color.Black * 0.5f, 0f, emblemOrigin, emblemScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(emblemBackTexture, emblemPosition, (Rectangle?)null, Color.White, 0f, emblemOrigin, emblemScale, SpriteEffects.None, 0f);
            Color emblemColor = (low ? Color.Lerp(new Color(170, 10, 24), new Color(255, 56, 56), pulse) : Color.Lerp(new Color(206, 18, 36), new Color(236, 32, 48), pulse));
            spriteBatch.Draw(emblemTexture, emblemPosition, (Rectangle?)null, emblemColor, 0f, emblemOrigin, emblemScale, SpriteEffects.None, 0f);
            float sheen = 0.55f + 0.3f * MathF.Sin(seconds * 1.7f) + (low ? (0.15f * pulse) : 0f);
            spriteBatch.Draw(emblemSheenTexture, emblemPosition, (Rectangle?)null, Color.White * MathHelper.Clamp(sheen, 0f, 1f), 0f, emblemOrigin, emblemScale, SpriteEffects.None, 0f);
            if (font == null)
            {
                return;
            }
            // Strings are rebuilt only when a number changes. The long.MinValue sentinels force a
            // build on the first draw, and negative value and limit show as 0.
            if (value != lastValue)
            {
                lastValue = value;
                valueText = FormatCount(Math.Max(0L, value));
            }
            if (limit != lastLimit)
            {
                lastLimit = limit;
                limitText = LocalizedText.Ber() + FormatCount(Math.Max(0L, limit));
            }
            if (bonus != lastBonus)
            {
                lastBonus = bonus;
                // A bonus of zero or less uses LocalizedText.t(), and the bonus line is skipped
                // whenever bonusText has no characters.
                bonusText = ((bonus > 0L) ? (LocalizedText.bm() + FormatCount(bonus)) : LocalizedText.t());
            }
            // The three lines are stacked: the bonus above the center, the large value just below
            // it, and the limit lower down. Each shrinks to fit its own share of 62% of the gauge
            // width.
            float maxWidth = size * 0.62f;
            DrawOutlinedText(spriteBatch, font, valueText, center + new Vector2(0f, size * 0.03f), size * 0.0105f, maxWidth, Color.White);
            DrawOutlinedText(spriteBatch, font, limitText, center + new Vector2(0f, size * 0.22f), size * 0.0058f, maxWidth * 0.82f, new Color(255, 215, 205));
            if (bonusText.Length > 0)
            {
                DrawOutlinedText(spriteBatch, font, bonusText, center + new Vector2(0f, -size * 0.15f), size * 0.0058f, maxWidth * 0.75f, new Color(150, 215, 255));
            }
        }

        /// <summary>
        /// True only after a successful draw whose time is no later than the given time and less
        /// than 0.25 s before it.
        /// </summary>
        public static bool IsWithinWindow(double time)
        {
            return emblemTexture != null && lastTime >= 0d && time - lastTime < 0.25 && time >= lastTime;
        }

        /// <summary>
        /// Nudges the gauge from outside. It raises agitation, pushes the sway spring in the
        /// alternating direction and moves lift upward by making its velocity negative. The spring
        /// settles over the following draws.
        /// </summary>
        public static void Kick(float strength)
        {
            agitation = Math.Min(1f, agitation + 0.3f * strength);
            swayVelocity += kickDirection * 0.9f * strength;
            liftVelocity -= 0.16f * strength;
            kickDirection = -kickDirection;
        }

        /// <summary>
        /// Makes the next draw snap progress instead of easing. It also skips the drop-kick check
        /// for that frame and takes no velocity from the first anchor. Sway, lift, agitation, heat
        /// and the peak are left as they are.
        /// </summary>
        public static void Reset()
        {
            smoothedProgress = -1f;
            lastProgress = -1f;
            hasAnchor = false;
        }

        /// <summary>
        /// The load is attempted only once, and a failure leaves effect null for good. The later
        /// IsDisposed check lets a disposed effect switch the gauge to the sprite fallback.
        /// </summary>
        static bool EnsureEffect()
        {
            if (!effectLoaded)
            {
                effectLoaded = true;
                try
                {
                    effect = MainGame.Instance.Content.Load<Effect>(LocalizedText.BeS());
                    timeParam = effect.Parameters[LocalizedText.a()];
                    heatParam = effect.Parameters[LocalizedText.Bes()];
                    fillParam = effect.Parameters[LocalizedText.BeT()];
                    peakParam = effect.Parameters[LocalizedText.Bet()];
                    tiltParam = effect.Parameters[LocalizedText.BeU()];
                    agitationParam = effect.Parameters[LocalizedText.Beu()];
                    alarmParam = effect.Parameters[LocalizedText.BeV()];
                    pulseParam = effect.Parameters[LocalizedText.Bev()];
                }
                catch
                {
                    effect = null;
                }
            }
            return effect != null && !effect.IsDisposed;
        }

        /// <summary>
        /// Motion is updated once per draw. Velocity counts only when an anchor already exists, the
        /// frame gap is between 0.0005 and 0.25 s, and the scaled move is under 400 units, so a
        /// teleport or a pause cannot fling the gauge.
        /// </summary>
        static void UpdateMotion(float delta, float rawDelta, Vector2 anchor, float anchorScale, float progress)
        {
            Vector2 velocity = Vector2.Zero;
            if (hasAnchor && rawDelta > 0.0005f && rawDelta < 0.25f)
            {
                Vector2 moved = (anchor - lastAnchor) * anchorScale;
                if (moved.LengthSquared() < 160000f)
                {
                    velocity = moved / rawDelta;
                }
            }
            lastAnchor = anchor;
            hasAnchor = true;
            // A drop in progress kicks the gauge itself. For a drop of 0.1, agitation rises by
            // 0.85, sway velocity changes by 2.6 in the alternating direction, and lift velocity
            // falls by 0.45.
            if (lastProgress >= 0f && progress < lastProgress - 0.0005f)
            {
                float drop = lastProgress - progress;
                agitation = Math.Min(1f, agitation + 0.35f + drop * 5f);
                swayVelocity += kickDirection * (1.2f + Math.Min(drop * 14f, 2.5f));
                liftVelocity -= 0.25f + Math.Min(drop * 2f, 0.4f);
                kickDirection = -kickDirection;
            }
            lastProgress = progress;
            // With a zero step, for example on the first frame, the anchor and the drop check are
            // still recorded but nothing is simulated.
            if (delta <= 0f)
            {
                return;
            }
            smoothedVelocity += (velocity - smoothedVelocity) * (1f - MathF.Exp(-5f * delta));
            // The jolt is the raw velocity minus its smoothed average. Steady movement therefore
            // fades out, and only sudden starts and stops tilt or lift the fill.
            Vector2 jolt = velocity - smoothedVelocity;
            float swayTarget = MathHelper.Clamp(jolt.X / SpeedRange, -1f, 1f) * SwayAmplitude;
            float liftTarget = MathHelper.Clamp(jolt.Y / SpeedRange, -1f, 1f) * 0.05f;
            // The springs are stiff, so they are integrated in sub-steps of at most 8 ms. A 1/60 s
            // frame uses 3 steps and the capped 0.1 s uses 13. Velocity is updated before position
            // in each step.
            int steps = Math.Max(1, (int)MathF.Ceiling(delta / 0.008f));
            float step = delta / steps;
            for (int i = 0; i < steps; i++)
            {
                swayVelocity += ((swayTarget - sway) * SwayStiffness - swayVelocity * 2.6f) * step;
                sway += swayVelocity * step;
                liftVelocity += ((liftTarget - lift) * LiftStiffness - liftVelocity * LiftDamping) * step;
                lift += liftVelocity * step;
            }
            sway = MathHelper.Clamp(sway, -0.6f, 0.6f);
            lift = MathHelper.Clamp(lift, -0.08f, 0.08f);
            // Agitation falls at 0.9 per second but never below the current jolt (full at 700
            // units/s) or the sway speed term. Heat rises faster while agitated or alarmed.
            agitation = Math.Max(Math.Max(MathHelper.Clamp(jolt.Length() / 700f, 0f, 1f), Math.Min(1f, Math.Abs(swayVelocity) * 0.35f)), agitation - delta * 0.9f);
            heat = (heat + delta * (0.45f + 1.9f * agitation + 0.6f * alarm)) % HeatWrap;
        }

        /// <summary>
        /// Sends the state to the effect and draws one quad the size of the halo. The batch has to
        /// be restarted in Immediate mode with the effect and no transform, so position and size
        /// are multiplied by the UI scale by hand. A Deferred batch with the UI matrix is then
        /// begun again for the layers after it.
        /// </summary>
        static void DrawShaded(SpriteBatch spriteBatch, Vector2 center, float size, float seconds, float pulse, float wobble)
        {
            // Any visible progress keeps at least 0.004 fill. The peak is sent separately only
            // when it exceeds the fill by more than 0.002, and otherwise matches it so no trail
            // shows.
            float fill = ((smoothedProgress > 0.001f) ? MathHelper.Clamp((smoothedProgress + wobble) * FillScale + lift, 0.004f, 1f) : 0f);
            float peak = ((peakProgress > smoothedProgress + 0.002f) ? MathHelper.Clamp(peakProgress * FillScale + lift, 0f, 1f) : fill);
            // Tilt is scaled down near empty so a thin layer barely slants. At progress 0.05 only
            // 40% of the sway comes through.
            float tilt = sway * MathHelper.Clamp(smoothedProgress * 8f, 0f, 1f);
            // Time goes to the shader modulo 3600 so the value stays small.
            timeParam?.SetValue(seconds % 3600f);
            heatParam?.SetValue(heat);
            fillParam?.SetValue(fill);
            peakParam?.SetValue(peak);
            tiltParam?.SetValue(tilt);
            agitationParam?.SetValue(0.25f + 0.75f * agitation);
            alarmParam?.SetValue(alarm);
            pulseParam?.SetValue(pulse);
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, effect);
            float uiScale = MainGame.GetUiScale();
            float haloSize = size * HaloScale * uiScale;
            spriteBatch.Draw(underlayTexture, center * uiScale - new Vector2(haloSize / 2f), (Rectangle?)null, Color.White, 0f, Vector2.Zero, haloSize / TextureSize, SpriteEffects.None, 0f);
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, MainGame.GetUiMatrix());
        }

        /// <summary>Progress fraction → first texture row of the drained fill (1 = full).</summary>
        static int FillRow(float progress)
        {
            // The fill spans 2×76.8 rows centred on row 96. Progress 1 gives row 19, 0.5 gives row
            // 96 and 0 gives row 173. A higher fraction means a higher first row.
            float half = 76.8f;
            float row = 96f + half - 2f * half * MathHelper.Clamp(progress, 0f, 1f);
            return (int)Math.Clamp(MathF.Round(row), 0f, 192f);
        }

        static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, float scale, float maxWidth, Color color)
        {
            // Null or empty text draws nothing.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            Vector2 measured = font.MeasureString(text);
            // Scale is only ever reduced. Text wider than maxWidth at the requested scale is
            // shrunk to exactly maxWidth, and narrower text keeps its scale.
            if (measured.X * scale > maxWidth)
            {
                scale = maxWidth / measured.X;
            }
            Vector2 origin = measured / 2f;
            // The outline is four black copies offset diagonally by at least one unit, with the
            // coloured text drawn last on top.
            float offset = Math.Max(1f, 1.6f * scale);
            spriteBatch.DrawString(font, text, position + new Vector2(-offset, -offset), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position + new Vector2(offset, -offset), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position + new Vector2(-offset, offset), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position + new Vector2(offset, offset), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, color, 0f, origin, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Counts below one million use the LocalizedText.DN() format. Larger counts are divided by
        /// a million, then by 1000 per step while at least 1000 and a larger suffix remains.
        /// 1,500,000 gives 1.5 with the first suffix, and 2,500,000,000 gives 2.5 with the second.
        /// The number format depends on the magnitude band: 100 or more, 10 or more, or below 10.
        /// </summary>
        static string FormatCount(long count)
        {
            if (count < 1000000L)
            {
                return count.ToString(LocalizedText.DN(), CultureInfo.InvariantCulture);
            }
            string[] suffixes = new string[5]
            {
                LocalizedText.azs(),
                LocalizedText.azQ(),
                LocalizedText.BEr(),
                LocalizedText.BeW(),
                LocalizedText.Bew()
            };
            double scaled = count / 1000000.0;
            int index = 0;
            // At the last suffix the division stops, so very large counts keep a number of 1000 or
            // more.
            while (scaled >= 1000.0 && index < suffixes.Length - 1)
            {
                scaled /= 1000.0;
                index++;
            }
            string format = ((scaled >= 100.0) ? LocalizedText.Dr() : ((scaled >= 10.0) ? LocalizedText.jX() : LocalizedText.agL()));
            return scaled.ToString(format, CultureInfo.InvariantCulture) + suffixes[index];
        }

        #endregion

        #region Texture generation

        /// <summary>
        /// Rebuilds the whole set if the emblem texture is missing or disposed. If any build
        /// throws, emblemTexture is cleared so DrawGauge skips drawing and the next call tries
        /// again.
        /// </summary>
        static void EnsureTextures(GraphicsDevice device)
        {
            if (emblemTexture != null && !emblemTexture.IsDisposed)
            {
                return;
            }
            try
            {
                underlayTexture = BuildTexture(device, TextureSize, Underlay);
                fillTexture = BuildTexture(device, TextureSize, Glass);
                glintTexture = BuildTexture(device, TextureSize, Glint);
                rimTexture = BuildTexture(device, TextureSize, Rim);
                haloTexture = BuildTexture(device, TextureSize, Halo);
                emblemBackTexture = BuildTexture(device, TextureSize, EmblemBack);
                emblemSheenTexture = BuildTexture(device, TextureSize, EmblemSheen);
                emblemTexture = BuildTexture(device, TextureSize, Emblem);
            }
            catch
            {
                emblemTexture = null;
            }
        }

        /// <summary>
        /// Turns a function on normalized coordinates (-1..1, with y pointing down) into a texture.
        /// Each pixel averages a 3×3 grid of samples for antialiasing. Colour is multiplied by
        /// alpha before averaging, so the result is premultiplied, which suits AlphaBlend.
        /// </summary>
        static Texture2D BuildTexture(GraphicsDevice device, int size, Func<float, float, Vector4> shader)
        {
            Color[] pixels = new Color[size * size];
            for (int row = 0; row < size; row++)
            {
                for (int column = 0; column < size; column++)
                {
                    Vector4 sum = Vector4.Zero;
                    for (int sy = 0; sy < 3; sy++)
                    {
                        for (int sx = 0; sx < 3; sx++)
                        {
                            float x = (column + (sx + 0.5f) / 3f) / size * 2f - 1f;
                            float y = (row + (sy + 0.5f) / 3f) / size * 2f - 1f;
                            Vector4 sample = shader(x, y);
                            sum += new Vector4(sample.X * sample.W, sample.Y * sample.W, sample.Z * sample.W, sample.W);
                        }
                    }
                    sum /= 9f;
                    pixels[row * size + column] = new Color(sum.X, sum.Y, sum.Z, sum.W);
                }
            }
            Texture2D texture = new Texture2D(device, size, size);
            texture.SetData(pixels);
            return texture;
        }

        /// <summary>
        /// Scales every vertex away from or toward the pivot. A factor below 1 shrinks the polygon
        /// about it, and above 1 enlarges it.
        /// </summary>
        static Vector2[] ScalePolygon(Vector2[] points, float factor, Vector2 pivot)
        {
            Vector2[] result = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                result[i] = pivot + (points[i] - pivot) * factor;
            }
            return result;
        }

        /// <summary>Even-odd ray-casting point-in-polygon test.</summary>
        static bool ContainsPoint(Vector2[] polygon, float x, float y)
        {
            bool inside = false;
            int i = 0;
            int previous = polygon.Length - 1;
            while (i < polygon.Length)
            {
                Vector2 current = polygon[i];
                Vector2 last = polygon[previous];
                // The crossing is counted only when the edge straddles the scanline y. This
                // condition also rules out horizontal edges before the division is reached.
                if (current.Y > y != last.Y > y && x < (last.X - current.X) * (y - current.Y) / (last.Y - current.Y) + current.X)
                {
                    inside = !inside;
                }
                previous = i++;
            }
            return inside;
        }

        /// <summary>
        /// Checks the signs of the three edge cross products. The point is inside when they don't
        /// disagree, so points on an edge or vertex count as inside for either winding.
        /// </summary>
        static bool InTriangle(Vector2 a, Vector2 b, Vector2 c, float x, float y)
        {
            float d1 = (x - b.X) * (a.Y - b.Y) - (a.X - b.X) * (y - b.Y);
            float d2 = (x - c.X) * (b.Y - c.Y) - (b.X - c.X) * (y - c.Y);
            float d3 = (x - a.X) * (c.Y - a.Y) - (c.X - a.X) * (y - a.Y);
            bool hasNegative = d1 < 0f || d2 < 0f || d3 < 0f;
            bool hasPositive = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(hasNegative && hasPositive);
        }

        static float DistanceToSegment(Vector2 start, Vector2 end, float x, float y)
        {
            Vector2 segment = end - start;
            Vector2 offset = new Vector2(x, y) - start;
            // The projection is clamped to the segment's ends. The 1e-6 floor avoids dividing by
            // zero when the segment has zero length.
            float along = MathHelper.Clamp(Vector2.Dot(offset, segment) / Math.Max(1E-06f, segment.LengthSquared()), 0f, 1f);
            return (offset - segment * along).Length();
        }

        /// <summary>
        /// Maps a direction to 0..1 brightness, with light from the upper left (y down). A
        /// zero-length direction returns the neutral 0.5.
        /// </summary>
        static float Lighting(Vector2 direction)
        {
            if (direction.LengthSquared() < 1E-08f)
            {
                return 0.5f;
            }
            direction.Normalize();
            return Vector2.Dot(direction, new Vector2(-0.55f, -0.83f)) * 0.5f + 0.5f;
        }

        static Vector4 Rgb(float r, float g, float b, float a = 1f)
        {
            return new Vector4(r / 255f, g / 255f, b / 255f, a);
        }

        static Vector4 Mix(Vector4 from, Vector4 to, float amount)
        {
            return Vector4.Lerp(from, to, MathHelper.Clamp(amount, 0f, 1f));
        }

        // Faceted emblem: lit inner facets and a bevelled border, grey so it can be tinted.
        static Vector4 Emblem(float x, float y)
        {
            // Outside the outline the result is fully transparent. Inside, a pixel belongs either
            // to the inner face or to the bevelled border ring.
            if (!ContainsPoint(Outline, x, y))
            {
                return Vector4.Zero;
            }
            int count = Outline.Length;
            float shade;
            if (ContainsPoint(InnerOutline, x, y))
            {
                shade = 0.7f;
                // The inner face is a fan of triangles from Center to each inner edge. Alternate
                // facets are raised or lowered by a fixed amount, and each is lit by its edge
                // midpoint's direction from Center.
                for (int i = 0; i < count; i++)
                {
                    Vector2 from = InnerOutline[i];
                    Vector2 to = InnerOutline[(i + 1) % count];
                    if (InTriangle(Center, from, to, x, y))
                    {
                        float facet = ((i % 2 == 0) ? 0.16f : -0.1f);
                        shade = 0.62f + facet + 0.22f * Lighting((from + to) * 0.5f - Center);
                        break;
                    }
                }
            }
            else
            {
                shade = 0.5f;
                // Each border facet is the quad between an outer edge and the matching inner edge,
                // tested as two triangles. It has a stronger light term than the face, so the
                // bevel reads clearly.
                for (int i = 0; i < count; i++)
                {
                    int next = (i + 1) % count;
                    if (InTriangle(Outline[i], Outline[next], InnerOutline[next], x, y) || InTriangle(Outline[i], InnerOutline[next], InnerOutline[i], x, y))
                    {
                        float facet = ((i % 2 == 0) ? -0.06f : 0.07f);
                        shade = 0.3f + facet + 0.58f * Lighting((Outline[i] + Outline[next]) * 0.5f - Center);
                        break;
                    }
                }
            }
            shade *= 1f - 0.18f * MathHelper.Clamp((y - OutlineTop) / (OutlineBottom - OutlineTop), 0f, 1f);
            float value = MathHelper.Clamp(shade, 0.08f, 1f);
            // The emblem is greyscale with at least 0.08 brightness, so the tint colour passed in
            // DrawGauge sets its hue.
            return new Vector4(value, value, value, 1f);
        }

        static Vector4 EmblemBack(float x, float y)
        {
            if (!ContainsPoint(ShadowOutline, x, y))
            {
                return Vector4.Zero;
            }
            // The band between the border and shadow outlines is a flat dark colour. Inside the
            // border the colour blends between two reds by lighting toward the pixel position.
            if (!ContainsPoint(BorderOutline, x, y))
            {
                return new Vector4(0.078431375f, 0.007843138f, 0.023529412f, 1f);
            }
            float light = Lighting(new Vector2(x, y));
            return Vector4.Lerp(new Vector4(0.27450982f, 0.019607844f, 0.05490196f, 1f), new Vector4(0.5019608f, 0.047058824f, 0.101960786f, 1f), light);
        }

        static Vector4 EmblemSheen(float x, float y)
        {
            if (!ContainsPoint(Outline, x, y))
            {
                return Vector4.Zero;
            }
            int count = Outline.Length;
            // Distance to the nearest facet line: the inner outline edges, the spokes from outer
            // to inner vertices, and the lines from Center. Center distances are multiplied by
            // 1.6, which makes those lines thinner.
            float distance = 10f;
            for (int i = 0; i < count; i++)
            {
                int next = (i + 1) % count;
                distance = Math.Min(distance, DistanceToSegment(InnerOutline[i], InnerOutline[next], x, y));
                distance = Math.Min(distance, DistanceToSegment(Outline[i], InnerOutline[i], x, y));
                distance = Math.Min(distance, DistanceToSegment(Center, InnerOutline[i], x, y) * 1.6f);
            }
            // A Gaussian on that distance draws thin bright lines, dimmed on the unlit side. Two
            // fixed Gaussian spots add sparkles near the upper corners.
            float lines = MathF.Exp(-(distance * distance) / 0.000121f) * 0.55f;
            lines *= 0.35f + 0.65f * Lighting(new Vector2(x, y) - Center);
            float dx1 = x + 0.3696f;
            float dy1 = y + 0.42f;
            float dx2 = x - 0.43679997f;
            float dy2 = y + 0.47039998f;
            float sparkle = 0.95f * MathF.Exp(-(dx1 * dx1 + dy1 * dy1) / 0.004f) + 0.55f * MathF.Exp(-(dx2 * dx2 + dy2 * dy2) / 0.002f);
            return new Vector4(1f, 1f, 1f, MathHelper.Clamp(lines + sparkle, 0f, 1f));
        }

        static Vector4 Halo(float x, float y)
        {
            // Radius is multiplied by HaloScale, so in the 1.5× enlarged sprite the ring sits at
            // 0.95 of the gauge's half-size. Inside the ring it fades faster than outside.
            float ring = MathF.Sqrt(x * x + y * y) * HaloScale - 0.95f;
            float glow = ((ring < 0f) ? MathF.Exp(-(ring * ring) / 0.02f) : MathF.Exp(-(ring * ring) / 0.035f));
            return new Vector4(1f, 1f, 1f, MathHelper.Clamp(glow, 0f, 1f));
        }

        static Vector4 Underlay(float x, float y)
        {
            float radius = MathF.Sqrt(x * x + y * y);
            // The 0.82 cut-off lies just beyond DiscRadius. The gradient runs from the center
            // colour to the edge colour and stays at the edge colour past DiscRadius.
            if (radius > 0.82f)
            {
                return Vector4.Zero;
            }
            Vector4 color = Mix(Rgb(30f, 14f, 30f), Rgb(8f, 10f, 20f), radius / DiscRadius);
            color.W = 0.96f;
            return color;
        }

        static Vector4 Glass(float x, float y)
        {
            float radius = MathF.Sqrt(x * x + y * y);
            // A greyscale disc that DrawGauge tints per slice. It darkens toward the rim and in
            // the lower half and has a soft highlight below and right of center.
            if (radius > 0.81f)
            {
                return Vector4.Zero;
            }
            float t = radius / DiscRadius;
            float shade = (1f - 0.42f * t * t) * (1f - 0.22f * Math.Max(0f, y / DiscRadius));
            float hx = x - 0.22f;
            float hy = y - 0.3f;
            float value = MathHelper.Clamp(shade + 0.16f * MathF.Exp(-(hx * hx + hy * hy) / 0.06f), 0f, 1f);
            return new Vector4(value, value, value, 1f);
        }

        static Vector4 Glint(float x, float y)
        {
            float radius = MathF.Sqrt(x * x + y * y);
            if (radius > DiscRadius)
            {
                return Vector4.Zero;
            }
            // The arc highlight is a Gaussian band around radius 0.58, centred on one angle. The
            // wrapped angle is multiplied by 0.58 so the band spreads wider around the circle.
            float angle = MathHelper.WrapAngle(MathF.Atan2(y, x) + 2.3561945f) * 0.58f;
            float dr = radius - 0.58f;
            float arc = MathF.Exp(-(angle * angle) / 0.0361f - dr * dr / 0.003025f);
            float sx = x + 0.2f;
            float sy = y + 0.5f;
            float spot = MathF.Exp(-(sx * sx + sy * sy) / 0.006f);
            float bx = x - 0.34f;
            float by = y - 0.4f;
            float bounce = MathF.Exp(-(bx * bx + by * by) / 0.03f);
            // A small spot and a faint bounce light are added to the arc, and alpha is capped at
            // 0.9 so the fill shows through.
            float alpha = MathHelper.Clamp(0.55f * arc + 0.75f * spot + 0.14f * bounce, 0f, 0.9f);
            return new Vector4(1f, 1f, 1f, alpha);
        }

        // Bronze rim with rivets, drawn over the disc edge.
        static Vector4 Rim(float x, float y)
        {
            float radius = MathF.Sqrt(x * x + y * y);
            if (radius < 0.78f || radius > RimOuter)
            {
                return Vector4.Zero;
            }
            float band = (radius - 0.78f) / 0.19f;
            Vector4 dark = Rgb(10f, 6f, 4f);
            // A thin dark line runs along each edge of the rim band, the outer and inner 11% of
            // its width.
            if (band < 0.11f || band > 0.89f)
            {
                return dark;
            }
            float across = (band - 0.11f) / 0.78f;
            // bulge peaks mid-band, which shapes the rim as rounded. The tone picks one of two
            // colour ramps and adds a bright line near the inner side.
            float bulge = MathF.Sin(across * MathF.PI);
            float nx = ((radius > 0.0001f) ? (x / radius) : 0f);
            float ny = ((radius > 0.0001f) ? (y / radius) : 0f);
            float light = (nx * -0.6f + ny * -0.8f) * 0.5f + 0.5f;
            float tone = MathHelper.Clamp(0.08f + 0.42f * light + 0.4f * bulge * (0.35f + 0.65f * light), 0f, 1f);
            Vector4 color = ((tone < 0.55f) ? Mix(Rgb(20f, 11f, 7f), Rgb(66f, 40f, 24f), tone / 0.55f) : Mix(Rgb(66f, 40f, 24f), Rgb(132f, 88f, 52f), (tone - 0.55f) / 0.45f));
            float edge = MathF.Exp(-((across - 0.16f) * (across - 0.16f)) / 0.006f);
            color = Mix(color, Rgb(176f, 122f, 70f), 0.6f * edge * (0.55f + 0.45f * light));
            // notch is the angle to the nearest quarter turn, so four rivets sit at 0, 90, 180 and
            // 270 degrees, centred 58% across the band. Each is a bright disc ringed in dark.
            float notch = MathF.Abs(MathHelper.WrapAngle(MathF.Atan2(y, x) * 4f)) / 4f;
            float rivet = MathF.Sqrt(notch * notch * radius * radius + (across - 0.58f) * (across - 0.58f) * 0.03f);
            if (rivet < 0.045f)
            {
                color = ((rivet < 0.03f) ? Rgb(196f, 146f, 92f) : Rgb(10f, 6f, 4f));
            }
            return color;
        }

        #endregion
    }
}
