/*
 * Runs a screen-space particle field drawn over the visible camera area whenever IsEnabled is set
 * and the tile map reports weather. Update ages and moves each particle, removes those that expire
 * or drift well outside the view, then tops the population up toward a density tied to the view's
 * area, choosing each new particle's kind from the tile under its spawn point. CreateEmber sets
 * per-kind velocity, life, size and tint, and Draw renders every particle as a flat rectangle from
 * a one-pixel texture, fading it by remaining life. Clear empties the shared list.
 */
using System;
using System.Collections.Generic;
using Game;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boss;

public static class EmberField
{
	private struct Ember
	{
		public Vector2 Position;

		public Vector2 Velocity;

		public float Life;

		public float MaxLife;

		public float Size;

		public float Phase;

		public int Kind;

		public Color Tint;
	}

	public static bool IsEnabled = false;

	private static readonly List<Ember> embers = new List<Ember>(2048);

	private static readonly Random random = new Random();

	private const float EmbersPerMegapixel = 600f;

	private const int MaxEmbers = 4000;

	public static void Update(GameTime gameTime)
	{
		if (!IsEnabled)
		{
			return;
		}

		MainGame game = MainGame.Instance;
		if (game?.tileMap == null || !game.tileMap.HasWeather)
		{
			return;
		}

		if (game.Camera == null)
		{
			return;
		}

		float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
		Rectangle view = game.Camera.GetVisibleArea();
		if (view.Width <= 0 || view.Height <= 0)
		{
			return;
		}

		// Iterates backward so RemoveAt does not shift the particles still to be visited.
		for (int index = embers.Count - 1; index >= 0; index--)
		{
			Ember ember = embers[index];
			ember.Life -= elapsed;
			float swayAmount;
			// Kind 0 sways 8, kind 2 sways 18 and kind 3 sways 12 pixels per second at peak; kind
			// 1 and any other kind move in a straight line.
			switch (ember.Kind)
			{
			case 3:
				swayAmount = 12f;
				break;
			case 2:
				swayAmount = 18f;
				break;
			case 0:
				swayAmount = 8f;
				break;
			default:
				swayAmount = 0f;
				break;
			}

			float amplitude = swayAmount;
			ember.Phase += elapsed * 1.5f;
			float sway = amplitude * (float)Math.Sin(ember.Phase);
			ember.Position += new Vector2(ember.Velocity.X + sway, ember.Velocity.Y) * elapsed;
			// A 64-pixel margin around the view keeps particles alive while just off screen, so
			// they are not culled at the border.
			if (ember.Life <= 0f || ember.Position.Y > view.Bottom + 64 || ember.Position.Y < view.Top - 64 || ember.Position.X < view.Left - 64 || ember.Position.X > view.Right + 64)
			{
				embers.RemoveAt(index);
			}
			else
			{
				embers[index] = ember;
			}
		}

		float megapixels = (float)view.Width * (float)view.Height / 1000000f;
		// The target is 600 per megapixel, capped at 4000, and at most 80 spawn per frame; for a
		// 1280x720 view, 0.9216 megapixels gives a target of 552, so 500 live particles spawn 52.
		// When the live count is already above the target the result is negative and no particles
		// spawn.
		int toSpawn = Math.Min((int)Math.Min(4000f, 600f * megapixels) - embers.Count, 80);
		for (int spawnIndex = 0; spawnIndex < toSpawn; spawnIndex++)
		{
			float x = (float)view.Left + (float)random.NextDouble() * (float)view.Width;
			// Spawn rows run from 16 pixels above the view to 16 below it.
			float y = (float)view.Top - 16f + (float)random.NextDouble() * ((float)view.Height + 32f);
			Point tile = Camera.WorldToTile(x, y);
			int kind = game.tileMap.GetWeatherKind(tile.X, tile.Y);
			// A negative kind from the tile map means no particle for that tile, so this spawn
			// attempt is skipped rather than retried.
			if (kind >= 0)
			{
				embers.Add(CreateEmber(kind, new Vector2(x, y)));
			}
		}
	}

