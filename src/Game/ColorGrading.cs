/*
 * Draws a captured scene through a color-grading effect and eases its tint, contrast, saturation,
 * shadow lift and highlight roll toward a chosen preset. Callers pick a preset with SetTarget and
 * call Advance each frame to move the current values toward it. Scene drawing is wrapped between
 * BeginGrade, which redirects output into sceneTarget, and ApplyGrade, which draws that target to
 * the back buffer with the current values. Without an effect, ApplyGrade copies the captured scene
 * unchanged. An optional lookup texture and its strength are passed to the effect when one is set.
 */
namespace Game
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	internal class ColorGrading
	{
		public struct GradeSettings
		{
			public Vector3 Tint;

			public float Contrast;

			public float Saturation;

			public float ShadowLift;

			public float HighlightRoll;

			public GradeSettings(float tintR, float tintG, float tintB, float contrast, float saturation, float shadowLift, float highlightRoll)
			{
				Tint = new Vector3(tintR, tintG, tintB);
				Contrast = contrast;
				Saturation = saturation;
				ShadowLift = shadowLift;
				HighlightRoll = highlightRoll;
			}
		}

		private RenderTarget2D sceneTarget;

		private Effect gradeEffect;

		private const float BlendRate = 2.2f;

		private bool active = false;

		private Texture2D lutTexture = null;

		private float lutStrength = 0f;

		public static readonly GradeSettings Neutral = new GradeSettings(1f, 1f, 1f, 1.06f, 1.04f, 0.32f, 0.68f);

		public static readonly GradeSettings Warm = new GradeSettings(1.07f, 0.99f, 0.93f, 1.1f, 1.06f, 0.4f, 0.62f);

		public static readonly GradeSettings Cool = new GradeSettings(0.93f, 1f, 1.09f, 0.94f, 1.05f, 0.36f, 0.66f);

		public static readonly GradeSettings Vivid = new GradeSettings(1.05f, 0.97f, 1.06f, 1.08f, 1.05f, 0.38f, 0.64f);

		/// <summary>
		/// These are the values actually sent to the shader. Advance moves them toward target.
		/// </summary>
		private GradeSettings current = Neutral;

		private GradeSettings target = Neutral;

		public bool HasEffect => gradeEffect != null;

		public bool IsActive
		{
			get { return active; }
			private set { active = value; }
		}

		public void SetEffect(Effect effect)
		{
			gradeEffect = effect;
		}

		public void SetLut(Texture2D lut, float strength)
		{
			lutTexture = lut;
			lutStrength = strength;
		}

		/// <summary>
		/// The struct is passed by readonly reference, and the assignment stores a copy.
		/// </summary>
		public void SetTarget(in GradeSettings settings)
		{
			target = settings;
		}

		/// <summary>
		/// Skips easing, so the next ApplyGrade uses the target values at once.
		/// </summary>
		public void SnapToTarget()
		{
			current = target;
		}

		public void Advance(float deltaTime)
		{
			// Exponential easing that does not depend on frame rate. At deltaTime 1/60 the blend
			// is about 0.036. Over one second, about 89% of the gap closes, since e^-2.2 is about
			// 0.11. A deltaTime of 0 changes nothing.
			float blend = 1f - MathF.Exp(-2.2f * deltaTime);
			current.Tint = Vector3.Lerp(current.Tint, target.Tint, blend);
			current.Contrast = MathHelper.Lerp(current.Contrast, target.Contrast, blend);
			current.Saturation = MathHelper.Lerp(current.Saturation, target.Saturation, blend);
			current.ShadowLift = MathHelper.Lerp(current.ShadowLift, target.ShadowLift, blend);
			current.HighlightRoll = MathHelper.Lerp(current.HighlightRoll, target.HighlightRoll, blend);
		}

		/// <summary>
		/// Public, and returns the target, so callers can also draw into it directly. It is rebuilt
		/// only when the clamped size changes.
		/// </summary>
		public RenderTarget2D EnsureResultTarget(GraphicsDevice graphicsDevice, int width, int height)
		{
			width = Math.Max(1, width);
			height = Math.Max(1, height);
			if (sceneTarget == null || sceneTarget.Width != width || sceneTarget.Height != height)
			{
				if (sceneTarget != null)
				{
					sceneTarget.Dispose();
				}

				sceneTarget = new RenderTarget2D(graphicsDevice, width, height, mipMap: false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
			}
			return sceneTarget;
		}

		public void BeginGrade(GraphicsDevice graphicsDevice, int width, int height)
		{
			EnsureResultTarget(graphicsDevice, width, height);
			graphicsDevice.SetRenderTarget(sceneTarget);
			graphicsDevice.Clear(Color.Black);
			IsActive = true;
		}

		public void ApplyGrade(GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, int width, int height)
		{
			// Cleared first, so the fallback path also disarms the pass.
			IsActive = false;
			// Without an effect, the captured scene is still copied to the back buffer so the
			// frame is not lost.
			if (sceneTarget == null || gradeEffect == null)
			{
				if (sceneTarget != null)
				{
					graphicsDevice.SetRenderTarget(null);
					graphicsDevice.Clear(Color.Black);
					spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, null);
					spriteBatch.Draw(sceneTarget, new Rectangle(0, 0, width, height), Color.White);
					spriteBatch.End();
				}
				return;
			}
			gradeEffect.Parameters[Localization.LocalizedText.aIp()]?.SetValue(current.Tint);
			gradeEffect.Parameters[Localization.LocalizedText.aIQ()]?.SetValue(current.Contrast);
			gradeEffect.Parameters[Localization.LocalizedText.aIq()]?.SetValue(current.Saturation);
			gradeEffect.Parameters[Localization.LocalizedText.aIR()]?.SetValue(current.ShadowLift);
			gradeEffect.Parameters[Localization.LocalizedText.aIr()]?.SetValue(current.HighlightRoll);
			bool hasLut = lutTexture != null;
			// Without a lookup texture, the scene target is bound in its place and the strength is
			// forced to 0, so the slot always holds a texture.
			gradeEffect.Parameters[Localization.LocalizedText.aIS()]?.SetValue(hasLut ? lutTexture : sceneTarget);
			gradeEffect.Parameters[Localization.LocalizedText.aIs()]?.SetValue(hasLut ? lutStrength : 0f);
			gradeEffect.Parameters[Localization.LocalizedText.aIT()]?.SetValue(new Vector2(width, height));
			graphicsDevice.SetRenderTarget(null);
			// SpriteBatch sets sampler slot 0 from its Begin argument, so slot 1 is set here to
			// linear clamp for the graded draw.
			graphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
			graphicsDevice.Clear(Color.Black);
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, gradeEffect);
			spriteBatch.Draw(sceneTarget, new Rectangle(0, 0, width, height), Color.White);
			spriteBatch.End();
		}
	}
}
