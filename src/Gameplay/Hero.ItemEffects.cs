/*
 * Applies the hero's per-hit item and skill effects to a struck creature, runs the hero's timed
 * item abilities each frame, and casts items from the Allies list at enemies or buildings.
 * ApplyItemEffects runs a fixed sequence of independent blocks, each gated on a trait count,
 * ability or timer; they add damage, slows, marks, area hits and visuals. UpdateCooldowns counts
 * down the shared cooldown fields and fires burst, volley, bonus and empower abilities when
 * enemies are near. AutoCastItems and TryCastAt both choose a target through FindTarget and hand
 * off to CastOn. SpawnBurstAndQueueHits builds a SpiralEffect and queues its callbacks on
 * DelayedActions, and ReleasePendingDetonation uses it for its stored-damage blast.
 */
namespace Gameplay {
	public partial class Hero {
		/// <summary>
		/// The blocks run in source order, and earlier blocks can kill the target. Only the Tempest
		/// and Conduit blocks re-check target.HasHealth() and stop early. Every other block keeps
		/// running after its own damage, so later effects may still be applied to a creature that
		/// has just lost its health.
		/// </summary>
		private void ApplyItemEffects(global::Game.Creature target) {
			// A null or already dead target skips every block, including counters such as
			// lightningTicks that would otherwise advance.
			if (target == null || !target.HasHealth()) {
				return;
			}
			ParticleSystem holyParticles;
			global::Microsoft.Xna.Framework.Color holyColor;
			global::Microsoft.Xna.Framework.Vector2 holyPosition;
			// Extra hit for 30% of damage output, with a minimum of 1. For example, output 10
			// gives 3, and output 2 truncates 0.6 to 0, which is raised to 1.
			if (this.LastHitWasProc && this.HasUniqueItem(Localization.LocalizedText.vo())) {
				global::Gameplay.MainGame.Instance().ApplyDamage(target, 3f, global::System.Math.Max(1L, (long)(this.GetDamageOutput() * 0.3)));
				holyParticles = global::Gameplay.MainGame.Instance().Particles();
				holyColor = new global::Microsoft.Xna.Framework.Color(255, 236, 160);
				holyPosition = this.GetAnchorPosition(target);
				holyParticles?.SpawnDivinePillar(holyPosition, 14, global::Microsoft.Xna.Framework.Color.White, holyColor, 260f, 30f);
				holyParticles?.SpawnShockwaveRing(holyPosition, Hero.RingRadius, holyColor, 0.3f, 4f);
			}
			// The trait is selected by the raw enum value 100 rather than a named member.
			var echoCount = this.CountTrait((EvvaBex.ItemTrait)100);
			if (echoCount > 0 && this.LastHitWasProc && this.GetAttackRateBonus() > 0f && this.LastHitDamage > 0L) {
				var echoPosition = this.GetAnchorPosition(target);
				// Scales the last hit by attack-rate bonus times trait count, capped at 3. For
				// example, LastHitDamage 200 with bonus 0.5 and count 2 gives 200, while bonus 2
				// and count 2 hits the cap and gives 600.
				var echoDamage = global::System.Math.Max(1L, (long)(this.LastHitDamage * global::System.Math.Min(3d, (double)this.GetAttackRateBonus() * echoCount)));
				var echoColor = new global::Microsoft.Xna.Framework.Color(255, 120, 200);
				ParticleSystem echoParticles = global::Gameplay.MainGame.Instance().Particles();
				echoParticles?.SpawnShockwaveRing(echoPosition, 240f, echoColor, 0.35f, 8f);
				echoParticles?.SpawnGlowingExplosionParticles(echoPosition, 8, echoColor, 0.9f);
				this.ApplyAreaHit(echoPosition, 240f, echoDamage, 0f, global::Gameplay.MainGame.Instance().tileMap, 8);
			}
			if (this.CurseTimer > 0f && this.CountTrait(EvvaBex.ItemTrait.Hunter) > 0) {
				// A mark counts as new when the target has no entry or its expiry is at or before
				// Clock. Every hit pushes expiry to Clock + 4, so the particles and text show only
				// on the first hit or after a 4-second lapse.
				var isNewMark = !this.markExpiry.TryGetValue(target.Id(), out float expiry) || expiry <= this.Clock;
				this.markExpiry[target.Id()] = this.Clock + 4f;
				// Bounds the dictionary by clearing it entirely past 400 entries, including the
				// entry just written, so the next hit on this target is treated as a new mark.
				if (this.markExpiry.Count > 400) {
					this.markExpiry.Clear();
				}
				if (isNewMark) {
					var markColor = new global::Microsoft.Xna.Framework.Color(255, 80, 200);
					global::Microsoft.Xna.Framework.Vector2 markPosition = this.GetAnchorPosition(target);
					global::Gameplay.MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(markPosition, 8, markColor, 0.9f);
					global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.Yk()}{target.Id()}", Localization.LocalizedText.xG(), markPosition + new global::Microsoft.Xna.Framework.Vector2(0f, -80f), markColor, false, false, null, false, false, 1f, false, 0f);
				}
			}
			int tempestCount = this.CountTrait(EvvaBex.ItemTrait.Tempest);
			if (tempestCount > 0) {
				// lightningTicks counts every hit while Tempest is held, and each fifth hit
				// strikes. The strike deals output times tempestCount with no upper cap.
				int ticks = ++this.lightningTicks;
				if (ticks % 5 == 0) {
					ParticleSystem tempestParticles = global::Gameplay.MainGame.Instance().Particles();
					var tempestColor = new global::Microsoft.Xna.Framework.Color(140, 210, 255);
					global::Microsoft.Xna.Framework.Vector2 strikePosition = this.GetAnchorPosition(target);
					tempestParticles?.SpawnLightningArc(strikePosition + new global::Microsoft.Xna.Framework.Vector2(80f, -720f), strikePosition, tempestColor, 2.4f);
					tempestParticles?.SpawnDivinePillar(strikePosition, 24, global::Microsoft.Xna.Framework.Color.White, tempestColor, 520f, 40f);
					tempestParticles?.SpawnShockwaveRing(strikePosition, 320f, tempestColor, 0.5f, 12f);
					tempestParticles?.SpawnShockedStatic(strikePosition);
					global::Gameplay.MainGame.Instance().Camera?.A(3f, 0.2f);
					this.ApplyDamage(target, global::System.Math.Max(1L, this.GetDamageOutput() * tempestCount));
					global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.YL()}{this.GetLevel()}", Localization.LocalizedText.Yl(), strikePosition + new global::Microsoft.Xna.Framework.Vector2(0f, -90f), tempestColor, false, false, null, false, false, 1f, false, 0f);
					// If the strike killed the target, every remaining block is skipped for this
					// hit.
					if (!target.HasHealth()) {
						return;
					}
				}
			}
			int glacierCount = this.CountTrait(EvvaBex.ItemTrait.Glacier);
			if (glacierCount > 0) {
				// The factor drops 0.15 per Glacier count with a floor of 0.4. One item gives
				// 0.85, four give 0.4, and five would give 0.25 but is clamped to 0.4.
				global::Gameplay.MainGame.Instance().MoveEntity(target, global::System.Math.Max(0.4f, 1f - 0.15f * glacierCount), 2f);
				int hits, previousHits;
				// Hits are keyed by target.Id(), so targets returning the same value share one
				// count.
				hits = (this.hitCounts.TryGetValue(target.Id(), out previousHits) ? previousHits : 0) + 1;
				// On the fourth counted hit the count resets to 0 before being stored below. This
				// makes the cycle repeat every four hits, with a stronger MoveEntity call (0.01
				// for 1) plus frost visuals on that hit.
				if (hits >= 4) {
					hits = 0;
					var frostColor = new global::Microsoft.Xna.Framework.Color(150, 225, 255);
					global::Microsoft.Xna.Framework.Vector2 frostPosition = this.GetAnchorPosition(target);
					global::Gameplay.MainGame.Instance().MoveEntity(target, 0.01f, 1f);
					ParticleSystem frostParticles = global::Gameplay.MainGame.Instance().Particles();
					frostParticles?.SpawnCrystalCage(frostPosition, 1f, frostColor, 8, 90f, Hero.RingRadius);
					frostParticles?.SpawnFrostShards(frostPosition, 16, global::Microsoft.Xna.Framework.Color.LightCyan);
					frostParticles?.SpawnShockwaveRing(frostPosition, 220f, frostColor, 0.4f, 8f);
					global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.YM()}{target.Id()}", Localization.LocalizedText.bY(), frostPosition + new global::Microsoft.Xna.Framework.Vector2(0f, -80f), frostColor, false, false, null, false, false, 1f, false, 0f);
				}
				this.hitCounts[target.Id()] = hits;
				// Same 400-entry bound as markExpiry; clearing drops every target's partial count.
				if (this.hitCounts.Count > 400) {
					this.hitCounts.Clear();
				}
			}
			int conduitCount = this.CountTrait(EvvaBex.ItemTrait.Conduit);
			if (conduitCount > 0) {
				// novaTicks is separate from lightningTicks, so Tempest and Conduit keep
				// independent every-fifth-hit cycles even when both are held.
				int ticks = ++this.novaTicks;
				if (ticks % 5 == 0) {
					ParticleSystem novaParticles = global::Gameplay.MainGame.Instance().Particles();
					var novaColor = new global::Microsoft.Xna.Framework.Color(140, 210, 255);
					global::Microsoft.Xna.Framework.Vector2 novaCenter = this.GetAnchorPosition(target);
					long novaDamage = global::System.Math.Max(1L, (long)(this.GetDamageOutput() * Hero.GlowAlpha * conduitCount));
					int arcCount = 0;
					foreach (global::Game.Creature other in this.GetUnitsById().Values) {
						if (other != target && other.HasHealth() && this.IsValidTarget(other)) {
							global::Microsoft.Xna.Framework.Vector2 otherPosition = this.GetAnchorPosition(other);
							// Creatures at exactly 1000 units are included, since only a distance
							// greater than 1000 is excluded.
							if (!(global::Microsoft.Xna.Framework.Vector2.Distance(novaCenter, otherPosition) > 1000f)) {
								// Only the first 14 creatures in range get arc visuals, but every
								// creature in range takes nova damage; arcCount keeps increasing
								// past 14.
								if (arcCount++ < 14) {
									novaParticles?.SpawnLightningArc(novaCenter, otherPosition, novaColor, 1.6f);
									novaParticles?.SpawnShockedStatic(otherPosition);
								}
								this.ApplyDamage(other, novaDamage);
							}
						}
					}
					novaParticles?.SpawnShockwaveRing(novaCenter, 1000f, novaColor, 0.7f, 14f);
					novaParticles?.SpawnNovaPulse(novaCenter, 1000f, novaColor, 60, 560f, 30, 1.1f);
					global::Gameplay.MainGame.Instance().Camera?.A(4f, 0.25f);
					global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.xV()}{this.GetLevel()}", Localization.LocalizedText.Ym(), novaCenter + new global::Microsoft.Xna.Framework.Vector2(0f, -100f), novaColor, false, false, null, false, false, 1f, false, 0f);
					// Returns when the target died during the nova, although the nova itself does
					// not damage the target.
					if (!target.HasHealth()) {
						return;
					}
				}
			}
			int redemptionCount = this.CountTrait(EvvaBex.ItemTrait.Redemption);
			// Redemption needs at least one of: a positive kill count, brand stacks, or Skill.a.
			// It then calls RestoreHealth on the target with the item count as the amount.
			if (redemptionCount > 0 && (this.GetKillCount() > 0L || this.BrandStacks > 0 || this.HasAbility(global::Gameplay.Skill.a))) {
				global::Gameplay.MainGame.Instance().RestoreHealth(target, redemptionCount);
				global::Gameplay.MainGame.Instance().Particles()?.SpawnUpwardParticles(this.GetAnchorPosition(target), 4, new global::Microsoft.Xna.Framework.Color(120, 220, 90), Hero.GlowAlpha, 1f);
			}
			if (this.StunTimer > 0f) {
				var chainColor = new global::Microsoft.Xna.Framework.Color(140, 210, 255);
				global::Microsoft.Xna.Framework.Vector2 chainOrigin = this.GetAnchorPosition(target);
				long chainDamage = global::System.Math.Max(1L, (long)(this.GetDamageOutput() * 0.6));
				int chained = 0;
				// Chains to at most 3 other living valid creatures within 600 units, for 60% of
				// output each. Which three are chosen follows the iteration order of
				// GetUnitsById().Values, not distance.
				foreach (var other in this.GetUnitsById().Values) {
					if (other != target && other.HasHealth() && this.IsValidTarget(other) && !(global::Microsoft.Xna.Framework.Vector2.Distance(chainOrigin, this.GetAnchorPosition(other)) > 600f)) {
						global::Gameplay.MainGame.Instance().Particles()?.SpawnLightningArc(chainOrigin, this.GetAnchorPosition(other), chainColor, 1.4f);
						this.ApplyDamage(other, chainDamage);
						if (++chained >= 3) {
							break;
						}
					}
				}
			}
			int wardingCount = this.CountTrait(EvvaBex.ItemTrait.Warding);
			if (wardingCount > 0 && this.statusTimers.Count > 0) {
				// Keys are copied into the reusable expiredKeys list so the loop that writes
				// values walks that list instead of the dictionary's own key collection.
				this.expiredKeys.Clear();
				foreach (var key in this.statusTimers.Keys) {
					this.expiredKeys.Add(key);
				}
				foreach (var key in this.expiredKeys) {
					// Each timer drops by 0.2 per Warding count, floored at 0. With two items, 1.0
					// becomes 0.6 and 0.3 becomes 0.
					this.statusTimers[key] = global::System.Math.Max(0f, this.statusTimers[key] - 0.2f * wardingCount);
				}
			}
			// These branches are exclusive: Skill.a gives 40% of output, and only without it does
			// a positive kill count become the damage directly.
			if (this.HasAbility(global::Gameplay.Skill.a)) {
				global::Gameplay.MainGame.Instance().ApplyDamage(target, 3f, global::System.Math.Max(1L, (long)(this.GetDamageOutput() * 0.4f)));
			} else if (this.GetKillCount() > 0L) {
				global::Gameplay.MainGame.Instance().ApplyDamage(target, 3f, this.GetKillCount());
			}
			int pocketCount = this.CountTrait(EvvaBex.ItemTrait.PocketDimension);
			// Stacks on top of the branch above, dealing kill count times PocketDimension count,
			// but only on a proc hit.
			if (pocketCount > 0 && this.LastHitWasProc && this.GetKillCount() > 0L) {
				global::Gameplay.MainGame.Instance().ApplyDamage(target, 3f, this.GetKillCount() * pocketCount);
			}
			if (this.CountTrait(EvvaBex.ItemTrait.Radiance) > 0) {
				// Every third qualifying hit resets the counter and deals twice the output to
				// every living valid creature within DefaultRange of the hero's position. The
				// range is measured from the hero, not the target, and the target itself is
				// included.
				int counter = ++this.lightningCounter;
				if (counter >= 3) {
					this.lightningCounter = 0;
					var radianceColor = new global::Microsoft.Xna.Framework.Color(140, 220, 255);
					long radianceDamage = global::System.Math.Max(1L, (long)(this.GetDamageOutput() * 2f));
					int struck = 0;
					ParticleSystem radianceParticles = global::Gameplay.MainGame.Instance().Particles();
					foreach (global::Game.Creature other in this.GetUnitsById().Values) {
						if (other.HasHealth() && this.IsValidTarget(other) && !(global::Microsoft.Xna.Framework.Vector2.Distance(this.Position, other.Position) > Hero.DefaultRange)) {
							this.ApplyDamage(other, radianceDamage);
							// Visuals are limited to the first 10 creatures struck; damage is not.
							if (struck < 10) {
								radianceParticles?.SpawnLightningArc(other.Position + new global::Microsoft.Xna.Framework.Vector2(180f, -900f), other.Position, radianceColor, 1.1f);
								radianceParticles?.SpawnGlowingExplosionParticles(other.Position, 4, radianceColor, 0.7f);
							}
							struck++;
						}
					}
					// Camera shake and text appear only when at least one creature was hit.
					if (struck > 0) {
						global::Gameplay.MainGame.Instance().Camera?.A(5f, 0.2f);
						global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.YN()}{this.GetLevel()}", Localization.LocalizedText.Yn(), this.Position + new global::Microsoft.Xna.Framework.Vector2(0f, -210f), radianceColor, false, false, null, false, false, 1.4f, false, 0f);
					}
				}
			}
			if (this.BrandStacks > 0) {
				// Damage is output × 0.2 × BrandStacks / 3. Output 300 with 3 stacks gives 60, and
				// output 10 with 1 stack gives 0.67, which truncates to 0 and is raised to 1.
				long brandDamage = global::System.Math.Max(1L, (long)(this.GetDamageOutput() * 0.2 * this.BrandStacks / 3d));
				global::Gameplay.MainGame.Instance().ApplyDamage(target, 3f, brandDamage);
				global::Gameplay.MainGame.Instance().Particles()?.SpawnFlameJet(this.GetAnchorPosition(target), 4);
			}
			if (this.HasAbility(global::Gameplay.Skill.B)) {
				// The factor is 1 minus 0.35 times the ability multiplier, floored at 0.3. A
				// multiplier of 1 gives 0.65, and 2 gives 0.3.
				global::Gameplay.MainGame.Instance().MoveEntity(target, global::System.Math.Max(0.3f, 1f - 0.35f * this.GetAbilityMultiplier(global::Gameplay.Skill.B)), 1.5f);
			}
			if (this.HasAbility(global::Gameplay.Skill.c)) {
				// pulseCounter2 advances on every hit while Skill.c is held, and each third hit
				// calls ChainLightning.
				this.pulseCounter2++;
				if (this.pulseCounter2 % 3 == 0) {
					this.ChainLightning(target);
				}
			}
			if (this.HasAbility(global::Gameplay.Skill.N) && this.statusTimers.Count > 0) {
				// Unlike the Warding block, only timers still above 0 are lowered. The reduced
				// flag makes the particle appear only when something actually changed.
				float reduction = 0.5f * this.GetAbilityMultiplier(global::Gameplay.Skill.N);
				this.expiredKeys.Clear();
				foreach (string key in this.statusTimers.Keys) {
					this.expiredKeys.Add(key);
				}
				bool reduced = false;
				foreach (string key in this.expiredKeys) {
					if (this.statusTimers[key] > 0f) {
						this.statusTimers[key] = global::System.Math.Max(0f, this.statusTimers[key] - reduction);
						reduced = true;
					}
				}
				if (reduced) {
					global::Gameplay.MainGame.Instance().Particles()?.SpawnGlowingParticles(this.Position, 1, Hero.AccentColor, 0.35f);
				}
			}
			// Hidden targets are exempt from ScheduleRemoval and its visuals.
			if (this.HasAbility(global::Gameplay.Skill.I) && !target.IsHidden) {
				global::Gameplay.MainGame.Instance().ScheduleRemoval(target);
				ParticleSystem voidParticles = global::Gameplay.MainGame.Instance().Particles();
				voidParticles?.SpawnExplosionParticles(this.GetAnchorPosition(target), 12, new global::Microsoft.Xna.Framework.Color(200, 120, 255), 0.9f);
				voidParticles?.SpawnSpiralParticles(this.GetAnchorPosition(target), 10, new global::Microsoft.Xna.Framework.Color(230, 180, 255), 0.7f);
			}
			if (this.HasAbility(global::Gameplay.Skill.J)) {
				// The amount is output × 0.3 × multiplier / 3, with a minimum of 1. For example,
				// output 100 with multiplier 1 gives 10.
				global::Gameplay.MainGame.Instance().ApplyHealing(target, 3f, global::System.Math.Max(1L, (long)(this.GetDamageOutput() * 0.3f * this.GetAbilityMultiplier(global::Gameplay.Skill.J) / 3f)));
				global::Gameplay.MainGame.Instance().Particles()?.SpawnUpwardParticles(this.GetAnchorPosition(target), 5, new global::Microsoft.Xna.Framework.Color(120, 220, 90), Hero.GlowAlpha, 1f);
			}
		}
		private void UpdateCooldowns(float deltaTime) {
			MainGame game = global::Gameplay.MainGame.Instance();
			// Returns before any countdown, so all cooldowns freeze while the world is not ready
			// or the hero is dead.
			if (!game.IsWorldReady() || this.IsDead()) {
				return;
			}
			// Timers are decremented only while positive and can end slightly below zero. The <= 0
			// checks below treat that the same as zero.
			if (this.EmpowerTimer > 0f) {
				this.EmpowerTimer -= deltaTime;
			}
			if (this.burstCooldown > 0f) {
				this.burstCooldown -= deltaTime;
			}
			if (this.volleyCooldown > 0f) {
				this.volleyCooldown -= deltaTime;
			}
			if (this.echoCooldown > 0f) {
				this.echoCooldown -= deltaTime;
			}
			if (this.goldenCooldown > 0f) {
				this.goldenCooldown -= deltaTime;
			}
			// Countdowns above still run under a death mark or world flag; only the ability
			// triggers below are suppressed.
			if (this.DeathMarkTimer > 0f || this.HasWorldFlag()) {
				return;
			}
			global::Microsoft.Xna.Framework.Color burstColor = new global::Microsoft.Xna.Framework.Color(185, 110, 255);
			if (game.HasBlade && this.burstCooldown <= 0f) {
				global::System.Collections.Generic.List<global::Game.Creature> nearby = this.FindTargetsNear(this.Position, 400f);
				// The cooldown is set only when enemies are found, so with no one within 400 units
				// the burst is retried on every frame.
				if (nearby.Count > 0) {
					this.burstCooldown = 12f;
					long burstDamage = global::System.Math.Max(1L, (long)(this.GetDamageOutput() * 0.75));
					foreach (global::Game.Creature enemy in nearby) {
						this.ApplyDamage(enemy, burstDamage);
					}
					this.PlayExplosionEffect(this.Position, burstColor, 1.3f);
					this.SpawnRadialBurst(this.Position, 400f, burstColor);
					global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.YO()}{this.GetLevel()}", Localization.LocalizedText.Yo(), this.Position + new global::Microsoft.Xna.Framework.Vector2(0f, -170f), burstColor, false, false, null, false, false, 1.2f, false, 0f);
				}
			}
			if (game.HasShield && this.volleyCooldown <= 0f) {
				global::System.Collections.Generic.List<global::Game.Creature> inRange = this.FindTargetsNear(this.Position, 1200f);
				if (inRange.Count > 0) {
					this.volleyCooldown = 10f;
					long boltDamage = global::System.Math.Max(1L, (long)(this.GetDamageOutput() * 0.4));
					// Six bolts cycle through the found targets: with two targets they alternate,
					// and with one target all six aim at it.
					for (int i = 0; i < 6; i++) {
						global::Microsoft.Xna.Framework.Vector2 direction = inRange[i % inRange.Count].Position - this.Position;
						// A target on top of the hero would give a zero vector, which cannot be
						// normalized, so UnitX is used instead.
						if (direction.LengthSquared() < 1f) {
							direction = global::Microsoft.Xna.Framework.Vector2.UnitX;
						}
						direction.Normalize();
						this.QueueBolt(this.Position, direction, boltDamage, 1.1f, 1400f);
					}
					this.PlayExplosionEffect(this.Position, new global::Microsoft.Xna.Framework.Color(140, 210, 255), 0.8f);
				}
			}
			if (game.HasBoots && this.echoCooldown <= 0f && this.FindTargetsNear(this.Position, 1500f).Count > 0) {
				this.echoCooldown = 20f;
				// Adds 25% of max health (minimum 1) to BonusAccumulator. DrainTimer is raised to
				// at least 4 but never shortened.
				long bonus = global::System.Math.Max(1L, (long)(this.GetMaxHealth() * 0.25));
				this.BonusAccumulator += bonus;
				this.DrainTimer = global::System.Math.Max(this.DrainTimer, 4f);
				this.SpawnBossAura(new global::Microsoft.Xna.Framework.Color(110, 220, 255));
			}
			if (game.HasCloak && this.goldenCooldown <= 0f && this.FindTargetsNear(this.Position, 900f).Count > 0) {
				// A 45-second cooldown that sets EmpowerTimer to 8, which the countdown at the top
				// of this method then runs down.
				this.goldenCooldown = 45f;
				this.EmpowerTimer = 8f;
				this.SpawnBossAura(new global::Microsoft.Xna.Framework.Color(255, 215, 0));
				this.SpawnBurstAndQueueHits(this.Position, 500f, new global::Microsoft.Xna.Framework.Color(255, 215, 0));
				global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.YP()}{this.GetLevel()}", Localization.LocalizedText.Yp(), this.Position + new global::Microsoft.Xna.Framework.Vector2(0f, -200f), new global::Microsoft.Xna.Framework.Color(255, 215, 0), false, false, null, false, false, 1.6f, false, 0f);
			}
		}
		private void AutoCastItems(float deltaTime) {
			// Item countdowns below are skipped entirely when Allies is empty, which is harmless
			// since there are no items to update.
			if (this.Allies.Count == 0) {
				return;
			}
			global::Game.DungeonMap map = global::Gameplay.MainGame.Instance().tileMap;
			float range = this.GetSearchRange();
			bool busy = this.AttackController.IsPlaying();
			// Outside a ready and active world auto-casting is always on; the settings toggle
			// applies only when both checks pass.
			bool autoCast = !global::Gameplay.MainGame.Instance().IsWorldReady() || !global::Gameplay.MainGame.Instance().IsActive2() || EvvaBex.Settings.SettingsManager.Current.ItemAbilityAutoCast;
			foreach (global::f.Item item in this.Allies) {
				if (!IsTargetable(item)) {
					continue;
				}
				// While item.R() is positive, the item gets R() minus deltaTime through E and is
				// skipped, so it cannot cast on this frame.
				if (item.R() > 0f) {
					item.E(item.R() - deltaTime);
					continue;
				}
				// An item whose g() equals YQ() is held back while health is above 30% of max. For
				// example, with max 1000 it waits until health is 300 or less.
				if (!autoCast || (item.g() == Localization.LocalizedText.YQ() && this.GetMaxHealth() > 0L && this.GetHealth() > (long)(this.GetMaxHealth() * 0.3)) || busy || this.IsCastBlocked()) {
					continue;
				}
				(global::Game.Creature enemy, global::Boss.GameContext building) = this.FindTarget(this.Position, range, map);
				if (enemy == null && building == null) {
					continue;
				}
				this.CastOn(item, enemy, building, range, map);
				// Setting busy after a cast limits each call to one cast, while later items still
				// get their R() countdown above.
				busy = true;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private float GetSearchRange() {
			if (!global::Gameplay.MainGame.Instance().IsWorldReady()) {
				// Outside a ready world the search range is the larger of MoveSpeed() and 400;
				// inside it the range is a fixed 3000.
				return global::System.Math.Max(this.MoveSpeed(), 400f);
			}
			return 3000f;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private bool IsCastBlocked() => this.DeathMarkTimer > 0f || this.FrostTimer > 0f || this.HasWorldFlag() || (global::Boss.TrialManager.IsPenaltyActive() && this == global::Gameplay.MainGame.Instance().Hero);
		/// <summary>
		/// An item qualifies when J() is true or g() returns a non-empty string.
		/// </summary>
		private static bool IsTargetable(global::f.Item item) => item.J() || !string.IsNullOrEmpty(item.g());
		/// <summary>
		/// Returns the shared droppedItems list, which is cleared on every call and holds at most
		/// the first 10 targetable items. A caller holding the list across calls will see its
		/// contents replaced.
		/// </summary>
		internal global::System.Collections.Generic.List<global::f.Item> TakeTargetBatch() {
			this.droppedItems.Clear();
			foreach (var item in this.Allies) {
				if (this.droppedItems.Count >= 10) {
					break;
				}
				if (IsTargetable(item)) {
					this.droppedItems.Add(item);
				}
			}
			return this.droppedItems;
		}
		internal bool TryCastAt(global::f.Item item, global::Microsoft.Xna.Framework.Vector2? aimPoint) {
			// Rejects items not in Allies, so only the hero's own items can be cast this way.
			if (item == null || this.IsDead() || !IsTargetable(item) || !this.Allies.Contains(item)) {
				return false;
			}
			if (item.R() > 0f || this.IsCastBlocked()) {
				return false;
			}
			global::Game.DungeonMap map = global::Gameplay.MainGame.Instance().tileMap;
			float range = this.GetSearchRange();
			global::Game.Creature enemy = null;
			global::Boss.GameContext building = null;
			if (aimPoint.HasValue) {
				(enemy, building) = this.FindTarget(aimPoint.Value, range, map);
				int tileSize = map?.TileSize() ?? 300;
				// Targets found near the aim point are discarded if they lie beyond range from the
				// hero. Buildings are measured at their centre, which is myf plus half a tile,
				// using 300 when there is no map.
				if (enemy != null && global::Microsoft.Xna.Framework.Vector2.Distance(this.Position, this.GetAnchorPosition(enemy)) > range) {
					enemy = null;
				}
				if (building != null && global::Microsoft.Xna.Framework.Vector2.Distance(this.Position, building.myf + new global::Microsoft.Xna.Framework.Vector2(tileSize / 2f, tileSize / 2f)) > range) {
					building = null;
				}
			}
			// Falls back to a search around the hero when there was no aim point or nothing valid
			// was found near it.
			if (enemy == null && building == null) {
				(enemy, building) = this.FindTarget(this.Position, range, map);
			}
			if (enemy == null && building == null) {
				global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.Yq()}{this.GetLevel()}", Localization.LocalizedText.YR(), this.Position + new global::Microsoft.Xna.Framework.Vector2(0f, -150f), global::Microsoft.Xna.Framework.Color.Gray, false, false, null, false, false, 1f, false, 0f);
				return false;
			}
			this.CastOn(item, enemy, building, range, map);
			return true;
		}
		private void CastOn(global::f.Item item, global::Game.Creature enemy, global::Boss.GameContext building, float range, global::Game.DungeonMap map) {
			global::Microsoft.Xna.Framework.Vector2 aimPoint;
			// An enemy is preferred over a building when both are present.
			if (enemy != null) {
				aimPoint = this.GetAnchorPosition(enemy);
			}
			else {
				int tileSize = map?.TileSize() ?? 300;
				aimPoint = building.myf + new global::Microsoft.Xna.Framework.Vector2(tileSize / 2f, tileSize / 2f);
			}
			// Cast time is EffectiveHealth × 0.9, clamped between 0.2 and RingThickness. For
			// example, 0.1 gives 0.09, which is raised to 0.2.
			float castTime = global::Microsoft.Xna.Framework.MathHelper.Clamp(this.EffectiveHealth() * 0.9f, 0.2f, Hero.RingThickness);
			this.AttackController.PlayRandomClipFacing(this.ComputeDisplacement(this.Position, aimPoint), castTime);
			// IsOverdrive is true only for the duration of the A call and is reset right after it.
			this.IsOverdrive = true;
			this.A(item, enemy, aimPoint, range, map);
			this.IsOverdrive = false;
			item.E(item.G());
		}
		private void SpawnBurstAndQueueHits(global::Microsoft.Xna.Framework.Vector2 center, float radius, global::Microsoft.Xna.Framework.Color color) {
			var effect = new SpiralEffect { kbk = center, kbl = radius, kbn = color };
			effect.kbj = global::Gameplay.MainGame.Instance().Particles();
			// Without a particle system the method returns before any visuals, the radial burst,
			// the queued actions or the camera shake.
			if (effect.kbj == null) {
				return;
			}
			// kbm is the base colour blended 55% of the way toward white and is used for the
			// brighter layers.
			effect.kbm = global::Microsoft.Xna.Framework.Color.Lerp(effect.kbn, global::Microsoft.Xna.Framework.Color.White, 0.55f);
			effect.kbj.SpawnShockwaveRing(effect.kbk, effect.kbl, effect.kbn, 0.7f, 20f);
			effect.kbj.SpawnGlowingExplosionParticles(effect.kbk, 20, effect.kbm, 1.6f);
			effect.kbj.SpawnExplosionParticles(effect.kbk, 24, global::Microsoft.Xna.Framework.Color.White, 1f);
			effect.kbj.SpawnMeteorShockwave(effect.kbk, effect.kbl, effect.kbn, global::Microsoft.Xna.Framework.Color.Lerp(effect.kbn, global::Microsoft.Xna.Framework.Color.Black, Hero.RingThickness), 1.5f);
			effect.kbj.SpawnNovaPulse(effect.kbk, effect.kbl, effect.kbm, 90, 520f, 50, 1.4f);
			effect.kbj.SpawnDivinePillar(effect.kbk, 26, global::Microsoft.Xna.Framework.Color.White, effect.kbn, 480f, 45f);
			this.SpawnRadialBurst(effect.kbk, effect.kbl * Hero.RingThickness, effect.kbm);
			// Queues four DelayedAction entries, each pairing a value (0.18, 0.14, 0.3 and 0.46)
			// with one of the effect's A, a, B and b methods.
			this.DelayedActions.Add(new DelayedAction { A = 0.18f, jyd = effect.A });
			this.DelayedActions.Add(new DelayedAction { A = 0.14f, jyd = effect.a });
			this.DelayedActions.Add(new DelayedAction { A = 0.3f, jyd = effect.B });
			this.DelayedActions.Add(new DelayedAction { A = 0.46f, jyd = effect.b });
			global::Gameplay.MainGame.Instance().Camera?.A(8f, 0.4f);
		}
		private void ReleasePendingDetonation() {
			// IsDetonating is cleared and the stored damage is zeroed before the blast, so a
			// second call does nothing until new damage is stored.
			if (!this.IsDetonating) {
				return;
			}
			this.IsDetonating = false;
			long storedDamage = this.pendingDetonationDamage;
			this.pendingDetonationDamage = 0L;
			var blastColor = new global::Microsoft.Xna.Framework.Color(255, 200, 90);
			// The blast deals the larger of output and three times the stored damage. Stored 100
			// with output 50 gives 300, and stored 0 still deals the full output.
			long blastDamage = global::System.Math.Max(this.GetDamageOutput(), storedDamage * 3L);
			this.ApplyAreaHit(this.Position, 700f, blastDamage, 0f, global::Gameplay.MainGame.Instance().tileMap, 14);
			this.SpawnBurstAndQueueHits(this.Position, 700f, blastColor);
			global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.XS()}{this.GetLevel()}", Localization.LocalizedText.Yr(), this.Position + new global::Microsoft.Xna.Framework.Vector2(0f, -200f), blastColor, false, false, null, false, false, 1.6f, false, 0f);
		}
	}
}