	private static Ember CreateEmber(int kind, Vector2 position)
	{
		Ember ember = default(Ember);
		ember.Position = position;
		ember.Phase = (float)(random.NextDouble() * Math.PI * 2.0);
		ember.Kind = kind;
		Ember result = ember;
		// Kind 3 and every unknown kind share these parameters, but Kind keeps the value passed
		// in, so an unknown kind gets no sway in Update.
		switch (kind)
		{
		case 0:
			result.Velocity = new Vector2(-10f, 25f + (float)random.NextDouble() * 20f);
			result.MaxLife = 4f + (float)random.NextDouble() * 3f;
			result.Size = 2f + (float)random.NextDouble() * 2f;
			// Multiplying a Color by a float scales all four channels, alpha included, so this
			// tint is both dimmer and partly transparent.
			result.Tint = new Color(170, 160, 150) * 0.55f;
			break;
		case 1:
			// The fastest kind, falling 700 to 900 pixels per second with a fixed 1.2-second life,
			// so it crosses a screen quickly.
			result.Velocity = new Vector2(-120f, 700f + (float)random.NextDouble() * 200f);
			result.MaxLife = 1.2f;
			result.Size = 2f;
			result.Tint = new Color(140, 170, 220) * 0.7f;
			break;
		case 2:
			result.Velocity = new Vector2(0f, -30f - (float)random.NextDouble() * 25f);
			result.MaxLife = 3.5f + (float)random.NextDouble() * 2f;
			result.Size = 4f + (float)random.NextDouble() * 3f;
			result.Tint = new Color(180, 130, 230) * 0.55f;
			break;
		case 3:
		default:
			result.Velocity = new Vector2(0f, 80f + (float)random.NextDouble() * 60f);
			result.MaxLife = 6f + (float)random.NextDouble() * 3f;
			result.Size = 3f + (float)random.NextDouble() * 2f;
			result.Tint = Color.White * 0.85f;
			break;
		}

		result.Life = result.MaxLife;
		return result;
	}

	public static void Draw(SpriteBatch spriteBatch)
	{
		if (!IsEnabled || embers.Count == 0)
		{
			return;
		}

		Texture2D texture = MainGame.Instance?.pixelTexture2?.GetTexture();
		if (texture == null)
		{
			return;
		}

		for (int index = 0; index < embers.Count; index++)
		{
			Ember ember = embers[index];
			float lifeRatio = ((ember.MaxLife > 0f) ? (ember.Life / ember.MaxLife) : 1f);
			// Life counts down from MaxLife, so the ratio falls from 1 to 0; below 0.2 alpha fades
			// linearly to zero, for example 0.1 gives 0.5, while for ratios of 0.2 and above every
			// branch yields at least 1 and the clamp holds it at 1.
			float alpha = MathHelper.Clamp((lifeRatio < 0.2f) ? (lifeRatio / 0.2f) : ((lifeRatio > 0.8f) ? 1f : (1f - (lifeRatio - 0.8f) / 0.2f)), 0f, 1f);
			Color color = ember.Tint * alpha;
			if (ember.Kind == 1)
			{
				// Kind 1 is drawn as a 2x10 streak anchored at its top-left corner, whereas the
				// other kinds are square and centered on their position.
				Rectangle streak = new Rectangle((int)ember.Position.X, (int)ember.Position.Y, 2, 10);
				spriteBatch.Draw(texture, streak, color);
				continue;
			}

			// Sizes below 1 are raised to 1 so every particle covers at least one pixel.
			int size = Math.Max(1, (int)ember.Size);
			Rectangle bounds = new Rectangle((int)(ember.Position.X - (float)size / 2f), (int)(ember.Position.Y - (float)size / 2f), size, size);
			spriteBatch.Draw(texture, bounds, color);
		}
	}

	public static void Clear()
	{
		embers.Clear();
	}
}
