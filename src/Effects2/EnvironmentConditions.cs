namespace Effects2;

using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Strings;
using Core;
using Menus;

/// <summary>
/// Runtime effects of the current biome's <see cref="Modifiers"/>: weather particles, burning, the spreading hazard
/// zone, the aura around the spawn point, falling pillars, enemy regeneration and on-hit reactions. Driven once per
/// gameplay frame through <see cref="Update(float)"/>.
/// </summary>
internal static class AmbientEffects
{
	private static float	burnAccumulator;	// searing-heat drain carried between frames
	private static float	stillTime;	// seconds standing still
	private static float	stillDrainAccumulator;	// standing-still drain carried between frames
	private static int		stillStacks;	// standing-still stack count (0-5)
	private static Vector2	lastPlayerPosition;	// player position last frame
	private static float	pillarTimer;	// time until the next falling pillar
	private static float	bloomTimer;	// time until the next bloom over the zone tiles
	private static float	blossomTimer;	// time until the next blossoms around the player
	private static float	popupTimer;	// one-second cadence for popups and particles
	private static int		hitCounter;	// hits since the last spawned enemy
	private static float	auraDrainAccumulator;	// aura drain carried between frames
	private static float	auraPushTimer;
	private static float	hazardPushTimer;
	private static float	coldPushTimer;
	private static float	frostIntensity;	// eased overlay intensity (0 - 1)
	private static Texture2D? auraTexture;	// cached ring texture for the aura

	private static readonly List<Mote> motes = new List<Mote>();
	private static readonly List<OrbitParticle> orbitParticles = new List<OrbitParticle>();
	private static readonly HashSet<Point> hazardTiles = new HashSet<Point>();
	/// <summary>
	/// -1 marks no zone built, so the first valid level always triggers a rebuild.
	/// </summary>
	private static int hazardLevel = -1;

	/// <summary>Tiles currently covered by the spreading hazard zone.</summary>
	internal static HashSet<Point> HazardTiles => hazardTiles;

	internal static void ResetState()
	{
		burnAccumulator = stillDrainAccumulator = 0f;
		stillTime = 0f;
		stillStacks = 0;
		// Starting delays so pillars, blossoms and bloom don't all fire on the first frame.
		pillarTimer = 5f;
		bloomTimer = 20f;
		blossomTimer = 8f;
		popupTimer = 0f;
		hitCounter = 0;
		auraDrainAccumulator = 0f;
		auraPushTimer = 0f;
		hazardPushTimer = 0f;
		coldPushTimer = 0f;
		frostIntensity = 0f;
		motes.Clear();
		orbitParticles.Clear();
		hazardTiles.Clear();
		hazardLevel = -1;
	}

	internal static void Update(float dt)
	{
		ApplyStandingEffects(dt);
		UpdateOrbitParticles(dt);
		RebuildHazardZone();
		UpdateMotes(dt);
	}

	private static float ComputeHazardLevel()
	{
		GameSession session = GameSession.GetInstance();
		if (session.Grid == null || !session.IsLevelActive || !session.CanDamage) return 0f;

		// Progress runs 0 to 1 as ShieldStrength falls toward zero against FieldOfView; Max(1, FieldOfView) avoids dividing
		// by zero, and Invulnerable forces full progress. Example: ShieldStrength 30 of FieldOfView 120 gives 0.75, so a level
		// of 6.
		float progress = session.Invulnerable ? 1f : 1f - session.ShieldStrength / System.Math.Max(1f, session.FieldOfView);

		return 8f * MathHelper.Clamp(progress, 0f, 1f);
	}

	/// <summary>
	/// Recomputes the zone when its level changes: every open tile within the level of a source tile (BFS, so it
	/// respects walls). It only re-runs on a level change.
	/// </summary>
	private static void RebuildHazardZone()
	{
		TileMap? tileMap = GameSession.GetInstance().Grid;

		if (!BiomeData.IsCold || tileMap == null || !tileMap.IsEditing())
		{
			if (hazardTiles.Count > 0) hazardTiles.Clear();

			hazardLevel = -1;

			return;
		}

		int level = (int)ComputeHazardLevel();

		// The level is truncated to an int, so the costly BFS re-runs at most nine times over a
		// session (levels 0 through 8), not every frame.
		if (level == hazardLevel) return;

		hazardLevel = level;
		hazardTiles.Clear();

		if (level <= 0) return;

		Rectangle bounds = tileMap.MapBounds();
		Dictionary<Point, int> depth = new Dictionary<Point, int>();
		Queue<Point> queue = new Queue<Point>();

		foreach (Point tile in tileMap.GetPaintedCells())
		{
			if (!bounds.Contains(tile)) continue;

			depth[tile] = 0;
			queue.Enqueue(tile);
		}

		while (queue.Count > 0)
		{
			Point current = queue.Dequeue();
			int currentDepth = depth[current];

			// Tiles at the level's depth are kept but not expanded, which caps the zone at exactly
			// that many steps.
			if (currentDepth >= level)
				continue;

			foreach (Point next in new Point[]{ new Point(current.X + 1, current.Y), new Point(current.X - 1, current.Y), new Point(current.X, current.Y + 1), new Point(current.X, current.Y - 1) })
			{
				if (!bounds.Contains(next) || depth.ContainsKey(next) || tileMap.jxp[next.X, next.Y] != 0)
					continue;

				depth[next] = currentDepth + 1;
				queue.Enqueue(next);
				hazardTiles.Add(next);
			}
		}
	}

