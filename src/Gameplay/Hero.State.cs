/*
 * Holds the per-hero state of Hero and the effects that read it: the constructor seeds base stats
 * from a class table, and many getters and checks turn counted item traits, timers and flags into
 * numbers or yes/no gates. Trait-driven effects such as the frost nova, charge stacks, nova,
 * implosion and chain splash check their trait or timer first, then apply healing, damage or
 * minions and spawn particles and floating text. Bolts from TryFireInferno and TryFireFrostBolt go
 * through QueueBolt into the Projectiles list, which FillSnapshots later copies into particle
 * snapshots. Removing an item updates the talent bonus table and then recalculates stats.
 */
using System;
using System.Collections.Generic;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Game;
using Gameplay.Ui;
using Boss;
using f;

namespace Gameplay
{
	public partial class Hero
	{
		private int assassinStacks = 2;

		private long maxHealth = 300L;

		private long aiTickInterval = 300L;

		private float armor = 1.2f;

		private readonly List<Creature> PendingTargets = new List<Creature>();

		private float luck = 600f;

		/// <summary>
		/// Items that TryRemoveItem can take out; only items found here are removed.
		/// </summary>
		public readonly List<Item> Allies = new List<Item>();

		private readonly z ItemBag = new z();

		private readonly Dictionary<string, int> TalentRanks = new Dictionary<string, int>();

		/// <summary>
		/// Indexed by an item's k() value in TryRemoveItem, so that value must be below 129.
		/// </summary>
		private readonly int[] TalentTraitBonus = new int[129];

		private readonly HashSet<string> TalentSpecials = new HashSet<string>();

		private float ColorFadeTime = -1f;

		public readonly string[] Hotbar = new string[4];

		private int tierLevel = 1;

		private int armorTier = 1;

		public readonly HashSet<string> UnlockedAbilities = new HashSet<string>();

		public readonly Dictionary<string, int> AbilityRanks = new Dictionary<string, int>();

		private readonly Dictionary<Skill, float> AbilityMultipliers = new Dictionary<Skill, float>();

		private bool AbilityCacheDirty = true;

		/// <summary>
		/// Indexed by the integer value of a StatKind in GetStat, so every StatKind used there must
		/// be in the range 0 to 6.
		/// </summary>
		private readonly int[] AbilityRanks2 = new int[7];

		private float attackSpeed = 2f;

		public float DamageMult = 1f;

		public float DamageMultiplier = 1f;

		public float ManaCostMultiplier = 1f;

		public float AttackSpeedMult = 1f;

		public int[] CardTags = new int[3];

		private readonly List<VisualParticle> Embers = new List<VisualParticle>();

		private int LastTrailIndex = -1;

		private readonly HashSet<int> MarkedIds = new HashSet<int>();

		private readonly Dictionary<int, int> hitCounts = new Dictionary<int, int>();

		private readonly Dictionary<string, float> statBonuses = new Dictionary<string, float>();

		/// <summary>
		/// Reported as the skill cap by SkillCap.
		/// </summary>
		private int Charges = 1;

		private readonly HashSet<int> RecentHitIds = new HashSet<int>();

		private readonly Dictionary<int, float> markExpiry = new Dictionary<int, float>();

		private readonly Dictionary<int, int> HitStacks = new Dictionary<int, int>();

		private readonly List<(float, Vector2, long)> RecentPositions = new List<(float, Vector2, long)>();

		private readonly List<(Vector2, float, long, float)> PendingBlasts = new List<(Vector2, float, long, float)>();

		private readonly HashSet<int> hitIds = new HashSet<int>();

		private readonly List<OrbitingOrb> Motes = new List<OrbitingOrb>();

		private readonly List<Bomb> Totems = new List<Bomb>();

		private readonly List<ChainLink> Streaks = new List<ChainLink>();

		private readonly List<(Vector2, float)> frostZones = new List<(Vector2, float)>();

