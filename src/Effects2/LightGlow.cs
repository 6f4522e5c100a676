/*
 * Draws a time-animated glow for a world radius. With the camera projector on, it queues two rings
 * with ParticleRenderer; otherwise it layers sprites from three baked radial textures. The
 * textures are created on the first sprite draw and kept in static fields. Phase comes from
 * GameSession's elapsed time, so glows drawn at the same time pulse in step. In isometric mode
 * GetDiscHalfSize turns the radius into an ellipse in 424:240 proportion.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core;
using App.Rendering;

namespace Effects2;

/// <summary>
/// Soft pulsing light glow: a faint halo, a bright ring that breathes, an
/// expanding pulse wave and three orbiting sparks.
/// </summary>
public static class LightGlow
{
    /// <summary>
    /// Seconds per expanding wave.
    /// </summary>
    private const float PulsePeriod = 3.4f;
    /// <summary>
    /// Normalised radius of the ring texture's bright band; sparks orbit at the same fraction so
    /// they ride on it.
    /// </summary>
    private const float RingRadius = 0.965f;
    private static Texture2D haloTexture;
    private static Texture2D ringTexture;
    private static Texture2D sparkTexture;

    public static void DrawGlow(SpriteBatch sb, Vector2 center, float radius, Color color)
    {
        if (radius <= 0f) return;
        if (IsoGrid.ExternalProjectorEnabled)
        {
            Vector2 wp = IsoGrid.ScreenToWorld(center.X, center.Y);
            float tt = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            Color cp = Color.Lerp(color, Color.White, 0.15f);
            // The main ring's alpha swings between 0.45 and 0.65.
            ParticleRenderer.QueueRing(wp, radius, 9f, cp * (0.55f + 0.1f * (float)Math.Sin((double)(tt * 2.1f))), 0.12f);
            // bw runs from 0 to 1 every 3.4 s; waves below 0.04 are skipped, and alpha fades as
            // (1-bw)², so at bw 0.5 it is 0.35*0.25 ≈ 0.09.
            float bw = tt % PulsePeriod / PulsePeriod;
            if (bw > 0.04f)
                ParticleRenderer.QueueRing(wp, radius * bw, 6f, cp * (0.35f * (1f - bw) * (1f - bw)), 0f);
            return;
        }
        EnsureTextures();
        GetDiscHalfSize(radius, out float halfW, out float halfH);
        color = Color.Lerp(color, Color.White, 0.15f);
        Color ringColor = Color.Lerp(color, Color.White, 0.35f);
        float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
        // breathe cycles from 0 to 1 about every 3 s (2π/2.1), so the ring's alpha moves between
        // 0.34 and 0.44.
        float breathe = 0.5f + 0.5f * (float)Math.Sin((double)(time * 2.1f));
        DrawDisc(sb, haloTexture, center, halfW, halfH, color * 0.17f);
        DrawDisc(sb, ringTexture, center, halfW, halfH, ringColor * (0.34f + 0.1f * breathe));
        // Same wave phase as the camera branch; alpha falls from 0.16 at the start to 0.04
        // halfway.
        float wave = time % PulsePeriod / PulsePeriod;
        if (wave > 0.04f)
        {
            float waveAlpha = 0.16f * (1f - wave) * (1f - wave);
            DrawDisc(sb, ringTexture, center, halfW * wave, halfH * wave, ringColor * waveAlpha);
        }
        Vector2 sparkOrigin = new Vector2(sparkTexture.Width / 2f, sparkTexture.Height / 2f);
        // Spark radius is 3% of halfW, clamped to 8–26 px, then turned into a scale for its
        // diameter: halfW 500 gives 15 px and 30/64 ≈ 0.47.
        float sparkScale = MathHelper.Clamp(halfW * 0.03f, 8f, 26f) * 2f / sparkTexture.Width;
        Color sparkColor = Color.Lerp(ringColor, Color.White, 0.5f);
        for (int i = 0; i < 3; i++)
        {
            // Sparks sit 120° apart and orbit at 0.45 rad/s (about 14 s per turn); each flicker
            // factor ranges 0.3–1.0 with its own phase.
            float angle = time * 0.45f + i * 6.2831855f / 3f;
            Vector2 pos = center + new Vector2((float)Math.Cos((double)angle) * halfW * RingRadius, (float)Math.Sin((double)angle) * halfH * RingRadius);
            float flicker = 0.65f + 0.35f * (float)Math.Sin((double)(time * 3f + i * 2.1f));
            sb.Draw(sparkTexture, pos, null, sparkColor * (0.55f * flicker), 0f, sparkOrigin, sparkScale, SpriteEffects.None, 0f);
        }
    }

    public static void DrawGlowPulse(SpriteBatch sb, Vector2 center, float radius, Color color, float progress)
    {
        // Progress comes from the caller rather than the clock, and values outside (0.04, 1) draw
        // nothing; alpha starts near 0.5 and falls quadratically.
        if (radius <= 0f || progress <= 0.04f || progress >= 1f) return;
        EnsureTextures();
        GetDiscHalfSize(radius, out float halfW, out float halfH);
        Color ringColor = Color.Lerp(color, Color.White, 0.35f);
        float alpha = 0.5f * (1f - progress) * (1f - progress);
        DrawDisc(sb, ringTexture, center, halfW * progress, halfH * progress, ringColor * alpha);
    }

    /// <summary>Disc half-size in visual px for a world radius.</summary>
    private static void GetDiscHalfSize(float radius, out float halfW, out float halfH)
    {
        if (IsoGrid.IsometricEnabled)
        {
            // With a tile size of 300 and radius 150, s ≈ 0.004714, so halfW ≈ 149.9 and halfH ≈
            // 84.9.
            float s = (float)Math.Sqrt(2.0) / GameSession.GetInstance().Grid.GetTileSize();
            halfW = radius * 424f * s * 0.5f;
            halfH = radius * 240f * s * 0.5f;
            return;
        }
        halfW = halfH = radius;
    }

    private static void DrawDisc(SpriteBatch sb, Texture2D texture, Vector2 center,
        float halfW, float halfH, Color color)
    {
        // Scales the texture to span 2*halfW by 2*halfH around the centre.
        Vector2 o = new Vector2(texture.Width / 2f, texture.Height / 2f);
        Vector2 s = new Vector2(
            halfW * 2f / texture.Width,
            halfH * 2f / texture.Height);
        sb.Draw(texture, center, null, color, 0f, o, s, SpriteEffects.None, 0f);
    }

    private static void EnsureTextures()
    {
        // All three textures are created together, so the halo's null check stands for all of
        // them.
        if (haloTexture != null) return;
        haloTexture = BakeRadial(256, SoftFalloff);
        ringTexture = BakeRadial(512, RingFalloff);
        sparkTexture = BakeRadial(64, CubicFalloff);
    }

    private static Texture2D BakeRadial(int size, Func<float, float> falloff)
    {
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            // The +0.5 samples pixel centres; distance is 0 at the centre and 1 at the middle of
            // each edge, so corner pixels exceed 1.
            float dx = (x - size / 2f + 0.5f) / (size / 2f);
            float dy = (y - size / 2f + 0.5f) / (size / 2f);
            float dist = (float)Math.Sqrt(dx * dx + dy * dy);
            float alpha = MathHelper.Clamp(falloff(dist), 0f, 1f);
            // Scales all four channels by alpha, giving white at that strength.
            pixels[y * size + x] = Color.White * alpha;
        }
        var texture = new Texture2D(GameSession.GetInstance().GraphicsDevice, size, size);
        texture.SetData(pixels);
        return texture;
    }

    private static float SoftFalloff(float d)
    {
        if (d >= 1f) return 0f;
        // Starts at 0.16 in the centre and rises with d⁴ (d 0.5 gives 0.2125), then fades linearly
        // to 0 over the last 2.5% of the radius.
        float sq = 0.16f + 0.84f * d * d * d * d;
        float edge = d > 0.975f ? (1f - d) / 0.025f : 1f;
        return sq * edge;
    }

    private static float RingFalloff(float d)
    {
        if (d >= 1f) return 0f;
        // Flat peak within 0.006 of RingRadius; the Gaussian width is 0.03 inside and 0.012
        // outside, so the outer edge is sharper. d 0.935 gives exp(-0.5) ≈ 0.61.
        float s = d - RingRadius;
        if (Math.Abs(s) < 0.006f) return 1f;
        float t = s < 0f ? 0.03f : 0.012f;
        return (float)Math.Exp(-(s * s) / (2f * t * t));
    }

    private static float CubicFalloff(float d)
    {
        // d 0.5 gives 0.125; the clamp keeps d beyond 1 at 0.
        float o = MathHelper.Clamp(1f - d, 0f, 1f);
        return o * o * o;
    }
}
