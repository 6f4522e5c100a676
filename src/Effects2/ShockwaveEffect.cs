using System;
using System.Collections.Generic;
using App.Rendering;
using Core;
using Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2;

internal static class ShockwaveEffect
{
	private struct ShockTarget
	{
		public Setting Source;

		public int Index;

		public int Kind;

		public Vector2 Position;

		public Color Tint;

		public string Label;

		public string IconKey;

		public bool IsSpecial;
	}

	private static readonly List<ShockTarget> targets = new List<ShockTarget>();

	private static float elapsed;

	private static float sparkTimer;

	private static int tier;

	public static bool HasTargets => targets.Count > 0;

	public static int Tier => tier;

	/// <summary>
	/// Begin does nothing unless a map exists and is editing. In that case the current targets are
	/// kept.
	/// </summary>
	public static void Begin(int level)
	{
		GameSession session = GameSession.GetInstance();
		TileMap map = session.Grid;
		if (map == null || !map.IsEditing())
		{
			return;
		}
		// The list is cleared and the timers reset, so a second Begin replaces the markers instead
		// of adding to them. Because sparkTimer is 0, the first Update sparks immediately.
		targets.Clear();
		tier = level;
		elapsed = 0f;
		sparkTimer = 0f;
		LevelPlanner.Slot[] slots = session.Lighting.GetVisibleSlots(level);
		bool milestone = LevelPlanner.IsMilestone(level);
		map.SpreadFill(slots.Length);
		for (int i = 0; i < slots.Length; i++)
		{
			Setting source = slots[i].Kind;
			// A slot without its own reward gets a boss kind picked for the level. That value is
			// read only on milestone levels.
			BossController.BossKind reward = slots[i].Reward ?? BossController.PickBossKind(level);
			targets.Add(new ShockTarget
			{
				Source = source,
				Index = i,
				Kind = slots[i].Lane,
				Position = map.GetLanePosition(i, slots.Length),
				IsSpecial = milestone,
				Tint = (milestone ? new Color(255, 70, 45) : ShrinePanel.GetAccent(source)),
				Label = (milestone ? BossController.GetBossTitle(reward) : ShrinePanel.GetName(source).ToUpperInvariant()),
				IconKey = (milestone ? BossController.GetRewardIcon(reward) : ShrinePanel.GetIconKey(source))
			});
		}
		// Each target gets a one-off ring and spiral burst when it appears.
		foreach (ShockTarget target in targets)
		{
			session.GetParticleSystem()?.SpawnShockwaveRing(target.Position, 420f, target.Tint, 0.7f, 12f);
			session.GetParticleSystem()?.SpawnGlowingSpiralParticles(target.Position, 14, target.Tint, 1.4f);
		}
	}

	public static void Clear()
	{
		targets.Clear();
	}

