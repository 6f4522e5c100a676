/*
 * Draws a caster's visual effects with a SpriteBatch: a pulsing elliptical aura with drifting
 * sparks, arc slashes swept along an ellipse, projectile trails with flame or glow heads, a rising
 * title text and a boxed gauge bar with ratio and level labels. Spark state lives in
 * modifierHistory and intensity. EmitSparks adds sparks and raises intensity while there is a
 * movement direction, UpdateSparks ages, moves and culls sparks and lowers intensity, and DrawAura
 * reads both. Positions go through IsoGrid.WorldToScreen whenever isometric mode is on. Small
 * static caches let the gauge bar reuse label strings for repeated values.
 */
using System;
using System.Collections.Generic;

using App.Strings;
using EvvaBex;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// Caster visuals: spark aura, orbiting arc slashes, projectile trails, title text and the gauge bar.
    /// </summary>
    public partial class Caster
    {
        static readonly List<SpellCast> ActiveEffects = new List<SpellCast>();
        static long lastCastId = -1L;
        static readonly Color EmberColor = new Color(235, 70, 45);
        static readonly Color ArcaneGlow = new Color(255, 160, 70);
        internal static readonly Color ArcColor = new Color(110, 175, 255);
        internal static readonly Color ArcaneColor = new Color(190, 120, 255);
        static readonly Color AuraColor = new Color(190, 170, 255);
        internal static readonly Color AuraTint = new Color(185, 110, 255);
        internal static readonly Color ChillColor = new Color(70, 25, 120);
        /// <summary>
        /// These three arrays form one eight-slot cache: slot i maps the pair (cacheKeysA[i],
        /// cacheKeysB[i]) to cacheTexts[i], and a null text marks a slot that has never been
        /// filled.
        /// </summary>
        static readonly long[] cacheKeysA = new long[8];
        static readonly long[] cacheKeysB = new long[8];
        static readonly string[] cacheTexts = new string[8];
        /// <summary>
        /// Indexed directly by value for 0 through 255 and filled lazily by GetCachedNumberText.
        /// </summary>
        static readonly string[] numberTextCache = new string[256];

        /// <summary>
        /// Per-class vertical scale of the aura anchor.
        /// </summary>
        internal float GetClassScale()
        {
            // The returned scale only feeds GetAuraOffset, where 0.5 maps to no vertical offset.
            switch (GetHeroClass())
            {
                case HeroClass.Tank:    return 0.73f;
                case HeroClass.Holy:    return 0.66f;
                case HeroClass.Shadow:  return 0.74f;
                case HeroClass.Warrior: return 0.74f;
                default:                return 0.75f;
            }
        }

        /// <summary>
        /// Screen offset from the hero position to the drawn aura center.
        /// </summary>
        Vector2 GetAuraOffset()
        {
            // Example: Tank gives (0.73 - 0.5) * 497 = 114.31 pixels down from the hero position,
            // Holy gives 79.52, and the default of 0.75 gives 124.25.
            return new Vector2(0f, (GetClassScale() - 0.5f) * 497f);
        }

        void UpdateSparks(float dt)
        {
            // Intensity falls by 4 per second, so with no emission a full aura (1) vanishes in
            // 0.25 s; EmitSparks raises it twice as fast.
            intensity = MathHelper.Clamp(intensity - dt * 4f, 0f, 1f);
            // Walks backwards so that RemoveAt does not shift entries that are still to be
            // visited.
            for (int i = modifierHistory.Count - 1; i >= 0; i--)
            {
                // Each spark is stored as a QuadSegment: Width is its age, Padding its lifetime,
                // Start its position, End its velocity, Depth its size and IsActive marks a bright
                // spark.
                QuadSegment spark = modifierHistory[i];
                spark.Width += dt;
                spark.Start += spark.End * dt;
                // Damps velocity each frame; at dt = 1/60 the factor is about 0.958.
                spark.End *= 1f - 2.5f * dt;
                if (spark.Width >= spark.Padding)
                {
                    modifierHistory.RemoveAt(i);
                }
                else
                {
                    // The spark is a value copy, so the aged and moved copy must be written back
                    // or the changes are lost.
                    modifierHistory[i] = spark;
                }
            }
        }

        void EmitSparks(Vector2 direction, float dt)
        {
            // A zero direction emits nothing and does not raise intensity, so the aura fades out
            // through UpdateSparks.
            if (direction == Vector2.Zero)
                return;

            intensity = MathHelper.Clamp(intensity + dt * 8f, 0f, 1f);
            // The accumulator makes spawning follow elapsed time rather than frame count; one long
            // frame can spawn several batches in the loop below.
            spawnAccumulator += dt;
            Random rng = GameSession.GetInstance().random;
            // The direction rotated by 90 degrees; the two emitters sit 26 units to either side of
            // Position along it.
            Vector2 side = new Vector2(-direction.Y, direction.X);
            while (spawnAccumulator >= SpawnInterval)
            {
                spawnAccumulator -= SpawnInterval;
                // s takes only -1 and 1, so each interval spawns 2 emitters times 4 sparks, 8
                // sparks in all.
                for (int s = -1; s <= 1; s += 2)
                {
                    Vector2 emitter = Position + side * (s * 26f);
                    for (int k = 0; k < 4; k++)
                    {
                        float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
                        Vector2 dir = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                        float speed = 90f + (float)rng.NextDouble() * 140f;
                        QuadSegment spark = default;
                        // Sparks start 6 to 20 units from their emitter in a random direction.
                        spark.Start = emitter + dir * (6f + (float)rng.NextDouble() * 14f);
                        // Speed 90 to 230 outward, minus 60 along the movement direction, so the
                        // spark cloud drifts backwards relative to travel.
                        spark.End = dir * speed - direction * 60f;
                        spark.Width = 0f;
                        // Lifetime 0.75 to 1.1 s, size 4 to 9 pixels, and about 30 percent of
                        // sparks are drawn bright.
                        spark.Padding = 0.75f + (float)rng.NextDouble() * 0.35f;
                        spark.Depth = 4f + (float)rng.NextDouble() * 5f;
                        spark.IsActive = rng.NextDouble() < 0.3;
                        modifierHistory.Add(spark);
                    }
                }
                // New sparks are appended, so index 0 holds the oldest; the list is cut back to
                // 420 after every batch.
                while (modifierHistory.Count > 420)
                {
                    modifierHistory.RemoveAt(0);
                }
            }
        }

        void DrawAura(SpriteBatch sb)
        {
            // Without the pixel texture nothing is drawn, neither the aura body nor the sparks.
            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            if (pixel == null)
                return;

            Color col = ItemCatalog.GetClassColor(GetHeroClass());
            Vector2 offset = GetAuraOffset();
            // The aura body is skipped when faint or when IsDead2 is true, but existing sparks
            // below still draw.
            if (intensity > 0.01f && !IsDead2())
            {
                Vector2 center = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(Position.X, Position.Y) : Position) + offset;
                // Pulse ranges from 0.8 to 1.0.
                float pulse = 0.9f + 0.1f * MathF.Sin(pulsePhase * 9f);
                // The ellipse is half as tall as wide. Example: intensity 1 and pulse 1 give
                // radiusX 95, radiusY 47.5, rows 47, so 95 one-pixel horizontal lines are drawn.
                float radiusX = 95f * pulse * intensity;
                float radiusY = radiusX * 0.5f;
                int rows = (int)radiusY;
                for (int row = -rows; row <= rows; row++)
                {
                    float ny = row / radiusY;
                    // Half-width from the ellipse equation; Max keeps the square root argument
                    // non-negative. Row 47 of the example: ny is about 0.99, giving a half-width
                    // near 13.7 pixels.
                    float halfWidth = radiusX * MathF.Sqrt(Math.Max(0f, 1f - ny * ny));
                    if (halfWidth < 1f)
                        continue;
                    // Alpha scales from 40 percent at the top and bottom edges to 100 percent on
                    // the middle row, times 0.16 * intensity.
                    float falloff = 1f - MathF.Abs(ny);
                    sb.Draw(pixel, new Rectangle((int)(center.X - halfWidth), (int)center.Y + row, (int)(halfWidth * 2f), 1), col * (0.16f * intensity * (0.4f + 0.6f * falloff)));
                }

                // 40 small 3x3 dots outline the ellipse in a colour halfway to white.
                const int RimPoints = 40;
                for (int i = 0; i < RimPoints; i++)
                {
                    float a = MathHelper.TwoPi * i / RimPoints;
                    Vector2 rim = center + new Vector2(MathF.Cos(a) * radiusX, MathF.Sin(a) * radiusY);
                    sb.Draw(pixel, new Rectangle((int)rim.X - 1, (int)rim.Y - 1, 3, 3), Color.Lerp(col, Color.White, 0.5f) * (0.45f * intensity));
                }
            }

            foreach (QuadSegment spark in modifierHistory)
            {
                // t is normalized age from 0 to 1; sparks shrink to half size and fade out as t
                // approaches 1.
                float t = spark.Width / spark.Padding;
                float life = 1f - t;
                Vector2 sp = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(spark.Start.X, spark.Start.Y) : spark.Start) + offset;
                int size = Math.Max(2, (int)(spark.Depth * (1f - 0.5f * t)));
                Color sparkColor = spark.IsActive
                    ? Color.Lerp(Color.White, col, t * 0.7f)
                    : Color.Lerp(Color.Lerp(col, Color.White, 0.25f), col * 0.6f, t);
                sb.Draw(pixel, new Rectangle((int)sp.X - size / 2, (int)sp.Y - size / 2, size, size), sparkColor * (0.95f * life));
            }
        }

        void DrawArcs(SpriteBatch sb, Vector2 center)
        {
            // The anchor is filled before the empty check and passed by reference to GetOrbitPoint
            // for every point of every arc.
            PositionHandle anchor = default;
            anchor.Position = center;
            if (Slashes.Count == 0)
                return;

            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            Texture2D glow = GameSession.GetInstance().textures.GetTexture282();
            if (pixel == null)
                return;

            foreach (ArcBolt arc in Slashes)
            {
                float t = MathHelper.Clamp(arc.Elapsed / arc.Duration, 0f, 1f);
                // Quadratic ease-out: t = 0.5 gives 0.75, so arcs move fast at first and slow at
                // the end.
                float eased = 1f - (1f - t) * (1f - t);
                float sign = arc.Reversed ? -1f : 1f;
                // The head starts 1.25 rad behind Angle, against the sweep direction, and travels
                // 2.5 rad. Example with sign 1 and t 0.5: head = Angle - 1.25 + 1.875 = Angle +
                // 0.625.
                float head = arc.Angle - sign * 2.5f * 0.5f + sign * eased * 2.5f;
                // The trailing length grows with eased and caps at 1.9 rad, reached at eased 0.76;
                // arcs shorter than 0.05 rad are not drawn.
                float sweep = Math.Min(eased * 2.5f, 1.9f);
                if (sweep < 0.05f)
                    continue;

                // Full opacity until 70 percent of the duration, then falls off linearly by (t -
                // 0.7) / BetaFactor.
                float fade = t < 0.7f ? 1f : 1f - (t - 0.7f) / BetaFactor;
                Vector2 prev = GetOrbitPoint(head, ref anchor);
                // Walks 18 steps from the head back along the sweep; n drops from 17/18 to 0, so
                // width runs from about 24.4 down to 3 and alpha tapers toward the tail.
                for (int i = 1; i <= 18; i++)
                {
                    float n = 1f - i / 18f;
                    Vector2 cur = GetOrbitPoint(head - sign * sweep * i / 18f, ref anchor);
                    Vector2 delta = cur - prev;
                    float len = delta.Length();
                    // Too-short steps are skipped, but prev still advances so the next segment
                    // starts at the right point.
                    if (len > BetaFactor)
                    {
                        float stepAngle = MathF.Atan2(delta.Y, delta.X);
                        float width = 3f + 24f * n * n;
                        // The 1x1 pixel is stretched to the segment length plus 1, which overlaps
                        // the joints; origin (0, 0.5) centers its width on the line. A thinner
                        // white core follows.
                        sb.Draw(pixel, prev, null, arc.Tint * (0.8f * fade * n), stepAngle, new Vector2(0f, 0.5f), new Vector2(len + 1f, width), SpriteEffects.None, 0f);
                        sb.Draw(pixel, prev, null, Color.White * (0.75f * fade * n * n), stepAngle, new Vector2(0f, 0.5f), new Vector2(len + 1f, Math.Max(2f, width * 0.35f)), SpriteEffects.None, 0f);
                    }
                    prev = cur;
                }

                if (glow != null)
                {
                    Vector2 glowOrigin = new Vector2(glow.Width / 2f, glow.Height / 2f);
                    // Two glow layers at the head: a tinted halo at 1.5 scale, then a white core
                    // at 0.8.
                    Vector2 tip = GetOrbitPoint(head, ref anchor);
                    sb.Draw(glow, tip, null, arc.Tint * (0.6f * fade), 0f, glowOrigin, 1.5f, SpriteEffects.None, 0f);
                    sb.Draw(glow, tip, null, Color.White * (0.9f * fade), 0f, glowOrigin, 0.8f, SpriteEffects.None, 0f);
                }
            }
        }

        void DrawTrails(SpriteBatch sb)
        {
            if (projectiles.Count == 0)
                return;

            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            Texture2D glow = GameSession.GetInstance().textures.GetTexture282();
            // Total elapsed time drives the glow pulse, ember orbit and flame animation of every
            // projectile.
            float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            foreach (ProjectileData p in projectiles)
            {
                // Traveled and Range are passed as drawX and halfH, which set flame length and
                // fade in DrawTrailSegment.
                DrawTrailSegment(sb, pixel, glow, time, p.Position, p.Direction, p.Scale, p.IsFlame, p.Size, p.Tint, p.Trail, p.Seed, p.Traveled, p.Range, p.FullIntensity);
            }
        }

        /// <summary>
        /// Draws a projectile's fading trail and its head: a flame burst for flame
        /// projectiles, otherwise a pulsing glow ball with two orbiting embers.
        /// </summary>
        internal static void DrawTrailSegment(SpriteBatch sb, Texture2D pixel, Texture2D scatterGlow,
            float waveTime, Vector2 liquidCenter, Vector2 forwardWorld, float scale, bool catching, float size,
            Color? tint, List<Vector2> particleTrail, int seed, float drawX, float halfH, bool fullIntensity)
        {
            // Without a tint a fixed green is used; with one, the fringe is the tint moved 45
            // percent toward black.
            Color col = tint ?? new Color(140, 235, 170);
            Color fringe = tint.HasValue ? Color.Lerp(tint.Value, Color.Black, 0.45f) : new Color(60, 170, 130);

            // Flame projectiles (catching true) draw no trail, and at least two points are needed
            // to form a segment.
            if (pixel != null && particleTrail != null && particleTrail.Count >= 2 && !catching)
            {
                Vector2 wpPrev = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(particleTrail[0].X, particleTrail[0].Y) : particleTrail[0];
                for (int i = 1; i < particleTrail.Count; i++)
                {
                    // Weight rises toward the end of the list. Example with 5 points: i = 1 gives
                    // 0.4 and i = 4 gives 1.0, so later segments are wider, brighter and closer to
                    // col.
                    float t = (i + 1f) / particleTrail.Count;
                    Vector2 wpCur = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(particleTrail[i].X, particleTrail[i].Y) : particleTrail[i];
                    Vector2 d = wpCur - wpPrev;
                    float len = d.Length();
                    // Segments of 0.5 pixel or less are skipped, but wpPrev still advances.
                    if (len > 0.5f)
                    {
                        float ang = (float)Math.Atan2(d.Y, d.X);
                        // Width runs from 3 to 18 pixels, times scale.
                        float w = (3f + 15f * t) * scale;
                        Color ice = Color.Lerp(fringe, col, t);
                        sb.Draw(pixel, wpPrev, null, ice * (0.55f * t), ang, new Vector2(0, 0.5f), new Vector2(len, w), SpriteEffects.None, 0f);
                        sb.Draw(pixel, wpPrev, null, Color.White * (0.6f * t), ang, new Vector2(0, 0.5f), new Vector2(len, Math.Max(2f, w * BetaFactor)), SpriteEffects.None, 0f);
                    }
                    wpPrev = wpCur;
                }
            }

            Vector2 wp = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(liquidCenter.X, liquidCenter.Y) : liquidCenter;
            // Heading angle of forwardWorld in radians, used to rotate the glow sprites.
            float forwardMag = (float)Math.Atan2(forwardWorld.Y, forwardWorld.X);
            if (catching && pixel != null)
            {
                // Projecting a point one forward step ahead and subtracting the projected center
                // turns the world direction into a screen direction without the projection's
                // offset.
                Vector2 forwardScreen = IsoGrid.IsometricEnabled
                    ? IsoGrid.WorldToScreen(liquidCenter.X + forwardWorld.X, liquidCenter.Y + forwardWorld.Y) - wp
                    : forwardWorld;
                // Example: after 65 units traveled the flame is at half length; from 130 units on
                // it is full length, and it never drops below 0.35.
                float flameLength = MathHelper.Clamp(drawX / 130f, 0.35f, 1f);
                // Fades over the last 260 units of range. Example: range 600 and 470 traveled give
                // 0.5; fullIntensity skips the fade.
                float intensity = fullIntensity ? 1f : MathHelper.Clamp((halfH - drawX) / 260f, 0f, 1f);
                // The seed shifts the animation time so projectiles do not flicker in step; scale
                // 2.5 or more asks for 2 layers. Returning here means flame projectiles get no
                // glow head.
                DrawFireburst(sb, pixel, scatterGlow, wp, forwardScreen, scale, col, waveTime + seed * 0.01f, intensity, size, flameLength, scale >= 2.5f ? 2 : 1, seed);
                return;
            }

            // Without the glow texture a non-flame projectile shows only its trail.
            if (scatterGlow != null)
            {
                Vector2 catchOrigin = new Vector2(scatterGlow.Width / 2f, scatterGlow.Height / 2f);
                // The outer halo swells and shrinks by up to 18 percent, phase-shifted by seed.
                float bulb = 1f + 0.18f * MathF.Sin(waveTime * RingWidth + seed);
                sb.Draw(scatterGlow, wp, null, col * 0.25f, forwardMag, catchOrigin, 3.8f * scale * bulb, SpriteEffects.None, 0f);
                sb.Draw(scatterGlow, wp, null, col * 0.55f, forwardMag, catchOrigin, 2.4f * scale, SpriteEffects.None, 0f);
                float ember = waveTime * 10f + seed * 0.4f;
                for (int k = 0; k < 2; k++)
                {
                    float a = ember + k * MathHelper.Pi;
                    // Two embers half a turn apart orbit at 10 rad/s on an ellipse 26 * scale wide
                    // and 60 percent as tall.
                    Vector2 sp = wp + new Vector2(MathF.Cos(a), MathF.Sin(a) * 0.6f) * 26f * scale;
                    sb.Draw(scatterGlow, sp, null, Color.White * 0.8f, 0f, catchOrigin, 0.45f * scale, SpriteEffects.None, 0f);
                }
                // Drawn from the outer halo inward so the white core at 1.25 scale ends on top.
                sb.Draw(scatterGlow, wp + forwardWorld * 8f, null, Color.White * 0.85f, forwardMag, catchOrigin, 1.5f * scale, SpriteEffects.None, 0f);
                sb.Draw(scatterGlow, wp, null, Color.White, forwardMag, catchOrigin, 1.25f * scale, SpriteEffects.None, 0f);
            }
        }

        internal static void SpawnTrailParticle(Vector2 position, Vector2 direction, float scale, bool wide, Color? tint, int index)
        {
            // Odd indices spawn nothing, so at most every second call emits a particle.
            if (index % 2 != 0)
                return;

            // Sideways velocity is random within plus or minus half the width. Example: wide at
            // scale 1 gives up to 95 either way, otherwise up to 45 regardless of scale.
            Vector2 spread = new Vector2(-direction.Y, direction.X) * ((float)GameSession.GetInstance().random.NextDouble() - 0.5f) * (wide ? 190f * scale : 90f);
            ParticleSystem fx = GameSession.GetInstance().GetParticleSystem();
            if (fx == null)
                return;

            // Indices divisible by 6 are white; since odd indices already returned, one in three
            // spawned particles is white.
            Color color = index % 6 != 0 ? tint ?? new Color(150, 240, 170) : Color.White;
            // Particles also move backwards at 120 along the direction, away from travel.
            fx.SpawnCustomParticle(position, spread - direction * 120f, 0.35f, color, 5f * scale, 1f, 0f);
        }

        void DrawTitle(SpriteBatch sb, Vector2 anchor)
        {
            // The title only shows while BoostTimer is positive.
            if (BoostTimer <= 0f)
                return;

            SpriteFont font = GameSession.GetInstance().Font;
            if (font == null)
                return;

            // t is 1 at a timer of 1.8 and 0 at expiry. Alpha stays full until t is about 0.77,
            // then fades. Example: timer 0.9 gives t 0.5, alpha 0.65, rise 35 px and scale 1.5.
            float t = BoostTimer / 1.8f;
            float alpha = MathHelper.Clamp(t * 1.3f, 0f, 1f);
            float rise = (1f - t) * 70f;
            string text = StringTable.TitleText();
            float scale = 1.3f + (1f - t) * 0.4f;
            Vector2 textSize = font.MeasureString(text) * scale;
            // Centered horizontally on the anchor, 308.14 px above it, and lifted further as the
            // timer runs down.
            Vector2 pos = new Vector2(anchor.X - textSize.X / 2f, anchor.Y - 308.14f - rise);
            // The shadow is drawn first, 2 px down and right, so the gold text covers it.
            sb.DrawString(font, text, pos + new Vector2(2f, 2f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            sb.DrawString(font, text, pos, new Color(255, 230, 120) * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        static string GetCachedRatioText(long current, long max)
        {
            // Linear search over the eight slots; a hit returns the stored string with no new
            // allocation.
            for (int i = 0; i < 8; i++)
            {
                if (cacheTexts[i] != null && cacheKeysA[i] == current && cacheKeysB[i] == max)
                    return cacheTexts[i];
            }

            // NextEffectId is used as a round-robin cursor, so a miss overwrites the slot it
            // points to and moves it on modulo 8.
            int slot = NextEffectId;
            NextEffectId = (slot + 1) % 8;
            // Format is current, then the table separator, then max.
            string text = $"{current}{StringTable.RatioSeparator()}{max}";
            cacheKeysA[slot] = current;
            cacheKeysB[slot] = max;
            cacheTexts[slot] = text;
            return text;
        }

        static string GetCachedNumberText(int value)
        {
            // Values 0 to 255 are built once and reused; negative or larger values build a new
            // string on every call.
            if (value >= 0 && value < numberTextCache.Length)
                return numberTextCache[value] ??= $"{StringTable.NumberPrefix()}{value}";

            return $"{StringTable.NumberPrefix()}{value}";
        }

        internal static void DrawGaugeBar(SpriteBatch sb, Vector2 anchor, long current, long max, long pending, int level)
        {
            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            SpriteFont font = GameSession.GetInstance().Font;
            // The inner bar is 240x42, its left edge 120 px left of the anchor so it is centered,
            // and it sits 233.59 px above the anchor.
            int x = (int)(anchor.X - 120f);
            int y = (int)(anchor.Y - 233.59f);
            // The cast makes this float division, so a max of zero does not throw.
            float fill = MathHelper.Clamp((float)current / max, 0f, 1f);

            // A translucent 244x46 backdrop, then four 2 px black border strips, then the dark
            // green empty bar.
            sb.Draw(pixel, new Rectangle(x - 2, y - 2, 244, 46), Color.Black * 0.75f);
            sb.Draw(pixel, new Rectangle(x - 2, y - 2, 244, 2), Color.Black);
            sb.Draw(pixel, new Rectangle(x - 2, y + 42, 244, 2), Color.Black);
            sb.Draw(pixel, new Rectangle(x - 2, y - 2, 2, 46), Color.Black);
            sb.Draw(pixel, new Rectangle(x + 240, y - 2, 2, 46), Color.Black);
            sb.Draw(pixel, new Rectangle(x, y, 240, 42), new Color(25, 55, 25) * 0.92f);

            // Example: current 30 of max 120 gives fill 0.25 and a 60 px green bar.
            int fillWidth = (int)(240f * fill);
            sb.Draw(pixel, new Rectangle(x, y, fillWidth, 42), new Color(60, 210, 70));
            // A darker 5 px strip along the bottom and a faint highlight along the top give the
            // fill depth.
            sb.Draw(pixel, new Rectangle(x, y + 42 - 5, fillWidth, 5), new Color(35, 150, 45));
            sb.Draw(pixel, new Rectangle(x, y, fillWidth, 3), Color.White * 0.18f);

            if (pending > 0L)
            {
                // The pending amount is shown as a translucent white overlay from the left edge,
                // scaled against the same max.
                float pendingFill = MathHelper.Clamp((float)pending / max, 0f, 1f);
                sb.Draw(pixel, new Rectangle(x, y, (int)(240f * pendingFill), 42), Color.White * 0.6f);
            }

            if (font != null)
            {
                string text = GetCachedRatioText(current, max);
                float scale = 1.15f;
                Vector2 textSize = font.MeasureString(text) * scale;
                // Shrinks the label to fit 228 px, 6 px inside each end. Example: a width of 300
                // at 1.15 becomes scale 1.15 * 228 / 300, about 0.874, then is measured again.
                if (textSize.X > 228f)
                {
                    scale *= 228f / textSize.X;
                    textSize = font.MeasureString(text) * scale;
                }
                // Centered on the anchor horizontally and inside the 42 px bar vertically.
                Vector2 textPos = new Vector2(anchor.X - textSize.X / 2f, y + (42f - textSize.Y) / 2f);
                sb.DrawString(font, text, textPos + Vector2.One, Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                sb.DrawString(font, text, textPos, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

                string levelText = GetCachedNumberText(level);
                float levelScale = 2.1f;
                Vector2 levelSize = font.MeasureString(levelText) * levelScale;
                // The level number sits above the bar at 2.1 scale, 3 px clear of its top edge.
                Vector2 levelPos = new Vector2(anchor.X - levelSize.X / 2f, y - levelSize.Y - 3f);
                // Eight black copies offset 2 px in every neighbouring direction, skipping the
                // center, form an outline under the gold text.
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (dx != 0 || dy != 0)
                        {
                            sb.DrawString(font, levelText, levelPos + new Vector2(dx * 2f, dy * 2f), Color.Black, 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
                        }
                    }
                }
                sb.DrawString(font, levelText, levelPos, new Color(255, 230, 150), 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
            }
        }

        static long ScaleByFill(long value, ref ThresholdValue fill)
        {
            // Written as a negated test so a NaN threshold also takes the scaling path. Example:
            // 250 at 0.4 gives 100; 1 at 0.3 truncates to 0 and is raised to 1.
            if (!(fill.Threshold >= 1f))
                return Math.Max(1L, (long)((double)value * fill.Threshold));

            // Thresholds of 1 or more leave the value unchanged rather than enlarging it.
            return value;
        }

        internal static void DrawGlowRing(Vector2 center, float radius, Color color)
        {
            // Three rings at 50, 80 and 100 percent of the radius; the middle one is moved 45
            // percent toward white.
            SpawnRingParticles(center, radius * 0.5f, color);
            SpawnRingParticles(center, radius * 0.8f, Color.Lerp(color, Color.White, 0.45f));
            SpawnRingParticles(center, radius, color);
        }

        static bool OverlapsBounds(Vector2 point, ref CollisionProbe probe)
        {
            // Builds an 80x56 box around the point.
            float left = point.X - 40f;
            float right = point.X + 40f;
            float top = point.Y - 28f;
            float bottom = point.Y + 28f;
            // Checks the four corners and the center; the || chain stops at the first blocked
            // point.
            return probe.Source.IsBlockedAt(left, top)
                || probe.Source.IsBlockedAt(right, top)
                || probe.Source.IsBlockedAt(left, bottom)
                || probe.Source.IsBlockedAt(right, bottom)
                || probe.Source.IsBlockedAt(point.X, point.Y);
        }

        static Vector2 GetOrbitPoint(float angle, ref PositionHandle handle)
        {
            // An ellipse 135 units wide and 74.25 tall. Example: angle 0 gives center + (135, 0)
            // and pi/2 gives center + (0, 74.25).
            return handle.Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.55f) * 135f;
        }

        private class FlameBolt
        {
            public Vector2 Position;
            public float Age;
            public float Lifetime;
            public float Size;
            public float Angle;
            public float Cooldown;
        }

        private class FrostShard
        {
            public Vector2 Position;
            public float Age;
            public float Lifetime;
            public float Cooldown;
        }

        private class HomingFlame
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Age;
            public Enemy Target;
            public float Speed;
            public long Damage;
            public float Lifetime;
            public float TickTimer;
        }

        private class ArcaneMote
        {
            public Vector2 Position;
            public float Age;
            public long Damage;
            public float Timer;
        }

        private class DelayedAction
        {
            public float Delay;
            public Action Callback;
        }

        private class EmberMote
        {
            public Vector2 Position;
            public float Age;
            public float Lifetime;
            public Color Tint;
            public bool Bright;
            public float Angle;
        }

        /// <summary>
        /// Drawn by DrawArcs: Elapsed over Duration gives progress, Angle is the middle of the
        /// sweep and Reversed flips its direction.
        /// </summary>
        private class ArcBolt
        {
            public float Elapsed;
            public float Duration;
            public float Angle;
            public bool Reversed;
            public Color Tint;
        }

        /// <summary>
        /// DrawTrails reads Position, Direction, Scale, IsFlame, Size, Tint, Trail, Seed, Traveled,
        /// Range and FullIntensity from each instance.
        /// </summary>
        private class ProjectileData
        {
            public Vector2 Position;
            public Vector2 Direction;
            public float Speed;
            public float Range;
            public float Traveled;
            public long Damage;
            public int HitCount;
            public bool IsFlame;
            public float Size;
            public Color? Tint;
            public int Seed;
            public bool Piercing;
            public int Bounces;
            public bool IsPrimary;
            public bool FullIntensity;
            /// <summary>
            /// Each new instance takes its Id from incrementing the shared FrameTicks counter.
            /// </summary>
            public readonly ushort Id = ++FrameTicks;
            public int MaxHits = 1;
            public float Scale = 1f;
            public float DamageScale = 1f;
            public readonly HashSet<int> HitTargets = new HashSet<int>();
            public readonly HashSet<int> ChainedTargets = new HashSet<int>();
            public readonly HashSet<int> SplashedTargets = new HashSet<int>();
            /// <summary>
            /// Trail points are drawn as the fading trail of non-flame projectiles and need at
            /// least two entries to show.
            /// </summary>
            public readonly List<Vector2> Trail = new List<Vector2>();
        }
    }
}
