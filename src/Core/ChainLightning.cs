using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

/// <summary>
/// Gives spawned enemies a randomly rolled kit of strike effects and passive traits. Kitted enemies
/// blink around the caster, strike it, leap at it and leave fading afterimage trails. After two
/// minutes every kitted enemy slowly loses health.
/// </summary>
internal static class ChainLightning
{
	/// <summary>
	/// Length of the leap in seconds; Update advances implodeProgress by deltaTime / 0.55, so at 60
	/// fps the leap lasts about 33 frames.
	/// </summary>
	private const float ImplodeDuration = 0.55f;

	/// <summary>
	/// Peak lift of the leap arc, reached halfway through since the lift follows sin(progress *
	/// pi).
	/// </summary>
	private const float ImplodeHeight = 260f;

	/// <summary>
	/// Seconds after the first update with kitted enemies before decay starts; Update compares
	/// against the literal 120.
	/// </summary>
	private const float DecayDelay = 120f;

	private static float elapsed;

	/// <summary>
	/// Starts at 0, so the first decay hit lands on the same tick that elapsed reaches 120.
	/// </summary>
	private static float decayTimer;

	/// <summary>
	/// Keeps the decay notice to one message per run until Reset clears it.
	/// </summary>
	private static bool decayAnnounced;

	/// <summary>
	/// Capped at 40 entries by LeaveTrail; the oldest are dropped first.
	/// </summary>
	private static readonly List<TrailSpark> trails = new List<TrailSpark>();

	private static readonly List<ChainTarget> targets = new List<ChainTarget>();

	private static readonly Color chainColor = new Color(185, 110, 255);

	/// <summary>
	/// An active ability an enemy can roll.
	/// </summary>
	public enum ChainEffect
	{
		/// <summary>Blinks next to the caster and hits hard.</summary>
		Implosion,
		/// <summary>Long range strike.</summary>
		Spark,
		/// <summary>Strike that also slows the caster.</summary>
		Frost,
		/// <summary>Strike that also hexes the caster.</summary>
		Hex,
		/// <summary>Fires a fan of five bolts at the caster.</summary>
		Fan,
		/// <summary>Close range pulse.</summary>
		Nova,
		/// <summary>Heals the enemy when it is below half health.</summary>
		Mend
	}

	/// <summary>
	/// A passive trait an enemy can roll.
	/// </summary>
	public enum ChainTrait
	{
		/// <summary>Regains a share of max health every second.</summary>
		Burning,
		/// <summary>Heals by a share of the damage dealt.</summary>
		Siphon,
		/// <summary>Deals more damage while below 40% health.</summary>
		Execute,
		/// <summary>Recovers a share of health lost since the last tick.</summary>
		Regenerate,
		/// <summary>Fires a ring of bolts every few seconds.</summary>
		Volatile,
		/// <summary>Shorter wait between blinks away from the caster.</summary>
		Tethered
	}

	/// <summary>
	/// Per-enemy state; every timer counts down in Update and an action is ready once its timer is
	/// at or below zero.
	/// </summary>
	private class ChainTarget
	{
		public Enemy Enemy;

		public ChainEffect[] Effects;

		public ChainTrait[] Traits;

		/// <summary>
		/// Parallel to Effects: cooldowns[k] belongs to Effects[k], so both arrays must keep the
		/// same length and order.
		/// </summary>
		public float[] cooldowns;

		public float abilityCooldown;

		public float DamageInfo;

		public float retargetTimer;

		public float reactTimer;

		public float strikeCooldown;

		/// <summary>
		/// Zero means no leap is running; any positive value means a leap is in flight and 1 means
		/// it has landed.
		/// </summary>
		public float implodeProgress;

		public Vector2 implodeFrom;

		public Vector2 implodeTo;

		public float novaTimer;

		/// <summary>
		/// Health seen on the previous tick; Regenerate heals a share of any drop below it.
		/// </summary>
		public long lastHealth;

		public ChainTarget()
		{
		}
	}

	private struct TrailSpark
	{
		public Vector2 Position;

		public float remaining;

		public float lifetime;

		public float progress;

		public Texture2D texture;

		public FrameTextureCache sourceRect;

		public int frame;

		public float depth;
	}

