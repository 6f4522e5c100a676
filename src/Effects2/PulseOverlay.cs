using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
	/// <summary>
	/// Low-health screen effect: a red full-screen tint and a red vignette that fade in as the
	/// player's health drops, with a slight pulse at high intensity.
	/// </summary>
	internal static class PulseOverlay
	{
		// The effect kicks in below this fraction of max health.
		private const float HealthThreshold = 0.6f;
		// Strength of the full-screen tint; also the inner radius of the vignette falloff.
		private const float TintStrength = 0.3f;
		// Strength of the vignette pass.
		private const float VignetteStrength = 0.85f;
		// Smoothing speed (per second) used when easing the intensity toward its target.
		private const float EaseSpeed = 5f;
		// Radial vignette mask: transparent in the centre, growing opaque toward the corners.
		private static Texture2D vignetteTexture;
		// Smoothed intensity (0 = healthy, 1 = full). Eased toward the live target each frame.
		private static float intensity;

		private static readonly Color TintColor = new Color(200, 12, 18);

		// Last seen game time, used to compute the per-frame delta that drives the smoothing.
		private static double lastTime = -1d;

		/// <summary>
		/// Draws the tint and vignette into a SpriteBatch the caller has already begun; time is
		/// total game time in seconds and only moves the smoothing forward.
		/// </summary>
		public static void Draw(SpriteBatch spriteBatch, Texture2D pixel, int width, int height, float healthFraction, double time)
		{
			// Frame delta: zero on the first call, capped at 0.1 s.
			float delta = (lastTime < 0d) ? 0f : (float)Math.Clamp(time - lastTime, 0d, 0.1);
			lastTime = time;

			// Map health fraction into a 0..1 target; a negative health fraction switches the effect off.
			float target = (healthFraction < 0f) ? 0f : MathHelper.Clamp((0.6f - healthFraction) / 0.6f, 0f, 1f);

			// Exponential ease toward the target so damage ramps in/out rather than snapping.
			intensity += (target - intensity) * (1f - MathF.Exp(-5f * delta));

			// Below this level the overlay would be invisible, so drawing is skipped; intensity is
			// only forced to zero when the target is also zero, so a rising target keeps easing up
			// from its small value.
			if (intensity < 0.004f)
			{
				if (target <= 0f)
				{
					intensity = 0f; // snap to zero once the target is off
				}
				return;
			}

			if (pixel == null)
			{
				return;
			}

			// The sine term adds a slight pulse that grows with intensity.
			float pulse = 1f + 0.18f * intensity * intensity * MathF.Sin((float)time * 5.2f);
			float strength = MathHelper.Clamp(intensity * pulse, 0f, 1f);

			Rectangle rect = new Rectangle(0, 0, width, height);

			// 1) Full-screen tint, ramping in quadratically so light damage barely shows.
			float tint = 0.3f * strength * strength;
			spriteBatch.Draw(pixel, rect, TintColor * tint);

			// 2) Red vignette toward the screen edges.
			EnsureVignette(((GraphicsResource)spriteBatch).GraphicsDevice);
			spriteBatch.Draw(vignetteTexture, rect, TintColor * (0.85f * strength));
		}

		public static void Reset()
		{
			intensity = 0f;
		}

		private static void EnsureVignette(GraphicsDevice device)
		{
			if (vignetteTexture != null && !((GraphicsResource)vignetteTexture).IsDisposed)
			{
				return;
			}
			// Built once and reused until disposed; the mask is stretched to the screen, so the
			// vignette is elliptical on non-square screens.
			Color[] pixels = new Color[256 * 256];
			for (int y = 0; y < 256; y++)
			{
				for (int x = 0; x < 256; x++)
				{
					float dx = ((float)x + 0.5f) / 256f * 2f - 1f;
					float dy = ((float)y + 0.5f) / 256f * 2f - 1f;
					float distance = MathF.Sqrt(dx * dx + dy * dy);
					// Distance is divided by the half-diagonal so the corners reach 1; the mask is
					// zero out to 0.3 of that and ramps over the remaining 0.7, then smoothstep
					// softens both ends.
					float falloff = MathHelper.Clamp((distance / 1.4142f - 0.3f) / 0.7f, 0f, 1f);
					falloff = falloff * falloff * (3f - 2f * falloff);
					// Colour and alpha are set equal, as premultiplied alpha expects.
					byte value = (byte)(falloff * 255f);
					pixels[y * 256 + x] = new Color(value, value, value, value);
				}
			}
			vignetteTexture = new Texture2D(device, 256, 256);
			vignetteTexture.SetData(pixels);
		}
	}
}
