/*
 * Applies item grants to a Caster and supplies combat helpers that scale incoming amounts, queue
 * projectiles and play particle effects. ApplyItemGrants is the entry point for items: it raises a
 * per-key count, writes each grant into the class's counters, flags and multipliers, then calls
 * RecalculateStats once and spawns a particle burst. Many other methods scale their results by
 * CountTrait for one trait, so their output grows as grants accumulate. AbsorbDamage and one stat
 * grant both move the elapsed tick count toward the GetSpawnTicks cap and never past it. The
 * remaining members are small getters and setters over fields declared elsewhere in the class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using App.Strings;
using Effects2;
using Menus;

using System;
using System.Linq;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// Applies a definition at most Quantity times per key. A null definition, or a key whose
        /// count already reached Quantity, is ignored. For example, with Quantity 2 the third call
        /// for the same key returns without changing anything.
        /// </summary>
        internal void ApplyItemGrants(ItemDefinition definition)
		{
			if (definition == null || GetCount(definition.Key) >= definition.Quantity)
			{
				return;
			}
			// The count is raised before any grant is applied, so a definition with an empty grant
			// list still uses up one application.
			HitCounters[definition.Key] = GetCount(definition.Key) + 1;
			foreach (Grant grant in definition.Grants)
			{
				Orientation kind = grant.Kind;
				string flag;
				switch (kind)
				{
				case Orientation.Trait:
					// Trait grants add Amount, truncated to int, into the ItemCounts slot indexed
					// by the trait's numeric value.
					ItemCounts[(int)grant.Trait] += (int)grant.Amount;
					break;
				case Orientation.Tag:
					AppliedTags.Add(grant.Text);
					break;
				case Orientation.Stat:
					// Stat grants compare Text with a fixed set of StringTable entries and add
					// Amount to the matching multiplier or bonus. Text that matches none of them
					// hits continue, which skips to the next grant in the foreach.
					if (!(grant.Text == StringTable.ML()))
					{
						if (!(grant.Text == StringTable.Mj()))
						{
							if (!(grant.Text == StringTable.MK()))
							{
								if (!(grant.Text == StringTable.UK()))
								{
									if (!(grant.Text == StringTable.tP()))
									{
										if (!(grant.Text == StringTable.tx()))
										{
											if (!(grant.Text == StringTable.UE()))
											{
												continue;
											}
											BonusPower += grant.Amount;
										}
										else
										{
											BonusFlatArmor += grant.Amount;
										}
									}
									else
									{
										HealthScale += grant.Amount;
									}
								}
								else
								{
									SpeedMultiplier += grant.Amount;
								}
							}
							else
							{
								// The cap is read before the max-health multiplier changes, so its
								// growth after RecalculateStats can be added to the elapsed ticks,
								// clamped to the new cap. For example, a cap rising from 100 to
								// 120 with 50 elapsed gives 70.
								long previousMax = GetSpawnTicks();
								MaxHealthMultiplier += grant.Amount;
								RecalculateStats();
								SetElapsedTicks(Math.Min(GetSpawnTicks(), GetElapsedTicks() + Math.Max(0L, GetSpawnTicks() - previousMax)));
							}
						}
						else
						{
							BonusHealing += grant.Amount;
						}
					}
					else
					{
						AttackSpeedMultiplier += grant.Amount;
					}
					break;
				case Orientation.Flag:
					// Flag grants compare Text with a list of StringTable entries. Each match
					// either sets one boolean or raises one counter by one. An unmatched text
					// skips to the next grant.
					flag = grant.Text;
					if (flag != StringTable.Sw())
					{
						if (flag != StringTable.cB())
						{
							if (flag != StringTable.sB())
							{
								if (flag != StringTable.sx())
								{
									if (flag != StringTable.sP())
									{
										if (flag != StringTable.sZ())
										{
											if (flag != StringTable.sK())
											{
												if (flag != StringTable.tn())
												{
													if (flag != StringTable.Ul())
													{
														if (flag != StringTable.Tx())
														{
															if (flag != StringTable.sI())
															{
																if (flag != StringTable.CY())
																{
																	if (flag != StringTable.tS())
																	{
																		if (flag != StringTable.Ur())
																		{
																			if (flag != StringTable.sz())
																			{
																				if (flag != StringTable.sT())
																				{
																					if (flag != StringTable.UN())
																					{
																						if (flag != StringTable.Ue())
																						{
																							if (flag != StringTable.Vd())
																							{
																								if (flag != StringTable.Uu())
																								{
																									continue;
																								}
																								BrandStacks++;
																							}
																							else
																							{
																								HasPaladinFlag = true;
																							}
																						}
																						else
																						{
																							HasCurseFlag = true;
																						}
																					}
																					else
																					{
																						HasGlassDancer = true;
																					}
																				}
																				else
																				{
																					HasGuardianAngel = true;
																				}
																			}
																			else
																			{
																				HasRampage = true;
																			}
																		}
																		else
																		{
																			ChainLevel++;
																		}
																	}
																	else
																	{
																		ArrowTally++;
																	}
																}
																else
																{
																	HasBloodRitual = true;
																}
															}
															else
															{
																HasShieldFlag = true;
															}
														}
														else
														{
															ChainCount++;
														}
													}
													else
													{
														ExtraStrikes++;
														// This flag also sets HasRecallFlag, but only for
														// classes where IsNotSupportClass is true.
														if (IsNotSupportClass())
														{
															HasRecallFlag = true;
														}
													}
												}
												else
												{
													HasEchoCast = true;
												}
											}
											else
											{
												ExplosionTally++;
											}
										}
										else
										{
											HasFreezeFlag = true;
										}
									}
									else
									{
										MarkCount++;
										// Besides MarkCount, this flag adds a fixed 5 to
										// BonusArmor for each application.
										BonusArmor += 5;
									}
								}
								else
								{
									PulseCount++;
								}
							}
							else
							{
								BerserkerStacks++;
							}
						}
						else
						{
							HasBulwark = true;
						}
					}
					else
					{
						HasBleedFlag = true;
					}
					break;
				default:
					continue;
				}
			}
			// Stats are recalculated once after all grants. The effects are then drawn in the hero
			// class color, and each particle call is skipped when GetParticleSystem returns null.
			RecalculateStats();
			ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
			Color color = ItemCatalog.GetClassColor(GetHeroClass());
			particleSystem?.SpawnDivinePillar(Position, 40, Color.White, color, 520f, 60f);
			particleSystem?.SpawnShockwaveRing(Position, 420f, color, 0.6f, 8f);
			particleSystem?.SpawnGlowingUpwardParticles(Position, 24, color, 2.2f);
			particleSystem?.RegisterLights(GameSession.GetInstance().GetCamera());
		}

        /// <summary>
        /// Clears per-encounter state. RecalculateStats runs only when a temporary armor or attack
        /// speed bonus was positive, because only then does zeroing them change the stats.
        /// </summary>
        public void ResetTransientState()
		{
			HasPendingRefresh = false;
			IsDivineActive = false;
			if (ArmorBonus > 0f || AttackSpeedBonus > 0f)
			{
				ArmorBonus = 0f;
				AttackSpeedBonus = 0f;
				RecalculateStats();
			}
			// These are the same four collections that ClearTracking empties.
			ShockwaveQueue.Clear();
			PillarQueue.Clear();
			stackCounts.Clear();
			DamageOverTime.Clear();
			// A pending second wind is consumed here either way. It revives only if SecondWind is
			// held: one full GetSpawnTicks amount goes into DivineBank, and DivineTimer is raised
			// to at least 600.
			if (HasSecondWindPending)
			{
				HasSecondWindPending = false;
				if (CountTrait(EvvaBex.ItemTrait.SecondWind) > 0)
				{
					HasRevived = true;
					DivineBank += GetSpawnTicks();
					DivineTimer = Math.Max(DivineTimer, 600f);
					Color color = new Color(255, 200, 120);
					ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
					particleSystem?.SpawnDivinePillar(Position, 40, Color.White, color, 560f, 60f);
					particleSystem?.SpawnShockwaveRing(Position, 500f, color, 0.7f, 14f);
					particleSystem?.SpawnGlowingSpiralParticles(Position, 16, color, 1.4f);
					FloatingTextManager.Show("" + StringTable.VE() + GetLevel(), StringTable.Ve(), Position + new Vector2(0f, -200f), color, false, false, null, false, false, 1.8f, false, 0f);
				}
			}
			// When this flag is present, an aura and blast wave centered on the current Position
			// start, with AuraTimer set to 6.
			if (HasFlag(StringTable.tq()))
			{
				Color color2 = new Color(255, 235, 150);
				BlastCenter = Position;
				AuraTimer = 6f;
				AuraPhase = 0f;
				GameSession.GetInstance().GetParticleSystem()?.SpawnDivinePillar(Position, 60, Color.White, color2, 640f, 80f);
				SpawnBlastWave(Position, 700f, color2);
				FloatingTextManager.Show("" + StringTable.VF() + GetLevel(), StringTable.Vf(), Position + new Vector2(0f, -190f), color2, false, false, null, false, false, 1.4f, false, 0f);
			}
		}

        private float ComputeDamageMultiplier()
		{
			// Adds TraitUtility.ComputeBonus (over Momentum, LastStand and the elapsed-to-spawn
			// tick ratio) to 0.03 per DrainStacks per ZealotsTongue. The ratio falls back to 1.0
			// when GetSpawnTicks is not positive, avoiding a division by zero. For example, 4
			// stacks and 2 traits add 0.24.
			return TraitUtility.ComputeBonus(Balance, CountTrait(EvvaBex.ItemTrait.Momentum), CountTrait(EvvaBex.ItemTrait.LastStand), (GetSpawnTicks() > 0) ? ((double)GetElapsedTicks() / (double)GetSpawnTicks()) : 1.0) + (((DrainStacks > 0) ? ((float)DrainStacks * 0.03f * (float)CountTrait(EvvaBex.ItemTrait.ZealotsTongue)) : 0f));
		}

        private double ComputeBonusFraction()
		{
			// Returns 0 when there are no abilities and no revive. Otherwise it sums independent
			// additive fractions.
			if (Abilities.Count == 0 && !HasRevived)
			{
				return 0.0;
			}
			double num = 0.0;
			if (HasLifeLeechFlag)
			{
				num += 0.2f * CountTrait(EvvaBex.ItemTrait.BulwarkStance);
			}
			int num2 = CountTrait(EvvaBex.ItemTrait.AvatarOfWrath);
			if (num2 > 0)
			{
				TileMap grid = GameSession.GetInstance().Grid;
				if (grid != null && grid.GetParallax() > 0f)
				{
					// The AvatarOfWrath term grows the deeper Position is inside the parallax
					// radius around the grid origin: 0.01 per 100 units per trait. For example,
					// parallax 800 at distance 300 with one trait adds 0.05.
					float num3 = grid.GetParallax() - Vector2.Distance(Position, grid.GetOrigin());
					if (num3 > 0f)
					{
						num += num3 / 100f * 0.01f * num2;
					}
				}
			}
			int num4 = CountTrait(EvvaBex.ItemTrait.ElementalAttunement);
			if (num4 > 0)
			{
				// Adds 0.08 per trait per active session effect, so 2 traits and 3 effects give
				// 0.48.
				num += 0.08f * num4 * GameSession.GetInstance().CountActiveEffects();
			}
			if (HasRevived)
			{
				num += 0.5;
			}
			return num;
		}

        private long ComputeMissingHealthBonus()
		{
			int num = CountTrait(EvvaBex.ItemTrait.LastRites);
			if (num == 0 || GetSpawnTicks() <= 0L)
			{
				return 0L;
			}
			// Scales with the unfilled share of the spawn ticks. With 2 LastRites and 25 of 100
			// ticks elapsed, 2 × 0.75 × 100 gives 150. The clamp makes any elapsed value at or
			// over the cap yield 0.
			return (long)((double)num * (1.0 - Math.Clamp((double)GetElapsedTicks() / (double)GetSpawnTicks(), 0.0, 1.0)) * 100.0);
		}

        /// <summary>
        /// Applies up to three multiplicative scalings in order: biome volatility when it is not 1,
        /// the session GemScale when a layout is active and GemScale is below 1, and 0.65 per Epic
        /// item. Each step floors at 1, so a positive amount stays positive. For example, 100 with
        /// two Epic items becomes 42 (100 × 0.4225, truncated).
        /// </summary>
        private long ScaleCostWithBuffs(long amount)
		{
			float num = BiomeData.Volatility;
			if (num != 1f)
			{
				amount = Math.Max(1L, (long)((float)amount * num));
			}
			if (GameSession.GetInstance().HasActiveLayout() && GameSession.GetInstance().GemScale < 1f)
			{
				amount = Math.Max(1L, (long)((float)amount * GameSession.GetInstance().GemScale));
			}
			int num2 = CountCategory(ItemGrade.Epic);
			if (num2 > 0)
			{
				amount = Math.Max(1L, (long)((double)amount * Math.Pow(0.6500000059604645, (double)num2)));
			}
			return amount;
		}

        internal void AbsorbDamage(long amount)
		{
			// Does nothing while dead or for non-positive amounts. Bloodpact then doubles the
			// amount before it is scaled.
			if (IsDead2() || amount <= 0L)
			{
				return;
			}
			if (CountTrait(EvvaBex.ItemTrait.Bloodpact) > 0)
			{
				amount *= 2L;
			}
			long num = ScaleCostWithBuffs(amount);
			// This is the room left below the cap. Only the part of the scaled amount that
			// overflows this room can feed DrainReserve.
			long num2 = GetSpawnTicks() - GetElapsedTicks();
			if (num > num2)
			{
				int num3 = CountTrait(EvvaBex.ItemTrait.Overheal) + (BiomeData.IsRadiant ? 1 : 0);
				if (num3 > 0)
				{
					// The reserve limit is 0.2 of the spawn ticks per Overheal stack, plus one
					// stack when the biome is radiant. The overflow taken is capped by what the
					// limit leaves after DrainReserve. For example: cap 1000, one stack, reserve
					// 150 and overflow 80 give a limit of 200 with 50 left, so 50 goes into both
					// DrainReserve and DivineBank.
					long num4 = (long)(0.2f * (float)GetSpawnTicks() * (float)num3);
					long num5 = Math.Min(num - num2, Math.Max(0L, num4 - DrainReserve));
					if (num5 > 0L)
					{
						DrainReserve += num5;
						DivineBank += num5;
						DivineTimer = Math.Max(DivineTimer, 30f);
						GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingParticles(Position, 3, new Color(160, 255, 200), 0.7f);
					}
				}
			}
			// The elapsed ticks still rise by the full scaled amount, including any overflow
			// banked above, but never past the cap.
			SetElapsedTicks(Math.Min(GetSpawnTicks(), GetElapsedTicks() + num));
		}

        /// <summary>
        /// Resets HasNovaFired and HasRevived, so TriggerNova can fire again. It empties the same
        /// queues as ResetTransientState but leaves bonuses and the second wind path alone.
        /// </summary>
        public void ClearTracking()
		{
			HasNovaFired = false;
			HasRevived = false;
			
			IsDivineActive = false;
			ShockwaveQueue.Clear();
			PillarQueue.Clear();
			stackCounts.Clear();
			DamageOverTime.Clear();
		}

        internal int BoostAttack(int value)
		{
			int num = CountTrait(EvvaBex.ItemTrait.PackLeader);
			if (num > 0)
			{
				// PackLeader adds 25% per stack, truncated: 3 stacks turn 10 into 17.
				return (int)((double)value * (1.0 + 0.25 * (double)num));
			}
			return value;
		}

        internal int ReduceByDefence(int value)
		{
			int num = CountTrait(EvvaBex.ItemTrait.Graze);
			if (num <= 0)
			{
				return value;
			}
			// Graze cuts 20% per stack, but the factor never drops below 0.5 and the result never
			// below 1. From 3 stacks on, the 0.5 floor applies, so 10 becomes 5.
			return Math.Max(1, (int)((double)value * Math.Max(0.5, 1.0 - 0.2f * num)));
		}

        internal bool TryFrostNova(Vector2 point)
		{
			int num = CountTrait(EvvaBex.ItemTrait.FrostbiteEdge);
			if (num <= 0 || IsDead2())
			{
				return false;
			}
			// The chance is 0.15 per FrostbiteEdge stack, capped at 0.75, which is reached at 5
			// stacks.
			if (GameSession.GetInstance().random.NextDouble() >= Math.Min(0.75, (double)(0.15f * (float)num)))
			{
				return false;
			}
			// The caster pays 1% of its spawn ticks (at least 1) through AbsorbDamage, so
			// Bloodpact, scaling and overflow banking all apply to this cost.
			AbsorbDamage(Math.Max(1L, (long)((float)GetSpawnTicks() * 0.01f)));
			ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
			Color color = new Color(160, 255, 220);
			particleSystem?.SpawnFrostShards(point, 10, color);
			particleSystem?.SpawnShockwaveRing(point, 120f, color, 0.3f, 4f);
			FloatingTextManager.Show("" + StringTable.VG() + GetLevel(), StringTable.Vg(), Position + new Vector2(0f, -130f), color, false, false, null, false, false, 1f, false, 0f);
			return true;
		}

        public bool HasPickupBonus()
		{
			return CountTrait(EvvaBex.ItemTrait.ZealotsTongue) > 0;
		}

        internal void ApplyMarkAtPoint(Vector2 point)
		{
			if (IsDead2() || !HasPickupBonus())
			{
				return;
			}
			// Each mark adds one stack up to 10 and restarts DrainTimer at 3. The text appears
			// whenever the count is 10 after the call, including repeated calls at the cap.
			DrainStacks = Math.Min(10, DrainStacks + 1);
			DrainTimer = 3f;
			GameSession.GetInstance().GetParticleSystem()?.SpawnCustomParticle(point, new Vector2(0f, -160f), 0.25f, Color.White, 6f, 1f, 0f);
			if (DrainStacks == 10)
			{
				FloatingTextManager.Show("" + StringTable.VH() + GetLevel(), StringTable.Vh(), Position + new Vector2(0f, -150f), new Color(255, 240, 180), false, false, null, false, false, 1f, false, 0f);
			}
		}

        public int GetLevel2()
		{
			return Level;
		}

        private void SetCurrentLevel(int value)
		{
			Level = value;
		}

        public int GetTier()
		{
			return Tier;
		}

        private void SetTier(int value)
		{
			Tier = value;
		}

        /// <summary>
        /// Returns GetEffectBudget, not Level.
        /// </summary>
        public int GetLevelAlias()
		{
			return GetEffectBudget();
		}

        public int GetExperience()
		{
			return Experience;
		}

        private void SetExperience(int value)
		{
			Experience = value;
		}

        public int GetRank()
		{
			return Rank;
		}

        private void SetRank(int value)
		{
			Rank = value;
		}

        public int CountStat(Priority stat)
		{
			return StatValues[(int)stat];
		}

        public float GetStamina()
		{
			return Stamina;
		}

        private void SetStamina(float value)
		{
			Stamina = value;
		}

        public bool GetIsActive()
		{
			return IsActive2;
		}

        public void SetIsActive(bool value)
		{
			IsActive2 = value;
		}

        public float GetCooldownTimer()
		{
			return CooldownTimer;
		}

        private void SetCooldownTimer(float value)
		{
			CooldownTimer = value;
		}

        private float ComputeReviveDelay()
		{
			// SecondWind shortens the delay from 3 to 1, no matter how many stacks are held.
			if (CountTrait(EvvaBex.ItemTrait.SecondWind) <= 0)
			{
				return 3f;
			}
			return 1f;
		}

        private int ComputeMarkPower()
		{
			// Each BouncingBolts stack gives 3 bounces to every projectile built by QueueStrike.
			return 3 * CountTrait(EvvaBex.ItemTrait.BouncingBolts);
		}

        private bool CanEchoStrike()
		{
			if (!IsDead2())
			{
				return CountTrait(EvvaBex.ItemTrait.HexReflection) > 0;
			}
			return false;
		}

        public bool HasAnyTrait()
		{
			// True when any of these four traits has at least one stack.
			return CountTrait(EvvaBex.ItemTrait.TimeLoop) + CountTrait(EvvaBex.ItemTrait.Singularity) + CountTrait(EvvaBex.ItemTrait.MirrorForge) + CountTrait(EvvaBex.ItemTrait.Phylactery) > 0;
		}

        public bool ShouldStopTimers()
		{
			// Always true for Archer and Holy. Other classes need one of the HasAnyTrait traits.
			if (IsNotSupportClass())
			{
				return HasAnyTrait();
			}
			return true;
		}

        private float ComputeAttackSpeed()
		{
			// Picks a single multiplier by priority rather than stacking them: ChannelTimer gives
			// 2, then FrostTimer3 1.6, then BuffTimer 1.45, otherwise 1.
			if (ChannelTimer <= 0f)
			{
				if (FrostTimer3 <= 0f)
				{
					if (BuffTimer <= 0f)
					{
						return 1f;
					}
					return 1.45f;
				}
				return 1.6f;
			}
			return 2f;
		}

        internal float GetAttackSpeed()
		{
			return ComputeAttackSpeed();
		}

        internal float ComputeHealthFraction()
		{
			// Returns 1 while alive. While dead it fades linearly to 0 over 1.6 units of
			// DyingElapsed, so 0.8 elapsed gives 0.5.
			if (!IsDead2())
			{
				return 1f;
			}
			return MathHelper.Clamp(1f - DyingElapsed / 1.6f, 0f, 1f);
		}

        internal float ComputeShieldArc()
		{
			if (KnockbackTimer <= 0f)
			{
				return 0f;
			}
			// Follows a sine arch over the knockback: 0 at the start, 190 when KnockbackTimer is
			// at half of KnockbackDuration, and back to 0 at the end.
			return (float)Math.Sin((1f - MathHelper.Clamp(KnockbackTimer / KnockbackDuration, 0f, 1f)) * 3.1415926535897931) * 190f;
		}

	    internal bool HasShield()
		{
			return KnockbackTimer > 0f;
		}

        private static bool IsOrdinaryBuilding(Building building)
		{
			// False for a null building and for any of the four excluded kinds.
			if (building != null && building.Kind != StringTable.ee() && building.Kind != StringTable.eT() && building.Kind != StringTable.fc())
			{
				return building.Kind != StringTable.HP();
			}
			return false;
		}

        internal bool TryStrikeNearest(Vector2 origin, Color color)
		{
			// Works only for the hero class whose enum value is the default, with positive
			// DivineBank and DivineTimer, and while alive.
			if (GetHeroClass() != default(EvvaBex.HeroClass) || DivineBank <= 0L || DivineTimer <= 0f || IsDead2())
			{
				return false;
			}
			Enemy target = null;
			float num = 3000f;
			// Finds the nearest living, targetable enemy within 3000 units. With none, the shot
			// goes along (0,-1). A target exactly at the origin gives (1,0), so Normalize never
			// sees a zero vector.
			foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
			{
				if (enemy.IsAlive() && IsTargetable(enemy))
				{
					float num2 = Vector2.Distance(origin, GetPosition(enemy));
					if (num2 < num)
					{
						num = num2;
						target = enemy;
					}
				}
			}
			Vector2 vector = ((target != null) ? (GetPosition(target) - origin) : new Vector2(0f, -1f));
			if (vector == Vector2.Zero)
			{
				vector = new Vector2(1f, 0f);
			}
			vector.Normalize();
			// Damage is twice GetCriticalDamage, at least 1, with scale 1.2 and range 2200.
			QueueStrike(origin, vector, Math.Max(1L, GetCriticalDamage() * 2), 1.2f, 2200f);
			ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
			particleSystem?.SpawnGlowingExplosionParticles(origin, 6, new Color(255, 170, 60), 0.7f);
			particleSystem?.SpawnShockwaveRing(origin, 120f, new Color(255, 200, 90), 0.25f, 4f);
			return true;
		}

        internal bool TryStrikeNearestWithColor(Vector2 origin, Color color)
		{
			// Uses the same targeting and fallbacks as TryStrikeNearest, but is gated only on a
			// running NovaTimer and being alive. It uses scale 1.3 and the caller's color for the
			// explosion.
			if (NovaTimer <= 0f || IsDead2())
			{
				return false;
			}
			Enemy target = null;
			float num = 3000f;
			foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
			{
				if (enemy.IsAlive() && IsTargetable(enemy))
				{
					float num2 = Vector2.Distance(origin, GetPosition(enemy));
					if (num2 < num)
					{
						num = num2;
						target = enemy;
					}
				}
			}
			Vector2 vector = ((target != null) ? (GetPosition(target) - origin) : new Vector2(0f, -1f));
			if (vector == Vector2.Zero)
			{
				vector = new Vector2(1f, 0f);
			}
			vector.Normalize();
			QueueStrike(origin, vector, Math.Max(1L, GetCriticalDamage() * 2), 1.3f, 2200f);
			ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
			particleSystem?.SpawnGlowingExplosionParticles(origin, 8, color, 0.8f);
			particleSystem?.SpawnShockwaveRing(origin, 140f, new Color(160, 255, 220), 0.3f, 4f);
			return true;
		}

        private void QueueStrike(Vector2 origin, Vector2 direction, long damage, float scale = 1f, float range = 1400f)
		{
			// Accepts any nonzero direction length because it normalizes here. A zero vector
			// becomes (1,0).
			if (direction == Vector2.Zero)
			{
				direction = new Vector2(1f, 0f);
			}
			direction.Normalize();
			// Speed is a fixed 1500 and damage is floored at 1. MaxHits is 1 plus PiercingShots,
			// and Bounces comes from ComputeMarkPower.
			projectiles.Add(new ProjectileData
			{
				Position = origin,
				Direction = direction,
				Speed = 1500f,
				Range = range,
				Damage = Math.Max(1L, damage),
				MaxHits = 1 + CountTrait(EvvaBex.ItemTrait.PiercingShots),
				Bounces = ComputeMarkPower(),
				Scale = scale
			});
		}

        private void QueueShockwave(float source, float duration)
		{
			// A call replaces ShockwaveSource unless a shockwave is running with a larger source,
			// and it only ever extends the timer. For example, with timer 2 and source 5, source 3
			// is ignored, while source 7 with duration 1 sets source 7 and keeps timer 2.
			if (!(ReflectTimer > 0f) || !(ShockwaveSource > source))
			{
				ShockwaveSource = source;
				ReflectTimer = Math.Max(ReflectTimer, duration);
			}
		}

        public bool HasActiveTimers()
		{
			// True if any one of the five timers is still positive.
			if (!(StunTimer > 0f) && !(EchoTimer > 0f) && !(ArcaneTimer > 0f) && !(ChillTimer > 0f))
			{
				return ChillTimer2 > 0f;
			}
			return true;
		}

        public long ComputeTotalDivineBonus()
		{
			// Sums the start ticks with five extras. These are BurstCount times 1% of the start
			// ticks scaled by the Burst multiplier (each burst at least 1),
			// ComputeMissingHealthBonus, and half the start ticks with HasEchoFlag. The last two
			// are ComboCounter while EmpowerTimer runs and 0.4 of the start ticks per
			// BulwarkStance with HasLifeLeechFlag.
			return GetStartTicks() + (long)BurstCount * Math.Max(1L, (long)((double)GetStartTicks() * 0.01 * (double)GetStatMultiplier(Direction.Burst))) + ComputeMissingHealthBonus() + ((HasEchoFlag ? GetStartTicks() / 2 : 0L)) + ((EmpowerTimer > 0f) ? ComboCounter : 0L) + (HasLifeLeechFlag ? (long)(GetStartTicks() * 0.4f * CountTrait(EvvaBex.ItemTrait.BulwarkStance)) : 0L);
		}

        internal void TriggerNova()
		{
			// Fires at most once until ClearTracking resets HasNovaFired, and only while alive
			// with Corrosion. It only plays effects, a camera shake and text.
			if (!HasNovaFired && !IsDead2() && CountTrait(EvvaBex.ItemTrait.Corrosion) != 0)
			{
				HasNovaFired = true;
				ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
				Color color = new Color(255, 90, 50);
				particleSystem?.SpawnNovaPulse(Position, 700f, color, 36, 460f, 24, 1.1f);
				particleSystem?.SpawnShockwaveRing(Position, 500f, color, 0.6f, 14f);
				particleSystem?.SpawnDivinePillar(Position, 24, Color.White, color, 520f, 50f);
				GameSession.GetInstance().Camera2?.StartShake(5f, 0.3f);
				FloatingTextManager.Show("" + StringTable.VI() + GetLevel(), StringTable.Vi(), Position + new Vector2(0f, -200f), color, false, false, null, false, false, 1.5f, false, 0f);
			}
		}

        internal bool IsPursuing()
		{
			return ChainTimer > 0f;
		}

        internal bool IsChainedTarget(Enemy enemy)
		{
			// Membership counts only while ChainTimer is positive. A null enemy is never chained.
			if (ChainTimer > 0f && enemy != null)
			{
				return ChainedEnemies.Contains(enemy);
			}
			return false;
		}

        private void SpawnImplodedCopy(Enemy source)
		{
			GameSession session = GameSession.GetInstance();
			// Returns quietly when there is no session or no active level.
			if (((session != null) ? session.ActiveLevel : null) != null)
			{
				Vector2 position = source.Position;
				// The copy gets 35% of the source's max health and base damage (each at least 1)
				// and a speed of at least 100. Only a non-null minion is tracked in
				// ImplodedEnemies and gets effects.
				long health = Math.Max(1L, (long)((double)source.MaxHealth * 0.35));
				long amount = source.BaseDamage;
				long num = Math.Max(1L, (long)((double)amount * 0.35));
				Enemy item = session.ActiveLevel.QueueMinion(position, health, Math.Max(100, source.BaseSpeed), num, 190);
				if (item != null)
				{
					ImplodedEnemies.Add(item);
					ParticleSystem particleSystem = session.GetParticleSystem();
					Color color = new Color(130, 255, 150);
					Color color2 = new Color(90, 60, 140);
					particleSystem?.SpawnImplosion(position, 220f, 14, color);
					particleSystem?.SpawnDivinePillar(position, 20, color, color2, 420f, 40f);
					particleSystem?.SpawnGlowingUpwardParticles(position, 10, color, 1.4f);
					particleSystem?.SpawnShockwaveRing(position, 200f, color2, 0.4f, 8f);
					FloatingTextManager.Show("" + StringTable.VJ() + item.Id, StringTable.Vj(), position + new Vector2(0f, -120f), color, false, false, null, false, false, 1.2f, false, 0f);
				}
			}
		}

        internal void SpreadChainDamage(Enemy source, long damage)
		{
			// Every other living chained enemy takes 35% of the damage, at least 1, so 100 becomes
			// 35. The source itself and null or dead entries are skipped.
			long num = Math.Max(1L, (long)((double)damage * 0.35));
			Color color = new Color(200, 40, 70);
			Vector2 vector = GetPosition(source);
			ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
			foreach (Enemy enemy in ChainedEnemies)
			{
				if (enemy != null && enemy.IsAlive() && enemy != source)
				{
					Vector2 vector2 = GetPosition(enemy);
					particleSystem?.SpawnTracerLine(vector, vector2, color, 14);
					enemy.TakeHit(num, EvvaBex.ElementType.None, null, false, color, 0.85f, false, null, false);
				}
			}
		}

        public bool IsNotSupportClass()
		{
			// True for every hero class except Archer and Holy.
			if (GetHeroClass() != EvvaBex.HeroClass.Archer)
			{
				return GetHeroClass() != EvvaBex.HeroClass.Holy;
			}
			return false;
		}

        public bool CanUseAbilities()
		{
			// Archer and Holy can always use abilities. Other classes need ExtraStrikes or one of
			// the HasAnyTrait traits.
			if (IsNotSupportClass())
			{
				if (ExtraStrikes <= 0)
				{
					return HasAnyTrait();
				}
				return true;
			}
			return true;
		}

        private float ComputeReachRadius()
		{
			// Archer and Holy use ScaledDamage. Other classes use 1.2 times GetTotalPower, raised
			// to at least 900 when they have ExtraStrikes or a HasAnyTrait trait.
			if (IsNotSupportClass())
			{
				if (ExtraStrikes <= 0 && !HasAnyTrait())
				{
					return GetTotalPower() * 1.2f;
				}
				return Math.Max(GetTotalPower() * 1.2f, 900f);
			}
			return ScaledDamage();
		}

        public bool IsDead2()
		{
			return IsDead;
		}

        private void SetIsDead(bool value)
		{
			IsDead = value;
		}

        public bool IsInvulnerable()
		{
			return IsInvulnerable2;
		}

        private void SetIsInvulnerable(bool value)
		{
			IsInvulnerable2 = value;
		}

        public bool IsStealthed()
		{
			return IsStealthed2;
		}

        private void SetIsStealthed(bool value)
		{
			IsStealthed2 = value;
		}

        public int GetResourceCount()
		{
			// Returns Appearance.Direction as the count.
			return Appearance.Direction;
		}

        internal Vector2 GetLastMoveDirection()
		{
			return LastMoveDirection;
		}

        private void SetLastMoveDirection(Vector2 value)
		{
			LastMoveDirection = value;
		}
    }
}