	/// <summary>The aura radius around the spawn point, growing with the session's progress.</summary>
	internal static float ComputeAuraRadius()
	{
		GameSession session = GameSession.GetInstance();
		float scale = 3.5f;
		float radius = scale * (session.Grid?.GetTileSize() ?? 100f);

		if (session.Grid == null || !session.IsLevelActive || !session.CanDamage) return radius;

		float progress = session.Invulnerable ? 1f : 1f - session.ShieldStrength / System.Math.Max(1f, session.FieldOfView);
		float target = session.Grid.GetParallax() * 0.7f;

		return MathHelper.Lerp(radius, System.Math.Max(radius, target), MathHelper.Clamp(progress, 0f, 1f));
	}

	/// <summary>The overlay intensity (0 - 1): zero outside its biome or gameplay, otherwise the session's progress.</summary>
	internal static float ComputeColdIntensity()
	{
		GameSession session = GameSession.GetInstance();

		if (!BiomeData.IsElectric || !session.HasActiveLayout()) return 0f;

		if (!session.IsLevelActive || !session.CanDamage) return 0f;

		return MathHelper.Clamp(session.Invulnerable ? 1f : 1f - session.ShieldStrength / System.Math.Max(1f, session.FieldOfView), 0f, 1f);
	}

	/// <summary>
	/// Eases the overlay intensity toward <see cref="ComputeColdIntensity"/> and keeps the mote count in step with it;
	/// motes leaving the screen are recycled at its edge.
	/// </summary>
	private static void UpdateMotes(float dt)
	{
		GameSession session = GameSession.GetInstance();

		if (!BiomeData.IsElectric)
		{
			if (motes.Count > 0) motes.Clear();

			frostIntensity = 0f;

			return;
		}

		float target = ComputeColdIntensity();
		float step = dt * 0.5f;

		// Intensity moves toward its target at 0.5 per second, so a full fade takes two seconds;
		// snapping when within one step stops oscillation around the target.
		if (System.Math.Abs(target - frostIntensity) <= step) frostIntensity = target;
		else frostIntensity += System.Math.Sign(target - frostIntensity) * step;

		// Up to 240 motes at full intensity; extra motes are trimmed from the end of the list.
		int wanted = (int)(frostIntensity * 240f);

		while (motes.Count < wanted) motes.Add(CreateMote(true));

		if (motes.Count > wanted) motes.RemoveRange(wanted, motes.Count - wanted);

		float time = (float)session.GetElapsedTime().TotalSeconds;
		// Two sine terms of different periods give an uneven gust factor between roughly 0.5 and
		// 1.5.
		float gust = 1f + 0.35f * System.MathF.Sin(time * 0.8f) + 0.15f * System.MathF.Sin(time * 2.3f);

		for (int i = 0; i < motes.Count; i++)
		{
			Mote mote = motes[i];

			mote.Position.X += mote.Speed * gust * dt;
			mote.Position.Y += mote.Speed * (0.3f + 0.12f * System.MathF.Sin(time * 1.7f + mote.Phase)) * dt;

			// Off-screen motes past a 40-pixel margin are replaced by ones entering from the left
			// edge (75%) or the top, as they drift right and down.
			if (mote.Position.X > session.ScreenWidth + 40 || mote.Position.Y > session.ScreenHeight + 40) mote = CreateMote(false);

			motes[i] = mote;
		}
	}

