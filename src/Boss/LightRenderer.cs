/*
 * Collects sprites during a frame and draws them as sheared, black, alpha-weighted silhouettes
 * into a half-resolution render target, which is later laid over the scene. AddLight queues
 * sprites only while capturing. RenderLights switches capturing on, draws the queue, clears it and
 * marks the target ready. Sprites added after one RenderLights call are therefore drawn by the
 * next one. ApplyLightTarget and GetLightTarget use the target only while it is marked ready.
 * ResetLights stops capturing and discards the queue.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boss;

internal static class LightRenderer
{
    /// <summary>
    /// Shear and squash used both in the render matrix and in the per-sprite position correction in
    /// RenderLights.
    /// </summary>
    public static readonly Vector2 LightOffset = new Vector2(0.58f, 0.3f);
    public const bool DebugMode = false;
    /// <summary>
    /// Preallocated for 512 entries; AddLight stops accepting sprites at MaxLights.
    /// </summary>
    private static readonly List<LightSprite> lights = new List<LightSprite>(512);
    private static bool capturing;
    private static RenderTarget2D lightTarget;
    private static bool targetReady;
    private const int DownscaleFactor = 2;
    private const int MaxLights = 1600;

    private struct LightSprite
    {
        public Texture2D Texture;
        public Rectangle? SourceRect;
        public Vector2 Position;
        public Vector2 Origin;
        public Vector2 Scale;
        public float Depth;
        public float Alpha;
    }
    public const float DefaultIntensity = 0.4f;

    public static bool IsCapturing()
    {
        return capturing;
    }

    public static bool IsTargetReady()
    {
        return targetReady;
    }

    private static void SetTargetReady(bool value)
    {
        targetReady = value;
    }

    public static void AddLight(Texture2D texture, Rectangle? source, Vector2 position, Vector2 origin, Vector2 scale, float depth, float opacity = 1f)
    {
        // Ignored unless capturing. Faint sprites (opacity at most 0.03) are dropped, and sprites
        // past the 1600th are silently dropped.
        if (capturing && texture != null && opacity > 0.03f && lights.Count < MaxLights)
        {
            // Alpha is capped at 1 so the black tint never exceeds full opacity.
            lights.Add(new LightSprite
            {
                Texture = texture,
                SourceRect = source,
                Position = position,
                Origin = origin,
                Scale = scale,
                Depth = depth,
                Alpha = Math.Min(1f, opacity)
            });
        }
    }

    public static void ResetLights()
    {
        capturing = false;
        SetTargetReady(value: false);
        lights.Clear();
    }

    public static void MarkTargetNotReady()
    {
        SetTargetReady(value: false);
    }

    /// <summary>
    /// Returns false, leaving the target not ready, when nothing is queued or the zoom is near
    /// zero.
    /// </summary>
    public static bool RenderLights(GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, Matrix shadowProjection, int screenWidth, int screenHeight)
    {
        capturing = true;
        SetTargetReady(value: false);
        if (lights.Count == 0)
        {
            return false;
        }
        // Ceiling division by 2: a 1281 px wide screen gives a 641 px target, and the size is
        // never below 1.
        int width = Math.Max(1, (screenWidth + DownscaleFactor - 1) / DownscaleFactor);
        int height = Math.Max(1, (screenHeight + DownscaleFactor - 1) / DownscaleFactor);
        // The target is recreated when it is missing, disposed, or a different size from the
        // screen.
        if (lightTarget == null || ((GraphicsResource)lightTarget).IsDisposed || ((Texture2D)lightTarget).Width != width || ((Texture2D)lightTarget).Height != height)
        {
            ((GraphicsResource)lightTarget)?.Dispose();
            lightTarget = new RenderTarget2D(graphicsDevice, width, height, mipMap: false, SurfaceFormat.Color, DepthFormat.None);
        }
        // Reads M11 as zoom and M41/M42 as translation, so it expects a scale-plus-translate
        // matrix with no rotation.
        float zoom = shadowProjection.M11;
        Vector2 vector = new Vector2(shadowProjection.M41, shadowProjection.M42);
        if (zoom <= 0.0001f)
        {
            lights.Clear();
            return false;
        }
        // Sets x' = x − 0.58·y and y' = −0.3·y, then maps from world space to the half-size target
        // by halving both the zoom and the translation.
        Matrix transformMatrix = Matrix.Identity with
        {
            M21 = 0f - LightOffset.X,
            M22 = 0f - LightOffset.Y
        } * Matrix.CreateScale(zoom / DownscaleFactor, zoom / DownscaleFactor, 1f) * Matrix.CreateTranslation(vector.X / DownscaleFactor, vector.Y / DownscaleFactor, 0f);
        graphicsDevice.SetRenderTarget(lightTarget);
        graphicsDevice.Clear(Color.Transparent);
        spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, transformMatrix);
        // Culling margin of 700 screen pixels, converted to world units: at zoom 2 it extends 350
        // units beyond each visible edge. Culling tests Position.X and Depth, not Position.Y.
        float halfScreenMax = 700f / zoom;
        float xMin = (0f - vector.X) / zoom - halfScreenMax;
        float xMax = ((float)screenWidth - vector.X) / zoom + halfScreenMax;
        float yMin = (0f - vector.Y) / zoom - halfScreenMax;
        float yMax = ((float)screenHeight - vector.Y) / zoom + halfScreenMax;
        for (int i = 0; i < lights.Count; i++)
        {
            LightSprite light = lights[i];
            if (!((GraphicsResource)light.Texture).IsDisposed && !(light.Position.X < xMin) && !(light.Position.X > xMax) && !(light.Depth < yMin) && !(light.Depth > yMax))
            {
                // This offset cancels the matrix's depth shear. With h = Position.Y − Depth, the
                // result lands at (X − 0.58·h, Depth − 0.3·h), so a sprite with h = 0 sits exactly
                // at (X, Depth). The negative M22 also flips each sprite vertically and squashes
                // it to 0.3 of its height.
                Vector2 position = new Vector2(light.Position.X - LightOffset.X * light.Depth / LightOffset.Y, (0f - light.Depth) / LightOffset.Y + (light.Position.Y - light.Depth));
                spriteBatch.Draw(light.Texture, position, light.SourceRect, new Color(0f, 0f, 0f, light.Alpha), 0f, light.Origin, light.Scale, SpriteEffects.None, 0f);
            }
        }
        spriteBatch.End();
        // Each batch of sprites is drawn only once; the next frame's AddLight calls start from an
        // empty list.
        lights.Clear();
        // Switches back to the back buffer rather than to any earlier target, so a caller using
        // its own target must set it again.
        graphicsDevice.SetRenderTarget(null);
        SetTargetReady(value: true);
        return true;
    }

    /// <summary>
    /// Draws the target at −translation/zoom with scale 2/zoom, which, under screenProjection,
    /// covers the screen at full size. Example: at zoom 2, 641 px × 1 = 641 units, then × 2 zoom =
    /// 1282 screen px.
    /// </summary>
    public static void ApplyLightTarget(SpriteBatch spriteBatch, Matrix screenProjection, float opacity = 0.4f)
    {
        if (!IsTargetReady() || lightTarget == null || ((GraphicsResource)lightTarget).IsDisposed)
        {
            return;
        }
        float zoom = screenProjection.M11;
        if (!(zoom <= 0.0001f))
        {
            Vector2 vector = new Vector2(screenProjection.M41, screenProjection.M42);
            // The caller's batch is ended so the target can be drawn with linear filtering.
            // Afterwards a deferred point-clamp batch is begun again for the caller.
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, screenProjection);
            spriteBatch.Draw(lightTarget, -vector / zoom, null, Color.White * MathHelper.Clamp(opacity, 0f, 1f), 0f, Vector2.Zero, 2f / zoom, SpriteEffects.None, 0f);
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, screenProjection);
        }
    }

    /// <summary>
    /// Returns null unless the last RenderLights call finished and nothing has marked the target
    /// stale since.
    /// </summary>
    internal static RenderTarget2D GetLightTarget()
    {
        if (!IsTargetReady())
        {
            return null;
        }
        return lightTarget;
    }
}
