/*
 * Recomputes the hero's derived stats from skills, allied items, tier and game-wide multipliers.
 * It also spends skill points, applies timed status effects and counts them down, and runs the
 * item-driven flame aura and blast trail. The Apply methods raise timer fields, mostly through
 * Math.Max so that a shorter new effect never cuts an active one. TickStatusEffects lowers those
 * timers by deltaTime, deals damage-over-time ticks and drains knockback. TryUseAbility must call
 * RecalculateStats after it changes a rank. GetDamageOutput builds on the stored experience total
 * and sets the damage of the spirit burst and the flame aura.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Localization;
using Boss;
using f;
using EvvaBex;
using Gameplay.Ui;
using Game;

namespace Gameplay {
	public partial class Hero {
		/// <summary>
		/// Builds multiplicative factors first, then sums the item stats, then derives each stat in
		/// a fixed order. Later steps read values stored by earlier ones (max health, experience
		/// total, the value stored through SetArmor, magic power), so the steps cannot be reordered
		/// freely.
		/// </summary>
		public void RecalculateStats() {
			bool hasHealthSkill = HasAbility(Skill.b);
			bool hasAttackSkill = HasAbility(Skill.e);
			bool hasSpeedSkill = HasAbility(Skill.E);
			bool hasPowerSkill = HasAbility(Skill.K);
			// Example: with a multiplier of 2, healthFactor is 1 + 0.5 × 2 = 2.0; without the
			// skill it stays 1.
			float healthFactor = hasHealthSkill ? 1f + 0.5f * GetAbilityMultiplier(Skill.b) : 1f;
			float attackFactor = hasAttackSkill ? 1f + 0.2f * GetAbilityMultiplier(Skill.e) : 1f;
			int enchantedCount = Core.CountTraitInstances(Allies, ItemTrait.enchanted);
			if (enchantedCount > 0) {
				// Example: with 2 enchanted allies, attack becomes ×1.8 and health ×0.4. With 4
				// allies, 1 − 1.2 is negative, so health is clamped to ×0.1.
				attackFactor *= (float)(1.0 + 0.4f * (float)enchantedCount);
				healthFactor *= (float)Math.Max(0.1, 1.0 - 0.3f * (float)enchantedCount);
			}
			float speedMultiplier = GetAbilityMultiplier(Skill.E);
			float speedFactor = hasSpeedSkill ? 1f + 0.15f * speedMultiplier : 1f;
			float cageFactor = 1f;
			int cageCount = CountTrait(ItemTrait.cage);
			float powerFactor;
			long itemAttack;
			long itemHealth;
			long itemGold;
			float itemAttackPct;
			float itemHealthPct;
			float itemCooldown;
			float itemArmor;
			float itemTimer;
			int effectiveTier;
			int statStep;
			int healthPerPoint;
			float killRatio;
			int bonusHealth;
			MainGame game;
			long maxHealth;
			double speedScale;
			int bonusAttack;
			float cooldownReduction;
			float attackInterval;
			float minInterval;
			int fuelCount;
			int poisonCount;
			// Each cage trait adds 0.12 for every ally whose q() is true. Example: 2 cages and 3
			// such allies give 1 + 0.72 = 1.72, which scales attack, health and speed here and the
			// gold total below.
			if (cageCount > 0) {
				int eligibleCount = 0;
				foreach (Item item in Allies) {
					if (item != null && item.q()) {
						eligibleCount++;
					}
				}
				cageFactor += 0.12f * (float)cageCount * (float)eligibleCount;
				attackFactor *= cageFactor;
				healthFactor *= cageFactor;
				speedFactor *= cageFactor;
			}
			// The Skill.E term is computed again here rather than taken from speedFactor, so the
			// cage multiplier does not reach powerFactor.
			powerFactor = (hasSpeedSkill ? 1f + 0.15f * speedMultiplier : 1f) * (hasPowerSkill ? 1f + 0.2f * GetAbilityMultiplier(Skill.K) : 1f);
			itemAttack = 0L;
			itemHealth = 0L;
			itemGold = 0L;
			itemAttackPct = 0f;
			itemHealthPct = 0f;
			itemCooldown = 0f;
			itemArmor = 0f;
			itemTimer = 0f;
			foreach (Item item in Allies) {
				// Null slots and items for which p() is true add nothing to the sums.
				if (item != null && !item.p()) {
					itemAttack += (long)item.B();
					itemHealth += item.d();
					itemGold += item.D();
					itemAttackPct += item.e();
					itemHealthPct += item.F();
					itemCooldown += item.E();
					itemArmor += item.c();
					itemTimer += item.O();
				}
			}
			SetCooldownTimer(itemTimer + AbilityDamageBonus);
			// The aura halves every tier above the first, using integer division. Example: tier 7
			// gives 1 + 6 / 2 = 4, and tier 2 gives 1.
			effectiveTier = IsAuraActive() ? 1 + (TierLevel() - 1) / 2 : TierLevel();
			statStep = Math.Max(5, effectiveTier);
			// Example: at an effective tier of 4 outside endless mode, each StatKind.A point is
			// worth 500 + 75 = 575 health. In endless mode it is a flat 100.
			healthPerPoint = MainGame.Instance().IsEndlessMode() ? 100 : 500 + 25 * (effectiveTier - 1);
			// Example: effective tier 4 gives 0.05 + 0.03 = 0.08, which the aura halves to 0.04.
			killRatio = 0.05f + 0.01f * (float)(effectiveTier - 1);
			if (IsAuraActive()) {
				killRatio *= 0.5f;
			}
			bonusHealth = (TierLevel() - 1) * 250 + GetStat(StatKind.A) * healthPerPoint;
			game = MainGame.Instance();
			// itemHealthPct scales only BaseHealth, not the tier, point or item bonuses.
			// BonusDamageFlat is added after every multiplier.
			maxHealth = (long)(((float)(BaseHealth + bonusHealth + itemHealth) * healthFactor + (float)BaseHealth * itemHealthPct) * (float)DamageMultiplier * game.RankHealthMult) + BonusDamageFlat;
			// Example: a SpeedMultiplier of 0.2 gives 0.8, which cuts max health by 20% here. The
			// attack total below multiplies by speedScale with no such check.
			speedScale = 1.0 - game.SpeedMultiplier();
			if (speedScale < 1.0) {
				maxHealth = (long)((double)maxHealth * speedScale);
			}
			// Max health is kept at 1 or more, and current health is lowered to fit a smaller
			// maximum.
			SetMaxHealth(Math.Max(1L, maxHealth));
			if (GetHealth() > GetMaxHealth()) {
				SetHealth(GetMaxHealth());
			}
			// In endless mode this takes the larger of AccumulatedSurge and the points times
			// GetTierBonus(1), which is 5. Otherwise each point is worth statStep, which is at
			// least 5.
			bonusAttack = (MainGame.Instance().IsEndlessMode() ? Math.Max(AccumulatedSurge, GetStat(StatKind.a) * GetTierBonus(1)) : (GetStat(StatKind.a) * statStep));
			// The attack-type total is stored through SetExperienceTotal with a floor of 1.
			// GetDamageOutput and the kill count read it later.
			SetExperienceTotal(Math.Max(1L, (long)(((float)(BaseDamage + bonusAttack + itemAttack) * attackFactor * (1f + itemAttackPct) * (float)DamageMult * game.AttackSpeedMult * speedScale))));
			SetGoldTotal((long)(((double)(BaseArmor + GetStat(StatKind.C) + itemGold + job + game.ElapsedTime)) * (double)cageFactor));
			// Each StatKind.B point takes 0.05 s off the cooldown. This is ignored in endless
			// mode, which matches TryUseAbility refusing B there.
			cooldownReduction = (MainGame.Instance().IsEndlessMode() ? 0f : (GetStat(StatKind.B) * 0.05f));
			// Example: BaseCooldown 1, 4 points (0.2), item cooldown 0.1 and speedFactor 1.15,
			// with the other multipliers at 1, give 0.7 / 1.15 ≈ 0.609. The result never drops
			// below 0.02.
			attackInterval = Math.Max(0.02f, (BaseCooldown - cooldownReduction - itemCooldown) / (speedFactor * (1f + AttackSpeedBonus) * (float)AttackSpeedMult * game.DamageMult));
			// The floor on the stored interval is 0.1 s with a kiss trait and 0.15 s otherwise.
			// The clamped interval is stored through SetArmor.
			minInterval = ((CountTrait(ItemTrait.kiss) > 0) ? 0.1f : 0.15f);
			SetArmor(Math.Max(minInterval, attackInterval));
			// This measures how much speed the floor removed. Example: a raw interval of 0.05
			// against a floor of 0.15 gives 3 − 1 = 2. The value is clamped to 0..4 and read by
			// the fuel step.
			SetMagicPower(Math.Min(4f, Math.Max(0f, GetArmor() / attackInterval - 1f)));
			// Example: BaseCooldown 1 and an interval of 0.5 give 1. An interval longer than the
			// base cooldown gives 0.
			SetCooldownReduction(Math.Max(0f, BaseCooldown / attackInterval - 1f));
			SetLuck(BaseAbilityPower * powerFactor * (float)ManaCostMultiplier * ProfileStore.E());
			fuelCount = CountTrait(ItemTrait.fuel);
			if (fuelCount > 0 && GetMagicPower() > 0f) {
				// Fuel can at most double luck: the factor is 1 + min(1, magicPower × fuelCount).
				// It applies only when the interval floor actually cut something.
				SetLuck(GetLuck() * (1f + Math.Min(1f, GetMagicPower() * (float)fuelCount)));
			}
			poisonCount = CountItemsOfCategory(EffectKind.poison);
			if (poisonCount > 0) {
				// Each poison item removes 15%, with a floor of ×0.4. Example: 4 poison items
				// would give 0.4, and so would more.
				SetLuck(GetLuck() * Math.Max(0.4f, 1f - 0.15f * (float)poisonCount));
			}
			// The attack rate is a clamped-at-zero sum of item, bonus, game and profile values,
			// plus 0.25 per Skill.j multiplier. The next line caps the damage bonus at 1.
			SetAttackRate(Math.Max(0f, itemArmor + BonusRegen + game.ArmorMult + BonusDefense + ProfileStore.J() + ((!HasAbility(Skill.j)) ? 0f : (0.25f * GetAbilityMultiplier(Skill.j)))));
			SetDamageBonus(Math.Min(GetAttackRate(), 1f));
			// Flat bonuses are added after all scaling so no factor multiplies them. They come
			// before the Skill.m step and the kill count, which read these totals.
			SetMaxHealth(GetMaxHealth() + BonusHealthPoints);
			SetExperienceTotal(GetExperienceTotal() + BonusShieldPoints);
			SetGoldTotal(GetGoldTotal() + BonusEnergyPoints);
			SetLuck(GetLuck() + BonusAttack);
			SetExperienceTotal(GetExperienceTotal() + GetBonusYield());
			if (HasAbility(Skill.m)) {
				// Skill.m adds 1% of max health per multiplier to the experience total, at least
				// 1.
				SetExperienceTotal(GetExperienceTotal() + Math.Max(1L, (long)((double)GetMaxHealth() * 0.01 * GetAbilityMultiplier(Skill.m))));
			}
			// Example: an experience total of 1000, 3 StatKind.b points and a killRatio of 0.08
			// give 240.
			SetKillCount((long)((float)GetExperienceTotal() * (float)((float)GetStat(StatKind.b) * killRatio)));
			// Example: 2000 max health, 5 StatKind.c points and RegenPct 0 give 2 + 2000 × 0.005 =
			// 12.
			SetAttackSpeed(2f + (float)GetMaxHealth() * ((float)GetStat(StatKind.c) * 0.001f + RegenPct));
		}
		/// <summary>
		/// Tiers 10 and below, including zero or negative ones, return 5. From there it is 4 + 2
		/// per band of ten: tier 11 gives 6, tier 21 gives 8 and tier 31 gives 10.
		/// </summary>
		internal static int GetTierBonus(int tier) {
			int band = Math.Max(0, tier - 1) / 10;
			if (band != 0) {
				return 4 + 2 * band;
			}
			return 5;
		}
		/// <summary>
		/// Refuses when no points are left, for B in endless mode, and for D on a melee class or at
		/// 40 ranks. Otherwise it spends one point and raises the rank. In endless mode an a-point
		/// also adds the current tier's bonus to AccumulatedSurge, so the surge it grants stays
		/// fixed at the tier where it was bought. Stats are then recalculated and charging is set.
		/// </summary>
		public bool TryUseAbility(StatKind stat) {
			if (SkillPoints() <= 0) {
				return false;
			}
			if (stat == StatKind.B && MainGame.Instance().IsEndlessMode()) {
				return false;
			}
			if (stat == StatKind.D) {
				if (IsMeleeClass() || GetStat(StatKind.D) >= 40) {
					return false;
				}
			}
			int points = SkillPoints();
			SetSkillPoints(points - 1);
			AbilityRanks2[(int)stat]++;
			if (stat == StatKind.a && MainGame.Instance().IsEndlessMode()) {
				AccumulatedSurge += GetTierBonus(TierLevel());
			}
			RecalculateStats();
			SetCharging(true);
			return true;
		}
		/// <summary>
		/// Adds the amount with no check, so a negative amount removes points.
		/// </summary>
		public void GainAbilityPoints(int amount) {
			SetSkillPoints(SkillPoints() + amount);
			SetCharging(true);
		}
		/// <summary>
		/// Returns a fixed number per class. Any class without a case gets 18.
		/// </summary>
		internal static int GetClassBaseStat(HeroClass heroClass) {
			int value;
			switch (heroClass) {
			case HeroClass.Tank:
				value = 16;
				break;
			case HeroClass.Holy:
				value = 17;
				break;
			case HeroClass.Shadow:
				value = 19;
				break;
			case HeroClass.Warrior:
				value = 26;
				break;
			case HeroClass.Assassin:
				value = 62;
				break;
			default:
				value = 18;
				break;
			}
			return value;
		}
		/// <summary>
		/// Maps each class to its localized title. Any class without a case gets the default text.
		/// </summary>
		public static string GetClassTitle(HeroClass heroClass) {
			string title;
			switch (heroClass) {
			case HeroClass.Tank:
				title = LocalizedText.XW();
				break;
			case HeroClass.Holy:
				title = LocalizedText.Xw();
				break;
			case HeroClass.Shadow:
				title = LocalizedText.XX();
				break;
			case HeroClass.Warrior:
				title = LocalizedText.Xx();
				break;
			case HeroClass.Assassin:
				title = LocalizedText.XY();
				break;
			default:
				title = LocalizedText.Xy();
				break;
			}
			return title;
		}
		public string ClassTitle() {
			return GetClassTitle(Class());
		}
		/// <summary>
		/// Zero without HasChainSpark. Otherwise it is 0.02 per stacked charge, capped at 0.5, or
		/// at 1 with BitOne. Example: 30 charges give 0.6, capped to 0.5.
		/// </summary>
		private float GetPassiveBonus() {
			if (!HasChainSpark) {
				return 0f;
			}
			return Math.Min(HasHeroFlag(PixelFlags.BitOne) ? 1f : 0.5f, (float)StackedCharge * 0.02f);
		}
		/// <summary>
		/// Multiplies the experience total by one plus the sum of the additive bonuses. Each active
		/// empower or dash timer and IsEmpowered adds 0.5. While CurseTimer runs, the result is
		/// scaled by 1 − poisonRate, with a floor of 1. Example: a total of 100, only the empower
		/// timer active, and a curse with poisonRate 0.3 give 100 × 1.5 × 0.7 = 105.
		/// </summary>
		public long GetDamageOutput() {
			return Math.Max(1L, (long)(GetExperienceTotal() * (1.0 + DamageBonusRatio + ComboCount * 0.02 * GetAbilityMultiplier(Skill.D) + GetPassiveBonus() + ChargeCount * 0.02 + GetCritBonus() + (EmpowerTimer > 0f ? 0.5 : 0.0) + (DashTimer > 0f ? 0.5 : 0.0) + (IsEmpowered ? 0.5 : 0.0) + CritBonus) * (CurseTimer > 0f ? 1.0 - poisonRate : 1.0)));
		}
		public bool IsRooted() {
			return freezeTimer > 0f;
		}
		public bool IsCaged() {
			return FrostTimer > 0f;
		}
		/// <summary>
		/// True also while the game's third ability slot is active, even with no stasis timer on
		/// the hero.
		/// </summary>
		public bool IsStasised() {
			return DeathMarkTimer > 0f || HasWorldFlag();
		}
		private static bool HasWorldFlag() {
			return MainGame.Instance().IsActiveAbility(MainGame.Slot.Third);
		}
		/// <summary>
		/// Only extends FrostTimer and ignores Daze and Cloak, unlike slow and root. It drops the
		/// move target and attached marks. While the timer runs, TickStatusEffects holds
		/// CastCooldown at 0.1 or more.
		/// </summary>
		public void ApplyCrystalCage(float duration) {
			FrostTimer = Math.Max(FrostTimer, duration);
			MoveTarget = null;
			AttachedMarks?.Clear();
			Color color = new Color(150, 215, 255);
			ParticleSystem particles = MainGame.Instance().Particles();
			particles?.SpawnCrystalCage(Position, duration, color, 12, 70f, 110f);
			particles?.SpawnFrostShards(Position, 26, Color.LightCyan);
			if (particles != null) {
				particles.SpawnSnowflakeBurst(Position, 260f, color, 6);
			}
			FloatingText.A($"{LocalizedText.XZ()}{GetLevel()}", LocalizedText.bY(), Position, color);
		}
		public void ApplySlow(float amount, float duration) {
			if (DazeTimer > 0f) {
				return;
			}
			if (CloakTimer > 0f) {
				return;
			}
			// burnDamage holds the slow amount, clamped to 0..0.9. While a slow is active, the
			// larger amount wins. Otherwise the old amount is zeroed first. Example: an active 0.5
			// against a new 0.3 keeps 0.5; an expired 0.5 against a new 0.3 becomes 0.3.
			burnDamage = Math.Max(burnDamage * ((FrostTimer2 > 0f) ? 1f : 0f), MathHelper.Clamp(amount, 0f, 0.9f));
			FrostTimer2 = Math.Max(FrostTimer2, duration);
			FloatingText.A($"{LocalizedText.Xz()}{GetLevel()}", LocalizedText.xA(), Position, new Color(140, 220, 255));
		}
		public void ApplyRoot(float duration) {
			if (DazeTimer > 0f) {
				return;
			}
			if (CloakTimer > 0f) {
				return;
			}
			// A horror trait halves the root duration before it can extend freezeTimer.
			if (CountTrait(ItemTrait.horror) > 0) {
				duration *= 0.5f;
			}
			freezeTimer = Math.Max(freezeTimer, duration);
			MoveTarget = null;
			AttachedMarks?.Clear();
			Color color = new Color(120, 255, 140);
			MainGame.Instance().Particles()?.SpawnCrystalCage(Position, duration, color, 10, BeamLength, 90f);
			FloatingText.A($"{LocalizedText.xa()}{GetLevel()}", LocalizedText.xB(), Position, color);
		}
		public bool IsTaunted() {
			if (!IsDead()) {
				// tauntEndTime is an absolute time in game seconds, compared with the elapsed game
				// time.
				return MainGame.Instance().Elapsed().TotalSeconds < tauntEndTime;
			}
			return false;
		}
		public void ApplyTaunt(int sourceId, float duration) {
			if (IsDead() || duration <= 0f) {
				return;
			}
			// Stasis is applied before the immunity check, so Daze or Cloak blocks only the taunt
			// itself.
			ApplyStasis(duration);
			if (!(DazeTimer > 0f) && !(CloakTimer > 0f)) {
				double previousEnd = tauntEndTime;
				TimeSpan now = MainGame.Instance().Elapsed();
				// The end time only moves later. Example: 3 s left plus a new 2 s taunt keeps the
				// 3 s.
				tauntEndTime = Math.Max(previousEnd, now.TotalSeconds + (double)duration);
				TauntSourceId = sourceId;
				ResetLock();
				ClearHoldTimer();
				Color color = new Color(255, 90, 70);
				MainGame.Instance().Particles()?.SpawnImplosion(Position, 170f, 14, color);
				FloatingText.A($"{LocalizedText.xb()}{GetLevel()}", LocalizedText.kM(), Position, color);
			}
		}
		/// <summary>
		/// Returns true for as long as the taunt lasts, even if the source is not found. When the
		/// taunt ends, locks are cleared once, guarded by hasTauntTarget.
		/// </summary>
		private bool UpdateTauntTarget(float deltaTime) {
			if (!IsTaunted()) {
				if (hasTauntTarget) {
					hasTauntTarget = false;
					ClearLocks();
					ResetLock();
				}
				return false;
			}
			Creature target = null;
			foreach (Creature creature in GetUnitsById().Values) {
				// The source is the first living, non-solid creature whose LastFrame matches
				// TauntSourceId.
				if (creature != null && creature.LastFrame == TauntSourceId && creature.HasHealth() && !creature.IsSolid) {
					target = creature;
					break;
				}
			}
			// Switching to the source drops any building lock and resets the retarget timer so the
			// new lock takes effect at once.
			if (target != null && lockedEnemy != target) {
				lockedEnemy = target;
				lockedBuilding = null;
				retargetTimer = 0f;
			}
			if (target != null) {
				hasTauntTarget = true;
			}
			return true;
		}
		public void ApplyStasis(float duration) {
			// As with root, a horror trait halves the duration before DeathMarkTimer is extended.
			if (CountTrait(ItemTrait.horror) > 0) {
				duration *= 0.5f;
			}
			DeathMarkTimer = Math.Max(DeathMarkTimer, duration);
			FloatingText.A($"{LocalizedText.xC()}{GetLevel()}", LocalizedText.ii(), Position, new Color(170, 90, 255));
		}
		public void ApplyBurn(long damage, float duration) {
			// The hit counter learns whether a burn was already running before the timer is
			// extended.
			UpdateHitCounter(ref burnTickCount, ref burnTickTimer, CleanseTimer > 0f);
			// While burning, the larger damage is kept. An expired burn is replaced by the new
			// damage. TickStatusEffects deals half of it every 0.5 s.
			burnDamage2 = Math.Max(burnDamage2 * ((CleanseTimer > 0f) ? 1 : 0), damage);
			CleanseTimer = Math.Max(CleanseTimer, duration);
			FloatingText.A($"{LocalizedText.xc()}{GetLevel()}", LocalizedText.xD(), Position, new Color(255, 120, 40));
		}
		public void ApplyShock(long damage, float duration) {
			UpdateHitCounter(ref shockTickCount, ref elapsedTime, ChillTimer2 > 0f);
			// Shock follows the same rule, using ChillTimer2 as its timer.
			shockDamage = Math.Max(shockDamage * ((ChillTimer2 > 0f) ? 1 : 0), damage);
			ChillTimer2 = Math.Max(ChillTimer2, duration);
			FloatingText.A($"{LocalizedText.xd()}{GetLevel()}", LocalizedText.xE(), Position + new Vector2(0f, -150f), new Color(150, 220, 255), false, false, null, false, false, 1.1f, false, 0f);
		}
		public void ApplyFrost(long damage, float duration) {
			UpdateHitCounter(ref frostTickCount, ref damageTaken, PoisonTimer > 0f);
			// Frost follows the same rule, using PoisonTimer as its timer.
			frostDamage = Math.Max(frostDamage * ((PoisonTimer > 0f) ? 1 : 0), damage);
			PoisonTimer = Math.Max(PoisonTimer, duration);
			FloatingText.A($"{LocalizedText.xe()}{GetLevel()}", LocalizedText.xF(), Position + new Vector2(0f, -150f), new Color(120, 255, 100), false, false, null, false, false, 1.1f, false, 0f);
		}
		public void ApplyTimeSlow(float amount, float duration) {
			// Unlike the damage effects, the new amount overwrites poisonRate even if it is
			// smaller. GetDamageOutput uses it while CurseTimer runs.
			poisonRate = MathHelper.Clamp(amount, 0f, 0.9f);
			CurseTimer = Math.Max(CurseTimer, duration);
			FloatingText.A($"{LocalizedText.xf()}{GetLevel()}", LocalizedText.xG(), Position + new Vector2(0f, -150f), new Color(255, 80, 200), false, false, null, false, false, 1.1f, false, 0f);
		}
		public void ApplyKnockback(Vector2 direction, float strength) {
			// Strength is scaled before the checks. A zero direction, Daze or Cloak ignores the
			// push.
			strength *= ProfileStore.e();
			if (direction == Vector2.Zero) {
				return;
			}
			if (DazeTimer > 0f) {
				return;
			}
			if (CloakTimer > 0f) {
				return;
			}
			direction.Normalize();
			// The impulse builds up in pushVelocity, and TickStatusEffects moves the hero by it
			// over the next frames.
			pushVelocity += direction * strength;
			MoveTarget = null;
			AttachedMarks?.Clear();
			MainGame.Instance().Camera?.A(5f, 0.2f);
		}
		/// <summary>
		/// Runs once per frame. It counts down the effect timers, detects the end of stasis, fires
		/// the spirit cleanse, ticks damage-over-time, and drains push and recoil through
		/// ResolveMovement.
		/// </summary>
		private void TickStatusEffects(float deltaTime, DungeonMap map) {
			if (FrostTimer2 > 0f) {
				FrostTimer2 -= deltaTime;
			}
			if (freezeTimer > 0f) {
				freezeTimer -= deltaTime;
			}
			if (FrostTimer > 0f) {
				FrostTimer -= deltaTime;
				CastCooldown = Math.Max(CastCooldown, 0.1f);
				crystalTickTimer += deltaTime;
				ParticleSystem particles = MainGame.Instance().Particles();
				Random rng = MainGame.Instance().Rng;
				// Spawns one particle per 0.08 s. The loop catches up after a long frame.
				while (crystalTickTimer >= 0.08f && particles != null) {
					crystalTickTimer -= 0.08f;
					Vector2 offset = new Vector2(((float)rng.NextDouble() - 0.5f) * 120f, ((float)rng.NextDouble() - 0.5f) * 120f);
					particles.SpawnCustomParticle(Position + offset, new Vector2(0f, -25f), 0.7f, Color.LightCyan, 7f, 1f, 0f);
				}
			} else {
				crystalTickTimer = 0f;
			}
			if (DeathMarkTimer > 0f) {
				DeathMarkTimer -= deltaTime;
			}
			bool stasisActive = DeathMarkTimer > 0f;
			// wasPurified holds last frame's stasis state, so this fires only on the frame stasis
			// ends. It then cuts every positive entry of statusTimers by 20%.
			if (wasPurified && !stasisActive && !IsDead() && CountTrait(ItemTrait.horror) > 0 && statusTimers.Count > 0) {
				// The keys are copied into expiredKeys before values are written, so the
				// dictionary is not changed while its Keys are enumerated.
				expiredKeys.Clear();
				foreach (string key in statusTimers.Keys) {
					expiredKeys.Add(key);
				}
				foreach (string key in expiredKeys) {
					if (statusTimers[key] > 0f) {
						statusTimers[key] *= 0.8f;
					}
				}
				MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 8, new Color(220, 220, 240), 1f);
				FloatingText.A($"{LocalizedText.xg()}{GetLevel()}", LocalizedText.xH(), Position + new Vector2(0f, -150f), new Color(220, 220, 240), false, false, null, false, false, 1f, false, 0f);
			}
			wasPurified = stasisActive;
			if (CurseTimer > 0f) {
				CurseTimer -= deltaTime;
			}
			bool anyAilment = CleanseTimer > 0f || PoisonTimer > 0f || ChillTimer2 > 0f || CurseTimer > 0f || DeathMarkTimer > 0f || freezeTimer > 0f;
			// Counts how long at least one ailment has run without a break, and resets to 0 when
			// none is active.
			calmTimer = ((anyAilment ? (calmTimer + deltaTime) : 0f));
			int spiritCount = CountTrait(ItemTrait.spirit);
			// After 0.5 s of ailment, a spirit trait with AuraTimer not running sets AuraTimer to
			// 6. It clears the listed ailments (not slow or cage) and hits a 300 radius for half
			// the damage output per spirit. Clearing wasPurified stops the horror step next frame.
			if ((spiritCount > 0 && !IsDead()) && anyAilment && calmTimer >= 0.5f && AuraTimer <= 0f) {
				AuraTimer = 6f;
				calmTimer = 0f;
				CleanseTimer = 0f;
				PoisonTimer = 0f;
				ChillTimer2 = 0f;
				CurseTimer = 0f;
				DeathMarkTimer = 0f;
				freezeTimer = 0f;
				wasPurified = false;
				Color color = new Color(255, 200, 110);
				ApplyAreaHit(Position, 300f, Math.Max(1L, (long)((float)GetDamageOutput() * 0.5f * (float)spiritCount)), 0f, MainGame.Instance().tileMap, 12);
				ParticleSystem particles = MainGame.Instance().Particles();
				particles?.SpawnFireNova(Position, 300f, 40);
				particles?.SpawnShockwaveRing(Position, 300f, color, 0.5f, 10f);
				if (particles != null) {
					particles.SpawnDivinePillar(Position, 18, Color.White, color, 380f, 36f);
				}
				FloatingText.A($"{LocalizedText.xh()}{GetLevel()}", LocalizedText.xI(), Position + new Vector2(0f, -170f), color, false, false, null, false, false, 1.3f, false, 0f);
			}
			if (CleanseTimer > 0f && !IsDead()) {
				CleanseTimer -= deltaTime;
				blessingTimer -= deltaTime;
				if (blessingTimer <= 0f) {
					// Burn deals half its stored damage every 0.5 s, at least 1, unless
					// HasActiveEffect is true. isChainReacting is set only for the length of that
					// TakeDamage call.
					blessingTimer = 0.5f;
					if (!HasActiveEffect()) {
						isChainReacting = true;
						TakeDamage(Math.Max(1L, burnDamage2 / 2), null, null);
						isChainReacting = false;
					}
				}
				SpawnBurnParticles(deltaTime);
			} else if (IsLifestealActive()) {
				SpawnBurnParticles(deltaTime);
			} else {
				burnParticleTimer = 0f;
			}
			if (PoisonTimer > 0f && !IsDead()) {
				PoisonTimer -= deltaTime;
				frostTickTimer -= deltaTime;
				if (frostTickTimer <= 0f) {
					frostTickTimer = 0.5f;
					if (!HasActiveEffect()) {
						isChainReacting = true;
						TakeDamage(Math.Max(1L, frostDamage / 2), null, null);
						isChainReacting = false;
					}
				}
				frostParticleTimer += deltaTime;
				ParticleSystem particles = MainGame.Instance().Particles();
				Random rng = MainGame.Instance().Rng;
				// The frost particle spacing is ComboWindowSeconds rather than a fixed interval.
				while (frostParticleTimer >= ComboWindowSeconds && particles != null) {
					frostParticleTimer -= ComboWindowSeconds;
					Vector2 offset = new Vector2(((float)rng.NextDouble() - 0.5f) * 110f, ((float)rng.NextDouble() - 0.5f) * 110f);
					particles.SpawnCustomParticle(Position + offset, new Vector2(0f, -40f), GlowAlpha, new Color(120, 255, 100), 7f, 1f, 0f);
				}
			} else {
				frostParticleTimer = 0f;
			}
			if (ChillTimer2 > 0f && !IsDead()) {
				ChillTimer2 -= deltaTime;
				shockTickTimer -= deltaTime;
				if (shockTickTimer <= 0f) {
					shockTickTimer = 0.5f;
					if (!HasActiveEffect()) {
						isChainReacting = true;
						TakeDamage(Math.Max(1L, shockDamage / 2), null, null);
						isChainReacting = false;
					}
				}
				shockParticleTimer += deltaTime;
				ParticleSystem particles = MainGame.Instance().Particles();
				Random rng = MainGame.Instance().Rng;
				while (shockParticleTimer >= 0.08f && particles != null) {
					shockParticleTimer -= 0.08f;
					Vector2 offset = new Vector2(((float)rng.NextDouble() - 0.5f) * 110f, ((float)rng.NextDouble() - 0.5f) * 110f);
					particles.SpawnCustomParticle(Position + offset, new Vector2(0f, -30f), GlowAlpha, new Color(150, 220, 255), 6f, 1f, 0f);
				}
			} else {
				shockParticleTimer = 0f;
			}
			if (pushVelocity != Vector2.Zero) {
				// Each frame moves a fraction min(1, 9 × dt) of the remaining push. Example: at dt
				// = 1/60 that is 15%. The push stops once its length falls under 2.
				float blend = Math.Min(1f, deltaTime * 9f);
				Vector2 push = pushVelocity * blend;
				Position = ResolveMovement(map, Position + push);
				pushVelocity -= push;
				if (pushVelocity.LengthSquared() < 4f) {
					pushVelocity = Vector2.Zero;
				}
				MainGame.Instance().Particles()?.SpawnGlowingParticles(Position, 2, new Color(255, 245, 120), GlowAlpha);
			}
			if (recoilVelocity != Vector2.Zero) {
				// Recoil drains the same way but faster (14 × dt) and stops once its length falls
				// under 1.
				Vector2 recoil = recoilVelocity * Math.Min(1f, deltaTime * 14f);
				Position = ResolveMovement(map, Position + recoil);
				recoilVelocity -= recoil;
				if (recoilVelocity.LengthSquared() < 1f) {
					recoilVelocity = Vector2.Zero;
				}
			}
			if (isFlashing) {
				// While flashing, BurnTimer2 climbs to 1 over ComboWindowSeconds. Afterwards it
				// falls back to 0 over 0.4 s.
				BurnTimer2 += (float)((double)deltaTime / ComboWindowSeconds);
				if (BurnTimer2 >= 1f) {
					BurnTimer2 = 1f;
					isFlashing = false;
				}
			} else if (BurnTimer2 > 0f) {
				BurnTimer2 = Math.Max(0f, BurnTimer2 - deltaTime / 0.4f);
			}
		}
		private void SpawnBurnParticles(float deltaTime) {
			burnParticleTimer += deltaTime;
			ParticleSystem particles = MainGame.Instance().Particles();
			Random rng = MainGame.Instance().Rng;
			// Spawns three particles every 0.03 s. Each color is orange half the time, yellow a
			// quarter of the time and red a quarter of the time.
			while (burnParticleTimer >= 0.03f && particles != null) {
				burnParticleTimer -= 0.03f;
				for (int i = 0; i < 3; i++) {
					Vector2 offset = new Vector2(((float)rng.NextDouble() - 0.5f) * 110f, ((float)rng.NextDouble() - 0.5f) * 110f);
					Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 60f, -140f - (float)rng.NextDouble() * 160f);
					Color color = ((rng.NextDouble() < 0.5) ? new Color(255, 140, 30) : ((rng.NextDouble() < 0.5) ? new Color(255, 220, 90) : new Color(230, 60, 20)));
					particles.SpawnCustomParticle(Position + offset, velocity, 0.45f + (float)rng.NextDouble() * 0.35f, color, 9f + (float)rng.NextDouble() * 9f, 1f, 0f);
				}
				particles.MakeRecentParticlesGlow(1);
			}
		}
		/// <summary>
		/// Every 0.5 s, deals the damage output × spikes / 2 to each valid enemy whose edge is
		/// within 260. Example: an output of 1000 with 2 spikes gives 1000 per enemy and 100 to the
		/// hero.
		/// </summary>
		private void TickFlameAura(float deltaTime) {
			int spikeCount = CountTrait(ItemTrait.spike);
			if (spikeCount <= 0 || IsDead()) {
				flameTickTimer2 = 0f;
				return;
			}
			flameTickTimer2 -= deltaTime;
			flameTextTimer -= deltaTime;
			if (flameTickTimer2 > 0f) {
				return;
			}
			flameTickTimer2 = 0.5f;
			long damage = Math.Max(1L, (long)((double)GetDamageOutput() * (double)spikeCount / 2.0));
			ParticleSystem particles = MainGame.Instance().Particles();
			int hitCount = 0;
			foreach (Creature enemy in GetUnitsById().Values) {
				if (enemy.HasHealth() && IsValidTarget(enemy)) {
					Vector2 anchor = GetAnchorPosition(enemy);
					if (!(Vector2.Distance(Position, anchor) - enemy.GetWidth() * 0.5f > 260f)) {
						ApplyDamage(enemy, damage);
						// hitCount++ < 8 limits flame jets to the first eight hits, while every
						// enemy in range still takes damage.
						if (hitCount++ < 8) {
							particles?.SpawnFlameJet(anchor, 3);
						}
					}
				}
			}
			if (hitCount > 0) {
				particles?.SpawnShockwaveRing(Position, 260f, new Color(255, 120, 40), 0.25f, 4f);
			}
			long selfDamage = Math.Max(1L, (long)((float)damage * 0.1f));
			// Self-damage never takes health below 1. The text shows at most once every 2 s.
			if (GetHealth() > 1) {
				SetHealth(Math.Max(1L, GetHealth() - selfDamage));
				if (flameTextTimer <= 0f) {
					flameTextTimer = 2f;
					FloatingText.A($"{LocalizedText.hQ()}{GetLevel()}{LocalizedText.xi()}", '-', selfDamage, Position + new Vector2(0f, -90f), new Color(255, 140, 60), false, false, null, false, false, 1f, false);
				}
			}
		}
		private void TickBlastTrail(float deltaTime) {
			// With mistyStep, a (time, position, health) sample is taken every 0.25 s and kept for
			// 6 s, roughly 24 entries. Samples are appended in time order, so expired ones are
			// always at the front.
			if (CountTrait(ItemTrait.mistyStep) > 0) {
				trailSampleTimer -= deltaTime;
				if (trailSampleTimer <= 0f) {
					trailSampleTimer = 0.25f;
					RecentPositions.Add((Clock, Position, GetHealth()));
					while (RecentPositions.Count > 0 && RecentPositions[0].Item1 < Clock - 6f) {
						RecentPositions.RemoveAt(0);
					}
				}
			} else if (RecentPositions.Count > 0) {
				RecentPositions.Clear();
			}
			if (PendingBlasts.Count == 0) {
				return;
			}
			ParticleSystem particles = MainGame.Instance().Particles();
			// Iterates backwards so RemoveAt does not skip the next blast. Each tuple is a copy,
			// so updated values are written back at the end.
			for (int index = PendingBlasts.Count - 1; index >= 0; index--) {
				(Vector2 position, float life, long damage, float sparkTimer) = PendingBlasts[index];
				life -= deltaTime;
				sparkTimer -= deltaTime;
				if (sparkTimer <= 0f) {
					sparkTimer = 0.12f;
					particles?.SpawnCustomParticle(position + new Vector2(0f, -20f), new Vector2(0f, -60f), 0.3f, CurrentColor(), 6f, 1f, 0f);
					particles?.SpawnGlowingParticles(position, 1, CurrentColor(), 0.5f);
				}
				bool triggered = false;
				foreach (Creature enemy in GetUnitsById().Values) {
					// A blast triggers when any valid enemy's edge comes within 120 of it. It then
					// hits a 180 radius and is removed. Untriggered blasts fizzle when their life
					// runs out.
					if (enemy.HasHealth() && IsValidTarget(enemy) && !(Vector2.Distance(position, GetAnchorPosition(enemy)) - enemy.GetWidth() * 0.5f > 120f)) {
						triggered = true;
						break;
					}
				}
				if (triggered) {
					ApplyAreaHit(position, 180f, damage, 0f, MainGame.Instance().tileMap, 8);
					particles?.SpawnGlowingExplosionParticles(position, 14, CurrentColor(), 1f);
					particles?.SpawnShockwaveRing(position, 180f, CurrentColor(), 0.4f, 8f);
					PendingBlasts.RemoveAt(index);
				} else if (life <= 0f) {
					particles?.SpawnCustomParticle(position, new Vector2(0f, -40f), 0.3f, CurrentColor() * 0.6f, 5f, 1f, 0f);
					PendingBlasts.RemoveAt(index);
				} else {
					PendingBlasts[index] = (position, life, damage, sparkTimer);
				}
			}
		}
	}
}