	private static Mote CreateMote(bool anywhere)
	{
		GameSession session = GameSession.GetInstance();
		Vector2 position = anywhere ? new Vector2(session.random.Next(session.ScreenWidth), session.random.Next(session.ScreenHeight)) :
			session.random.NextDouble() < 0.75 ? new Vector2(-40f, session.random.Next(session.ScreenHeight)) : new Vector2(session.random.Next(session.ScreenWidth), -40f);
		Mote mote = new Mote
		{
			Position = position,
			Speed = 420f + (float)session.random.NextDouble() * 520f,
			Thickness = 2f + (float)session.random.NextDouble() * 2f,
			Length = 14f + (float)session.random.NextDouble() * 26f,
			Phase = (float)session.random.NextDouble() * MathHelper.TwoPi,
			Alpha = 0.45f + (float)session.random.NextDouble() * 0.45f
		};

		return mote;
	}

	/// <summary>
	/// Draws the weather overlay in screen space: a full-screen tint plus the streaking motes.
	/// </summary>
	internal static void DrawFrostOverlay(SpriteBatch spriteBatch)
	{
		GameSession session = GameSession.GetInstance();

		if (frostIntensity <= 0.01f || !session.IsTyping) return;

		Texture2D? pixel = session.textures?.GetTexture01();

		if (pixel == null) return;

		float intensity = frostIntensity;
		float haze = 0.85f * intensity;
		Color tint = new Color(236, 243, 250);
		float time = (float)session.GetElapsedTime().TotalSeconds;
		float alpha = haze * (0.94f + 0.06f * System.MathF.Sin(time * 1.1f));

		spriteBatch.Draw(pixel, new Rectangle(0, 0, session.ScreenWidth, session.ScreenHeight), tint * alpha);

		// Motes are drawn along a fixed slant matching their average drift direction.
		float angle = System.MathF.Atan2(0.33f, 1f);

		for (int i = 0; i < motes.Count; i++)
		{
			Mote mote = motes[i];

			spriteBatch.Draw(pixel, mote.Position, null, Color.White * (mote.Alpha * (0.35f + 0.65f * intensity)), angle, Vector2.Zero, new Vector2(mote.Length, mote.Thickness), SpriteEffects.None, 0f);
		}
	}

	/// <summary>
	/// Spawns particles on a ring around the spawn point and pulls them inward while they orbit; they vanish on
	/// reaching the centre or after nine seconds.
	/// </summary>
	private static void UpdateOrbitParticles(float dt)
	{
		GameSession session = GameSession.GetInstance();
		TileMap? tileMap = session.Grid;

		if (!BiomeData.IsSpecial || tileMap == null || !tileMap.IsEditing())
		{
			if (orbitParticles.Count > 0) orbitParticles.Clear();

			return;
		}

		Vector2 center = tileMap.GetOrigin();
		float tileSize = tileMap.GetTileSize();
		float radius = ComputeAuraRadius();

		for (int i = 0; i < 2 && orbitParticles.Count < 90; i++)
		{
			float angle = (float)(session.random.NextDouble() * System.Math.PI * 2d);
			// New particles spawn between 1.5 and 2.9 aura radii out, moving tangentially so they
			// orbit before being pulled in.
			float distance = radius * (1.5f + (float)session.random.NextDouble() * 1.4f);
			Vector2 direction = new Vector2(System.MathF.Cos(angle), System.MathF.Sin(angle));

			orbitParticles.Add(new OrbitParticle
			{
				Position = center + direction * distance,
				Velocity = new Vector2(-direction.Y, direction.X) * (tileSize * (1.1f + (float)session.random.NextDouble() * 1.2f)),
				Seed = (float)session.random.NextDouble() * 1000f
			});
		}

		for (int i = orbitParticles.Count - 1; i >= 0; i--)
		{
			OrbitParticle particle = orbitParticles[i];

			particle.Age += dt;

			Vector2 toCenter = center - particle.Position;
			// Distance is clamped to at least 1 so the normalising divide below never divides by
			// zero.
			float distance = System.Math.Max(1f, toCenter.Length());

			if (distance < radius * 0.35f || particle.Age > 9f) // reached the centre, or expired
			{
				orbitParticles.RemoveAt(i);

				continue;
			}

			// The pull grows as particles approach, clamped to 0.5–3.4 times the base so it
			// neither fades far out nor explodes near the centre.
			float pull = tileSize * 3.2f * MathHelper.Clamp(radius * 1.3f / distance, 0.5f, 3.4f);

			particle.Velocity += toCenter / distance * pull * dt;
			particle.Position += particle.Velocity * dt;

			orbitParticles[i] = particle;
		}
	}

