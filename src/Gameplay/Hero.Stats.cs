/*
 * Holds the hero's trait-driven combat effects, healing and damage scaling, per-frame timers,
 * status-slot reporting, stat caps and talent-node application. AddItem writes talent ranks, trait
 * bonuses, specials and flags, then calls RecalculateStats. CountTrait adds those talent bonuses
 * to trait counts from Allies, and most modifiers below scale with that total. Several timers are
 * set in one method, counted down in UpdateTimers and read in ReduceDamage or healing, so they
 * form one shared state machine. Almost every method reads MainGame.Instance for particles, mode
 * checks and global multipliers.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using f;
using Game;
using Microsoft.Xna.Framework;
using Strings = Localization.LocalizedText;

namespace Gameplay
{
	public partial class Hero {
		private void ShowHolyNova(Creature target) {
			// The burst needs a pending flag, a target and neither chaining nor overdrive;
			// otherwise the flag stays set for a later call.
			if (!burstPending || IsChaining || IsOverdrive || target == null) {
				return;
			}
			// The flag is consumed before the trait check, so a hero without the surge trait still
			// loses the pending burst.
			burstPending = false;
			if (!HasSurgeTrait()) {
				return;
			}
			bool echo = HasEchoTrait();
			float radius = echo ? 420f : 340f;
			// Damage is a share of the hero's own max health, at least 1; for example 2000 max
			// health without the echo trait gives 100.
			long damage = Math.Max(1L, (long)((double)GetMaxHealth() * (echo ? 0.08f : 0.05f)));
			Vector2 center = GetAnchorPosition(target);
			MainGame game = MainGame.Instance;
			foreach (Creature enemy in FindTargetsNear(center, radius)) {
				game.DispatchUnit(enemy, damage);
				// Only enemies that survive the hit are moved.
				if (enemy.HasHealth()) {
					game.MoveEntity(enemy, 0.65f, 1.5f);
				}
			}
			ParticleSystem particles = game.Particles;
			particles?.SpawnShockwaveRing(center, radius, holyColor, RingThickness, echo ? 14f : 10f);
			particles?.SpawnGlowingExplosionParticles(center, echo ? 18 : 12, holyColor, 1.1f);
			game.Camera?.A(echo ? 6f : 4f, 0.25f);
			Ui.FloatingText.A(Strings.XM() + GetLevel(), echo ? Strings.XN() : Strings.Xm(), center + new Vector2(0f, -150f), holyColor, false, false, null, false, false, echo ? 1.6f : 1.35f, false, 0f);
		}

		private void ApplyRegeneration(long amount) {
			if (amount <= 0L || Allies.Count == 0 || !HasVeilAltTrait()) {
				return;
			}
			// The heal ratio is 6% of the amount, plus 1.5% per combo stack with the tier-two veil
			// trait, so four stacks give 12%; UpdateTimers clears the stacks when chargeRate runs
			// out.
			double ratio = 0.06f + (HasVeilTierTwo() ? 0.015f * comboStacks : 0d);
			ApplyHealing(Math.Max(1L, (long)(amount * ratio)));
		}

		private void ActivateShield() {
			if (Allies.Count > 0 && HasRuneAltTrait()) {
				// UpdateTimers counts this charge down each frame.
				explosionCharge = 4f;
			}
		}

		private void DecayStatusEffects() {
			if (IsDead() || Allies.Count == 0 || !HasRuneTierTwo()) {
				return;
			}
			// Keys are copied into a reusable list first so the halving loop writes through the
			// indexer without enumerating the dictionary it changes.
			expiredKeys.Clear();
			foreach (string key in statusTimers.Keys) {
				expiredKeys.Add(key);
			}
			foreach (string key in expiredKeys) {
				// Every status timer is halved; Max(0) only keeps negative values at zero.
				statusTimers[key] = Math.Max(0f, statusTimers[key] * 0.5f);
			}
			// Assassin stacks grow by one per call and stop at 2.
			if (Class == HeroClass.Assassin && assassinStacks < 2) {
				assassinStacks++;
			}
			MainGame.Instance.Particles?.SpawnGlowingSpiralParticles(Position, 14, sacredColor, 1.3f);
			Ui.FloatingText.A(Strings.Xn() + GetLevel(), Strings.XO(), Position + new Vector2(0f, -170f), sacredColor, false, false, null, false, false, 1.5f, false, 0f);
		}

		private long ApplyBonusDamage(Creature target, long damage) {
			if (auraLingerTimer <= 0f || target == null || Allies.Count == 0 || !HasRuneTrait()) {
				return damage;
			}
			// Without the Overload ability the linger window is spent by this hit; with it the
			// window stays open for later hits.
			if (!HasAbility(Skill.Overload)) {
				auraLingerTimer = 0f;
			}
			// The bonus is 12% of the target's missing health, capped at three times the hero's
			// damage output; for example, a 1000 max-health target at 400 health gives 72 when the
			// cap is higher.
			long bonus = Math.Min((long)(Math.Max(0L, target.MaxHealth - target.GetHealth()) * (double)0.12f), (long)(GetDamageOutput() * 3d));
			if (bonus <= 0L) {
				return damage;
			}
			MainGame.Instance.Particles?.SpawnGlowingExplosionParticles(GetAnchorPosition(target), 8, sacredColor, 0.9f);
			return damage + bonus;
		}

		private long ReduceDamage(long damage) {
			// Damage of 1 or less is returned unchanged, and each cut below keeps at least 1.
			if (Allies.Count == 0 || damage <= 1L) {
				return damage;
			}
			// The cuts multiply: 100 damage with all three active and the rune trait becomes 85,
			// then 59, then 35.
			if (hasAura && HasVeilAltTwo()) {
				damage = Math.Max(1L, (long)(damage * (double)0.85f));
			}
			if (decayTimer > 0f) {
				damage = Math.Max(1L, (long)(damage * (double)0.7f));
			}
			if (auraTimer3 > 0f && HasRuneAltTwo()) {
				damage = Math.Max(1L, (long)(damage * (1d - (HasRuneTrait() ? 0.4f : 0.3f))));
			}
			return damage;
		}

		internal void ProcessHit(long damage) {
			// The flag is set only for the length of this TakeDamage call, and finally clears it
			// even if TakeDamage throws, so the 15% cut in ReduceDamage can apply only to damage
			// taken inside this call.
			hasAura = true;
			try {
				TakeDamage(damage, null, null);
			} finally {
				hasAura = false;
			}
		}

		private void UpdateTimers(float deltaTime) {
			// When the combo window runs out, comboStacks returns to zero, which removes the
			// per-stack heal bonus in ApplyRegeneration.
			if (chargeRate > 0f) {
				chargeRate -= deltaTime;
				if (chargeRate <= 0f) {
					comboStacks = 0;
				}
			}
			if (explosionCharge > 0f) {
				explosionCharge -= deltaTime;
			}
			// These three timers tick before the death check, so the bonusTimer cooldown keeps
			// running while the hero is dead or has no allies.
			if (bonusTimer > 0f) {
				bonusTimer -= deltaTime;
			}
			// Death or an empty Allies list ends any active regeneration window at once.
			if (IsDead() || Allies.Count == 0) {
				decayTimer = 0f;
				return;
			}
			if (IsActive()) {
				// While IsActive holds, the timer is pinned at 2 seconds, so the ReduceDamage cut
				// that reads it lasts 2 seconds after activity stops.
				auraTimer3 = 2f;
			} else if (auraTimer3 > 0f) {
				auraTimer3 -= deltaTime;
			}
			if (decayTimer > 0f) {
				decayTimer -= deltaTime;
				// Over the 4-second window this heals 25% of max health in total; 1000 max health
				// gives 62.5 per second, and the fraction carries over in healAccumulator until it
				// adds up to a whole point.
				healAccumulator += GetMaxHealth() * 0.25f / 4f * deltaTime;
				if (healAccumulator >= 1f) {
					long whole = (long)healAccumulator;
					healAccumulator -= whole;
					SetHealth(Math.Min(GetMaxHealth(), GetHealth() + whole));
				}
			} else if (bonusTimer <= 0f && HasVeilTrait() && GetMaxHealth() > 0L && GetHealth() > 0L && GetHealth() < (long)(GetMaxHealth() * (double)0.35f)) {
				decayTimer = 4f;
				bonusTimer = BeamLength;
				healAccumulator = 0f;
				ParticleSystem particles = MainGame.Instance.Particles;
				particles?.SpawnShockwaveRing(Position, 320f, hellColor, 0.5f, 12f);
				particles?.SpawnGlowingSpiralParticles(Position, 18, hellColor, 1.4f);
				Ui.FloatingText.A(Strings.Xo() + GetLevel(), Strings.XP(), Position + new Vector2(0f, -180f), hellColor, false, false, null, false, false, 1.6f, false, 0f);
			}
			if (HasEchoAltTrait()) {
				auraTimer2 += deltaTime;
				// Subtracting 0.5 keeps the leftover time, but at most one pulse fires per frame
				// even when deltaTime is large.
				if (auraTimer2 >= 0.5f) {
					auraTimer2 -= 0.5f;
					bool echo = HasEchoTrait();
					// Each pulse deals half of 1% of max health, or 1.5% with the echo trait, at
					// least 1; 1000 max health gives 5 per pulse.
					long damage = Math.Max(1L, (long)((double)GetMaxHealth() * (echo ? 0.015f : 0.01f) * 0.5));
					MainGame game = MainGame.Instance;
					ParticleSystem particles = game.Particles;
					foreach (Creature enemy in FindTargetsNear(Position, echo ? 360f : 320f)) {
						game.DispatchUnit(enemy, damage);
						particles?.SpawnParticles(GetAnchorPosition(enemy), 2, holyColor, GlowAlpha);
					}
				}
			} else {
				auraTimer2 = 0f;
			}
		}

		private static void UpdateHitCounter(ref int count, ref double lastTime, bool continuing) {
			double now = MainGame.Instance.Elapsed.TotalSeconds;
			// A new sequence restarts the count at 1 and stamps the current time.
			if (!continuing) {
				count = 1;
				lastTime = now;
				return;
			}
			// A continuing sequence counts up at most once per 0.15 seconds and stops at 99; a
			// clock that moved backwards also counts and resyncs lastTime.
			if (now - lastTime >= 0.15 || now < lastTime) {
				count = Math.Min(99, count + 1);
				lastTime = now;
			}
		}

		internal void FillBuffSlots(Q[] slots) {
			// Every slot is reset first, so a dead hero or an expired effect leaves a default
			// entry.
			for (int i = 0; i < slots.Length; i++) {
				slots[i] = default;
			}
			if (IsDead()) {
				return;
			}
			if (CleanseTimer > 0f) {
				slots[0] = new Q { A = true, jfn = CleanseTimer, jfo = burnDamage2, a = burnTickCount };
			}
			if (PoisonTimer > 0f) {
				slots[1] = new Q { A = true, jfn = PoisonTimer, jfo = frostDamage, a = frostTickCount };
			}
			if (ChillTimer2 > 0f) {
				slots[2] = new Q { A = true, jfn = ChillTimer2, jfo = shockDamage, a = shockTickCount };
			}
			if (FrostTimer > 0f) {
				slots[3] = new Q { A = true, jfn = FrostTimer };
			}
			if (freezeTimer > 0f) {
				slots[4] = new Q { A = true, jfn = freezeTimer };
			}
			if (FrostTimer2 > 0f) {
				// Percentage-style values are stored as whole numbers by rounding, so 0.125
				// becomes 13.
				slots[5] = new Q { A = true, jfn = FrostTimer2, jfp = (int)MathF.Round(burnDamage * 100f) };
			}
			if (IsStasised()) {
				slots[6] = new Q { A = true, jfn = Math.Max(0f, DeathMarkTimer) };
			}
			if (CurseTimer > 0f) {
				slots[7] = new Q { A = true, jfn = CurseTimer, jfp = (int)MathF.Round(poisonRate * 100f) };
			}
			if (BurnChance > 0f) {
				slots[8] = new Q { A = true, jfn = BurnChance, jfp = 15 };
			}
			if (GlassDancer && auraStrength > 0f) {
				slots[9] = new Q { A = true, jfn = auraStrength, jfp = 25 };
			}
			MainGame game = MainGame.Instance;
			if (game != null && game.IsEndlessMode()) {
				if (game.GetAmbientR() > 0f) {
					// These indices reach 13, so the caller's array needs at least 14 entries
					// whenever endless mode sets them, or the write throws
					// IndexOutOfRangeException.
					slots[11] = new Q { A = true, jfn = game.GetAmbientR(), jfp = 20 };
				}
				if (game.GetAmbientG() > 0f) {
					slots[12] = new Q { A = true, jfn = game.GetAmbientG(), jfp = 25 };
				}
				if (game.GetAmbientB() > 0f) {
					slots[13] = new Q { A = true, jfn = game.GetAmbientB(), jfp = 15 };
				}
			}
			if (game != null && game.IsWorldReady() && game.Corruption > 0) {
				// Slot 10 is written last; its count is Corruption divided by 5, at least 1, so
				// Corruption 12 gives 2 and Corruption 3 gives 1.
				slots[10] = new Q { A = true, jfp = game.BonusPercent, a = Math.Max(1, game.Corruption / 5) };
			}
		}

		public static int GetBuffCap() {
			// Without a running game or outside endless mode the cap is int.MaxValue, which in
			// practice means no cap.
			if (MainGame.Instance == null || !MainGame.Instance.IsEndlessMode()) {
				return int.MaxValue;
			}
			return 100;
		}

		private static bool IsAuraActive() {
			return MainGame.Instance != null && MainGame.Instance.IsInteractionLocked();
		}

		private static Dictionary<int, Creature> GetUnitsById() {
			return MainGame.Instance.ActiveTowerMap;
		}

		internal void TickRefresh() {
			if (!IsDead()) {
				// Status effects tick before they are halved, and both steps are skipped for a
				// dead hero.
				TickStatusEffects();
				DecayStatusEffects();
			}
		}

		public static int GetBaseStatCap() {
			// The checks run in order: no game gives 80, a ready world gives 600 even in endless
			// mode, then endless gives 100 and anything else 80.
			if (MainGame.Instance == null) {
				return 80;
			}
			if (MainGame.Instance.IsWorldReady()) {
				return 600;
			}
			return MainGame.Instance.IsEndlessMode() ? 100 : 80;
		}

		public static int GetStatCap(int tier) {
			// The tier argument matters only in endless mode; otherwise every tier shares the base
			// cap.
			if (MainGame.Instance == null || !MainGame.Instance.IsEndlessMode()) {
				return GetBaseStatCap();
			}
			return MainGame.GetUpgradeCost(tier);
		}

		public HeroClass Class => heroClass;

		public GameContext GetEquippedItem() {
			return equippedItem;
		}

		public void SetEquippedItem(GameContext value) {
			equippedItem = value;
		}

		public int GetLevel() {
			return level;
		}

		public void SetLevel2(int value) {
			level = value;
		}

		public long GetMaxHealth() {
			return maxHealth;
		}

		private void SetMaxHealth(long value) {
			maxHealth = value;
		}

		public long GetHealth() {
			return aiTickInterval;
		}

		public void SetHealth(long value) {
			aiTickInterval = value;
		}

		public long GetGoldTotal() {
			return goldTotal;
		}

		private void SetGoldTotal(long value) {
			goldTotal = value;
		}

		public long GetExperienceTotal() {
			return experienceTotal;
		}

		private void SetExperienceTotal(long value) {
			experienceTotal = value;
		}

		public float GetArmor() {
			return armor;
		}

		private void SetArmor(float value) {
			armor = value;
		}

		public float GetDamageBonus() {
			return damageBonus;
		}

		private void SetDamageBonus(float value) {
			damageBonus = value;
		}

		public float GetAttackRate() {
			return attackRate;
		}

		private void SetAttackRate(float value) {
			attackRate = value;
		}

		private float GetAttackRateBonus() {
			// Only the part of the attack rate above 1 counts, never below zero; a rate of 1.3
			// gives 0.3.
			return Math.Max(0f, GetAttackRate() - 1f);
		}

		public float GetMagicPower() {
			return magicPower;
		}

		private void SetMagicPower(float value) {
			magicPower = value;
		}

		public float GetCooldownReduction() {
			return cooldownReduction;
		}

		private void SetCooldownReduction(float value) {
			cooldownReduction = value;
		}

		public long GetKillCount() {
			return killCount;
		}

		public void SetKillCount(long value) {
			killCount = value;
		}

		public float GetTotalMoveSpeed() {
			// The MoveSpeed stat adds 5 per point, capped at 200, so a stat of 50 still adds only
			// 200.
			return baseDefense + Math.Min(200, GetStat(StatKind.MoveSpeed) * 5) + RangeFlat;
		}

		public float GetLuck() {
			return luck;
		}

		private void SetLuck(float value) {
			luck = value;
		}

		internal long GetUniqueSeed() {
			return 12884901888L + GetLevel();
		}

		internal int CountTrait(ItemTrait trait) {
			// The trait total is the count from Allies plus the talent bonus stored at the trait's
			// enum index.
			return Core.CountTraitInstances(Allies, trait) + TalentTraitBonus[(int)trait];
		}

		internal int CountItemsOfCategory(Ui.EffectKind kind) {
			int count = 0;
			foreach (Item item in Allies) {
				// Null entries are skipped; an item counts only when q() is true and L() matches
				// the kind.
				if (item != null && item.q() && item.L() == kind) {
					count++;
				}
			}
			return count;
		}

		public int GetItemCount(string id) {
			// An id with no recorded rank counts as 0.
			if (!TalentRanks.TryGetValue(id, out int count)) {
				return 0;
			}
			return count;
		}

		public bool HasUniqueItem(string id) {
			return TalentSpecials.Contains(id);
		}

		public int GetTotalItemCount() {
			int total = 0;
			foreach (int count in TalentRanks.Values) {
				total += count;
			}
			return total;
		}

		internal void AddItem(SkillNode node, bool playEffects = true) {
			// Nothing happens when the node is null or its rank for node.jgh has already reached
			// node.jgl, so repeated calls stop at that limit.
			if (node == null || GetItemCount(node.jgh) >= node.jgl) {
				return;
			}
			TalentRanks[node.jgh] = GetItemCount(node.jgh) + 1;
			foreach (DifficultyInfo effect in node.jgn) {
				switch (effect.jgd) {
				case EffectKind.TraitBonus:
					TalentTraitBonus[(int)effect.jge] += (int)effect.jgg;
					break;
				case EffectKind.Special:
					TalentSpecials.Add(effect.jgf);
					break;
				case EffectKind.StatBonus: {
					string key = effect.jgf;
					if (key == null) {
						break;
					}
					// Keys are compared in order and a key that matches none of them is ignored.
					if (key == Strings.Ns()) {
						DamageMult += effect.jgg;
					} else if (key == Strings.NT()) {
						long previousMax = GetMaxHealth();
						DamageMultiplier += effect.jgg;
						// Stats are recalculated here before the heal so the new max health can be
						// read; the hero gains the increase, so 700 of 1000 health becomes 900
						// when max health rises to 1200.
						RecalculateStats();
						SetHealth(Math.Min(GetMaxHealth(), GetHealth() + Math.Max(0L, GetMaxHealth() - previousMax)));
					} else if (key == Strings.Up()) {
						ManaCostMultiplier += effect.jgg;
					} else if (key == Strings.NU()) {
						AttackSpeedMult += effect.jgg;
					} else if (key == Strings.UD()) {
						BonusRegen += effect.jgg;
					} else if (key == Strings.Wa()) {
						RegenPct += effect.jgg;
					} else if (key == Strings.Wo()) {
						RangeFlat += effect.jgg;
					}
					break;
				}
				case EffectKind.Flag: {
					string key = effect.jgf;
					if (key == null) {
						break;
					}
					// Boolean flags stay set if granted twice, while counter flags add one each
					// time.
					if (key == Strings.uV()) {
						HasChainSpark = true;
					} else if (key == Strings.uZ()) {
						BerserkerStacks++;
					} else if (key == Strings.cB()) {
						Bulwark = true;
					} else if (key == Strings.VO()) {
						GuardianAngel = true;
					} else if (key == Strings.VK()) {
						StonePactStacks++;
						job += 5;
					} else if (key == Strings.un()) {
						RegenPerHit++;
					} else if (key == Strings.VS()) {
						HasVenomAura = true;
					} else if (key == Strings.VE()) {
						HasMarkAura = true;
					} else if (key == Strings.VG()) {
						OrbitCount++;
					} else if (key == Strings.uL()) {
						EchoCast = true;
					} else if (key == Strings.ub()) {
						ConduitStacks++;
					} else if (key == Strings.CY()) {
						BloodRitual = true;
					} else if (key == Strings.Wd()) {
						FrostLevel++;
					} else if (key == Strings.Wt()) {
						ForkCount++;
						if (IsMeleeClass()) {
							hasRapidSpirit = true;
						}
					} else if (key == Strings.Uv()) {
						GlassDancer = true;
					} else if (key == Strings.WP()) {
						Deadeye = true;
					} else if (key == Strings.Xp()) {
						IsCharged = true;
					} else if (key == Strings.UL()) {
						IsCharging3 = true;
					} else if (key == Strings.Ww()) {
						ChainLevel++;
					} else if (key == Strings.Wz()) {
						BrandStacks++;
					}
					break;
				}
				}
			}
			// One recalculation after all effects applies every stat change from the node at once.
			RecalculateStats();
			if (playEffects) {
				PlayAscensionEffects();
			}
		}

		internal void PlayAscensionEffects() {
			ParticleSystem particles = MainGame.Instance.Particles;
			Color color = SkillDatabase.a(Class);
			particles?.SpawnDivinePillar(Position, 40, Color.White, color, 520f, BeamLength);
			particles?.SpawnShockwaveRing(Position, 420f, color, GlowAlpha, 8f);
			particles?.SpawnGlowingUpwardParticles(Position, 24, color, 2.2f);
			particles?.RegisterLights(MainGame.Instance.GetLighting());
		}

		public void ResetSpecialEffects() {
			hasMovedThisTurn = false;
			isRefreshing = false;
			// Stats are recalculated only when one of the two temporary bonuses was non-zero.
			if (BonusDefense > 0f || AttackSpeedBonus > 0f) {
				BonusDefense = 0f;
				AttackSpeedBonus = 0f;
				RecalculateStats();
			}
			RecentPositions.Clear();
			PendingBlasts.Clear();
			HitStacks.Clear();
			markExpiry.Clear();
			// The pending second wind is consumed whether or not the hero has LastStand; only with
			// LastStand does it add a full max-health bonus and keep DrainTimer at 600 seconds or
			// more.
			if (SecondWindPending) {
				SecondWindPending = false;
				if (CountTrait(ItemTrait.LastStand) > 0) {
					hasRevived = true;
					BonusAccumulator += GetMaxHealth();
					DrainTimer = Math.Max(DrainTimer, 600f);
					Color color = new Color(255, 200, 120);
					ParticleSystem particles = MainGame.Instance.Particles;
					particles?.SpawnDivinePillar(Position, 40, Color.White, color, 560f, BeamLength);
					particles?.SpawnShockwaveRing(Position, 500f, color, 0.7f, 14f);
					particles?.SpawnGlowingSpiralParticles(Position, 16, color, 1.4f);
					Ui.FloatingText.A(Strings.XQ() + GetLevel(), Strings.Xq(), Position + new Vector2(0f, -200f), color, false, false, null, false, false, 1.8f, false, 0f);
				}
			}
			if (HasUniqueItem(Strings.WC())) {
				Color color = new Color(255, 235, 150);
				ShockCenter = Position;
				ShockwaveTimer = 6f;
				ShockwaveInterval = 0f;
				MainGame.Instance.Particles?.SpawnDivinePillar(Position, 60, Color.White, color, 640f, 80f);
				SpawnBurstAndQueueHits(Position, 700f, color);
				Ui.FloatingText.A(Strings.XR() + GetLevel(), Strings.Xr(), Position + new Vector2(0f, -190f), color, false, false, null, false, false, 1.4f, false, 0f);
			}
		}

		private float GetArmorRating() {
			// When max health is 0 the health ratio defaults to 1 instead of dividing by zero;
			// Momentum adds 0.03 per burst per trait, so 5 bursts and 2 traits add 0.3.
			return Core.ComputeBonusDamage(ItemBag, CountTrait(ItemTrait.ArmorPlating), CountTrait(ItemTrait.IronWill), GetMaxHealth() > 0L ? (double)GetHealth() / GetMaxHealth() : 1d)
				+ (BurstCount > 0 ? BurstCount * 0.03f * CountTrait(ItemTrait.Momentum) : 0f);
		}

		private double GetCritBonus() {
			// The bonus stays zero with no allies unless the hero has revived.
			if (Allies.Count == 0 && !hasRevived) {
				return 0d;
			}
			double bonus = 0d;
			if (hasFocusRing) {
				bonus += 0.2f * CountTrait(ItemTrait.FocusRing);
			}
			int sanctuary = CountTrait(ItemTrait.Sanctuary);
			if (sanctuary > 0) {
				DungeonMap map = MainGame.Instance.tileMap;
				if (map != null && map.Zoom > 0f) {
					// Depth is how far inside the map's Zoom radius the hero stands; Zoom 500 at
					// distance 200 gives 300, adding 0.03 per Sanctuary trait.
					float depth = map.Zoom - Vector2.Distance(Position, map.Origin2);
					if (depth > 0f) {
						bonus += depth / 100f * 0.01f * sanctuary;
					}
				}
			}
			int defiance = CountTrait(ItemTrait.Defiance);
			if (defiance > 0) {
				bonus += 0.08f * defiance * MainGame.Instance.CountActiveModifiers();
			}
			if (hasRevived) {
				bonus += 0.5;
			}
			return bonus;
		}

		private long GetSecondWindAmount() {
			int count = CountTrait(ItemTrait.Desperation);
			if (count == 0 || GetMaxHealth() <= 0L) {
				return 0L;
			}
			// The result grows with missing health; 2 Desperation traits at 25% health give 2 ×
			// 0.75 × 100 = 150, and Clamp holds the ratio between 0 and 1.
			return (long)(count * (1d - Math.Clamp((double)GetHealth() / GetMaxHealth(), 0d, 1d)) * 100d);
		}

		private long ApplyDamageModifiers(long amount) {
			float scale = ProfileStore.c();
			// Any profile scale other than 1 applies, but the world gain and global multiplier
			// below apply only when they are below 1.
			if (scale != 1f) {
				amount = Math.Max(1L, (long)(amount * scale));
			}
			if (MainGame.Instance.IsWorldReady() && MainGame.Instance.gainL < 1f) {
				amount = Math.Max(1L, (long)(amount * MainGame.Instance.gainL));
			}
			float multiplier = MainGame.Instance.GetDamageMultiplier2();
			// A non-positive global multiplier is the only case that returns 0; every other step
			// keeps at least 1.
			if (multiplier <= 0f) {
				return 0L;
			}
			if (multiplier < 1f) {
				amount = Math.Max(1L, (long)(amount * multiplier));
			}
			int cursed = CountItemsOfCategory(Ui.EffectKind.Cursed);
			if (cursed > 0) {
				// Each cursed item multiplies by 0.65, so 100 with two cursed items becomes 42.
				amount = Math.Max(1L, (long)(amount * Math.Pow(0.65f, cursed)));
			}
			return amount;
		}

		internal void ApplyHealing(long amount) {
			if (IsDead() || amount <= 0L) {
				return;
			}
			if (CountTrait(ItemTrait.Vitality) > 0) {
				// Vitality doubles the amount before the modifiers are applied.
				amount *= 2L;
			}
			long healed = ApplyDamageModifiers(amount);
			long missing = GetMaxHealth() - GetHealth();
			if (healed > missing) {
				int overflow = CountTrait(ItemTrait.Overflow) + (ProfileStore.I() ? 1 : 0);
				if (overflow > 0) {
					long cap = (long)(GetMaxHealth() * 0.2f * overflow);
					// Healing past full health turns into a shield capped at 20% of max health per
					// overflow count, minus the shield already pending; with 1000 max health, one
					// count, 150 pending and 120 excess, the shield is 50.
					long shield = Math.Min(healed - missing, Math.Max(0L, cap - PendingDrain));
					if (shield > 0L) {
						PendingDrain += shield;
						BonusAccumulator += shield;
						DrainTimer = Math.Max(DrainTimer, 30f);
						MainGame.Instance.Particles?.SpawnGlowingParticles(Position, 3, new Color(160, 255, 200), 0.7f);
					}
				}
			}
			// Health is clamped to max after any shield is split off.
			SetHealth(Math.Min(GetMaxHealth(), GetHealth() + healed));
		}

		public void ClearTransientEffects() {
			// Unlike ResetSpecialEffects, this also clears the revive and empowered flags and
			// never recalculates stats.
			IsEmpowered = false;
			hasRevived = false;
			isRefreshing = false;
			RecentPositions.Clear();
			PendingBlasts.Clear();
			HitStacks.Clear();
			markExpiry.Clear();
		}

		internal int AmplifyValue(int value) {
			int count = CountTrait(ItemTrait.Amplifier);
			if (count > 0) {
				// Each Amplifier adds 25%, truncated; 10 with two traits becomes 15.
				return (int)(value * (1d + 0.25f * count));
			}
			return value;
		}

		internal int ReduceValue(int value) {
			int count = CountTrait(ItemTrait.Efficiency);
			if (count <= 0) {
				return value;
			}
			// Each Efficiency trait removes 20%, but the factor never drops below half and the
			// result is at least 1; 10 with three traits becomes 5.
			return Math.Max(1, (int)(value * Math.Max(0.5, 1d - 0.2f * count)));
		}
	}
}
