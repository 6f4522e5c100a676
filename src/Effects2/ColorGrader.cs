/*
 * Applies colour grading with the call order BeginCapture, draw the world, Apply. BeginCapture
 * redirects drawing into a full-size offscreen target. Apply copies the current grade into the
 * effect's parameters and draws that target to the back buffer through the effect. The grade drawn
 * is current, which Interpolate moves toward target a little on each call; SnapToTarget jumps
 * straight there. An optional blend texture and weight are handed to the effect alongside the
 * scene.
 */
using System;
using App.Strings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    /// <summary>
    /// 颜色分级后处理：世界层先画进离屏目标，再由着色器按当前分级参数（色调、对比度、
    /// 饱和度、曝光、暗角）输出到屏幕。当前参数随时间平滑过渡到目标分级。
    /// </summary>
    internal class ColorGrader
    {
        /// <summary>
        /// A value type, so assigning it copies all five settings; Interpolate edits current field
        /// by field without touching target or the presets.
        /// </summary>
        public struct ColorGrade
        {
            public Vector3 Tint;
            public float Contrast;
            public float Saturation;
            public float Exposure;
            public float Vignette;

            public ColorGrade(float tintR, float tintG, float tintB, float contrast, float saturation, float exposure, float vignette)
            {
                Tint = new Vector3(tintR, tintG, tintB);
                Contrast = contrast;
                Saturation = saturation;
                Exposure = exposure;
                Vignette = vignette;
            }
        }

        /// <summary>
        /// Preset grades for SetTargetGrade; current and target both start at Neutral, so nothing
        /// transitions until another grade is set.
        /// </summary>
        public static readonly ColorGrade Neutral = new ColorGrade(1.00f, 1.000f, 1.000f, 1.06f, 1.04f, 0.32f, 0.68f);
        public static readonly ColorGrade Warm = new ColorGrade(1.07f, 0.99f, 0.93f, 1.10f, 1.06f, 0.40f, 0.62f);
        public static readonly ColorGrade Cool = new ColorGrade(0.93f, 1.00f, 1.09f, 0.94f, 1.05f, 0.36f, 0.66f);
        public static readonly ColorGrade Vivid = new ColorGrade(1.05f, 0.97f, 1.06f, 1.08f, 1.05f, 0.38f, 0.64f);

        private ColorGrade current = Neutral;
        private ColorGrade target = Neutral;

        private RenderTarget2D sceneTarget;
        private Effect effect;
        /// <summary>
        /// Exponential approach rate, per second, used by Interpolate.
        /// </summary>
        private const float BlendRate = 2.2f;

        // 叠加纹理（为 null 时以场景自身代替，权重为 0）
        private Texture2D blendTexture;
        /// <summary>
        /// Sent to the effect only while blendTexture is non-null; otherwise the effect receives
        /// weight 0.
        /// </summary>
        private float blendWeight;

        public bool HasEffect => effect != null;

        /// <summary>
        /// Set by BeginCapture and cleared at the start of every Apply, whether or not anything is
        /// drawn.
        /// </summary>
        public bool IsPrepared { get; private set; }

        public void SetEffect(Effect gradingEffect)
        {
            effect = gradingEffect;
        }

        /// <summary>设置叠加纹理与其权重。</summary>
        public void SetBlend(Texture2D texture, float weight)
        {
            blendTexture = texture;
            blendWeight = weight;
        }

        /// <summary>
        /// Only the destination changes; the visible grade reaches it over later Interpolate calls,
        /// or at once through SnapToTarget.
        /// </summary>
        public void SetTargetGrade(in ColorGrade grade)
        {
            target = grade;
        }

        public void SnapToTarget()
        {
            current = target;
        }

        /// <summary>
        /// Each call closes a fraction 1 − e^(−2.2·dt) of the remaining gap, which depends only on
        /// total elapsed time. At 60 fps (dt ≈ 0.0167) each step closes about 3.6%, and one second
        /// closes about 89% however it is split into frames. A dt of 0 changes nothing.
        /// </summary>
        public void Interpolate(float deltaSeconds)
        {
            float blend = 1f - MathF.Exp(-BlendRate * deltaSeconds);
            current.Tint = Vector3.Lerp(current.Tint, target.Tint, blend);
            current.Contrast = MathHelper.Lerp(current.Contrast, target.Contrast, blend);
            current.Saturation = MathHelper.Lerp(current.Saturation, target.Saturation, blend);
            current.Exposure = MathHelper.Lerp(current.Exposure, target.Exposure, blend);
            current.Vignette = MathHelper.Lerp(current.Vignette, target.Vignette, blend);
        }

        /// <summary>
        /// Sizes below 1 are raised to 1, and the target is rebuilt only when the size changes, so
        /// the same object is returned from frame to frame.
        /// </summary>
        public RenderTarget2D EnsureTarget(GraphicsDevice device, int width, int height)
        {
            int targetWidth = Math.Max(1, width);
            int targetHeight = Math.Max(1, height);
            if (sceneTarget == null || sceneTarget.Width != targetWidth || sceneTarget.Height != targetHeight)
            {
                sceneTarget?.Dispose();
                sceneTarget = new RenderTarget2D(device, targetWidth, targetHeight, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            }
            return sceneTarget;
        }

        /// <summary>开始捕获：之后世界层画进离屏目标，再调用 Apply。</summary>
        public void BeginCapture(GraphicsDevice device, int width, int height)
        {
            EnsureTarget(device, width, height);
            device.SetRenderTarget(sceneTarget);
            device.Clear(Color.Black);
            IsPrepared = true;
        }

        /// <summary>
        /// 把分级参数交给着色器，并把离屏画面经着色器画到屏幕上。
        /// </summary>
        public void Apply(GraphicsDevice device, SpriteBatch spriteBatch, int width, int height)
        {
            IsPrepared = false;
            // Without the effect, the captured scene is still copied to the back buffer ungraded;
            // without a scene target nothing is drawn at all.
            if (sceneTarget == null || effect == null)
            {
                if (sceneTarget != null)
                {
                    device.SetRenderTarget(null);
                    device.Clear(Color.Black);
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, null);
                    spriteBatch.Draw(sceneTarget, new Rectangle(0, 0, width, height), Color.White);
                    spriteBatch.End();
                }
                return;
            }
            effect.Parameters[StringTable.aEY()]?.SetValue(current.Tint);
            effect.Parameters[StringTable.aEy()]?.SetValue(current.Contrast);
            effect.Parameters[StringTable.aEZ()]?.SetValue(current.Saturation);
            effect.Parameters[StringTable.aEz()]?.SetValue(current.Exposure);
            effect.Parameters[StringTable.aeA()]?.SetValue(current.Vignette);
            // With no blend texture the scene itself is bound in its place and weight 0 is sent,
            // so that parameter never receives null.
            bool hasBlend = blendTexture != null;
            effect.Parameters[StringTable.aea()]?.SetValue(hasBlend ? blendTexture : sceneTarget);
            effect.Parameters[StringTable.aeB()]?.SetValue(hasBlend ? blendWeight : 0f);
            // Output size in pixels, exactly as passed to Apply.
            effect.Parameters[StringTable.aeb()]?.SetValue(new Vector2(width, height));
            device.SetRenderTarget(null);
            // SpriteBatch.Begin sets only sampler slot 0 (point clamp here, for the scene), so
            // slot 1 is given linear clamp explicitly before the draw.
            device.SamplerStates[1] = SamplerState.LinearClamp;
            device.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, effect);
            spriteBatch.Draw(sceneTarget, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }
    }
}
