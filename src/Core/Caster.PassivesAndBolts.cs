/*
 * Runs the caster's per-frame ability and projectile logic. UpdateAbilities turns elapsed time and
 * movement speed into charge timers, then runs trait- and flag-gated branches that spawn
 * particles, damage or slow nearby enemies, or set building Aggro. UpdateBolts moves every entry
 * in projectiles and resolves hits against enemies, hazard heroes, id targets and buildings, then
 * handles bounces, a one-time return leg and removal. FireBolt and SpawnFanBolts append to that
 * same list, and ShockwaveNova pushes enemies outward on a call counter. TrackNearestTarget
 * chooses between heading back to Anchor, attacking the nearest enemy or queuing a move toward it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core;

public partial class Caster
{
	/// <summary>
	/// Speed above 1 counts as standing here. While standing, chargeAmount accumulates and
	/// chargeTime resets; otherwise chargeTime grows and chargeAmount drops to zero after 0.3. The
	/// later thresholds on chargeTime (0.5, 1.0, 1.5) are therefore measured from the last frame
	/// with speed above 1.
	/// </summary>
	private void UpdateAbilities(float elapsed, float speed)
	{
		// ps may be null, and every spawn in this method either uses ?. or sits inside a ps !=
		// null check.
		ParticleSystem ps = GameSession.GetInstance().GetParticleSystem();
		bool standing = speed > 1.0f;
		if (standing)
		{
			chargeAmount += elapsed;
			chargeTime = 0f;
		}
		else
		{
			chargeTime += elapsed;
			if (chargeTime > 0.3f)
			{
				chargeAmount = 0f;
			}
		}
		// Needs trait 61 and at least 1.5 seconds since the last frame with speed above 1.
		bool meteorCharged = CountTrait((ItemTrait)61) > 0 && !standing && chargeTime >= 1.5f;
		// HasLifeLeechFlag stores the previous state, so the ring and text play once on gaining
		// the state and the burst plays once on losing it.
		if (meteorCharged != HasLifeLeechFlag)
		{
			HasLifeLeechFlag = meteorCharged;
			Color mc = new(210, 200, 170);
			if (meteorCharged)
			{
				ps?.SpawnShockwaveRing(Position, 260f, mc, 0.4f, 8f);
				ps?.SpawnUpwardParticles(Position, 10, mc, 0.9f, 1f);
				FloatingTextManager.Show(StringTable.vI() + GetLevel(), StringTable.So(), Position + new Vector2(0f, -150f), mc, false, false, null, false, false, 1f, false, 0f);
			}
			else
			{
				ps?.SpawnExplosionParticles(Position, 6, mc, 0.5f);
			}
		}
		if (HasLifeLeechFlag)
		{
			// With the half-rate drain and the 0.6 reset, a particle pair spawns about every 1.2
			// seconds. glowTimer is also reset and drained by the HasBulwark branch, so the two
			// cadences interfere when both are active.
			glowTimer -= elapsed * 0.5f;
			if ((double)glowTimer <= 0.0)
			{
				glowTimer = 0.6f;
				ps?.SpawnGlowingParticles(Position, 2, new Color(210, 200, 170), 0.6f);
			}
		}
		int hurricane = CountTrait((ItemTrait)62);
		if (hurricane > 0 && standing)
		{
			// PendingBonus climbs toward 0.6 per stack at 0.06 per stack per second and is never
			// lowered in this method. With 2 stacks the goal is 1.2, reached after 10 seconds from
			// zero.
			float goal = 0.6f * hurricane;
			if (PendingBonus < goal)
			{
				PendingBonus = Math.Min(goal, PendingBonus + 0.06f * hurricane * elapsed);
				sparkCooldown -= elapsed;
				if (sparkCooldown <= 0f && PendingBonus > 0.1f)
				{
					sparkCooldown = 0.15f;
					// The colour moves from the hero colour toward white as PendingBonus nears the
					// goal.
					ps?.SpawnCustomParticle(Position, new Vector2(0f, -50f), 0.3f, Color.Lerp(GetHeroColor(), Color.White, PendingBonus / goal), 6f, 1f, 0f);
				}
			}
		}
		if (explosionTimer > 0f)
		{
			// The particles fire only on the frame the timer crosses zero. Afterwards it stays at
			// or below zero and nothing repeats until it is set positive again.
			explosionTimer -= elapsed;
			if ((double)explosionTimer <= 0.0)
			{
				ps?.SpawnGlowingExplosionParticles(Position, 8, new Color(200, 240, 255), 0.8f);
			}
		}
		if (OverchargeTimer > 0f)
		{
			OverchargeTimer -= elapsed;
			if ((double)OverchargeTimer <= 0.0)
			{
				OverchargeStacks = 0;
				OverchargeTriggered = false;
			}
		}
		// ChargeAmount is a separate field from chargeAmount. It grows by speed times elapsed
		// while standing and is capped at 3000, so charge runs from 0 to 1. Example: speed 300
		// held for 2 seconds adds 600, the release threshold below.
		if (HasPaladinFlag)
		{
			if (standing)
			{
				ChargeAmount = Math.Min(3000f, ChargeAmount + speed * elapsed);
			}

			float charge = ChargeAmount / 3000f;
			chainCooldown -= elapsed;
			if (charge > 0.15f && (double)chainCooldown <= 0.0 && ps != null)
			{
				// Faster charge gives shorter gaps between arcs: about 0.247 at charge 0.15, down
				// to 0.06 at full charge.
				chainCooldown = MathHelper.Lerp(0.28f, 0.06f, charge);
				Color lc = new Color(140, 210, 255);
				Random trng = GameSession.GetInstance().random;
				// Arc endpoints lie on an ellipse squashed to 0.7 vertically, with a radius of 80
				// to 170. The second endpoint is 0.9 to 2.5 radians around from the first.
				float pullRange = 80f + 90f * charge;
				int forks = charge > 0.6f ? 2 : 1;
				for (int f = 0; f < forks; f++)
				{
					float a = (float)(trng.NextDouble() * MathHelper.TwoPi);
					float b2 = a + 0.9f + (float)trng.NextDouble() * 1.6f;
					Vector2 p1 = Position + new Vector2(MathF.Cos(a), MathF.Sin(a) * 0.7f) * pullRange;
					Vector2 p2 = Position + new Vector2(MathF.Cos(b2), MathF.Sin(b2) * 0.7f) * pullRange;
					ps.SpawnLightningArc(p1, p2, lc, 0.8f + 1.2f * charge);
				}
				ps.SpawnShockedStatic(Position);
				ps.SpawnGlowingParticles(Position, charge > 0.5f ? 3 : 1, lc, 0.9f);
				if (charge > 0.9f)
				{
					ps.SpawnCustomParticle(Position,
						new Vector2((float)(trng.NextDouble() - 0.5) * 400f, -320f),
						0.3f, Color.White, 6f, 1f, 0f);
					if (trng.NextDouble() < 0.35)
					{
						ps.SpawnShockwaveRing(Position, 260f, lc, 0.4f, 5f);
					}
				}
			}
			// Release happens after 0.5 seconds without a standing frame, once 600 charge has been
			// stored. Every living, targetable enemy within 750 takes GetCriticalDamage() times
			// ChargeAmount/1000, minimum 1. Example: critical damage 200 at 3000 charge gives 600
			// per enemy. Zeroing ChargeAmount afterwards makes it fire once per charge-up.
			if (!standing && chargeTime >= 0.5f && ChargeAmount >= 600f)
			{
				Color roar = new Color(140, 210, 255);
				long per = Math.Max(1L, (long)(GetCriticalDamage() * (ChargeAmount / 1000f)));
				int arcs = 0;
				foreach (Enemy m in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
				{
					if (m.IsAlive() && IsTargetable(m))
					{
						Vector2 msp = GetPosition(m);
						if (!(Vector2.Distance(Position, msp) > 750f))
						{
							// Only the first eight enemies get arc visuals, but every enemy in
							// range takes the damage.
							if (arcs++ < 8)
							{
								ps?.SpawnLightningArc(Position, msp, roar, 1.8f);
								ps?.SpawnShockedStatic(msp);
							}
							ApplyHitDamage(m, per);
						}
					}
				}
				ps?.SpawnShockwaveRing(Position, 750f, roar, 0.7f, 18f);
				ps?.SpawnNovaPulse(Position, 750f, roar, 70, 520f, 40, 1.2f);
				ps?.SpawnDivinePillar(Position, 24, Color.White, roar, 480f, 45f);
				GameSession.GetInstance().Camera2?.StartShake(6f, 0.3f);
				FloatingTextManager.Show(StringTable.vi() + GetLevel(), StringTable.vJ(), Position + new Vector2(0f, -190f), roar, false, false, null, false, false, 1.6f, false, 0f);
				ChargeAmount = 0f;
			}
		}
		if (HasBleedFlag && GetChargeBonus() > 0.15f && standing)
		{
			// sparkCooldown is shared with the trait 62 branch, so when both run it drains twice
			// per frame and resets to whichever interval fired last.
			sparkCooldown -= elapsed;
			if ((double)sparkCooldown <= 0.0)
			{
				sparkCooldown = 0.12f;
				Color pc = GetChargeBonus() >= 0.5f ? Color.White : GetHeroColor();
				ps?.SpawnCustomParticle(Position, new Vector2(0f, -40f), 0.3f, pc, 7f, 1f, 0f);
				if (GetChargeBonus() >= 0.5f)
				{
					ps?.SpawnGlowingParticles(Position, 2, GetHeroColor(), 0.6f);
				}
			}
		}
		if (HasBulwark && !IsDead2())
		{
			bool charged = chargeTime >= 1.0f;
			// On the first frame of reaching 1.0 seconds the burst plays and glowTimer is zeroed,
			// so the slow pulse below also fires on that same frame. It then repeats every 2
			// seconds.
			if (charged && !HasEchoFlag)
			{
				Color bc = new Color(255, 200, 90);
				ps?.SpawnShockwaveRing(Position, 600f, bc, 0.8f, 16f);
				ps?.SpawnDivinePillar(Position, 30, Color.White, bc, 520f, 60f);
				FloatingTextManager.Show(StringTable.vj() + GetLevel(), StringTable.vK(), Position + new Vector2(0f, -190f), bc, false, false, null, false, false, 1.6f, false, 0f);
				glowTimer = 0f;
			}
			HasEchoFlag = charged;
			if (charged)
			{
				glowTimer -= elapsed;
				if ((double)glowTimer <= 0.0)
				{
					glowTimer = 2f;
					foreach (Enemy m in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
					{
						if (m.IsAlive() && IsTargetable(m) && Vector2.Distance(Position, GetPosition(m)) <= 600f)
						{
							// Applied to each living, targetable enemy within 600 of the caster on
							// each pulse.
							GameSession.GetInstance().SetActorSpeed(m, 2.5f);
						}
					}
					ps?.SpawnShockwaveRing(Position, 600f, new Color(255, 200, 90), 0.9f, 9f);
					ps?.SpawnGlowingUpwardParticles(Position, 8, new Color(255, 220, 130), 1.2f);
				}
			}
		}
		else
		{
			// Clearing the flag when the branch is off or the caster is dead lets the entry burst
			// play again next time.
			HasEchoFlag = false;
		}
		if (HasCurseFlag && !IsDead2())
		{
			bool cons = chargeTime >= 1.5f;
			// Same edge-trigger pattern as the HasBulwark branch, at a 1.5 second threshold, with
			// IsChargeReady as the stored state.
			if (cons && !IsChargeReady)
			{
				ps?.SpawnShockwaveRing(Position, 400f, Color.White, 0.6f, 10f);
				ps?.SpawnGlowingExplosionParticles(Position, 10, Color.White, 0.9f);
				FloatingTextManager.Show(StringTable.vk() + GetLevel(), StringTable.vL(), Position + new Vector2(0f, -190f), Color.White, false, false, null, false, false, 1.6f, false, 0f);
			}
			IsChargeReady = cons;
			if (cons)
			{
				slamTimer -= elapsed;
				if ((double)slamTimer <= 0.0)
				{
					slamTimer = 0.5f;
					ps?.SpawnCustomParticle(Position + new Vector2(0f, -120f), new Vector2(0f, -30f), 0.25f, Color.White, 8f, 1f, 0f);
				}
			}
		}
		else
		{
			IsChargeReady = false;
		}
		if (ExplosionTally > 0 && !IsDead2())
		{
			// One more node than ExplosionTally. Example: a tally of 2 gives 3 nodes, 120 degrees
			// apart on a 240 radius, rotating at 2.4 radians per second.
			int c = ExplosionTally + 1;
			OrbitPhase += elapsed * 2.4f;
			novaTimer2 -= elapsed;
			novaTick -= elapsed;
			// Two independent clocks: novaTick paces the visuals every 0.05 seconds and novaTimer2
			// paces the damage every 0.35 seconds.
			bool slow = novaTimer2 <= 0f;
			if (slow)
			{
				novaTimer2 = 0.35f;
			}
			bool frame = novaTick <= 0f;
			if (frame)
			{
				novaTick = 0.05f;
			}
			for (int i = 0; i < c; i++)
			{
				float angle = OrbitPhase + (float)Math.PI * 2f * i / c;
				Vector2 node = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 240f;
				// Unit tangent to the orbit, so the node particles stream along the direction of
				// rotation.
				Vector2 dir = new Vector2(0f - MathF.Sin(angle), MathF.Cos(angle));
				if (frame && ps != null)
				{
					ps.SpawnGlowingParticles(node, 1, GetHeroColor(), 0.3f);
					ps.SpawnCustomParticle(node, dir * 300f, 0.28f, GetHeroColor(), 8f, 1f, 0f);
					ps.SpawnCustomParticle(node - dir * 20f, dir * 180f, 0.22f, Color.White, 5f, 1f, 0f);
				}
				if (slow)
				{
					// Damage is checked per node. An enemy within 110 of several nodes is hit once
					// by each of them.
					long cdps = Math.Max(1L, GetCriticalDamage() / 2);
					foreach (Enemy m in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
					{
						if (m.IsAlive() && IsTargetable(m) && !(Vector2.Distance(node, GetPosition(m)) > 110f))
						{
							ApplyHitDamage(m, cdps);
							ps?.SpawnGlowingExplosionParticles(GetPosition(m), 4, GetHeroColor(), 0.5f);
						}
					}
				}
			}
		}
		if (ArrowTally > 0 && !IsDead2())
		{
			// The radius grows by 50 per extra stack: a tally of 3 gives 500.
			float wi = 400f + 50f * (ArrowTally - 1);
			quakeTimer -= elapsed;
			quakeTick -= elapsed;
			if ((double)quakeTimer <= 0.0)
			{
				quakeTimer = 0.5f;
				// The factor passed to ApplyKnockback falls by 0.15 per stack and bottoms out at
				// 0.55 from 3 stacks on (1 stack gives 0.85, 2 stacks give 0.7).
				float slowF = Math.Max(0.55f, 1f - 0.15f * ArrowTally);
				foreach (Enemy m in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
				{
					if (m.IsAlive() && IsTargetable(m) && !(Vector2.Distance(Position, GetPosition(m)) > wi))
					{
						GameSession.GetInstance().ApplyKnockback(m, slowF, 0.6f);
					}
				}
			}
			if ((double)quakeTick <= 0.0)
			{
				quakeTick = 1.6f;
				ps?.SpawnShockwaveRing(Position, wi, new Color(120, 220, 255), 1.4f, 7f);
			}
		}
		if (HasFreezeFlag && !IsDead2())
		{
			shockTimer -= elapsed;
			if ((double)shockTimer <= 0.0)
			{
				shockTimer = 0.5f;
				// Every 0.5 seconds each enemy within 280 takes half of the larger of
				// GetTimeOffset() and 15% of critical damage, minimum 1. Example: critical damage
				// 1000 and offset 100 give 150, so 75 per enemy.
				long gross = Math.Max(GetTimeOffset(), (long)(GetCriticalDamage() * 0.15));
				long per = Math.Max(1L, gross / 2);
				bool any = false;
				Color rc = new Color(120, 220, 90);
				int fx = 0;
				foreach (Enemy m in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
				{
					if (m.IsAlive() && IsTargetable(m) && !(Vector2.Distance(Position, GetPosition(m)) > 280f))
					{
						ApplyHitDamage(m, per);
						// Particles are limited to the first five enemies, and the ring plays only
						// if at least one enemy was hit.
						if (fx++ < 5)
						{
							ps?.SpawnUpwardParticles(GetPosition(m), 3, rc, 0.5f, 1f);
						}
						any = true;
					}
				}
				if (any)
				{
					ps?.SpawnShockwaveRing(Position, 280f, rc, 0.5f, 6f);
				}
			}
		}
		if (HasShieldFlag && !IsDead2())
		{
			beaconTimer -= elapsed;
			if ((double)beaconTimer <= 0.0)
			{
				beaconTimer = 1.5f;
				bool any = false;
				foreach (Building o in GameSession.GetInstance().BuildingsByCell.Values)
				{
					// Every 1.5 seconds, buildings with health whose Group equals GetLevel() and
					// whose anchor is within 600 get Aggro set to 5.
					if (o != null && o.HasHealth() && o.Group == GetLevel() && !(Vector2.Distance(o.GetAnchorPoint(), Position) > 600f))
					{
						o.Aggro = 5f;
						any = true;
					}
				}
				if (any)
				{
					ps?.SpawnShockwaveRing(Position, 600f, new Color(255, 160, 80), 1.2f, 6f);
					ps?.SpawnGlowingUpwardParticles(Position, 6, new Color(255, 180, 100), 1f);
				}
			}
		}
	}

	private void UpdateBolts(float elapsed, TileMap map)
	{
		// Falls back to a tile size of 300 when map is null. The size sets the building hit centre
		// and radius below.
		int size = map?.GetTileSize() ?? 300;
		// Iterating backward lets RemoveAt(i) drop the current entry without skipping the next
		// one.
		for (int i = projectiles.Count - 1; i >= 0; i--)
		{
			ProjectileData inst = projectiles[i];
			float cStep = inst.Speed * elapsed;
			inst.Position += inst.Direction * cStep;
			inst.Traveled += cStep;
			inst.Trail.Add(inst.Position);
			// The Trail history keeps at most 18 entries and drops the oldest.
			if (inst.Trail.Count > 18)
			{
				inst.Trail.RemoveAt(0);
			}
			// Seed is advanced every frame before it is passed on, so each trail particle receives
			// a new value.
			SpawnTrailParticle(inst.Position, inst.Direction, inst.Scale, inst.IsFlame, inst.Tint, ++inst.Seed);
			if (inst.FullIntensity)
			{
				Vector2 toPlayer = Position - inst.Position;
				float dist = toPlayer.Length();
				// Once FullIntensity is set, the instance homes on Position and is removed within 70. Past
				// that distance, dist is nonzero for the division.
				if (dist <= 70f)
				{
					projectiles.RemoveAt(i);
					continue;
				}
				inst.Direction = toPlayer / dist;
			}
			bool removed = false;
			foreach (Enemy m in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
			{
				// ChainedTargets holds m.Id of enemies already hit, so an enemy counts once until ChainedTargets is
				// cleared.
				if (!m.IsAlive() || !IsTargetable(m) || inst.ChainedTargets.Contains(m.Id))
				{
					continue;
				}
				// The radius is max(90, Level/2) plus a term set by IsFlame. When IsFlame is true the term
				// is 40 + 45*b, giving 85 at b=1. Otherwise it is 35*(b-1), which is zero at b=1
				// and -3.5 for fan bolts (b=0.9).
				if (Vector2.Distance(inst.Position, GetPosition(m)) <= Math.Max(90f, m.Level * 0.5f) + ((!inst.IsFlame) ? (35f * (inst.Scale - 1f)) : (40f + 45f * inst.Scale)))
				{
					inst.ChainedTargets.Add(m.Id);
					// Only enemy hits use DamageScale and the trait 74/75 bonuses. Hazard, id and
					// building hits use plain inst.Damage.
					long dmg = (long)(inst.Damage * inst.DamageScale);
					int cframe = CountTrait((ItemTrait)74);
					if (cframe > 0)
					{
						// Trait 74 adds 1% per 10 units travelled per stack, capped at 0.8 per
						// stack. Example: 1 stack after 500 units gives min(0.8, 0.5), a 1.5x
						// multiplier.
						dmg = (long)(dmg * (1.0 + Math.Min(0.8f * cframe, inst.Traveled / 10f * 0.01f * cframe)));
					}
					int cplate = CountTrait((ItemTrait)75);
					// Trait 75 adds 0.6 per stack when the enemy's edge (distance minus Level/2)
					// is within 150 of the caster.
					if (cplate > 0 && Vector2.Distance(Position, GetPosition(m)) - m.Level * 0.5f <= 150f)
					{
						dmg = (long)(dmg * (1.0 + 0.6f * cplate));
						GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(GetPosition(m), 6, Color.White, 0.8f);
					}
					ApplyHitDamage(m, dmg);
					ApplyElements(m);
					SpawnRipple(GetPosition(m), true);
					ChainFromTarget(GetPosition(m), dmg, m);
					TryChainLightning(m, dmg);
					inst.HitCount++;
					// Either way the loop stops at the first enemy struck, so an instance damages
					// at most one enemy per frame. Reaching MaxHits also marks it removed.
					if (inst.HitCount >= inst.MaxHits)
					{
						removed = true;
						break;
					}
					break;
				}
			}
			if (!removed)
			{
				// Heroes are tracked by Id in SplashedTargets, and only this path calls
				// ProcessPassiveEffects.
				Hero u = FindNearestHazard(inst.Position, 100f);
				if (u != null && !inst.SplashedTargets.Contains(u.Id))
				{
					inst.SplashedTargets.Add(u.Id);
					u.TakeDamage(inst.Damage);
					ProcessPassiveEffects(inst.Damage);
					SpawnRipple(u.Position, true);
					if (++inst.HitCount >= inst.MaxHits)
					{
						removed = true;
					}
				}
			}

			if (!removed)
			{
				var ub = FindClosestTarget(inst.Position, 100f);
				// The key is the id used for both the duplicate check and the damage call. The
				// value supplies the ripple position.
				if (ub.HasValue && !inst.SplashedTargets.Contains(ub.Value.Key))
				{
					inst.SplashedTargets.Add(ub.Value.Key);
					ApplyDamageToId(ub.Value.Key, inst.Damage);
					SpawnRipple(ub.Value.Value.Position, true);
					if (++inst.HitCount >= inst.MaxHits)
					{
						removed = true;
					}
				}
			}
			// Buildings are checked only with Piercing set or before any hit. Without Piercing, a building
			// hit ends the instance.
			if (!removed && (inst.Piercing || inst.HitCount == 0))
			{
				foreach (Building o in GameSession.GetInstance().BuildingsByCell.Values)
				{
					if (!IsOwnedProjectile(o) || inst.HitTargets.Contains(o.CurrentIndex))
					{
						continue;
					}
					// A building's hit centre is its Position plus half a tile, with a radius of
					// 0.6 tiles (180 at the default 300).
					Vector2 fc = o.Position + new Vector2(size / 2f, size / 2f);
					if (Vector2.Distance(inst.Position, fc) <= size * 0.6f)
					{
						inst.HitTargets.Add(o.CurrentIndex);
						ApplyProjectileDamage(o, inst.Damage);
						SpawnRipple(fc, true);
						if (inst.Piercing)
						{
							inst.HitCount++;
						}
						else
						{
							removed = true;
						}
						break;
					}
				}
			}
			// An exhausted instance with Bounces left is redirected to the nearest unhit enemy within
			// 700. ChainedTargets is kept, so it cannot re-hit earlier enemies. Each leg deals 0.8x: 1000,
			// then 800, then 640.
			if (removed && inst.Bounces > 0)
			{
				Enemy forward = null;
				// Starting bestF at 700 limits the search to enemies within 700.
				float bestF = 700f;
				foreach (Enemy m in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
				{
					if (!m.IsAlive() || !IsTargetable(m) || inst.ChainedTargets.Contains(m.Id))
					{
						continue;
					}
					float d2 = Vector2.Distance(inst.Position, GetPosition(m));
					if (d2 < bestF)
					{
						bestF = d2;
						forward = m;
					}
				}
				if (forward != null)
				{
					Vector2 nd = GetPosition(forward) - inst.Position;
					// The zero check avoids normalising a zero vector when the bolt sits exactly
					// on the enemy.
					if (nd != Vector2.Zero)
					{
						nd.Normalize();
					}
					inst.Direction = nd;
					inst.Bounces--;
					// HitCount, Traveled and Range are reset, so each bounce leg gets a full
					// MaxHits and a fresh 900 of range. Clearing removed keeps the instance in the
					// list.
					inst.HitCount = 0;
					inst.Traveled = 0f;
					inst.Range = 900f;
					inst.Damage = Math.Max(1L, (long)(inst.Damage * 0.8f));
					GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(inst.Position, 6, GetHeroColor(), 0.7f);
					GameSession.GetInstance().GetParticleSystem()?.SpawnTracerLine(inst.Position, inst.Position + nd * 160f, Color.White, 8);
					removed = false;
				}
			}
			// This runs once per instance: IsPrimary is cleared, and Range = MaxValue stops removal by
			// distance. All hit sets are emptied, so targets can be struck again on the way back
			// at 0.6x damage.
			if (!removed && inst.Traveled >= inst.Range && inst.IsPrimary && !inst.FullIntensity && CountTrait((ItemTrait)76) > 0)
			{
				inst.FullIntensity = true;
				inst.IsPrimary = false;
				inst.ChainedTargets.Clear();
				inst.HitTargets.Clear();
				inst.SplashedTargets.Clear();
				inst.HitCount = 0;
				inst.Traveled = 0f;
				inst.Range = float.MaxValue;
				inst.Damage = Math.Max(1L, (long)(inst.Damage * 0.6f));
				GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(inst.Position, 6, GetHeroColor(), 0.7f);
			}
			else
			{
				// Reached only when the return leg did not start, so with trait 76 owned a primary
				// instance returns instead of queuing a pillar. The pillar entry carries 0.4 of
				// inst.Damage per trait 77 stack, minimum 1.
				if (!removed && inst.Traveled >= inst.Range && inst.HitCount == 0 && inst.IsPrimary && CountTrait((ItemTrait)77) > 0)
				{
					PillarQueue.Add((inst.Position, 3f, Math.Max(1L, (long)(inst.Damage * 0.4f * CountTrait((ItemTrait)77))), 0f));
					GameSession.GetInstance().GetParticleSystem()?.SpawnUpwardParticles(inst.Position, 6, GetHeroColor(), 0.6f, 1f);
				}
				// Returning instances have Range = MaxValue, so they leave only through hits or
				// the 70-unit check at the top of the loop.
				if (removed || inst.Traveled >= inst.Range)
				{
					projectiles.RemoveAt(i);
				}
			}
		}
	}

	private void SpawnFanBolts(Vector2 direction, long damage)
	{
		// The counter advances only while trait 30 is owned, and only every third such call spawns
		// bolts.
		if (CountTrait((ItemTrait)30) <= 0)
		{
			return;
		}
		if (++fanCounter % 3 != 0)
		{
			return;
		}
		float spread = MathF.Atan2(direction.Y, direction.X);
		// Four bolts offset by about 10 and 21 degrees on each side of the aim angle. Atan2 does
		// not depend on the length of direction.
		float[] angles = new float[4] { -0.36f, -0.18f, 0.18f, 0.36f };
		for (int i = 0; i < angles.Length; i++)
		{
			float a = angles[i];
			Vector2 sd = new Vector2(MathF.Cos(spread + a), MathF.Sin(spread + a));
			ProjectileData inst = new ProjectileData();
			inst.Position = Position;
			inst.Direction = sd;
			inst.Speed = 1500f;
			inst.Range = ComputeStrike(450f);
			inst.Damage = damage;
			// Fan bolts leave IsFlame unset, so they use the smaller hit radius.
			inst.MaxHits = 1 + CountTrait((ItemTrait)18);
			inst.Bounces = ComputeMarkPower();
			inst.Scale = 0.9f;
			projectiles.Add(inst);
		}
		GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(Position + direction * 80f, 10, GetHeroColor(), 0.9f);
		FloatingTextManager.Show(StringTable.vl() + GetLevel(), StringTable.vM(), Position + new Vector2(0f, -150f), GetHeroColor(), false, false, null, false, false, 1f, false, 0f);
	}

	private void FireBolt(Vector2 direction, long damage, float scale, float range, int pierce, bool canCollapse = false, float extra = 0f)
	{
		// A zero direction falls back to +X, since normalising a zero vector would give NaN.
		if (direction == Vector2.Zero)
		{
			direction = new Vector2(1f, 0f);
		}
		else
		{
			direction.Normalize();
		}
		ProjectileData inst = new ProjectileData();
		inst.Position = Position;
		inst.Direction = direction;
		inst.Speed = 1250f;
		inst.Range = range;
		inst.Damage = damage;
		inst.MaxHits = pierce;
		inst.Bounces = ComputeMarkPower();
		inst.Scale = scale;
		// IsFlame gives these bolts the larger enemy hit radius. canCollapse becomes IsPrimary,
		// which gates the return leg and the trait 77 pillar in UpdateBolts.
		inst.IsFlame = true;
		inst.Size = extra;
		inst.Tint = ArcColor;
		inst.IsPrimary = canCollapse;
		projectiles.Add(inst);
		GameSession.GetInstance().GetParticleSystem()?.SpawnCustomParticle(Position + direction * 100f, direction * 520f, 0.14f, Color.White, 8f, 1f, 0f);
	}

	private void ShockwaveNova()
	{
		if (CountTrait((ItemTrait)32) <= 0)
		{
			return;
		}
		// Fires on every 5th call when GetCount reports at least 2, otherwise on every 8th. The
		// counter advances only while trait 32 is owned.
		int interval = GetCount(StringTable.Sz()) >= 2 ? 5 : 8;
		if (++pulseCounter2 % interval != 0)
		{
			return;
		}
		ParticleSystem ps = GameSession.GetInstance().GetParticleSystem();
		Color mc = new Color(210, 175, 110);
		int hits = 0;
		foreach (Enemy m in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
		{
			if (!m.IsAlive() || !IsTargetable(m))
			{
				continue;
			}
			Vector2 msp = GetPosition(m);
			float d = Vector2.Distance(Position, msp);
			if (d > 1000f)
			{
				continue;
			}
			// For enemies within 1 unit the push falls back to +X instead of dividing by a
			// near-zero distance.
			Vector2 dir = ((d > 1f) ? ((msp - Position) / d) : new Vector2(1f, 0f));
			// Each enemy within 1000 is given an outward velocity of 260 and then passed to
			// ApplyKnockback. Particles are limited to the first 12.
			GameSession.GetInstance().SetActorVelocity(m, dir * 260f);
			GameSession.GetInstance().ApplyKnockback(m, 0.01f, 0.5f);
			if (hits++ < 12)
			{
				ps?.SpawnUpwardParticles(msp, 5, mc, 1f, 1f);
			}
		}
		ps?.SpawnMeteorShockwave(Position, 1000f, mc, new Color(140, 105, 60), 1.4f);
		ps?.SpawnShockwaveRing(Position, 1000f, mc, 0.8f, 22f);
		ps?.SpawnNovaPulse(Position, 1000f, Color.Lerp(mc, Color.White, 0.4f), 80, 560f, 40, 1.3f);
		GameSession.GetInstance().Camera2?.StartShake(9f, 0.45f);
		FloatingTextManager.Show(StringTable.vm() + GetLevel(), StringTable.vN(), Position + new Vector2(0f, -190f), mc, false, false, null, false, false, 1.6f, false, 0f);
	}

	private void TrackNearestTarget(List<Enemy> enemies)
	{
		// IsAiming acts as a latch: it is set once the caster is more than 2400 from Anchor and
		// cleared only within 50. Until then every call just queues Anchor.
		float pu = Vector2.Distance(Position, Anchor);
		if (IsAiming)
		{
			if (pu <= 50f)
			{
				IsAiming = false;
			}
			else
			{
				queuedTarget = Anchor;
				return;
			}
		}
		if (pu > 2400f)
		{
			IsAiming = true;
			queuedTarget = Anchor;
			return;
		}
		Enemy near = null;
		// Only enemies closer than 1200 are considered. With none, the caster heads back to Anchor
		// unless already within 60.
		float bd = 1200f;
		foreach (Enemy m in enemies)
		{
			if (m != null && m.IsAlive() && IsTargetable(m))
			{
				float dist = Vector2.Distance(Position, GetPosition(m));
				if (dist < bd)
				{
					bd = dist;
					near = m;
				}
			}
		}
		if (near == null)
		{
			if (pu > 60f)
			{
				queuedTarget = Anchor;
			}
			return;
		}
		Vector2 mp = GetPosition(near);
		float hr = (CanUseAbilities() ? ComputeReachRadius() : GetTotalPower());
		// Reach is measured to the enemy's edge (distance minus Level/2). Example: distance 500
		// and Level 200 give 400 to compare against reach. In reach, the queued move is cleared
		// and an attack is attempted; otherwise the enemy position is queued.
		if (Vector2.Distance(Position, mp) - near.Level * 0.5f <= hr)
		{
			queuedTarget = null;
			PreviewMove(mp);
			TryAttackAt(mp);
		}
		else
		{
			queuedTarget = mp;
		}
	}

	/// <summary>
	/// Only clears needsReset. No other state is touched.
	/// </summary>
	public void ClearHold()
	{
		needsReset = false;
	}
}
