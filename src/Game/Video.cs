/*
 * Accumulates a frame's point lights and draws them into a low-resolution glow map that carries
 * over from frame to frame, then feeds that map to a shader effect drawn over a world rectangle.
 * AddLight and AddLightInView only queue lights once RenderLights has run at least once since the
 * last Reset, and each RenderLights call consumes and clears the queue. DrawLitScene uses the map
 * only while RenderLights has left the renderer active. Separately, HealthBar draws a layered bar
 * with a shield segment, tick marks, a label and a left cap badge, and it uses a TrailingBar to
 * show recently lost health as a fading segment.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game {

/// <summary>
/// All state is static, so there is one light queue and one pair of glow targets shared by every
/// caller.
/// </summary>
internal static class LightRenderer
{
	/// <summary>
	/// False until the first RenderLights call and again after Reset, so lights added before
	/// rendering has started are dropped.
	/// </summary>
	private static bool acceptingLights;

	/// <summary>
	/// Ping-pong pair: RenderLights swaps them each frame, drawing into one while reading the other
	/// as last frame's glow.
	/// </summary>
	private static RenderTarget2D currentTarget;

	private static RenderTarget2D previousTarget;

	private static Texture2D glowTexture;

	private static Texture2D pixelTexture;

	/// <summary>
	/// The matrix from the previous RenderLights call, used to reproject the old glow map when the
	/// camera scales or moves.
	/// </summary>
	private static Matrix previousTransform;

	private static bool hasPreviousTransform;

	private static float elapsed;

	private static Effect lightEffect;

	private static EffectParameter timeParameter;

	private static EffectParameter originParameter;

	private static EffectParameter sizeParameter;

	private static EffectParameter tintParameter;

	private static EffectParameter driftParameter;

	private static EffectParameter opacityParameter;

	private static EffectParameter scaleParameter;

	private static EffectParameter noiseParameter;

	private static EffectParameter lightMapTransformParameter;

	private static EffectParameter useLightMapParameter;

	private static EffectParameter glowMapParameter;

	private static EffectParameter glowTransformParameter;

	private static EffectParameter texelSizeParameter;

	private static readonly Vector2 Drift = new Vector2(0.0085f, 0.003f);

	private static readonly List<LightInstance> lights = new List<LightInstance>(256);

	private static readonly BlendState additiveBlend = new BlendState
	{
		ColorSourceBlend = Blend.One,
		AlphaSourceBlend = Blend.One,
		ColorDestinationBlend = Blend.One,
		AlphaDestinationBlend = Blend.One
	};

	private static readonly BlendState subtractBlend = new BlendState
	{
		ColorBlendFunction = BlendFunction.ReverseSubtract,
		AlphaBlendFunction = BlendFunction.ReverseSubtract,
		ColorSourceBlend = Blend.One,
		AlphaSourceBlend = Blend.One,
		ColorDestinationBlend = Blend.One,
		AlphaDestinationBlend = Blend.One
	};

	private struct LightInstance
	{
		public Vector2 Position;

		public float Radius;

		public float Intensity;
	}

	public static bool HasEffect => lightEffect != null;

	public static bool IsActive { get; private set; }

	/// <summary>
	/// Looks up every parameter handle once so DrawLitScene can set values without name lookups; a
	/// handle stays null when the effect lacks that parameter, which is why every setter call uses
	/// ?. on it.
	/// </summary>
	public static void SetEffect(Effect effect)
	{
		lightEffect = effect;
		if (effect == null)
		{
			return;
		}
		timeParameter = effect.Parameters[Localization.LocalizedText.a()];
		originParameter = effect.Parameters[Localization.LocalizedText.adV()];
		sizeParameter = effect.Parameters[Localization.LocalizedText.adv()];
		tintParameter = effect.Parameters[Localization.LocalizedText.aIU()];
		driftParameter = effect.Parameters[Localization.LocalizedText.aIu()];
		opacityParameter = effect.Parameters[Localization.LocalizedText.aIV()];
		scaleParameter = effect.Parameters[Localization.LocalizedText.aIv()];
		noiseParameter = effect.Parameters[Localization.LocalizedText.aeh()];
		lightMapTransformParameter = effect.Parameters[Localization.LocalizedText.aeI()];
		useLightMapParameter = effect.Parameters[Localization.LocalizedText.aIW()];
		glowMapParameter = effect.Parameters[Localization.LocalizedText.aIw()];
		glowTransformParameter = effect.Parameters[Localization.LocalizedText.aIX()];
		texelSizeParameter = effect.Parameters[Localization.LocalizedText.aIx()];
	}

	public static void AddLight(Vector2 screenPosition, float radiusPixels, float strength = 1f)
	{
		// The fog forwarding is independent of the light queue, so it happens even when the queue
		// is closed or full.
		if (global::Boss.FogOfWar.IsActive() && Camera.lxv)
		{
			global::Boss.FogOfWar.AddJitteredLight(Camera.B(screenPosition.X, screenPosition.Y) / 300f, radiusPixels, strength);
		}
		// The queue is capped at 700 entries; any extra lights in a frame are silently dropped.
		if (acceptingLights && lights.Count < 700)
		{
			lights.Add(new LightInstance
			{
				Position = screenPosition,
				Radius = radiusPixels,
				Intensity = strength
			});
		}
	}

	public static void AddLightInView(Vector2 worldPosition, float radiusPixels, float strength = 1f)
	{
		// Returns early only when the queue can't take the light and fog is inactive; otherwise
		// AddLight repeats its own checks after the conversion.
		if (!acceptingLights || lights.Count >= 700)
		{
			if (!global::Boss.FogOfWar.IsActive())
			{
				return;
			}
		}
		Vector2 screenPosition = (Camera.lxv ? Camera.a(worldPosition.X, worldPosition.Y) : worldPosition);
		AddLight(screenPosition, radiusPixels, strength);
	}

	/// <summary>
	/// Also called by RenderLights when it has no effect or camera, so the next successful render
	/// starts without a previous frame to reproject.
	/// </summary>
	public static void Reset()
	{
		IsActive = false;
		acceptingLights = false;
		hasPreviousTransform = false;
		lights.Clear();
	}

	/// <summary>
	/// Unlike Reset this keeps the queue open and the previous transform, so only DrawLitScene is
	/// switched off until the next RenderLights.
	/// </summary>
	public static void DeactivateLights()
	{
		IsActive = false;
	}

	/// <summary>
	/// The glow targets are screen size divided by 8 and rounded up, e.g. 1920x1080 gives 240x135;
	/// the Max keeps a zero size at 1x1.
	/// </summary>
	private static void EnsureResources(GraphicsDevice device, int screenWidth, int screenHeight)
	{
		int num = Math.Max(1, (screenWidth + 8 - 1) / 8);
		int num2 = Math.Max(1, (screenHeight + 8 - 1) / 8);
		// Both targets are recreated together when the size changes, and the old transform is
		// forgotten because the new targets hold no valid previous glow.
		if (currentTarget == null || currentTarget.IsDisposed || currentTarget.Width != num || currentTarget.Height != num2)
		{
			currentTarget?.Dispose();
			previousTarget?.Dispose();
			currentTarget = new RenderTarget2D(device, num, num2);
			previousTarget = new RenderTarget2D(device, num, num2);
			hasPreviousTransform = false;
		}
		if (glowTexture == null || glowTexture.IsDisposed)
		{
			// Builds a 64x64 radial falloff (1 - r squared) squared, with r running from 0 at the
			// centre to 1 at the edge; the centre texel is near 1 and corners clamp to 0.
			Color[] array = new Color[4096];
			for (int i = 0; i < 64; i++)
			{
				for (int j = 0; j < 64; j++)
				{
					float num3 = (float)(j + 0.5f) / 64f * 2f - 1f;
					float num4 = (float)(i + 0.5f) / 64f * 2f - 1f;
					float num5 = Math.Max(0f, 1f - (num3 * num3 + num4 * num4));
					num5 *= num5;
					array[i * 64 + j] = new Color(num5, num5, num5, num5);
				}
			}
			glowTexture = new Texture2D(device, 64, 64);
			glowTexture.SetData(array);
		}
		if (pixelTexture == null || pixelTexture.IsDisposed)
		{
			pixelTexture = new Texture2D(device, 1, 1);
			pixelTexture.SetData(new Color[1] { Color.White });
		}
	}

	public static void RenderLights(GraphicsDevice device, SpriteBatch spriteBatch, global::Gameplay.Camera camera, int screenWidth, int screenHeight, float deltaTime, bool heatCorrected)
	{
		if (lightEffect == null || camera == null)
		{
			Reset();
			return;
		}
		EnsureResources(device, screenWidth, screenHeight);
		// The step is clamped to 0.1 s so a long stall can't fade the previous glow completely in
		// one frame.
		deltaTime = MathHelper.Clamp(deltaTime, 0f, 0.1f);
		if (!heatCorrected)
		{
			// The clock wraps at 20000 s to keep float precision usable for the shader's time
			// parameter; it is not advanced when heatCorrected is true.
			elapsed = (elapsed + deltaTime) % 20000f;
		}
		Matrix matrix = camera.a();
		// M11 is used as the uniform scale and M41/M42 as the translation when mapping light
		// positions into the glow target.
		float num = matrix.M11;
		Vector2 v = new Vector2(matrix.M41, matrix.M42);
		// Swap first, so currentTarget is the buffer about to be overwritten and previousTarget
		// holds last frame's result.
		RenderTarget2D renderTarget2D = previousTarget;
		RenderTarget2D renderTarget2D2 = currentTarget;
		currentTarget = renderTarget2D;
		previousTarget = renderTarget2D2;
		device.SetRenderTarget(currentTarget);
		device.Clear(Color.Black);
		if (hasPreviousTransform && previousTransform.M11 > 0.0001f)
		{
			// The ratio of new to old scale resizes the old map; the offset is the difference of
			// the two translations expressed at 1/8 resolution, so the old glow stays put over the
			// world.
			float num2 = num / previousTransform.M11;
			Vector2 position = (v - new Vector2(previousTransform.M41, previousTransform.M42) * num2) / 8f;
			// Exponential fade with a 0.85 s time constant; at 60 fps each frame keeps about 98
			// percent of the old glow.
			float num3 = MathF.Exp((0f - deltaTime) / 0.85f);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null, null, null);
			spriteBatch.Draw(previousTarget, position, null, new Color(num3, num3, num3, 1f), 0f, Vector2.Zero, num2, SpriteEffects.None, 0f);
			spriteBatch.End();
			// A flat subtraction of a few 1/255 steps per channel, e.g. deltaTime 1/60 gives
			// round(1.25) = 1, so faint residue that the multiplicative fade never reaches reaches
			// zero; alpha is left unchanged.
			int num4 = Math.Max(1, (int)MathF.Round(deltaTime * 75f));
			spriteBatch.Begin(SpriteSortMode.Deferred, subtractBlend, SamplerState.PointClamp, null, null, null, null);
			spriteBatch.Draw(pixelTexture, new Rectangle(0, 0, currentTarget.Width, currentTarget.Height), new Color(num4, num4, num4, 0));
			spriteBatch.End();
		}
		if (lights.Count > 0)
		{
			Vector2 origin = new Vector2((float)glowTexture.Width / 2f, (float)glowTexture.Height / 2f);
			// Per-frame contribution scales with the time step so the accumulated brightness is
			// roughly frame-rate independent; at 60 fps a strength 1 light adds about 0.067.
			float num5 = 4f * deltaTime;
			spriteBatch.Begin(SpriteSortMode.Deferred, additiveBlend, SamplerState.LinearClamp, null, null, null, null);
			for (int i = 0; i < lights.Count; i++)
			{
				LightInstance light = lights[i];
				Vector2 position = (light.Position * num + v) / 8f;
				float num7 = light.Radius * num / 8f;
				// Lights whose scaled radius lies fully outside the target are skipped.
				if (!(position.X < 0f - num7) && !(position.Y < 0f - num7) && !(position.X > (float)currentTarget.Width + num7) && !(position.Y > (float)currentTarget.Height + num7))
				{
					float num8 = Math.Min(1f, light.Intensity * num5);
					// The sprite is 2r wide but only 1.1r tall, so every light is drawn as a
					// flattened ellipse.
					spriteBatch.Draw(glowTexture, position, null, new Color(num8, num8, num8, num8), 0f, origin, new Vector2(num7 * 2f / (float)glowTexture.Width, num7 * 1.1f / (float)glowTexture.Height), SpriteEffects.None, 0f);
				}
			}
			spriteBatch.End();
		}
		lights.Clear();
		device.SetRenderTarget(null);
		// Stored after drawing so the next frame can reproject this frame's map; acceptingLights
		// opens the queue for the lights of the next frame.
		previousTransform = matrix;
		hasPreviousTransform = true;
		acceptingLights = true;
		IsActive = true;
	}

	/// <summary>
	/// Must be called between Begin and End of the given SpriteBatch: it ends that batch, draws
	/// with the effect, and restarts it with deferred alpha blending, point clamp sampling and the
	/// matrix from camera.a(), discarding the caller's earlier batch settings.
	/// </summary>
	public static void DrawLitScene(SpriteBatch spriteBatch, global::Gameplay.Camera camera, Rectangle worldRectangle, Color tint, float opacity, LightLayer sky)
	{
		if (!IsActive || lightEffect == null || camera == null || currentTarget == null)
		{
			return;
		}
		Texture2D texture2D = NoiseTexture.BuildNoiseTexture(spriteBatch.GraphicsDevice);
		// Inflated by 64 on every side, so the quad extends past the given rectangle.
		worldRectangle.Inflate(64, 64);
		Matrix matrix = camera.a();
		timeParameter?.SetValue(elapsed);
		originParameter?.SetValue(new Vector2(worldRectangle.X, worldRectangle.Y));
		sizeParameter?.SetValue(new Vector2(worldRectangle.Width, worldRectangle.Height));
		tintParameter?.SetValue(tint.ToVector4());
		driftParameter?.SetValue(Drift);
		scaleParameter?.SetValue(38f);
		opacityParameter?.SetValue(MathHelper.Clamp(opacity, 0f, 1f));
		// The light map is bound in the noise slot only while the sky layer reports a redraw and
		// has a map; otherwise the generated noise texture is used and the shader is told so
		// through useLightMapParameter.
		bool flag = sky != null && sky.GetNeedsRedraw() && sky.LightMap() != null;
		noiseParameter?.SetValue(flag ? sky.LightMap() : texture2D);
		useLightMapParameter?.SetValue(flag ? 1f : 0f);
		if (flag)
		{
			// The light map is treated as covering four world units per texel, so the transform
			// divides scale and offset by its size times 4.
			float num = sky.LightMap().Width * 4;
			float num2 = sky.LightMap().Height * 4;
			lightMapTransformParameter?.SetValue(new Vector4(matrix.M11 / num, matrix.M22 / num2, matrix.M41 / num, matrix.M42 / num2));
		}
		// Glow texels cover 8 units each, matching the divide by 8 in RenderLights; e.g. a
		// 240-texel-wide map spans 1920 units.
		float num3 = currentTarget.Width * 8;
		float num4 = currentTarget.Height * 8;
		glowMapParameter?.SetValue(currentTarget);
		glowTransformParameter?.SetValue(new Vector4(matrix.M11 / num3, matrix.M22 / num4, matrix.M41 / num3, matrix.M42 / num4));
		texelSizeParameter?.SetValue(new Vector2(1f / (float)currentTarget.Width, 1f / (float)currentTarget.Height));
		spriteBatch.End();
		spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null, lightEffect, matrix);
		spriteBatch.Draw(texture2D, worldRectangle, Color.White);
		spriteBatch.End();
		spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, matrix);
	}
}


/// <summary>
/// Tracks a bar fraction plus a trailing value that holds at the pre-drop level and then falls back
/// toward the current value.
/// </summary>
internal sealed class TrailingBar
{
	internal double LastTime;

	/// <summary>
	/// A negative value marks the bar as not yet seeded; the first Update copies the incoming value
	/// into both fields.
	/// </summary>
	internal float TrailingValue = -1f;

	internal float CurrentValue = -1f;

	/// <summary>
	/// Starts far in the past so no drop flash or hold is active before the first real drop.
	/// </summary>
	internal double LastDropTime = -100.0;

	internal void Update(float value, double time)
	{
		// The frame step is clamped to 0.1 s so a pause can't make the trail jump all the way
		// down.
		float num = (float)Math.Clamp(time - LastTime, 0.0, 0.1);
		LastTime = time;
		if (TrailingValue < 0f || CurrentValue < 0f)
		{
			TrailingValue = (CurrentValue = value);
			return;
		}
		// A drop of more than 0.0005 restarts the hold timer and lifts the trail back up to the
		// value before the drop.
		if (value < CurrentValue - 0.0005f)
		{
			if (TrailingValue < CurrentValue)
			{
				TrailingValue = CurrentValue;
			}
			LastDropTime = time;
		}
		if (value >= TrailingValue)
		{
			TrailingValue = value;
		}
		else if (time - LastDropTime > 0.3799999952316284)
		{
			float num2 = Math.Max(0.3f, (TrailingValue - value) * 2.6f);
			TrailingValue = Math.Max(value, TrailingValue - num2 * num);
		}
		CurrentValue = value;
	}
}

internal static class HealthBar
{
	internal const float TickAlpha = 0.38f;

	private const float FlashDuration = 0.28f;

	public const int BarWidth = 240;

	public const int BarHeight = 42;

	public const int OuterRingRadius = 24;

	public const int CapWidth = 12;

	public const int AccentValue = 36;

	private static readonly Dictionary<int, Texture2D> halfDiscCache = new Dictionary<int, Texture2D>();

	public static float ShiftByThree(float value)
	{
		return value - 3f;
	}

	/// <summary>
	/// Builds the left half of an anti-aliased disc, radius wide and 2 * radius tall, with the flat
	/// side on the right edge; textures are cached per radius and rebuilt if disposed.
	/// </summary>
	private static Texture2D GetHalfDisc(GraphicsDevice device, int radius)
	{
		if (halfDiscCache.TryGetValue(radius, out var value) && value != null && !value.IsDisposed)
		{
			return value;
		}
		int num = radius;
		int num2 = radius * 2;
		Color[] array = new Color[num * num2];
		for (int i = 0; i < num2; i++)
		{
			for (int j = 0; j < num; j++)
			{
				float num3 = (float)radius - ((float)j + 0.5f);
				float num4 = (float)i + 0.5f - (float)radius;
				float num5 = MathHelper.Clamp((float)radius - MathF.Sqrt(num3 * num3 + num4 * num4) + 0.5f, 0f, 1f);
				array[i * num + j] = new Color(num5, num5, num5, num5);
			}
		}
		value = new Texture2D(device, num, num2, mipMap: false, SurfaceFormat.Color);
		value.SetData(array);
		halfDiscCache[radius] = value;
		return value;
	}

	private static void DrawHalfDisc(SpriteBatch spriteBatch, int x, int y, int radius, Color color)
	{
		if (radius > 0)
		{
			// Places the texture so its flat edge lies on x and its vertical centre on y.
			spriteBatch.Draw(GetHalfDisc(spriteBatch.GraphicsDevice, radius), new Rectangle(x - radius, y - radius, radius, radius * 2), color);
		}
	}

	/// <summary>
	/// Picks a tick spacing from 100, 250, 500, 1000, 2500 and so on, the first giving at most 12
	/// ticks; e.g. total 5000 fails 100 (50) and 250 (20) and returns 500 (10). The bound on num
	/// stops further growth before multiplying by 10.
	/// </summary>
	private static long TickStep(long total)
	{
		long num = 100L;
		while (true)
		{
			if (total / num <= 12)
			{
				return num;
			}
			if (total / (num * 5 / 2) <= 12)
			{
				return num * 5 / 2;
			}
			if (total / (num * 5) <= 12)
			{
				break;
			}
			if (num <= 461168601842738790L)
			{
				num *= 10;
				continue;
			}
			return num;
		}
		return num * 5;
	}

	public static void DrawHealthBar(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, float x, float y, long current, long max, long shield, string label, string badgeText, bool hostile, TrailingBar trail, double time)
	{
		if (pixel == null)
		{
			return;
		}
		max = Math.Max(1L, max);
		current = Math.Clamp(current, 0L, max);
		shield = Math.Max(0L, shield);
		// The bar spans max or current plus shield, whichever is larger, so both segments fit;
		// e.g. max 1000, current 600, shield 600 gives 1200, so health fills half the bar.
		double num = Math.Max(max, (double)current + (double)shield);
		float num2 = (float)((double)current / num);
		float num3 = (float)((double)shield / num);
		trail?.Update(num2, time);
		// The trailing edge is never drawn left of current health.
		float num4 = ((trail != null) ? Math.Max(trail.TrailingValue, num2) : num2);
		// The bar's left edge is 120 left of x, then moved 18 right to leave room for the cap.
		int num5 = (int)(x - 120f + 18f);
		int num6 = (int)y;
		Color highlight = default(Color);
		Color upper = default(Color);
		Color lower = default(Color);
		Color shadow = default(Color);
		Color background = default(Color);
		Color accent = default(Color);
		if (hostile)
		{
			highlight = new Color(255, 120, 105);
			upper = new Color(226, 52, 48);
			lower = new Color(176, 30, 34);
			shadow = new Color(116, 16, 24);
			background = new Color(46, 12, 16);
			accent = new Color(232, 84, 66);
		}
		else
		{
			highlight = new Color(150, 245, 130);
			upper = new Color(62, 208, 78);
			lower = new Color(38, 160, 60);
			shadow = new Color(20, 104, 42);
			background = new Color(12, 36, 20);
			accent = new Color(226, 190, 104);
		}
		spriteBatch.Draw(pixel, new Rectangle(num5 - 5, num6 - 4, 250, 52), Color.Black * 0.28f);
		spriteBatch.Draw(pixel, new Rectangle(num5 - 3, num6 - 3, 246, 48), Color.Black);
		spriteBatch.Draw(pixel, new Rectangle(num5 - 1, num6 - 1, 242, 44), new Color(74, 80, 96));
		spriteBatch.Draw(pixel, new Rectangle(num5 - 1, num6 + 42, 242, 1), new Color(36, 40, 52));
		spriteBatch.Draw(pixel, new Rectangle(num5, num6, 240, 42), background);
		spriteBatch.Draw(pixel, new Rectangle(num5, num6, 240, 5), Color.Black * 0.35f);
		int num7 = Math.Clamp((int)MathF.Round(240f * num2), 0, 240);
		// The trail width is clamped to at least the health width, so the flash segment is never
		// negative.
		int num8 = Math.Clamp((int)MathF.Round(240f * num4), num7, 240);
		if (num8 > num7)
		{
			float num9 = ((trail != null) ? ((float)(time - trail.LastDropTime)) : 10f);
			// Flash brightness goes from 1 at a drop to 0 after 0.28 s and is squared, so the
			// colour drops quickly toward orange.
			float num10 = MathHelper.Clamp(1f - num9 / 0.28f, 0f, 1f);
			Color flash = Color.Lerp(new Color(255, 146, 28), new Color(255, 244, 205), num10 * num10);
			Color flashShadow = Color.Lerp(new Color(214, 92, 14), new Color(255, 214, 140), num10 * num10);
			int num11 = num8 - num7;
			spriteBatch.Draw(pixel, new Rectangle(num5 + num7, num6, num11, 42), flash);
			spriteBatch.Draw(pixel, new Rectangle(num5 + num7, num6 + 42 - 12, num11, 12), flashShadow);
			spriteBatch.Draw(pixel, new Rectangle(num5 + num7, num6, num11, 4), Color.White * (0.3f + 0.5f * num10));
			spriteBatch.Draw(pixel, new Rectangle(num5 + num8 - 2, num6, 2, 42), new Color(255, 236, 190) * (0.55f + 0.45f * num10));
		}
		if (num7 > 0)
		{
			int num12 = 6;
			int num13 = 6;
			int num14 = (42 - num12 - num13) / 2;
			int num15 = 42 - num12 - num13 - num14;
			spriteBatch.Draw(pixel, new Rectangle(num5, num6, num7, num12), highlight);
			spriteBatch.Draw(pixel, new Rectangle(num5, num6 + num12, num7, num14), upper);
			spriteBatch.Draw(pixel, new Rectangle(num5, num6 + num12 + num14, num7, num15), lower);
			spriteBatch.Draw(pixel, new Rectangle(num5, num6 + 42 - num13, num7, num13), shadow);
			spriteBatch.Draw(pixel, new Rectangle(num5, num6 + 2, num7, 2), Color.White * 0.45f);
			spriteBatch.Draw(pixel, new Rectangle(num5, num6 + 4, num7, 14), Color.White * 0.1f);
			spriteBatch.Draw(pixel, new Rectangle(num5 + Math.Max(0, num7 - 2), num6, 2, 42), Color.White * 0.35f);
		}
		// The shield is clamped to the space left after the health segment, so it never spills
		// past the bar.
		int num16 = Math.Clamp((int)MathF.Round(240f * num3), 0, 240 - num7);
		if (num16 > 0)
		{
			int num17 = num5 + num7;
			spriteBatch.Draw(pixel, new Rectangle(num17, num6, num16, 42), new Color(206, 216, 232));
			spriteBatch.Draw(pixel, new Rectangle(num17, num6, num16, 8), new Color(246, 250, 255));
			spriteBatch.Draw(pixel, new Rectangle(num17, num6 + 42 - 8, num16, 8), new Color(150, 162, 184));
			spriteBatch.Draw(pixel, new Rectangle(num17, num6, 1, 42), Color.Black * 0.35f);
		}
		int num18 = Math.Max(num8, num7 + num16);
		// The total is capped before conversion to long, and ticks stop just before the furthest
		// filled edge; every fourth tick is taller and darker.
		long num19 = TickStep((long)Math.Min(num, 2.305843009213694E+18));
		int num20 = 0;
		double num21 = num19;
		while (num21 < num)
		{
			num20++;
			int num22 = num5 + (int)(240.0 * (num21 / num));
			if (num22 >= num5 + num18 - 1)
			{
				break;
			}
			bool flag = num20 % 4 == 0;
			spriteBatch.Draw(pixel, new Rectangle(num22, num6, flag ? 2 : 1, flag ? 28 : 16), Color.Black * (flag ? 0.55f : 0.4f));
			num21 += (double)num19;
		}
		if (font != null && !string.IsNullOrEmpty(label))
		{
			float num23 = 1.1f;
			Vector2 vector = font.MeasureString(label) * num23;
			// Labels wider than 226 pixels at the base 1.1 scale are shrunk to fit, leaving a 7
			// pixel margin each side.
			if (vector.X > 226f)
			{
				num23 *= 226f / vector.X;
				vector = font.MeasureString(label) * num23;
			}
			Vector2 position = new Vector2((float)num5 + (240f - vector.X) / 2f, (float)num6 + (42f - vector.Y) / 2f);
			// Draws eight one-pixel offset copies in black as an outline before the white text.
			for (int i = -1; i <= 1; i++)
			{
				for (int j = -1; j <= 1; j++)
				{
					if (i != 0 || j != 0)
					{
						spriteBatch.DrawString(font, label, position + new Vector2(i, j), Color.Black * 0.75f, 0f, Vector2.Zero, num23, SpriteEffects.None, 0f);
					}
				}
			}
			spriteBatch.DrawString(font, label, position, Color.White, 0f, Vector2.Zero, num23, SpriteEffects.None, 0f);
		}
		int num24 = num5 - 3;
		int num25 = num6 + 21;
		int num26 = num24 - 12;
		// The cap is drawn as nested half discs with matching 12-wide rectangles: a shadow, black
		// outer ring 24, accent ring 22 and dark inner fill 20.
		DrawHalfDisc(spriteBatch, num26 + 1, num25 + 3, 25, Color.Black * 0.28f);
		DrawHalfDisc(spriteBatch, num26, num25, 24, Color.Black);
		spriteBatch.Draw(pixel, new Rectangle(num26, num25 - 24, 12, 48), Color.Black);
		DrawHalfDisc(spriteBatch, num26, num25, 22, accent);
		spriteBatch.Draw(pixel, new Rectangle(num26, num25 - 22, 12, 44), accent);
		Color color = new Color(18, 20, 32);
		DrawHalfDisc(spriteBatch, num26, num25, 20, color);
		spriteBatch.Draw(pixel, new Rectangle(num26, num25 - 20, 12, 40), color);
		spriteBatch.Draw(pixel, new Rectangle(num24, num6 - 3, 2, 48), Color.Black);
		if (font != null && !string.IsNullOrEmpty(badgeText))
		{
			float num27 = ((badgeText.Length >= 3) ? 20f : 16f);
			Vector2 vector2 = font.MeasureString(badgeText);
			// Badge text is scaled to fit 20 pixels wide for three or more characters, otherwise
			// 16, and at most 23 tall, whichever is tighter; Max(1, ...) avoids dividing by a zero
			// measurement.
			float num28 = Math.Min(num27 / Math.Max(1f, vector2.X), 23f / Math.Max(1f, vector2.Y));
			Vector2 position2 = vector2 * num28;
			Vector2 position3 = new Vector2((float)num24 - 5f - num27 / 2f - position2.X / 2f, (float)num25 - position2.Y / 2f);
			for (int k = -1; k <= 1; k++)
			{
				for (int l = -1; l <= 1; l++)
				{
					if (k != 0 || l != 0)
					{
						spriteBatch.DrawString(font, badgeText, position3 + new Vector2(k, l), Color.Black, 0f, Vector2.Zero, num28, SpriteEffects.None, 0f);
					}
				}
			}
			spriteBatch.DrawString(font, badgeText, position3, new Color(255, 238, 176), 0f, Vector2.Zero, num28, SpriteEffects.None, 0f);
		}
	}
}
}