		private readonly List<(float, long)> timedEvents = new List<(float, long)>();

		private readonly HashSet<int> HitEnemyIds = new HashSet<int>();

		private readonly List<TimedPulse> PendingBlasts2 = new List<TimedPulse>();

		private readonly List<DelayedAction> DelayedActions = new List<DelayedAction>();

		private readonly List<Creature> ImplodeQueue = new List<Creature>();

		/// <summary>
		/// Heroes marked for chain damage; ChainTracers splashes every live entry except the one
		/// that was hit.
		/// </summary>
		private readonly List<Creature> ChainTargets = new List<Creature>();

		private float AimWindup = -1f;

		/// <summary>
		/// Bolts queued by QueueBolt and read back by FillSnapshots.
		/// </summary>
		private readonly List<ProjectileSettings> Projectiles = new List<ProjectileSettings>();

		private readonly List<FadingOrb> Arcs = new List<FadingOrb>();

		private readonly List<ImpactSettings> Bolts = new List<ImpactSettings>();

		private readonly Dictionary<string, float> statusTimers = new Dictionary<string, float>();

		private readonly List<string> expiredKeys = new List<string>();

		private int TauntSourceId = -1;

		private readonly List<SpellData> AbilityCache = new List<SpellData>();

		private int AbilityCacheCount = -1;

		private float StoreRatio = 1f;

		private float ChainRatio = 0.03f;

		private readonly List<RingShape> Orbiters = new List<RingShape>();

		private float LastSoundTime = -10f;

		private readonly List<Item> droppedItems = new List<Item>();

		private readonly TrailingBar Outline = new TrailingBar();

		private readonly List<BeamSegment> Particles = new List<BeamSegment>();

		private readonly List<Creature.PathNode> SmoothedPath = new List<Creature.PathNode>();

		private double lastHealTime = -100.0;

		/// <summary>
		/// Health is filled last, after the base values are assigned and RecalculateStats has run,
		/// so SetHealth receives the maximum computed from them.
		/// </summary>
		public Hero(HeroClass heroClass, Vector2 position, GameContext context)
		{
			this.heroClass = heroClass;
			Position = position;
			Anchor = position;
			GetAbilityBonusSteps(context);
			int baseStat = GetClassBaseStat(heroClass);
			AttackController = new SpriteAnimator(baseStat);
			(long, long, float, float, bool) stats = GetClassStats(heroClass);
			BaseHealth = stats.Item2;
			BaseDamage = stats.Item1;
			BaseCooldown = stats.Item3;
			BaseAbilityPower = stats.Item4;
			// Holy and any class without its own entry get the flag set and so a defense of 600;
			// every other class gets 110.
			baseDefense = stats.Item5 ? 600f : 110f;
			RecalculateStats();
			SetHealth(GetMaxHealth());
		}

		/// <summary>
		/// Each class maps to a fixed row, with any class not listed falling back to the last row;
		/// the int tuple is widened to long on return.
		/// </summary>
		public static (long, long, float, float, bool) GetClassStats(HeroClass heroClass)
		{
			(int, int, float, float, bool) stats = heroClass switch
			{
				HeroClass.Tank => (15, 500, 1.2f, 660f, false),
				HeroClass.Holy => (20, 300, 1.2f, 660f, true),
				HeroClass.Shadow => (24, 260, 0.85f, 760f, false),
				HeroClass.Warrior => (22, 340, 1f, 700f, false),
				HeroClass.Assassin => (26, 250, 0.8f, 780f, false),
				_ => (25, 300, 1.2f, 600f, true),
			};
			return (stats.Item1, stats.Item2, stats.Item3, stats.Item4, stats.Item5);
		}

