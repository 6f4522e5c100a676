/*
 * Keeps a caster's combat state: its many per-instance collections and counters, the stats derived
 * from class, level, items and traits, spent stat points, timed status effects and the motion from
 * pushes. The constructor copies class base values from GetClassStats, then RecalculateStats folds
 * in item sums, stat counts, unlocked directions, traits and session multipliers and writes the
 * results through setters. TryUseAbility and AddSkillPoints change the spendable points, and
 * TryUseAbility re-derives stats. The Apply methods start or lengthen timers, and
 * UpdateStatusEffects runs them down each frame, deals periodic damage, spawns particles and
 * slides the caster by push and knockback velocities.
 */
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
		private long attackTickRate = 300L;
		private long elapsedTicks = 300L;
		private float attackSpeedFactor = 1.2f;
		private readonly List<Enemy> enemies = new List<Enemy>();
		private float alpha = 600f;
		/// <summary>
		/// RecalculateStats reads this list: items without tags add their summed values to stats,
		/// and the list is also scanned for trait stacks and cursed items.
		/// </summary>
		public readonly List<Items.ItemDefinition> Abilities = new List<Items.ItemDefinition>();
		private readonly Stats2 Balance = new Stats2();
		private readonly Dictionary<string, int> HitCounters = new Dictionary<string, int>();
		private readonly int[] ItemCounts = new int[114];
		private readonly HashSet<string> AppliedTags = new HashSet<string>();
		private float AfterglowEnd = -1f;
		public readonly string[] AbilityKeys = new string[4];
		private int Level = 1;
		private int Experience = 1;
		public readonly HashSet<string> UnlockedAbilities = new HashSet<string>();
		public readonly Dictionary<string, int> AbilityRanks = new Dictionary<string, int>();
		private readonly Dictionary<Direction, float> damageByType = new Dictionary<Direction, float>();
		private bool autoCast = true;
		/// <summary>
		/// One count per Priority, indexed by the enum's integer value; TryUseAbility increments an
		/// entry before re-deriving stats.
		/// </summary>
		private readonly int[] StatValues = new int[7];
		private float Stamina = 2f;
		public float BonusHealing = 1f;
		public float MaxHealthMultiplier = 1f;
		public float SpeedMultiplier = 1f;
		public float AttackSpeedMultiplier = 1f;
		private readonly List<SpriteParticle> SparkEffects = new List<SpriteParticle>();
		private int LastFrame = -1;
		private readonly HashSet<int> hitIds = new HashSet<int>();
		private readonly Dictionary<int, int> frostHitCounts = new Dictionary<int, int>();
		private readonly Dictionary<string, float> timedModifiers = new Dictionary<string, float>();
		private int Charges = 1;
		private readonly HashSet<int> markedIds = new HashSet<int>();
		private readonly Dictionary<int, float> DamageOverTime = new Dictionary<int, float>();
		private readonly Dictionary<int, int> stackCounts = new Dictionary<int, int>();
		private readonly List<(float Dmg, Vector2 Pos, long T)> ShockwaveQueue = new List<(float Dmg, Vector2 Pos, long T)>();
		private readonly List<(Vector2 Pos, float PxPerSec, long T, float Amp)> PillarQueue = new List<(Vector2 Pos, float PxPerSec, long T, float Amp)>();
		private readonly HashSet<int> hitEnemyIds = new HashSet<int>();
		private readonly List<FlameBolt> FrostMotes = new List<FlameBolt>();
		private readonly List<FrostShard> TargetMarkers = new List<FrostShard>();
		private readonly List<HomingFlame> SpinningBolts = new List<HomingFlame>();
		private readonly List<(Vector2 Pos, float Radius)> frostZones = new List<(Vector2 Pos, float Radius)>();
		private readonly List<(float Damage, long T)> delayedDamage = new List<(float Damage, long T)>();
		private readonly HashSet<int> HitEnemyIds = new HashSet<int>();
		private readonly List<ArcaneMote> ArcaneMotes = new List<ArcaneMote>();
		private readonly List<DelayedAction> delayedActions = new List<DelayedAction>();
		private readonly List<Enemy> ImplodedEnemies = new List<Enemy>();
		private readonly List<Enemy> ChainedEnemies = new List<Enemy>();
		private float attackCooldown = -1f;
		private readonly List<ProjectileData> projectiles = new List<ProjectileData>();
		private readonly List<EmberMote> OrbitRunes = new List<EmberMote>();
		private readonly List<ArcBolt> Slashes = new List<ArcBolt>();
		/// <summary>
		/// Remaining time per buff key; UpdateStatusEffects shrinks every positive entry by 20%
		/// when a curse ends and the caster has CurseEater.
		/// </summary>
		private readonly Dictionary<string, float> buffTimers = new Dictionary<string, float>();
		/// <summary>
		/// Scratch list holding a snapshot of buffTimers keys, so the dictionary's values are
		/// written without enumerating the dictionary at the same time.
		/// </summary>
		private readonly List<string> expiredStatuses = new List<string>();
		private readonly List<Upgrade> cachedUnlocks = new List<Upgrade>();
		private int cachedUnlockCount = -1;
		private float damageMultiplier = 1f;
		private float flameRatio = 0.03f;
		private readonly List<ArcPoint> healingQueue = new List<ArcPoint>();
		private float LastSoundTime = -10f;
		private readonly List<QuadSegment> modifierHistory = new List<QuadSegment>();
		/// <summary>
		/// Reads straight through to the animated sprite's playing flag.
		/// </summary>
		public bool IsAtMaxLevel() { return Appearance.IsPlaying; }
		internal float GetDefense() { return Appearance.Progress; }
		internal Vector2 GetMoveVector() { return Appearance.Position; }
		/// <summary>
		/// Appends one vertex per non-null projectile and stops as soon as the list holds max
		/// entries; the list is not cleared, so entries already present count toward max (3 present
		/// with max 5 allows at most 2 more).
		/// </summary>
		internal void FillDamageEvents(List<PolygonVertex> vertices, int max) {
			for (int i = 0; i < projectiles.Count && vertices.Count < max; i++) {
				ProjectileData p = projectiles[i];
				if (p != null) {
					PolygonVertex v = default(PolygonVertex);
					v.Index = p.Id;
					v.Start = p.Position;
					v.End = p.Direction;
					v.Width = p.Speed;
					v.Thickness = p.Scale;
					v.Fade = p.Size;
					// Brightness is the remaining range, never negative.
					v.Brightness = System.Math.Max(0f, p.Range - p.Traveled);
					v.IsFilled = p.IsFlame;
					v.IsOutlined = p.FullIntensity;
					v.OutlineTint = p.Tint;
					vertices.Add(v);
				}
			}
		}
		/// <summary>
		/// Order matters: the base stats must be assigned before RecalculateStats reads them, and
		/// elapsed ticks are set afterward from the freshly derived spawn-tick value, so the caster
		/// starts at the full derived amount.
		/// </summary>
		public Caster(EvvaBex.HeroClass hc, Vector2 shipPos, Building skin) {
			heroClass = hc;
			Position = shipPos;
			Anchor = shipPos;
			SetCaster(skin);
			int portraitId = GetPortraitId(hc);
			Appearance = new AnimatedSprite(portraitId);
			var stats = GetClassStats(hc);
			baseHealth = stats.Health;
			baseDamage = stats.Damage;
			baseAttackTime = stats.AttackTime;
			attackRange = stats.Range;
			// Ranged classes get 600 base power and melee classes 110.
			basePower = stats.IsRanged ? 600f : 110f;
			RecalculateStats();
			SetElapsedTicks(GetSpawnTicks());
		}
		/// <summary>
		/// Base values per hero class; any class not listed gets the default row of 25 damage, 300
		/// health, 1.2 attack time, 600 range and ranged.
		/// </summary>
		public static (long Damage, long Health, float AttackTime, float Range, bool IsRanged) GetClassStats(EvvaBex.HeroClass hc) {
			switch (hc) {
			case EvvaBex.HeroClass.Tank:
				return (15, 500, 1.2f, 660f, false);
			case EvvaBex.HeroClass.Holy:
				return (20, 300, 1.2f, 660f, true);
			case EvvaBex.HeroClass.Shadow:
				return (24, 260, 0.85f, 760f, false);
			case EvvaBex.HeroClass.Warrior:
				return (22, 340, 1f, 700f, false);
			default:
				return (25, 300, 1.2f, 600f, true);
			}
		}
		/// <summary>
		/// Rebuilds every derived stat from scratch and writes it through setters, so it is called
		/// again after any change to points, items or multipliers. Health uses tankDamageMult and
		/// damage uses holyDefMult, whatever those names suggest.
		/// </summary>
		public void RecalculateStats() {
			bool tank = this.IsStatUnlocked(Direction.Might);
			bool holy = this.IsStatUnlocked(Direction.Valor);
			bool tankTorso = this.IsStatUnlocked(Direction.Swiftness);
			bool tankPoise = this.IsStatUnlocked(Direction.Reach);
			// A locked direction leaves its multiplier at 1; with Might unlocked and a stat
			// multiplier of 2, the factor becomes 1 + 0.5 × 2 = 2.
			float tankDamageMult = tank ? 1f + 0.5f * this.GetStatMultiplier(Direction.Might) : 1f;
			float holyDefMult = holy ? 1f + 0.2f * this.GetStatMultiplier(Direction.Valor) : 1f;
			// ThingsThatDoubleOnceInAWhile: +40% damage and -30% health per stack
			int dblStacks = TraitUtility.CountTrait(Abilities, ItemTrait.GlassCannon);
			// With 2 GlassCannon stacks the damage factor grows by 1.8×, while the health factor
			// shrinks by BetaFactor per stack but not below 0.1×.
			if (dblStacks > 0) {
				holyDefMult *= (float)(1.0 + 0.40f * dblStacks);
				tankDamageMult *= (float)System.Math.Max(0.10, 1.0 - BetaFactor * dblStacks);
			}
			float torsoPower = this.GetStatMultiplier(Direction.Swiftness);
			float holyRes = tankTorso ? 1f + 0.15f * torsoPower : 1f;
			float amethystMult = 1f;
			int amethystStacks = this.CountTrait(ItemTrait.Hexbound);
			// The Hexbound factor is 1 + 0.12 × stacks × cursed items; 1 stack with 3 cursed items
			// gives 1.36, applied to damage, health, the attack-speed divisor and armor. Without
			// stacks it stays 1.
			if (amethystStacks > 0) {
				int amethystOrbs = 0;
				foreach (var it in Abilities) { if (it != null && it.IsCursed) { amethystOrbs++; } }
				amethystMult = 1f + 0.12f * amethystStacks * amethystOrbs;
				holyDefMult *= amethystMult;
				tankDamageMult *= amethystMult;
				holyRes *= amethystMult;
			}
			// Range multiplier built from the Swiftness and Reach directions, each 1 when locked.
			float holyPower2 = (tankTorso ? 1f + 0.15f * torsoPower : 1f) * (tankPoise ? 1f + 0.2f * this.GetStatMultiplier(Direction.Reach) : 1f);
			long new_max_hp = 0;
			long new_max_toughness = 0;
			long new_base_max_mp = 0;
			float HPLvl2stat = 0f;
			float TOLvl2stat = 0f;
			float MPLvl2stat = 0f;
			float new_dodge_percent = 0f;
			float new_speed_factor = 0f;
			// Sums from untagged items, by how they are used below: Weight adds flat damage,
			// Durability flat health, MaxStack armor, MaxDamage a damage fraction, Range health
			// scaled by base health, MinDamage seconds off the attack time, Value the cooldown
			// stat, and Sharpness the cooldown timer.
			foreach (var item in Abilities) {
				if (!item.HasTags) {
				    new_max_hp += (long)item.Weight;
				    new_max_toughness += item.Durability;
				    new_base_max_mp += item.MaxStack;
				    HPLvl2stat += item.MaxDamage;
				    TOLvl2stat += item.Range;
				    MPLvl2stat += item.MinDamage;
				    new_dodge_percent += item.Value;
				    new_speed_factor += item.Sharpness;
				}
			}
			this.SetCooldownTimer(new_speed_factor);
			// With an active layout the effective level is halved as 1 + (level − 1) / 2 in
			// integer math, so level 6 gives 3; otherwise it is the level itself.
			int levelOneVIG = (GameSession.GetInstance() != null && GameSession.GetInstance().HasActiveLayout()) ? (1 + (this.GetLevel2() - 1) / 2) : this.GetLevel2();
			// Damage gained per Strength point, at least 5.
			int vigDivisor = System.Math.Max(5, levelOneVIG);
			// Health per Vigor point grows by 25 per effective level, so effective level 3 gives
			// 550.
			int hpPerVigBase = 500 + 25 * (levelOneVIG - 1);
			// Spirit scaling per point, 0.05 at effective level 1 plus 0.01 per level, halved
			// under an active layout.
			float _celoBox = 0.05f + 0.01f * (levelOneVIG - 1);
			if (GameSession.GetInstance() != null && GameSession.GetInstance().HasActiveLayout()) { _celoBox *= 0.5f; }
			// 250 health per level above 1 plus the per-Vigor amount for each Vigor point.
			int local_vit_amount = (this.GetLevel2() - 1) * 250 + this.CountStat(Priority.Vigor) * hpPerVigBase;
			var celoS = GameSession.GetInstance();
			// With 300 base health at level 1, no Vigor, no items, all multipliers 1 and no flat
			// bonus, max health comes out at 300.
			long shipMaxHp = (long)(((baseHealth + local_vit_amount + new_max_toughness) * tankDamageMult + baseHealth * TOLvl2stat) * MaxHealthMultiplier * celoS.AttackMultiplier) + BonusDamageFlat;
			SetSpawnTicks(System.Math.Max(1L, shipMaxHp));
			// Max health is held at least 1, and current ticks are lowered so they never exceed
			// the new maximum.
			if (GetElapsedTicks() > GetSpawnTicks()) { SetElapsedTicks(GetSpawnTicks()); }
			int dmgSpirit = this.CountStat(Priority.Strength) * vigDivisor;
			// Example: 20 base damage with 2 Strength at effective level 1 adds 2 × 5 = 10, so
			// with neutral multipliers damage is 30; the result is at least 1.
			long dmg = System.Math.Max(1L, (long)((baseDamage + dmgSpirit + new_max_hp) * holyDefMult * (1f + HPLvl2stat) * BonusHealing * celoS.DefenseMultiplier));
			SetEndTicks(dmg);
			// Armor is the summed flat sources scaled by the Hexbound factor and truncated toward
			// zero.
			SetStartTicks((long)((double)(baseArmor + this.CountStat(Priority.Toughness) + new_base_max_mp + BonusArmor + celoS.GoldBonus) * (double)amethystMult));
			float vip_spi_amount = this.CountStat(Priority.Dexterity) * 0.05f;
			// Attack interval: (base time − 0.05 per Dexterity − item seconds) divided by the
			// speed multipliers, floored at 0.02; 1.2 s with 4 Dexterity and a divisor of 1.25
			// gives 1.0 / 1.25 = 0.8 s.
			float celoSpiRaw = System.Math.Max(0.02f, (baseAttackTime - vip_spi_amount - MPLvl2stat) / (holyRes * (1f + AttackSpeedBonus) * AttackSpeedMultiplier * celoS.SpeedMultiplier));
			// The interval applied is floored at 0.15 s, or 0.1 s with Overclock.
			float _celoDrDen = this.CountTrait(ItemTrait.Overclock) > 0 ? 0.1f : 0.15f;
			SetTimer(System.Math.Max(_celoDrDen, celoSpiRaw));
			// Records how far speed overshot the floor: raw 0.05 with a 0.15 floor gives 0.15 /
			// 0.05 − 1 = 2; this is 0 whenever the floor is not hit, and at most 4.
			SetDamage(System.Math.Min(4f, System.Math.Max(0f, this.GetTimer() / celoSpiRaw - 1f)));
			// Speed gained over the class base, e.g. 1.2 / 0.8 − 1 = 0.5.
			SetRadius(System.Math.Max(0f, baseAttackTime / celoSpiRaw - 1f));
			SetAlpha(attackRange * holyPower2 * SpeedMultiplier * BiomeData.Reach);
			var ruleX = this.CountTrait(ItemTrait.LongShot);
			// LongShot turns overshoot into range, adding at most 100%, so range at most doubles.
			if (ruleX > 0 && GetDamage() > 0f) { SetAlpha(this.GetAlpha() * (1f + System.Math.Min(1f, GetDamage() * ruleX))); }
			// Each Heavy item costs 15% range, never dropping below 40% of the value before.
			int auraDmgPct = this.CountCategory(ItemGrade.Heavy); if (auraDmgPct > 0) { SetAlpha(this.GetAlpha() * System.Math.Max(0.4f, 1f - 0.15f * auraDmgPct)); }
			SetCooldown(System.Math.Max(0f, new_dodge_percent + BonusFlatArmor + celoS.CritBonus + ArmorBonus + (float)BiomeData.BurnRate + (this.IsStatUnlocked(Direction.Precision) ? 0.25f * this.GetStatMultiplier(Direction.Precision) : 0f)));
			SetCharge(System.Math.Min(this.GetCooldown(), 1f));
			// Flat bonuses are added after all multipliers, so they are not scaled by them.
			SetSpawnTicks(GetSpawnTicks() + HealthBonus);
			SetEndTicks(GetEndTicks() + ShieldBonus);
			SetStartTicks(GetStartTicks() + ArmorBonus2);
			SetAlpha(GetAlpha() + ManaRegenBonus);
			// Bulwark adds 1% of max health per stat multiplier point to damage, at least 1.
			if (this.IsStatUnlocked(Direction.Bulwark)) SetEndTicks(GetEndTicks() + System.Math.Max(1L, (long)(GetSpawnTicks() * 0.01 * this.GetStatMultiplier(Direction.Bulwark))));
			// Spirit turns a share of damage into this offset: 2 Spirit at 0.05 per point gives
			// 10% of damage.
			SetTimeOffset((long)(GetEndTicks() * (this.CountStat(Priority.Spirit) * _celoBox)));
			// Stamina is 2 plus max health times 0.001 per Wisdom point plus HealthScale.
			SetStamina(2f + GetSpawnTicks() * (this.CountStat(Priority.Wisdom) * 0.001f + HealthScale));
		}
		/// <summary>
		/// Spends one point on a stat and re-derives stats; returns false with nothing changed when
		/// no points remain, or for Mastery when IsNotSupportClass is true or Mastery already holds
		/// 40 points.
		/// </summary>
		public bool TryUseAbility(Priority stat) {
			if (GetRank() <= 0) { return false; }
			if (stat == Priority.Mastery) {
				if (IsNotSupportClass() || this.CountStat(Priority.Mastery) >= 40) { return false; }
			}
			int points = GetRank(); SetRank(points - 1);
			StatValues[(int)stat]++;
			RecalculateStats();
			SetIsActive(true);
			return true;
		}
		/// <summary>
		/// Adds v to the spendable points as given and flags the caster active.
		/// </summary>
		public void AddSkillPoints(int v) { SetRank(GetRank() + v); SetIsActive(true); }
		/// <summary>
		/// Portrait id per class; classes not listed fall to the default id.
		/// </summary>
		internal static int GetPortraitId(EvvaBex.HeroClass hc) { switch (hc) {
		case EvvaBex.HeroClass.Tank: return 16; case EvvaBex.HeroClass.Holy: return 17;
		case EvvaBex.HeroClass.Shadow: return 19; case EvvaBex.HeroClass.Warrior: return 26;
		default: return 18; } }
		public static string GetHeroNameKey(EvvaBex.HeroClass hc) { switch (hc) {
		case EvvaBex.HeroClass.Tank: return StringTable.TankName();
		case EvvaBex.HeroClass.Holy: return StringTable.HolyName();
		case EvvaBex.HeroClass.Shadow: return StringTable.ShadowName();
		case EvvaBex.HeroClass.Warrior: return StringTable.WarriorName();
		default: return StringTable.DefaultHeroName(); } }
		public string GetClassName() { return GetHeroNameKey(this.GetHeroClass()); }
		/// <summary>
		/// 0.02 per charge, capped at 0.5 (reached at 25 charges), and 0 unless the bleed flag is
		/// set.
		/// </summary>
		private float GetChargeBonus() { if (!HasBleedFlag) { return 0f; } return System.Math.Min(0.5f, chargeAmount * 0.02f); }
		/// <summary>
		/// Damage × (1 + every additive bonus), where each of the three active timers or flags adds
		/// 0.5, then × (1 − slowFactor) while binding lasts, at least 1. Example: 100 damage with
		/// 10 combos at multiplier 1 gives 100 × 1.2 = 120, and a 0.5 binding halves it to 60.
		/// </summary>
		public long GetCriticalDamage() { return System.Math.Max(1L, (long)(GetEndTicks() * (1 + StaggerValue + ComboCount * 0.02 * this.GetStatMultiplier(Direction.Momentum) + GetChargeBonus() + (OverchargeStacks * 0.02) + ComputeBonusFraction() + ((empowerTimer > 0f) ? 0.5 : 0) + ((BuffTimer > 0f) ? 0.5 : 0) + ((HasNovaFired) ? 0.5 : 0)) * ((ChainTimer2 > 0f) ? (1.0 - slowFactor) : 1.0))); }
		public bool IsHealing() { return healingTimer > 0f; }
		public bool IsCaged() { return FrostTimer4 > 0f; }
		public bool IsCursed() { return curseTimer > 0f; }
		/// <summary>
		/// The cage only lengthens an existing one, and drops the queued target and pending
		/// effects.
		/// </summary>
		public void ApplyIceCage(float f = 2f) {
			FrostTimer4 = System.Math.Max(FrostTimer4, f);
			queuedTarget = null;
			pendingEffects?.Clear();
			var c = new Color(150, 215, 255);
			ParticleSystem celoPsEquiv = GameSession.GetInstance().GetParticleSystem(); celoPsEquiv?.SpawnCrystalCage(Position, f, c, 12, 70f, 110f); celoPsEquiv?.SpawnFrostShards(Position, 26, Color.LightCyan); celoPsEquiv?.SpawnSnowflakeBurst(Position, 260f, c, 6);
			FloatingTextManager.Show($"{StringTable.IceCagePrefix()}{this.GetLevel()}", StringTable.IceCageLabel(), this.Position, c);
		}
		/// <summary>
		/// Ignored while channeling or cloaked. While a slow is running the stronger amount wins
		/// (0.5 stays over a new 0.3); once it has run out, the old amount is multiplied by 0, so
		/// the new value replaces it. Amounts are clamped to 0–0.9.
		/// </summary>
		public void ApplySlow(float f, float t) {
			if (ChannelTimer > 0f) { return; }
			if (CloakTimer > 0f) { return; }
			slowAmount = System.Math.Max(slowAmount * ((frostTimer > 0f) ? 1f : 0f), MathHelper.Clamp(f, 0f, 0.9f));
			frostTimer = System.Math.Max(frostTimer, t);
			FloatingTextManager.Show($"{StringTable.SlowPrefix()}{this.GetLevel()}", StringTable.SlowLabel(), Position, new Color(140, 220, 255));
		}
		public void ApplyHealingAura(float f) {
			if (ChannelTimer > 0f) { return; }
			if (CloakTimer > 0f) { return; }
			// CurseEater halves the aura's duration.
			if (this.CountTrait(ItemTrait.CurseEater) > 0) { f = f * 0.5f; }
			healingTimer = System.Math.Max(healingTimer, f);
			queuedTarget = null;
			pendingEffects?.Clear();
			var c = new Color(120, 255, 140);
			GameSession.GetInstance().GetParticleSystem()?.SpawnCrystalCage(this.Position, f, c, 10, 60f, 90f);
			FloatingTextManager.Show($"{StringTable.HealingAuraPrefix()}{this.GetLevel()}", StringTable.HealingAuraLabel(), Position, c);
		}
		public void ApplyCurse(float f) {
			if (this.CountTrait(ItemTrait.CurseEater) > 0) { f = f * 0.5f; }
			curseTimer = System.Math.Max(curseTimer, f);
			FloatingTextManager.Show($"{StringTable.CursePrefix()}{this.GetLevel()}", StringTable.CurseLabel(), Position, new Color(170, 90, 255));
		}
		/// <summary>
		/// Same rule as slows: the larger damage wins while burning, the new damage replaces it
		/// once burning has stopped, and the duration only grows.
		/// </summary>
		public void ApplyFireDamage(long am, float af) {
			fireDamage = System.Math.Max(fireDamage * ((FireTimer > 0f) ? 1 : 0), am);
			FireTimer = System.Math.Max(FireTimer, af);
			FloatingTextManager.Show($"{StringTable.BurnPrefix()}{this.GetLevel()}", StringTable.BurnLabel(), Position, new Color(255, 120, 40));
		}
		public void ApplyFrostDamage(long ah, float ai) {
			frostDamage = System.Math.Max(frostDamage * ((frostTimer2 > 0f) ? 1 : 0), ah);
			frostTimer2 = System.Math.Max(frostTimer2, ai);
			FloatingTextManager.Show($"{StringTable.FrostPrefix()}{this.GetLevel()}", StringTable.FrostLabel(), Position + new Vector2(0f, -150f), new Color(150, 220, 255), false, false, null, false, false, 1.1f, false, 0f);
		}
		public void ApplyPoisonDamage(long ak, float al) {
			poisonDamage = System.Math.Max(poisonDamage * ((poisonTimer > 0f) ? 1 : 0), ak);
			poisonTimer = System.Math.Max(poisonTimer, al);
			FloatingTextManager.Show($"{StringTable.PoisonPrefix()}{this.GetLevel()}", StringTable.PoisonLabel(), Position + new Vector2(0f, -150f), new Color(120, 255, 100), false, false, null, false, false, 1.1f, false, 0f);
		}
		/// <summary>
		/// Unlike the other effects, the binding amount is overwritten outright (clamped to 0.9);
		/// GetCriticalDamage scales by 1 minus this amount while the binding lasts.
		/// </summary>
		public void ApplyBinding(float am, float aj) {
			slowFactor = MathHelper.Clamp(am, 0f, 0.9f);
			ChainTimer2 = System.Math.Max(ChainTimer2, aj);
			FloatingTextManager.Show($"{StringTable.BindingPrefix()}{this.GetLevel()}", StringTable.BindingLabel(), Position + new Vector2(0f, -150f), new Color(255, 80, 200), false, false, null, false, false, 1.1f, false, 0f);
		}
		/// <summary>
		/// Strength is scaled by the biome before the checks. A zero direction returns before it is
		/// normalized, and the push adds onto any push already in progress.
		/// </summary>
		public void ApplyKnockback(Vector2 pos, float xPerSec) {
			xPerSec = xPerSec * BiomeData.Range;
			if (pos == Vector2.Zero) { return; }
			if (ChannelTimer > 0f) { return; }
			if (CloakTimer > 0f) { return; }
			pos.Normalize();
			pushVelocity += pos * xPerSec;
			queuedTarget = null;
			pendingEffects?.Clear();
			GameSession.GetInstance().Camera2?.StartShake(5f, 0.2f);
		}
		/// <summary>
		/// Ticks every timer by dt, handles the curse-end and cleanse triggers, deals periodic
		/// damage, then applies motion and the flash level.
		/// </summary>
		private void UpdateStatusEffects(float dt, TileMap map) {
			if (frostTimer > 0f) frostTimer -= dt;
			if (healingTimer > 0f) healingTimer -= dt;
			if (FrostTimer4 > 0f) {
				FrostTimer4 -= dt;
                // Keeps lockout at least 0.1 s every caged frame, so it lasts until just after the
                // cage ends.
                LockoutTimer = System.Math.Max(LockoutTimer, 0.1f);
                cageTickTimer += dt;
				var ps = GameSession.GetInstance().GetParticleSystem();
				var rng = GameSession.GetInstance().random;
				// One particle per 0.08 s elapsed, keeping the remainder: dt 0.2 spawns 2 and
				// carries 0.04.
				while (cageTickTimer >= 0.08f && ps != null) {
					cageTickTimer -= 0.08f;
					var pos = Position + new Vector2(((float)rng.NextDouble() - 0.5f) * 120f, ((float)rng.NextDouble() - 0.5f) * 120f);
					ps.SpawnCustomParticle(pos, new Vector2(0, -25f), 0.7f, Color.LightCyan, 7f, 1f, 0f);
				}
			} else { cageTickTimer = 0f; }
			if (curseTimer > 0f) curseTimer -= dt;
			// hadSpiritBuff holds last frame's curse state, so the block runs only on the frame a
			// curse ends: with CurseEater, a 5 s buff drops to 4 s.
			var frostFrozen = curseTimer > 0f;
			if (hadSpiritBuff && !frostFrozen && !this.IsDead2() && this.CountTrait(ItemTrait.CurseEater) > 0 && buffTimers.Count > 0) {
				expiredStatuses.Clear();
				foreach (var k in buffTimers.Keys) { expiredStatuses.Add(k); }
				foreach (var k in expiredStatuses) { if (buffTimers[k] > 0f) buffTimers[k] *= 0.8f; }
				GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 8, new Color(220, 220, 240), 1f);
				FloatingTextManager.Show($"{StringTable.CurseFadePrefix()}{this.GetLevel()}", StringTable.CurseFadeLabel(), Position + new Vector2(0f, -150f), new Color(220, 220, 240), false, false, null, false, false, 1f, false, 0f);
			}
			hadSpiritBuff = frostFrozen;
			if (ChainTimer2 > 0f) ChainTimer2 -= dt;
			// idleTimer counts how long any listed effect has been active; CleansingFire clears
			// them all after 0.5 s, then BlindTimer's 6 s blocks it from repeating.
			bool needleBuffsActive = FireTimer > 0f || poisonTimer > 0f || frostTimer2 > 0f || ChainTimer2 > 0f || curseTimer > 0f || healingTimer > 0f;
			idleTimer = needleBuffsActive ? (idleTimer + dt) : 0f;
			var needleTier = this.CountTrait(ItemTrait.CleansingFire);
			if (needleTier > 0 && !this.IsDead2() && needleBuffsActive && idleTimer >= 0.5f && BlindTimer <= 0f) {
				BlindTimer = 6f;
				idleTimer = 0f;
				FireTimer = 0f; poisonTimer = 0f; frostTimer2 = 0f; ChainTimer2 = 0f; curseTimer = 0f; healingTimer = 0f;
				hadSpiritBuff = false;
				var fireEmber = new Color(255, 200, 110);
				// The cleanse also hits everything within 300 for half of critical damage per
				// CleansingFire tier.
				DamageInArea(Position, 300f, System.Math.Max(1L, (long)(GetCriticalDamage() * 0.5f * needleTier)), 0f, GameSession.GetInstance().Grid, 12);
				var ps2 = GameSession.GetInstance().GetParticleSystem();
				ps2?.SpawnFireNova(Position, 300f, 40);
				ps2?.SpawnShockwaveRing(Position, 300f, fireEmber, 0.5f, 10f);
                ps2?.SpawnDivinePillar(Position, 18, Color.White, fireEmber, 380f, 36f);
				FloatingTextManager.Show($"{StringTable.CleansePrefix()}{this.GetLevel()}", StringTable.CleanseLabel(), Position + new Vector2(0f, -170f), fireEmber, false, false, null, false, false, 1.3f, false, 0f);
			}
			// BaseRadius works as a 0.5 s tick countdown: fireDamage 30 deals 15 per tick, 30 per
			// second, at least 1, and nothing while HasActiveTimers is true.
			if (FireTimer > 0f && !this.IsDead2()) {
				FireTimer -= dt;
				BaseRadius -= dt;
				if (BaseRadius <= 0f) {
					BaseRadius = 0.5f;
					if (!this.HasActiveTimers()) {
						this.TakeDamage(System.Math.Max(1L, fireDamage / 2L), null, null);
					}
				}
				this.SpawnEmbers(dt);
			}
			else if (this.CanEchoStrike()) { this.SpawnEmbers(dt); } else { spiritTickTimer = 0f; }
			// Poison ticks every 0.5 s for half its damage, at least 1, like fire.
			if (poisonTimer > 0f && !this.IsDead2()) {
				poisonTimer -= dt;
				poisonTickTimer -= dt;
				if (poisonTickTimer <= 0f) {
					poisonTickTimer = 0.5f;
					if (!this.HasActiveTimers()) {
						this.TakeDamage(System.Math.Max(1L, poisonDamage / 2L), null, null);
					}
				}
				poisonAccumulator += dt;
				var ps = GameSession.GetInstance().GetParticleSystem();
				var rng = GameSession.GetInstance().random;
				while (poisonAccumulator >= 0.07f && ps != null) {
					poisonAccumulator -= 0.07f;
					var pos = Position + new Vector2(((float)rng.NextDouble() - 0.5f) * 110f, ((float)rng.NextDouble() - 0.5f) * 110f);
					ps.SpawnCustomParticle(pos, new Vector2(0, -40f), 0.6f, new Color(120, 255, 100), 7f, 1f, 0f);
				}
			} else { poisonAccumulator = 0f; }
			// Frost damage ticks the same way on its own timer.
			if (frostTimer2 > 0f && !this.IsDead2()) {
				frostTimer2 -= dt;
				frostTickTimer -= dt;
				if (frostTickTimer <= 0f) {
					frostTickTimer = 0.5f;
					if (!this.HasActiveTimers()) {
						this.TakeDamage(System.Math.Max(1L, frostDamage / 2L), null, null);
					}
				}
				frostAccumulator += dt;
				var ps = GameSession.GetInstance().GetParticleSystem();
				var rng = GameSession.GetInstance().random;
				while (frostAccumulator >= 0.08f && ps != null) {
					frostAccumulator -= 0.08f;
					var pos = Position + new Vector2(((float)rng.NextDouble() - 0.5f) * 110f, ((float)rng.NextDouble() - 0.5f) * 110f);
					ps.SpawnCustomParticle(pos, new Vector2(0, -30f), 0.6f, new Color(150, 220, 255), 6f, 1f, 0f);
				}
			} else { frostAccumulator = 0f; }
			// Each frame moves a share min(1, 9·dt) of the remaining push and removes it, so the
			// push decays (about 15% per frame at 60 fps), and it is dropped once its length falls
			// under 2.
			if (pushVelocity != Vector2.Zero) {
				float step = System.Math.Min(1f, dt * 9f);
				var delta = pushVelocity * step;
				Position = SlideAlongWalls(map, Position + delta);
				pushVelocity -= delta;
				if (pushVelocity.LengthSquared() < 4f) pushVelocity = Vector2.Zero;
				GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingParticles(Position, 2, new Color(255, 245, 120), 0.6f);
			}
			// Knockback decays faster, at 14·dt per frame, and stops under length 1.
			if (knockbackVelocity != Vector2.Zero) {
				var celoStep = knockbackVelocity * System.Math.Min(1f, dt * 14f);
				Position = SlideAlongWalls(map, Position + celoStep);
				knockbackVelocity -= celoStep;
				if (knockbackVelocity.LengthSquared() < 1f) { knockbackVelocity = Vector2.Zero; }
			}
			// A flash ramps BurnLevel to 1 in 0.07 s, then fades it back to 0 over 0.4 s.
			if (isFlashing) {
				BurnLevel += dt / 0.07f;
				if (BurnLevel >= 1f) { BurnLevel = 1f; isFlashing = false; }
			} else if (BurnLevel > 0f) {
				BurnLevel = System.Math.Max(0f, BurnLevel - dt / 0.40f);
			}
		}
		/// <summary>
		/// Every 0.03 s of accumulated time it emits three rising embers, orange half the time and
		/// yellow or red a quarter each, with an upward speed of 140–300.
		/// </summary>
		private void SpawnEmbers(float dt) {
			spiritTickTimer += dt;
			var ps = GameSession.GetInstance().GetParticleSystem();
			var rng = GameSession.GetInstance().random;
			while (spiritTickTimer >= 0.03f && ps != null) {
				spiritTickTimer -= 0.03f;
				for (int i = 0; i < 3; i++) {
					var pos = Position + new Vector2(((float)rng.NextDouble() - 0.5f) * 110f, ((float)rng.NextDouble() - 0.5f) * 110f);
					var vel = new Vector2(((float)rng.NextDouble() - 0.5f) * 60f, -140f - (float)rng.NextDouble() * 160f);
					var color = rng.NextDouble() < 0.5 ? new Color(255, 140, 30) : rng.NextDouble() < 0.5 ? new Color(255, 220, 90) : new Color(230, 60, 20);
					ps.SpawnCustomParticle(pos, vel, 0.45f + (float)rng.NextDouble() * 0.35f, color, 9f + (float)rng.NextDouble() * 9f, 1f, 0f);
				}
				ps.MakeRecentParticlesGlow(1);
			}
		}
	}
}