	/// <summary>Runs every standing-in-the-environment effect (one condition per branch).</summary>
	private static void ApplyStandingEffects(float dt)
	{
		GameSession session = GameSession.GetInstance();
		Modifiers? modifiers = BiomeData.CurrentBiome;

		if (modifiers == null || !session.IsLevelActive) return;

		Caster player = session.player;
		TileMap tileMap = session.Grid;

		popupTimer -= dt;

		bool showPopup = popupTimer <= 0f;

		// Popups and particles fire at most once per second, shared by every effect this frame.
		if (showPopup) popupTimer = 1f;

		if (player != null && !player.IsDead2())
		{
			//
			// Searing heat: a steady share of the player's current health drains away.
			//
			if (modifiers.DrainRate > 0f && player.GetElapsedTicks() > 1L)
			{
				// Fractional drain carries over in the accumulator, so low rates or high frame
				// rates still remove whole health points over time instead of rounding to zero
				// each frame.
				burnAccumulator += (float)(player.GetElapsedTicks() * modifiers.DrainRate) * dt;

				long drain = (long)burnAccumulator;

				if (drain > 0L)
				{
					burnAccumulator -= drain;
					// Health is never drained below 1 here; this drain alone cannot kill the
					// player.
					player.SetElapsedTicks(System.Math.Max(1L, player.GetElapsedTicks() - drain));
				}

				if (showPopup)
				{
					FloatingTextManager.Show(StringTable.aef(), StringTable.Vq(), player.Position, new Color(255, 140, 60));
					session.GetParticleSystem()?.SpawnUpwardParticles(player.Position, 4, Color.OrangeRed, 0.5f, 1f);
				}
			}

			//
			// Standing still: after two seconds without moving, stacks build up (up to 5) and drain health; any
			// movement resets them.
			//
			if (modifiers.BurnsWhenStill)
			{
				// Movement of five world units or less in a frame (25 squared) counts as standing
				// still, so small jitter doesn't reset the stacks.
				bool moved = Vector2.DistanceSquared(player.Position, lastPlayerPosition) > 25f;
				lastPlayerPosition = player.Position;

				if (moved)
				{
					stillTime = 0f;
					stillStacks = 0;
				}
				else
				{
					stillTime += dt;
					// The first stack appears the moment stillTime passes two seconds, then one
					// more each second, capped at five. Example: 2.1 s gives 1, 3.5 s gives 2, 7 s
					// or more gives 5.
					stillStacks = System.Math.Min(5, System.Math.Max(0, (int)(stillTime - 2f) + (stillTime > 2f ? 1 : 0)));
				}

				if (stillStacks > 0 && player.GetElapsedTicks() > 1L)
				{
					// Each stack drains 0.5% of current health per second. Example: 1000 health at
					// five stacks loses about 25 per second.
					stillDrainAccumulator += (float)(player.GetElapsedTicks() * 0.005 * stillStacks) * dt;

					long drain = (long)stillDrainAccumulator;

					if (drain > 0L)
					{
						stillDrainAccumulator -= drain;
						player.SetElapsedTicks(System.Math.Max(1L, player.GetElapsedTicks() - drain));
					}

					if (showPopup)
					{
						FloatingTextManager.Show(StringTable.aeG(), $"{StringTable.aeg()}{stillStacks}", player.Position, new Color(120, 230, 90));
						session.GetParticleSystem()?.SpawnUpwardParticles(player.Position, 2 + stillStacks, new Color(110, 220, 80), 0.5f, 1f);
					}
				}
			}

			//
			// Hazard tiles: standing in the spreading zone (or on any source tile) pushes a slowing effect on the
			// player every 0.4 seconds.
			//
			if (modifiers.AffectsPlayerTiles || modifiers.AffectsAllTiles)
			{
				if (tileMap != null)
				{
					Point tile = new Point((int)(player.Position.X / tileMap.GetTileSize()), (int)(player.Position.Y / tileMap.GetTileSize()));

					if (hazardTiles.Contains(tile) || modifiers.AffectsAllTiles && tileMap.GetPaintedCells().Contains(tile))
					{
						hazardPushTimer -= dt;

						if (hazardPushTimer <= 0f)
						{
							hazardPushTimer = 0.4f;
							player.ApplySlow(0.35f, 0.6f);
						}

						if (showPopup)
						{
							FloatingTextManager.Show(StringTable.aeH(), StringTable.aeh(), player.Position, new Color(120, 220, 235));
							session.GetParticleSystem()?.SpawnParticles(player.Position, 5, new Color(160, 235, 245), 0.4f);
						}
					}
					else hazardPushTimer = 0f;
				}
			}

			//
			// Falling pillars: every few seconds a pillar strikes a random enemy or a spot near the player, damaging
			// enemies in its burst and the player if standing in it.
			//
			if (modifiers.SpawnsPillars)
			{
				pillarTimer -= dt;

				if (pillarTimer <= 0f)
				{
					pillarTimer = 4f + (float)session.random.NextDouble() * 3f;

					Vector2 target = player.Position;
					Dictionary<int, Enemy>.ValueCollection? enemies = session.ActiveLevel?.GetEnemies().Values;
					Enemy? chosen = null;

					if (enemies != null)
					{
						int seen = 0;

						foreach (Enemy enemy in enemies)
						{
							// Reservoir sampling: the n-th eligible enemy replaces the choice with
							// probability 1/n, so every eligible enemy is equally likely in one
							// pass.
							if (enemy != null && enemy.IsAlive() && enemy.Lane < 0 && session.random.Next(++seen) == 0) chosen = enemy;
						}
					}

					// With an enemy available, 60% of strikes target it; otherwise the pillar
					// lands 250 to 700 units from the player in a random direction.
					if (chosen != null && session.random.NextDouble() < 0.6)
						target = chosen.Position;
					else
					{
						double angle = session.random.NextDouble() * System.Math.PI * 2d;
						target = player.Position + new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle)) * (250f + (float)session.random.NextDouble() * 450f);
					}

					session.GetParticleSystem()?.SpawnDivinePillar(target, 20, Color.White, new Color(255, 225, 130), 420f, 36f);
					session.GetParticleSystem()?.SpawnExplosionParticles(target, 14, new Color(255, 240, 180), 1.2f);
					session.GetParticleSystem()?.SpawnShockwaveRing(target, 180f, new Color(255, 225, 130), 0.3f, 5f);

					long damage = System.Math.Max(1L, player.GetEndTicks() * 2L);

					if (enemies != null)
					{
						foreach (Enemy enemy in enemies)
						{
							// 32400 is 180 squared, matching the 180 radius of the shockwave ring
							// drawn at the target.
							if (enemy != null && enemy.IsAlive() && enemy.Lane < 0 && Vector2.DistanceSquared(enemy.Position, target) <= 32400f)
								enemy.TakeHit(damage, EvvaBex.ElementType.Lightning, null, false, null, 1f, false, null, false);
						}
					}

					if (!player.IsDead2() && Vector2.DistanceSquared(player.Position, target) <= 32400f)
					{
						// The player loses 8% of current health, at least 1, and is never taken
						// below 1.
						long loss = System.Math.Max(1L, (long)(player.GetElapsedTicks() * 0.08));

						player.SetElapsedTicks(System.Math.Max(1L, player.GetElapsedTicks() - loss));
						FloatingTextManager.Show(StringTable.aeI(), StringTable.aei(), player.Position, new Color(255, 225, 130));
					}
				}
			}

