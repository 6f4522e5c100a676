/*
 * Builds the hero's attacks, from the damage number itself to the projectiles, slash arcs,
 * particles, sounds and elemental side effects around each hit. ComputeDamage turns base output
 * into the value of one swing and records LastHitDamage and LastHitWasProc. ApplyHitEffects and
 * ApplyElementEffect then read LastHitDamage, so they depend on ComputeDamage having run first for
 * that hit. The visual lists Arcs and Bolts are capped, with the oldest entry dropped first. The
 * elemental effects share PulseCounter, which advances once per hit and drives the every-third-hit
 * Holy and Earth effects.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using f;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Gameplay
{
	public partial class Hero
	{
		/// <summary>
		/// Melee classes fire one main projectile straight along direction and ForkCount - 1 extra
		/// ones. Other classes fire ForkCount extra ones and no main projectile. Each extra
		/// projectile aims at the nearest living valid creature within MoveSpeed + 400 that no
		/// earlier fork has claimed. If none is left, it fans out from direction.
		/// </summary>
		private void SpawnProjectiles(Vector2 direction, long damage)
		{
			if (ForkCount <= 0)
			{
				return;
			}
			if (IsMeleeClass())
			{
				Projectiles.Add(new ProjectileSettings
				{
					Origin = Position,
					Direction = direction,
					Speed = 2800f,
					Lifetime = ScaledCooldown(300f),
					Damage = damage,
					Hits = 1 + CountTrait(ItemTrait.Ricochet),
					Pierce = PierceCount
				});
			}
			// With ForkCount 1, a melee hero gets 0 extras and returns here, so the glow burst
			// below is skipped.
			int extraCount = (IsMeleeClass() ? (ForkCount - 1) : ForkCount);
			if (extraCount <= 0)
			{
				return;
			}
			// Creature ids already aimed at in this call, so several forks spread over different
			// targets instead of stacking on one.
			HashSet<int> taken = new HashSet<int>();
			float searchRange = MoveSpeed + 400f;
			for (int index = 0; index < extraCount; index++)
			{
				Creature nearest = null;
				float nearestDistance = searchRange;
				foreach (Creature candidate in GetUnitsById().Values)
				{
					if (candidate.HasHealth() && IsValidTarget(candidate) && !taken.Contains(candidate.Id))
					{
						float distance = Vector2.Distance(Position, GetAnchorPosition(candidate));
						if (distance < nearestDistance)
						{
							nearestDistance = distance;
							nearest = candidate;
						}
					}
				}
				Vector2 heading;
				if (nearest != null)
				{
					taken.Add(nearest.Id);
					heading = GetAnchorPosition(nearest) - Position;
					// A target standing exactly on the hero gives a zero vector, which cannot be
					// normalized. The base direction is used instead.
					if (heading == Vector2.Zero)
					{
						heading = direction;
					}
					heading.Normalize();
				}
				else
				{
					// The fallback offsets alternate sides and widen. Index 0 adds +0.22 rad,
					// index 1 adds -0.44, and index 2 adds +0.66.
					float angle = MathF.Atan2(direction.Y, direction.X) + (index + 1) * 0.22f * ((index % 2 == 0) ? 1f : -1f);
					heading = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
				}
				Projectiles.Add(new ProjectileSettings
				{
					Origin = Position,
					Direction = heading,
					Speed = 2800f,
					Lifetime = ScaledCooldown(300f),
					Damage = damage,
					Hits = 1 + CountTrait(ItemTrait.Ricochet),
					Pierce = PierceCount,
					Scale = 0.9f
				});
			}
			MainGame.Instance.Particles?.SpawnGlowingExplosionParticles(Position, 5, CurrentColor, 0.5f);
		}

		private Color CurrentColor => GetClassColor(Class);

		internal static Color GetClassColor(HeroClass heroClass)
		{
			return heroClass switch
			{
				HeroClass.Assassin => AssassinColor,
				HeroClass.Shadow => ShadowColor,
				HeroClass.Warrior => WarriorColor,
				HeroClass.Tank => new Color(255, 140, 60),
				HeroClass.Holy => HolyColor,
				_ => new Color(140, 235, 170)
			};
		}

		/// <summary>
		/// Adds a fading orb at a random angle between 0 and 2π and keeps only the newest 24. It
		/// then picks a particle style and sound. Holy always gets plain white sparks, even when
		/// heavy. The heavy glow burst needs the particle effect loaded and reduced effects off,
		/// otherwise the class-based branches run.
		/// </summary>
		private void SpawnPulse(Vector2 position, bool heavy = false)
		{
			float angle = (float)(MainGame.Instance.Rng.NextDouble() * 6.2831854820251465);
			bool isHoly = Class == HeroClass.Holy;
			Arcs.Add(new FadingOrb
			{
				Position = position,
				Angle = angle,
				Color = CurrentColor,
				Glowing = CanUseSkill() && !isHoly
			});
			if (Arcs.Count > 24)
			{
				Arcs.RemoveAt(0);
			}
			ParticleSystem particles = MainGame.Instance.Particles;
			if (heavy && !isHoly && ParticleRenderer.IsEffectLoaded() && !Camera.ReducedEffects)
			{
				particles?.SpawnGlowingExplosionParticles(position, 3, CurrentColor, 0.8f);
			}
			else if (isHoly)
			{
				particles?.SpawnExplosionParticles(position, 3, Color.White, 0.5f);
			}
			else if (IsMeleeClass())
			{
				particles?.SpawnGlowingExplosionParticles(position, 7, CurrentColor, 0.8f);
				particles?.SpawnExplosionParticles(position, 5, Color.White, 0.5f);
			}
			else
			{
				particles?.SpawnGlowingExplosionParticles(position, 8, CurrentColor, 0.9f);
				particles?.SpawnExplosionParticles(position, 4, Color.White, GlowAlpha);
			}
			if (heavy)
			{
				PlaySound(MainGame.Instance.Hud?.EffectGroup05(), position, 0.9f);
			}
			else
			{
				PlayHitSound(position, 0.8f);
			}
		}

		private void TryPlayAttackSound(bool critical)
		{
			// Only the hero held by MainGame.Instance plays attack sounds.
			if (this != MainGame.Instance.Hero)
			{
				return;
			}
			// Throttles attack sounds to at most one every 0.18 seconds of Clock.
			if (Clock - LastSoundTime < 0.18f)
			{
				return;
			}
			LastSoundTime = Clock;
			SoundBank bank = MainGame.Instance.Hud;
			SoundEffect[] array = (critical ? bank?.EffectGroup07() : bank?.EffectGroup06());
			PlaySound(array, Position, critical ? 0.7f : 0.85f);
		}

		/// <summary>
		/// Picks one clip at random from the group and plays it relative to the camera center. A
		/// null or empty group plays nothing.
		/// </summary>
		internal static void PlaySound(SoundEffect[] sounds, Vector2 position, float volume = 0.8f)
		{
			if (sounds != null && sounds.Length != 0)
			{
				SoundPlayer.Play(sounds[MainGame.Instance.Rng.Next(sounds.Length)], volume, position, MainGame.Instance.Camera.GetCenter(), 5000f);
			}
		}

		/// <summary>
		/// Class-only version of the reach used where no hero state is available. Every class
		/// except Archer and Holy gets 203, those two get 150, and the arc is always 1.15.
		/// </summary>
		internal static void GetRangeAndArc(HeroClass heroClass, out float range, out float arc)
		{
			bool flag = heroClass != HeroClass.Archer && heroClass != HeroClass.Holy;
			range = (flag ? 203f : 150f);
			arc = 1.15f;
		}

		/// <summary>
		/// Non-melee heroes get a fixed 150 range and 1.15 arc. Melee reach starts from 1.3 × total
		/// move speed. Daze gives +280 and a full π arc. Sweep or enrage gives +200 (not enraged)
		/// or +280 (enraged). A plain swing gives +60.
		/// </summary>
		private void GetAttackRangeAndAngle(out float range, out float angle)
		{
			if (!IsMeleeClass())
			{
				range = 150f;
				angle = 1.15f;
				return;
			}
			float num = GetTotalMoveSpeed() * 1.3f;
			if (DazeTimer > 0f)
			{
				range = num + 220f + 60f;
				angle = MathF.PI;
				return;
			}
			bool flag = EnrageTimer > 0f;
			if (CountTrait(ItemTrait.Sweep) > 0 || flag)
			{
				range = num + ((!flag) ? 140f : 220f) + 60f;
				// Without the full-swing unique item, the Sweep-only arc is 1.0472 + 0.26 =
				// 1.3072. When enraged it is 1.22 + 0.26 = 1.48. Both stay under π.
				angle = (HasUniqueItem(Localization.LocalizedText.FullSwingItem()) ? MathF.PI : Math.Min(MathF.PI, ((!flag) ? 1.0472f : Math.Max(1.22f, 1.0472f)) + 0.26f));
			}
			else
			{
				range = num + 60f;
				angle = 1.15f;
			}
		}

		internal static Color GetClassAccentColor(HeroClass heroClass)
		{
			return heroClass switch
			{
				HeroClass.Assassin => new Color(75, 45, 165),
				HeroClass.Shadow => new Color(55, 45, 165),
				HeroClass.Warrior => new Color(125, 25, 80),
				HeroClass.Tank => new Color(165, 35, 45),
				HeroClass.Holy => new Color(125, 70, 225),
				_ => new Color(30, 120, 135)
			};
		}

		/// <summary>
		/// Daze colors override everything and return at once. Enrage sets its colors but keeps
		/// going, so an elemental ally item can still replace the enrage accent.
		/// </summary>
		private void GetPulseColors(out Color primary, out Color accent)
		{
			primary = CurrentColor;
			accent = GetClassAccentColor(Class);
			if (DazeTimer > 0f)
			{
				primary = new Color(225, 215, 190);
				accent = new Color(150, 110, 60);
				return;
			}
			if (EnrageTimer > 0f)
			{
				primary = new Color(255, 70, 40);
				accent = new Color(120, 8, 28);
			}
			if (!MainGame.Instance.IsWorldReady())
			{
				return;
			}
			int count = 0;
			foreach (Item item in Allies)
			{
				if (item != null && !item.IsEmpty() && item.GetElement() != ElementType.None)
				{
					count++;
				}
			}
			if (count != 0)
			{
				// Masking with 0x7FFF keeps the value non-negative after ColorCursor wraps, and
				// the counter advances on every call. With 3 elemental items and a cursor of 5,
				// pick is 2, so the third item's element color becomes the accent. Successive
				// pulses cycle through the elements.
				int pick = (ColorCursor++ & 0x7FFF) % count;
				foreach (Item item in Allies)
				{
					if (item != null && !item.IsEmpty() && item.GetElement() != ElementType.None)
					{
						if (pick-- == 0)
						{
							accent = ElementMath.GetColor(item.GetElement());
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Records one slash visual in Bolts, keeping the newest 6, and sprays five particles. It
		/// returns the same range, arc and colors so the caller can match hit logic to the drawn
		/// arc.
		/// </summary>
		private EffectSpec SpawnSlashArc(Vector2 target, float duration)
		{
			Vector2 displacement = ComputeDisplacement(Position, target);
			// Zero vectors fall back to +X so Atan2 yields a defined rotation.
			if (displacement == Vector2.Zero)
			{
				displacement = new Vector2(1f, 0f);
			}
			Vector2 aim = target - Position;
			if (aim == Vector2.Zero)
			{
				aim = new Vector2(1f, 0f);
			}
			// Flipped alternates on every swing, so consecutive slashes mirror each other.
			FlipSide = !FlipSide;
			float range;
			float arc;
			GetAttackRangeAndAngle(out range, out arc);
			Color primary;
			Color accent;
			GetPulseColors(out primary, out accent);
			Bolts.Add(new ImpactSettings
			{
				Duration = Math.Max(0.24f, duration * 0.95f),
				Rotation = MathF.Atan2(displacement.Y, displacement.X),
				Flipped = FlipSide,
				Color = primary,
				AimAngle = MathF.Atan2(aim.Y, aim.X),
				Range = range,
				Arc = arc,
				AccentColor = accent,
				Seed = (float)MainGame.Instance.Rng.NextDouble()
			});
			if (Bolts.Count > 6)
			{
				Bolts.RemoveAt(0);
			}
			ParticleSystem particles = MainGame.Instance.Particles;

			if (particles != null)
			{
				Vector2 offset = target - Position;
				if (offset == Vector2.Zero)
				{
					offset = new Vector2(1f, 0f);
				}
				float baseAngle = MathF.Atan2(offset.Y, offset.X);
				for (int index = 0; index < 5; index++)
				{
					// The five particles sit at -0.56, -0.28, 0, +0.28 and +0.56 rad around the
					// aim. The middle one is white and the rest use the class color.
					float angle = baseAngle + ((float)index - 2f) * 0.28f;
					Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
					particles.SpawnCustomParticle(Position + direction * 60f, direction * 420f, 0.22f, (index == 2) ? Color.White : CurrentColor, 6f, 1f, 0f);
				}
			}
			return new EffectSpec
			{
				Range = range,
				Arc = arc,
				Color = primary,
				AccentColor = accent
			};
		}

		internal static void PlayHitSound(Vector2 position, float volume = 0.8f)
		{
			SoundEffect[] array = MainGame.Instance.Hud?.EffectGroup01();
			if (array != null && array.Length != 0)
			{
				// Hit sounds are boosted by 1.45 over the requested volume, so the 0.8 default
				// plays at 1.16.
				SoundPlayer.Play(array[MainGame.Instance.Rng.Next(array.Length)], volume * 1.45f, position, MainGame.Instance.Camera.GetCenter(), 5000f);
			}
		}

		/// <summary>
		/// Each call counts as one swing. Steps run in a fixed order: doubling, crit multipliers,
		/// attack-rate extras, magic, momentum, consumed charge, then stack bonus. The result is
		/// stored in LastHitDamage for the elemental effects.
		/// </summary>
		private long ComputeDamage()
		{
			long num = GetDamageOutput();
			// SwingCount is incremented before the check, so QuadStrike fires on the 4th, 8th,
			// 12th swing and so on.
			SwingCount++;
			bool flag = HasAbility(Skill.QuadStrike) && SwingCount % 4 == 0;
			bool tripleStrike = Core.TickTripleCounter(ItemBag, CountTrait(ItemTrait.TripleStrike));
			bool flag2 = Deadeye && IsReady;
			// A proc is guaranteed by a triple strike or by Deadeye while ready. Otherwise it is
			// rolled at the damage-bonus chance, and that roll is skipped on a QuadStrike swing.
			// When a quad strike and a proc happen together, damage is still doubled only once
			// here.
			bool flag3 = tripleStrike || flag2 || (!flag && GetDamageBonus() > 0f && MainGame.Instance.Rng.NextDouble() < GetDamageBonus());
			if (flag || flag3)
			{
				num *= 2;
			}
			if (flag3 && HasAbility(Skill.CriticalFocus))
			{
				// Worked example: base 100 on a proc gives 200, and a CriticalFocus multiplier of
				// 1 makes it 250.
				num = (long)((double)num * (1.0 + 0.25 * (double)GetAbilityMultiplier(Skill.CriticalFocus)));
			}
			if (flag3 && HasUniqueItem(Localization.LocalizedText.CritDoublerItem()))
			{
				num *= 2;
			}
			float speed = GetAttackRateBonus();
			if (flag3 && speed > 0f)
			{
				if (CountTrait(ItemTrait.Ferocity) > 0)
				{
					num = (long)((double)num * (1.0 + (double)speed * 2.0));
				}
				if (CountTrait(ItemTrait.Overdrive) > 0 && MainGame.Instance.Rng.NextDouble() < (double)speed)
				{
					// Clamping to 2^62 - 1 before doubling keeps the product within long range.
					num = Math.Min(4611686018427387903L, num) * 2;
					Color impact = new Color(255, 120, 200);
					MainGame.Instance.Particles?.SpawnGlowingSpiralParticles(Position, 8, impact, 1.1f);
					FloatingText.Show(Localization.LocalizedText.OverdriveTitle() + GetLevel(), Localization.LocalizedText.OverdriveSubtitle(), Position + new Vector2(0f, -170f), impact, false, false, null, false, false, 1.5f, false, 0f);
				}
				int stacks = CountTrait(ItemTrait.Bloodlust);
				if (stacks > 0)
				{
					// The heal fraction is attack rate × Bloodlust stacks, capped at 2.0, and is
					// at least 1 point.
					long heal = Math.Max(1L, (long)((double)num * Math.Min(2.0, (double)speed * (double)stacks)));
					ApplyHealing(heal);
				}
			}
			if (GetMagicPower() > 0f && CountTrait(ItemTrait.Arcana) > 0)
			{
				num = (long)((double)num * (1.0 + (double)GetMagicPower() * 1.5));
			}
			num = (long)((double)num * Core.TickBurstMultiplier(ItemBag, CountTrait(ItemTrait.Momentum)));
			if (Charge > 0f)
			{
				// Stored charge adds its value as a percentage, so 0.5 charge gives ×1.5. It is
				// then reset, so one swing uses it all.
				num = (long)((double)num * (1.0 + (double)Charge));
				if (Charge >= 0.3f)
				{
					MainGame.Instance.Particles?.SpawnGlowingSpiralParticles(Position, 6, Color.White, 0.9f);
					FloatingText.Show(Localization.LocalizedText.ChargeTitle() + GetLevel(), Localization.LocalizedText.ChargePrefix() + (int)(Charge * 100f) + Localization.LocalizedText.PercentSuffix(), Position + new Vector2(0f, -150f), new Color(200, 240, 255), false, false, null, false, false, 1f, false, 0f);
				}
				Charge = 0f;
			}
			num = ApplyStackBonus(num);
			LastHitWasProc = flag3;
			LastHitDamage = num;
			if (tripleStrike && num > 0)
			{
				// A triple-strike swing also heals 20% of its final damage, at least 1.
				ApplyHealing(Math.Max(1L, (long)((double)num * 0.2f)));
			}
			return num;
		}

		/// <summary>
		/// Runs every elemental ally item's effect on the target, then the item effects. If the
		/// target dies partway, the method returns at once, so later elements and ApplyItemEffects
		/// are skipped.
		/// </summary>
		private void ApplyHitEffects(Creature target)
		{
			if (target == null || !target.HasHealth())
			{
				return;
			}
			if (MainGame.Instance.IsWorldReady())
			{
				// Advanced once per hit before the elements run, so every element in this hit sees
				// the same PulseCounter.
				PulseCounter++;
				foreach (Item item in Allies)
				{
					if (item != null && !item.IsEmpty() && item.GetElement() != ElementType.None)
					{
						ApplyElementEffect(item, target, 1f);
						if (!target.HasHealth())
						{
							return;
						}
					}
				}
			}
			ApplyItemEffects(target);
		}

		/// <summary>
		/// Applies one element's effect to the target at the given scale. Fire, Ice, Poison, Holy
		/// and Earth pass their amounts through ScaleDuration with the shared factor. Blood and
		/// Radiation multiply by factor.Value directly. Several branches show particles only 30% of
		/// the time.
		/// </summary>
		private void ApplyElementEffect(Item item, Creature target, float scale = 1f)
		{
			ScalarValue factor;
			factor.Value = scale;
			MainGame game = MainGame.Instance;
			ParticleSystem particles = game.Particles;
			Random rng = game.Rng;
			Vector2 position = GetAnchorPosition(target);
			Color element = ElementMath.GetColor(item.GetElement());
			switch (item.GetElement())
			{
				case ElementType.Fire:
				{
					game.ApplyDamage(target, 3f, ScaleDuration(ElementMath.GetBurnDamage(this, item), ref factor));
					if (rng.NextDouble() < 0.3)
					{
						particles?.SpawnGlowingParticles(position, 3, element, GlowAlpha);
					}
					break;
				}
				case ElementType.Ice:
				{
					// The movement factor is 1 minus the slow strength, kept at 0.35 or above.
					game.MoveEntity(target, Math.Max(0.35f, 1f - ElementMath.GetSlowStrength(item)), 2.5f);
					ApplyDamage(target, ScaleDuration(ElementMath.GetFrostDamage(this, item), ref factor));
					if (rng.NextDouble() < 0.3)
					{
						particles?.SpawnFrostShards(position, 3, Color.LightCyan);
					}
					break;
				}
				case ElementType.Poison:
				{
					game.ApplyHealing(target, 6f, ScaleDuration(ElementMath.GetPoisonDamage(this, item), ref factor));
					if (rng.NextDouble() < 0.3)
					{
						particles?.SpawnUpwardParticles(position, 3, element, GlowAlpha, 1f);
					}
					break;
				}
				case ElementType.Lightning:
				{
					target.ApplyShock(3f, ElementMath.GetShockFactor(item));
					// Chain damage is based on the larger of the last hit and current output, so
					// it still has a base before any swing has been recorded.
					long chainDamage = ScaleDuration(Math.Max(1L, (long)((double)Math.Max(LastHitDamage, GetDamageOutput()) * (double)ElementMath.GetShockFactor(item) * ElementMath.GetElementMultiplier(this, item.GetElement()))), ref factor);
					int arcs = 0;
					foreach (Creature other in GetUnitsById().Values)
					{
						if (other != target && other.HasHealth() && IsValidTarget(other) && !(Vector2.Distance(position, GetAnchorPosition(other)) > 450f))
						{
							// Every valid living creature within 450 of the target takes chain
							// damage, but only the first five get a drawn arc.
							if (arcs++ < 5)
							{
								particles?.SpawnLightningArc(position, GetAnchorPosition(other), element, 1.2f);
							}
							game.DispatchUnit(other, chainDamage);
						}
					}
					break;
				}
				case ElementType.Blood:
				{
					target.ApplyBleed(4f, ScaleDuration(ElementMath.GetBleedDamage(this, item), ref factor), ElementMath.GetBleedStacks(item.GetRarity()));
					long heal = (long)((double)Math.Max(LastHitDamage, 1L) * (double)ElementMath.GetLifeSteal(item) * factor.Value);
					if (heal > 0)
					{
						ApplyHealing(heal);
					}
					if (rng.NextDouble() < 0.3)
					{
						particles?.SpawnParticles(position, 3, new Color(200, 30, 50), GlowAlpha);
					}
					break;
				}
				case ElementType.Holy:
				{
					// Holy and Earth act only when PulseCounter is a multiple of 3, which is every
					// third hit.
					if (PulseCounter % 3 == 0)
					{
						long holyDamage = ScaleDuration(ElementMath.GetHolyDamage(this, item), ref factor);
						ApplyDamage(target, holyDamage);
						ApplyHealing(Math.Max(1L, (long)(holyDamage * 0.20000000298023224)));
						particles?.SpawnDivinePillar(position, 8, Color.White, element, 200f, 22f);
					}
					break;
				}
				case ElementType.Earth:
				{
					if (PulseCounter % 3 == 0)
					{
						// Quake damage is a percentage of the target's current health, at least 1,
						// plus a flat amount.
						long quakeDamage = ScaleDuration(Math.Max(1L, (long)((double)target.GetHealth() * (double)ElementMath.GetQuakePercent(item))) + ElementMath.GetQuakeDamage(this, item), ref factor);
						game.MoveEntity(target, 0f, 0.5f * Math.Min(1f, factor.Value));
						ApplyDamage(target, quakeDamage);
						particles?.SpawnExplosionParticles(position, 10, element, 1.2f);
						particles?.SpawnShockwaveRing(position, 120f, element, 0.3f, 4f);
					}
					break;
				}
				case ElementType.Radiation:
				{
					target.Buffs.Add(new ValueTuple<float, float>(ElementMath.GetWeakenAmount(item) * Math.Min(1f, factor.Value), 4f));
					if (rng.NextDouble() < 0.3)
					{
						particles?.SpawnUpwardParticles(position, 3, element, GlowAlpha, 1f);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Adds the current profile definition's per-level bonus to a hit and returns the damage to
		/// use. Only levels Six and Nine change the returned value. Without a definition, or with a
		/// dead or null target, damage passes through unchanged.
		/// </summary>
		private long ApplyElementalDamage(Creature target, long damage)
		{
			ItemDefinition definition = ProfileStore.GetCurrent();
			if (definition == null || target == null || !target.HasHealth())
			{
				return damage;
			}
			MainGame game = MainGame.Instance;
			ParticleSystem particles = game.Particles;
			Random rng = game.Rng;
			Vector2 position = GetAnchorPosition(target);
			Color color = definition.AccentColor;
			// Rolled once per call, so any particles show on about a quarter of hits.
			bool showParticles = rng.NextDouble() < 0.25;
			switch (definition.Level)
			{
				case Level.Zero:
				{
					long heal = (long)((double)damage * 0.05000000074505806);
					if (heal > 0)
					{
						ApplyHealing(heal);
					}
					if (showParticles)
					{
						particles?.SpawnUpwardParticles(Position, 3, color, 0.7f, 1f);
					}
					break;
				}
				case Level.One:
				{
					// Burn totals 30% of the hit, passed as a per-part amount of a third. A
					// 90-damage hit gives 9.
					long burn = Math.Max(1L, (long)((double)damage * 0.30000001192092896 / 3d));
					game.ApplyDamage(target, 3f, burn);
					if (showParticles)
					{
						particles?.SpawnGlowingParticles(position, 3, color, GlowAlpha);
					}
					break;
				}
				case Level.Two:
				{
					long chainDamage = Math.Max(1L, (long)((double)damage * 0.4000000059604645));
					Creature nearest = null;
					// Only the single nearest other valid creature within 320 takes the 40% chain.
					float nearestDistance = 320f;
					foreach (Creature other in GetUnitsById().Values)
					{
						if (other != target && other.HasHealth() && IsValidTarget(other))
						{
							float distance = Vector2.Distance(position, GetAnchorPosition(other));
							if (distance < nearestDistance)
							{
								nearestDistance = distance;
								nearest = other;
							}
						}
					}
					if (nearest != null)
					{
						particles?.SpawnLightningArc(position, GetAnchorPosition(nearest), color, 1f);
						game.DispatchUnit(nearest, chainDamage);
					}
					break;
				}
				case Level.Three:
				{
					game.MoveEntity(target, 0.65f, 2.5f);
					if (showParticles)
					{
						particles?.SpawnFrostShards(position, 3, Color.LightCyan);
					}
					break;
				}
				case Level.Four:
				{
					target.Buffs.Add(new ValueTuple<float, float>(0.08f, 4f));
					if (showParticles)
					{
						particles?.SpawnGlowingSpiralParticles(position, 4, color, 0.8f);
					}
					break;
				}
				case Level.Five:
				{
					long poison = Math.Max(1L, (long)((double)damage * 0.4000000059604645 / 4d));
					game.ApplyHealing(target, 4f, poison);
					if (showParticles)
					{
						particles?.SpawnUpwardParticles(position, 3, color, GlowAlpha, 1f);
					}
					break;
				}
				case Level.Six:
				{
					// The 35% threshold is cast down. With 1000 max health the limit is 349, so at
					// 300 health a 100 hit becomes 130.
					if (target.MaxHealth > 0 && target.GetHealth() <= (long)(target.MaxHealth * 0.3499999940395355))
					{
						damage = Math.Max(1L, (long)((double)damage * 1.300000011920929));
						if (showParticles)
						{
							particles?.SpawnExplosionParticles(position, 6, color, 1f);
						}
					}
					break;
				}
				case Level.Seven:
				{
					// Each hit adds 1% of max health to BonusAccumulator, up to 20%. With 5000 max
					// health the step is 50 and the cap is 1000.
					long cap = (long)((double)GetMaxHealth() * 0.20000000298023224);
					long step = Math.Max(1L, (long)((double)GetMaxHealth() * 0.009999999776482582));
					if (BonusAccumulator < cap)
					{
						BonusAccumulator = Math.Min(cap, BonusAccumulator + step);
					}
					if (showParticles)
					{
						particles?.SpawnGlowingUpwardParticles(Position, 3, color, 0.8f);
					}
					break;
				}
				case Level.Eight:
				{
					if (rng.NextDouble() < 0.20000000298023224)
					{
						game.MoveEntity(target, 0f, GlowAlpha);
						particles?.SpawnExplosionParticles(position, 6, color, 0.9f);
					}
					break;
				}
				case Level.Nine:
				{
					long bonus = (long)((double)target.GetHealth() * 0.019999999552965164);
					if (bonus > 0)
					{
						// Adds 2% of the target's current health and saturates at long.MaxValue
						// instead of overflowing.
						damage = (damage > long.MaxValue - bonus) ? long.MaxValue : (damage + bonus);
					}
					if (showParticles)
					{
						particles?.SpawnImplosion(position, 90f, 4, color);
					}
					break;
				}
			}
			return damage;
		}
	}
}