	/// <summary>
	/// Resets all state (kitted enemies, trails and timers).
	/// </summary>
	public static void Reset()
	{
		// Clears the leap lift so an enemy caught mid-leap does not stay raised once it is no
		// longer tracked.
		foreach (ChainTarget target in targets)
		{
			if (target.Enemy != null)
			{
				target.Enemy.Elevation = 0f;
				if (target.Enemy.IsAlive())
				{
					target.Enemy.set_Health(0L);
				}
			}
		}
		// Trails and timers are cleared as well, so the next run's decay waits the full 120
		// seconds again.
		targets.Clear();
		trails.Clear();
		elapsed = 0f;
		decayTimer = 0f;
		decayAnnounced = false;
	}

	/// <summary>
	/// Number of kitted enemies that are still alive.
	/// </summary>
	public static int CountActive
	{
		get
		{
			int num = 0;
			foreach (ChainTarget item in targets)
			{
				if (item.Enemy != null && item.Enemy.IsAlive())
				{
					num++;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Gives a spawned enemy a randomly rolled kit of effects and traits.
	/// </summary>
	/// <param name="enemy">The enemy spawned by the game.</param>
	public static void Attach(Enemy enemy)
	{
		Random random = GameSession.GetInstance().random;
		ChainTarget target = new ChainTarget();
		target.Enemy = enemy;
		// Effects has 7 values and traits 6, so 3 distinct picks each always fill the array.
		target.Effects = Pick<ChainEffect>(random, 3);
		target.Traits = Pick<ChainTrait>(random, 3);
		target.abilityCooldown = 3f;
		target.DamageInfo = 2f;
		target.retargetTimer = 1.5f;
		target.reactTimer = 3f;
		target.strikeCooldown = 4f;
		target.novaTimer = 4f;
		target.lastHealth = enemy.get_Health();
		// Each effect gets its own random first wait of 2 to 6 seconds, so the picked abilities do
		// not all fire together.
		target.cooldowns = new float[target.Effects.Length];
		for (int i = 0; i < target.cooldowns.Length; i++)
		{
			target.cooldowns[i] = 2f + (float)random.NextDouble() * 4f;
		}
		targets.Add(target);
		GameSession session = GameSession.GetInstance();
		// Messages and MessageTimes are filled in pairs, one message and one 0f, here and in Update; keep them
		// paired.
		session.Messages.Add(StringTable.R() + string.Join(StringTable.r(), target.Effects) + StringTable.S() + string.Join(StringTable.r(), target.Traits));
		session.MessageTimes.Add(0f);
	}

	/// <summary>
	/// Picks a distinct set of values from <typeparamref name="T"/> using the game's Random.
	/// </summary>
	private static T[] Pick<T>(Random random, int count) where T : struct, Enum
	{
		List<T> list = new List<T>((T[])Enum.GetValues(typeof(T)));
		// Math.Min keeps count from going past the number of enum values, so a large count returns
		// every value once.
		T[] array = new T[Math.Min(count, list.Count)];
		for (int i = 0; i < array.Length; i++)
		{
			int index = random.Next(list.Count);
			array[i] = list[index];
			// Removing the picked value keeps the picks distinct.
			list.RemoveAt(index);
		}
		return array;
	}

	private static bool HasTrait(ChainTarget target, ChainTrait trait)
	{
		return Array.IndexOf(target.Traits, trait) >= 0;
	}

	/// <summary>
	/// Scales the enemy's damage; Execute raises it while the enemy is below 40% health.
	/// </summary>
	/// <param name="target">The kitted enemy to roll damage for.</param>
	/// <param name="multiplier">Damage multiplier.</param>
	/// <returns>The scaled damage amount, at least 1.</returns>
	private static long ScaleDamage(ChainTarget target, double multiplier)
	{
		double num = target.Enemy.BaseDamage * multiplier;
		// Integer threshold MaxHealth * 2 / 5: MaxHealth 100 gives 40, MaxHealth 7 gives 2. The MaxHealth > 0 check skips
		// Execute when MaxHealth is zero or less.
		if (HasTrait(target, ChainTrait.Execute) && target.Enemy.MaxHealth > 0L && target.Enemy.get_Health() <= target.Enemy.MaxHealth * 2L / 5L)
		{
			num *= 1.5;
		}
		// Floors to at least 1, so a small BaseDamage or multiplier still deals damage.
		return Math.Max(1L, (long)num);
	}

	/// <summary>
	/// Damages the caster; Siphon heals the enemy by a share of the damage.
	/// </summary>
	/// <param name="target">The kitted enemy dealing the hit.</param>
	/// <param name="caster">The caster being hit.</param>
	/// <param name="damage">Damage amount.</param>
	private static void Strike(ChainTarget target, Caster caster, long damage)
	{
		if (caster.IsInvulnerable())
		{
			return;
		}
		caster.TakeDamage(damage, target.Enemy, (Building)null);
		if (HasTrait(target, ChainTrait.Siphon))
		{
			// Siphon returns 40% of the damage: a 25-point hit heals 10.
			Heal(target, (long)(damage * 0.4));
		}
	}

	private static void Heal(ChainTarget target, long amount)
	{
		if (amount <= 0L || !target.Enemy.IsAlive())
		{
			return;
		}
		// Healing never lifts health above MaxHealth.
		target.Enemy.set_Health(Math.Min(target.Enemy.MaxHealth, target.Enemy.get_Health() + amount));
		// Updating lastHealth here keeps Regenerate from treating the heal as a change to react
		// to.
		target.lastHealth = target.Enemy.get_Health();
	}

	/// <summary>
	/// Makes every ready kitted enemy near <paramref name="origin"/> blink sideways and away from it.
	/// </summary>
	/// <param name="origin">The point the enemies move away from.</param>
	public static void ChainFrom(Vector2 origin)
	{
		GameSession session = GameSession.GetInstance();
		if (!session.HasActiveLayout() || targets.Count == 0)
		{
			return;
		}
		foreach (ChainTarget target in targets)
		{
			// Only enemies whose retargetTimer has run out and that are within 480 units of origin
			// react.
			if (target.Enemy != null && target.Enemy.IsAlive() && !(target.retargetTimer > 0f) && !(Vector2.Distance(target.Enemy.Position, origin) > 480f))
			{
				Vector2 val = target.Enemy.Position - origin;
				if (val == Vector2.Zero)
				{
					// Falls back to +X when the enemy sits exactly on origin, since normalizing a
					// zero vector gives NaN.
					val = new Vector2(1f, 0f);
				}
				val.Normalize();
				// Perpendicular to the away direction, with the side picked at random.
				Vector2 val2 = new Vector2(0f - val.Y, val.X) * ((session.random.Next(2) == 0) ? 1f : (-1f));
				// The blink moves 420 units sideways and 120 units further away from origin.
				Blink(target, target.Enemy.Position + val2 * 420f + val * 120f);
				target.retargetTimer = (HasTrait(target, ChainTrait.Tethered) ? 2f : 4.5f);
			}
		}
	}

	private static void Blink(ChainTarget target, Vector2 destination)
	{
		GameSession session = GameSession.GetInstance();
		TileMap map = session.Grid;
		// A GetParallax() of zero or less skips the clamp.
		if (map != null && map.GetParallax() > 0f)
		{
			Vector2 val = destination - map.GetOrigin();
			// Keeps the destination at least 200 units inside the map radius around GetOrigin().
			float num = map.GetParallax() - 200f;
			if (val.Length() > num)
			{
				val.Normalize();
				destination = map.GetOrigin() + val * num;
			}
		}
		Vector2 start = target.Enemy.Position;
		ParticleSystem particleSystem = session.GetParticleSystem();
		// Start-point effects are spawned before Position changes, so they appear where the enemy left
		// from.
		particleSystem?.SpawnTracerLine(start, destination, chainColor, 12);
		particleSystem?.SpawnGlowingExplosionParticles(start, 8, chainColor, 0.7f);
		target.Enemy.Position = destination;
		target.Enemy.ClearPath();
		particleSystem?.SpawnGlowingExplosionParticles(destination, 10, chainColor, 0.9f);
		// Start and destination are both captured before the move, so the trail covers the whole
		// jump.
		LeaveTrail(target, start, destination);
	}

	private static void Implode(ChainTarget target, Caster caster)
	{
		GameSession session = GameSession.GetInstance();
		ParticleSystem particleSystem = session.GetParticleSystem();
		Color flashColor = new Color(235, 70, 45);
		Color dustColor = new Color(210, 175, 110);
		Caster.SpawnBurstEffect(target.Enemy.Position, flashColor, 1.8f);
		particleSystem?.SpawnMeteorShockwave(target.Enemy.Position, 300f, dustColor, new Color(140, 105, 60), 1.1f);
		Caster.SpawnRingParticles(target.Enemy.Position, 300f, dustColor);
		Caster.PlayHitSound(target.Enemy.Position, 0.8f);
		session.Camera2?.StartShake(4f, 0.2f);
		// Hits only a caster within 300 units of the landing point, the same radius as the
		// shockwave.
		if (caster != null && !caster.IsDead2() && Vector2.Distance(target.Enemy.Position, caster.Position) <= 300f)
		{
			Strike(target, caster, ScaleDamage(target, 2.0));
			caster.ApplySlow(0.35f, 1.2f);
		}
	}

	private static void LeaveTrail(ChainTarget target, Vector2 from, Vector2 to)
	{
		AnimatedSprite sprite = target.Enemy.Controller;
		if (sprite == null)
		{
			return;
		}
		var (texture, frames, frame) = sprite.GetFrameInfo();
		if (texture == null || frames == null)
		{
			return;
		}
		float num2 = Vector2.Distance(from, to);
		// Jumps shorter than 40 units leave no trail.
		if (!(num2 < 40f))
		{
			// One afterimage per 45 units, clamped to 4..10: a 200-unit jump gives 4 and a
			// 600-unit jump gives 10.
			int val = Math.Clamp((int)(num2 / 45f), 4, 10);
			for (int i = 0; i < val; i++)
			{
				// (i + 1) / (n + 1) keeps the afterimages strictly between the two ends; with n =
				// 4 they sit at 0.2 to 0.8.
				float num3 = (float)(i + 1) / (float)(val + 1);
				// Afterimages nearer the destination last longer: from 0.26 s at the start up to
				// 0.62 s near the end.
				float num4 = 0.26f + 0.36f * num3;
				trails.Add(new TrailSpark
				{
					Position = Vector2.Lerp(from, to, num3),
					remaining = num4,
					lifetime = num4,
					progress = num3,
					texture = texture,
					sourceRect = frames,
					frame = frame,
					depth = target.Enemy.Level
				});
			}
			if (trails.Count > 40)
			{
				// Drops the oldest afterimages first to hold the list at 40.
				trails.RemoveRange(0, trails.Count - 40);
			}
		}
	}

	/// <summary>
	/// Draws the fading afterimages left behind by blinking enemies.
	/// </summary>
	/// <param name="spriteBatch">The sprite batch to draw with.</param>
	public static void DrawTrails(SpriteBatch spriteBatch)
	{
		foreach (TrailSpark spark in trails)
		{
			if (spark.texture == null || spark.texture.IsDisposed)
			{
				continue;
			}
			// Goes from 1 down toward 0 as the afterimage ages, fading each layer.
			float num = spark.remaining / spark.lifetime;
			Vector2 val = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(spark.Position.X, spark.Position.Y) : spark.Position);
			// The two colored copies spread from 3 to 14 units apart as the afterimage fades.
			float num2 = 3f + 11f * (1f - num);
			Color color = Color.Lerp(new Color(60, 235, 255), new Color(255, 70, 210), spark.progress);
			AnimatedSprite.DrawFrame(spriteBatch, spark.texture, spark.sourceRect, spark.frame, val + new Vector2(0f - num2, 0f), spark.depth, new Color(0, 220, 255) * (0.35f * num), 1f);
			AnimatedSprite.DrawFrame(spriteBatch, spark.texture, spark.sourceRect, spark.frame, val + new Vector2(num2, 0f), spark.depth, new Color(255, 40, 130) * (0.35f * num), 1f);
			AnimatedSprite.DrawFrame(spriteBatch, spark.texture, spark.sourceRect, spark.frame, val, spark.depth, color * (0.55f * num), 1f);
			// Squaring the fade makes the white core vanish before the colored layers.
			AnimatedSprite.DrawFrame(spriteBatch, spark.texture, spark.sourceRect, spark.frame, val, spark.depth, Color.White * (0.3f * num * num), 1f);
		}
	}

	/// <summary>
	/// Ages the trails, ticks every kitted enemy's timers, traits and abilities and, after two
	/// minutes, damages all kitted enemies for 1% of their max health every second.
	/// </summary>
	/// <param name="deltaTime">Elapsed time in seconds since last tick.</param>
	public static void Update(float deltaTime)
	{
		// Walks backwards so RemoveAt does not skip the next entry.
		for (int num = trails.Count - 1; num >= 0; num--)
		{
			TrailSpark value = trails[num];
			value.remaining -= deltaTime;
			if (value.remaining <= 0f)
			{
				trails.RemoveAt(num);
			}
			else
			{
				// TrailSpark is a struct, so the changed copy must be written back into the list.
				trails[num] = value;
			}
		}
		if (targets.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		if (!session.HasActiveLayout())
		{
			// Clears all state as soon as HasActiveLayout() is false.
			Reset();
			return;
		}
		Caster caster = session.player;
		elapsed += deltaTime;
		if (elapsed >= 120f)
		{
			if (!decayAnnounced)
			{
				decayAnnounced = true;
				session.Messages.Add(StringTable.s());
				session.MessageTimes.Add(0f);
			}
			decayTimer -= deltaTime;
			if (decayTimer <= 0f)
			{
				decayTimer = 1f;
				foreach (ChainTarget item in targets)
				{
					if (item.Enemy != null && item.Enemy.IsAlive())
					{
						// 1% of MaxHealth per second, at least 1: MaxHealth 250 loses 2 a second and MaxHealth 50
						// loses 1.
						long num2 = Math.Max(1L, item.Enemy.MaxHealth / 100L);
						item.Enemy.TakeHit(num2, ElementType.None, (Building)null, true, (Color?)null, 1f, false, (Enemy)null, false);
						session.GetParticleSystem()?.SpawnGlowingUpwardParticles(item.Enemy.Position, 4, chainColor, 1.1f);
					}
				}
			}
		}
		// Walks backwards because dead or missing enemies are removed during the loop.
		for (int num3 = targets.Count - 1; num3 >= 0; num3--)
		{
			ChainTarget target = targets[num3];
			if (target.Enemy == null || !target.Enemy.IsAlive())
			{
				if (target.Enemy != null)
				{
					session.Messages.Add(StringTable.T());
					session.MessageTimes.Add(0f);
					session.GetParticleSystem()?.SpawnGlowingSpiralParticles(target.Enemy.Position, 18, chainColor, 1.5f);
				}
				targets.RemoveAt(num3);
				continue;
			}
			for (int i = 0; i < target.cooldowns.Length; i++)
			{
				if (target.cooldowns[i] > 0f)
				{
					target.cooldowns[i] -= deltaTime;
				}
			}
			if (target.abilityCooldown > 0f)
			{
				target.abilityCooldown -= deltaTime;
			}
			if (target.DamageInfo > 0f)
			{
				target.DamageInfo -= deltaTime;
			}
			if (target.retargetTimer > 0f)
			{
				target.retargetTimer -= deltaTime;
			}
			if (target.reactTimer > 0f)
			{
				target.reactTimer -= deltaTime;
			}
			if (target.strikeCooldown > 0f)
			{
				target.strikeCooldown -= deltaTime;
			}
			// While a leap runs, the enemy only moves; traits, strikes and abilities are skipped
			// until it lands.
			if (target.implodeProgress > 0f)
			{
				target.implodeProgress += deltaTime / 0.55f;
				float num4 = Math.Min(1f, target.implodeProgress);
				target.Enemy.Position = Vector2.Lerp(target.implodeFrom, target.implodeTo, num4);
				target.Enemy.Elevation = MathF.Sin(num4 * (float)Math.PI) * 260f;
				target.Enemy.ClearPath();
				if (num4 >= 1f)
				{
					target.implodeProgress = 0f;
					target.Enemy.Elevation = 0f;
					Implode(target, session.player);
				}
				// Refreshing lastHealth during the leap keeps Regenerate from healing damage taken
				// while in the air.
				target.lastHealth = target.Enemy.get_Health();
				continue;
			}
			if (HasTrait(target, ChainTrait.Regenerate) && target.Enemy.get_Health() < target.lastHealth)
			{
				// Returns 20% of health lost since the last tick, at least 1: losing 50 heals 10.
				Heal(target, Math.Max(1L, (long)((target.lastHealth - target.Enemy.get_Health()) * 0.2)));
			}
			if (HasTrait(target, ChainTrait.Burning))
			{
				// 1.5% of MaxHealth per second, at least 1 per tick: MaxHealth 1000 at 1/60 s would give 0.25
				// and is raised to 1.
				Heal(target, Math.Max(1L, (long)(target.Enemy.MaxHealth * 0.015 * deltaTime)));
			}
			target.lastHealth = target.Enemy.get_Health();
			if (HasTrait(target, ChainTrait.Volatile))
			{
				target.novaTimer -= deltaTime;
				// The timer keeps counting below zero while there is no caster, so the ring fires
				// as soon as one exists.
				if (target.novaTimer <= 0f && caster != null && !caster.IsDead2())
				{
					target.novaTimer = 6f;
					for (int j = 0; j < 4; j++)
					{
						// Four bolts a quarter turn apart, each shifted by up to 0.5 radians.
						float num5 = (float)Math.PI * 2f * (float)j / 4f + (float)session.random.NextDouble() * 0.5f;
						BoltEffects.FireBolt(target.Enemy.Position, new Vector2(MathF.Cos(num5), MathF.Sin(num5)), 420f, BoltEffects.BoltKind.Gold, Math.Max(1L, target.Enemy.BaseDamage / 2L), 3f, 22f, 0, 0, 0f, 0f, false);
					}
					Caster.SpawnRingParticles(target.Enemy.Position, 220f, new Color(255, 245, 120));
				}
			}
			if (caster == null || caster.IsDead2())
			{
				continue;
			}
			float num6 = Vector2.Distance(target.Enemy.Position, caster.Position);
			// The strike is checked before the leap and the other abilities, so a close caster
			// always gets it first.
			if (target.reactTimer <= 0f && num6 < 340f)
			{
				Vector2 normalizedDirection_ = caster.Position - target.Enemy.Position;
				if (normalizedDirection_ == Vector2.Zero)
				{
					normalizedDirection_ = new Vector2(1f, 0f);
				}
				normalizedDirection_.Normalize();
				// Lands 260 units past the caster on the line from the enemy, then strikes.
				Blink(target, caster.Position + normalizedDirection_ * 260f);
				Strike(target, caster, ScaleDamage(target, 1.0));
				Caster.SpawnBurstEffect(caster.Position, chainColor, 1.1f);
				Caster.PlayHitSound(caster.Position, 0.7f);
				// 35% of the time the next strike can come after 0.4 s; otherwise it waits 6 s.
				target.reactTimer = session.random.NextDouble() < 0.35 ? 0.4f : 6f;
			}
			else if (target.strikeCooldown <= 0f && num6 > 280f && num6 < 1000f)
			{
				// A tiny positive value starts the leap, since zero means no leap is running.
				target.implodeProgress = 0.0001f;
				target.implodeFrom = target.Enemy.Position;
				target.implodeTo = caster.Position;
				target.strikeCooldown = 8f;
				GameSession.GetInstance().GetParticleSystem()?.SpawnImplosion(target.Enemy.Position, 160f, 16, new Color(235, 70, 45));
			}
			else
			{
				// Blinks only when more than 450 units away, so min(560, distance - 160) is always
				// at least 290.
				if (target.DamageInfo <= 0f && num6 > 450f)
				{
					Vector2 normalizedDirection_2 = caster.Position - target.Enemy.Position;
					normalizedDirection_2.Normalize();
					Blink(target, target.Enemy.Position + normalizedDirection_2 * Math.Min(560f, num6 - 160f));
					target.DamageInfo = 2.5f;
				}
				if (target.abilityCooldown > 0f)
				{
					continue;
				}
				// Effects are tried in rolled order; the first ready one that applies is used.
				for (int k = 0; k < target.Effects.Length; k++)
				{
					if (!(target.cooldowns[k] > 0f) && TryUseEffect(target, k, caster, num6))
					{
						// A used effect starts a shared 2.2 s wait before any effect can be tried
						// again.
						target.abilityCooldown = 2.2f;
						break;
					}
				}
			}
		}
	}

	private static bool TryUseEffect(ChainTarget target, int index, Caster caster, float dist)
	{
		GameSession session = GameSession.GetInstance();
		ParticleSystem particleSystem = session.GetParticleSystem();
		Enemy enemy = target.Enemy;
		ChainEffect effect = target.Effects[index];
		switch (effect)
		{
		case ChainEffect.Implosion:
			if (dist < 250f)
			{
				return false;
			}
			particleSystem?.SpawnImplosion(enemy.Position, 180f, 22, chainColor);
			Vector2 normalizedDirection_ = caster.Position - enemy.Position;
			// Normalizes only a non-zero direction; on zero the blink lands on the caster.
			if (normalizedDirection_ != Vector2.Zero)
			{
				normalizedDirection_.Normalize();
			}
			// Lands 140 units short of the caster, on the enemy's side.
			Blink(target, caster.Position - normalizedDirection_ * 140f);
			Strike(target, caster, ScaleDamage(target, 2.5));
			Caster.SpawnBurstEffect(caster.Position, chainColor, 1.3f);
			Caster.PlayHitSound(caster.Position, 0.7f);
			target.cooldowns[index] = 11f;
			return true;
		case ChainEffect.Spark:
		{
			if (dist > 1400f)
			{
				return false;
			}
			Color color = new Color(255, 225, 120);
			Caster.SpawnTetherBeam(enemy.Position, caster.Position, color);
			Strike(target, caster, ScaleDamage(target, 2.5));
			Caster.SpawnBurstEffect(caster.Position, color, 1.1f);
			target.cooldowns[index] = 10f;
			return true;
		}
		case ChainEffect.Frost:
		{
			if (dist > 1200f)
			{
				return false;
			}
			Color frostColor = new Color(150, 225, 255);
			Caster.SpawnTetherBeam(enemy.Position, caster.Position, frostColor);
			Strike(target, caster, ScaleDamage(target, 1.5));
			caster.ApplySlow(0.45f, 2.5f);
			Caster.SpawnBurstEffect(caster.Position, frostColor, 1.1f);
			target.cooldowns[index] = 9f;
			return true;
		}
		case ChainEffect.Hex:
		{
			if (dist > 1200f)
			{
				return false;
			}
			Color hexColor = new Color(255, 80, 200);
			Caster.SpawnTetherBeam(enemy.Position, caster.Position, hexColor);
			Strike(target, caster, ScaleDamage(target, 1.5));
			caster.ApplyBinding(0.4f, 3f);
			Caster.SpawnBurstEffect(caster.Position, hexColor, 1.1f);
			target.cooldowns[index] = 13f;
			return true;
		}
		case ChainEffect.Fan:
		{
			if (dist > 1500f)
			{
				return false;
			}
			Vector2 normalizedDirection_3 = caster.Position - enemy.Position;
			if (normalizedDirection_3 == Vector2.Zero)
			{
				normalizedDirection_3 = new Vector2(1f, 0f);
			}
			float num = MathF.Atan2(normalizedDirection_3.Y, normalizedDirection_3.X);
			BoltEffects.BoltKind kind = (BoltEffects.BoltKind)session.random.Next(6);
			for (int i = -2; i <= 2; i++)
			{
				// Five bolts 11 degrees apart, covering 44 degrees centered on the caster.
				float num2 = num + (float)i * MathHelper.ToRadians(11f);
				BoltEffects.FireBolt(enemy.Position, new Vector2(MathF.Cos(num2), MathF.Sin(num2)), 560f, kind, Math.Max(1L, ScaleDamage(target, 0.8)), 3.2f, 22f, 0, 0, 0f, 0f, false);
			}
			Caster.SpawnBurstEffect(enemy.Position, BoltEffects.ColorFor(kind), 0.9f);
			target.cooldowns[index] = 9f;
			return true;
		}
		case ChainEffect.Nova:
		{
			if (dist > 300f)
			{
				return false;
			}
			Color color2 = new Color(70, 25, 120);
			particleSystem?.SpawnImplosion(enemy.Position, 300f, 26, color2);
			particleSystem?.SpawnNovaPulse(enemy.Position, 320f, chainColor, 46, 420f, 22, 1f);
			Caster.SpawnRingParticles(enemy.Position, 320f, chainColor);
			Strike(target, caster, ScaleDamage(target, 2.0));
			target.cooldowns[index] = 10f;
			return true;
		}
		case ChainEffect.Mend:
			// Works only at or below half of MaxHealth, and never when MaxHealth is zero or less.
			if (enemy.MaxHealth <= 0L || enemy.get_Health() > enemy.MaxHealth / 2L)
			{
				return false;
			}
			// Heals 18% of MaxHealth: MaxHealth 500 heals 90.
			Heal(target, (long)(enemy.MaxHealth * 0.18));
			particleSystem?.SpawnUpwardParticles(enemy.Position, 22, new Color(255, 245, 180), 2f, 1f);
			Caster.SpawnRingParticles(enemy.Position, 240f, new Color(255, 245, 180));
			target.cooldowns[index] = 24f;
			return true;
		default:
			return false;
		}
	}
}