		internal bool TryFrostNova(Vector2 position)
		{
			int count = CountTrait(ItemTrait.FrostNova);
			if (count <= 0 || IsDead())
			{
				return false;
			}
			// The chance grows by 0.15 for each FrostNova trait and is capped at 0.75: two traits
			// give 0.30, five or more give 0.75.
			if (MainGame.Instance().Rng.NextDouble() >= Math.Min(0.75, 0.15f * count))
			{
				return false;
			}
			// Heals one percent of max health, never less than 1: a max of 300 heals 3.
			ApplyHealing(Math.Max(1L, (long)(GetMaxHealth() * 0.01f)));
			ParticleSystem particles = MainGame.Instance().Particles();
			Color color = new Color(160, 255, 220);
			particles?.SpawnFrostShards(position, 10, color);
			particles?.SpawnShockwaveRing(position, 120f, color, 0.3f, 4f);
			FloatingText.A($"{Localization.LocalizedText.XS()}{GetLevel()}", Localization.LocalizedText.Xs(), Position + new Vector2(0f, -130f), color, false, false, null, false, false, 1f, false, 0f);
			return true;
		}

		public bool HasFrostCharm()
		{
			return CountTrait(ItemTrait.FrostCharm) > 0;
		}

		/// <summary>
		/// Only works while the frost charm trait is held.
		/// </summary>
		internal void AddChargeStack(Vector2 position)
		{
			if (IsDead() || !HasFrostCharm())
			{
				return;
			}
			// Stacks are capped at 10 and each call restarts the 3 second timer.
			BurstCount = Math.Min(10, BurstCount + 1);
			BurstTimer = 3f;
			MainGame.Instance().Particles()?.SpawnCustomParticle(position, new Vector2(0f, -160f), 0.25f, Color.White, 6f, 1f, 0f);
			// Because the cap keeps the count at 10, every call made while already capped shows
			// this text again.
			if (BurstCount == 10)
			{
				FloatingText.A($"{Localization.LocalizedText.XT()}{GetLevel()}", Localization.LocalizedText.Xt(), Position + new Vector2(0f, -150f), new Color(255, 240, 180), false, false, null, false, false, 1f, false, 0f);
			}
		}

		public int TierLevel()
		{
			return tierLevel;
		}

		private void SetTierLevel(int value)
		{
			tierLevel = value;
		}

		public int WeaponTier()
		{
			return weaponTier;
		}

		private void SetWeaponTier(int value)
		{
			weaponTier = value;
		}

		public int TierStat()
		{
			return GetStatCap(TierLevel());
		}

		public int ArmorTier()
		{
			return armorTier;
		}

		private void SetArmorTier(int value)
		{
			armorTier = value;
		}

		public int SkillPoints()
		{
			return skillPoints;
		}

		private void SetSkillPoints(int value)
		{
			skillPoints = value;
		}

		/// <summary>
		/// The cast requires each StatKind value to be a valid index into the seven-entry rank
		/// array.
		/// </summary>
		public int GetStat(StatKind stat)
		{
			return AbilityRanks2[(int)stat];
		}

		public float AttackSpeed()
		{
			return attackSpeed;
		}

		private void SetAttackSpeed(float value)
		{
			attackSpeed = value;
		}

		public bool IsCharging2()
		{
			return isCharging;
		}

		public void SetCharging(bool value)
		{
			isCharging = value;
		}

		public float CooldownTimer2()
		{
			return cooldownTimer2;
		}

		private void SetCooldownTimer(float value)
		{
			cooldownTimer2 = value;
		}

		internal bool HasHeroFlag(PixelFlags flag)
		{
			// Tests one bit of Evolved, so a flag made of several bits passes when any of them is
			// set.
			return (Evolved & (int)flag) != 0;
		}

		private int GetHitWindow()
		{
			return HasHeroFlag(PixelFlags.BitFour) ? 40 : 20;
		}

		/// <summary>
		/// Rejects null items, items whose k() is 0 and items not in Allies; on success it credits
		/// the talent bonus slot for that k(), recalculates stats, sets charging and drops any
		/// excess items, in that order.
		/// </summary>
		internal bool TryRemoveItem(Item item)
		{
			if (item == null || item.k() == 0 || !Allies.Remove(item))
			{
				return false;
			}
			TalentTraitBonus[(int)item.k()]++;
			RecalculateStats();
			SetCharging(true);
			DropExcessItems();
			return true;
		}