			//
			// Blossoms: every seven to eleven seconds a few blossoms spawn around the player.
			//
			if (modifiers.Radius > 1f && tileMap != null)
			{
				blossomTimer -= dt;

				if (blossomTimer <= 0f)
				{
					blossomTimer = 7f + (float)session.random.NextDouble() * 4f;
					// tileMap is null-checked above; the blossoms need the tile size.
					float tileSize = tileMap.GetTileSize();

					for (int count = 3 + session.random.Next(3), i = 0; i < count; i++)
					{
						double angle = session.random.NextDouble() * System.Math.PI * 2d;

						App.Rendering.BossController.QueueNovaA(player.Position + new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle)) * ((2f + (float)session.random.NextDouble() * 4f) * tileSize), 1, 4f);
					}
				}
			}
		}

		//
		// Bloom: every 20 seconds growth spreads onto open tiles around the source tiles, capped per cycle.
		//
		if (modifiers.BurnsTiles && tileMap != null && tileMap.IsEditing())
		{
			bloomTimer -= dt;

			if (bloomTimer <= 0f)
			{
				bloomTimer = 20f;

				Rectangle bounds = tileMap.MapBounds();
				float tileSize = tileMap.GetTileSize();
				int spawned = 0;

				foreach (Point tile in tileMap.GetPaintedCells())
				{
					if (!bounds.Contains(tile)) continue;

					// The spawn cap is checked in the outer loop, so one source tile's 3x3
					// neighbourhood may overshoot 260 by up to two spawns before the break below.
					for (int dx = -1; dx <= 1 && spawned < 260; dx++)
					{
						for (int dy = -1; dy <= 1; dy++)
						{
							int x = tile.X + dx, y = tile.Y + dy;

							if (x < 0 || y < 0 || x >= tileMap.Width() || y >= tileMap.Height() || tileMap.jxp[x, y] != 0) continue;

							// Each open neighbour has a 50% chance per cycle, so the bloom thins
							// out instead of filling every tile.
							if (session.random.NextDouble() > 0.5) continue;

							App.Rendering.BossController.QueueNovaA(new Vector2(x * tileSize + tileSize / 2f, y * tileSize + tileSize / 2f), 0, 5f);
							spawned++;
						}
					}

					if (spawned >= 260) break;
				}

				if (spawned > 0)
				{
					session.Messages.Add(StringTable.aeJ());
					session.MessageTimes.Add(0f);
				}
			}
		}

		//
		// Aura: standing within the aura around the spawn point drains health and pushes an effect on the player
		// every 0.4 seconds.
		//
		if (modifiers.ImplodesEnemies && tileMap != null && tileMap.IsEditing() && player != null && !player.IsDead2())
		{
			float radius = ComputeAuraRadius();

			if (Vector2.DistanceSquared(player.Position, tileMap.GetOrigin()) <= radius * radius)
			{
				if (player.GetElapsedTicks() > 1L)
				{
					// Drains 5% of current health per second while inside the aura, again never
					// below 1.
					auraDrainAccumulator += (float)(player.GetElapsedTicks() * 0.05f) * dt;

					long drain = (long)auraDrainAccumulator;

					if (drain > 0L)
					{
						auraDrainAccumulator -= drain;
						player.SetElapsedTicks(System.Math.Max(1L, player.GetElapsedTicks() - drain));
					}
				}

				auraPushTimer -= dt;

				if (auraPushTimer <= 0f)
				{
					auraPushTimer = 0.4f;
					player.ApplySlow(0.45f, 0.6f);
				}

				if (showPopup)
				{
					FloatingTextManager.Show(StringTable.aej(), StringTable.aeK(), player.Position, new Color(170, 90, 255));
					session.GetParticleSystem()?.SpawnImplosion(player.Position, 180f, 8, new Color(160, 85, 255));
				}
			}
			else auraPushTimer = 0f;
		}

		//
		// Chill: while the overlay intensity is above a threshold, an effect scaled by it is pushed on the player
		// every 0.4 seconds.
		//
		if (modifiers.ChillsNearby && player != null && !player.IsDead2())
		{
			float intensity = ComputeColdIntensity();

			if (intensity > 0.05f)
			{
				coldPushTimer -= dt;

				if (coldPushTimer <= 0f)
				{
					coldPushTimer = 0.4f;
					player.ApplySlow(0.6f * intensity, 0.6f);
				}

				if (showPopup && intensity > 0.4f)
				{
					FloatingTextManager.Show(StringTable.aek(), StringTable.aeL(), player.Position, new Color(200, 230, 255));
					session.GetParticleSystem()?.SpawnParticles(player.Position, 4, new Color(225, 240, 255), 0.4f);
				}
			}
			else coldPushTimer = 0f;
		}

		//
		// Enemy regeneration: damaged enemies heal a share of their maximum health per second, starting three
		// seconds after they were last hit.
		//
		if (modifiers.RegenPerSecond > 0f && session.ActiveLevel != null)
		{
			double now = session.GetElapsedTime().TotalSeconds;

			foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
			{
				// The three-second check uses LastHitTime as the time of the last hit, so regeneration
				// pauses while enemies are under attack.
				if (enemy != null && enemy.IsAlive() && enemy.Lane < 0 && !enemy.IsVisible && enemy.get_Health() < enemy.MaxHealth && (now - enemy.LastHitTime) >= 3.0)
				{
					// Heals RegenPerSecond of maximum health per second through a per-enemy
					// accumulator; healing is capped at MaxHealth.
					enemy.RegenBuffer += (float)(enemy.MaxHealth * modifiers.RegenPerSecond) * dt;

					long heal = (long)enemy.RegenBuffer;

					if (heal > 0L)
					{
						enemy.RegenBuffer -= heal;
						enemy.set_Health(System.Math.Min(enemy.MaxHealth, enemy.get_Health() + heal));
					}
				}
			}
		}
	}

	/// <summary>The cached ring texture for the aura, rebuilt when it is missing, disposed or on another device.</summary>
	private static Texture2D GetAuraTexture(GraphicsDevice device)
	{
		// The texture is tied to a graphics device, so a device change or disposal forces a
		// rebuild.
		if (auraTexture != null && !auraTexture.IsDisposed && auraTexture.GraphicsDevice == device) return auraTexture;

		float center = 127.5f;
		Color[] pixels = new Color[65536];
		Color tint = new Color(165, 85, 255);

		for (int y = 0; y < 256; y++)
		{
			for (int x = 0; x < 256; x++)
			{
				float distance = System.MathF.Sqrt((x - center) * (x - center) + (y - center) * (y - center)) / center;
				// Solid out to 0.78 of the radius, then a linear fade to the edge, smoothed by the
				// smoothstep on the next line.
				float fill = distance <= 0.78f ? 1f : MathHelper.Clamp(1f - (distance - 0.78f) / 0.22f, 0f, 1f);

				fill = fill * fill * (3f - 2f * fill);

				// A Gaussian band centred at 0.82 forms the bright rim; only the rim carries
				// colour, the fill stays black.
				float rim = System.MathF.Exp(-System.MathF.Pow((distance - 0.82f) / 0.07f, 2f));
				float alpha = System.MathF.Min(1f, fill + rim * 0.5f);

				pixels[y * 256 + x] = new Color((int)(tint.R * rim * 0.55f), (int)(tint.G * rim * 0.55f), (int)(tint.B * rim * 0.55f), (int)(255f * alpha));
			}
		}

		auraTexture = new Texture2D(device, 256, 256);
		auraTexture.SetData(pixels);

		return auraTexture;
	}

	/// <summary>Draws the aura ring around the spawn point and the orbiting particles as streaks.</summary>
	internal static void DrawAuraRings(SpriteBatch spriteBatch)
	{
		GameSession session = GameSession.GetInstance();
		TileMap? tileMap = session.Grid;

		if (!session.HasActiveLayout() || !BiomeData.IsSpecial) return;

		if (tileMap == null || !tileMap.IsEditing() || !IsoGrid.IsometricEnabled) return;

		Texture2D? pixel = session.textures?.GetTexture01();
		Texture2D ring = GetAuraTexture(session.GraphicsDevice);

		if (ring == null) return;

		Vector2 center = tileMap.GetOrigin();
		Vector2 screenCenter = IsoGrid.WorldToScreen(center.X, center.Y);
		float radius = ComputeAuraRadius();
		// Converts the world radius in tiles to screen pixels on the isometric grid; scaleY
		// flattens the ring vertically to match the projection.
		float screenRadius = radius / tileMap.GetTileSize() * 1.41421f * 424f * 0.5f;
		float origin = (ring.Width - 1) / 2f;
		// The solid part of the texture ends at 0.78 of its half-width, so the scale maps that
		// edge onto the aura radius.
		float scaleX = screenRadius / (0.78f * origin);
		float scaleY = scaleX * 0.5660377f;
		float breathe = 1f + 0.025f * System.MathF.Sin((float)session.GetElapsedTime().TotalSeconds * 1.4f);

		spriteBatch.Draw(ring, screenCenter, null, Color.White, 0f, new Vector2(origin), new Vector2(scaleX * breathe, scaleY * breathe), SpriteEffects.None, 0f);

		if (pixel == null) return;

		foreach (OrbitParticle particle in orbitParticles)
		{
			Vector2 start = IsoGrid.WorldToScreen(particle.Position.X, particle.Position.Y);
			Vector2 direction = IsoGrid.WorldToScreen(particle.Position.X + particle.Velocity.X, particle.Position.Y + particle.Velocity.Y) - start;

			if (direction.LengthSquared() < 1f) continue;

			float rotation = System.MathF.Atan2(direction.Y, direction.X);
			float distance = Vector2.Distance(particle.Position, center);
			float closeness = MathHelper.Clamp(1.6f - distance / (radius * 1.8f), 0f, 1f);
			float alpha = MathHelper.Clamp(particle.Age * 1.5f, 0f, 1f) * (0.35f + 0.5f * closeness);
			Color color = Color.Lerp(new Color(170, 90, 255), Color.White, closeness * 0.6f);
			float length = 26f + 46f * closeness;
			float thickness = System.MathF.Max(2f, 5f - 2.5f * closeness);

			spriteBatch.Draw(pixel, start, null, color * alpha, rotation, new Vector2(1f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
		}
	}

	/// <summary>Reactions to a hostile enemy being hit: player regeneration, death explosions and spawned enemies.</summary>
	internal static void OnEnemyHit(Enemy enemy)
	{
		GameSession session = GameSession.GetInstance();
		Modifiers? modifiers = BiomeData.CurrentBiome;

		if (modifiers == null || enemy == null || enemy.Lane >= 0) return;

		Caster player = session.player;

		if (modifiers.RegenRatio > 0f && player != null && !player.IsDead2())
			player.AbsorbDamage(System.Math.Max(1L, (long)(player.GetSpawnTicks() * modifiers.RegenRatio)));

		if (modifiers.ExplodesOnDeath && !enemy.IsBoosted() && session.IsLevelActive && player != null && !player.IsDead2())
		{
			session.GetParticleSystem()?.SpawnExplosionParticles(enemy.Position, 14, new Color(255, 110, 45), 1.3f);
			session.GetParticleSystem()?.SpawnShockwaveRing(enemy.Position, 200f, new Color(255, 90, 40), 0.35f, 5f);

			// 40000 is 200 squared, matching the 200 radius of the shockwave ring; the player
			// takes half of BaseDamage.
			if (Vector2.DistanceSquared(player.Position, enemy.Position) < 40000f)
				player.TakeDamage(System.Math.Max(1L, enemy.BaseDamage / 2L), null, null);
		}

		if (modifiers.HitsPerSpawn > 0 && session.IsLevelActive && !enemy.IsBoosted() && !enemy.GetIsBoss() && !enemy.IsAirborne && !enemy.IsVisibleToEnemies && !enemy.IsVisible)
		{
			// The counter is shared across all enemies, so every HitsPerSpawn qualifying hits in
			// total spawn one enemy.
			if (++hitCounter >= modifiers.HitsPerSpawn)
			{
				// The counter resets even if no enemy was spawned.
				hitCounter = 0;

				Enemy? spawned = session.ActiveLevel?.QueueIceClone(enemy);

				if (spawned != null)
				{
					session.GetParticleSystem()?.SpawnUpwardParticles(enemy.Position, 10, new Color(170, 220, 255), 0.8f, 1f);
					FloatingTextManager.Show($"{StringTable.ael()}{spawned.Id}", StringTable.aeM(), enemy.Position + new Vector2(0f, -60f), new Color(170, 220, 255), false, false, null, false, false, 1f, false, 0f);
				}
			}
		}
	}

	private struct Mote
	{
		public Vector2 Position;
		public float Speed;
		public float Thickness;
		public float Length;
		public float Phase;
		public float Alpha;
	}

	private struct OrbitParticle
	{
		public Vector2 Position;
		public Vector2 Velocity;
		public float Age;
		public float Seed;
	}
}

/// <summary>Per-biome configuration of the ambient effects.</summary>
internal sealed class Modifiers
{
	public BiomeKind Behavior;
	public string DisplayName;
	public string Summary;
	public string Tag;
	public Color PrimaryColor;
	public Color SecondaryColor;
	public EvvaBex.ElementType Element;
	public const float BaseWeight = 0.35f;
	public bool IsEnabled;
	public EvvaBex.RoguelikeBiome Biome;
	public string Caption;
	public string Subtitle;
	public App.Rendering.Kind Loot;
	public WeatherType Trigger;
	public string Label;
	public Color? CoreColor;
	public Color? GlowColor;
	public Color? TrailColor;
	public Color? SparkColor;
	public Color? ShadowColor;
	public Color? RimColor;
	public float Potency;
	public float DrainRate;
	public bool FreezesTarget;
	public float RegenRatio;
	public bool ShowsWarning;
	public bool BurnsWhenStill;
	public bool SpawnsPillars;
	public bool BurnsTiles;
	public bool AffectsPlayerTiles;
	public bool AffectsAllTiles;
	public int MaxStacks;
	public int Cooldown;
	public float Threshold;
	public bool IsStackable;
	public float RegenPerSecond;
	public bool ExplodesOnDeath;
	public bool IsHeroOnly;
	public float Weight;
	public bool IsTimed;
	public int HitsPerSpawn;
	public float Reach;
	public bool ImplodesEnemies;
	public bool ChillsNearby;
	public string Prefix;
	public EvvaBex.ElementType[] Elements = System.Array.Empty<EvvaBex.ElementType>();
	public float Jitter = 0.25f;
	public string[] Tags = System.Array.Empty<string>();
	public float Intensity = 1f;
	public float Scale = 1f;
	public float Density = 1f;
	public Color BaseTint = Color.White;
	public Color AltTint = Color.White;
	public float Duration = 1f;
	public float Radius = 1f;
	public float Pulse = 1f;
	public float Falloff = 1f;
	public float Drift = 1f;
	public float Glow = 1f;
	public float Spread = 1f;
	public float Sway = 1f;
	public float Flicker = 1f;
	public string[] Lines = System.Array.Empty<string>();
	public string[] Cues = System.Array.Empty<string>();
	public string[] Hints = System.Array.Empty<string>();
	// Lets the hero aura outlast the spawn ticks in this biome.
	public bool IsCorrupted;

	// Names other classes read these fields by.
	internal EvvaBex.ElementType[] lib => Elements;
	internal App.Rendering.Kind TerrainKind => Loot;
	internal Color TerrainTint => BaseTint;
	internal string TopTextureName => Caption;
	internal string SideTextureName => Subtitle;
}
