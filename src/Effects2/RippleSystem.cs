/*
 * Keeps static lists of ripples and shockwaves in world coordinates and renders them into a
 * reduced-size distortion target in which grey 128 means no offset. AddRipple and AddShockwave
 * queue effects. Update ages shockwaves and drops finished ones, while ripples stay until
 * ClearRipples or ClearAll. Render projects each effect through the isometric grid (when enabled)
 * and the camera, skips those entirely off the target, and draws generated textures at their
 * position and size. It then rebinds restoreTarget and sets IsDirty. Both textures are built once
 * on first use, and the target is resized to a quarter of the screen whenever the size changes.
 */
using System;
using System.Collections.Generic;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    /// <summary>
    /// 扰动场 pass：在 1/4 分辨率的 RT 上画出波纹与扩散的冲击波，合成时当作
    /// 方向向量场采样，用来偏移采样坐标。128 灰为中性（无偏移）。
    /// </summary>
    internal static class RippleSystem
    {
        /// <summary>
        /// A ripple has no age; it is drawn on every Render until the list is cleared.
        /// </summary>
        private struct Ripple
        {
            public Vector2 Center;
            public float Radius;
            public float Strength;
        }

        /// <summary>
        /// Screen pixels per distortion-target pixel along each axis, exposed as Granularity.
        /// </summary>
        private const int Downscale = 4;
        private const int TextureWidth = 256;
        private const int TextureHeight = 256;
        /// <summary>
        /// Once this many ripples are queued, AddRipple ignores new ones, whereas shockwaves evict
        /// the oldest (see AddShockwave).
        /// </summary>
        private const int MaxRipples = 400;

        /// <summary>
        /// A class rather than a struct so Update can raise Age in place through the list indexer.
        /// </summary>
        private class Shockwave
        {
            public Vector2 Center;
            public float MaxRadius;
            public float Duration;
            public float Strength;
            public float Age;
        }

        /// <summary>
        /// Both lists are static and shared by every caller; their capacities equal the caps, so
        /// adding never has to grow them.
        /// </summary>
        private static readonly List<Ripple> ripples = new List<Ripple>(MaxRipples);
        private static readonly List<Shockwave> shockwaves = new List<Shockwave>(48);
        private const int MaxShockwaves = 48;
        private static RenderTarget2D distortionTarget;
        private static Texture2D shockwaveTexture;
        private static Texture2D rippleTexture;    // 256×256 波纹纹理，首次使用时生成

        /// <summary>
        /// True only after a Render that actually drew into the distortion target; Render and
        /// Invalidate both clear it.
        /// </summary>
        public static bool IsDirty { get; private set; }

        public static Texture2D DistortionTarget => distortionTarget;

        public static int Granularity => Downscale;

        /// <summary>
        /// A non-positive radius or strength is rejected, and once MaxRipples are queued further
        /// calls are dropped; no queued ripple is replaced.
        /// </summary>
        public static void AddRipple(Vector2 center, float radius, float strength)
        {
            if (ripples.Count >= MaxRipples || radius <= 0f || strength <= 0f)
            {
                return;
            }
            ripples.Add(new Ripple
            {
                Center = center,
                Radius = radius,
                Strength = strength
            });
        }

        /// <summary>
        /// 添加一个从中心向外扩散并淡出的冲击波；数量达到上限时丢弃最早的一个。
        /// </summary>
        public static void AddShockwave(Vector2 center, float maxRadius, float duration = 0.6f, float strength = 1.0f)
        {
            // Invalid size or lifetime is rejected before any eviction, so a bad call never
            // removes an existing shockwave.
            if (maxRadius <= 0f || duration <= 0f)
            {
                return;
            }
            // New shockwaves are appended, so index 0 is the oldest; removing it first keeps the
            // list at no more than 48.
            if (shockwaves.Count >= MaxShockwaves)
            {
                shockwaves.RemoveAt(0);
            }
            // Strength is clamped to 0..1 because it scales the fade in Render; Age starts at 0.
            shockwaves.Add(new Shockwave
            {
                Center = center,
                MaxRadius = maxRadius,
                Duration = duration,
                Strength = MathHelper.Clamp(strength, 0f, 1f)
            });
        }

        public static void Update(float deltaSeconds)
        {
            // Iterates backwards so RemoveAt never shifts an unvisited element. A shockwave
            // lasting 0.6 s is removed by the update that brings its Age to 0.6 or more.
            for (int i = shockwaves.Count - 1; i >= 0; i--)
            {
                shockwaves[i].Age += deltaSeconds;
                if (shockwaves[i].Age >= shockwaves[i].Duration)
                {
                    shockwaves.RemoveAt(i);
                }
            }
        }

        /// <summary>清空本帧的波纹。</summary>
        public static void ClearRipples()
        {
            ripples.Clear();
        }

        /// <summary>清空全部波纹与冲击波。</summary>
        public static void ClearAll()
        {
            ripples.Clear();
            shockwaves.Clear();
        }

        /// <summary>
        /// Only clears IsDirty; queued effects and GPU resources stay as they are.
        /// </summary>
        public static void Invalidate()
        {
            IsDirty = false;
        }

        /// <summary>
        /// Each texture is generated once; the target is rebuilt only when the rounded-up quarter
        /// size changes.
        /// </summary>
        private static void EnsureResources(GraphicsDevice device, int width, int height)
        {
            int targetWidth;
            int targetHeight;
            if (shockwaveTexture == null)
            {
                shockwaveTexture = new Texture2D(device, TextureWidth, TextureHeight);
                Color[] pixels = new Color[TextureWidth * TextureHeight];
                float half = 0.5f * TextureWidth;
                for (int y = 0; y < TextureHeight; y++)
                {
                    for (int x = 0; x < TextureWidth; x++)
                    {
                        float dx = (x + 0.5f - half) / half;
                        float dy = (y + 0.5f - half) / half;
                        float distance = MathF.Sqrt(dx * dx + dy * dy);
                        // 圆环（归一化半径 0.7），两侧平滑衰减
                        float ring = MathHelper.Clamp(1f - MathF.Abs(distance - 0.7f) / 0.3f, 0f, 1f);
                        // Smoothstep softens the ring's edges. It peaks at normalized radius 0.7
                        // and falls to 0 at 0.4 and at 1.0, so the centre and corners are
                        // transparent.
                        ring = ring * ring * (3f - 2f * ring);
                        // Guards the division at the exact centre, where no direction exists.
                        float inverseDistance = distance > 1e-3f ? 1f / distance : 0f;
                        // R/G 存放径向方向，0.5 为中性
                        float directionX = 0.5f + 0.5f * dx * inverseDistance;
                        float directionY = 0.5f + 0.5f * dy * inverseDistance;
                        // Colour is multiplied by ring as well as alpha, the premultiplied form
                        // BlendState.AlphaBlend expects. On the ring right of centre (dx ≈ 0.7, dy
                        // ≈ 0) this gives about (255, 127, 127, 255): red points outward and green
                        // stays at neutral half.
                        pixels[y * TextureWidth + x] = new Color(
                            (byte)(directionX * ring * 255f),
                            (byte)(directionY * ring * 255f),
                            (byte)(0.5f * ring * 255f),
                            (byte)(ring * 255f));
                    }
                }
                shockwaveTexture.SetData(pixels);
            }
            if (rippleTexture == null)
            {
                rippleTexture = new Texture2D(device, TextureWidth, TextureHeight);
                Color[] ripplePixels = new Color[TextureWidth * TextureHeight];
                float rippleHalf = 0.5f * TextureWidth;
                for (int y = 0; y < TextureHeight; y++)
                {
                    for (int x = 0; x < TextureWidth; x++)
                    {
                        float u = x / (float)TextureWidth;
                        float v = y / (float)TextureHeight;
                        // 波纹：两组正弦波叠加
                        float wobbly = 0.5f + 0.16f * MathF.Sin(6.2831855f * (3f * u + 1f * v))
                                    + 0.10f * MathF.Sin(6.2831855f * (7f * u - 4f * v) + 1.7f);
                        float ripple = 0.5f + 0.22f * MathF.Sin(6.2831855f * (2f * u + 5f * v) + 0.6f)
                                     + 0.14f * MathF.Sin(6.2831855f * (6f * u + 9f * v) + 2.9f);
                        // Radial falloff from 1 at the centre to 0 at normalized radius 1,
                        // smoothstepped, so the tile fades out in a circle instead of showing
                        // square edges.
                        float cx = (x + 0.5f - rippleHalf) / rippleHalf;
                        float cy = (y + 0.5f - rippleHalf) / rippleHalf;
                        float rr = MathF.Sqrt(cx * cx + cy * cy);
                        float falloff = MathHelper.Clamp(1f - rr, 0f, 1f);
                        falloff = falloff * falloff * (3f - 2f * falloff);
                        // Both sine sums are clamped to 0..1 and, as in the ring texture,
                        // premultiplied by falloff; blue holds half of falloff.
                        ripplePixels[y * TextureWidth + x] = new Color(
                            (byte)(MathHelper.Clamp(wobbly, 0f, 1f) * falloff * 255f),
                            (byte)(MathHelper.Clamp(ripple, 0f, 1f) * falloff * 255f),
                            (byte)(0.5f * falloff * 255f),
                            (byte)(falloff * 255f));
                    }
                }
                rippleTexture.SetData(ripplePixels);
            }
            // Rounds up so the quarter-size target covers the whole screen: a width of 1366 gives
            // 342 rather than 341.
            targetWidth = Math.Max(1, (width + Downscale - 1) / Downscale);
            targetHeight = Math.Max(1, (height + Downscale - 1) / Downscale);
            if (distortionTarget == null || distortionTarget.Width != targetWidth || distortionTarget.Height != targetHeight)
            {
                distortionTarget?.Dispose();
                distortionTarget = new RenderTarget2D(device, targetWidth, targetHeight, false, SurfaceFormat.Color, DepthFormat.None);
            }
        }

        /// <summary>
        /// 每帧调用：把波纹与冲击波画进扰动场，完成后切回 restoreTarget。
        /// </summary>
        public static void Render(GraphicsDevice device, SpriteBatch spriteBatch, GameCamera camera, int width, int height, RenderTarget2D restoreTarget)
        {
            // Cleared before the early returns, so a skipped frame reports no distortion and
            // leaves the current render target bound rather than switching to restoreTarget.
            IsDirty = false;
            if (camera == null)
            {
                return;
            }

            // 没有波纹或冲击波时不渲染
            if (ripples.Count == 0 && shockwaves.Count == 0)
            {
                return;
            }

            EnsureResources(device, width, height);
            device.SetRenderTarget(distortionTarget);
            device.Clear(new Color(128, 128, 128, 255));   // 中性（无偏移）

            // Elapsed session time drives ripple rotation, so the turning speed does not depend on
            // frame rate.
            float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            float zoom = camera.Zoom;
            int targetWidth = distortionTarget.Width;
            int targetHeight = distortionTarget.Height;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp);
            Vector2 origin = new Vector2(0.5f * TextureWidth, 0.5f * TextureHeight);
            foreach (var candidate in ripples)
            {
                if (!TryProject(candidate.Center, candidate.Radius, out Vector2 center, out float radius))
                {
                    continue;
                }
                // Scales the 256-pixel texture so its width matches the projected diameter: a
                // radius of 64 target pixels gives 0.5.
                float scale = radius * 2f / TextureWidth;
                // 两层波纹反向旋转，按位置错开相位
                float drift = candidate.Center.X * 0.013f + candidate.Center.Y * 0.007f;
                // Color.White times intensity scales colour and alpha together. The first layer
                // uses half the strength; the second uses 80% of that and is drawn 80% as large.
                float intensity = 0.5f * candidate.Strength;
                spriteBatch.Draw(rippleTexture, center, null, Color.White * intensity, time * 0.35f + drift, origin, scale, SpriteEffects.None, 0f);
                spriteBatch.Draw(rippleTexture, center, null, Color.White * (intensity * 0.8f), -time * 0.27f - drift, origin, scale * 0.8f, SpriteEffects.None, 0f);
            }

            Vector2 circleOrigin = new Vector2(0.5f * TextureWidth, 0.5f * TextureHeight);
            foreach (var candidate in shockwaves)
            {
                // Progress runs from 0 to 1 over the lifetime. The radius grows from 15% to 100%
                // of MaxRadius, and the fade falls quadratically. At half life the radius is 0.575
                // × MaxRadius and the fade is 0.25 × Strength.
                float progress = MathHelper.Clamp(candidate.Age / candidate.Duration, 0f, 1f);
                float effectiveRadius = candidate.MaxRadius * (0.15f + 0.85f * progress);
                if (!TryProject(candidate.Center, effectiveRadius, out Vector2 center, out float radius))
                {
                    continue;
                }
                float scale = radius * 2f / TextureWidth;
                float fade = (1f - progress) * (1f - progress) * candidate.Strength;
                // The vertical scale is 0.8 of the horizontal, so the ring is drawn as an ellipse;
                // because of how shockwaveTexture was built, its bright band sits at 0.7 of the
                // projected radius.
                spriteBatch.Draw(shockwaveTexture, center, null, Color.White * fade, 0f, circleOrigin, new Vector2(scale, scale * 0.8f), SpriteEffects.None, 0f);
            }
            spriteBatch.End();

            // The caller's target is rebound only on this path, after all drawing has ended.
            device.SetRenderTarget(restoreTarget);
            IsDirty = true;

            // 把世界位置与半径换算到扰动场 RT 的像素空间；完全落在屏幕外的直接丢弃。
            bool TryProject(Vector2 worldCenter, float worldRadius, out Vector2 screenCenter, out float screenRadius)
            {
                // Applies the isometric transform first when enabled, then the camera, then
                // divides by Downscale to reach distortion-target pixels. The radius uses the zoom
                // read once at the top of Render.
                Vector2 worldPosition = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(worldCenter.X, worldCenter.Y) : worldCenter;
                screenCenter = camera.WorldToScreen(worldPosition) / Downscale;
                screenRadius = worldRadius * zoom / Downscale;
                // Keeps a circle if any part of its bounding box overlaps the target: a centre at
                // x = −10 with radius 12 still reaches x = 2, so it is drawn.
                return screenCenter.X + screenRadius >= 0f && screenCenter.Y + screenRadius >= 0f
                    && screenCenter.X - screenRadius <= targetWidth && screenCenter.Y - screenRadius <= targetHeight;
            }
        }
    }
}