		private float GetCritBonus2()
		{
			// Without SteadyAim the multiplier is 3; with one or more SteadyAim traits it drops to
			// 1.
			return CountTrait(ItemTrait.SteadyAim) <= 0 ? 3f : 1f;
		}

		internal float ShieldAmount()
		{
			return Math.Max(0f, RechargeTimer);
		}

		internal float CritMultiplier()
		{
			return GetCritBonus2();
		}

		internal int SkillCap()
		{
			return Charges;
		}

		internal int ProjectileCount()
		{
			return 1 + CountTrait(ItemTrait.Multishot);
		}

		/// <summary>
		/// Three pierces per Piercing trait: two traits give 6.
		/// </summary>
		private int PierceCount()
		{
			return 3 * CountTrait(ItemTrait.Piercing);
		}

		private bool IsLifestealActive()
		{
			return !IsDead() && CountTrait(ItemTrait.Lifesteal) > 0;
		}

		public bool HasAnyAura()
		{
			return CountTrait(ItemTrait.FireAura) + CountTrait(ItemTrait.FrostAura) + CountTrait(ItemTrait.ShockAura) + CountTrait(ItemTrait.HolyAura) > 0;
		}

		/// <summary>
		/// Ranged classes can always use skills; melee classes need at least one aura trait.
		/// </summary>
		public bool CanUseSkill()
		{
			return !IsMeleeClass() || HasAnyAura();
		}

		/// <summary>
		/// Checks are ordered so the first active timer wins: a daze gives 2 even when a blast or
		/// dash is also running.
		/// </summary>
		private float GetRangeScale()
		{
			if (DazeTimer > 0f)
			{
				return 2f;
			}
			if (BlastTimer > 0f)
			{
				return 1.6f;
			}
			if (DashTimer > 0f)
			{
				return 1.45f;
			}
			return 1f;
		}

		internal float RangeScale()
		{
			return GetRangeScale();
		}

		internal float DeathFadeAlpha()
		{
			if (!IsDead())
			{
				return 1f;
			}
			// Fades linearly over 1.6 seconds after death: a FadeTime of 0.8 gives 0.5, and 1.6 or
			// more gives 0.
			return MathHelper.Clamp(1f - FadeTime / 1.6f, 0f, 1f);
		}

		internal float KnockbackOffset()
		{
			if (!(LiftTimer > 0f))
			{
				return 0f;
			}
			// Progress runs from 0 to 1 as LiftTimer counts down, and the sine makes an arc: at
			// half the dash duration the offset peaks at 190, at start and end it is 0.
			float progress = 1f - MathHelper.Clamp(LiftTimer / DashDuration, 0f, 1f);
			return (float)Math.Sin(progress * Math.PI) * 190f;
		}

		internal bool IsKnockedBack()
		{
			return LiftTimer > 0f;
		}

		private static bool GetAbilityMultiplier(GameContext context)
		{
			// True only when a context is given and its myh value differs from all four localized
			// values.
			return context != null
				&& context.myh != Localization.LocalizedText.ee()
				&& context.myh != Localization.LocalizedText.eV()
				&& context.myh != Localization.LocalizedText.fe()
				&& context.myh != Localization.LocalizedText.Hs();
		}

