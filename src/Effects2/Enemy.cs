/*
 * Holds the per-enemy state of a partial Enemy class and the logic that works on it: movement,
 * health, item traits and a timed special-ability cycle. SetMoveTarget either snaps to a
 * destination or stores it, and Glide then eases toward the stored point each frame. Health
 * changes go through set_Health, which banks damage while the enemy is frozen or rooted instead of
 * applying it. ApplyItems counts trigger traits into a byte table that CountTrait and TraitBonus
 * read later. RollAbility picks one of nine ability slots; UpdateAbilities then runs each frame,
 * cycling through cooldown, a timed wind-up, a one-shot resolution and, for one slot, a rotating
 * bolt channel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using App.Rendering;
using EvvaBex;
using Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;
using Menus;

namespace Effects2;

public partial class Enemy
{
	private Creature currentTarget;

	internal bool followingTarget;

	public Vector2 Position;

	/// <summary>
	/// Destination that Glide eases toward; null means no glide is pending.
	/// </summary>
	private Vector2? moveTarget;

	public bool IsRooted;

	/// <summary>
	/// Damage held back while IsRooted is set, capped so repeated additions cannot overflow.
	/// </summary>
	public long BankedDamage;

	public bool IsFrozen2;

	/// <summary>
	/// Damage held back while IsFrozen2 is set, capped the same way as BankedDamage.
	/// </summary>
	public long FrozenBacklog;

	public int Resistance;

	public int BonusScore;

	public int Rank;

	public bool IsAirborne;

	public bool IsVisible;

	public float Scale;

	private Texture2D sprite;

	private const float SpriteScale = 1.1f;

	private int pathIndex;

	private float attackCooldown;

	private static Texture2D sharedSprite;

	private const float MaxRange = 500f;

	private const float ContactRadius = 70f;

	private bool HasGoal;

	private Vector2 GoalPosition;

	private bool GoalIsEntity;

	private int GoalId;

	private global::Core.Hero GoalTarget;

	private float RepathTimer;

	private float FreezeTimer;

	private const float MaxChaseDistance = 800f;

	private bool IsChasing;

	private Enemy Target;

	private float RetargetTimer;

	internal bool isAmplified;

	internal bool isDoubled;

	internal int Stacks;

	private Vector2 FallbackGoal;

	/// <summary>
	/// Knockback time left; get_IsKnockedBack reports true while this is above zero.
	/// </summary>
	private float Cooldown;

	/// <summary>
	/// Per-trait counts indexed by the trait's enum value, created on first trigger trait in
	/// ApplyItems and saturating at 255 per entry.
	/// </summary>
	private byte[] runeData;

	private Stats2 rune;

	internal HashSet<long> ChainedIds;

	/// <summary>
	/// Selected special ability; Slot0 makes UpdateAbilities do nothing.
	/// </summary>
	public SlotIndex Ability;

	/// <summary>
	/// Seconds until the next ability attempt; counts down only while no wind-up or channel is
	/// running.
	/// </summary>
	private float abilityCooldown;

	/// <summary>
	/// Seconds left in the Slot5 frost channel; while above zero it takes priority over wind-ups
	/// and cooldown.
	/// </summary>
	private float channelTimer;

	/// <summary>
	/// Time accumulated toward the next channel volley, consumed in 0.06 s steps.
	/// </summary>
	private float channelTick;

	private float channelAngle;

	/// <summary>
	/// Seconds left in the current wind-up; resolution happens on the frame it reaches zero.
	/// </summary>
	private float castTimer;

	/// <summary>
	/// Counts down to the next wind-up particle burst, reset to 0.18 s after each burst.
	/// </summary>
	private float castTick;

	/// <summary>
	/// Player position captured when a Slot1 wind-up starts; the strike lands there even if the
	/// player moves away.
	/// </summary>
	private Vector2 castTarget;

	public bool FollowsCursor;

	internal Building Source;

	private float IdleTimer;

	private const float DashRate = 5f;

	private float dashTimer;

	private const float FadeRate = 5f;

	private FrameAnimation Sprite;

	private AnimatedSprite AnimatedSprite;

	private Vector2 lastPosition;

	private bool hasLastPosition;

	private Point lastCell;

	internal bool isAirborne;

	private Vector2 anchorPosition;

	private const float ShieldRadius = 20f;

	private bool hasStatusEffect;

	private bool isBurning;

	private float burnTick;

	private float burnRemaining;

	private long burnDamage;

	private bool hasBonusVsArmor;

	private float burnTimer;

	private float poisonRemaining;

	private long pendingLoot;

	private bool isHexed;

	private float rotation;

	private float shockAmount;

	private float pulseTimer;

	private bool isChilled;

	private float chillTick;

	private float chillRemaining;

	private float ResistancePercent;

	private float ResistanceTimer;

	internal float damageMultiplier;

	internal float empowerTimer;

	internal float dashTime;

	internal byte sizeTier;

	private bool isArmorBroken;

	private float armorBreakAmount;

	private const float RegenInterval = 0.05f;

	private const float RegenAmount = 8f;

	internal EvvaBex.ElementType ActiveElement;

	private bool isCharged;

	private int burnStacks;

	private int bonusPoints;

	private int chillStacks;

	private bool isBlessed;

	private bool isMarkedForDeath;

	private float hitPoints;

	private float maxHitPoints;

	private long experience;

	private float damageBonus;

	private int killStreak;

	private float auraTimer;

	private const float FocusRate = 0.5f;

	internal int Id;

	private string displayName;

	private string damageLabel;

	private string iconKey;

	private string cooldownLabel;

	private string popupText;

	private string bloodLabel;

	private string category;

	private const int MaxStacks = 10;

	private float RepathDelay;

	private bool isAwake;

	private float decay;

	private const float ShockRadius = 3f;

	private int chargeHits;

	private int chargeStacks;

	private float chargeTimer;

	private HashSet<int> trackedIds;

	private const float EchoInterval = 5f;

	private const int MaxEchoes = 100;

	public bool IsDirty;

	private SpecialType Special;

	private float blinkCooldown;

	private const float VisionRange = 2000f;

	private const float AttackRange = 6f;

	private float attackTimer;

	private float burnTimer2;

	private const float SpawnRadius = 3.5f;

	private const float ChaseSpeedFactor = 0.45f;

	private const float TurnSpeed = 3.2f;

	private const float FleeThreshold = 0.65f;

	private const float ArcDegrees = 180f;

	private const float ArcThreshold = 0.5f;

	private string displayName2;

	private float castTimer2;

	private const float PulseRange = 300f;

	public string Label;

	public Building MarkedTarget;

	private string loadedStyleName;

	private MinionDefinition profile;

	public Vector2? ManualMoveTarget;

	private int CastCounter;

	private float DamageReductionPercent;

	private float DamageReductionTimer;

	private float DamageBonusPercent;

	private float DamageBonusTimer;

	private float SpeedBonusPercent;

	private float SpeedBonusTimer;

	private float SlowPercent;

	private float SlowTimer;

	private int StunDuration;

	public long Shield;

	private LoreKey elementStatus;

	private long lastHitTick;

	private EvvaBex.ElementType primaryElement;

	private EvvaBex.ElementType secondaryElement;

	public float Weight;

	private int attackPower;

	private int baseRange;

	private int baseHeight;

	private float critChance;

	private bool isEnraged;

	private long cooldownTicks;

	private bool isInvulnerable;

	private float decayRate;

	private float jumpHeight;

	private const float MaxSightRange = 700f;

	private float elapsedTime;

	private const float FollowRange = 300f;

	private const float ProjectileSpeed = 60f;

	private const float HitboxPadding = 0.1f;

	private long baseGold;

	private int baseExperience;

	private long baseAttackPower;

	private bool baseStatsCaptured;

	private Menus.BossController bossData;

	private EvvaBex.Bosses.BossType bossType;

	private float hitFlashTimer;

	private const float PhaseSpeed = 0.4f;

	private float TintBlend;

	private const float EnrageThreshold = 0.35f;

	private float LastPulseRange;

	private const float SummonThreshold = 0.9f;

	private float Bonus;

	private float BonusTimer;

	private int BoostAmount;

	private float BoostTime;

	private bool isFrozen;

	private const float VulnerableFraction = 0.5f;

	private const float DamageTakenScale = 0.2f;

	private const int MaxMinions = 300;

	private float detonateTimer;

	private float beamWidth;

	private float beamAngle;

	private long bossHealth;

	private const int MinionCap = 50;

	private const int ChargeCap = 100;

	private float beamTimer;

	private static Effect glowEffect;

	private static EffectParameter TimeParam;

	private static EffectParameter ScaleParam;

	private static EffectParameter OffsetParam;

	private static EffectParameter FlashParam;

	private static EffectParameter ColorParam;

	private static EffectParameter offsetParam;

	private static EffectPass ShaderPass;

	private bool emitsEmbers;

	public const float GlowRadius = 4f;

	public const int MaxEnergy = 100;

	public const int MaxLives = 8;

	public const int MaxShield = 200;

	private Vector2 lastPosition2;

	private float dashRange;

	private const float FrameStep = 0.022222223f;

	private bool isBoosted;

	public float ImmobileTime;

	public float Acceleration;

	public const float JumpScale = 2.5f;

	private bool isSlowed;

	private bool empowered;

	private int FervorStacks;

	private const float ClimbSpeed = 0.05f;

	private const float MinScale = 1f;

	private bool isCollidable;

	public bool IsVisibleToEnemies;

	private static bool isDebugMode;

	private float DashTimer;

	private float DashDuration;

	private float DashArcHeight;

	private float LeapCooldown;

	private Vector2 DashStart;

	private Vector2 DashEnd;

	internal bool HitWall;

	private const float FadeStep = 0.05f;

	private const float MaxFadeDistance = 400f;

	private string soundEffect;

	private string musicTrack;

	private string animationName;

	private Vector2 spawnOffset;

	private Vector2 percentSize;

	private Vector2 countSize;

	private string dialogueKey;

	private Vector2 healthTextSize;

	private string idleAnimation;

	private string deathAnimation;

	private Vector2 levelTextSize;

	private Vector2 patrolEnd;

	private bool hasDetonated;

	internal double drainRate;

	internal float drainAmount;

	internal Caster hostTarget;

	private const int MaxChains = 3;

	internal const float ChainRange = 220f;

	private bool isBoss;

	public long ArmorPiercing;

	public double ChainSpread;

	public void SetMoveTarget(Vector2 target)
	{
		// 160000 is 400 squared, so a destination more than 400 units away is teleported to and
		// clears any pending glide; for example, a jump from (0,0) to (500,0) snaps, while (300,0)
		// glides.
		if (Vector2.DistanceSquared(Position, target) > 160000f)
		{
			Position = target;
			moveTarget = null;
		}
		else
		{
			moveTarget = target;
		}
	}

	public void Glide(float elapsed)
	{
		if (moveTarget.HasValue && elapsed > 0f)
		{
			// Frame-rate independent easing: at 60 fps (elapsed 1/60) amount is 0.25, and at 30
			// fps (1/30) it is 1 - 0.5625 = 0.4375, the same ground as two 60 fps steps. A zero or
			// negative elapsed leaves Position unchanged.
			float amount = 1f - MathF.Pow(0.75f, elapsed * 60f);
			Position = Vector2.Lerp(Position, moveTarget.Value, amount);
		}
	}

	public long get_Health() => Health;

	public void set_Health(long value)
	{
		// While frozen any drop is banked, even to zero; while rooted only drops to a nonzero
		// value are banked. In both states raises are ignored, so heals do not land either.
		if (IsFrozen2)
		{
			if (value < Health)
			{
				// The inner cap limits one addition and the outer cap limits the running total;
				// both are far below long.MaxValue, so the sum cannot wrap.
				FrozenBacklog = Math.Min(2305843009213693951L, FrozenBacklog + Math.Min(1152921504606846975L, Health - value));
			}
		}
		else if (IsRooted)
		{
			if (value < Health && value != 0L)
			{
				BankedDamage = Math.Min(2305843009213693951L, BankedDamage + Math.Min(1152921504606846975L, Health - value));
			}
		}
		else
		{
			Health = value;
		}
	}

	public void SetMaxHealth(long health, long maxHealth)
	{
		// Writes Health directly, bypassing set_Health's frozen and rooted handling. Inputs of (0,
		// 0) give MaxHealth 1 and Health 1, so the result always starts alive.
		MaxHealth = Math.Max(1L, maxHealth);
		Health = Math.Clamp(health, 1L, MaxHealth);
	}

	public int Level => width;

	public int Charges => height;

	public bool IsAlive() => this.get_Health() > 0;

	public bool IsDisabled => isBurning;

	public void Nudge(Vector2 offset)
	{
		// Blocked while frozen or rooted; otherwise an enemy with a negative Lane always moves,
		// and one with a lane moves only while the session has an active layout.
		if (!IsFrozen2 && !IsRooted && (Lane < 0 || GameSession.GetInstance().HasActiveLayout()))
		{
			Position += offset;
		}
	}

	/// <summary>
	/// Adds at least one stack even for zero or negative amounts and caps at 10; for example,
	/// Stacks 9 with amount 0 gives 10.
	/// </summary>
	public void AddStacks(int amount) => Stacks = Math.Min(10, Stacks + Math.Max(1, amount));

	internal bool get_IsKnockedBack() => Cooldown > 0f;

	public void ApplyKnockback(Vector2 direction, float duration)
	{
		// Only enemies with a negative Lane can be knocked back. Taking the maximum means a short
		// knockback never cuts a longer one short, and it also extends FreezeTimer by the same
		// rule.
		if (Lane < 0)
		{
			FallbackGoal = direction;
			Cooldown = Math.Max(Cooldown, duration);
			FreezeTimer = Math.Max(FreezeTimer, duration);
		}
	}

	internal long GetChainScore()
	{
		// 2^33 is larger than the int range of Id, so the score is positive for any Id
		// and cannot overflow.
		return 8589934592L + this.Id;
	}

	internal int CountTrait(EvvaBex.ItemTrait trait)
	{
		// The trait's enum value is used directly as an index, so it must stay below the 114-entry
		// table size; with no trigger traits recorded every count is 0.
		if (runeData != null)
		{
			return runeData[(int)trait];
		}
		return 0;
	}

	/// <summary>
	/// Lazily created so callers always get an instance, even for enemies without trigger traits.
	/// </summary>
	internal Stats2 TraitState => rune ?? (rune = new Stats2());

	public void ApplyItems(List<global::Items.ItemDefinition> items)
	{
		// A null list leaves the enemy untouched; null entries inside the list count as
		// ItemTrait.None.
		if (items == null)
		{
			return;
		}
		int glassCannonCount = 0;
		for (int i = 0; i < items.Count; i++)
		{
			EvvaBex.ItemTrait itemTrait = items[i]?.Traits ?? EvvaBex.ItemTrait.None;
			if (itemTrait == EvvaBex.ItemTrait.GlassCannon)
			{
				glassCannonCount++;
			}
			else if (TraitUtility.IsTriggerTrait(itemTrait))
			{
				if (runeData == null)
				{
					runeData = new byte[114];
				}
				// Counts saturate at 255 so a byte never wraps back to zero.
				if (runeData[(int)itemTrait] < 255)
				{
					runeData[(int)itemTrait]++;
				}
			}
		}
		// Ensures rune exists whenever runeData does, so TraitBonus can pass it on.
		if (runeData != null && rune == null)
		{
			rune = new Stats2();
		}
		if (glassCannonCount <= 0)
		{
			return;
		}
		// Each GlassCannon adds about 40% damage and removes about 30% max health, with health
		// floored at 10% of its prior value: two copies give ×1.8 damage and ×0.4 health, four
		// give ×2.6 damage and ×0.1 health. Repeated calls compound on already scaled values.
		BaseDamage = Math.Max(1L, (long)((double)BaseDamage * (1.0 + 0.4000000059604645 * (double)glassCannonCount)));
		MaxHealth = Math.Max(1L, (long)((double)MaxHealth * Math.Max(0.1, 1.0 - 0.30000001192092896 * (double)glassCannonCount)));
		// Goes through set_Health, so while the enemy is frozen or rooted the lowered health is
		// banked instead of applied.
		this.set_Health(Math.Min(this.get_Health(), MaxHealth));
	}

	private float TraitBonus
	{
		get
		{
			if (runeData != null)
			{
				// A MaxHealth of 0 is treated as full health (ratio 1.0) to avoid dividing by
				// zero.
				double healthRatio = ((MaxHealth > 0) ? ((double)this.get_Health() / (double)MaxHealth) : 1.0);
				return TraitUtility.ComputeBonus(rune, this.CountTrait(EvvaBex.ItemTrait.Momentum), this.CountTrait(EvvaBex.ItemTrait.LastStand), healthRatio);
			}
			return 0f;
		}
	}

	public bool IsImpaired => isBurning || hasBonusVsArmor || this.get_IsImpeded() || isHexed;

	public void ExtendEvade(float duration)
	{
		if (Lane < 0)
		{
			FreezeTimer = Math.Max(FreezeTimer, duration);
		}
	}

	public static Color GetAbilityColor(SlotIndex ability)
	{
		// Slot1 to Slot3 use fixed colours and Slot4 to Slot9 reuse their bolt kind's colour;
		// Slot0 and any other value fall back to white.
		return ability switch
		{
			SlotIndex.Slot1 => new Color(255, 110, 40),
			SlotIndex.Slot2 => new Color(190, 120, 255),
			SlotIndex.Slot3 => new Color(255, 150, 70),
			SlotIndex.Slot4 => BoltEffects.ColorFor(BoltEffects.BoltKind.Ember),
			SlotIndex.Slot5 => BoltEffects.ColorFor(BoltEffects.BoltKind.Frost),
			SlotIndex.Slot6 => BoltEffects.ColorFor(BoltEffects.BoltKind.Arcane),
			SlotIndex.Slot7 => BoltEffects.ColorFor(BoltEffects.BoltKind.Verdant),
			SlotIndex.Slot8 => BoltEffects.ColorFor(BoltEffects.BoltKind.Rose),
			SlotIndex.Slot9 => BoltEffects.ColorFor(BoltEffects.BoltKind.Gold),
			_ => Color.White,
		};
	}

	public Vector2? CastTarget
	{
		get
		{
			// Only Slot1 exposes a target, and only during its wind-up; at any other time the
			// result is null.
			if (Ability != SlotIndex.Slot1 || !(castTimer > 0f))
			{
				return null;
			}
			return castTarget;
		}
	}

	public void RollAbility(Random random)
	{
		// Picks each of Slot1 to Slot9 with equal chance; Slot0 is never chosen, so a rolled enemy
		// always has an ability.
		Ability = random.Next(9) switch
		{
			0 => SlotIndex.Slot1, 
			1 => SlotIndex.Slot2, 
			2 => SlotIndex.Slot3, 
			3 => SlotIndex.Slot4, 
			4 => SlotIndex.Slot5, 
			5 => SlotIndex.Slot6, 
			6 => SlotIndex.Slot7, 
			7 => SlotIndex.Slot8, 
			_ => SlotIndex.Slot9, 
		};
		// The first attempt comes 2.5 to 5 seconds after the roll.
		abilityCooldown = 2.5f + (float)random.NextDouble() * 2.5f;
	}

	private void UpdateAbilities(GameTime gameTime)
	{
		if (Ability == SlotIndex.Slot0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		// Abilities run only with an active layout, while alive, and for enemies with a negative
		// Lane.
		if (!session.HasActiveLayout() || !this.IsAlive() || Lane >= 0)
		{
			return;
		}
		Caster player = session.player;
		ParticleSystem particleSystem = session.GetParticleSystem();
		float deltaSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
		if (channelTimer > 0f)
		{
			channelTimer -= deltaSeconds;
			channelTick += deltaSeconds;
			// Rotates at 1.8π radians per second, about 0.9 turns per second.
			channelAngle += (float)Math.PI * 1.8f * deltaSeconds;
			Color color = BoltEffects.ColorFor(BoltEffects.BoltKind.Frost);
			// The loop catches up after long frames: a 0.15 s frame fires two volleys and carries
			// 0.03 s forward. A 1.4 s channel yields about 23 volleys.
			while (channelTick >= 0.06f)
			{
				channelTick -= 0.06f;
				for (int i = 0; i < 2; i++)
				{
					// The second bolt's angle is π minus the first, mirroring it across the
					// vertical axis, so the two streams sweep in opposite directions.
					float angle = ((i == 0) ? channelAngle : ((float)(-(double)channelAngle) + (float)Math.PI));
					BoltEffects.FireBolt(Position, new Vector2(MathF.Cos(angle), MathF.Sin(angle)), 420f, BoltEffects.BoltKind.Frost, Math.Max(1L, BaseDamage), 4f, 26f, 0, 0, 0f, 0f);
				}
			}
			particleSystem?.SpawnGlowingParticles(Position, 3, color, 1.2f);
			if (channelTimer <= 0f)
			{
				// The cooldown is set only when the channel ends, because the Slot5 resolution
				// that starts the channel leaves it untouched.
				abilityCooldown = 6.5f + (float)session.random.NextDouble() * 2.5f;
			}
		}
		else
		{
			if (castTimer > 0f)
			{
				castTimer -= deltaSeconds;
				castTick -= deltaSeconds;
				// Starting a wind-up sets castTick to 0, so the first burst plays on the first
				// frame and then every 0.18 s.
				if (castTick <= 0f)
				{
					castTick = 0.18f;
					switch (Ability)
					{
					case SlotIndex.Slot1:
						particleSystem?.SpawnShockwaveRing(castTarget, 300f, new Color(255, 70, 30), 0.35f, 6f);
						particleSystem?.SpawnUpwardParticles(castTarget, 4, new Color(255, 120, 40), 0.8f, 1f);
						break;
					case SlotIndex.Slot2:
						particleSystem?.SpawnShockedStatic(Position);
						particleSystem?.SpawnGlowingParticles(Position, 3, new Color(190, 120, 255), 0.7f);
						break;
					default:
					{
						Color abilityColor = GetAbilityColor(Ability);
						particleSystem?.SpawnImplosion(Position, 300f, 16, abilityColor);
						particleSystem?.SpawnShockwaveRing(Position, 340f, abilityColor, 0.3f, 9f);
						particleSystem?.SpawnGlowingUpwardParticles(Position, 7, abilityColor, 1.3f);
						break;
					}
					}
				}
				// Resolution happens on the same frame the wind-up runs out, and each branch sets
				// the next cooldown, except Slot5, which hands over to the channel.
				if (!(castTimer > 0f))
				{
					switch (Ability)
					{
					case SlotIndex.Slot4:
						if (player != null && !player.IsDead2())
						{
							Vector2 toPlayer = player.Position - Position;
							float length = Math.Max(1f, toPlayer.Length());
							// Travel time scales with distance but never drops below 0.35 s: 1040
							// units gives 1040 / 520 × 0.85 = 1.7 s, while 100 units gives the
							// 0.35 floor.
							float travelTime = Math.Max(0.35f, length / 520f * 0.85f);
							BoltEffects.FireBolt(Position, toPlayer, 520f, BoltEffects.BoltKind.Ember, Math.Max(1L, BaseDamage * 2), 6f, 46f, 2, 0, 0f, travelTime, boosted: true);
							particleSystem?.SpawnGlowingExplosionParticles(Position, 12, GetAbilityColor(Ability), 0.9f);
						}
						abilityCooldown = 7f + (float)session.random.NextDouble() * 3f;
						break;
					case SlotIndex.Slot5:
						channelTimer = 1.4f;
						channelTick = 0f;
						channelAngle = (float)(session.random.NextDouble() * Math.PI * 2.0);
						particleSystem?.SpawnSnowflakeBurst(Position, 260f, GetAbilityColor(Ability), 6);
						break;
					case SlotIndex.Slot6:
						if (player != null && !player.IsDead2())
						{
							Vector2 direction = player.Position - Position;
							// A player standing exactly on the enemy would give a zero direction,
							// so +X is used instead to keep Atan2 meaningful.
							if (direction == Vector2.Zero)
							{
								direction = new Vector2(1f, 0f);
							}
							float baseAngle = MathF.Atan2(direction.Y, direction.X);
							// Three bolts at -35°, 0° and +35° around the line to the player, each
							// at 1.5× BaseDamage.
							for (int j = -1; j <= 1; j++)
							{
								float angle = baseAngle + (float)j * MathHelper.ToRadians(35f);
								BoltEffects.FireBolt(Position, new Vector2(MathF.Cos(angle), MathF.Sin(angle)), 260f, BoltEffects.BoltKind.Arcane, Math.Max(1L, (long)((double)BaseDamage * 1.5)), 6.5f, 42f, 0, 0, 1.7f, 0f, boosted: true);
							}
							particleSystem?.SpawnImplosion(Position, 300f, 24, GetAbilityColor(Ability));
						}
						abilityCooldown = 8f + (float)session.random.NextDouble() * 3f;
						break;
					case SlotIndex.Slot7:
						if (player != null && !player.IsDead2())
						{
							Vector2 direction = player.Position - Position;
							if (direction == Vector2.Zero)
							{
								direction = new Vector2(1f, 0f);
							}
							float baseAngle = MathF.Atan2(direction.Y, direction.X);
							// Five bolts 12° apart cover a 48° fan, each weaker at 0.6× BaseDamage
							// but much faster.
							for (int k = -2; k <= 2; k++)
							{
								float angle = baseAngle + (float)k * MathHelper.ToRadians(12f);
								BoltEffects.FireBolt(Position, new Vector2(MathF.Cos(angle), MathF.Sin(angle)), 720f, BoltEffects.BoltKind.Verdant, Math.Max(1L, (long)((double)BaseDamage * 0.6)), 2.6f, 24f, 0, 0, 0f, 0f);
							}
							particleSystem?.SpawnTracerLine(Position, Position + direction * 0.35f, GetAbilityColor(Ability), 16);
						}
						abilityCooldown = 5f + (float)session.random.NextDouble() * 2f;
						break;
					case SlotIndex.Slot8:
						if (player != null && !player.IsDead2())
						{
							Vector2 direction = player.Position - Position;
							BoltEffects.FireBolt(Position, direction, 380f, BoltEffects.BoltKind.Rose, Math.Max(1L, (long)((double)BaseDamage * 1.5)), 9f, 48f, 0, 3, 0f, 0f, boosted: true);
							particleSystem?.SpawnGlowingSpiralParticles(Position, 16, GetAbilityColor(Ability), 1f);
						}
						abilityCooldown = 7f + (float)session.random.NextDouble() * 3f;
						break;
					case SlotIndex.Slot9:
					{
						float startAngle = (float)(session.random.NextDouble() * Math.PI * 2.0);
						// Sixteen bolts spaced 22.5° apart from a random start angle; unlike the
						// other slots this branch fires whether or not the player is alive.
						for (int l = 0; l < 16; l++)
						{
							float angle = startAngle + ((float)Math.PI * 2f) * (float)l / 16f;
							BoltEffects.FireBolt(Position, new Vector2(MathF.Cos(angle), MathF.Sin(angle)), 480f, BoltEffects.BoltKind.Gold, Math.Max(1L, BaseDamage), 3.2f, 28f, 0, 0, 0f, 0f);
						}
						Color ringColor = GetAbilityColor(Ability);
						particleSystem?.SpawnShockwaveRing(Position, 320f, ringColor, 0.5f, 10f);
						particleSystem?.SpawnShockedStatic(Position);
						session.Camera2?.StartShake(3f, 0.2f);
						abilityCooldown = 6f + (float)session.random.NextDouble() * 2.5f;
						break;
					}
					case SlotIndex.Slot1:
						particleSystem?.SpawnFireNova(castTarget, 300f, 60);
						particleSystem?.SpawnShockwaveRing(castTarget, 300f, new Color(255, 90, 30), 0.6f, 16f);
						particleSystem?.SpawnMeteorShockwave(castTarget, 300f, Color.OrangeRed, new Color(120, 30, 10), 1.1f);
						particleSystem?.SpawnDivinePillar(castTarget, 20, Color.White, Color.OrangeRed, 420f, 40f);
						GameSession.GetInstance().Camera2?.StartShake(4f, 0.25f);
						// Damage lands only if the player is within 300 units of the point
						// captured at wind-up start, so moving away during the 0.9 s wind-up
						// avoids it.
						if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, castTarget) <= 300f)
						{
							player.TakeDamage(Math.Max(1L, BaseDamage * 2), this, null);
						}
						abilityCooldown = 4.5f + (float)session.random.NextDouble() * 2f;
						break;
					case SlotIndex.Slot2:
						if (player != null && !player.IsDead2())
						{
							Color blinkColor = new Color(190, 120, 255);
							Vector2 origin = Position;
							Vector2 away = Position - player.Position;
							if (away == Vector2.Zero)
							{
								away = new Vector2(1f, 0f);
							}
							away.Normalize();
							// Teleports to 150 units from the player on the side the enemy was
							// already on, keeping its bearing but closing or opening the gap.
							Position = player.Position + away * 150f;
							particleSystem?.SpawnImplosion(origin, 200f, 22, blinkColor);
							particleSystem?.SpawnTracerLine(origin, Position, blinkColor, 24);
							particleSystem?.SpawnGlowingExplosionParticles(Position, 12, blinkColor, 1f);
							particleSystem?.SpawnShockwaveRing(Position, 250f, blinkColor, 0.5f, 10f);
						}
						abilityCooldown = 5f + (float)session.random.NextDouble() * 2.5f;
						break;
					case SlotIndex.Slot3:
					{
						Color healColor = new Color(255, 140, 60);
						particleSystem?.SpawnShockwaveRing(Position, 500f, healColor, 0.8f, 14f);
						particleSystem?.SpawnNovaPulse(Position, 500f, healColor, 50, 440f, 24, 1f);
						particleSystem?.SpawnGlowingUpwardParticles(Position, 10, healColor, 1.2f);
						int healedCount = 0;
						foreach (Enemy ally in session.ActiveLevel.GetEnemies().Values)
						{
							// Heals every living enemy in the same lane within 500 units by a
							// tenth of its max health, at least 1 and capped at max. Because it
							// goes through set_Health, frozen or rooted allies gain nothing.
							if (ally.IsAlive() && ally.Lane == Lane && !(Vector2.Distance(Position, ally.Position) > 500f))
							{
								ally.set_Health(Math.Min(ally.MaxHealth, ally.get_Health() + Math.Max(1L, ally.MaxHealth / 10)));
								// Particles are limited to the first eight healed allies, while
								// the heal itself has no limit.
								if (healedCount++ < 8)
								{
									particleSystem?.SpawnUpwardParticles(ally.Position, 4, healColor, 0.7f, 1f);
								}
							}
						}
						abilityCooldown = 6f + (float)session.random.NextDouble() * 2.5f;
						break;
					}
					}
				}
				// Returning here keeps abilityCooldown from counting down while a wind-up is in
				// progress.
				return;
			}
			abilityCooldown -= deltaSeconds;
			if (abilityCooldown > 0f)
			{
				return;
			}
			if (player == null || player.IsDead2())
			{
				// With no living player, the next attempt is retried after 2 seconds instead of
				// starting a wind-up.
				abilityCooldown = 2f;
				return;
			}
			float distance = Vector2.Distance(Position, player.Position);
			switch (Ability)
			{
			// Each slot checks its own range and, when out of range, retries after 1 second
			// without starting a wind-up; Slot3 has no range check.
			case SlotIndex.Slot1:
				if (distance > 1400f)
				{
					abilityCooldown = 1f;
				}
				else
				{
					castTarget = player.Position;
					castTimer = 0.9f;
					castTick = 0f;
				}
				break;
			case SlotIndex.Slot2:
				// Slot2 needs the player between 400 and 1800 units away; closer or farther
				// targets defer the blink.
				if (distance < 400f || distance > 1800f)
				{
					abilityCooldown = 1f;
					return;
				}
				castTimer = 0.6f;
				castTick = 0f;
				break;
			case SlotIndex.Slot3:
				castTimer = 0.4f;
				castTick = 0f;
				break;
			case SlotIndex.Slot8:
			case SlotIndex.Slot4:
				if (distance > 2600f)
				{
					abilityCooldown = 1f;
				}
				else
				{
					castTimer = 0.8f;
					castTick = 0f;
				}
				break;
			case SlotIndex.Slot6:
				if (distance > 2600f)
				{
					abilityCooldown = 1f;
					return;
				}
				castTimer = 1f;
				castTick = 0f;
				break;
			case SlotIndex.Slot7:
				if (distance > 1800f)
				{
					abilityCooldown = 1f;
					return;
				}
				castTimer = 0.55f;
				castTick = 0f;
				break;
			case SlotIndex.Slot5:
			case SlotIndex.Slot9:
				if (distance > 1500f)
				{
					abilityCooldown = 1f;
				}
				else
				{
					castTimer = 0.7f;
					castTick = 0f;
				}
				break;
			}
		}
	}

	private long ReduceCost(long amount)
	{
		Caster player = GameSession.GetInstance().player;
		// With the player nearby and stat G unlocked, the reduction is 15% per unit of the stat
		// multiplier: 100 with a multiplier of 1 becomes 85. The result never drops below 1, even
		// when a large multiplier would push it negative.
		if (player != null && !player.IsDead2() && player.IsStatUnlocked(Direction.G) && Vector2.Distance(Position, player.Position) <= 350f)
		{
			return Math.Max(1L, (long)((double)amount * (1.0 - 0.15 * (double)player.GetStatMultiplier(Direction.G))));
		}
		Dictionary<int, HeroActor> actors = GameSession.GetInstance().ActiveDialog?.GetHeroesById();
		if (actors != null)
		{
			foreach (HeroActor actor in actors.Values)
			{
				// 122500 is 350 squared, matching the player range above; the first qualifying
				// hero gives a flat 15% cut, and further heroes add nothing.
				if (actor != null && !actor.IsDead && !actor.ForceHighlight && Vector2.DistanceSquared(Position, actor.Position) <= 122500f && actor.HasMatchingPlacement(Direction.G))
				{
					return Math.Max(1L, (long)((double)amount * 0.85));
				}
			}
		}
		return amount;
	}

	/// <summary>
	/// True only while a goal exists and the enemy is within its BaseRange plus 70 units of it.
	/// </summary>
	private bool IsTethered => HasGoal && Vector2.Distance(Position, GoalPosition) <= BaseRange + 70f;

	public bool get_IsEngaged() => this.IsAlive() && (HasGoal || IsChasing || followingTarget);

	internal AnimatedSprite Controller => AnimatedSprite;

	private bool CanUseController
	{
		get
		{
			// The controller is used only once SpriteCache is initialized and an AnimatedSprite
			// has been assigned.
			if (SpriteCache.IsInitialized)
			{
				return AnimatedSprite != null;
			}
			return false;
		}
	}

	public bool get_IsHexed() => isHexed;

	internal void RefreshState()
	{
		ClearStatuses();
	}

	public bool get_IsImpeded() => isChilled || isArmorBroken;

	public bool IsBlinded => isArmorBroken;

	public float SpeedMultiplier
	{
		get
		{
			// FlameDasher ignores slowing; otherwise armor break stops movement entirely (0) and
			// chill uses chillAmount floored at 0.05. Empower then multiplies by 1.35, so a 0.5
			// chill gives 0.675 while a broken-armor enemy stays at 0.
			float multiplier = ((GetSpecialType() == SpecialType.FlameDasher) ? 1f : (isArmorBroken ? 0f : (isChilled ? Math.Max(0.05f, chillAmount) : 1f)));
			if (!(empowerTimer > 0f))
			{
				return multiplier;
			}
			return multiplier * 1.35f;
		}
	}

	public void set_Id(int value) => Id = value;

	public Dictionary<int, Enemy> GetCompanions() => companionsById;
}
