/*
 * Renders the scene into an offscreen target, then draws it again with a blurred copy of its
 * bright areas added on top. CaptureScene sizes the targets, redirects drawing into sceneTarget
 * and arms the pass. ApplyBloom then runs three steps: a bright-pass extract into a quarter-size
 * target, a horizontal blur into the scratch target, and a vertical blur back. Finally it
 * composites the scene and the glow into the destination. SetEffects must supply both effects
 * before ApplyBloom runs.
 */
namespace Game
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	internal class BloomEffect
	{
		private RenderTarget2D sceneTarget;

		private RenderTarget2D blurTarget;

		private RenderTarget2D blurScratch;

		private Effect extractEffect;

		private Effect blurEffect;

		/// <summary>
		/// Set by CaptureScene and cleared by ApplyBloom, so each capture yields at most one bloom
		/// composite.
		/// </summary>
		private bool enabled;

		public float Threshold = 0.55f;

		/// <summary>
		/// Values above 1 are split across two additive draws. For example, 1.15 draws the glow
		/// once at full strength and once at 0.15.
		/// </summary>
		public float Intensity = 1.15f;

		public bool HasEffects => extractEffect != null && blurEffect != null;

		public RenderTarget2D SceneTarget => sceneTarget;

		public bool IsEnabled
		{
			get { return enabled; }
			private set { enabled = value; }
		}

		public void SetEffects(Effect extract, Effect blur)
		{
			extractEffect = extract;
			blurEffect = blur;
		}

		private void EnsureTargets(GraphicsDevice graphicsDevice, int width, int height)
		{
			// Clamped to 1 so a minimized or zero-size window still produces a valid render
			// target.
			width = System.Math.Max(1, width);
			height = System.Math.Max(1, height);
			if (sceneTarget == null || sceneTarget.Width != width || sceneTarget.Height != height)
			{
				if (sceneTarget != null)
				{
					sceneTarget.Dispose();
				}

				// Has a depth-stencil buffer so scene drawing into it can use depth, and preserves
				// contents across target switches.
				sceneTarget = new RenderTarget2D(graphicsDevice, width, height, mipMap: false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
			}
			// The blur runs at quarter resolution. For example, 1280x720 gives 320x180, which also
			// widens the blur relative to the screen.
			int blurWidth = System.Math.Max(1, width / 4);
			int blurHeight = System.Math.Max(1, height / 4);
			if (blurTarget == null || blurTarget.Width != blurWidth || blurTarget.Height != blurHeight)
			{
				if (blurTarget != null)
				{
					blurTarget.Dispose();
				}
				// The scratch target is rebuilt together with blurTarget so both always share a
				// size, which the two blur passes rely on when copying between them.
				if (blurScratch != null)
				{
					blurScratch.Dispose();
				}
				blurTarget = new RenderTarget2D(graphicsDevice, blurWidth, blurHeight, mipMap: false, SurfaceFormat.Color, DepthFormat.None);
				blurScratch = new RenderTarget2D(graphicsDevice, blurWidth, blurHeight, mipMap: false, SurfaceFormat.Color, DepthFormat.None);
			}
		}

		public void CaptureScene(GraphicsDevice graphicsDevice, int width, int height)
		{
			EnsureTargets(graphicsDevice, width, height);
			graphicsDevice.SetRenderTarget(sceneTarget);
			graphicsDevice.Clear(Color.Black);
			IsEnabled = true;
		}

		public void ApplyBloom(GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, int width, int height, RenderTarget2D destination = null)
		{
			if (!IsEnabled)
			{
				return;
			}
			// Cleared before any drawing, so a second call without a new CaptureScene returns
			// early.
			IsEnabled = false;
			graphicsDevice.SetRenderTarget(blurTarget);
			graphicsDevice.Clear(Color.Black);
			// The null-conditional skips the assignment when the shader does not expose this
			// parameter.
			extractEffect.Parameters[Localization.LocalizedText.aIO()]?.SetValue(Threshold);
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, extractEffect);
			spriteBatch.Draw(sceneTarget, new Rectangle(0, 0, blurTarget.Width, blurTarget.Height), Color.White);
			spriteBatch.End();
			graphicsDevice.SetRenderTarget(blurScratch);
			graphicsDevice.Clear(Color.Black);
			// One-texel horizontal step for the first blur pass. At a width of 320 this is 1/320.
			blurEffect.Parameters[Localization.LocalizedText.aIo()]?.SetValue(new Vector2(1f / blurTarget.Width, 0f));
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, blurEffect);
			spriteBatch.Draw(blurTarget, new Rectangle(0, 0, blurScratch.Width, blurScratch.Height), Color.White);
			spriteBatch.End();
			graphicsDevice.SetRenderTarget(blurTarget);
			graphicsDevice.Clear(Color.Black);
			// The second pass steps vertically and writes back into blurTarget, so blurTarget ends
			// up holding the fully blurred glow.
			blurEffect.Parameters[Localization.LocalizedText.aIo()]?.SetValue(new Vector2(0f, 1f / blurScratch.Height));
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, blurEffect);
			spriteBatch.Draw(blurScratch, new Rectangle(0, 0, blurTarget.Width, blurTarget.Height), Color.White);
			spriteBatch.End();
			// A null destination switches drawing back to the back buffer.
			graphicsDevice.SetRenderTarget(destination);
			graphicsDevice.Clear(Color.Black);
			// The scene is upscaled opaquely first, then the glow is added over it.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp);
			spriteBatch.Draw(sceneTarget, new Rectangle(0, 0, width, height), Color.White);
			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp);
			spriteBatch.Draw(blurTarget, new Rectangle(0, 0, width, height), Color.White * MathHelper.Clamp(Intensity, 0f, 1f));
			spriteBatch.End();
			if (Intensity > 1f)
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp);
				spriteBatch.Draw(blurTarget, new Rectangle(0, 0, width, height), Color.White * MathHelper.Clamp(Intensity - 1f, 0f, 1f));
				spriteBatch.End();
			}
		}
	}
}