		internal bool TryFireInferno(Vector2 origin, Color color)
		{
			// Needs the Archer class, a positive BonusAccumulator, a running DrainTimer and a
			// living hero.
			if (Class() != HeroClass.Archer || BonusAccumulator <= 0L || DrainTimer <= 0f || IsDead())
			{
				return false;
			}
			Creature nearest = null;
			float nearestDistance = 3000f;
			// Finds the nearest living valid enemy closer than 3000 units; with none, the bolt
			// goes straight along (0, -1).
			foreach (Creature enemy in GetUnitsById().Values)
			{
				if (enemy.HasHealth() && IsValidTarget(enemy))
				{
					float distance = Vector2.Distance(origin, GetAnchorPosition(enemy));
					if (distance < nearestDistance)
					{
						nearestDistance = distance;
						nearest = enemy;
					}
				}
			}
			Vector2 direction = nearest != null ? GetAnchorPosition(nearest) - origin : new Vector2(0f, -1f);
			// An enemy exactly at the origin would give a zero vector, which cannot be normalized,
			// so the bolt falls back to the +X direction.
			if (direction == Vector2.Zero)
			{
				direction = new Vector2(1f, 0f);
			}
			direction.Normalize();
			// Double the current damage output, at least 1, fired at scale 1.2 with range 2200.
			QueueBolt(origin, direction, Math.Max(1L, GetDamageOutput() * 2L), 1.2f, 2200f);
			ParticleSystem particles = MainGame.Instance().Particles();
			particles?.SpawnGlowingExplosionParticles(origin, 6, new Color(255, 170, 60), 0.7f);
			particles?.SpawnShockwaveRing(origin, 120f, new Color(255, 200, 90), 0.25f, 4f);
			return true;
		}

		internal bool TryFireFrostBolt(Vector2 origin, Color color)
		{
			// Gated only on a running aura timer and a living hero, not on class.
			if (auraTimer <= 0f || IsDead())
			{
				return false;
			}
			Creature nearest = null;
			float nearestDistance = 3000f;
			foreach (Creature enemy in GetUnitsById().Values)
			{
				if (enemy.HasHealth() && IsValidTarget(enemy))
				{
					float distance = Vector2.Distance(origin, GetAnchorPosition(enemy));
					if (distance < nearestDistance)
					{
						nearestDistance = distance;
						nearest = enemy;
					}
				}
			}
			Vector2 direction = nearest != null ? GetAnchorPosition(nearest) - origin : new Vector2(0f, -1f);
			if (direction == Vector2.Zero)
			{
				direction = new Vector2(1f, 0f);
			}
			direction.Normalize();
			// Same targeting as TryFireInferno but with scale 1.3.
			QueueBolt(origin, direction, Math.Max(1L, GetDamageOutput() * 2L), 1.3f, 2200f);
			ParticleSystem particles = MainGame.Instance().Particles();
			particles?.SpawnGlowingExplosionParticles(origin, 8, color, 0.8f);
			particles?.SpawnShockwaveRing(origin, RingRadius, new Color(160, 255, 220), 0.3f, 4f);
			return true;
		}

		private void QueueBolt(Vector2 origin, Vector2 direction, long damage, float scale = 1f, float range = 1400f)
		{
			// Repeats the zero-direction guard so callers that pass a raw vector still get a unit
			// direction.
			if (direction == Vector2.Zero)
			{
				direction = new Vector2(1f, 0f);
			}
			direction.Normalize();
			// jyz, a, jyy and b are copied out later by FillSnapshots as size, velocity, position
			// and drag; ricochets start at 1 plus one per Ricochet trait, and damage is clamped to
			// at least 1.
			Projectiles.Add(new ProjectileSettings
			{
				jyy = origin,
				a = direction,
				jyz = 3000f,
				jza = range,
				jzb = Math.Max(1L, damage),
				jzc = 1 + CountTrait(ItemTrait.Ricochet),
				jzk = PierceCount(),
				b = scale
			});
		}

		private void ApplyBarrier(float priority, float duration)
		{
			// While a barrier is running, a request with lower priority is ignored; equal or
			// higher priority replaces it, and the duration is only ever extended, never
			// shortened.
			if (WarmupTimer > 0f && barrierPriority > priority)
			{
				return;
			}
			barrierPriority = priority;
			WarmupTimer = Math.Max(WarmupTimer, duration);
		}

