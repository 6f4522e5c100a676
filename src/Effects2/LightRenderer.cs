/*
 * Builds a screen-space light map each frame. Callers queue lights, overlay lights and trails,
 * Render or RenderLightMap draws them as soft disks into a downsampled target, and Composite
 * multiplies that target over the scene already drawn. Normal and overlay lights are projected
 * when they are added, while trails keep world positions and are projected at draw time, so trails
 * survive ClearLights and age through UpdateTrails. The LightMapReady flag ties the calls
 * together: each render clears it on entry and sets it at the end, and Composite does nothing
 * until it is set.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
	// Per-scene light map. Collects radial lights in world space and renders
	// them into a quarter-resolution target that is then multiplied over the
	// scene. Fading trails are kept across frames, overlay lights are drawn in
	// a second pass, and an optional distortion map is written from the same
	// lights.
	internal class LightRenderer
	{
		/// <summary>
		/// Position is whatever the Add method stored: projected by AddLight and AddOverlayLight,
		/// unchanged by AddLightDirect.
		/// </summary>
		private struct Light
		{
			public Vector2 Position;
			public float Radius;
			public Color Tint;
			public float Intensity;
		}

		/// <summary>
		/// A class rather than a struct, so UpdateTrails can advance Age in place through the list
		/// indexer. Position stays in world space.
		/// </summary>
		private class Trail
		{
			public Vector2 Position;
			public float Radius;
			public Color Tint;
			public float Lifetime;
			public float Age;
		}

		private const int TextureSize = 512;
		private const int MaxLights = 2400;
		private const int MaxTrails = 96;
		// Divisor from screen resolution to light map resolution.
		public const int DownsampleFactor = 4;
		private const float LightStrength = 0.5f;
		// Quarter-resolution light target, upsampled with bilinear filtering
		// when composited.
		private RenderTarget2D lightTarget;
		/// <summary>
		/// A 512x512 grey disk built once in EnsureResources and shared by every light draw. Its
		/// centre pixel (256, 256) is the sprite origin.
		/// </summary>
		private Texture2D diskTexture;
		// Quarter-resolution distortion map.
		private RenderTarget2D distortionTarget;
		private Texture2D distortionTexture;
		public bool UseBlur;
		private bool lightMapReady;
		private readonly List<Light> lights = new List<Light>(2400);
		private readonly List<Light> overlayLights = new List<Light>(2400);
		private readonly List<Trail> trails = new List<Trail>(96);
		/// <summary>
		/// Keeps the brighter of the overlay light and the value the first pass wrote, per channel,
		/// so overlapping overlays never exceed their own brightest value.
		/// </summary>
		private readonly BlendState MaxBlend = new BlendState
		{
			ColorSourceBlend = Blend.One,
			ColorDestinationBlend = Blend.One,
			ColorBlendFunction = BlendFunction.Max,
			AlphaSourceBlend = Blend.One,
			AlphaDestinationBlend = Blend.One,
			AlphaBlendFunction = BlendFunction.Max
		};
		/// <summary>
		/// The result is src*dst + dst*src = 2*src*dst. A light map texel of 0.5 leaves the scene
		/// unchanged, 1.0 doubles it and 0 blacks it out, which is why lights and the clear colour
		/// are halved. Alpha takes the light map's own alpha.
		/// </summary>
		private readonly BlendState ModulateBlend = new BlendState
		{
			ColorSourceBlend = Blend.DestinationColor,
			ColorDestinationBlend = Blend.SourceColor,
			ColorBlendFunction = BlendFunction.Add,
			AlphaSourceBlend = Blend.One,
			AlphaDestinationBlend = Blend.Zero,
			AlphaBlendFunction = BlendFunction.Add
		};
		/// <summary>
		/// Halved before use, so it clears to about (15, 12, 23). After the doubling in
		/// ModulateBlend, unlit pixels are scaled by about 30/255, 24/255 and 46/255 per channel.
		/// </summary>
		public Color ClearColor = new Color(30, 24, 46);

		public bool LightMapReady
		{
			get
			{
				return lightMapReady;
			}
			private set
			{
				lightMapReady = value;
			}
		}

		public Texture2D LightMap
		{
			get
			{
				return lightTarget;
			}
		}

		/// <summary>
		/// Counts only normal lights, not overlay lights or trails.
		/// </summary>
		public int LightCount
		{
			get
			{
				return lights.Count;
			}
		}

		// Names other classes call the light renderer by.
		public void AddLight(Vector2 position, float radius, Color tint, float intensity = 1f)
		{
			// Lights beyond 2400 in a frame are silently dropped, as are lights with zero or
			// negative radius or intensity.
			if (lights.Count >= 2400 || radius <= 0f || intensity <= 0f)
			{
				return;
			}
			// Projected now, so a later change to IsoGrid.IsometricEnabled does not move lights
			// already queued.
			Vector2 screen = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(position.X, position.Y) : position;
			lights.Add(new Light
			{
				Position = screen,
				Radius = radius,
				Tint = tint,
				Intensity = intensity
			});
		}

		// Same as AddLight, but the position is used as given without the
		// isometric projection.
		public void AddLightDirect(Vector2 position, float radius, Color tint, float intensity = 1f)
		{
			if (lights.Count < 2400 && !(radius <= 0f) && !(intensity <= 0f))
			{
				lights.Add(new Light
				{
					Position = position,
					Radius = radius,
					Tint = tint,
					Intensity = intensity
				});
			}
		}

		// Overlay lights are kept in their own list and drawn in a second pass
		// with max blending, so they don't pile up on top of the normal lights.
		public void AddOverlayLight(Vector2 position, float radius, Color tint, float intensity = 1f)
		{
			// The overlay list has its own 2400 cap, independent of the normal list.
			if (overlayLights.Count >= 2400 || radius <= 0f || intensity <= 0f)
			{
				return;
			}
			Vector2 screen = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(position.X, position.Y) : position;
			overlayLights.Add(new Light
			{
				Position = screen,
				Radius = radius,
				Tint = tint,
				Intensity = intensity
			});
		}

		// Fades out over its lifetime in seconds. Capped at 96 entries; the
		// oldest trail is dropped when the cap is reached.
		public void AddTrail(Vector2 position, float radius, Color tint, float lifetime = 0.4f)
		{
			// The trail keeps its world position, and Render projects it on every draw.
			if (!(radius <= 0f) && !(lifetime <= 0f))
			{
				if (trails.Count >= 96)
				{
					trails.RemoveAt(0);
				}
				trails.Add(new Trail
				{
					Position = position,
					Radius = radius,
					Tint = tint,
					Lifetime = lifetime
				});
			}
		}

		public void UpdateTrails(float seconds)
		{
			// Walks backwards so that RemoveAt never shifts an unvisited entry into the current
			// index. With a 0.4 s lifetime and two 0.25 s updates, Age reaches 0.5 on the second
			// call and the trail is removed.
			for (int i = trails.Count - 1; i >= 0; i--)
			{
				trails[i].Age += seconds;
				if (trails[i].Age >= trails[i].Lifetime)
				{
					trails.RemoveAt(i);
				}
			}
		}

		// Drops this frame's lights but keeps the trails so they can fade out
		// across successive draws.
		public void ClearLights()
		{
			lights.Clear();
			overlayLights.Clear();
		}

		/// <summary>
		/// Makes Composite skip until the next Render or RenderLightMap completes.
		/// </summary>
		public void ResetRedraw()
		{
			LightMapReady = false;
		}

		public void ClearAll()
		{
			lights.Clear();
			overlayLights.Clear();
			trails.Clear();
		}

		/// <summary>
		/// Builds the two 512x512 textures only once, and keeps both render targets sized to the
		/// screen divided by four, rounded up.
		/// </summary>
		private void EnsureResources(GraphicsDevice device, int width, int height)
		{
			if (diskTexture == null)
			{
				diskTexture = new Texture2D(device, 512, 512);
				Color[] pixels = new Color[262144];
				float half = 256f;
				for (int y = 0; y < 512; y++)
				{
					for (int x = 0; x < 512; x++)
					{
						// Maps pixel centres to -1..1 around the middle. Distance 1 is the disk
						// edge, so the corners fall outside it and get zero.
						float dx = (x + 0.5f - half) / half;
						float dy = (y + 0.5f - half) / half;
						float distance = MathF.Sqrt(dx * dx + dy * dy);
						float falloff = MathHelper.Clamp(1f - distance, 0f, 1f);
						// Smoothstep of the linear falloff. At distance 0.5 the value stays 0.5,
						// giving byte 127, and the edge fades out with zero slope.
						falloff = falloff * falloff * (3f - 2f * falloff);
						byte value = (byte)(falloff * 255f);
						pixels[y * 512 + x] = new Color(value, value, value, value);
					}
				}
				diskTexture.SetData(pixels);
			}
			// Distortion texture. Each pixel stores the direction towards the
			// centre as four non-negative lobes (R = +x, G = -x, B = +y, A = -y),
			// faded by the same smoothstep as the light disk.
			if (distortionTexture == null)
			{
				distortionTexture = new Texture2D(device, 512, 512);
				Color[] pixels = new Color[262144];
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
						// Skips the division at the centre, where the distance is near zero, and
						// leaves the direction as zero there.
						if (distance > 0.001f)
						{
							directionX = -dx / distance;
							directionY = -dy / distance;
						}
						// Example: a pixel halfway out to the right has dx 0.5 and dy 0, so the
						// direction is (-1, 0) and the falloff 0.5, giving G = 127 and R, B, A =
						// 0.
						pixels[y * 512 + x] = new Color((byte)(MathF.Max(directionX, 0f) * falloff * 255f), (byte)(MathF.Max(0f - directionX, 0f) * falloff * 255f), (byte)(MathF.Max(directionY, 0f) * falloff * 255f), (byte)(MathF.Max(0f - directionY, 0f) * falloff * 255f));
					}
				}
				distortionTexture.SetData(pixels);
			}
			// Ceiling division: width 1920 gives 480 and 1921 gives 481. The minimum of 1 keeps a
			// zero or negative size from producing an empty target.
			int targetWidth = Math.Max(1, (width + 4 - 1) / 4);
			int targetHeight = Math.Max(1, (height + 4 - 1) / 4);
			// Both targets are recreated together whenever the size changes, so distortionTarget
			// keeps the same size as lightTarget.
			if (lightTarget == null || lightTarget.Width != targetWidth || lightTarget.Height != targetHeight)
			{
				lightTarget?.Dispose();
				lightTarget = new RenderTarget2D(device, targetWidth, targetHeight, mipMap: false, SurfaceFormat.Color, DepthFormat.None);
				distortionTarget?.Dispose();
				distortionTarget = new RenderTarget2D(device, targetWidth, targetHeight, mipMap: false, SurfaceFormat.Color, DepthFormat.None);
			}
		}

		// Renders the light map (and the distortion map when enabled) for the
		// current scene, then sets the given render target again and marks the
		// light map as ready.
		public void Render(GraphicsDevice device, SpriteBatch batch, GameCamera camera, int width, int height, RenderTarget2D target, Action<SpriteBatch, GameCamera> onDraw = null)
		{
			// Cleared first, so that a null camera, which returns early, leaves Composite disabled
			// instead of reusing the previous map.
			LightMapReady = false;
			if (camera == null)
			{
				return;
			}
			EnsureResources(device, width, height);
			device.SetRenderTarget(lightTarget);
			device.Clear(ClearColor * 0.5f);
			// Additive blending sums overlapping lights, so several dim lights can together be
			// brighter than a single one.
			batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, null);
			Vector2 origin = new Vector2(256f, 256f);
			float scale = camera.Zoom;
			int targetWidth = lightTarget.Width;
			int targetHeight = lightTarget.Height;
			foreach (Light light in lights)
			{
				DrawLight(light.Position, light.Radius, light.Tint, light.Intensity);
			}
			foreach (Trail trail in trails)
			{
				// Example: at half its lifetime a trail has progress 0.5, fade 0.75 and 0.8 of its
				// radius. It grows from 0.6 to full radius as it fades out.
				float progress = MathHelper.Clamp(trail.Age / trail.Lifetime, 0f, 1f);
				float fade = 1f - progress * progress;
				Vector2 position = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(trail.Position.X, trail.Position.Y) : trail.Position);
				DrawLight(position, trail.Radius * (0.6f + 0.4f * progress), trail.Tint, fade);
			}
			batch.End();
			// Runs as a second pass after the additive batch ends, so the max blend compares
			// against the finished normal lights.
			if (overlayLights.Count > 0)
			{
				batch.Begin(SpriteSortMode.Deferred, MaxBlend, SamplerState.LinearClamp, null, null, null);
				foreach (Light light in overlayLights)
				{
					DrawLight(light.Position, light.Radius, light.Tint, light.Intensity);
				}
				batch.End();
			}
			// The callback runs with lightTarget still bound and no batch open, so it must call
			// Begin and End itself to draw extra light into the map.
			if (onDraw != null)
			{
				onDraw(batch, camera);
			}
			// The distortion map is only written when UseBlur is on, and Composite checks the same
			// flag before binding it.
			if (UseBlur && distortionTarget != null)
			{
				device.SetRenderTarget(distortionTarget);
				device.Clear(Color.Transparent);
				batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, null);
				foreach (Light light in lights)
				{
					DrawDistortion(light.Position, light.Radius, light.Intensity);
				}
				foreach (Trail trail in trails)
				{
					float progress = MathHelper.Clamp(trail.Age / trail.Lifetime, 0f, 1f);
					Vector2 position = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(trail.Position.X, trail.Position.Y) : trail.Position);
					DrawDistortion(position, trail.Radius * (0.6f + 0.4f * progress), 1f - progress * progress);
				}
				batch.End();
			}
			// Restores the caller's target, and only then marks the map ready for Composite.
			device.SetRenderTarget(target);
			LightMapReady = true;

			void DrawLight(Vector2 position, float radius, Color tint, float intensity)
			{
				// camera.WorldToScreen gives full-resolution pixels, and dividing by 4 maps them
				// onto the quarter-size target. The radius is scaled by zoom, by
				// IsoGrid.CameraScale and by the same 1/4.
				Vector2 screen = camera.WorldToScreen(position) / 4f;
				float scaledRadius = radius * scale * IsoGrid.CameraScale / 4f;
				// Skips a light only when its bounding square lies wholly outside the target.
				if (!(screen.X + scaledRadius < 0f) && !(screen.Y + scaledRadius < 0f) && !(screen.X - scaledRadius > (float)targetWidth) && !(screen.Y - scaledRadius > (float)targetHeight))
				{
					// The disk texture is 512 wide, so this scale makes its diameter
					// 2*scaledRadius: a radius of 25 target pixels gives 50/512, about 0.098. The
					// height is 0.8 of the width, drawing a flattened ellipse.
					float spriteScale = scaledRadius * 2f / 512f;
					// Halved to match the doubling in ModulateBlend. Intensity is clamped to 1, so
					// one light never exceeds half its tint.
					Color color = tint * (0.5f * MathHelper.Clamp(intensity, 0f, 1f));
					batch.Draw(diskTexture, screen, null, color, 0f, origin, new Vector2(spriteScale, spriteScale * 0.8f), SpriteEffects.None, 0f);
				}
			}

			void DrawDistortion(Vector2 position, float radius, float intensity)
			{
				Vector2 screen = camera.WorldToScreen(position) / 4f;
				float scaledRadius = radius * scale * IsoGrid.CameraScale / 4f;
				if (!(screen.X + scaledRadius < 0f) && !(screen.Y + scaledRadius < 0f) && !(screen.X - scaledRadius > (float)targetWidth) && !(screen.Y - scaledRadius > (float)targetHeight))
				{
					float spriteScale = scaledRadius * 2f / 512f;
					// Intensity scales all four lobes equally, so under additive blending
					// overlapping distortions add up per direction.
					batch.Draw(distortionTexture, screen, null, Color.White * MathHelper.Clamp(intensity, 0f, 1f), 0f, origin, new Vector2(spriteScale, spriteScale * 0.8f), SpriteEffects.None, 0f);
				}
			}
		}

		// Light-map-only variant without camera, trails, overlay lights or
		// distortion. Light positions are taken as screen positions.
		public void RenderLightMap(GraphicsDevice device, SpriteBatch batch, int width, int height, RenderTarget2D target, Action<SpriteBatch> onDraw = null)
		{
			LightMapReady = false;
			EnsureResources(device, width, height);
			device.SetRenderTarget(lightTarget);
			device.Clear(ClearColor * 0.5f);
			batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, null);
			Vector2 origin = new Vector2(256f, 256f);
			int targetWidth = lightTarget.Width;
			int targetHeight = lightTarget.Height;
			foreach (Light light in lights)
			{
				// There is no camera here, so positions and radii are only divided by 4. The
				// sprite is drawn as a circle rather than 0.8 tall.
				Vector2 screen = light.Position / 4f;
				float scaledRadius = light.Radius / 4f;
				if (!(screen.X + scaledRadius < 0f) && !(screen.Y + scaledRadius < 0f) && !(screen.X - scaledRadius > (float)targetWidth) && !(screen.Y - scaledRadius > (float)targetHeight))
				{
					float spriteScale = scaledRadius * 2f / 512f;
					Color color = light.Tint * (0.5f * MathHelper.Clamp(light.Intensity, 0f, 1f));
					batch.Draw(diskTexture, screen, null, color, 0f, origin, spriteScale, SpriteEffects.None, 0f);
				}
			}
			batch.End();
			if (onDraw != null)
			{
				onDraw(batch);
			}
			device.SetRenderTarget(target);
			LightMapReady = true;
		}

		// Modulates the scene by the light map. Begins and ends its own sprite
		// batch pass.
		public void Composite(SpriteBatch batch, int width, int height, Effect effect = null, Texture2D texture = null, Matrix? transform = null)
		{
			// Nothing is drawn unless a render has completed since the last ResetRedraw or the
			// last render that returned early.
			if (!LightMapReady || lightTarget == null)
			{
				return;
			}
			// The effect path needs effect, texture, UseBlur and a distortion target all at once.
			// Otherwise the light map is drawn with the plain modulate blend.
			if (effect != null && texture != null && UseBlur && distortionTarget != null)
			{
				effect.Parameters[StringTable.DistortionMapParameterName()]?.SetValue(distortionTarget);
				effect.Parameters[StringTable.TextureParameterName()]?.SetValue(texture);
				// The ratio of the upscaled light map to the screen. It is slightly above 1 when
				// the size is not a multiple of 4: width 1921 gives 1924/1921.
				effect.Parameters[StringTable.LightMapScaleParameterName()]?.SetValue(new Vector2((float)(lightTarget.Width * 4) / (float)Math.Max(1, width), (float)(lightTarget.Height * 4) / (float)Math.Max(1, height)));
				// Immediate mode applies the effect and states at Begin. Sampler slots 1 and 2 are
				// then set for the effect's extra textures, while slot 0 uses the batch's
				// LinearClamp.
				batch.Begin(SpriteSortMode.Immediate, ModulateBlend, SamplerState.LinearClamp, null, null, effect, transform ?? Matrix.Identity);
				batch.GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
				batch.GraphicsDevice.SamplerStates[2] = SamplerState.PointClamp;
			}
			else
			{
				batch.Begin(SpriteSortMode.Deferred, ModulateBlend, SamplerState.LinearClamp, null, null, null, transform ?? Matrix.Identity);
			}
			// Drawn at four times the target size from the origin, so it covers the screen and may
			// overhang it by up to 3 pixels per axis.
			batch.Draw(lightTarget, new Rectangle(0, 0, lightTarget.Width * 4, lightTarget.Height * 4), Color.White);
			batch.End();
		}
	}
}
