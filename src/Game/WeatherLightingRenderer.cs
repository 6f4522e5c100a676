/*
 * Builds a quarter-resolution light map, composites it over the scene, and draws two screen
 * overlays: a pulsing red vignette and a shader-driven noise panel. LightLayer collects lights,
 * highlights and aging particles between frames. RenderWithCallback (or RenderLightMap) draws them
 * into a render target, and DrawComposite later multiplies that target over the scene, but only
 * once a render has finished and set the needsRedraw flag. Vignette keeps its smoothed intensity
 * and last timestamp in static fields across calls, and ShaderOverlay loads its effect once and
 * briefly replaces the caller's active SpriteBatch state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ViewCamera = Gameplay.d;

namespace Game
{
    // ========================================================================
    // LIGHTING RENDERER
    // ========================================================================
    internal class LightLayer
    {
        #region Constants

        private const int TextureSize = 512;
        private const int MaxLights = 2400;
        private const int MaxParticles = 96;
        public const int DownscaleFactor = 4;
        private const float AmbientScale = 0.5f;

        #endregion

        #region Private Structures

        /// <summary>
        /// One queued radial light; for AddLight and AddHighlight, Position is stored after any
        /// Camera.a adjustment made when it is queued.
        /// </summary>
        private struct LightSprite
        {
            public Vector2 Position;
            public float Radius;
            public Color Color;
            public float Intensity;
        }

        /// <summary>
        /// A class, so UpdateParticles can advance Age in place through the list indexer; a struct
        /// read from a List would be a copy.
        /// </summary>
        private class TimedParticle
        {
            public Vector2 Position;
            public float Size;
            public Color Tint;
            public float Lifetime;
            public float Age;
        }

        /// <summary>
        /// Bundles per-render values so DrawLight and DrawLightNormal take them by ref instead of
        /// as many parameters; Auto layout lets the runtime order the fields.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct DrawContext
        {
            public ViewCamera Source;
            public float Scale;
            public int TargetWidth;
            public int TargetHeight;
            public SpriteBatch Batch;
            public LightLayer Owner;
            public Vector2 Origin;
        }

        #endregion

        #region Render Targets & Textures

        /// <summary>
        /// EnsureResources recreates lightTarget and normalTarget together at ceil(size / 4); the
        /// two 512x512 textures are built once and reused.
        /// </summary>
        private RenderTarget2D lightTarget;
        private Texture2D falloffTexture;
        private RenderTarget2D normalTarget;
        private Texture2D normalTexture;

        /// <summary>
        /// When set, RenderWithCallback also fills normalTarget, and DrawComposite may route
        /// through the supplied effect.
        /// </summary>
        public bool BloomEnabled = false;
        /// <summary>
        /// True between a completed render and the next render start or InvalidateLightMap;
        /// DrawComposite checks it before drawing.
        /// </summary>
        private bool needsRedraw = false;

        #endregion

        #region State

        public bool GetNeedsRedraw()
        {
            return needsRedraw;
        }

        private void SetNeedsRedraw(bool value)
        {
            needsRedraw = value;
        }

        /// <summary>
        /// Returns the render target itself, so its contents change on the next render.
        /// </summary>
        public Texture2D LightMap()
        {
            return lightTarget;
        }

        #endregion

        #region Light Storage

        /// <summary>
        /// ClearLights empties lights and highlights every frame; particles persist until they age
        /// out.
        /// </summary>
        private readonly List<LightSprite> lights = new List<LightSprite>(MaxLights);
        private readonly List<LightSprite> highlights = new List<LightSprite>(MaxLights);
        private readonly List<TimedParticle> particles = new List<TimedParticle>(96);
        public Color AmbientColor = new Color(30, 24, 46);
        /// <summary>
        /// Max blending keeps the brighter of source and destination per channel, so overlapping
        /// highlights do not add up beyond the brightest one.
        /// </summary>
        private static readonly BlendState MaxBlend = new BlendState { ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One, ColorBlendFunction = BlendFunction.Max, AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.One, AlphaBlendFunction = BlendFunction.Max };
        /// <summary>
        /// Result = dst*src + src*dst = 2 * scene * light. A light-map texel of 0.5 leaves the
        /// scene unchanged, darker texels dim it, and brighter ones brighten it up to saturation.
        /// </summary>
        private static readonly BlendState CompositeBlend = new BlendState { ColorSourceBlend = Blend.DestinationColor, ColorDestinationBlend = Blend.SourceColor, ColorBlendFunction = BlendFunction.Add, AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.Zero, AlphaBlendFunction = BlendFunction.Add };

        public int LightCount()
        {
            return lights.Count;
        }

        /// <summary>
        /// Drops the request silently when the list already holds 2400 entries or when radius or
        /// intensity is not positive; nothing is evicted.
        /// </summary>
        public void AddLight(Vector2 position, float radius, Color color, float intensity = 1f)
        {
            if (lights.Count >= MaxLights || radius <= 0f || intensity <= 0f)
            {
                return;
            }

            // When Camera.lxv is set, the position passes through Camera.a before it is stored.
            Vector2 adjusted = Camera.lxv ? Camera.a(position.X, position.Y) : position;
            lights.Add(new LightSprite { Position = adjusted, Radius = radius, Color = color, Intensity = intensity });
        }

        /// <summary>
        /// Same as AddLight, but stores the position as given, without the Camera.lxv adjustment.
        /// </summary>
        public void AddLightAt(Vector2 position, float radius, Color color, float intensity = 1f)
        {
            if (lights.Count >= MaxLights || radius <= 0f || intensity <= 0f)
            {
                return;
            }

            lights.Add(new LightSprite { Position = position, Radius = radius, Color = color, Intensity = intensity });
        }

        /// <summary>
        /// Highlights have their own 2400 cap and are drawn in a separate Max-blended pass after
        /// the ordinary lights.
        /// </summary>
        public void AddHighlight(Vector2 position, float radius, Color color, float intensity = 1f)
        {
            if (highlights.Count >= MaxLights || radius <= 0f || intensity <= 0f)
            {
                return;
            }

            Vector2 adjusted = Camera.lxv ? Camera.a(position.X, position.Y) : position;
            highlights.Add(new LightSprite { Position = adjusted, Radius = radius, Color = color, Intensity = intensity });
        }

        public void AddParticle(Vector2 position, float size, Color tint, float lifetime = 0.4f)
        {
            if (size <= 0f || lifetime <= 0f)
            {
                return;
            }

            // Unlike lights, a full particle list evicts its oldest entry (index 0), so the new
            // particle is always added.
            if (particles.Count >= MaxParticles)
            {
                particles.RemoveAt(0);
            }

            particles.Add(new TimedParticle
            {
                Position = position,
                Size = size,
                Tint = tint,
                Lifetime = lifetime
            });
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not shift entries that have not been visited yet.
        /// Example: lifetime 0.4 and elapsed 0.25 per call give age 0.25, which stays; the next
        /// call reaches 0.5 ≥ 0.4 and removes it.
        /// </summary>
        public void UpdateParticles(float elapsed)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                particles[i].Age += elapsed;
                if (particles[i].Age >= particles[i].Lifetime)
                {
                    particles.RemoveAt(i);
                }
            }
        }

        public void ClearLights()
        {
            lights.Clear();
            highlights.Clear();
            // Timed particles survive the per-frame clear.
        }

        /// <summary>
        /// Clears the ready flag, so DrawComposite draws nothing until the next RenderWithCallback
        /// or RenderLightMap finishes.
        /// </summary>
        public void InvalidateLightMap()
        {
            SetNeedsRedraw(false);
        }

        /// <summary>
        /// Unlike ClearLights, also drops the timed particles.
        /// </summary>
        public void ClearAll()
        {
            lights.Clear();
            highlights.Clear();
            particles.Clear();
        }

        #endregion

        #region Texture Generation

        /// <summary>
        /// Both render methods call this first, before any draw samples the textures or targets.
        /// </summary>
        private void EnsureResources(GraphicsDevice device, int width, int height)
        {
            // First-time generation of the 512x512 radial falloff textures.
            //   falloffTexture = smoothstep-falloff gradient.
            //   normalTexture  = edge direction gradient used by the edge-normal pass.
            if (falloffTexture == null)
            {
                falloffTexture = new Texture2D(device, 512, 512);
                Color[] pixels = new Color[262144];
                float half = 256f;
                for (int y = 0; y < 512; y++)
                {
                    for (int x = 0; x < 512; x++)
                    {
                        // Maps pixel centres to -1..1 around the texture centre, so distance is
                        // about 0 at the centre and 1 at the edge of the inscribed circle.
                        float dx = (x + 0.5f - half) / half;
                        float dy = (y + 0.5f - half) / half;
                        float distance = MathF.Sqrt(dx * dx + dy * dy);
                        float falloff = MathHelper.Clamp(1f - distance, 0f, 1f);
                        // Smoothstep of (1 - distance). At distance 0.5 the value is 0.5*0.5*(3-1)
                        // = 0.5, stored as 127. Beyond distance 1 every pixel is 0, so the corners
                        // are black and transparent.
                        falloff = falloff * falloff * (3f - 2f * falloff);
                        byte value = (byte)(falloff * 255f);
                        pixels[y * 512 + x] = new Color(value, value, value, value);
                    }
                }
                falloffTexture.SetData<Color>(pixels);
            }

            if (normalTexture == null)
            {
                normalTexture = new Texture2D(device, 512, 512);
                Color[] normals = new Color[262144];
                float half = 256f;
                for (int y = 0; y < 512; y++)
                {
                    for (int x = 0; x < 512; x++)
                    {
                        float dx = (x + 0.5f - half) / half;
                        float dy = (y + 0.5f - half) / half;
                        float distance = MathF.Sqrt(dx * dx + dy * dy);
                        float falloff = MathHelper.Clamp(1f - distance, 0f, 1f);
                        falloff = falloff * falloff * (3f - 2f * falloff);
                        float directionX = 0f;
                        float directionY = 0f;
                        if (distance > 0.001f)
                        {
                            // The direction points inward toward the centre. Each channel holds
                            // one signed half (R = +x, G = -x, B = +y, A = -y), and each is scaled
                            // by the same smoothstep falloff.
                            directionX = -dx / distance;
                            directionY = -dy / distance;
                        }
                        normals[y * 512 + x] = new Color(
                            (byte)(MathF.Max(directionX, 0f) * falloff * 255f),
                            (byte)(MathF.Max(-directionX, 0f) * falloff * 255f),
                            (byte)(MathF.Max(directionY, 0f) * falloff * 255f),
                            (byte)(MathF.Max(-directionY, 0f) * falloff * 255f)
                        );
                    }
                }
                normalTexture.SetData<Color>(normals);
            }

            // Ceiling division by 4 with a minimum of 1: 1920x1080 gives 480x270, width 1921 gives
            // 481, and 0 gives 1.
            int targetWidth = Math.Max(1, (width + 4 - 1) / 4);
            int targetHeight = Math.Max(1, (height + 4 - 1) / 4);
            // Both targets are replaced only when the size changes, and the old ones are disposed
            // first so their GPU memory is released.
            if (lightTarget == null || lightTarget.Width != targetWidth || lightTarget.Height != targetHeight)
            {
                lightTarget?.Dispose();
                lightTarget = new RenderTarget2D(device, targetWidth, targetHeight, false, SurfaceFormat.Color, DepthFormat.None);

                normalTarget?.Dispose();
                normalTarget = new RenderTarget2D(device, targetWidth, targetHeight, false, SurfaceFormat.Color, DepthFormat.None);
            }
        }

        #endregion

        #region Pixel-Perfect Lighting Main Methods

        /// <summary>
        /// Clears the ready flag, draws lights into lightTarget, optionally runs the edge-normal
        /// pass, then rebinds restoreTarget and marks the map ready. A null camera returns early
        /// with the flag cleared and the current render target unchanged.
        /// </summary>
        public void RenderWithCallback(GraphicsDevice device, SpriteBatch batch, ViewCamera camera, int width, int height, RenderTarget2D restoreTarget, Action<SpriteBatch, ViewCamera> afterLights = null)
        {
            DrawContext context = default;
            context.Source = camera;
            context.Batch = batch;
            context.Owner = this;

            SetNeedsRedraw(false);
            if (context.Source == null)
            {
                return;
            }

            EnsureResources(device, width, height);

            device.SetRenderTarget(lightTarget);
            // Ambient at half strength is the floor: the default (30,24,46) clears to about
            // (15,12,23), which the composite doubles into a red multiplier of about 2*15/255 ≈
            // 0.12.
            device.Clear(AmbientColor * AmbientScale);

            context.Batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, null, null);
            // The centre of the 512x512 falloff texture, so each sprite is drawn centred on its
            // light.
            context.Origin = new Vector2(256f, 256f);
            // Scale and target size are read once here and used by every culling check in
            // DrawLight.
            context.Scale = context.Source.B();
            context.TargetWidth = lightTarget.Width;
            context.TargetHeight = lightTarget.Height;

            foreach (LightSprite light in lights)
            {
                DrawLight(light.Position, light.Radius, light.Color, light.Intensity, ref context);
            }

            foreach (TimedParticle particle in particles)
            {
                // progress runs from 0 to 1 over the lifetime. Halfway, fade is 1 - 0.25 = 0.75
                // and the size grows to 0.8 of Size; at the end it reaches full Size as fade
                // reaches 0.
                float progress = MathHelper.Clamp(particle.Age / particle.Lifetime, 0f, 1f);
                float fade = 1f - progress * progress;
                // Particles store raw positions, so the Camera.lxv adjustment is applied here at
                // draw time rather than when they are added.
                Vector2 position = Camera.lxv ? Camera.a(particle.Position.X, particle.Position.Y) : particle.Position;
                DrawLight(position, particle.Size * (0.6f + 0.4f * progress), particle.Tint, fade, ref context);
            }

            context.Batch.End();

            // Highlights go in a second batch with MaxBlend over the additive result, so they cap
            // brightness instead of adding to it.
            if (highlights.Count > 0)
            {
                context.Batch.Begin(SpriteSortMode.Deferred, MaxBlend, SamplerState.LinearClamp, null, null, null, null);
                foreach (LightSprite highlight in highlights)
                {
                    DrawLight(highlight.Position, highlight.Radius, highlight.Color, highlight.Intensity, ref context);
                }

                context.Batch.End();
            }

            // Invoked after the batches have ended while lightTarget is still bound, so the
            // callback must Begin and End its own batch, and whatever it draws lands in the light
            // map.
            afterLights?.Invoke(context.Batch, context.Source);

            // Edge-normal pass into normalTarget.
            if (BloomEnabled && normalTarget != null)
            {
                // Uses the same culling and scaling as the light pass and the same particle fade;
                // highlights are not included.
                device.SetRenderTarget(normalTarget);
                device.Clear(Color.Transparent);
                context.Batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, null, null);
                foreach (LightSprite light in lights)
                {
                    DrawLightNormal(light.Position, light.Radius, light.Intensity, ref context);
                }

                foreach (TimedParticle particle in particles)
                {
                    float progress = MathHelper.Clamp(particle.Age / particle.Lifetime, 0f, 1f);
                    Vector2 position = Camera.lxv ? Camera.a(particle.Position.X, particle.Position.Y) : particle.Position;
                    DrawLightNormal(position, particle.Size * (0.6f + 0.4f * progress), 1f - progress * progress, ref context);
                }
                context.Batch.End();
            }

            // Rebinds the caller's target (null means the back buffer) before marking the map
            // ready.
            device.SetRenderTarget(restoreTarget);

            SetNeedsRedraw(true);
        }

        #endregion

        #region Legacy Light Rendering

        /// <summary>
        /// Older path with no camera: positions and radii are simply divided by 4, and particles,
        /// highlights and the normal pass are skipped. The ready flag is handled the same way.
        /// </summary>
        public void RenderLightMap(GraphicsDevice device, SpriteBatch batch, int width, int height, RenderTarget2D restoreTarget, Action<SpriteBatch> afterLights = null)
        {
            SetNeedsRedraw(false);
            EnsureResources(device, width, height);

            device.SetRenderTarget(lightTarget);
            device.Clear(AmbientColor * 0.5f);

            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, null
            );

            Vector2 origin = new Vector2(256f, 256f);
            int targetWidth = lightTarget.Width;
            int targetHeight = lightTarget.Height;

            foreach (LightSprite light in lights)
            {
                Vector2 position = light.Position / 4f;
                float radius = light.Radius / 4f;
                // Cull test against the downscaled target; a light at x = -30 with radius 40
                // (after /4) still overlaps, since -30 + 40 ≥ 0.
                if (position.X + radius >= 0f && position.Y + radius >= 0f && position.X - radius <= targetWidth && position.Y - radius <= targetHeight)
                {
                    // The sprite's diameter in target pixels divided by the texture's 512-pixel
                    // width: radius 32 gives scale 0.125, which draws a 64-pixel circle.
                    float scale = (radius * 2f) / 512f;
                    // Intensity is clamped to 0..1 and halved. A full white light adds about 127
                    // per channel, so over the ambient floor red reaches (15 + 127) * 2 / 255 ≈
                    // 1.1x after the composite.
                    Color tint = light.Color * (0.5f * MathHelper.Clamp(light.Intensity, 0f, 1f));
                    batch.Draw(falloffTexture, position, null, tint, 0f, origin, scale, SpriteEffects.None, 0f);
                }
            }

            batch.End();

            afterLights?.Invoke(batch);
            device.SetRenderTarget(restoreTarget);

            SetNeedsRedraw(true);
        }

        #endregion

        #region Final Composite Drawing

        /// <summary>
        /// Does nothing unless the last render finished and lightTarget exists; the batch must not
        /// already be begun, since this calls Begin.
        /// </summary>
        public void DrawComposite(SpriteBatch batch, int screenWidth, int screenHeight, Effect effect = null, Texture2D sceneTexture = null, Matrix? transform = null)
        {
            if (!GetNeedsRedraw() || lightTarget == null)
            {
                return;
            }

            // The effect path needs the effect, a scene texture, bloom enabled and normalTarget;
            // otherwise a plain multiply composite is used.
            if (effect != null && sceneTexture != null && BloomEnabled && normalTarget != null)
            {
                effect.Parameters[Localization.LocalizedText.aIY()]?.SetValue(normalTarget);
                effect.Parameters[Localization.LocalizedText.aIy()]?.SetValue(sceneTexture);
                // The ratio of the upscaled light-map size to the screen, e.g. 481*4 = 1924 over a
                // width of 1921 ≈ 1.0016; Math.Max guards against a zero screen size.
                effect.Parameters[Localization.LocalizedText.aIZ()]?.SetValue(new Vector2((float)(lightTarget.Width * 4) / (float)Math.Max(1, screenWidth), (float)(lightTarget.Height * 4) / (float)Math.Max(1, screenHeight)));

                // Immediate mode applies states at Begin, so the sampler slots set just below stay
                // in effect for the draw that follows.
                batch.Begin(
                    SpriteSortMode.Immediate,
                    CompositeBlend,
                    SamplerState.LinearClamp,
                    null,
                    null,
                    effect,
                    transform ?? Matrix.Identity
                );

                batch.GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
                batch.GraphicsDevice.SamplerStates[2] = SamplerState.PointClamp;
            }
            else
            {
                batch.Begin(
                    SpriteSortMode.Deferred,
                    CompositeBlend,
                    SamplerState.LinearClamp,
                    null,
                    null,
                    null,
                    transform ?? Matrix.Identity
                );
            }

            // Stretched back up by 4, so the destination can be up to 3 pixels larger than the
            // size passed to EnsureResources.
            batch.Draw(lightTarget, new Rectangle(0, 0, lightTarget.Width * 4, lightTarget.Height * 4), Color.White);
            batch.End();
        }

        #endregion

        #region Light Sprite Drawing

        /// <summary>
        /// Converts the position through context.Source.C and divides by 4 into target space; the
        /// radius is scaled by context.Scale and Camera.A(). Example: radius 100 with both factors
        /// at 1 gives scaledRadius 25 and scale 50/512, drawn 50 wide and 40 tall because of the
        /// 0.8 vertical factor.
        /// </summary>
        private void DrawLight(Vector2 position, float radius, Color color, float intensity, ref DrawContext context)
        {
            Vector2 screen = context.Source.C(position) / 4f;
            float scaledRadius = radius * context.Scale * Camera.A() / 4f;
            // Skips sprites whose bounding square lies entirely outside the target.
            if (screen.X + scaledRadius < 0f || screen.Y + scaledRadius < 0f || screen.X - scaledRadius > context.TargetWidth || screen.Y - scaledRadius > context.TargetHeight)
            {
                return;
            }

            float scale = scaledRadius * 2f / 512f;
            Color tint = color * (0.5f * MathHelper.Clamp(intensity, 0f, 1f));
            context.Batch.Draw(falloffTexture, screen, null, tint, 0f, context.Origin, new Vector2(scale, scale * 0.8f), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Same placement and culling as DrawLight, but samples normalTexture with a white tint
        /// scaled only by the clamped intensity, so the light's color is ignored.
        /// </summary>
        private void DrawLightNormal(Vector2 position, float radius, float intensity, ref DrawContext context)
        {
            Vector2 screen = context.Source.C(position) / 4f;
            float scaledRadius = radius * context.Scale * Camera.A() / 4f;
            if (screen.X + scaledRadius < 0f || screen.Y + scaledRadius < 0f || screen.X - scaledRadius > context.TargetWidth || screen.Y - scaledRadius > context.TargetHeight)
            {
                return;
            }

            float scale = scaledRadius * 2f / 512f;
            context.Batch.Draw(normalTexture, screen, null, Color.White * MathHelper.Clamp(intensity, 0f, 1f), 0f, context.Origin, new Vector2(scale, scale * 0.8f), SpriteEffects.None, 0f);
        }

        #endregion
    }

    // ========================================================================
    // VIGNETTE OVERLAY
    // ========================================================================
    internal static class Vignette
    {
        #region Constants

        private const float PeakThreshold = 0.6f;
        private const float BaseAlpha = 0.3f;
        private const float MaskAlpha = 0.85f;
        private const float SmoothingRate = 5f;
        // Blood-red tint.
        private static readonly Color Tint = new Color(200, 12, 18);
        /// <summary>
        /// Built lazily on the first visible draw and shared by all calls; rebuilt if it has been
        /// disposed.
        /// </summary>
        private static Texture2D maskTexture;
        /// <summary>
        /// Smoothed strength that persists between calls; a lastTime of -1 marks that there was no
        /// previous call.
        /// </summary>
        private static float intensity;
        private static double lastTime = -1d;

        #endregion

        #region Blood-Red Spotlight Render

        /// <summary>
        /// Draws into an already begun batch. A level at or above 0.6, or a negative level, targets
        /// zero; lower levels fade the red overlay in.
        /// </summary>
        public static void DrawVignette(SpriteBatch batch, Texture2D pixel, int width, int height, float level, double totalSeconds)
        {
            // The first call gets a zero delta; later deltas are clamped to 0..0.1 s so a stall
            // does not make the fade jump.
            float deltaTime = lastTime < 0.0 ? 0f : (float)Math.Clamp(totalSeconds - lastTime, 0.0, 0.1);
            lastTime = totalSeconds;

            // Example: level 0.3 gives (0.6 - 0.3) / 0.6 = 0.5, level 0 gives 1, and negative
            // levels count as off.
            float target = level < 0f ? 0f : MathHelper.Clamp((0.6f - level) / 0.6f, 0f, 1f);
            // Exponential approach at rate 5: with dt 0.1 it closes 1 - e^-0.5 ≈ 39% of the
            // remaining gap, independent of frame rate.
            intensity += (target - intensity) * (1f - MathF.Exp(-5f * deltaTime));
            // Below 0.004 nothing is drawn. Intensity snaps to 0 only when the target is 0, so a
            // fade that is rising keeps accumulating.
            if (intensity < 0.004f)
            {
                if (target <= 0f)
                {
                    intensity = 0f;
                }
                return;
            }

            if (pixel == null)
            {
                return;
            }

            // Pulses at 5.2 rad/s with amplitude 0.18 * intensity², so faint vignettes barely
            // pulse; at intensity 1 the factor swings from 0.82 to 1.18 before alpha is clamped.
            float pulse = 1f + 0.18f * intensity * intensity * MathF.Sin((float)totalSeconds * 5.2f);
            float alpha = MathHelper.Clamp(intensity * pulse, 0f, 1f);

            // A full-screen dimming layer, then the radial mask on top.
            Rectangle screen = new Rectangle(0, 0, width, height);
            // The dimming alpha is 0.3 * alpha², e.g. 0.075 at alpha 0.5, while the mask below
            // uses 0.85 * alpha = 0.425.
            batch.Draw(
                pixel,
                screen,
                Tint * (BaseAlpha * alpha * alpha)
            );

            // Takes the device from the batch; the mask texture is created here on first use.
            EnsureMaskTexture(batch.GraphicsDevice);
            batch.Draw(
                maskTexture,
                screen,
                Tint * (MaskAlpha * alpha)
            );
        }

        /// <summary>
        /// Resets intensity alone; lastTime is kept, so the next delta stays small.
        /// </summary>
        public static void ResetPulse()
        {
            intensity = 0f;
        }

        // Shared 256^2 radial soft-edge mask: transparent in the centre, opaque towards the corners.
        private static void EnsureMaskTexture(GraphicsDevice device)
        {
            if (maskTexture != null && !maskTexture.IsDisposed)
            {
                return;
            }

            int size = 256;
            Color[] pixels = new Color[65536];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Maps pixel centres to -1..1; dividing by 1.4142 (√2) puts the corners at a
                    // distance of about 1.
                    float dx = (x + 0.5f) / size * 2f - 1f;
                    float dy = (y + 0.5f) / size * 2f - 1f;
                    float distance = MathF.Sqrt(dx * dx + dy * dy) / 1.4142f;

                    // Inner cut-off 0.3 keeps the centre clear and fades to full alpha towards the corners, smoothstepped.
                    float fade = MathHelper.Clamp((distance - BaseAlpha) / 0.7f, 0f, 1f);
                    // Smoothstep on the fade: at distance 0.65, (0.65 - 0.3) / 0.7 = 0.5 stays 0.5
                    // and is stored as 127.
                    fade = fade * fade * (3f - 2f * fade);
                    byte value = (byte)(fade * 255f);
                    pixels[y * size + x] = new Color(value, value, value, value);
                }
            }

            maskTexture = new Texture2D(device, size, size);
            maskTexture.SetData(pixels);
        }

        #endregion
    }

    // ========================================================================
    // FULL SCREEN SHADER OVERLAY
    // ========================================================================
    internal static class ShaderOverlay
    {
        #region Shader & Technique Loaders

        /// <summary>
        /// Loaded once. The parameter handles are cached and may be null when the effect lacks that
        /// parameter, hence the ?. calls.
        /// </summary>
        private static Effect effect = null;
        private static bool loadAttempted = false;
        private static EffectParameter timeParameter = null;
        private static EffectParameter centerParameter = null;
        private static EffectParameter aspectParameter = null;
        private static EffectParameter seedParameter = null;
        private static EffectParameter strengthParameter = null;

        /// <summary>
        /// loadAttempted is set before the try, so a failed load is not retried; a later disposed
        /// effect also makes this return false for good.
        /// </summary>
        private static bool EnsureEffect(GraphicsDevice device)
        {
            if (!loadAttempted)
            {
                loadAttempted = true;
                try
                {
                    // Loaded through the content manager of MainGame.Instance(); the device
                    // argument is not used.
                    effect = global::Gameplay.MainGame.Instance().Content.Load<Effect>(Localization.LocalizedText.aIz());

                    timeParameter = effect.Parameters[Localization.LocalizedText.a()];
                    centerParameter = effect.Parameters[Localization.LocalizedText.aiA()];
                    aspectParameter = effect.Parameters[Localization.LocalizedText.aia()];
                    seedParameter = effect.Parameters[Localization.LocalizedText.aiB()];
                    strengthParameter = effect.Parameters[Localization.LocalizedText.aib()];
                }
                catch
                {
                    effect = null;
                }
            }
            return effect != null && !effect.IsDisposed;
        }

        #endregion

        #region Draw Nebula Backing Overlay

        /// <summary>
        /// Checked first in TryDrawShaderOverlay; false makes every call return false.
        /// </summary>
        internal static bool Enabled = true;
        #endregion

        /// <summary>
        /// The batch must currently be begun, because this ends it, draws with the effect, then
        /// restarts it with the saved state. It returns false without touching the batch when
        /// disabled, when bounds are under 8 pixels, or when the effect or batch state is
        /// unavailable.
        /// </summary>
        public static bool TryDrawShaderOverlay(SpriteBatch batch, Vector2 focus, Rectangle bounds, Color color, float opacity, float time, int seed, float strength)
        {
            if (!Enabled || batch == null || bounds.Width < 8 || bounds.Height < 8)
            {
                return false;
            }

            if (!EnsureEffect(batch.GraphicsDevice))
            {
                return false;
            }

            global::Boss.SpriteBatchState state;
            if (!global::Boss.SpriteBatchState.TryGetState(batch, out state))
            {
                return false;
            }

            strength = MathHelper.Clamp(strength, 0f, 1f);

            // Time wraps every 3600 seconds.
            timeParameter?.SetValue(time % 3600f);
            // The focus is normalized into bounds and kept 2% from the edges, so a focus at
            // bounds.X gives 0.02.
            centerParameter?.SetValue(new Vector2(
                MathHelper.Clamp((focus.X - bounds.X) / bounds.Width, 0.02f, 0.98f),
                MathHelper.Clamp((focus.Y - bounds.Y) / bounds.Height, 0.02f, 0.98f)));
            aspectParameter?.SetValue((float)bounds.Width / bounds.Height);
            // Positive modulo: seed -1 gives (-1 + 64) % 64 = 63, and seed 130 gives 2.
            seedParameter?.SetValue(((seed % 64) + 64) % 64);
            strengthParameter?.SetValue(strength);

            // Strength 0 gives 62% of the opacity; strength 1 gives the full opacity.
            float alpha = MathHelper.Clamp(opacity, 0f, 1f) * (0.62f + 0.38f * strength);
            Color tint = new Color(color.R, color.G, color.B, (byte)(alpha * 255f));
            Texture2D noise = NoiseTexture.BuildNoiseTexture(batch.GraphicsDevice);

            // The caller's batch must be ended before it can be begun again with the effect.
            batch.End();

            batch.Begin(
                SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.LinearWrap,
                state.DepthStencilState,
                state.RasterizerState,
                effect,
                state.Transform
            );
            batch.Draw(noise, bounds, null, tint);
            batch.End();

            // Restores the caller's saved batch settings so later draws continue as before.
            state.Begin(batch);

            return true;
        }
    }
}