		public bool HasActiveEffect()
		{
			return RingTimer > 0f || PullTimer > 0f || ArcaneTimer > 0f || AttackCooldown > 0f || CurseTimer2 > 0f;
		}

		public long GetTotalDamage()
		{
			// The glow bonus is the full gold total when the BitTwoFiftySix flag is set and half
			// of it otherwise.
			long glowBonus = IsGlowing ? (HasHeroFlag(PixelFlags.BitTwoFiftySix) ? GetGoldTotal() : GetGoldTotal() / 2L) : 0L;
			long stackBonus = StackResetTimer > 0f ? StackCount : 0L;
			long focusBonus = hasFocusRing ? (long)(GetGoldTotal() * 0.4f * CountTrait(ItemTrait.FocusRing)) : 0L;
			// Each mark adds one percent of gold scaled by the Fortune multiplier, at least 1:
			// gold 1000, Fortune 1.5 and two marks add 30.
			return GetGoldTotal()
				+ MarkCount * Math.Max(1L, (long)(GetGoldTotal() * 0.01 * GetAbilityMultiplier(Skill.Fortune)))
				+ GetSecondWindAmount()
				+ glowBonus
				+ stackBonus
				+ focusBonus;
		}

		internal void TriggerNova()
		{
			// IsEmpowered is set on the first trigger, so the nova fires at most once while that
			// flag stays set.
			if (IsEmpowered || IsDead() || CountTrait(ItemTrait.DeathNova) == 0)
			{
				return;
			}
			IsEmpowered = true;
			ParticleSystem particles = MainGame.Instance().Particles();
			Color color = new Color(255, 90, 50);
			particles?.SpawnNovaPulse(Position, 700f, color, 36, 460f, 24, 1.1f);
			particles?.SpawnShockwaveRing(Position, 500f, color, GlowAlpha, 14f);
			particles?.SpawnDivinePillar(Position, 24, Color.White, color, 520f, BaseSpeed);
			MainGame.Instance().Camera?.A(5f, 0.3f);
			FloatingText.A($"{Localization.LocalizedText.XU()}{GetLevel()}", Localization.LocalizedText.Xu(), Position + new Vector2(0f, -200f), color, false, false, null, false, false, 1.5f, false, 0f);
		}

		internal bool IsMarked()
		{
			return ChainTimer > 0f;
		}

		internal bool IsTargetMarked(Creature target)
		{
			return ChainTimer > 0f && target != null && ChainTargets.Contains(target);
		}

		/// <summary>
		/// Dereferences source, so it must not be null; it returns quietly when there are no
		/// enemies or the spawn fails.
		/// </summary>
		private void TriggerImplosion(Creature source)
		{
			MainGame game = MainGame.Instance();
			if (game?.Enemies == null)
			{
				return;
			}
			Vector2 position = source.Position;
			// The minion gets 35 percent of the source's max health and attack, each at least 1,
			// and a move speed of at least 100.
			long health = Math.Max(1L, (long)(source.MaxHealth * 0.35));
			long attack = Math.Max(1L, (long)(source.Attack * 0.35));
			Creature minion = game.Enemies.A(position, health, Math.Max(100, source.MoveSpeed), attack, 190);
			if (minion == null)
			{
				return;
			}
			// Queued so the spawned minion can be tracked after this call.
			ImplodeQueue.Add(minion);
			ParticleSystem particles = game.Particles();
			Color glow = new Color(130, 255, 150);
			Color shadow = new Color(90, 60, 140);
			particles?.SpawnImplosion(position, 220f, 14, glow);
			particles?.SpawnDivinePillar(position, 20, glow, shadow, 420f, 40f);
			particles?.SpawnGlowingUpwardParticles(position, 10, glow, 1.4f);
			particles?.SpawnShockwaveRing(position, 200f, shadow, 0.4f, 8f);
			FloatingText.A($"{Localization.LocalizedText.XV()}{minion.Id()}", Localization.LocalizedText.Xv(), position + new Vector2(0f, -120f), glow, false, false, null, false, false, 1.2f, false, 0f);
		}

