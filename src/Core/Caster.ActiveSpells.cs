/*
 * Advances every timed effect of the caster by one frame. Each block in Update checks its own
 * timer or list and subtracts deltaTime; while the effect is active it damages enemies, queues
 * strikes or delayed actions and spawns particles, and it finishes on the frame its timer crosses
 * zero. The blocks run in a fixed order and share the session, its particle system (reached
 * through ?. calls so a null system skips only visuals), its random generator and the active
 * level's enemy table. Every enemy scan skips dead or untargetable enemies, and FindEnemiesInRange
 * applies the same filter for the implosion volley.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Effects2;
using Menus;
using Items;
using App.Strings;
namespace Core
{
    public partial class Caster
	{
		/// <summary>
		/// Called once per frame with elapsed seconds. Each timer is a countdown in seconds, and
		/// its block runs only while the timer is positive.
		/// </summary>
		private void Update(float deltaTime)
		{
			// One comparer is built per frame with this caster as Owner. It sorts implosion
			// targets and is also handed to each meteor strike as its Targeting.
			DistanceComparer targeting = new DistanceComparer();
			targeting.Owner = this;
			GameSession session = GameSession.GetInstance();
			targeting.Particles = session.GetParticleSystem();
			var particles = targeting.Particles;
			Random random = session.random;
			if (cooldownTimer > 0f)
			{
				cooldownTimer -= deltaTime;
			}
			// The heal bolt cooldown only runs down while the heal aura level is positive.
			if (healAuraLevel > 0f)
			{
				healAuraLevel -= deltaTime;
				healBoltCooldown -= deltaTime;
			}

			if (NovaTimer > 0f)
			{
				NovaTimer -= deltaTime;
				if (random.NextDouble() < 0.5)
				{
					particles?.SpawnGlowingParticles(Position, 1, new Color(160, 255, 220), 0.6f);
				}
			}

			if (implosionTimer > 0f)
			{
				implosionTimer -= deltaTime;
				Color implosionColor = new Color(120, 160, 255);
				// Charge grows every implosion frame by the count AbsorbBoltsNear returns within
				// 500 units.
				implosionCharge += BoltEffects.AbsorbBoltsNear(Position, 500f, particles);
				if (random.NextDouble() < 0.6)
				{
					particles?.SpawnImplosion(Position, 500f, 3, implosionColor);
				}
				// The release runs only on the frame the timer crosses zero. The charge is reset
				// afterwards on either branch, so the next implosion starts empty.
				if (implosionTimer <= 0f)
				{
					if (implosionCharge > 0)
					{
						// There is one strike per 5 charge, at least one: charge 12 gives 2
						// strikes. Each strike's damage scales with the whole charge, so
						// novaDamagePerHit 10 and charge 12 give 120.
						int strikeCount = Math.Max(1, implosionCharge / 5);
						long strikeDamage = Math.Max(1L, novaDamagePerHit * implosionCharge);
						List<Enemy> targets = FindEnemiesInRange(Position, 3000f);
						// Sorting puts the nearest enemies first, so they are aimed at first.
						targets.Sort(targeting.CompareByDistance);
						for (int index = 0; index < strikeCount; index++)
						{
							Vector2 direction;
							if (targets.Count > 0)
							{
								// With fewer targets than strikes the modulo wraps around: 3
								// targets and 5 strikes aim at targets 0, 1, 2, 0, 1.
								direction = GetPosition(targets[index % targets.Count]) - Position;
							}
							else
							{
								// With no targets the strikes fan out evenly; 4 strikes go at 0,
								// 90, 180 and 270 degrees.
								float angle = MathHelper.TwoPi * index / strikeCount;
								direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
							}
							QueueStrike(Position, direction, strikeDamage, 2.2f, AuraRadius);
						}
						particles?.SpawnNovaPulse(Position, 500f, implosionColor, 60, 520f, 30, 1.3f);
						particles?.SpawnShockwaveRing(Position, 500f, implosionColor, 0.6f, 12f);
						session.Camera2?.StartShake(5f, BetaFactor);
						string title = $"{StringTable.WF()}{GetLevel()}";
						string subtitle = $"{StringTable.Wf()}{implosionCharge}";
						FloatingTextManager.Show(title, subtitle, Position + new Vector2(0, -190f), implosionColor,
							false, false, null, false, false, 1.5f, false, 0f);
					}
					else
					{
						// With no charge, no strikes fire and only a shorter, dimmer text is
						// shown.
						string title = $"{StringTable.WF()}{GetLevel()}";
						FloatingTextManager.Show(title, StringTable.WG(), Position + new Vector2(0, -150f),
							implosionColor * 0.8f, false, false, null, false, false, 1f, false, 0f);
					}
					implosionCharge = 0;
				}
			}

			if (arcTimer > 0f)
			{
				arcTimer -= deltaTime;
				arcPulseTimer -= deltaTime;
				Color arcColor = new Color(140, 210, 255);
				BoltEffects.SweepBolts(arcStart, arcEnd, 60f, particles);
				Vector2 arcVector = arcEnd - arcStart;
				float arcLengthSquared = arcVector.LengthSquared();
				foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
				{
					if (!enemy.IsAlive() || !IsTargetable(enemy) || hitEnemyIds.Contains(enemy.Id))
					{
						continue;
					}

					Vector2 enemyPosition = GetPosition(enemy);
					// Projects the enemy onto the arc segment as a fraction clamped to 0..1, so
					// enemies past either end measure to the nearer endpoint. A zero-length arc
					// measures from arcStart.
					float along = arcLengthSquared > 0f ? MathHelper.Clamp(Vector2.Dot(enemyPosition - arcStart, arcVector) / arcLengthSquared, 0f, 1f) : 0f;
					Vector2 closestPoint = arcStart + arcVector * along;
					// Hit width grows with enemy level: a level-40 enemy is hit within 90 units.
					if (Vector2.Distance(closestPoint, enemyPosition) > 70f + enemy.Level * 0.5f)
					{
						continue;
					}

					// Enemies are keyed by Id so each is hit at most once per arc. The set is
					// cleared only when the arc ends.
					hitEnemyIds.Add(enemy.Id);
					ApplyHitDamage(enemy, arcDamage);
					// Knockback is applied only to enemies that survive the hit.
					if (enemy.IsAlive())
					{
						session.ApplyKnockback(enemy, 0.01f, 1f);
					}
					particles?.SpawnLightningArc(closestPoint, enemyPosition, arcColor, 1.6f);
					particles?.SpawnShockedStatic(enemyPosition);
				}
				// A visual pulse fires every 0.07 seconds, independent of the damage pass above.
				if (arcPulseTimer <= 0f)
				{
					arcPulseTimer = 0.07f;
					particles?.SpawnLightningArc(arcStart, arcEnd, arcColor, 1.2f + (float) random.NextDouble());
					Vector2 sparkPoint = Vector2.Lerp(arcStart, arcEnd, (float) random.NextDouble());
					particles?.SpawnGlowingParticles(sparkPoint, 2, Color.White, 0.6f);
				}
				if (arcTimer <= 0f)
				{
					hitEnemyIds.Clear();
				}
			}

			if (FrostMotes.Count > 0)
			{
				// Mote damage is 40% of GetCriticalDamage, at least 1, and is computed once for
				// all motes this frame.
				long moteDamage = Math.Max(1L, (long) (GetCriticalDamage() * 0.4));
				Color moteColor = new Color(150, 200, 255);
				// The loop runs backwards so RemoveAt does not shift entries not yet visited.
				for (int index = FrostMotes.Count - 1; index >= 0; index--)
				{
					FlameBolt mote = FrostMotes[index];
					mote.Lifetime -= deltaTime;
					if (mote.Lifetime <= 0f)
					{
						particles?.SpawnGlowingExplosionParticles(mote.Position, 10, moteColor, 0.9f);
						FrostMotes.RemoveAt(index);
						continue;
					}
					mote.Angle += deltaTime * 0.6f;
					// Each mote orbits on an ellipse of 220 by 154 units around the caster. It
					// eases toward its orbit point at deltaTime*5 per frame, capped at 1 so a long
					// frame snaps it there instead of overshooting.
					Vector2 orbitPoint = Position + new Vector2(MathF.Cos(mote.Angle), MathF.Sin(mote.Angle) * 0.7f) * 220f;
					mote.Position = Vector2.Lerp(mote.Position, orbitPoint, Math.Min(1f, deltaTime * 5f));

					mote.Cooldown -= deltaTime;
					if (mote.Cooldown > 0f)
					{
						continue;
					}
					Enemy nearest = null;
					// The search radius is 1400 while ShouldStopTimers is true and 600 otherwise.
					float nearestDistance = ShouldStopTimers() ? 1400f : 600f;
					foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
					{
						if (!enemy.IsAlive() || !IsTargetable(enemy))
						{
							continue;
						}

						float distance = Vector2.Distance(mote.Position, GetPosition(enemy));
						if (distance < nearestDistance)
						{
							nearestDistance = distance;
							nearest = enemy;
						}
					}
					// Without a target, Cooldown stays at or below zero, so the mote searches
					// again next frame.
					if (nearest == null)
					{
						continue;
					}

					// The mote then waits 1.5 times AttackSpeed(), never less than 0.35 seconds.
					mote.Cooldown = Math.Max(0.35f, AttackSpeed() * 1.5f);
					Vector2 targetPosition = GetPosition(nearest);
					// Targets beyond 260 units, or any target while ShouldStopTimers is true, get
					// a queued projectile. Nearer targets take damage at once with a ripple.
					if (ShouldStopTimers() || nearestDistance > 260f)
					{
						QueueStrike(mote.Position, targetPosition - mote.Position, moteDamage, 0.85f, 1600f);
					}
					else
					{
						ApplyHitDamage(nearest, moteDamage);
						SpawnRipple(targetPosition, false);
					}
					particles?.SpawnCustomParticle(mote.Position, new Vector2(0, -60f), 0.25f, moteColor, 6f, 1f, 0f);
				}
			}

			for (int index = TargetMarkers.Count - 1; index >= 0; index--)
			{
				FrostShard shard = TargetMarkers[index];
				shard.Lifetime -= deltaTime;
				Color shardColor = new Color(255, 200, 90);
				if (shard.Lifetime <= 0f)
				{
					particles?.SpawnGlowingExplosionParticles(shard.Position, 14, shardColor, 1f);
					particles?.SpawnShockwaveRing(shard.Position, 200f, shardColor, 0.4f, 8f);
					TargetMarkers.RemoveAt(index);
					continue;
				}
				shard.Cooldown -= deltaTime;
				if (!(shard.Cooldown <= 0f))
				{
					continue;
				}

				Enemy nearest = null;
				// Shards search up to 1400 units regardless of ShouldStopTimers.
				float nearestDistance = 1400f;
				foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
				{
					if (!enemy.IsAlive() || !IsTargetable(enemy))
					{
						continue;
					}

					float distance = Vector2.Distance(shard.Position, GetPosition(enemy));
					if (distance < nearestDistance)
					{
						nearestDistance = distance;
						nearest = enemy;
					}
				}
				if (nearest == null)
				{
					// Without a target the shard retries after 0.1 seconds instead of waiting a
					// full BetaFactor.
					shard.Cooldown = 0.1f;
					continue;
				}

				shard.Cooldown = BetaFactor;
				// The strike starts 60 units above the shard, but its direction is measured from
				// the shard position itself.
				QueueStrike(shard.Position + new Vector2(0, -60f), GetPosition(nearest) - shard.Position, GetCriticalDamage(), 0.9f, 1600f);
				particles?.SpawnGlowingParticles(shard.Position + new Vector2(0, -60f), 2, shardColor, 0.5f);
			}

			for (int index = SpinningBolts.Count - 1; index >= 0; index--)
			{
				HomingFlame flame = SpinningBolts[index];
				Color flameColor = new Color(255, 120, 40);
				// An attached flame rides 20 units above its target and is removed as soon as the
				// target dies. Its lifetime keeps running down.
				if (flame.Target != null)
				{
					if (!flame.Target.IsAlive())
					{
						SpinningBolts.RemoveAt(index);
						continue;
					}
					flame.Lifetime -= deltaTime;
					flame.Position = GetPosition(flame.Target) + new Vector2(0, -20f);
					flame.TickTimer -= deltaTime;
					if (flame.TickTimer <= 0f)
					{
						// Ticks come every half second.
						flame.TickTimer = 0.5f;
						// Each tick deals half of Damage, never less than 1.
						ApplyHitDamage(flame.Target, Math.Max(1L, flame.Damage / 2L));
						if (flame.Target.IsAlive())
						{
							session.ApplyKnockback(flame.Target, 0.01f, 0.6f);
						}
						particles?.SpawnFlameJet(flame.Position, 3);
					}
					if (flame.Lifetime <= 0f)
					{
						particles?.SpawnGlowingExplosionParticles(flame.Position, 8, flameColor, 0.8f);
						SpinningBolts.RemoveAt(index);
					}
					// Attached flames skip the flight and attach logic below.
					continue;
				}

				flame.Lifetime -= deltaTime;
				// Velocity is scaled by 900, so a unit-length Velocity travels 900 units per
				// second.
				flame.Position += flame.Velocity * 900f * deltaTime;
				if (random.NextDouble() < 0.7)
				{
					particles?.SpawnCustomParticle(flame.Position, -flame.Velocity * 120f + new Vector2(0, -40f), BetaFactor, flameColor, 8f, 1f, 0f);
				}
				bool attached = false;
				foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
				{
					// The attach radius grows with level, 90 + Level*0.5 units, and the flame
					// takes the first enemy in table order that qualifies.
					if (!enemy.IsAlive() || !IsTargetable(enemy) || Vector2.Distance(flame.Position, GetPosition(enemy)) > 90f + enemy.Level * 0.5f)
					{
						continue;
					}

					// Attaching gives the flame 4 fresh seconds and sets TickTimer to 0, so its
					// first damage tick lands on the next frame.
					flame.Target = enemy;
					flame.Lifetime = 4f;
					flame.TickTimer = 0f;
					session.ApplyKnockback(enemy, 0.01f, 4f);
					particles?.SpawnGlowingExplosionParticles(GetPosition(enemy), 10, flameColor, 1f);
					FloatingTextManager.Show($"{StringTable.Wg()}{enemy.Id}", StringTable.WH(), GetPosition(enemy) + new Vector2(0, -90f), flameColor,
						false, false, null, false, false, 1f, false, 0f);
					attached = true;
					break;
				}
				// An unattached flame is dropped only once its lifetime runs out.
				if (!attached && flame.Lifetime <= 0f)
				{
					SpinningBolts.RemoveAt(index);
				}
			}

			if (flameTimer > 0f)
			{
				flameTimer -= deltaTime;
				flamePulseTimer -= deltaTime;
				Color sweepColor = new Color(255, 90, 30);
				TileMap grid = session.Grid;
				// If the grid exists and GetParallax is positive, the sweep centres on the grid
				// origin with that value as outer radius. Otherwise it centres on the caster with
				// radius 1600.
				Vector2 center = grid != null && grid.GetParallax() > 0f ? grid.GetOrigin() : Position;
				float outerRadius = grid != null && grid.GetParallax() > 0f ? grid.GetParallax() : 1600f;

				// Only enemies in the outer 400-unit band are hit: with outer radius 1600, enemies
				// 1200 or more from the centre.
				float innerRadius = outerRadius - 400f;
				if (flamePulseTimer <= 0f)
				{
					flamePulseTimer = 0.5f;
					// Each 0.5-second pulse deals half of flameNovaDamage, at least 1.
					long sweepDamage = Math.Max(1L, flameNovaDamage / 2L);
					int jetCount = 0;
					foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
					{
						if (!enemy.IsAlive() || !IsTargetable(enemy))
						{
							continue;
						}

						Vector2 enemyPosition = GetPosition(enemy);
						if (Vector2.Distance(enemyPosition, center) < innerRadius)
						{
							continue;
						}

						ApplyHitDamage(enemy, sweepDamage);
						if (enemy.IsAlive())
						{
							session.ApplyKnockback(enemy, 0.6f, 0.6f);
						}
						// Flame jets are capped at 12 per pulse, but every enemy in the band is
						// still damaged.
						if (jetCount++ < 12)
						{
							particles?.SpawnFlameJet(enemyPosition, 4);
						}
					}
					particles?.SpawnShockwaveRing(center, innerRadius, sweepColor, 0.5f, 10f);
					particles?.SpawnFireNova(center, outerRadius, 40);
				}
			}

			if (meteorsToSpawn > 0)
			{
				meteorTimer -= deltaTime;
				// The loop catches up: a long frame can release several meteors, each adding
				// BetaFactor to the timer.
				while (meteorsToSpawn > 0 && meteorTimer <= 0f)
				{
					DivinePillarStrike strike = new DivinePillarStrike();
					strike.Targeting = targeting;
					meteorTimer += BetaFactor;
					meteorsToSpawn--;

					TileMap grid = session.Grid;
					if (grid != null && grid.GetParallax() > 0f)
					{
						float angle = (float) (random.NextDouble() * MathHelper.TwoPi);
						// Taking the square root of a uniform value spreads centres evenly over
						// the disc's area instead of bunching them at its middle. The disc is kept
						// 120 units inside GetParallax.
						float distance = (float) Math.Sqrt(random.NextDouble()) * (grid.GetParallax() - 120f);
						strike.Center = grid.GetOrigin() + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance;
					}
					else
					{
						// Without such a grid, centres fall in a square of side AuraRadius around
						// the caster.
						strike.Center = Position + new Vector2(
							(float) (random.NextDouble() - 0.5) * AuraRadius,
							(float) (random.NextDouble() - 0.5) * AuraRadius);
					}
					strike.Damage = meteorDamage;
					strike.Targeting.Particles?.SpawnMeteorFallParticles(
						strike.Center + new Vector2(160f, -680f), strike.Center, 5,
						Color.White, new Color(255, 150, 60));
					// The strike's Execute runs after a 0.4-second delay, once the fall particles
					// have been spawned.
					delayedActions.Add(new DelayedAction
					{
						Delay = 0.4f,
						Callback = strike.Execute
					});
				}
			}

			if (ChannelTimer > 0f)
			{
				ChannelTimer -= deltaTime;
				shockwavePulseTimer -= deltaTime;
				// The rumble effect pulses every 0.25 seconds, and only while IsStealthed is true;
				// the timer keeps running down either way.
				if (shockwavePulseTimer <= 0f && IsStealthed())
				{
					shockwavePulseTimer = 0.25f;
					particles?.SpawnUpwardParticles(Position + new Vector2(0, 40f), 5, new Color(200, 190, 160), 0.7f, 1f);
					session.Camera2?.StartShake(1.5f, 0.1f);
				}
				if (ChannelTimer <= 0f)
				{
					particles?.SpawnExplosionParticles(Position, 12, new Color(200, 190, 160), 0.8f);
				}
			}

			if (ChillTimer > 0f)
			{
				ChillTimer -= deltaTime;
				frostSpawnTimer -= deltaTime;
				Color frostColor = new Color(120, 120, 200);
				if (frostSpawnTimer <= 0f)
				{
					// While chill is active, a new zone is dropped at the caster every 0.1 seconds
					// and lasts 2 seconds, leaving a trail.
					frostSpawnTimer = 0.1f;
					frostZones.Add((Position, 2f));
					particles?.SpawnCustomParticle(Position, new Vector2(0, -50f), 0.35f, frostColor, 8f, 1f, 0f);
				}
				if (ChillTimer <= 0f)
				{
					particles?.SpawnGlowingExplosionParticles(Position, 14, frostColor, 1f);
				}
			}

			if (frostZones.Count > 0)
			{
				for (int index = frostZones.Count - 1; index >= 0; index--)
				{
					(Vector2 zonePosition, float zoneTime) = frostZones[index];
					zoneTime -= deltaTime;
					if (zoneTime <= 0f)
					{
						frostZones.RemoveAt(index);
						continue;
					}
					// Tuples are values, so the decremented time has to be written back into the
					// list.
					frostZones[index] = (zonePosition, zoneTime);
					if (random.NextDouble() < 0.25)
					{
						particles?.SpawnCustomParticle(zonePosition + new Vector2((float) (random.NextDouble() - 0.5) * 60f, 0), new Vector2(0, -90f), 0.35f, random.NextDouble() < 0.5 ? new Color(255, 140, 30) : new Color(140, 120, 220), 7f, 1f, 0f);
					}
				}
				// A damage pass runs every 0.25 seconds. The timer only decrements on frames
				// without a pass.
				if (frostDamageTimer <= 0f)
				{
					frostDamageTimer = 0.25f;
					// Zone damage is a quarter of GetCriticalDamage, at least 1.
					long zoneDamage = Math.Max(1L, GetCriticalDamage() / 4L);
					foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
					{
						if (!enemy.IsAlive() || !IsTargetable(enemy))
						{
							continue;
						}

						Vector2 enemyPosition = GetPosition(enemy);
						float reach = 120f + enemy.Level * 0.5f;
						// An enemy inside several zones takes one hit per pass, because the loop
						// breaks at the first zone in reach.
						foreach (var zone in frostZones)
						{
							if (Vector2.Distance(zone.Item1, enemyPosition) > reach)
							{
								continue;
							}

							ApplyHitDamage(enemy, zoneDamage);
							break;
						}
					}
				}
				else
				{
					frostDamageTimer -= deltaTime;
				}
			}

			if (drainBonus > 0f)
			{
				drainBonus -= deltaTime;
				// Fractions of ticks accumulate until a whole one is available. GetSpawnTicks of
				// 100 removes 3 ticks per second.
				drainAccumulator += GetSpawnTicks() * 0.03f * deltaTime;
				if (drainAccumulator >= 1f)
				{
					long drained = (long) drainAccumulator;
					drainAccumulator -= drained;
					// Elapsed ticks drop by the whole part but never below 1, and are left alone
					// if already 1 or less.
					if (GetElapsedTicks() > 1L)
					{
						SetElapsedTicks(Math.Max(1L, GetElapsedTicks() - drained));
					}
				}
				if (random.NextDouble() < 0.4)
				{
					particles?.SpawnCustomParticle(Position + new Vector2((float) (random.NextDouble() - 0.5) * 80f, -40f), new Vector2(0, 120f), 0.4f, new Color(220, 40, 60), 6f, 1f, 0f);
				}
			}

			int cursedCount = 0;
			int plainCursedCount = 0;
			foreach (Items.ItemDefinition ability in Abilities)
			{
				if (ability == null || !ability.IsCursed)
				{
					continue;
				}

				cursedCount++;
				// Only cursed abilities with Effect 0 drive the tick leech; every cursed ability
				// adds to the particle chance.
				if (ability.Effect == 0)
				{
					plainCursedCount++;
				}
			}
			if (cursedCount > 0 && !IsDead2()
				&& (GameSession.GetInstance()?.CanAct() ?? false))
			{
				if (plainCursedCount > 0)
				{
					// The leech scales with the plain cursed count: 2 such abilities and
					// GetSpawnTicks of 100 remove 2 ticks per second.
					leechAccumulator += GetSpawnTicks() * 0.01f * plainCursedCount * deltaTime;
					if (leechAccumulator >= 1f)
					{
						long leeched = (long) leechAccumulator;
						leechAccumulator -= leeched;
						if (GetElapsedTicks() > 1L)
						{
							SetElapsedTicks(Math.Max(1L, GetElapsedTicks() - leeched));
						}
					}
				}
				// The particle chance is 25% per cursed ability, so it is certain at 4 or more.
				if (random.NextDouble() < 0.25 * cursedCount)
				{
					particles?.SpawnCustomParticle(Position + new Vector2((float) (random.NextDouble() - 0.5) * 90f, -30f), new Vector2(0, -90f), 0.6f, Color.DarkOrchid, 5f, 1f, 0f);
				}
			}
		}

		/// <summary>
		/// Returns live, targetable enemies whose distance is at most range, in the enemy table's
		/// iteration order. An empty list means none qualified, and sorting is left to the caller.
		/// </summary>
		private List<Enemy> FindEnemiesInRange(Vector2 center, float range)
		{
			List<Enemy> result = new List<Enemy>();
			foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
			{
				if (enemy.IsAlive() && IsTargetable(enemy) && Vector2.Distance(center, GetPosition(enemy)) <= range)
				{
					result.Add(enemy);
				}
			}

			return result;
		}
    }
}
