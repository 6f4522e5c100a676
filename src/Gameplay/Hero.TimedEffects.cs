/*
 * Advances the hero's timed effects once per frame by subtracting the elapsed time d from a set of
 * countdown fields and, while each is still positive, applying that effect's damage, knockback
 * moves or particles. It covers an implosion that tallies pulled creatures and fires bolts when it
 * runs out, a beam that strikes each creature once, orbiting motes, totems and streaks kept in
 * lists, a flame ring, a meteor queue turned into delayed strikes, a trail of frost zones, and
 * slow health drains. Most target searches walk GetUnitsById and keep creatures that HasHealth and
 * pass IsValidTarget, as FindTargetsNear does within a range. One DistanceComparer owned by the
 * hero serves both the implosion's target sort and every meteor burst.
 */
using System;
using System.Collections.Generic;
using Game;
using Microsoft.Xna.Framework;

namespace Gameplay
{
	public partial class Hero
	{
		private void Update2(float d)
		{
			DistanceComparer comparer = new DistanceComparer();
			comparer.Owner = this;
			MainGame game = MainGame.Instance();
			comparer.Particles = game.Particles();
			// F may be null; every particle call goes through ?. so visuals are skipped then while
			// damage, timers and list updates still run.
			var F = comparer.Particles;
			Random random = game.Rng;
			if (this.warmupTimer > 0f)
			{
				this.warmupTimer -= d;
			}
			// The pulse cooldown only ticks down while the heal aura lasts, so it is frozen
			// whenever the aura is off.
			if (this.HealAuraTimer > 0f)
			{
				this.HealAuraTimer -= d;
				this.HealPulseCooldown -= d;
			}
			if (this.auraTimer > 0f)
			{
				this.auraTimer -= d;
				if (random.NextDouble() < 0.5)
				{
					F?.SpawnGlowingParticles(this.Position, 1, new Color(160, 255, 220), GlowAlpha);
				}
			}
			if (this.implosionTimer > 0f)
			{
				this.implosionTimer -= d;
				Color color = new Color(120, 160, 255);
				// implosionDamage sums what Vortex.Pull returns on every frame of the implosion;
				// that total later sets both the bolt count and the bolt damage.
				this.implosionDamage += global::Boss.Vortex.Pull(this.Position, 500f, F);
				if (random.NextDouble() < 0.6)
				{
					F?.SpawnImplosion(this.Position, 500f, 3, color);
				}
				// The timer only drops inside the positive branch, so this resolution block runs
				// on exactly one frame, the one where the timer crosses zero.
				if (this.implosionTimer <= 0f)
				{
					if (this.implosionDamage > 0)
					{
						// One bolt per five pulled, at least one: a total of 12 gives 12/5 = 2
						// bolts, a total of 3 gives 0 raised to 1; with implosionStrength 4 and
						// total 12 each bolt deals 48.
						int boltCount = Math.Max(1, this.implosionDamage / 5);
						long boltDamage = Math.Max(1L, this.implosionStrength * this.implosionDamage);
						List<Creature> list = this.FindTargetsNear(this.Position, 3000f);
						list.Sort(new Comparison<Creature>(comparer.Compare));
						for (int i = 0; i < boltCount; i++)
						{
							// Bolts cycle through the sorted targets by i % Count, so 5 bolts over
							// 2 targets go to targets 0,1,0,1,0; with no targets they fan evenly
							// round a circle, 4 bolts heading at 0, 90, 180 and 270 degrees.
							Vector2 direction = (list.Count > 0) ? (GetAnchorPosition(list[i % list.Count]) - this.Position) : new Vector2(MathF.Cos(6.2831855f * i / boltCount), MathF.Sin(6.2831855f * i / boltCount));
							this.QueueBolt(this.Position, direction, boltDamage, 2.2f, LeashRange);
						}
						F?.SpawnNovaPulse(this.Position, 500f, color, 60, 520f, 30, 1.3f);
						F?.SpawnShockwaveRing(this.Position, 500f, color, GlowAlpha, 12f);
						game.Camera?.Shake(5f, 0.3f);
						global::Gameplay.Ui.FloatingText.Show($"{global::Localization.LocalizedText.HeroLevelPrefix()}{this.GetLevel()}", $"{global::Localization.LocalizedText.PulledCountPrefix()}{this.implosionDamage}", this.Position + new Vector2(0f, -190f), color, false, false, null, false, false, 1.5f, false, 0f);
					}
					else
					{
						global::Gameplay.Ui.FloatingText.Show($"{global::Localization.LocalizedText.HeroLevelPrefix()}{this.GetLevel()}", global::Localization.LocalizedText.NothingPulled(), this.Position + new Vector2(0f, -150f), color * 0.8f, false, false, null, false, false, 1f, false, 0f);
					}
					// Reset so the next implosion tallies from zero.
					this.implosionDamage = 0;
				}
			}
			if (this.chainTimer > 0f)
			{
				this.chainTimer -= d;
				this.chainPulseTimer -= d;
				Color color2 = new Color(140, 210, 255);
				// The beam pulls along its whole length; unlike the implosion, the return value is
				// not kept.
				global::Boss.Vortex.Pull(this.beamStart, this.beamEnd, BeamLength, F);
				Vector2 segment = this.beamEnd - this.beamStart;
				float lengthSquared = segment.LengthSquared();
				foreach (Creature creature in GetUnitsById().Values)
				{
					// hitIds, keyed by Id(), lets each creature be hit only once per beam. It
					// is cleared only when the beam ends.
					if (creature.HasHealth() && this.IsValidTarget(creature) && !this.hitIds.Contains(creature.Id()))
					{
						Vector2 targetPosition = GetAnchorPosition(creature);
						// Projects the creature onto the beam and clamps to [0,1] so the closest
						// point stays between the ends: start (0,0), end (100,0), creature
						// (150,30) gives 15000/10000 = 1.5, clamped to 1, closest (100,0), about
						// 31.6 away, tested against 70 plus half the creature's width. A
						// zero-length beam uses its start.
						float along = (lengthSquared > 0f) ? MathHelper.Clamp(Vector2.Dot(targetPosition - this.beamStart, segment) / lengthSquared, 0f, 1f) : 0f;
						Vector2 closest = this.beamStart + segment * along;
						if (Vector2.Distance(closest, targetPosition) <= 70f + creature.GetWidth() * 0.5f)
						{
							this.hitIds.Add(creature.Id());
							this.ApplyDamage(creature, this.chainDamage);
							// The move is only applied to creatures that survived the hit.
							if (creature.HasHealth())
							{
								game.MoveEntity(creature, 0.01f, 1f);
							}
							F?.SpawnLightningArc(closest, targetPosition, color2, 1.6f);
							F?.SpawnShockedStatic(targetPosition);
						}
					}
				}
				// Visual pulse only; it repeats every ComboWindowSeconds and deals no damage.
				if (this.chainPulseTimer <= 0f)
				{
					this.chainPulseTimer = ComboWindowSeconds;
					F?.SpawnLightningArc(this.beamStart, this.beamEnd, color2, 1.2f + (float)random.NextDouble());
					Vector2 position = Vector2.Lerp(this.beamStart, this.beamEnd, (float)random.NextDouble());
					F?.SpawnGlowingParticles(position, 2, Color.White, GlowAlpha);
				}
				if (this.chainTimer <= 0f)
				{
					this.hitIds.Clear();
				}
			}
			if (this.Motes.Count > 0)
			{
				// Each mote shot deals 40% of GetDamageOutput truncated, at least 1: an output of
				// 7 gives 2.8, so 2.
				long moteDamage = Math.Max(1L, (long)(GetDamageOutput() * 0.4));
				Color color3 = new Color(150, 200, 255);
				// Walks backward so RemoveAt does not shift an unvisited mote into the current
				// index.
				for (int i = this.Motes.Count - 1; i >= 0; i--)
				{
					OrbitingOrb mote = this.Motes[i];
					mote.Lifetime -= d;
					if (mote.Lifetime <= 0f)
					{
						F?.SpawnGlowingExplosionParticles(mote.Position, 10, color3, 0.9f);
						this.Motes.RemoveAt(i);
					}
					else
					{
						mote.Angle += d * GlowAlpha;
						// The orbit is an ellipse 220 wide and 154 tall around the hero; the mote
						// eases toward it by min(1, 5d) of the gap, about 8% at d = 0.016 and a
						// snap at d of 0.2 or more.
						Vector2 orbitPoint = this.Position + new Vector2(MathF.Cos(mote.Angle), MathF.Sin(mote.Angle) * 0.7f) * 220f;
						mote.Position = Vector2.Lerp(mote.Position, orbitPoint, Math.Min(1f, d * 5f));
						mote.FireTimer -= d;
						if (mote.FireTimer <= 0f)
						{
							Creature nearest = null;
							// The starting distance doubles as the maximum range, 1400 when
							// CanUseSkill is true and 600 otherwise.
							float nearestDistance = CanUseSkill() ? 1400f : 600f;
							foreach (Creature candidate in GetUnitsById().Values)
							{
								if (candidate.HasHealth() && this.IsValidTarget(candidate))
								{
									float distance = Vector2.Distance(mote.Position, GetAnchorPosition(candidate));
									if (distance < nearestDistance)
									{
										nearestDistance = distance;
										nearest = candidate;
									}
								}
							}
							// With no target the FireTimer stays at or below zero, so the mote
							// searches again next frame.
							if (nearest != null)
							{
								// Refire interval is EffectiveHealth times 1.5, but never under
								// 0.35 seconds.
								mote.FireTimer = Math.Max(0.35f, EffectiveHealth() * 1.5f);
								Vector2 targetPosition = GetAnchorPosition(nearest);
								// Targets beyond 260, or any target while CanUseSkill is true, get
								// a bolt; closer ones take the damage directly with a pulse.
								if (CanUseSkill() || nearestDistance > 260f)
								{
									this.QueueBolt(mote.Position, targetPosition - mote.Position, moteDamage, 0.85f, 1600f);
								}
								else
								{
									this.ApplyDamage(nearest, moteDamage);
									this.SpawnPulse(targetPosition, false);
								}
								F?.SpawnCustomParticle(mote.Position, new Vector2(0f, -60f), 0.25f, color3, 6f, 1f, 0f);
							}
						}
					}
				}
			}
			for (int j = this.Totems.Count - 1; j >= 0; j--)
			{
				Bomb totem = this.Totems[j];
				totem.Lifetime -= d;
				Color color4 = new Color(255, 200, 90);
				if (totem.Lifetime <= 0f)
				{
					F?.SpawnGlowingExplosionParticles(totem.Position, 14, color4, 1f);
					F?.SpawnShockwaveRing(totem.Position, 200f, color4, 0.4f, 8f);
					this.Totems.RemoveAt(j);
				}
				else
				{
					totem.FireTimer -= d;
					if (totem.FireTimer <= 0f)
					{
						Creature nearest = null;
						// Totems always search out to 1400, regardless of CanUseSkill.
						float nearestDistance = 1400f;
						foreach (Creature candidate in GetUnitsById().Values)
						{
							if (candidate.HasHealth() && this.IsValidTarget(candidate))
							{
								float distance = Vector2.Distance(totem.Position, GetAnchorPosition(candidate));
								if (distance < nearestDistance)
								{
									nearestDistance = distance;
									nearest = candidate;
								}
							}
						}
						// An idle totem retries every 0.1 seconds; one with a target fires every
						// 0.3 seconds.
						if (nearest == null)
						{
							totem.FireTimer = 0.1f;
						}
						else
						{
							totem.FireTimer = 0.3f;
							// The bolt starts 60 above the totem but aims from the totem's base,
							// and uses full GetDamageOutput rather than the motes' 40%.
							this.QueueBolt(totem.Position + new Vector2(0f, -60f), GetAnchorPosition(nearest) - totem.Position, GetDamageOutput(), 0.9f, 1600f);
							F?.SpawnGlowingParticles(totem.Position + new Vector2(0f, -60f), 2, color4, 0.5f);
						}
					}
				}
			}
			// A streak with no Target is in flight; once it hits a creature it attaches and burns
			// that creature.
			for (int k = this.Streaks.Count - 1; k >= 0; k--)
			{
				ChainLink streak = this.Streaks[k];
				Color color5 = new Color(255, 120, 40);
				if (streak.Target != null)
				{
					// An attached streak whose target has died is dropped with no burst effect.
					if (!streak.Target.HasHealth())
					{
						this.Streaks.RemoveAt(k);
					}
					else
					{
						streak.Lifetime -= d;
						streak.Position = GetAnchorPosition(streak.Target) + new Vector2(0f, -20f);
						streak.TickTimer -= d;
						// TickTimer is reset to 0 on attachment, so the first burn lands on the
						// first attached frame, then every 0.5 seconds for half of Damage, at
						// least 1: Damage 9 burns for 4.
						if (streak.TickTimer <= 0f)
						{
							streak.TickTimer = 0.5f;
							this.ApplyDamage(streak.Target, Math.Max(1L, streak.Damage / 2L));
							if (streak.Target.HasHealth())
							{
								game.MoveEntity(streak.Target, 0.01f, GlowAlpha);
							}
							F?.SpawnFlameJet(streak.Position, 3);
						}
						if (streak.Lifetime <= 0f)
						{
							F?.SpawnGlowingExplosionParticles(streak.Position, 8, color5, 0.8f);
							this.Streaks.RemoveAt(k);
						}
					}
				}
				else
				{
					streak.Lifetime -= d;
					// A flying streak moves Direction times 900 times d each frame.
					streak.Position += streak.Direction * 900f * d;
					if (random.NextDouble() < 0.7)
					{
						F?.SpawnCustomParticle(streak.Position, -streak.Direction * 120f + new Vector2(0f, -40f), 0.3f, color5, 8f, 1f, 0f);
					}
					bool attached = false;
					foreach (Creature candidate in GetUnitsById().Values)
					{
						// Attaches to the first qualifying creature in dictionary order within 90
						// plus half its width, not necessarily the nearest.
						if (candidate.HasHealth() && this.IsValidTarget(candidate) && Vector2.Distance(streak.Position, GetAnchorPosition(candidate)) <= 90f + candidate.GetWidth() * 0.5f)
						{
							streak.Target = candidate;
							streak.Lifetime = 4f;
							streak.TickTimer = 0f;
							game.MoveEntity(candidate, 0.01f, 4f);
							F?.SpawnGlowingExplosionParticles(GetAnchorPosition(candidate), 10, color5, 1f);
							global::Gameplay.Ui.FloatingText.Show($"{global::Localization.LocalizedText.IgnitedPrefix()}{candidate.Id()}", global::Localization.LocalizedText.BurnPrimed(), GetAnchorPosition(candidate) + new Vector2(0f, -90f), color5, false, false, null, false, false, 1f, false, 0f);
							attached = true;
							break;
						}
					}
					// A flying streak that expires on the same frame it attaches is kept, since
					// attaching resets Lifetime to 4.
					if (!attached && streak.Lifetime <= 0f)
					{
						this.Streaks.RemoveAt(k);
					}
				}
			}
			if (this.flameTimer > 0f)
			{
				this.flameTimer -= d;
				this.flameTickTimer -= d;
				Color color6 = new Color(255, 90, 30);
				DungeonMap map = game.tileMap;
				// The ring follows the map's Origin2 and Zoom when a map exists with positive
				// Zoom, otherwise the hero's position and 1600.
				Vector2 center = (map != null && map.Zoom() > 0f) ? map.Origin2() : this.Position;
				float outerRadius = (map != null && map.Zoom() > 0f) ? map.Zoom() : 1600f;
				float innerRadius = outerRadius - 400f;
				if (this.flameTickTimer <= 0f)
				{
					this.flameTickTimer = 0.5f;
					long tickDamage = Math.Max(1L, this.flameDamage / 2L);
					int jetCount = 0;
					foreach (Creature creature in GetUnitsById().Values)
					{
						if (creature.HasHealth() && this.IsValidTarget(creature))
						{
							Vector2 creaturePosition = GetAnchorPosition(creature);
							// Everything at or beyond the inner radius burns, including creatures
							// past the outer radius: outer 1000 gives inner 600, so a creature at
							// 700 or 1500 is hit, and an outer radius under 400 hits every valid
							// creature.
							if (Vector2.Distance(creaturePosition, center) >= innerRadius)
							{
								this.ApplyDamage(creature, tickDamage);
								if (creature.HasHealth())
								{
									game.MoveEntity(creature, GlowAlpha, GlowAlpha);
								}
								// Only the first 12 burned creatures get a jet effect each tick;
								// damage is not capped.
								if (jetCount++ < 12)
								{
									F?.SpawnFlameJet(creaturePosition, 4);
								}
							}
						}
					}
					F?.SpawnShockwaveRing(center, innerRadius, color6, 0.5f, 10f);
					F?.SpawnFireNova(center, outerRadius, 40);
				}
			}
			if (this.meteorsRemaining > 0)
			{
				this.meteorTimer -= d;
				// The loop catches up after long frames while += 0.3 keeps the spacing: a timer of
				// -0.5 launches two meteors (-0.5 to -0.2 to 0.1).
				while (this.meteorsRemaining > 0 && this.meteorTimer <= 0f)
				{
					FlameBurstEffect burst = new FlameBurstEffect();
					burst.Context = comparer;
					this.meteorTimer += 0.3f;
					this.meteorsRemaining--;
					DungeonMap map2 = game.tileMap;
					if (map2 != null && map2.Zoom() > 0f)
					{
						float angle = (float)(random.NextDouble() * 6.2831854820251465);
						// Taking the square root of the uniform draw spreads strikes evenly over
						// the disc's area, out to Zoom minus 120.
						float radius = (float)Math.Sqrt(random.NextDouble()) * (map2.Zoom() - 120f);
						burst.Target = map2.Origin2() + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
					}
					else
					{
						// Without a usable map, strikes land in a square LeashRange wide centred
						// on the hero.
						burst.Target = this.Position + new Vector2((float)(random.NextDouble() - 0.5) * LeashRange, (float)(random.NextDouble() - 0.5) * LeashRange);
					}
					burst.Damage = this.meteorDamage;
					F?.SpawnMeteorFallParticles(burst.Target + new Vector2(160f, -680f), burst.Target, 5, Color.White, new Color(255, 150, 60));
					// The strike is deferred 0.4 seconds through DelayedActions; the burst object
					// carries Target and Damage until Strike runs.
					List<DelayedAction> actions = this.DelayedActions;
					DelayedAction action = new DelayedAction();
					action.Delay = 0.4f;
					action.Callback = new Action(burst.Strike);
					actions.Add(action);
				}
			}
			if (this.DazeTimer > 0f)
			{
				this.DazeTimer -= d;
				this.blastPulseTimer -= d;
				// Daze pulses and shakes only while IsStunned2 holds, at most every 0.25 seconds.
				if (this.blastPulseTimer <= 0f && IsStunned2())
				{
					this.blastPulseTimer = 0.25f;
					F?.SpawnUpwardParticles(this.Position + new Vector2(0f, 40f), 5, new Color(200, 190, 160), 0.7f, 1f);
					game.Camera?.Shake(1.5f, 0.1f);
				}
				if (this.DazeTimer <= 0f)
				{
					F?.SpawnExplosionParticles(this.Position, 12, new Color(200, 190, 160), 0.8f);
				}
			}
			if (this.AttackCooldown > 0f)
			{
				this.AttackCooldown -= d;
				this.frostPulseTimer -= d;
				Color color7 = new Color(120, 120, 200);
				if (this.frostPulseTimer <= 0f)
				{
					// Every 0.1 seconds the hero drops a frost zone at its position lasting 2
					// seconds, so about 20 zones trail behind at once.
					this.frostPulseTimer = 0.1f;
					this.frostZones.Add(new ValueTuple<Vector2, float>(this.Position, 2f));
					F?.SpawnCustomParticle(this.Position, new Vector2(0f, -50f), 0.35f, color7, 8f, 1f, 0f);
				}
				if (this.AttackCooldown <= 0f)
				{
					F?.SpawnGlowingExplosionParticles(this.Position, 14, color7, 1f);
				}
			}
			if (this.frostZones.Count > 0)
			{
				for (int l = this.frostZones.Count - 1; l >= 0; l--)
				{
					ValueTuple<Vector2, float> zone = this.frostZones[l];
					Vector2 zonePosition = zone.Item1;
					float remaining = zone.Item2;
					remaining -= d;
					if (remaining <= 0f)
					{
						this.frostZones.RemoveAt(l);
					}
					else
					{
						// ValueTuple is a struct, so the decremented time must be written back
						// into the list.
						this.frostZones[l] = new ValueTuple<Vector2, float>(zonePosition, remaining);
						if (random.NextDouble() < 0.25)
						{
							F?.SpawnCustomParticle(zonePosition + new Vector2((float)(random.NextDouble() - 0.5) * BeamLength, 0f), new Vector2(0f, -90f), 0.35f, (random.NextDouble() < 0.5) ? new Color(255, 140, 30) : new Color(140, 120, 220), 7f, 1f, 0f);
						}
					}
				}
				// The slow timer only counts down while zones exist; each tick hits a creature at
				// most once, however many zones overlap it, for a quarter of GetDamageOutput, at
				// least 1.
				if (this.frostSlowTimer <= 0f)
				{
					this.frostSlowTimer = 0.25f;
					long zoneDamage = Math.Max(1L, GetDamageOutput() / 4L);
					foreach (Creature creature in GetUnitsById().Values)
					{
						if (creature.HasHealth() && this.IsValidTarget(creature))
						{
							Vector2 creaturePosition = GetAnchorPosition(creature);
							float reach = 120f + creature.GetWidth() * 0.5f;
							foreach (ValueTuple<Vector2, float> zone in this.frostZones)
							{
								if (Vector2.Distance(zone.Item1, creaturePosition) <= reach)
								{
									this.ApplyDamage(creature, zoneDamage);
									break;
								}
							}
						}
					}
				}
				else
				{
					this.frostSlowTimer -= d;
				}
			}
			if (this.BurnTimer > 0f)
			{
				this.BurnTimer -= d;
				// Drains 3% of max health per second, keeping the fraction: max 200 at d = 0.1
				// adds 0.6 per frame, so the second frame removes 1 and keeps 0.2. Health is never
				// taken below 1.
				this.drainAccumulator += GetMaxHealth() * 0.03f * d;
				if (this.drainAccumulator >= 1f)
				{
					long drained = (long)this.drainAccumulator;
					this.drainAccumulator -= drained;
					if (this.GetHealth() > 1L)
					{
						this.SetHealth(Math.Max(1L, this.GetHealth() - drained));
					}
				}
				if (random.NextDouble() < 0.4)
				{
					F?.SpawnCustomParticle(this.Position + new Vector2((float)(random.NextDouble() - 0.5) * 80f, -40f), new Vector2(0f, 120f), 0.4f, new Color(220, 40, 60), 6f, 1f, 0f);
				}
			}
			int activeCount = 0;
			int drainingCount = 0;
			// Counts non-null active allies, and separately those whose Category is 0, which are
			// the ones that drain.
			foreach (global::f.Item item in this.Allies)
			{
				if (item != null && item.IsActive())
				{
					activeCount++;
					if (item.Category() == 0)
					{
						drainingCount++;
					}
				}
			}
			if (activeCount > 0 && !IsDead())
			{
				if (MainGame.Instance()?.IsDeployReady() ?? false)
				{
					if (drainingCount > 0)
					{
						// Each category-0 ally drains 1% of max health per second, with the same
						// fraction carry and floor of 1 as the burn; the particle chance 0.25
						// times activeCount is certain at four or more.
						this.passiveAccumulator += GetMaxHealth() * 0.01f * drainingCount * d;
						if (this.passiveAccumulator >= 1f)
						{
							long drained = (long)this.passiveAccumulator;
							this.passiveAccumulator -= drained;
							if (this.GetHealth() > 1L)
							{
								this.SetHealth(Math.Max(1L, this.GetHealth() - drained));
							}
						}
					}
					if (random.NextDouble() < 0.25 * activeCount)
					{
						F?.SpawnCustomParticle(this.Position + new Vector2((float)(random.NextDouble() - 0.5) * 90f, -30f), new Vector2(0f, -90f), GlowAlpha, Color.DarkOrchid, 5f, 1f, 0f);
					}
				}
			}
		}

		/// <summary>
		/// Collects every living valid target whose anchor lies within range of v, in dictionary
		/// order; the caller sorts the result.
		/// </summary>
		private List<Creature> FindTargetsNear(Vector2 v, float range)
		{
			List<Creature> list = new List<Creature>();
			foreach (Creature creature in GetUnitsById().Values)
			{
				if (creature.HasHealth() && this.IsValidTarget(creature) && Vector2.Distance(v, GetAnchorPosition(creature)) <= range)
				{
					list.Add(creature);
				}
			}
			return list;
		}
	}
}