		internal void ChainTracers(Creature target, long damage)
		{
			// Splash is 35 percent of the hit, at least 1: 100 damage gives 35, 2 damage gives 1.
			long splashDamage = Math.Max(1L, (long)(damage * 0.35));
			Color color = new Color(200, 40, 70);
			Vector2 from = GetAnchorPosition(target);
			ParticleSystem particles = MainGame.Instance().Particles();
			foreach (Creature other in ChainTargets)
			{
				// The struck target is skipped by reference, so it is not hit twice by its own
				// splash.
				if (other != null && other.HasHealth() && !ReferenceEquals(other, target))
				{
					Vector2 to = GetAnchorPosition(other);
					particles?.SpawnTracerLine(from, to, color, 14);
					other.TakeDamage(splashDamage, ElementType.None, null, false, color, 0.85f, false, null, false);
				}
			}
		}

		public bool IsMeleeClass()
		{
			// Every class other than Archer and Holy counts as melee.
			return Class() != HeroClass.Archer && Class() != HeroClass.Holy;
		}

		public bool CanAutoAttack()
		{
			// Melee classes need a fork or an aura to auto-attack; ranged classes always can.
			return !IsMeleeClass() || ForkCount > 0 || HasAnyAura();
		}

		private float GetAttackRange2()
		{
			if (Class() == HeroClass.Archer)
			{
				return ScaledCooldown(450f);
			}
			if (Class() == HeroClass.Holy)
			{
				return ScaledCooldown(250f);
			}
			if (!IsMeleeClass())
			{
				return MoveSpeed();
			}
			// Melee with no fork and no aura uses 1.2 times move speed; with either, the range is
			// raised to at least 900.
			if (ForkCount <= 0 && !HasAnyAura())
			{
				return GetTotalMoveSpeed() * 1.2f;
			}
			return Math.Max(GetTotalMoveSpeed() * 1.2f, 900f);
		}

		public bool IsDead()
		{
			return isDead;
		}

		private void SetDead(bool value)
		{
			isDead = value;
		}

		public bool IsInvisible()
		{
			return isInvisible;
		}

		private void SetInvisible(bool value)
		{
			isInvisible = value;
		}

		public bool IsStunned2()
		{
			return isStunned;
		}

		private void SetStunned(bool value)
		{
			isStunned = value;
		}

		public int GetResourceCount()
		{
			return AttackController.Direction();
		}

		internal Vector2 FacingDirection()
		{
			return facingDirection;
		}

		private void SetFacingDirection(Vector2 value)
		{
			facingDirection = value;
		}

		public bool HasResourceFull()
		{
			return AttackController.IsPlaying();
		}

		internal float GetResourceRate()
		{
			return AttackController.Progress();
		}

		internal Vector2 GetResourcePosition()
		{
			return AttackController.Position();
		}

		internal void FillSnapshots(List<ParticleInstance> snapshots, int maxCount)
		{
			// Stops once snapshots holds maxCount entries, counting any entries it already had,
			// and skips null projectiles.
			for (int i = 0; i < Projectiles.Count && snapshots.Count < maxCount; i++)
			{
				ProjectileSettings projectile = Projectiles[i];
				if (projectile == null)
				{
					continue;
				}
				// Age is jza minus B, floored at 0.
				snapshots.Add(new ParticleInstance
				{
					Index = projectile.A,
					Position = projectile.jyy,
					Velocity = projectile.a,
					Size = projectile.jyz,
					Drag = projectile.b,
					Lifetime = projectile.D,
					Age = Math.Max(0f, projectile.jza - projectile.B),
					Visible = projectile.jze,
					Collides = projectile.jzm,
					Overlay = projectile.jzh
				});
			}
		}
	}
}
