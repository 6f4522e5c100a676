/*
 * Implements a bloom pass with the call order BeginCapture, draw the world, ApplyBloom.
 * BeginCapture resizes the targets when needed and redirects drawing into a full-size capture
 * target. ApplyBloom extracts bright areas into a quarter-size target, blurs them horizontally
 * into the second quarter-size target and then vertically back into the first. It then draws the
 * untouched capture plus the blur, added on top, onto the given target. The two quarter-size
 * targets act as ping-pong buffers, so the finished blur always ends in blurTargetA. IsCaptured
 * links the two calls, so an ApplyBloom without a preceding capture does nothing.
 */
using System;
using App.Strings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    /// <summary>
    /// 辉光后处理：世界层先画进全分辨率捕获目标，再按阈值提取亮部到 1/4 分辨率，
    /// 经横向、纵向两次分离模糊后，把原画面与模糊结果按强度叠加输出。
    /// </summary>
    internal class BloomRenderer
    {
        /// <summary>
        /// Read on every ApplyBloom and passed to the extract effect, so a change shows up on the
        /// next bloom pass.
        /// </summary>
        public float BloomThreshold = 0.55f;
        /// <summary>
        /// Scales the additive blur; values above 1 trigger a second additive pass, so anything
        /// past 2 looks the same as 2 (see ApplyBloom).
        /// </summary>
        public float BloomIntensity = 1.15f;
        private RenderTarget2D captureTarget;                    // 场景捕获（全分辨率）
        private RenderTarget2D blurTargetA;                      // 降采样乒乓 A
        private RenderTarget2D blurTargetB;                      // 降采样乒乓 B
        private Effect extractEffect;
        private Effect blurEffect;

        /// <summary>
        /// True only when both the extract and the blur effect have been set through SetEffects.
        /// </summary>
        public bool EffectsLoaded
        {
            get
            {
                if (extractEffect != null)
                {
                    return blurEffect != null;
                }
                return false;
            }
        }

        /// <summary>
        /// Set by BeginCapture and cleared by ApplyBloom, so each capture feeds at most one bloom
        /// pass.
        /// </summary>
        public bool IsCaptured { get; private set; }

        /// <summary>全分辨率的场景捕获目标。</summary>
        public RenderTarget2D CaptureTarget => captureTarget;

        public void SetEffects(Effect extract, Effect blur)
        {
            extractEffect = extract;
            blurEffect = blur;
        }

        /// <summary>
        /// Sizes below 1 are raised to 1. The capture target is rebuilt only when its size changes.
        /// The blur targets are a quarter of it, with no target smaller than 1×1: 1920×1080 gives
        /// 480×270, and a width of 3 gives 1. Only blurTargetA is size-checked because A and B are
        /// created together with the same size.
        /// </summary>
        private void EnsureTargets(GraphicsDevice device, int width, int height)
        {
            int targetWidth = Math.Max(1, width);
            int targetHeight = Math.Max(1, height);
            if (captureTarget == null || captureTarget.Width != targetWidth || captureTarget.Height != targetHeight)
            {
                captureTarget?.Dispose();
                // Depth24 lets the world layer use depth while drawing here; PreserveContents
                // keeps its pixels if it is bound again later.
                captureTarget = new RenderTarget2D(device, targetWidth, targetHeight, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            }
            int blurWidth = Math.Max(1, targetWidth / 4);
            int blurHeight = Math.Max(1, targetHeight / 4);
            if (blurTargetA == null || blurTargetA.Width != blurWidth || blurTargetA.Height != blurHeight)
            {
                blurTargetA?.Dispose();
                blurTargetB?.Dispose();
                blurTargetA = new RenderTarget2D(device, blurWidth, blurHeight, false, SurfaceFormat.Color, DepthFormat.None);
                blurTargetB = new RenderTarget2D(device, blurWidth, blurHeight, false, SurfaceFormat.Color, DepthFormat.None);
            }
        }

        /// <summary>开始捕获：世界层须画进 CaptureTarget，再调用 ApplyBloom。</summary>
        public void BeginCapture(GraphicsDevice device, int width, int height)
        {
            EnsureTargets(device, width, height);
            device.SetRenderTarget(captureTarget);
            device.Clear(Color.Black);
            IsCaptured = true;
        }

        /// <summary>
        /// 阈值提取 → 横向模糊 → 纵向模糊，然后把原画面与模糊结果叠加画到目标上；
        /// 强度超过 1 时再叠加一次剩余部分。
        /// </summary>
        public void ApplyBloom(GraphicsDevice device, SpriteBatch spriteBatch, int width, int height, RenderTarget2D target = null)
        {
            // Without a prior BeginCapture the call returns before touching any render target.
            if (!IsCaptured)
            {
                return;
            }
            IsCaptured = false;
            // Bright pass: the full-size capture is drawn scaled down into the quarter-size target
            // through the extract effect, with linear filtering averaging neighbouring pixels.
            device.SetRenderTarget(blurTargetA);
            device.Clear(Color.Black);
            extractEffect.Parameters[StringTable.aEX()]?.SetValue(BloomThreshold);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, extractEffect);
            spriteBatch.Draw(captureTarget, new Rectangle(0, 0, blurTargetA.Width, blurTargetA.Height), Color.White);
            spriteBatch.End();
            device.SetRenderTarget(blurTargetB);
            device.Clear(Color.Black);
            // One texel of the quarter-size target along x: this pass reads A and writes B.
            blurEffect.Parameters[StringTable.aEx()]?.SetValue(new Vector2(1f / blurTargetA.Width, 0f));
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, blurEffect);
            spriteBatch.Draw(blurTargetA, new Rectangle(0, 0, blurTargetB.Width, blurTargetB.Height), Color.White);
            spriteBatch.End();
            device.SetRenderTarget(blurTargetA);
            device.Clear(Color.Black);
            // One texel along y, reading B back into A, so A now holds the image blurred in both
            // directions.
            blurEffect.Parameters[StringTable.aEx()]?.SetValue(new Vector2(0f, 1f / blurTargetB.Height));
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, blurEffect);
            spriteBatch.Draw(blurTargetB, new Rectangle(0, 0, blurTargetA.Width, blurTargetA.Height), Color.White);
            spriteBatch.End();
            // A null target means the back buffer.
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            // The original image goes first and opaque, so whatever the target held before is
            // fully covered.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp);
            spriteBatch.Draw(captureTarget, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp);
            // Intensity is clamped to 0..1 for this pass; with the default 1.15 this adds the full
            // blur.
            spriteBatch.Draw(blurTargetA, new Rectangle(0, 0, width, height), Color.White * MathHelper.Clamp(BloomIntensity, 0f, 1f));
            spriteBatch.End();
            // The part above 1 is added in a second pass: 1.15 adds a further 0.15, and anything
            // past 2 is clamped to one extra full pass.
            if (BloomIntensity > 1f)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp);
                spriteBatch.Draw(blurTargetA, new Rectangle(0, 0, width, height), Color.White * MathHelper.Clamp(BloomIntensity - 1f, 0f, 1f));
                spriteBatch.End();
            }
        }
    }
}
