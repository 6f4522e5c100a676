/*
 * Keeps world-space lists of splashes and ripples and draws them into a quarter-resolution render
 * target as a displacement layer. Splashes stay until ClearSplashes or ClearAll. Ripples age
 * through UpdateRipples and are dropped when their duration ends. Render clears the target to
 * mid-gray, draws two counter-rotating noise sprites for each visible splash and one expanding
 * ring for each visible ripple, then restores the caller's target and raises NeedsRedraw.
 * EnsureTargets creates the textures and the target lazily, on the first Render call that has
 * something to draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game;

/// <summary>Low-resolution displacement layer for splashes and expanding ripples.</summary>
internal static class WaterRipples
{
    /// <summary>
    /// Value type: the foreach in Render works on copies, and no code changes a splash after
    /// AddSplash.
    /// </summary>
    private struct Splash
    {
        public Vector2 Position;
        public float Radius;
        public float Intensity;
    }

    /// <summary>
    /// Reference type, so UpdateRipples can advance Age in place on the list element.
    /// </summary>
    private class Ripple
    {
        public Vector2 Center;
        public float MaxRadius;
        public float Duration;
        public float Strength;
        public float Age;
    }

    private const int Downscale = 4;
    private const int NoiseWidth = 256;
    private const int NoiseHeight = 256;
    private const int MaxSplashes = 400;
    /// <summary>
    /// Splashes beyond MaxSplashes are dropped, while a new ripple beyond MaxRipples evicts the
    /// oldest one.
    /// </summary>
    private const int MaxRipples = 48;

    private static readonly List<Splash> Splashes = new(MaxSplashes);
    private static readonly List<Ripple> Ripples = new(MaxRipples);

    private static RenderTarget2D _warpTarget;
    private static Texture2D _ringNoiseTexture;
    private static Texture2D _baseNoiseTexture;

    public static bool NeedsRedraw { get; private set; }

    /// <summary>
    /// The render target exposed as a plain texture, with one texel per Downscale×Downscale block
    /// of screen pixels; it stays null until Render first reaches EnsureTargets.
    /// </summary>
    public static Texture2D AccumulationTarget => _warpTarget;

    /// <summary>Screen resolution divisor of the accumulation target (1 = full resolution).</summary>
    public static int BlockSize => Downscale;

    public static void AddSplash(Vector2 worldPosition, float radius, float intensity)
    {
        // New splashes are ignored once the cap is reached, as are ones with no radius or
        // intensity.
        if (Splashes.Count >= MaxSplashes || radius <= 0f || intensity <= 0f) { return; }
        Splashes.Add(new Splash { Position = worldPosition, Radius = radius, Intensity = intensity });
    }

    public static void AddRipple(Vector2 worldPosition, float maxRadius, float duration = 0.6f, float strength = 1f)
    {
        if (maxRadius <= 0f || duration <= 0f) { return; }
        if (Ripples.Count >= MaxRipples)
        {
            // The oldest ripple sits at index 0 because new ones are always appended.
            Ripples.RemoveAt(0);
        }
        Ripples.Add(new Ripple { Center = worldPosition, MaxRadius = maxRadius, Duration = duration, Strength = MathHelper.Clamp(strength, 0f, 1f) });
    }

    public static void UpdateRipples(float dt)
    {
        // Iterates backwards so RemoveAt does not shift an unvisited element into the current
        // index.
        for (int i = Ripples.Count - 1; i >= 0; i--)
        {
            Ripple ripple = Ripples[i];
            ripple.Age += dt;
            if (ripple.Age >= ripple.Duration)
            {
                Ripples.RemoveAt(i);
            }
        }
    }

    public static void ClearSplashes() => Splashes.Clear();

    public static void ClearAll()
    {
        Splashes.Clear();
        Ripples.Clear();
    }

    public static void Invalidate() => NeedsRedraw = false;

    public static void Render(GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, Gameplay.Camera camera, int screenWidth, int screenHeight, RenderTarget2D restoreTarget)
    {
        // Cleared first, so any early return leaves the flag false and the current render target
        // untouched.
        NeedsRedraw = false;
        if (camera == null) { return; }
        if (Splashes.Count == 0 && Ripples.Count == 0) { return; }

        EnsureTargets(graphicsDevice, screenWidth, screenHeight);
        graphicsDevice.SetRenderTarget(_warpTarget);
        // Mid-gray is the neutral value: both textures hold premultiplied colours centred on 0.5,
        // so with AlphaBlend a fully masked texel at 0.5 leaves the gray unchanged and the target
        // records only offsets from it.
        graphicsDevice.Clear(new Color(128, 128, 128, 255));

        float time = (float)Gameplay.MainGame.Instance.Elapsed.TotalSeconds;
        float zoom = camera.ZoomFactor;
        int targetWidth = _warpTarget.Width;
        int targetHeight = _warpTarget.Height;

        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, null);

        Vector2 sprite = new(NoiseWidth / 2f, NoiseHeight / 2f);
        foreach (Splash splash in Splashes)
        {
            Splash s = splash;
            if (!IsVisible(s.Position, s.Radius, out Vector2 screenCenter, out float scale)) { continue; }

            // Makes the 256-pixel texture span the splash diameter: radius 32 at zoom 2 gives
            // texSize 16 and scale 0.125, so 32 target pixels across.
            float scaleToTexture = scale * 2f / NoiseWidth;
            // A position-based rotation offset, so neighbouring splashes do not spin in step.
            float xyScatter = s.Position.X * 0.013f + s.Position.Y * 0.007f;
            float alpha = 0.5f * s.Intensity;
            spriteBatch.Draw(_baseNoiseTexture, screenCenter, null, Color.White * alpha, time * 0.35f + xyScatter, sprite, scaleToTexture, SpriteEffects.None, 0f);
            // The second layer rotates the other way at 80% of the size and alpha.
            spriteBatch.Draw(_baseNoiseTexture, screenCenter, null, Color.White * (alpha * 0.8f), -time * 0.27f - xyScatter, sprite, scaleToTexture * 0.8f, SpriteEffects.None, 0f);
        }

        Vector2 ringSprite = new(NoiseWidth / 2f, NoiseHeight / 2f);
        foreach (Ripple ripple in Ripples)
        {
            float grow = MathHelper.Clamp(ripple.Age / ripple.Duration, 0f, 1f);
            // The radius starts at 15% of MaxRadius and reaches it at the end, while alpha falls
            // quadratically: at grow 0.5 the ring is at 0.575 × MaxRadius with alpha 0.25 ×
            // Strength.
            float worldRadius = ripple.MaxRadius * (0.15f + 0.85f * grow);
            if (!IsVisible(ripple.Center, worldRadius, out Vector2 screenCenter, out float scale)) { continue; }

            float scaleToTexture = scale * 2f / NoiseWidth;
            float alpha = (1f - grow) * (1f - grow) * ripple.Strength;
            // A vertical scale of 0.8 flattens the ring into an ellipse.
            spriteBatch.Draw(_ringNoiseTexture, screenCenter, null, Color.White * alpha, 0f, ringSprite, new Vector2(scaleToTexture, scaleToTexture * 0.8f), SpriteEffects.None, 0f);
        }

        spriteBatch.End();
        graphicsDevice.SetRenderTarget(restoreTarget);
        // Set only after a full draw into the target.
        NeedsRedraw = true;

        // Local function capturing camera, zoom and the target size. It turns screen coordinates
        // into target pixels by dividing by Downscale and keeps a sprite when the square of
        // half-width texSize around its centre overlaps the target.
        bool IsVisible(Vector2 worldPosition, float worldRadius, out Vector2 screenCenter, out float texSize)
        {
            Vector2 targetPosition = Camera.HighResFootPaths ? Camera.LogicalPositionForRendering(worldPosition.X, worldPosition.Y) : worldPosition;
            screenCenter = camera.WorldToScreen(targetPosition) / Downscale;
            texSize = worldRadius * zoom / Downscale;
            return screenCenter.X + texSize >= 0f &&
                   screenCenter.Y + texSize >= 0f &&
                   screenCenter.X - texSize <= targetWidth &&
                   screenCenter.Y - texSize <= targetHeight;
        }
    }

    private static void EnsureTargets(GraphicsDevice graphicsDevice, int backBufferWidth, int backBufferHeight)
    {
        // Textures are built once and reused; later calls only check the target size.
        if (_ringNoiseTexture == null)
        {
            _ringNoiseTexture = new Texture2D(graphicsDevice, NoiseWidth, NoiseHeight);
            Color[] ringNoiseData = new Color[NoiseWidth * NoiseHeight];
            float center = NoiseWidth / 2f;
            for (int row = 0; row < NoiseHeight; row++)
            {
                for (int column = 0; column < NoiseWidth; column++)
                {
                    float dx = (column + 0.5f - center) / center;
                    float dy = (row + 0.5f - center) / center;
                    float radius = MathF.Sqrt(dx * dx + dy * dy);
                    // The ring mask peaks at normalized radius 0.7 and falls to zero at 0.4 and
                    // 1.0; radius 0.85 gives 0.5, which smoothstep leaves at 0.5.
                    float ringMask = MathHelper.Clamp(1f - MathF.Abs(radius - 0.7f) / 0.3f, 0f, 1f);
                    ringMask = ringMask * ringMask * (3f - 2f * ringMask);
                    // Guards the division when computing the unit direction.
                    float inverseRadius = radius > 0.001f ? 1f / radius : 0f;
                    // Encodes the outward unit direction in R and G around 0.5, scaled by the mask
                    // for premultiplied blending.
                    float nx = 0.5f + 0.5f * dx * inverseRadius;
                    float ny = 0.5f + 0.5f * dy * inverseRadius;
                    ringNoiseData[row * NoiseWidth + column] = new Color((byte)(nx * ringMask * 255), (byte)(ny * ringMask * 255), (byte)(0.5f * ringMask * 255), (byte)(ringMask * 255));
                }
            }
            _ringNoiseTexture.SetData(ringNoiseData);
        }

        if (_baseNoiseTexture == null)
        {
            _baseNoiseTexture = new Texture2D(graphicsDevice, NoiseWidth, NoiseHeight);
            Color[] noiseData = new Color[NoiseWidth * NoiseHeight];
            float center = NoiseWidth / 2f;
            for (int row = 0; row < NoiseHeight; row++)
            {
                for (int column = 0; column < NoiseWidth; column++)
                {
                    float u = column / (float)NoiseWidth;
                    float v = row / (float)NoiseHeight;
                    float nx = 0.5f + 0.16f * MathF.Sin(MathHelper.TwoPi * (3f * u + 1f * v)) + 0.1f * MathF.Sin(MathHelper.TwoPi * (7f * u - 4f * v) + 1.7f);
                    float ny = 0.5f + 0.22f * MathF.Sin(MathHelper.TwoPi * (2f * u + 5f * v) + 0.6f) + 0.14f * MathF.Sin(MathHelper.TwoPi * (6f * u + 9f * v) + 2.9f);
                    float dx = (column + 0.5f - center) / center;
                    float dy = (row + 0.5f - center) / center;
                    float radius = MathF.Sqrt(dx * dx + dy * dy);
                    // The burst mask fades from 1 at the centre to 0 at the inscribed circle's
                    // edge and is smoothed by smoothstep.
                    float burstMask = MathHelper.Clamp(1f - radius, 0f, 1f);
                    burstMask = burstMask * burstMask * (3f - 2f * burstMask);
                    noiseData[row * NoiseWidth + column] = new Color((byte)(MathHelper.Clamp(nx, 0f, 1f) * burstMask * 255), (byte)(MathHelper.Clamp(ny, 0f, 1f) * burstMask * 255), (byte)(0.5f * burstMask * 255), (byte)(burstMask * 255));
                }
            }
            _baseNoiseTexture.SetData(noiseData);
        }

        // Ceiling division: a back buffer 1921 pixels wide gives (1921 + 3) / 4 = 481.
        int warpWidth = Math.Max(1, (backBufferWidth + Downscale - 1) / Downscale);
        int warpHeight = Math.Max(1, (backBufferHeight + Downscale - 1) / Downscale);
        if (_warpTarget == null || _warpTarget.Width != warpWidth || _warpTarget.Height != warpHeight)
        {
            // The old target is disposed before it is replaced when the back buffer size changes.
            _warpTarget?.Dispose();
            _warpTarget = new RenderTarget2D(graphicsDevice, warpWidth, warpHeight, false, SurfaceFormat.Color, DepthFormat.None);
        }
    }
}
