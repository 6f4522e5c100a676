/*
 * Applies the caster's combat side effects: on-hit bonuses driven by item trait counts and
 * unlocked stats, timer-driven area attacks from session buffs, automatic ability casting, and a
 * staged blast-wave visual. ApplyItemEffects runs its bonuses in a fixed order against one struck
 * enemy, advancing shared hit counters and per-enemy dictionaries as it goes. UpdateCooldowns and
 * ProcessStatusEffects take an elapsed time and count their timers down by it. SpawnBlastWave
 * plays effects at once and queues the rest on delayedActions, and both UpdateCooldowns and
 * ReleaseStoredCharge use it.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;

namespace Core {
	public partial class Caster {
		/// <summary>
		/// Effects run in a fixed order, and the Stormcaller and LimitBreak branches return early
		/// if the target dies, so the effects after them are skipped on that hit. The counters for
		/// those procs advance on every call while the trait is held, whichever enemy is hit.
		/// </summary>
		private void ApplyItemEffects(Enemy ca) {
			if (ca == null || !ca.IsAlive()) {
				return;
			}
			// Adds 30% of critical damage as a separate hit, at least 1: critical damage 50 gives
			// 15.
			if (LastHitWasCritical && HasFlag(StringTable.Tz())) {
				GameSession.GetInstance().ApplyDamage(ca, 3f, Math.Max(1L, (long)(this.GetCriticalDamage() * 0.3)));
				ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
				Color color = new Color(255, 236, 160);
				Vector2 position = GetPosition(ca);
				particleSystem?.SpawnDivinePillar(position, 14, Color.White, color, 260f, 30f);
				particleSystem?.SpawnShockwaveRing(position, 140f, color, 0.3f, 4f);
			}
			int num = CountTrait(ItemTrait.Shatterpoint);
			// The multiplier is excess cooldown times stack count, capped at 3. With LastDamage
			// 100 and 2 stacks, an excess of 0.5 gives 100 area damage, and an excess of 2 gives
			// 4, capped to 300. The area is centred on the target.
			if (num > 0 && LastHitWasCritical && GetExcessCooldown() > 0f && LastDamage > 0L) {
				Vector2 vector = GetPosition(ca);
				long b = Math.Max(1L, (long)((double)LastDamage * Math.Min(3.0, GetExcessCooldown() * (double)num)));
				Color color2 = new Color(255, 120, 200);
				ParticleSystem particleSystem2 = GameSession.GetInstance().GetParticleSystem();
				particleSystem2?.SpawnShockwaveRing(vector, 240f, color2, 0.35f, 8f);
				particleSystem2?.SpawnGlowingExplosionParticles(vector, 8, color2, 0.9f);
				DamageInArea(vector, 240f, b, 0f, GameSession.GetInstance().Grid, 8);
			}
			if (ChainTimer2 > 0f && CountTrait(ItemTrait.MonsterEdge) > 0) {
				float value;
				// DamageOverTime maps an enemy Id to a pulsePhase deadline. The visual plays only
				// when there is no entry or the deadline has passed, so it shows at most once per
				// 4 units of pulsePhase for each enemy. The deadline is pushed back on every hit.
				bool flag = !DamageOverTime.TryGetValue(ca.Id, out value) || value <= pulsePhase;
				DamageOverTime[ca.Id] = pulsePhase + 4f;
				// Clearing the whole map keeps it at most 400 entries, but it also resets every
				// enemy's throttle.
				if (DamageOverTime.Count > 400) {
					DamageOverTime.Clear();
				}
				if (flag) {
					Color color3 = new Color(255, 80, 200);
					Vector2 vector2 = GetPosition(ca);
					GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(vector2, 8, color3, 0.9f);
					FloatingTextManager.Show(StringTable.vx() + ca.Id, StringTable.Vt(), vector2 + new Vector2(0f, -80f), color3, false, false, null, false, false, 1f, false, 0f);
				}
			}
			int num2 = CountTrait(ItemTrait.StormcallersVerdict);
			if (num2 > 0) {
				lightningCounter++;
				// Fires on every fifth hit. The damage is critical damage times the stack count,
				// at least 1.
				if (lightningCounter % 5 == 0) {
					ParticleSystem particleSystem3 = GameSession.GetInstance().GetParticleSystem();
					Color color4 = new Color(140, 210, 255);
					Vector2 vector3 = GetPosition(ca);
					particleSystem3?.SpawnLightningArc(vector3 + new Vector2(80f, -720f), vector3, color4, 2.4f);
					particleSystem3?.SpawnDivinePillar(vector3, 24, Color.White, color4, 520f, 40f);
					particleSystem3?.SpawnShockwaveRing(vector3, 320f, color4, 0.5f, 12f);
					particleSystem3?.SpawnShockedStatic(vector3);
					GameSession.GetInstance().Camera2?.StartShake(3f, 0.2f);
					this.ApplyHitDamage(ca, Math.Max(1L, GetCriticalDamage() * num2));
					FloatingTextManager.Show(StringTable.vY() + GetLevel(), StringTable.vy(), vector3 + new Vector2(0f, -90f), color4, false, false, null, false, false, 1f, false, 0f);
					// The strike may have killed the target, so the remaining effects stop here.
					if (!ca.IsAlive()) {
						return;
					}
				}
			}
			int num3 = CountTrait(ItemTrait.FrostbiteEdge);
			if (num3 > 0) {
				// Knockback factor is 1 - 0.15 per stack, floored at 0.4. Two stacks give 0.7, and
				// four or more give 0.4.
				GameSession.GetInstance().ApplyKnockback(ca, Math.Max(0.4f, 1f - 0.15f * num3), 2f);
				// A per-enemy hit count: the fourth hit resets it to 0, adds a near-zero knockback
				// and plays the crystal cage visuals. The count is written back below.
				int num4 = (frostHitCounts.TryGetValue(ca.Id, out int value2) ? value2 : 0) + 1;
				if (num4 >= 4) {
					num4 = 0;
					Color color5 = new Color(150, 225, 255);
					Vector2 vector4 = GetPosition(ca);
					GameSession.GetInstance().ApplyKnockback(ca, 0.01f, 1f);
					ParticleSystem particleSystem4 = GameSession.GetInstance().GetParticleSystem();
					particleSystem4?.SpawnCrystalCage(vector4, 1f, color5, 8, 90f, 140f);
					particleSystem4?.SpawnFrostShards(vector4, 16, Color.LightCyan);
					particleSystem4?.SpawnShockwaveRing(vector4, 220f, color5, 0.4f, 8f);
					FloatingTextManager.Show(StringTable.vZ() + ca.Id, StringTable.bY(), vector4 + new Vector2(0f, -80f), color5, false, false, null, false, false, 1f, false, 0f);
				}
				frostHitCounts[ca.Id] = num4;
				if (frostHitCounts.Count > 400) {
					frostHitCounts.Clear();
				}
			}
			int num5 = CountTrait(ItemTrait.LimitBreak);
			if (num5 > 0) {
				novaCounter++;
				if (novaCounter % 5 == 0) {
					ParticleSystem particleSystem5 = GameSession.GetInstance().GetParticleSystem();
					Color color6 = new Color(140, 210, 255);
					Vector2 center = GetPosition(ca);
					// Every fifth hit damages every other living, targetable enemy within 1000 of
					// the target for 0.6 × critical damage × stacks. Critical damage 100 with 2
					// stacks gives 120. Only the first 14 get lightning visuals, but all in range
					// take damage.
					long num6 = Math.Max(1L, (long)(GetCriticalDamage() * 0.6f * num5));
					int num7 = 0;
					foreach (Enemy item in GameSession.GetInstance().ActiveLevel.GetEnemies().Values) {
						if (item != ca && item.IsAlive() && IsTargetable(item)) {
							Vector2 vector5 = GetPosition(item);
							if (!(Vector2.Distance(center, vector5) > 1000f)) {
								if (num7++ < 14) {
									particleSystem5?.SpawnLightningArc(center, vector5, color6, 1.6f);
									particleSystem5?.SpawnShockedStatic(vector5);
								}
								this.ApplyHitDamage(item, num6);
							}
						}
					}
					particleSystem5?.SpawnShockwaveRing(center, 1000f, color6, 0.7f, 14f);
					particleSystem5?.SpawnNovaPulse(center, 1000f, color6, 60, 560f, 30, 1.1f);
					GameSession.GetInstance().Camera2?.StartShake(4f, 0.25f);
					FloatingTextManager.Show(StringTable.vi() + GetLevel(), StringTable.vz(), center + new Vector2(0f, -100f), color6, false, false, null, false, false, 1f, false, 0f);
					if (!ca.IsAlive()) {
						return;
					}
				}
			}
			int num8 = CountTrait(ItemTrait.SoulSiphon);
			if (num8 > 0) {
				// Needs any one of these: a positive time offset, brand stacks, or stat a
				// unlocked. The heal amount is the stack count.
				if (GetTimeOffset() > 0L || BrandStacks > 0 || IsStatUnlocked(Direction.a)) {
					GameSession.GetInstance().RestoreActorHealth(ca, num8);
					GameSession.GetInstance().GetParticleSystem()?.SpawnUpwardParticles(GetPosition(ca), 4, new Color(120, 220, 90), 0.6f, 1f);
				}
			}
			if (ShockTimer > 0f) {
				Color color8 = new Color(140, 210, 255);
				Vector2 center2 = GetPosition(ca);
				// Chains to at most 3 other enemies within 600 of the target, each taking 60% of
				// critical damage. The loop breaks after the third.
				long num9 = Math.Max(1L, (long)(GetCriticalDamage() * 0.6));
				int num10 = 0;
				foreach (Enemy item2 in GameSession.GetInstance().ActiveLevel.GetEnemies().Values) {
					if (item2 != ca && item2.IsAlive() && IsTargetable(item2) && !(Vector2.Distance(center2, GetPosition(item2)) > 600f)) {
						GameSession.GetInstance().GetParticleSystem()?.SpawnLightningArc(center2, GetPosition(item2), color8, 1.4f);
						this.ApplyHitDamage(item2, num9);
						if (++num10 >= 3) {
							break;
						}
					}
				}
			}
			int num11 = CountTrait(ItemTrait.DoubleTime);
			if (num11 > 0 && buffTimers.Count > 0) {
				// The keys are copied into expiredStatuses first, so buffTimers is not written
				// while its Keys are being enumerated. Each timer drops by 0.2 per stack, floored
				// at 0.
				expiredStatuses.Clear();
				foreach (string key in buffTimers.Keys) {
					expiredStatuses.Add(key);
				}
				foreach (string key2 in expiredStatuses) {
					buffTimers[key2] = Math.Max(0f, buffTimers[key2] - 0.2f * num11);
				}
			}
			// These two are exclusive: stat a deals 40% of critical damage, and only without it
			// does a positive time offset deal its own value.
			if (IsStatUnlocked(Direction.a)) {
				GameSession.GetInstance().ApplyDamage(ca, 3f, Math.Max(1L, (long)(GetCriticalDamage() * 0.4f)));
			} else if (GetTimeOffset() > 0L) {
				GameSession.GetInstance().ApplyDamage(ca, 3f, GetTimeOffset());
			}
			int num12 = CountTrait(ItemTrait.TwinnedFate);
			// On critical hits this adds the time offset again, once per stack.
			if (num12 > 0 && LastHitWasCritical && GetTimeOffset() > 0L) {
				GameSession.GetInstance().ApplyDamage(ca, 3f, GetTimeOffset() * num12);
			}
			if (CountTrait(ItemTrait.CriticalMass) > 0) {
				// Uses a counter that resets instead of a modulo, so this fires on every third
				// hit. It damages all living, targetable enemies within 1200 of the caster's own
				// Position, including the struck target, for twice critical damage. Visuals are
				// limited to the first 10 enemies, and the shake and text play only if at least
				// one enemy was hit.
				stormCounter++;
				if (stormCounter >= 3) {
					stormCounter = 0;
					Color color9 = new Color(140, 220, 255);
					ParticleSystem particleSystem7 = GameSession.GetInstance().GetParticleSystem();
					long b2 = Math.Max(1L, (long)(GetCriticalDamage() * 2f));
					int num13 = 0;
					foreach (Enemy item3 in GameSession.GetInstance().ActiveLevel.GetEnemies().Values) {
						if (item3.IsAlive() && IsTargetable(item3) && !(Vector2.Distance(Position, item3.Position) > 1200.0)) {
							this.ApplyHitDamage(item3, b2);
							if (num13 < 10) {
								particleSystem7?.SpawnLightningArc(item3.Position + new Vector2(180f, -900f), item3.Position, color9, 1.1f);
								particleSystem7?.SpawnGlowingExplosionParticles(item3.Position, 4, color9, 0.7f);
							}
							num13++;
						}
					}
					if (num13 > 0) {
						GameSession.GetInstance().Camera2?.StartShake(5f, 0.2f);
						FloatingTextManager.Show(StringTable.WA() + GetLevel(), StringTable.Wa(), Position + new Vector2(0f, -210f), color9, false, false, null, false, false, 1.4f, false, 0f);
					}
				}
			}
			if (BrandStacks > 0) {
				// Scales with brand stacks over 3: critical damage 90 with 3 stacks gives 18.
				long num14 = Math.Max(1L, (long)((double)GetCriticalDamage() * 0.2 * (double)BrandStacks / 3.0));
				GameSession.GetInstance().ApplyDamage(ca, 3f, num14);
				GameSession.GetInstance().GetParticleSystem()?.SpawnFlameJet(GetPosition(ca), 4);
			}
			if (IsStatUnlocked(Direction.B)) {
				// Knockback factor is 1 - 0.35 × the stat multiplier, never below BetaFactor.
				GameSession.GetInstance().ApplyKnockback(ca, Math.Max(BetaFactor, 1f - 0.35f * GetStatMultiplier(Direction.B)), 1.5f);
			}
			if (IsStatUnlocked(Direction.c)) {
				// Links nearby targets on every third hit while stat c is unlocked.
				markCounter++;
				if (markCounter % 3 == 0) {
					this.LinkNearbyTargets(ca);
				}
			}
			if (IsStatUnlocked(Direction.N) && buffTimers.Count > 0) {
				// Only timers that are still positive are reduced, by 0.5 × the multiplier. The
				// particle plays only if at least one timer changed.
				float num15 = 0.5f * GetStatMultiplier(Direction.N);
				expiredStatuses.Clear();
				foreach (string key3 in buffTimers.Keys) {
					expiredStatuses.Add(key3);
				}
				bool flag2 = false;
				foreach (string key4 in expiredStatuses) {
					if (buffTimers[key4] > 0f) {
						buffTimers[key4] = Math.Max(0f, buffTimers[key4] - num15);
						flag2 = true;
					}
				}
				if (flag2) {
					GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingParticles(Position, 1, ArcaneColor, 0.35f);
				}
			}
			// Amplified enemies are not stunned.
			if (IsStatUnlocked(Direction.I) && !ca.isAmplified) {
				GameSession.GetInstance().MarkStunned(ca);
				ParticleSystem particleSystem8 = GameSession.GetInstance().GetParticleSystem();
				particleSystem8?.SpawnExplosionParticles(GetPosition(ca), 12, new Color(200, 120, 255), 0.9f);
				particleSystem8?.SpawnSpiralParticles(GetPosition(ca), 10, new Color(230, 180, 255), 0.7f);
			}
			if (IsStatUnlocked(Direction.J)) {
				// Status damage is critical damage × BetaFactor × multiplier / 3, at least 1.
				GameSession.GetInstance().ApplyStatus(ca, 3f, Math.Max(1L, (long)(GetCriticalDamage() * BetaFactor * GetStatMultiplier(Direction.J) / 3f)));
				GameSession.GetInstance().GetParticleSystem()?.SpawnUpwardParticles(GetPosition(ca), 5, new Color(120, 220, 90), 0.6f, 1f);
			}
		}

		/// <summary>
		/// ca is subtracted from each positive timer, so a timer can end slightly below zero.
		/// Nothing happens without an active layout or when the caster is dead.
		/// </summary>
		private void UpdateCooldowns(float ca) {
			GameSession cb = GameSession.GetInstance();
			if (!cb.HasActiveLayout() || IsDead2()) {
				return;
			}
			if (empowerTimer > 0f) {
				empowerTimer -= ca;
			}
			if (novaCooldown > 0f) {
				novaCooldown -= ca;
			}
			if (lightningCooldown > 0f) {
				lightningCooldown -= ca;
			}
			if (bladeCooldown > 0f) {
				bladeCooldown -= ca;
			}
			if (SpawnTimer > 0f) {
				SpawnTimer -= ca;
			}
			// A running curseTimer blocks all buff attacks, but the timers above still count down.
			// curseTimer itself is not decremented here.
			if (curseTimer > 0f) {
				return;
			}
			Color color = new Color(185, 110, 255);
			// The 12-second cooldown starts only when enemies are found within 400. Otherwise the
			// check repeats on the next call.
			if (cb.HasRushBuff && novaCooldown <= 0f) {
				List<Enemy> list = FindEnemiesInRange(Position, 400f);
				if (list.Count > 0) {
					novaCooldown = 12f;
					long b = Math.Max(1L, (long)(GetCriticalDamage() * 0.75));
					foreach (Enemy item in list) {
						this.ApplyHitDamage(item, b);
					}
					SpawnBurstEffect(Position, color, 1.3f);
					SpawnRingParticles(Position, 400f, color);
					FloatingTextManager.Show(StringTable.WB() + GetLevel(), StringTable.Wb(), Position + new Vector2(0f, -170f), color, false, false, null, false, false, 1.2f, false, 0f);
				}
			}
			if (cb.HasVoidBuff && lightningCooldown <= 0f) {
				List<Enemy> list2 = FindEnemiesInRange(Position, 1200f);
				if (list2.Count > 0) {
					lightningCooldown = 10f;
					long b2 = Math.Max(1L, (long)(GetCriticalDamage() * 0.4));
					// Six strikes cycle through the targets with i % count, so two enemies get
					// alternating strikes, three each.
					for (int i = 0; i < 6; i++) {
						Vector2 vector = list2[i % list2.Count].Position - Position;
						// A zero-length vector is replaced before Normalize so that an enemy
						// standing on the caster still gets a valid direction.
						if (vector.LengthSquared() < 1f) {
							vector = Vector2.UnitX;
						}
						vector.Normalize();
						QueueStrike(Position, vector, b2, 1.1f, 1400f);
					}
					SpawnBurstEffect(Position, new Color(140, 210, 255), 0.8f);
				}
			}
			if (cb.HasStormBuff && bladeCooldown <= 0f && this.FindEnemiesInRange(Position, 1500f).Count > 0) {
				bladeCooldown = 20f;
				// Adds a quarter of the spawn ticks to DivineBank and keeps DivineTimer at 4 or
				// more.
				long val = Math.Max(1L, (long)(GetSpawnTicks() * 0.25));
				DivineBank += val;
				DivineTimer = Math.Max(DivineTimer, 4f);
				SpawnHeroAura(new Color(110, 220, 255));
			}
			if (cb.HasFreezeBuff && SpawnTimer <= 0f && this.FindEnemiesInRange(Position, 900f).Count > 0) {
				// A 45-second cooldown that also starts an 8-second empowerTimer.
				SpawnTimer = 45f;
				empowerTimer = 8f;
				SpawnHeroAura(new Color(255, 215, 0));
				SpawnBlastWave(Position, 500f, new Color(255, 215, 0));
				FloatingTextManager.Show(StringTable.WC() + GetLevel(), StringTable.Wc(), Position + new Vector2(0f, -200f), new Color(255, 215, 0), false, false, null, false, false, 1.6f, false, 0f);
			}
		}

		/// <summary>
		/// Casts at most one ability per call. flag starts from Appearance.IsPlaying and is set
		/// after a cast, yet later items still tick their cooldowns because that step comes before
		/// the flag check.
		/// </summary>
		private void ProcessStatusEffects(float ca) {
			if (Abilities.Count == 0) {
				return;
			}
			TileMap tileMap = GameSession.GetInstance().Grid;
			// Search range is 3000 with an active layout, otherwise ScaledDamage with a floor of
			// 400.
			float num = GameSession.GetInstance().HasActiveLayout() ? 3000f : Math.Max(ScaledDamage(), 400f);
			bool flag = Appearance.IsPlaying;
			foreach (Items.ItemDefinition item in Abilities) {
				if (item.HasModel || !string.IsNullOrEmpty(item.Tooltip)) {
					if (item.CooldownTimer > 0f) {
						item.CooldownTimer = item.CooldownTimer - ca;
						continue;
					}
					// The ability with this tooltip stops casting once elapsed ticks exceed 30% of
					// the spawn ticks.
					if (item.Tooltip == StringTable.WD() && GetSpawnTicks() > 0 && GetElapsedTicks() > (long)(GetSpawnTicks() * 0.3)) {
						continue;
					}
					if (flag || curseTimer > 0f || FrostTimer4 > 0f) {
						continue;
					}
					// If no enemy is found, the cast aims at the centre of the returned b: with no
					// grid the size defaults to 300, so the offset is 150,150.
					var (d, b) = FindNearestTarget(Position, num, tileMap);
					Vector2 vector;
					if (d != null) {
						vector = GetPosition(d);
					}
					else {
						if (b == null) {
							continue;
						}
						int num2 = tileMap?.GetTileSize() ?? 300;
						vector = b.Position + new Vector2(num2 / 2f, num2 / 2f);
					}
					// The cast animation lasts 0.9 × attack speed, clamped to 0.2–0.45. An attack
					// speed of 0.3 gives 0.27.
					float num3 = MathHelper.Clamp(AttackSpeed() * 0.9f, 0.20f, 0.45f);
					Appearance.StartMoving(ToScreenOffset(Position, vector), num3);
					flag = true;
					// BuffActive is true only while CastSpell runs.
					BuffActive = true;
					CastSpell(item, d, vector, num, tileMap);
					BuffActive = false;
					// The cooldown restarts from the item's Radius value.
					item.CooldownTimer = item.Radius;
				}
			}
		}

		/// <summary>
		/// The BlastWave instance carries the centre, radius, colours and emitter for the four
		/// queued callbacks, so it outlives this call until they fire. With no particle system it
		/// returns before any effect, delayed action or camera shake.
		/// </summary>
		private void SpawnBlastWave(Vector2 ca, float cb, Color cc) {
			BlastWave cd = new BlastWave();
			cd.center = ca;
			cd.radius = cb;
			cd.outerColor = cc;
			cd.emitter = GameSession.GetInstance().GetParticleSystem();
			if (cd.emitter == null) {
				return;
			}
			// The inner colour is 55% of the way from the outer colour to white.
			cd.innerColor = Color.Lerp(cd.outerColor, Color.White, 0.55f);
			cd.emitter.SpawnShockwaveRing(cd.center, cd.radius, cd.outerColor, 0.7f, 20f);
			cd.emitter.SpawnGlowingExplosionParticles(cd.center, 20, cd.innerColor, 1.6f);
			cd.emitter.SpawnExplosionParticles(cd.center, 24, Color.White, 1f);
			cd.emitter.SpawnMeteorShockwave(cd.center, cd.radius, cd.outerColor, Color.Lerp(cd.outerColor, Color.Black, 0.45f), 1.5f);
			cd.emitter.SpawnNovaPulse(cd.center, cd.radius, cd.innerColor, 90, 520f, 50, 1.4f);
			cd.emitter.SpawnDivinePillar(cd.center, 26, Color.White, cd.outerColor, 480f, 45f);
			SpawnRingParticles(cd.center, cd.radius * 0.45f, cd.innerColor);
			delayedActions.Add(new DelayedAction {
				Delay = 0.18f,
				Callback = cd.FireRing
			});
			delayedActions.Add(new DelayedAction {
				Delay = 0.14f,
				Callback = cd.FireSpiral
			});
			delayedActions.Add(new DelayedAction {
				Delay = BetaFactor,
				Callback = cd.FlashBurst
			});
			delayedActions.Add(new DelayedAction {
				Delay = 0.46f,
				Callback = cd.FireNova
			});
			GameSession.GetInstance().Camera2?.StartShake(8f, 0.4f);
		}

		/// <summary>
		/// Runs once per pending release. The flag and storedCharge are cleared before any damage
		/// is dealt. Damage is the larger of critical damage and three times the charge: a charge
		/// of 50 with critical damage 120 gives 150.
		/// </summary>
		private void ReleaseStoredCharge() {
			if (!HasPendingRelease) {
				return;
			}
			HasPendingRelease = false;
			long num = storedCharge;
			storedCharge = 0L;
			Color color = new Color(255, 200, 90);
			long b = Math.Max(GetCriticalDamage(), num * 3);
			DamageInArea(Position, 700f, b, 0f, GameSession.GetInstance().Grid, 14);
			SpawnBlastWave(Position, 700f, color);
			FloatingTextManager.Show(StringTable.VG() + GetLevel(), StringTable.Wd(), Position + new Vector2(0f, -200f), color, false, false, null, false, false, 1.6f, false, 0f);
		}
	}
}