	public static void Update(float deltaSeconds)
	{
		if (targets.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		if (!session.IsRunActive())
		{
			Clear();
			return;
		}
		elapsed += deltaSeconds;
		sparkTimer -= deltaSeconds;
		// Sparks are throttled to one burst every 0.09 s, however often Update runs.
		bool spark = sparkTimer <= 0f;
		if (spark)
		{
			sparkTimer = 0.09f;
		}
		Caster player = session.player;
		float tileSize = session.Grid?.GetTileSize() ?? 300f;
		foreach (ShockTarget item in targets)
		{
			if (spark)
			{
				// The Index·2.1 offset keeps each marker's orbiting spark out of step with the
				// others. The orbit radius is 0.45 tile.
				float angle = elapsed * 2.4f + (float)item.Index * 2.1f;
				Vector2 position = item.Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * tileSize * 0.45f;
				session.GetParticleSystem()?.SpawnGlowingUpwardParticles(position, 1, item.Tint, 0.9f);
				// This is true only during the first 0.1 s of each 0.7 s window. For example,
				// elapsed 1.45 gives 14.5 % 7 = 0.5, so a spiral spawns.
				if (elapsed * 10f % 7f < 1f)
				{
					session.GetParticleSystem()?.SpawnGlowingSpiralParticles(item.Position, 2, Color.Lerp(item.Tint, Color.White, 0.5f), 0.8f);
				}
			}
			// The first target in list order within 0.8 tile wins. With the default tile size of
			// 300, that is 240 units.
			if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, item.Position) <= tileSize * 0.8f)
			{
				session.GetParticleSystem()?.SpawnImplosion(item.Position, 480f, 26, item.Tint);
				session.GetParticleSystem()?.SpawnShockwaveRing(item.Position, 620f, item.Tint, 0.8f, 14f);
				session.GetParticleSystem()?.SpawnGlowingSpiralParticles(item.Position, 20, Color.White, 1.6f);
				AudioManager.PlaySoundAt(session.EffectHost.Effect22(), 0.9f, null, null, 5000f);
				ShockTarget chosen = item;
				// Clear runs before SetPhase, so the markers are gone when the phase starts. The
				// break is required because continuing to enumerate a List changed inside foreach
				// throws.
				Clear();
				session.SetPhase(chosen.Source, chosen.Kind, chosen.IsSpecial);
				break;
			}
		}
	}

	/// <summary>
	/// Isometric mode projects world coordinates. Otherwise they pass through unchanged.
	/// </summary>
	private static Vector2 ToScreen(Vector2 world)
	{
		if (!IsoGrid.IsometricEnabled)
		{
			return world;
		}
		return IsoGrid.WorldToScreen(world.X, world.Y);
	}

	public static void Draw(SpriteBatch spriteBatch)
	{
		if (targets.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		Texture2D pixel = session.textures?.GetTexture01();
		SpriteFont font = session.Font;
		// Nothing is drawn without the pixel texture. A missing font only drops the labels.
		if (pixel == null)
		{
			return;
		}
		float tileSize = session.Grid?.GetTileSize() ?? 300f;
		float pulse = 0.75f + 0.25f * MathF.Sin(elapsed * 3.1f);
		foreach (ShockTarget item in targets)
		{
			DrawRing(spriteBatch, pixel, item.Position, tileSize * 0.55f, item.Tint * (0.65f * pulse), 5);
			// elapsed·0.6 % 1 repeats about every 1.67 s. The ring grows from 35% to 100% of its
			// radius while fading out.
			DrawRing(spriteBatch, pixel, item.Position, tileSize * 0.55f * (0.35f + 0.65f * (elapsed * 0.6f % 1f)), item.Tint * (0.35f * (1f - elapsed * 0.6f % 1f)), 3);
			// The centre is projected once and raised 120 px. The ellipses, motes and dots below
			// are offset in screen space, so they are not skewed by the isometric projection. The
			// rings are drawn through DrawRing and are projected per dot.
			Vector2 center = ToScreen(item.Position) + new Vector2(0f, -120f);
			float radiusX = 74f;
			float radiusY = 118f;
			// Five nested ellipses are drawn outermost first. Neighbouring layers spin in opposite
			// directions, and outer layers spin faster.
			for (int layer = 5; layer >= 1; layer--)
			{
				float scale = (float)layer / 5f;
				float direction = ((layer % 2 == 0) ? 1f : (-1f));
				float phase = elapsed * direction * (0.9f + 0.45f * (float)layer);
				Color color = Color.Lerp(new Color(12, 8, 26), item.Tint, 0.14f + 0.1f * pulse);
				DrawPulsingEllipse(spriteBatch, pixel, center, radiusX * scale * 0.82f, radiusY * scale * 0.82f, color, 10, 26, phase, 0.6f, 0.62f);
			}
			for (int i = 0; i < 5; i++)
			{
				float angle = elapsed * 3.4f + (float)i * (MathF.PI * 2f / 5f);
				// Motes drift from 15% to 70% of the radius every 2 s, staggered by a fifth of a
				// cycle, and dim as they move outward.
				float distance = 0.15f + 0.55f * ((elapsed * 0.5f + (float)i * 0.2f) % 1f);
				Vector2 mote = center + new Vector2(MathF.Cos(angle) * radiusX * distance, MathF.Sin(angle) * radiusY * distance);
				spriteBatch.Draw(pixel, new Rectangle((int)mote.X - 3, (int)mote.Y - 3, 6, 6), Color.Lerp(item.Tint, Color.White, 0.45f) * (0.75f * (1f - distance * 0.6f)));
			}
			for (int j = 0; j < 14; j++)
			{
				float angle = MathF.PI * 2f * (float)j / 14f + elapsed * 1.7f;
				Vector2 dot = center + new Vector2(MathF.Cos(angle) * radiusX, MathF.Sin(angle) * radiusY);
				spriteBatch.Draw(pixel, new Rectangle((int)dot.X - 4, (int)dot.Y - 4, 8, 8), item.Tint * (0.6f + 0.4f * MathF.Sin(angle * 3f + elapsed * 5f)));
			}
			for (int n = 0; n < 10; n++)
			{
				// Ten inner dots at 62% of the radius turn against the 14 outer dots.
				float angle = 0f - MathF.PI * 2f * (float)n / 10f - elapsed * 2.6f;
				Vector2 dot = center + new Vector2(MathF.Cos(angle) * radiusX * 0.62f, MathF.Sin(angle) * radiusY * 0.62f);
				spriteBatch.Draw(pixel, new Rectangle((int)dot.X - 3, (int)dot.Y - 3, 5, 5), Color.Lerp(item.Tint, Color.White, 0.6f) * (0.7f * pulse));
			}
			// An icon, if loaded, is drawn as a 68 px square. Otherwise a small pulsing ellipse
			// stands in for it.
			Texture2D icon = ((item.IconKey != null) ? session.textures?.LoadTexture(item.IconKey) : null);
			if (icon != null)
			{
				int half = 34;
				spriteBatch.Draw(icon, new Rectangle((int)center.X - half, (int)center.Y - half, half * 2, half * 2), Color.White * (0.8f + 0.2f * pulse));
			}
			else
			{
				DrawEllipse(spriteBatch, pixel, center, 26f * pulse, 40f * pulse, item.Tint, 6, 18);
			}
			if (font != null)
			{
				Vector2 size = font.MeasureString(item.Label) * 1.45f;
				// The label is centred 24 px above the top of the outer ellipse. The black copy,
				// offset by 2 px, is drawn first as a shadow.
				Vector2 position = center + new Vector2((0f - size.X) / 2f, (0f - radiusY) - 24f - size.Y);
				spriteBatch.DrawString(font, item.Label, position + new Vector2(2f, 2f), Color.Black * 0.8f, 0f, Vector2.Zero, 1.45f, SpriteEffects.None, 0f);
				spriteBatch.DrawString(font, item.Label, position, Color.Lerp(item.Tint, Color.White, 0.35f), 0f, Vector2.Zero, 1.45f, SpriteEffects.None, 0f);
			}
		}
	}

	public static void DrawGlow(LightRenderer light)
	{
		if (targets.Count == 0 || light == null)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		float pulse = 0.8f + 0.2f * MathF.Sin(elapsed * 3.1f);
		foreach (ShockTarget item in targets)
		{
			light.AddLight(item.Position, 1600f * pulse, Color.Lerp(item.Tint, Color.White, 0.25f), 0.95f);
			light.AddLight(item.Position, 520f, Color.Lerp(item.Tint, Color.White, 0.6f), pulse);
		}
		TileMap map = session.Grid;
		if (map != null)
		{
			float tileSize = map.GetTileSize();
			IReadOnlyList<Point> tiles = map.GetSpawnPoints();
			Color lightColor = new Color(150, 140, 220);
			// Every third spawn point gets a dim light at its tile centre. The phase of each light
			// comes from its coordinates, so neighbouring lights flicker out of step.
			for (int i = 0; i < tiles.Count; i += 3)
			{
				Point point = tiles[i];
				float intensity = 0.3f + 0.1f * MathF.Sin(elapsed * 2.2f + (float)point.X * 1.7f + (float)point.Y * 2.3f);
				light.AddLight(new Vector2(((float)point.X + 0.5f) * tileSize, ((float)point.Y + 0.5f) * tileSize), 620f, lightColor, intensity);
			}
		}
	}

	/// <summary>
	/// DrawRing places 40 evenly spaced dots, projecting each world point, so the ring follows the
	/// isometric grid.
	/// </summary>
	private static void DrawRing(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color, int dotSize)
	{
		for (int i = 0; i < 40; i++)
		{
			float angle = MathF.PI * 2f * (float)i / 40f;
			Vector2 position = ToScreen(center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius);
			spriteBatch.Draw(pixel, new Rectangle((int)position.X - dotSize / 2, (int)position.Y - dotSize / 2, dotSize, dotSize), color);
		}
	}

	private static void DrawEllipse(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radiusX, float radiusY, Color color, int dotSize, int dotCount)
	{
		for (int i = 0; i < dotCount; i++)
		{
			float angle = MathF.PI * 2f * (float)i / (float)dotCount;
			Vector2 position = center + new Vector2(MathF.Cos(angle) * radiusX, MathF.Sin(angle) * radiusY);
			spriteBatch.Draw(pixel, new Rectangle((int)position.X - dotSize / 2, (int)position.Y - dotSize / 2, dotSize, dotSize), color);
		}
	}

	private static void DrawPulsingEllipse(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radiusX, float radiusY, Color color, int dotSize, int dotCount, float phase, float amplitude, float baseAlpha)
	{
		for (int i = 0; i < dotCount; i++)
		{
			float angle = MathF.PI * 2f * (float)i / (float)dotCount;
			// The wave peaks twice around the ellipse, and the peaks travel as phase changes. The
			// alpha is baseAlpha plus amplitude times the wave.
			float wave = 0.5f + 0.5f * MathF.Sin(angle * 2f + phase);
			Vector2 position = center + new Vector2(MathF.Cos(angle) * radiusX, MathF.Sin(angle) * radiusY);
			spriteBatch.Draw(pixel, new Rectangle((int)position.X - dotSize / 2, (int)position.Y - dotSize / 2, dotSize, dotSize), color * (baseAlpha + amplitude * wave));
		}
	}
}
