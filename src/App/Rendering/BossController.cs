/*
 * Runs a boss fight as one static state machine. StartBoss installs an Enemy as CurrentBoss and
 * resets the shared state, UpdateBoss advances everything each frame, and DrawBossEffects,
 * DrawBossHud and ContributeLights render from the same static fields. Each tick first advances
 * the lingering hazards: blast rings, delayed impacts, fire, frost and crystal tiles, lightning
 * strikes, trails and shards. It then moves the boss through its intro, a waiting phase that picks
 * one of six attacks for its kind, and that attack's own update, which ends in FinishAttack.
 * Damage amounts for the player come from ScaledDamage, and hits that depend on the player's state
 * pass through TryHitPlayer.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering;

/// <summary>
/// Being static, it tracks at most one boss at a time, through CurrentBoss, and callers reach it
/// without an instance.
/// </summary>
internal static class BossController
{
	/// <summary>
	/// Chooses the attack pool, the Boost arguments, the colours and the texts for a fight;
	/// PickBossKind maps floor levels to these values.
	/// </summary>
	public enum BossKind
	{
		Standard = 0,
		Ember = 1,
		Glacial = 2,
		Verdant = 3,
		Radiant = 4,
		Ultimate = 5
	}

	/// <summary>
	/// Top-level phase of a fight. The names do not match what UpdateBoss runs for them: Windup
	/// plays the intro, Attack counts down attackCooldown and picks the next attack, Recover runs
	/// the chosen attack until FinishAttack, and Idle does nothing.
	/// </summary>
	private enum ControllerState
	{
		Idle = 0,
		Windup = 1,
		Attack = 2,
		Recover = 3
	}

	/// <summary>
	/// Each value appears in exactly one of the six pools below, six per boss kind. Only the
	/// switches in BeginAttack, UpdateAttack and the drawing code give them meaning, and the names
	/// do not always describe the move: Orbit spins beams, OrbitBurst is a flame dash, Dash grows
	/// vines and Nova is an ambush.
	/// </summary>
	private enum AttackType
	{
		Slam = 0,
		SlamFollowUp = 1,
		Orbit = 2,
		OrbitBurst = 3,
		Barrage = 4,
		Sweep = 5,
		Lance = 6,
		FirePillars = 7,
		Meteor = 8,
		CageTrap = 9,
		Quake = 10,
		BoltSpiral = 11,
		Rupture = 12,
		LightningStrikes = 13,
		Crystal = 14,
		ChainDash = 15,
		Pillars = 16,
		ShadowLeap = 17,
		Nova = 18,
		ToxicDash = 19,
		Spiral = 20,
		ToxicNova = 21,
		Dash = 22,
		VineLeap = 23,
		Comet = 24,
		IceMeteors = 25,
		Frostfall = 26,
		FrostRings = 27,
		Tremor = 28,
		IceSlam = 29,
		Eruption = 30,
		RageCharge = 31,
		Icicles = 32,
		BoltCross = 33,
		Thunder = 34,
		SummonGuards = 35
	}

	/// <summary>
	/// Phases of the move that Ember and Radiant bosses make between attacks, a run to a spot near
	/// the player; see UpdateChase.
	/// </summary>
	private enum ChaseState
	{
		Idle = 0,
		Windup = 1,
		Pursue = 2,
		Recover = 3
	}

	/// <summary>
	/// Phases of the Meteor attack: ramp up, walk to the arena centre while dropping markers, then
	/// ease back down.
	/// </summary>
	private enum MeteorState
	{
		Rise = 0,
		Rain = 1,
		Fade = 2
	}

	/// <summary>
	/// Phases of the Verdant teleport in UpdateTeleport: Active fades the boss out and moves it,
	/// Done fades it back in.
	/// </summary>
	private enum OrbState
	{
		Idle = 0,
		Active = 1,
		Done = 2
	}

	/// <summary>
	/// An expanding ring centred on an impact. It grows at BlastRingSpeed and can hit the player
	/// once as its edge passes.
	/// </summary>
	private struct BlastRing
	{
		public Vector2 Center;

		/// <summary>
		/// Current radius. Attacks start later rings at a negative radius so they trail the first:
		/// -420 at 950 per second emerges about 0.44 s later.
		/// </summary>
		public float radius;

		public float maxRadius;

		/// <summary>
		/// Set once this ring has tried to hit the player, whether or not the hit landed.
		/// </summary>
		public bool hitApplied;

		/// <summary>
		/// Marks rings from the Quake attack. These add fire damage and paint a fire band once they
		/// reach radius 900.
		/// </summary>
		public bool fromPlayer;

		/// <summary>
		/// Frost counterpart of fromPlayer: frost damage plus a slow, and a frost band painted at
		/// radius 900.
		/// </summary>
		public bool icy;
	}

	/// <summary>
	/// A delayed impact. A warning shows while timer counts down, and at zero the impact hits a
	/// player within 300.
	/// </summary>
	private struct PulseMarker
	{
		public Vector2 Position;

		/// <summary>
		/// Seconds until impact; UpdatePulseMarkers starts the falling effect at 0.5 s left.
		/// </summary>
		public float timer;

		public bool warned;

		/// <summary>
		/// Set on markers from the Meteor attack. These impacts leave a fire area and add fire
		/// damage.
		/// </summary>
		public bool delayed;

		/// <summary>
		/// Uses frost colours, leaves a frost area and adds frost damage and a slow.
		/// </summary>
		public bool frost;
	}

	/// <summary>
	/// A burning spot left by dashes; it hurts a player within 170 until its lifetime runs out.
	/// </summary>
	private struct Trail
	{
		public Vector2 Position;

		public float lifetime;

		/// <summary>
		/// Time until this spot may hit again, set to 0.45 s after each hit.
		/// </summary>
		public float delay;
	}

	/// <summary>
	/// A delayed eruption from FirePillars. At zero it marks a fire area instead of hitting the
	/// player directly.
	/// </summary>
	private struct ShockwaveBurst
	{
		public Vector2 Position;

		public float timer;

		/// <summary>
		/// Radius in tiles of the fire area; it also widens the warning ring and the nova effect.
		/// </summary>
		public int count;
	}

	/// <summary>
	/// A delayed lightning strike with a 250 radius; warned records that the glow at 0.25 s left
	/// has been shown.
	/// </summary>
	private struct Bolt
	{
		public Vector2 Position;

		public float timer;

		public bool warned;
	}

	/// <summary>
	/// A straight-flying Verdant projectile. It is removed when its life ends, when it leaves the
	/// arena or when it touches the player.
	/// </summary>
	private struct Shard
	{
		public Vector2 Position;

		public Vector2 Velocity;

		public float lifetime;
	}

	/// <summary>
	/// Six-entry attack pools, one per boss kind; UpdateIdle picks a random index other than
	/// lastAttackIndex.
	/// </summary>
	private static readonly AttackType[] standardAttacks = new AttackType[6]
	{
		AttackType.Slam,
		AttackType.SlamFollowUp,
		AttackType.Orbit,
		AttackType.OrbitBurst,
		AttackType.Barrage,
		AttackType.Sweep
	};

	private static readonly AttackType[] emberAttacks = new AttackType[6]
	{
		AttackType.Lance,
		AttackType.FirePillars,
		AttackType.Meteor,
		AttackType.CageTrap,
		AttackType.Quake,
		AttackType.BoltSpiral
	};

	private static readonly AttackType[] glacialAttacks = new AttackType[6]
	{
		AttackType.Rupture,
		AttackType.LightningStrikes,
		AttackType.Crystal,
		AttackType.ChainDash,
		AttackType.Pillars,
		AttackType.ShadowLeap
	};

	private static readonly AttackType[] verdantAttacks = new AttackType[6]
	{
		AttackType.Nova,
		AttackType.ToxicDash,
		AttackType.Spiral,
		AttackType.ToxicNova,
		AttackType.Dash,
		AttackType.VineLeap
	};

	private static readonly AttackType[] radiantAttacks = new AttackType[6]
	{
		AttackType.Comet,
		AttackType.IceMeteors,
		AttackType.Frostfall,
		AttackType.FrostRings,
		AttackType.Tremor,
		AttackType.IceSlam
	};

	private static readonly AttackType[] ultimateAttacks = new AttackType[6]
	{
		AttackType.Eruption,
		AttackType.RageCharge,
		AttackType.Icicles,
		AttackType.BoltCross,
		AttackType.Thunder,
		AttackType.SummonGuards
	};

	/// <summary>
	/// One shared generator for attack picks, positions and particle jitter.
	/// </summary>
	private static readonly Random random = new Random();

	private static BossKind bossKind;

	/// <summary>
	/// Shown on the HUD and in banners and floating text; StartBoss rebuilds it, with a prefix when
	/// the fight gives no reward.
	/// </summary>
	private static string bossTitle = StringTable.aKh();

	private static string levelLabel = StringTable.t();

	private static int bossLevel;

	private static ControllerState state = ControllerState.Idle;

	/// <summary>
	/// Seconds spent in the current state. Attack updates time all their steps against it, and it
	/// is zeroed on every state change.
	/// </summary>
	private static float stateTimer;

	/// <summary>
	/// Counts down in the Attack state; the next attack starts once it reaches zero.
	/// </summary>
	private static float attackCooldown;

	private static AttackType currentAttack;

	/// <summary>
	/// Index of the previous pick in the pool; -1 before the first pick, so any index is allowed
	/// then.
	/// </summary>
	private static int lastAttackIndex = -1;

	/// <summary>
	/// Set once by EnrageBoss. It shortens cooldowns, adds dashes, summons and lines, and starts
	/// the Ember fire trail, the Radiant frost trail and the Glacial minion stream.
	/// </summary>
	private static bool enraged;

	/// <summary>
	/// Guards HandleBossDefeated so the defeat effects and the reward run once.
	/// </summary>
	private static bool defeatHandled;

	/// <summary>
	/// Last intro cue played, from 0 to 4; see UpdateIntro.
	/// </summary>
	private static int introStep;

	private const float IntroDuration = 3f;

	private const float SlamDuration = 1.55f;

	/// <summary>
	/// Endpoints shared by the Slam, IceSlam and Icicles leaps; leapLanded makes each landing run
	/// once.
	/// </summary>
	private static Vector2 leapStart;

	private static Vector2 leapTarget;

	private static bool leapLanded;

	/// <summary>
	/// Active rings. UpdateBlastRings moves them, GetBlastDamage shades tiles from them and
	/// ContributeLights lights them.
	/// </summary>
	private static readonly List<BlastRing> blastRings = new List<BlastRing>();

	private const float BlastRingSpeed = 950f;

	/// <summary>
	/// A ring hits when the player's distance from its centre is within 130 of the ring's radius.
	/// </summary>
	private const float BlastRingHitWidth = 130f;

	private const float BlastRingBand = 280f;

	private static readonly List<PulseMarker> pulseMarkers = new List<PulseMarker>();

	private const float MarkerRadius = 300f;

	private const float BeamWindup = 0.9f;

	private const float BeamDuration = 4.6f;

	private const int BeamCount = 3;

	private const float BeamWidth = 110f;

	/// <summary>
	/// Rotation of the three Orbit beams; beamSpin turns them at ±0.85 radians per second.
	/// </summary>
	private static float beamAngle;

	private static float beamSpin;

	private static float beamHitCooldown;

	private const float DashWindup = 0.85f;

	private const float DashSpeed = 2700f;

	private static Vector2 dashDirection;

	private static float dashLength;

	private static float dashTravelled;

	private static float dashTrailDistance;

	private static bool dashHit;

	private static bool dashStarted;

	private const float BarrageDuration = 1.5f;

	/// <summary>
	/// Burning spots from dashes. Like the other hazard lists, it is created in the static
	/// constructor and cleared by ResetBossState.
	/// </summary>
	private static readonly List<Trail> trails;

	private static int waveIndex;

	/// <summary>
	/// chaseTimer and chaseTarget are also reused by the Meteor attack. The two never overlap: the
	/// chase runs only in the Attack state, and it blocks attack selection until it ends.
	/// </summary>
	private static ChaseState chaseState = ChaseState.Idle;

	private static float chaseTimer;

	private static float chaseCooldown;

	private static Vector2 chaseTarget;

	private const float ChaseRiseTime = 0.8f;

	private const float ChaseFallTime = 0.8f;

	private const float ChaseHeight = 320f;

	private const float ChaseSpeed = 1050f;

	private const float FireZoneScale = 0.9f;

	/// <summary>
	/// Burning tiles mapped to seconds left; exposed to drawing code through IsTrailMarked and
	/// GetTrailColor.
	/// </summary>
	private static readonly Dictionary<Point, float> fireCells;

	private static float fireDamageTimer;

	private static float fireTrailTimer;

	private const float BreathWindup = 0.9f;

	private const float BreathDuration = 1.7f;

	private const float BreathRange = 2300f;

	private const float BreathHalfAngle = 0.5f;

	private static Vector2 breathDirection;

	private static float breathHitCooldown;

	private static readonly List<ShockwaveBurst> shockwaves;

	private static float breathBoltTimer;

	/// <summary>
	/// Sweep spoke directions, and the reach at which each spoke last raised a pillar.
	/// </summary>
	private static readonly float[] spokeAngles;

	private static readonly float[] spokePillarReach;

	/// <summary>
	/// Enemies summoned by this boss, both minions and guards. Dead entries are pruned each tick,
	/// and the rest are killed on defeat.
	/// </summary>
	private static readonly List<Enemy> minions;

	private static readonly List<Bolt> bolts;

	private static readonly Color CrystalColor;

	private static Vector2 chainDashDirection;

	private static float breathReach;

	/// <summary>
	/// Chord endpoints from PlanLightningLines; only the first lineCount entries are used.
	/// </summary>
	private static readonly Vector2[] lineStarts;

	private static readonly Vector2[] lineEnds;

	/// <summary>
	/// Crystal tiles mapped to seconds left; exposed through IsTileMarked and GetTileColor.
	/// </summary>
	private static readonly Dictionary<Point, float> crystalCells;

	private static OrbState orbState;

	private static MeteorState meteorState;

	private static float meteorDropTimer;

	private static int meteorsLeft;

	private const float CageWindup = 1.05f;

	private const float CageRadius = 280f;

	private static Vector2 cageTarget;

	private const float QuakeWindup = 0.75f;

	private const float QuakeRingRadius = 900f;

	private static bool fireRingsPainted;

	private const float SpiralWindup = 1.1f;

	private const float SpiralDuration = 2.3f;

	private static float spiralTimer;

	private static float spiralAngle;

	private const float SweepWindup = 1.25f;

	private const float SweepSpeed = 1500f;

	private const int SweepSpokes = 5;

	private static Vector2 spokeOrigin;

	private static float spokeReach;

	private static bool spokeHit;

	private const float SummonDuration = 1.5f;

	private const int MaxMinions = 10;

	private static int summonWave;

	private static readonly List<Shard> shards;

	private static Vector2 toxicDashDirection;

	private static float summonTimer;

	private const float StrikeRadius = 250f;

	private const float CrystalDelay = 1f;

	private const float CrystalRadius = 300f;

	private static Vector2 crystalTarget;

	private const float ChainDashWindup = 0.5f;

	private const float ChainDashSpeed = 3000f;

	private static int dashesLeft;

	private static bool chainDashing;

	private static bool chainDashHit;

	private static float chainDashLength;

	private static float chainDashTravelled;

	private static float chainDashWindup;

	private static float chainDashSpark;

	private const float LineWindup = 1.3f;

	private const float LineWidth = 130f;

	private const int MaxLines = 5;

	private static int lineCount;

	private const float ShadowLeapDuration = 1.25f;

	private const float DarknessDuration = 7f;

	private static float darknessTimer;

	private static Vector2 shadowLeapStart;

	private static Vector2 shadowLeapTarget;

	private static bool shadowLeapLanded;

	private const float CrystalCellFade = 0.8f;

	private static float crystalDamageTimer;

	private const float CrystalSlowAmount = 0.4f;

	private const float CrystalSlowTime = 2f;

	private static float fadeTimer;

	private static float teleportCooldown;

	private static Vector2 teleportTarget;

	private const float FadeOutTime = 0.55f;

	private const float FadeInTime = 0.35f;

	private const float AmbushFadeTime = 0.7f;

	private const float AmbushStrikeDelay = 0.55f;

	private const float AmbushRadius = 340f;

	private static int ambushStep;

	private static Vector2 ambushTarget;

	private const float ToxicDashWindup = 0.4f;

	private const float ToxicDashSpeed = 3400f;

	private static int toxicDashesLeft;

	private static bool toxicDashing;

	private static bool toxicDashHit;

	private static float toxicDashLength;

	private static float toxicDashTravelled;

	private static float toxicDashWindup;

	private static float toxicDashSpark;

	private const float ShardSpeed = 950f;

	private const float ShardHitRadius = 100f;

	private static int sporeWave;

	private const float ToxicNovaDuration = 1.3f;

	private static bool toxicNovaDone;

	private const float VineWindup = 1.1f;

	private const float VineSpeed = 2800f;

	private const float VineHitRadius = 260f;

	private const int VineCount = 4;

	private static int vineCount;

	private const float VineLeapDuration = 1f;

	private const float VineLeapRadius = 380f;

	/// <summary>
	/// Per-vine lane ends, growth from 0 to 1, and whether the vine has already tried to hit; sized
	/// four to match VineCount.
	/// </summary>
	private static readonly Vector2[] vineStarts;

	private static readonly Vector2[] vineEnds;

	private static readonly float[] vineProgress;

	private static readonly bool[] vineHit;

	private static Vector2 vineLeapStart;

	private static Vector2 vineLeapTarget;

	private static bool vineLeapLanded;

	private const float IceCageWindup = 1.05f;

	private const float IceCageRadius = 300f;

	private static Vector2 frostCageTarget;

	private const float IceQuakeWindup = 0.75f;

	private const float IceQuakeRadius = 900f;

	private static bool frostRingsPainted;

	private const float IceSlamDuration = 1.45f;

	private const float IceSlamRadius = 420f;

	private const float FrostCellFade = 0.9f;

	private static float frostDamageTimer;

	private static float frostTrailTimer;

	public const float HoldScale = 3.2f;

	/// <summary>
	/// Ultimate only: set the first time health falls to half.
	/// </summary>
	private static bool phaseTwo;

	private const float RageWindup = 0.8f;

	private const float RageSpeed = 2400f;

	private static int rageChargesLeft;

	private static bool rageCharging;

	private static bool rageHit;

	private static float rageLength;

	private static float rageTravelled;

	private static float rageWindup;

	private static readonly Color CrimsonColor;

	private static readonly Color EmberColor;

	private static readonly Color VioletColor;

	private static readonly Color FrostColor;

	private static readonly Color ToxicColor;

	private static readonly Color MintColor;

	/// <summary>
	/// Frost tiles mapped to seconds left; exposed through IsFrostMarked and GetFrostColor.
	/// </summary>
	private static readonly Dictionary<Point, float> frostCells;

	private static Vector2 rageDirection;

	/// <summary>
	/// The Health value the cached healthText was built for. long.MinValue forces a rebuild on the
	/// next draw.
	/// </summary>
	private static long healthTextValue = long.MinValue;

	private static float rageTrailDistance;

	private const float SkySlamDuration = 2.3f;

	private const float SkySlamRadius = 460f;

	private const float ThunderDelay = 1f;

	private const float ThunderRadius = 330f;

	/// <summary>
	/// Scratch list shared by the three cell updaters, used to copy keys before the dictionaries
	/// are changed.
	/// </summary>
	private static readonly List<Point> cellKeysBuffer;

	private static Vector2 thunderTarget;

	private const int MaxGuards = 5;

	private static int guardWave;

	/// <summary>
	/// Banner text under the health bar; it is shown while bannerTimer is positive.
	/// </summary>
	private static string bannerText;

	private static float bannerTimer;

	private static Color bannerColor;

	private static string healthText;

	/// <summary>
	/// Public. ScaledDamage falls back to it as base damage when there is no boss, and TryHitPlayer
	/// keeps working while it is positive.
	/// </summary>
	public static long bonusHealthPool;

	/// <summary>
	/// Set from StartBoss's withoutReward; stops GrantReward on defeat.
	/// </summary>
	private static bool noReward;

	/// <summary>
	/// The fight's boss, null between fights. It is set by StartBoss and cleared by ResetBossState
	/// or by UpdateBoss when the boss dies.
	/// </summary>
	public static Enemy CurrentBoss { get; private set; }

	/// <summary>
	/// True only for a boss that exists and is alive. A dead boss that is still referenced before
	/// the next UpdateBoss reads false.
	/// </summary>
	public static bool HasBoss
	{
		get
		{
			if (CurrentBoss == null)
			{
				return false;
			}
			return CurrentBoss.IsAlive();
		}
	}

	/// <summary>
	/// Cycles the six kinds every five levels using (level / 5 - 1) % 6. Level 5 gives 0
	/// (Standard), 10 Glacial, 15 Ember, 20 Verdant, 25 Radiant and 30 Ultimate, and 35 wraps back
	/// to Standard. Levels 0 to 4 give -1, because C# keeps the sign on %, and fall to the default
	/// arm, Ultimate. Levels between multiples of five share the lower multiple's kind.
	/// </summary>
	public static BossKind PickBossKind(int level)
	{
		return ((level / 5 - 1) % 6) switch
		{
			0 => BossKind.Standard,
			1 => BossKind.Glacial,
			2 => BossKind.Ember,
			3 => BossKind.Verdant,
			4 => BossKind.Radiant,
			_ => BossKind.Ultimate,
		};
	}

	/// <summary>
	/// Maps each kind to its StringTable title; Standard and any unlisted value share the default
	/// entry. GetBossSubtitle follows the same layout.
	/// </summary>
	public static string GetBossTitle(BossKind kind)
	{
		return kind switch
		{
			BossKind.Ember => StringTable.aKF(),
			BossKind.Glacial => StringTable.aKf(),
			BossKind.Verdant => StringTable.aKG(),
			BossKind.Radiant => StringTable.aKg(),
			BossKind.Ultimate => StringTable.aKH(),
			_ => StringTable.aKh(),
		};
	}

	public static string GetBossSubtitle(BossKind kind)
	{
		return kind switch
		{
			BossKind.Ember => StringTable.aKI(),
			BossKind.Glacial => StringTable.aKi(),
			BossKind.Verdant => StringTable.aKJ(),
			BossKind.Radiant => StringTable.aKj(),
			BossKind.Ultimate => StringTable.aKK(),
			_ => StringTable.aKk(),
		};
	}

	/// <summary>
	/// The texture key of the icon that a boss floor shows on its reward card.
	/// </summary>
	public static string GetRewardIcon(BossKind kind)
	{
		return kind switch
		{
			BossKind.Ember => StringTable.EmberBossRewardIcon(),
			BossKind.Glacial => StringTable.GlacialBossRewardIcon(),
			BossKind.Verdant => StringTable.VerdantBossRewardIcon(),
			BossKind.Radiant => StringTable.RadiantBossRewardIcon(),
			BossKind.Ultimate => StringTable.UltimateBossRewardIcon(),
			_ => StringTable.StandardBossRewardIcon(),
		};
	}

	/// <summary>
	/// Null when no live boss exists, so callers can use it as a has-boss check.
	/// </summary>
	public static string CurrentTitle
	{
		get
		{
			if (!HasBoss)
			{
				return null;
			}
			return bossTitle;
		}
	}

	/// <summary>
	/// Starts a fight with boss. ResetBossState runs first, so hazards, minions and caches from an
	/// earlier fight are gone before the new values are written. withoutReward prefixes the title
	/// and suppresses GrantReward on defeat.
	/// </summary>
	public static void StartBoss(Enemy boss, int level, BossKind kind, bool withoutReward = false)
	{
		ResetBossState();
		CurrentBoss = boss;
		bossKind = kind;
		noReward = withoutReward;
		// The no-reward prefix becomes part of bossTitle, so the HUD, banners and intro text all
		// show it.
		bossTitle = ((!withoutReward) ? GetBossTitle(kind) : (StringTable.aKL() + GetBossTitle(kind)));
		bossLevel = level;
		levelLabel = StringTable.CT() + level;
		defeatHandled = false;
		enraged = false;
		lastAttackIndex = -1;
		// Ultimate bosses are boosted with HoldScale (3.2) instead of 2.5; the first argument runs
		// from 20 to 25 by kind.
		boss.Boost(kind switch
		{
			BossKind.Ember => 21,
			BossKind.Glacial => 22,
			BossKind.Verdant => 23,
			BossKind.Radiant => 24,
			BossKind.Ultimate => 25,
			_ => 20,
		}, (kind == BossKind.Ultimate) ? HoldScale : 2.5f);
		GameSession session = GameSession.GetInstance();
		// The boss starts at the grid origin, which ClampToArena and DistanceToEdge also treat as
		// the arena centre.
		boss.Position = session.Grid.GetOrigin();
		boss.ClearPath();
		// Three seconds matches IntroDuration; UpdateIntro zeroes this when the intro ends.
		boss.ImmobileTime = 3f;
		boss.FadeAmount = 1f;
		boss.Controller?.PlayOverride(kind switch
		{
			BossKind.Ember => StringTable.yg(),
			BossKind.Radiant => StringTable.yg(),
			BossKind.Verdant => StringTable.yK(),
			BossKind.Ultimate => StringTable.yl(),
			_ => StringTable.Xx(),
		}, 3f, false);
		FacePlayer();
		// Windup is the state UpdateBoss routes to UpdateIntro; resetting stateTimer and introStep
		// restarts the intro timeline.
		state = ControllerState.Windup;
		stateTimer = 0f;
		introStep = 0;
		// First delays: 2.5 s before the first attack, 6 s before the first chase and 4 s before
		// the first teleport. All three count down only in the Attack state, so they start after
		// the intro.
		attackCooldown = 2.5f;
		chaseCooldown = 6f;
		teleportCooldown = 4f;
		orbState = OrbState.Idle;
		phaseTwo = false;
		SetBanner(bossTitle + StringTable.aKl(), CrimsonColor, 4.5f);
		session.Messages.Add(kind switch
		{
			BossKind.Ember => StringTable.ik() + level + StringTable.aKM(),
			BossKind.Glacial => StringTable.ik() + level + StringTable.aKm(),
			BossKind.Verdant => StringTable.ik() + level + StringTable.aKN(),
			BossKind.Radiant => StringTable.ik() + level + StringTable.aKn(),
			BossKind.Ultimate => StringTable.ik() + level + StringTable.aKO(),
			_ => StringTable.ik() + level + StringTable.aKo(),
		});
		session.MessageTimes.Add(0f);
	}

	/// <summary>
	/// Ends any fight and empties every hazard list, cell map, minion list and HUD cache. The old
	/// boss's FadeAmount goes back to 1 first, so a boss removed mid-teleport or mid-ambush is not
	/// left faded. enraged, the cooldowns and the per-attack fields are left as they are; StartBoss
	/// sets the ones a new fight needs. Minions are only dropped from the list, not killed.
	/// </summary>
	public static void ResetBossState()
	{
		if (CurrentBoss != null)
		{
			CurrentBoss.FadeAmount = 1f;
		}
		CurrentBoss = null;
		state = ControllerState.Idle;
		blastRings.Clear();
		pulseMarkers.Clear();
		trails.Clear();
		fireCells.Clear();
		shockwaves.Clear();
		bolts.Clear();
		crystalCells.Clear();
		frostCells.Clear();
		minions.Clear();
		shards.Clear();
		bonusHealthPool = 0L;
		noReward = false;
		darknessTimer = 0f;
		chaseState = ChaseState.Idle;
		orbState = OrbState.Idle;
		phaseTwo = false;
		bannerTimer = 0f;
		healthText = null;
		// Back to the sentinel, so DrawBossHud rebuilds healthText for the next boss.
		healthTextValue = long.MinValue;
	}

	/// <summary>
	/// Per-frame entry point. Hazards advance first, with or without a boss, so queued impacts,
	/// rings and burning tiles finish their lifetimes after the boss dies. After that, their
	/// TryHitPlayer hits land only while bonusHealthPool is positive, but tile slows still apply.
	/// The rest of the method runs only for a live boss in an active level.
	/// </summary>
	public static void UpdateBoss(float deltaTime)
	{
		UpdateBlastRings(deltaTime);
		UpdatePulseMarkers(deltaTime);
		UpdateTrails(deltaTime);
		UpdateShockwaves(deltaTime);
		UpdateFireCells(deltaTime);
		UpdateBolts(deltaTime);
		UpdateCrystalCells(deltaTime);
		UpdateFrostCells(deltaTime);
		UpdateShards(deltaTime);
		if (darknessTimer > 0f)
		{
			darknessTimer -= deltaTime;
		}
		// Minions killed by the player drop out here, which frees room under MaxMinions and
		// MaxGuards.
		if (minions.Count > 0)
		{
			minions.RemoveAll((Enemy minion) => minion == null || !minion.IsAlive());
		}
		if (bannerTimer > 0f)
		{
			bannerTimer -= deltaTime;
		}
		if (CurrentBoss == null)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		if (!CurrentBoss.IsAlive())
		{
			// Defeat handling needs Health at or below zero. A boss that stops being alive any
			// other way is released with no effects or reward, and defeatHandled prevents a second
			// run.
			if (!defeatHandled && CurrentBoss.Health <= 0L)
			{
				HandleBossDefeated();
			}
			CurrentBoss.FadeAmount = 1f;
			CurrentBoss = null;
			state = ControllerState.Idle;
			return;
		}
		// Leaving the level ends the fight and wipes every hazard.
		if (!session.IsLevelActive)
		{
			ResetBossState();
			return;
		}
		// ImmobileTime is counted down here rather than by the attacks. The 99 set by open-ended
		// attacks outlasts any attack, until FinishAttack zeroes it.
		if (CurrentBoss.ImmobileTime > 0f)
		{
			CurrentBoss.ImmobileTime = Math.Max(0f, CurrentBoss.ImmobileTime - deltaTime);
		}
		// Ultimate enters phase two once, on the first frame Health is at or below MaxHealth / 2
		// with integer division, so MaxHealth 1001 triggers at 500. Phase two shortens cooldowns
		// and adds lanes, charges, guards and aimed bolts.
		if (bossKind == BossKind.Ultimate && !phaseTwo && CurrentBoss.MaxHealth > 0 && CurrentBoss.Health <= CurrentBoss.MaxHealth / 2)
		{
			phaseTwo = true;
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnNovaPulse(CurrentBoss.Position, 1500f, CrimsonColor, 100, 600f, 70, 1.5f);
			particleSystem?.SpawnShockwaveRing(CurrentBoss.Position, 1800f, VioletColor, 1f, 20f);
			particleSystem?.SpawnDivinePillar(CurrentBoss.Position, 80, Color.White, CrimsonColor, 1500f, 200f);
			session.Camera2?.StartShake(18f, 0.8f);
			CurrentBoss.Controller?.PlayOverride(StringTable.yl(), 1.2f, false);
			FacePlayer();
			SetBanner(StringTable.aKP(), VioletColor, 3f);
			session.Messages.Add(StringTable.aKp());
			session.MessageTimes.Add(0f);
		}
		// Enraged Ember and Radiant bosses drop a 2.2 s burning or frozen tile every 0.4 s, but
		// only while Acceleration is at most 1. It is above 1 during the middle of chases, leaps
		// and the meteor storm.
		if (enraged && bossKind == BossKind.Ember && CurrentBoss.Acceleration <= 1f)
		{
			fireTrailTimer -= deltaTime;
			if (fireTrailTimer <= 0f)
			{
				fireTrailTimer = 0.4f;
				MarkFireAt(CurrentBoss.Position, 2.2f);
			}
		}
		if (enraged && bossKind == BossKind.Radiant && CurrentBoss.Acceleration <= 1f)
		{
			frostTrailTimer -= deltaTime;
			if (frostTrailTimer <= 0f)
			{
				frostTrailTimer = 0.4f;
				MarkFrostAt(CurrentBoss.Position, 2.2f);
			}
		}
		// Enraged Glacial bosses summon one minion every 6 s on top of their attacks. summonTimer
		// is never reset between fights; it starts at 0, so the first fight summons on its first
		// enraged frame.
		if (enraged && bossKind == BossKind.Glacial)
		{
			summonTimer -= deltaTime;
			if (summonTimer <= 0f)
			{
				summonTimer = 6f;
				SummonMinion(CurrentBoss.Position);
			}
		}
		// stateTimer advances before dispatch, so the first frame of a state already sees one
		// frame's worth of time.
		stateTimer += deltaTime;
		switch (state)
		{
		default:
			return;
		case ControllerState.Windup:
			UpdateIntro();
			return;
		case ControllerState.Attack:
			UpdateIdle(deltaTime);
			return;
		case ControllerState.Recover:
			UpdateAttack(deltaTime);
			break;
		}
	}

	/// <summary>
	/// Plays the three-second entrance as a timeline on stateTimer. introStep advances from 0 to 4
	/// at 0.05, 0.9, 1.8 and 2.85 s. The else-if chain fires at most one step per frame, so a long
	/// frame delays later steps to the following frames instead of skipping them. Ember and Radiant
	/// bosses also lay a fire or frost band between 700 and 1000 from the boss at the last step.
	/// </summary>
	private static void UpdateIntro()
	{
		GameSession session = GameSession.GetInstance();
		ParticleSystem particleSystem = session.GetParticleSystem();
		Vector2 position = CurrentBoss.Position;
		Color color = bossKind switch
		{
			BossKind.Ember => EmberColor,
			BossKind.Glacial => FrostColor,
			BossKind.Verdant => ToxicColor,
			BossKind.Radiant => FrostColor,
			BossKind.Ultimate => CrimsonColor,
			_ => VioletColor,
		};
		if (introStep == 0 && stateTimer >= 0.05f)
		{
			introStep = 1;
			particleSystem?.SpawnImplosion(position, 1300f, 90, color);
			particleSystem?.SpawnGlowingUpwardParticles(position, 40, CrimsonColor, 4f);
			session.Camera2?.StartShake(8f, 0.5f);
		}
		else if (introStep == 1 && stateTimer >= 0.9f)
		{
			introStep = 2;
			particleSystem?.SpawnDivinePillar(position, 90, Color.White, CrimsonColor, 1400f, 220f);
			for (int i = 0; i < 5; i++)
			{
				// Five points 1500 away at 72-degree spacing, rotated 0.4 rad, where the meteors
				// or lightning arcs begin.
				float num = (float)Math.PI * 2f * (float)i / 5f + 0.4f;
				Vector2 vector = position + new Vector2(MathF.Cos(num), MathF.Sin(num)) * 1500f;
				if (bossKind == BossKind.Ember)
				{
					particleSystem?.SpawnMeteorFallParticles(vector + new Vector2(-500f, -500f), vector, 16, Color.White, EmberColor);
				}
				else
				{
					particleSystem?.SpawnLightningArc(vector, position, color, 1.3f);
				}
			}
		}
		else if (introStep == 2 && stateTimer >= 1.8f)
		{
			introStep = 3;
			particleSystem?.SpawnNovaPulse(position, 1600f, EmberColor, 110, 620f, 70, 1.5f);
			particleSystem?.SpawnShockwaveRing(position, 1200f, CrimsonColor, 0.9f, 18f);
		}
		else if (introStep == 3 && stateTimer >= 2.85f)
		{
			introStep = 4;
			particleSystem?.SpawnMeteorShockwave(position, 1100f, EmberColor, new Color(90, 30, 15), 1.6f);
			particleSystem?.SpawnShockwaveRing(position, 1800f, Color.White, 0.7f, 12f);
			session.Camera2?.StartShake(20f, 0.8f);
			FloatingTextManager.Show(StringTable.aKQ(), bossTitle, position + new Vector2(0f, -650f), CrimsonColor, false, false, null, false, false, 2.6f, false, 0f);
			if (bossKind == BossKind.Ember)
			{
				MarkFireRing(position, 700f, 1000f, 5f);
			}
			else if (bossKind == BossKind.Radiant)
			{
				MarkFrostRing(position, 700f, 1000f, 5f);
			}
		}
		// The intro ends at 3 s whatever introStep has reached; normally step 4 has already run at
		// 2.85 s.
		if (stateTimer >= IntroDuration)
		{
			state = ControllerState.Attack;
			stateTimer = 0f;
			CurrentBoss.ImmobileTime = 0f;
		}
	}

	/// <summary>
	/// Runs between attacks. Ember and Radiant first try the chase, and Verdant the teleport. While
	/// either move is in progress it returns true and attackCooldown does not tick, so a move
	/// always finishes before an attack begins. When the cooldown runs out, BeginAttack sets up the
	/// pick and the state switches to Recover, the attack-running state.
	/// </summary>
	private static void UpdateIdle(float deltaTime)
	{
		if ((bossKind == BossKind.Ember || bossKind == BossKind.Radiant) && UpdateChase(deltaTime))
		{
			return;
		}
		if (bossKind == BossKind.Verdant && UpdateTeleport(deltaTime))
		{
			return;
		}
		attackCooldown -= deltaTime;
		if (!(attackCooldown > 0f))
		{
			AttackType[] array = bossKind switch
			{
				BossKind.Ember => emberAttacks,
				BossKind.Glacial => glacialAttacks,
				BossKind.Verdant => verdantAttacks,
				BossKind.Radiant => radiantAttacks,
				BossKind.Ultimate => ultimateAttacks,
				_ => standardAttacks,
			};
			int num;
			// Rerolls until the index differs from lastAttackIndex; -1 on the first pick accepts
			// any index.
			do
			{
				num = random.Next(array.Length);
			}
			while (num == lastAttackIndex);
			lastAttackIndex = num;
			currentAttack = array[num];
			state = ControllerState.Recover;
			stateTimer = 0f;
			BeginAttack();
		}
	}

	/// <summary>
	/// Ember and Radiant move between attacks: a 0.8 s windup, a straight run at 1050 units per
	/// second to a spot near the player, and a 0.8 s recovery. It returns false while idle and not
	/// starting, which lets UpdateIdle go on to attack selection; every running phase returns true.
	/// </summary>
	private static bool UpdateChase(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		switch (chaseState)
		{
		default:
			return false;
		case ChaseState.Idle:
			chaseCooldown -= deltaTime;
			if (chaseCooldown > 0f || player == null || player.IsDead2())
			{
				return false;
			}
			// Unless enraged, the boss runs only at a player at least 900 away; otherwise it
			// checks again in 2.5 s.
			if (!enraged && Vector2.Distance(CurrentBoss.Position, player.Position) < 900f)
			{
				chaseCooldown = 2.5f;
				return false;
			}
			chaseState = ChaseState.Windup;
			chaseTimer = 0f;
			// 99 is far longer than the chase; the recovery phase zeroes it.
			CurrentBoss.ImmobileTime = 99f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yH(), 0.8f, false);
			float num = (float)random.NextDouble() * ((float)Math.PI * 2f);
			// The destination is a random point 500 to 800 from the player in any direction,
			// pulled 350 inside the arena edge.
			chaseTarget = ClampToArena(player.Position + new Vector2(MathF.Cos(num), MathF.Sin(num)) * (500f + (float)random.NextDouble() * 300f), 350f);
			FaceTowards(chaseTarget);
			session.GetParticleSystem()?.SpawnShockwaveRing(CurrentBoss.Position, 500f, EmberColor, 0.5f, 10f);
			return true;
		case ChaseState.Windup:
			chaseTimer += deltaTime;
			// Acceleration eases from 0 to 320 over the windup; at chaseTimer 0.4, SmoothStep
			// gives 0.5, so 160.
			CurrentBoss.Acceleration = 320f * SmoothStep(chaseTimer / 0.8f);
			if (chaseTimer >= 0.8f)
			{
				chaseState = ChaseState.Pursue;
				CurrentBoss.Controller?.PlayOverride(StringTable.yh(), 0.8f, true);
			}
			return true;
		case ChaseState.Pursue:
		{
			CurrentBoss.Acceleration = 320f;
			Vector2 vector = chaseTarget - CurrentBoss.Position;
			float num2 = vector.Length();
			float num3 = 1050f * deltaTime;
			// Snaps onto the target when this frame's step, about 17.5 at 60 fps, would reach or
			// pass it, which avoids overshoot.
			if (num2 <= num3)
			{
				CurrentBoss.Position = chaseTarget;
				chaseState = ChaseState.Recover;
				chaseTimer = 0f;
				CurrentBoss.Controller?.PlayOverride(StringTable.yI(), 0.8f, false);
				break;
			}
			Vector2 vector2 = vector / num2;
			CurrentBoss.Position += vector2 * num3;
			FaceTowards(CurrentBoss.Position + vector2);
			if (random.Next(3) == 0)
			{
				session.GetParticleSystem()?.SpawnParticles(CurrentBoss.Position, 1, EmberColor, 0.8f);
			}
			break;
		}
		case ChaseState.Recover:
			chaseTimer += deltaTime;
			CurrentBoss.Acceleration = 320f * (1f - SmoothStep(chaseTimer / 0.8f));
			if (chaseTimer >= 0.8f)
			{
				CurrentBoss.Acceleration = 0f;
				chaseState = ChaseState.Idle;
				// The next chase comes 8 to 13 s later. The landing marks a 3 s fire tile for both
				// kinds that use the chase.
				chaseCooldown = 8f + (float)random.NextDouble() * 5f;
				CurrentBoss.ImmobileTime = 0f;
				CurrentBoss.Controller?.ClearOverride();
				session.GetParticleSystem()?.SpawnFireNova(CurrentBoss.Position, 420f, 40);
				session.Camera2?.StartShake(9f, 0.35f);
				MarkFireAt(CurrentBoss.Position, 3f);
			}
			break;
		}
		return true;
	}

	/// <summary>
	/// Cubic ease 3t² − 2t³ on t clamped to [0, 1]: 0.25 gives 0.15625, 0.5 gives 0.5, and anything
	/// past 1 gives 1.
	/// </summary>
	private static float SmoothStep(float value)
	{
		value = MathHelper.Clamp(value, 0f, 1f);
		return value * value * (3f - 2f * value);
	}

	/// <summary>
	/// Verdant move between attacks, driven through orbState. Idle waits on teleportCooldown,
	/// Active fades the boss out over 0.55 s and moves it, and the default branch (Done) fades it
	/// in over 0.35 s. It returns true while a teleport is under way, so UpdateIdle holds attacks.
	/// </summary>
	private static bool UpdateTeleport(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		switch (orbState)
		{
		case OrbState.Idle:
			teleportCooldown -= deltaTime;
			if (teleportCooldown > 0f || player == null || player.IsDead2())
			{
				return false;
			}
			// The boss does not teleport to a player closer than 600; the check repeats after 1.5
			// s.
			if (Vector2.Distance(CurrentBoss.Position, player.Position) < 600f)
			{
				teleportCooldown = 1.5f;
				return false;
			}
			orbState = OrbState.Active;
			fadeTimer = 0f;
			CurrentBoss.ImmobileTime = 99f;
			float num = (float)random.NextDouble() * ((float)Math.PI * 2f);
			// The target lies 330 to 450 from the player, clamped 300 inside the edge;
			// DrawBossEffects rings it during the fade-out.
			teleportTarget = ClampToArena(player.Position + new Vector2(MathF.Cos(num), MathF.Sin(num)) * (330f + (float)random.NextDouble() * 120f), 300f);
			return true;
		case OrbState.Active:
			fadeTimer += deltaTime;
			// FadeAmount falls linearly from 1 to 0; at fadeTimer 0.275 it is 0.5.
			CurrentBoss.FadeAmount = 1f - MathHelper.Clamp(fadeTimer / 0.55f, 0f, 1f);
			if (random.Next(2) == 0)
			{
				session.GetParticleSystem()?.SpawnCustomParticle(CurrentBoss.Position + new Vector2(((float)random.NextDouble() - 0.5f) * 260f, ((float)random.NextDouble() - 0.5f) * 260f), new Vector2(0f, -70f), 0.5f, MintColor, 9f, 1f, 0f);
			}
			if (fadeTimer >= 0.55f)
			{
				PlayVanishEffect(CurrentBoss.Position);
				CurrentBoss.Position = teleportTarget;
				CurrentBoss.ClearPath();
				FacePlayer();
				PlayAppearEffect(CurrentBoss.Position);
				orbState = OrbState.Done;
				fadeTimer = 0f;
			}
			return true;
		default:
			fadeTimer += deltaTime;
			CurrentBoss.FadeAmount = MathHelper.Clamp(fadeTimer / 0.35f, 0f, 1f);
			if (fadeTimer >= 0.35f)
			{
				CurrentBoss.FadeAmount = 1f;
				CurrentBoss.ImmobileTime = 0f;
				orbState = OrbState.Idle;
				// The next teleport comes after 2.2 to 3.7 s when enraged, or 4.5 to 6 s
				// otherwise; UpdateToxicNova can zero this.
				teleportCooldown = (enraged ? 2.2f : 4.5f) + (float)random.NextDouble() * 1.5f;
			}
			return true;
		}
	}

	/// <summary>
	/// Burst at the spot the boss leaves; shared by the teleport and the Nova ambush.
	/// </summary>
	private static void PlayVanishEffect(Vector2 position)
	{
		ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
		particleSystem?.SpawnShockwaveRing(position, 620f, ToxicColor, 0.6f, 12f);
		particleSystem?.SpawnShockwaveRing(position, 380f, MintColor, 0.45f, 8f);
		particleSystem?.SpawnGlowingUpwardParticles(position, 22, ToxicColor, 2.2f);
		particleSystem?.SpawnGlowingUpwardParticles(position, 10, MintColor, 3f);
	}

	/// <summary>
	/// Inward burst where the boss reappears; shared by the teleport and the Nova ambush.
	/// </summary>
	private static void PlayAppearEffect(Vector2 position)
	{
		ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
		particleSystem?.SpawnImplosion(position, 480f, 26, ToxicColor);
		particleSystem?.SpawnGlowingSpiralParticles(position, 10, MintColor, 1.1f);
	}

	/// <summary>
	/// Heals a live boss by 40 percent of damage, capped at its missing health. 1000 damage with
	/// 300 missing heals 300; with 600 missing it heals 400. Non-positive damage or a boss at full
	/// health does nothing, and the floating text shows the amount actually passed to Charge.
	/// </summary>
	private static void HealBossFrom(long damage, Vector2 source)
	{
		if (CurrentBoss == null || !CurrentBoss.IsAlive() || damage <= 0)
		{
			return;
		}
		long num = (long)Math.Min((double)damage * 0.4000000059604645, CurrentBoss.MaxHealth - CurrentBoss.Health);
		if (num > 0)
		{
			CurrentBoss.Charge(num);
			ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
			particleSystem?.SpawnHealingBoltParticles(source, CurrentBoss.Position, 8, Color.LimeGreen);
			particleSystem?.SpawnGlowingSpiralParticles(CurrentBoss.Position, 10, ToxicColor, 1.2f);
			FloatingTextManager.Show(StringTable.aKq(), '+', num, CurrentBoss.Position + new Vector2(0f, -420f), Color.LimeGreen, false, false, null, false, false, 1f, false);
		}
	}

	/// <summary>
	/// Applies poison worth 12 percent of base damage over 2 s, skipped while the player has active
	/// timers, the same condition that makes TryHitPlayer refuse a hit.
	/// </summary>
	private static void PoisonPlayer()
	{
		Caster player = GameSession.GetInstance().player;
		if (player != null && !player.IsDead2() && !player.HasActiveTimers())
		{
			player.ApplyPoisonDamage(ScaledDamage(0.12), 2f);
		}
	}

	/// <summary>
	/// Public hook that acts only during a Verdant fight: it poisons the player and heals the boss
	/// from amount. Other kinds ignore it.
	/// </summary>
	public static void DrainPlayerHealth(long amount)
	{
		if (CurrentBoss != null && bossKind == BossKind.Verdant)
		{
			Caster player = GameSession.GetInstance().player;
			if (player != null && !player.IsDead2())
			{
				PoisonPlayer();
				HealBossFrom(amount, player.Position);
			}
		}
	}

	/// <summary>
	/// Ends the current attack and returns to the Attack state, where the next cooldown runs. The
	/// cooldown is 3.8 to 6.5 s, times 0.6 when enraged and 0.75 in phase two; together 3.8 becomes
	/// 1.71. Zeroing ImmobileTime ends the 99 set by open-ended attacks.
	/// </summary>
	private static void FinishAttack()
	{
		state = ControllerState.Attack;
		stateTimer = 0f;
		CurrentBoss.ImmobileTime = 0f;
		float num = 3.8f + (float)random.NextDouble() * 2.7f;
		if (enraged)
		{
			num *= 0.6f;
		}
		if (phaseTwo)
		{
			num *= 0.75f;
		}
		attackCooldown = num;
	}

	/// <summary>
	/// One-time setup for currentAttack. It sets how long the boss is held with ImmobileTime,
	/// starts an animation override, resets the attack's own fields and announces it. Hazard-only
	/// attacks queue all their markers, eruptions or strikes here; the others are driven frame by
	/// frame from UpdateAttack against stateTimer. Attacks that end on an event rather than a fixed
	/// time set ImmobileTime to 99.
	/// </summary>
	private static void BeginAttack()
	{
		// The aim point is the player's position, or the boss's own position when there is no
		// player.
		Vector2 vector = GameSession.GetInstance().player?.Position ?? CurrentBoss.Position;
		FacePlayer();
		switch (currentAttack)
		{
		case AttackType.Slam:
			CurrentBoss.ImmobileTime = 1.55f + 0.4f;
			CurrentBoss.Controller?.PlayOverride(StringTable.XX(), 1.55f, false);
			leapStart = CurrentBoss.Position;
			leapTarget = ClampToArena(vector, 400f);
			leapLanded = false;
			AnnounceAttack(StringTable.aKR(), EmberColor);
			break;
		case AttackType.SlamFollowUp:
			CurrentBoss.ImmobileTime = 1.2f;
			CurrentBoss.Controller?.PlayOverride(StringTable.Xx(), 1.2f, false);
			QueueMeteorRain(vector);
			AnnounceAttack(StringTable.aKr(), CrimsonColor);
			break;
		case AttackType.Orbit:
			CurrentBoss.ImmobileTime = 4.8f + 0.9f;
			CurrentBoss.Controller?.PlayOverride(StringTable.YH(), 1.4f, true);
			beamAngle = (float)random.NextDouble() * ((float)Math.PI * 2f);
			// Spin direction is picked at random, at 0.85 radians per second either way.
			beamSpin = ((random.Next(2) != 0) ? (-1f) : 1f) * 0.85f;
			beamHitCooldown = 0f;
			AnnounceAttack(StringTable.aKS(), VioletColor);
			break;
		case AttackType.OrbitBurst:
			CurrentBoss.ImmobileTime = 99f;
			dashHit = false;
			dashStarted = false;
			dashTravelled = 0f;
			dashTrailDistance = 0f;
			AnnounceAttack(StringTable.aKs(), EmberColor);
			break;
		case AttackType.Barrage:
			CurrentBoss.ImmobileTime = 1.7f;
			CurrentBoss.Controller?.PlayOverride(StringTable.Xx(), 1.5f, false);
			waveIndex = 0;
			AnnounceAttack(StringTable.aKT(), VioletColor);
			break;
		case AttackType.Sweep:
		{
			CurrentBoss.ImmobileTime = 1.25f;
			CurrentBoss.Controller?.PlayOverride(StringTable.YG(), 1.25f, false);
			spokeOrigin = CurrentBoss.Position;
			spokeReach = 300f;
			spokeHit = false;
			float num = (float)random.NextDouble() * ((float)Math.PI * 2f);
			for (int i = 0; i < 5; i++)
			{
				// Five spokes about 72 degrees apart from a random start, each jittered by up to
				// ±0.2 rad.
				spokeAngles[i] = num + (float)Math.PI * 2f * (float)i / 5f + ((float)random.NextDouble() - 0.5f) * 0.4f;
				spokePillarReach[i] = 300f;
			}
			AnnounceAttack(StringTable.aKt(), EmberColor);
			break;
		}
		case AttackType.Lance:
			CurrentBoss.ImmobileTime = 1.5f + 1.3f;
			breathHitCooldown = 0f;
			breathBoltTimer = 0f;
			breathReach = 0f;
			breathDirection = vector - CurrentBoss.Position;
			// A zero vector cannot be normalised, so a player standing on the boss gives a +X
			// direction.
			if (breathDirection == Vector2.Zero)
			{
				breathDirection = new Vector2(1f, 0f);
			}
			breathDirection.Normalize();
			AnnounceAttack(StringTable.aKU(), EmberColor);
			break;
		case AttackType.FirePillars:
			CurrentBoss.ImmobileTime = 1.2f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yg(), 1.2f, false);
			QueueFirePillars(vector);
			AnnounceAttack(StringTable.aKu(), CrimsonColor);
			break;
		case AttackType.Meteor:
			CurrentBoss.ImmobileTime = 99f;
			meteorState = MeteorState.Rise;
			chaseTimer = 0f;
			// Sixteen meteors; UpdateMeteorStorm decides where each one lands.
			meteorsLeft = 16;
			meteorDropTimer = 0f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yH(), 0.8f, false);
			AnnounceAttack(StringTable.aKV(), CrimsonColor);
			break;
		case AttackType.CageTrap:
			CurrentBoss.ImmobileTime = 1.05f + 0.3f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yg(), 1.05f + 0.3f, false);
			cageTarget = vector;
			AnnounceAttack(StringTable.aKv(), VioletColor);
			break;
		case AttackType.Quake:
			CurrentBoss.ImmobileTime = 0.9f + 0.15f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yG(), 0.75f, false);
			fireRingsPainted = false;
			AnnounceAttack(StringTable.aKW(), EmberColor);
			break;
		case AttackType.BoltSpiral:
			CurrentBoss.ImmobileTime = 3f + 0.6f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yg(), 1.2f, true);
			spiralTimer = 0f;
			spiralAngle = (float)random.NextDouble() * ((float)Math.PI * 2f);
			AnnounceAttack(StringTable.aKw(), EmberColor);
			break;
		case AttackType.Rupture:
			CurrentBoss.ImmobileTime = 1.7f;
			CurrentBoss.Controller?.PlayOverride(StringTable.Xx(), 1.5f, false);
			summonWave = 0;
			AnnounceAttack(StringTable.aKX(), VioletColor);
			break;
		case AttackType.LightningStrikes:
			CurrentBoss.ImmobileTime = 1.05f + 0.15f;
			CurrentBoss.Controller?.PlayOverride(StringTable.YA(), 1.05f + 0.15f, false);
			QueueLightningStrikes(vector);
			AnnounceAttack(StringTable.aKx(), FrostColor);
			break;
		case AttackType.Crystal:
			CurrentBoss.ImmobileTime = 1.05f + 0.25f;
			CurrentBoss.Controller?.PlayOverride(StringTable.Ya(), 1.05f + 0.25f, false);
			crystalTarget = vector;
			AnnounceAttack(StringTable.aKY(), CrystalColor);
			break;
		case AttackType.ChainDash:
			CurrentBoss.ImmobileTime = 99f;
			CurrentBoss.Controller?.PlayOverride(StringTable.xz(), 0.5f, false);
			// Three dashes, or four when enraged.
			dashesLeft = ((!enraged) ? 3 : 4);
			chainDashing = false;
			chainDashWindup = 0f;
			AnnounceAttack(StringTable.aKy(), FrostColor);
			break;
		case AttackType.Pillars:
			CurrentBoss.ImmobileTime = 1.05f + 0.75f;
			CurrentBoss.Controller?.PlayOverride(StringTable.YB(), 1.05f + 0.75f, false);
			PlanLightningLines(vector);
			AnnounceAttack(StringTable.aKZ(), FrostColor);
			break;
		case AttackType.ShadowLeap:
		{
			CurrentBoss.ImmobileTime = 1.55f;
			CurrentBoss.Controller?.PlayOverride(StringTable.XX(), 1.25f, false);
			shadowLeapStart = CurrentBoss.Position;
			float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			// The landing spot is 900 from the player in a random direction, clamped 400 inside
			// the arena.
			shadowLeapTarget = ClampToArena(vector + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * 900f, 400f);
			shadowLeapLanded = false;
			AnnounceAttack(StringTable.aKz(), VioletColor);
			break;
		}
		case AttackType.Nova:
			CurrentBoss.ImmobileTime = 99f;
			ambushStep = 0;
			ambushTarget = vector;
			AnnounceAttack(StringTable.akA(), ToxicColor);
			break;
		case AttackType.ToxicDash:
			CurrentBoss.ImmobileTime = 99f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yK(), 0.4f, false);
			toxicDashesLeft = ((!enraged) ? 3 : 4);
			toxicDashing = false;
			toxicDashWindup = 0f;
			AnnounceAttack(StringTable.aka(), MintColor);
			break;
		case AttackType.Spiral:
			CurrentBoss.ImmobileTime = 1.5f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yK(), 1.4f, false);
			sporeWave = 0;
			AnnounceAttack(StringTable.akB(), ToxicColor);
			break;
		case AttackType.ToxicNova:
			CurrentBoss.ImmobileTime = 1.5f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yK(), 1.3f, false);
			toxicNovaDone = false;
			AnnounceAttack(StringTable.akb(), MintColor);
			break;
		case AttackType.Dash:
			CurrentBoss.ImmobileTime = 1.5f + 0.2f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yK(), 1.1f, false);
			PlanVines(vector);
			AnnounceAttack(StringTable.akC(), MintColor);
			break;
		case AttackType.VineLeap:
			CurrentBoss.ImmobileTime = 1.4f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yG(), 1f, false);
			vineLeapStart = CurrentBoss.Position;
			vineLeapTarget = ClampToArena(vector, 350f);
			vineLeapLanded = false;
			AnnounceAttack(StringTable.akc(), ToxicColor);
			break;
		case AttackType.Comet:
			CurrentBoss.ImmobileTime = 1.5f + 1.3f;
			breathHitCooldown = 0f;
			breathBoltTimer = 0f;
			breathReach = 0f;
			breathDirection = vector - CurrentBoss.Position;
			if (breathDirection == Vector2.Zero)
			{
				breathDirection = new Vector2(1f, 0f);
			}
			breathDirection.Normalize();
			AnnounceAttack(StringTable.akD(), FrostColor);
			break;
		case AttackType.IceMeteors:
			CurrentBoss.ImmobileTime = 1.2f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yg(), 1.2f, false);
			QueueIceMeteors(vector);
			AnnounceAttack(StringTable.akd(), FrostColor);
			break;
		case AttackType.Frostfall:
			CurrentBoss.ImmobileTime = 1.05f + 0.3f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yg(), 1.05f + 0.3f, false);
			frostCageTarget = vector;
			AnnounceAttack(StringTable.akE(), Color.White);
			break;
		case AttackType.FrostRings:
			CurrentBoss.ImmobileTime = 1.7f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yg(), 1.5f, false);
			waveIndex = 0;
			AnnounceAttack(StringTable.ake(), FrostColor);
			break;
		case AttackType.Tremor:
			CurrentBoss.ImmobileTime = 0.9f + 0.15f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yG(), 0.75f, false);
			frostRingsPainted = false;
			AnnounceAttack(StringTable.akF(), FrostColor);
			break;
		case AttackType.IceSlam:
			CurrentBoss.ImmobileTime = 1.55f + 0.3f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yH(), 0.725f, false);
			leapStart = CurrentBoss.Position;
			leapTarget = ClampToArena(vector, 400f);
			leapLanded = false;
			AnnounceAttack(StringTable.akf(), Color.White);
			break;
		case AttackType.Eruption:
			CurrentBoss.ImmobileTime = 1.4f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yl(), 1.4f, false);
			QueueMeteorGrid();
			AnnounceAttack(StringTable.akG(), CrimsonColor);
			break;
		case AttackType.RageCharge:
			CurrentBoss.ImmobileTime = 99f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yl(), 0.8f, false);
			// Two charges, or three in phase two.
			rageChargesLeft = (phaseTwo ? 3 : 2);
			rageCharging = false;
			rageWindup = 0f;
			AnnounceAttack(StringTable.akg(), EmberColor);
			break;
		case AttackType.Icicles:
			CurrentBoss.ImmobileTime = 2.4f + 0.3f;
			CurrentBoss.Controller?.PlayOverride(StringTable.Yl(), 2.3f, false);
			leapStart = CurrentBoss.Position;
			leapTarget = ClampToArena(vector, 400f);
			leapLanded = false;
			AnnounceAttack(StringTable.akH(), CrimsonColor);
			break;
		case AttackType.BoltCross:
			CurrentBoss.ImmobileTime = 2.4f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yl(), 2.2f, true);
			waveIndex = 0;
			AnnounceAttack(StringTable.akh(), VioletColor);
			break;
		case AttackType.Thunder:
			CurrentBoss.ImmobileTime = 1f + 0.4f;
			CurrentBoss.Controller?.PlayOverride(StringTable.YM(), 1.3f, false);
			thunderTarget = vector;
			AnnounceAttack(StringTable.akI(), VioletColor);
			break;
		case AttackType.SummonGuards:
			CurrentBoss.ImmobileTime = 1.7f;
			CurrentBoss.Controller?.PlayOverride(StringTable.yl(), 1.6f, false);
			guardWave = 0;
			AnnounceAttack(StringTable.aki(), CrimsonColor);
			break;
		}
	}

	/// <summary>
	/// Routes the running attack to its update. SlamFollowUp, FirePillars, LightningStrikes and
	/// IceMeteors have no update of their own, and neither does Eruption. Their hazards were queued
	/// in BeginAttack and run in the shared lists, so these attacks only wait 1.2 s (1.4 s for
	/// Eruption) before FinishAttack.
	/// </summary>
	private static void UpdateAttack(float deltaTime)
	{
		switch (currentAttack)
		{
		default:
			return;
		case AttackType.Slam:
			UpdateSlam();
			return;
		case AttackType.SlamFollowUp:
			if (!(stateTimer < 1.2f))
			{
				FinishAttack();
			}
			return;
		case AttackType.Orbit:
			UpdateOrbitBeams(deltaTime);
			return;
		case AttackType.OrbitBurst:
			UpdateFlameDash(deltaTime);
			return;
		case AttackType.Barrage:
			UpdateBarrage();
			return;
		case AttackType.Sweep:
			UpdateSweep(deltaTime);
			return;
		case AttackType.Lance:
			UpdateFireBreath(deltaTime);
			return;
		case AttackType.FirePillars:
			if (!(stateTimer < 1.2f))
			{
				FinishAttack();
			}
			return;
		case AttackType.Meteor:
			UpdateMeteorStorm(deltaTime);
			return;
		case AttackType.CageTrap:
			UpdateCageTrap(deltaTime);
			return;
		case AttackType.Quake:
			UpdateQuake(deltaTime);
			return;
		case AttackType.BoltSpiral:
			UpdateBoltSpiral(deltaTime);
			return;
		case AttackType.Rupture:
			UpdateSummon();
			return;
		case AttackType.LightningStrikes:
			if (!(stateTimer < 1.2f))
			{
				FinishAttack();
			}
			return;
		case AttackType.Crystal:
			UpdateCrystal(deltaTime);
			return;
		case AttackType.ChainDash:
			UpdateChainDash(deltaTime);
			return;
		case AttackType.Pillars:
			UpdateLightningLines(deltaTime);
			return;
		case AttackType.ShadowLeap:
			UpdateShadowLeap();
			return;
		case AttackType.Nova:
			UpdateAmbush(deltaTime);
			return;
		case AttackType.ToxicDash:
			UpdateToxicDash(deltaTime);
			return;
		case AttackType.Spiral:
			UpdateSporeVolley();
			return;
		case AttackType.ToxicNova:
			UpdateToxicNova();
			return;
		case AttackType.Dash:
			UpdateVines(deltaTime);
			return;
		case AttackType.VineLeap:
			UpdateVineLeap();
			return;
		case AttackType.Comet:
			UpdateFrostBreath(deltaTime);
			return;
		case AttackType.IceMeteors:
			if (!(stateTimer < 1.2f))
			{
				FinishAttack();
			}
			return;
		case AttackType.Frostfall:
			UpdateIceCage(deltaTime);
			return;
		case AttackType.FrostRings:
			UpdateFrostRings();
			return;
		case AttackType.Tremor:
			UpdateIceQuake(deltaTime);
			return;
		case AttackType.IceSlam:
			UpdateIceSlam();
			return;
		case AttackType.Eruption:
			if (!(stateTimer < 1.4f))
			{
				FinishAttack();
			}
			return;
		case AttackType.RageCharge:
			UpdateRageCharge(deltaTime);
			return;
		case AttackType.Icicles:
			UpdateSkySlam();
			return;
		case AttackType.BoltCross:
			UpdateBoltCross();
			return;
		case AttackType.Thunder:
			UpdateThunder(deltaTime);
			return;
		case AttackType.SummonGuards:
			UpdateSummonGuards();
			break;
		}
	}

	/// <summary>
	/// Leap and slam over 1.55 s. num is stateTimer / 1.55. The move fraction runs from 0 at num
	/// 0.25 to 1 at num 0.8, about 0.39 s to 1.24 s, and the boss holds still before and after.
	/// Acceleration follows a sine arc peaking at 500 halfway through. The attack ends when num
	/// reaches 1.
	/// </summary>
	private static void UpdateSlam()
	{
		GameSession session = GameSession.GetInstance();
		float num = stateTimer / 1.55f;
		// Moving from 25 to 80 percent of the time gives players a visible windup and a pause
		// after landing.
		float num2 = MathHelper.Clamp((num - 0.25f) / 0.55f, 0f, 1f);
		CurrentBoss.Position = Vector2.Lerp(leapStart, leapTarget, num2);
		CurrentBoss.Acceleration = MathF.Sin(num2 * (float)Math.PI) * 500f;
		FaceTowards(leapTarget);
		if (!leapLanded && num2 >= 1f)
		{
			leapLanded = true;
			CurrentBoss.Acceleration = 0f;
			Vector2 position = CurrentBoss.Position;
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnMeteorShockwave(position, 1000f, EmberColor, new Color(90, 30, 15), 1.7f);
			particleSystem?.SpawnNovaPulse(position, 900f, EmberColor, 80, 540f, 50, 1.3f);
			particleSystem?.SpawnShockwaveRing(position, 800f, Color.White, 0.6f, 12f);
			session.Camera2?.StartShake(22f, 0.75f);
			// Three rings launched at radii 0, -420 and -840, so at 950 per second they emerge
			// about 0.44 s apart, and each can hit once.
			for (int i = 0; i < 3; i++)
			{
				blastRings.Add(new BlastRing
				{
					Center = position,
					radius = (float)(-i) * 420f,
					maxRadius = 2600f
				});
			}
		}
		if (num >= 1f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Grows every ring by BlastRingSpeed per second and removes it at maxRadius. The loop runs
	/// backwards so RemoveAt does not shift entries still to be visited. Each struct is copied,
	/// edited and written back, because the List indexer returns a copy.
	/// </summary>
	private static void UpdateBlastRings(float deltaTime)
	{
		if (blastRings.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		for (int num = blastRings.Count - 1; num >= 0; num--)
		{
			BlastRing value = blastRings[num];
			value.radius += BlastRingSpeed * deltaTime;
			if (value.radius >= value.maxRadius)
			{
				blastRings.RemoveAt(num);
				continue;
			}
			// Rings at or below radius zero are still waiting to emerge; they only grow.
			if (value.radius > 0f)
			{
				for (int i = 0; i < 2; i++)
				{
					float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
					Vector2 position = value.Center + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * value.radius;
					session.GetParticleSystem()?.SpawnParticles(position, 1, value.icy ? FrostColor : EmberColor, 0.6f);
				}
				// Quake rings paint one fire band from 740 to 1060 once the first of them passes
				// 900. The flag is cleared when a Quake begins, so the second ring of the same
				// quake skips the painting.
				if (value.fromPlayer && !fireRingsPainted && value.radius >= 900f)
				{
					fireRingsPainted = true;
					MarkFireRing(value.Center, 740f, 1060f, 6f);
				}
				if (value.icy && !frostRingsPainted && value.radius >= 900f)
				{
					frostRingsPainted = true;
					MarkFrostRing(value.Center, 740f, 1060f, 6f);
				}
				// Hit test: the player is within 130 of the ring's edge. hitApplied is set before
				// TryHitPlayer, so a ring tries only once even if the hit is refused.
				if (!value.hitApplied && player != null && !player.IsDead2() && Math.Abs(Vector2.Distance(player.Position, value.Center) - value.radius) < BlastRingHitWidth)
				{
					value.hitApplied = true;
					// Fire and frost rings hit at 0.9 of base damage and plain rings at 1.0; the
					// element effects follow only on a landed hit.
					if (TryHitPlayer((value.fromPlayer || value.icy) ? 0.9 : 1.0, player.Position))
					{
						if (value.fromPlayer)
						{
							player.ApplyFireDamage(ScaledDamage(0.12), 4f);
						}
						if (value.icy)
						{
							player.ApplyFrostDamage(ScaledDamage(0.12), 3f);
							player.ApplySlow(0.45f, 2f);
						}
					}
				}
			}
			// The write-back keeps the new radius and flags, since value is a copy.
			blastRings[num] = value;
		}
	}

	public static bool HasBlastRings => blastRings.Count > 0;

	/// <summary>
	/// Public per-tile shade for rendering. For the tile centre it adds a cosine bump for every
	/// emerged ring whose edge is within 280, strongest on the edge and weaker as the ring grows. A
	/// tile exactly on a ring of radius 650 out of 2600 adds 58 × 0.75 = 43.5; the sum is clamped
	/// to 0..80.
	/// </summary>
	public static float GetBlastDamage(int tileX, int tileY)
	{
		float num = GameSession.GetInstance().Grid.GetTileSize();
		Vector2 vector = new Vector2(((float)tileX + 0.5f) * num, ((float)tileY + 0.5f) * num);
		float num2 = 0f;
		for (int i = 0; i < blastRings.Count; i++)
		{
			BlastRing ring = blastRings[i];
			if (!(ring.radius <= 0f))
			{
				float num3 = Vector2.Distance(vector, ring.Center) - ring.radius;
				if (!(num3 < -280f) && !(num3 > 280f))
				{
					float num4 = 1f - ring.radius / ring.maxRadius;
					num2 += MathF.Cos(num3 / 280f * ((float)Math.PI / 2f)) * 58f * num4;
				}
			}
		}
		return MathHelper.Clamp(num2, 0f, 80f);
	}

	/// <summary>
	/// Queues 14 delayed impacts. Eleven are scattered over the arena, landing 0.18 s apart from
	/// 1.1 to 2.9 s. Three fall 150 to 470 from the target at 1.3, 1.6 and 1.9 s.
	/// </summary>
	private static void QueueMeteorRain(Vector2 target)
	{
		TileMap map = GameSession.GetInstance().Grid;
		Vector2 vector = map.GetOrigin();
		float num = map.GetParallax() * 0.92f;
		for (int i = 0; i < 11; i++)
		{
			float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			// Taking the square root of a uniform value spreads the points evenly by area instead
			// of crowding the centre; the radius is 92 percent of the arena's.
			float num3 = MathF.Sqrt((float)random.NextDouble()) * num;
			pulseMarkers.Add(new PulseMarker
			{
				Position = vector + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * num3,
				timer = 1.1f + (float)i * 0.18f
			});
		}
		for (int j = 0; j < 3; j++)
		{
			float num4 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			float num5 = 150f + (float)random.NextDouble() * 320f;
			pulseMarkers.Add(new PulseMarker
			{
				Position = ClampToArena(target + new Vector2(MathF.Cos(num4), MathF.Sin(num4)) * num5, 250f),
				timer = 1.3f + (float)j * 0.3f
			});
		}
	}

	/// <summary>
	/// Counts each marker down. At 0.5 s left it starts the falling effect; at zero it explodes,
	/// leaves a radius-1 fire or frost area for 6 s when flagged, and hits a player within 300.
	/// Frost impacts hit at 1.1 of base damage, the others at 1.4. Exploded markers are removed.
	/// </summary>
	private static void UpdatePulseMarkers(float deltaTime)
	{
		if (pulseMarkers.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		ParticleSystem particleSystem = session.GetParticleSystem();
		for (int num = pulseMarkers.Count - 1; num >= 0; num--)
		{
			PulseMarker value = pulseMarkers[num];
			value.timer -= deltaTime;
			if (!value.warned && value.timer <= 0.5f)
			{
				value.warned = true;
				particleSystem?.SpawnMeteorFallParticles(value.Position + new Vector2(-850f, -850f), value.Position, 26, Color.White, value.frost ? FrostColor : EmberColor);
			}
			if (value.timer <= 0f)
			{
				particleSystem?.SpawnMeteorShockwave(value.Position, 380f, value.frost ? FrostColor : EmberColor, value.frost ? new Color(30, 60, 110) : new Color(90, 30, 15), 1f);
				if (value.frost)
				{
					particleSystem?.SpawnFrostShards(value.Position, 18, Color.LightCyan);
				}
				session.Camera2?.StartShake(6f, 0.25f);
				if (value.delayed)
				{
					MarkFireArea(value.Position, 1, 6f);
				}
				if (value.frost)
				{
					MarkFrostArea(value.Position, 1, 6f);
				}
				Caster player = session.player;
				if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, value.Position) < 300f)
				{
					double scale = (value.frost ? 1.1 : 1.4);
					if (TryHitPlayer(scale, player.Position))
					{
						if (value.delayed)
						{
							player.ApplyFireDamage(ScaledDamage(0.12), 4f);
						}
						if (value.frost)
						{
							player.ApplyFrostDamage(ScaledDamage(0.12), 3f);
							player.ApplySlow(0.4f, 2f);
						}
					}
				}
				pulseMarkers.RemoveAt(num);
			}
			else
			{
				// Markers still counting are written back, because value is a struct copy.
				pulseMarkers[num] = value;
			}
		}
	}

	/// <summary>
	/// The arena radius, read from the grid's GetParallax; ClampToArena, DistanceToEdge and the
	/// arena-wide attacks read the same value.
	/// </summary>
	private static float ArenaRadius => GameSession.GetInstance().Grid.GetParallax();

	/// <summary>
	/// Three beams 120 degrees apart rotate around the boss after a 0.9 s warning. Every 0.3 s the
	/// player is tested against each beam in the boss's frame. The attack ends at 5.5 s.
	/// </summary>
	private static void UpdateOrbitBeams(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		if (!(stateTimer < 0.9f))
		{
			beamAngle += beamSpin * deltaTime;
			beamHitCooldown -= deltaTime;
			Caster player = session.player;
			if (beamHitCooldown <= 0f && player != null && !player.IsDead2())
			{
				beamHitCooldown = 0.3f;
				Vector2 vector = player.Position - CurrentBoss.Position;
				for (int i = 0; i < 3; i++)
				{
					float num = beamAngle + (float)Math.PI * 2f * (float)i / 3f;
					Vector2 vector2 = new Vector2(MathF.Cos(num), MathF.Sin(num));
					float num2 = Vector2.Dot(vector, vector2);
					// The dot product is the player's distance along the beam, which must be from
					// 250 to the arena radius. The 2D cross product is the distance across it,
					// which must be under 110. The loop stops after a landed hit, so at most one
					// beam hits per check.
					if (!(num2 < 250f) && !(num2 > ArenaRadius) && Math.Abs(vector.X * vector2.Y - vector.Y * vector2.X) < 110f && TryHitPlayer(0.45, player.Position))
					{
						break;
					}
				}
			}
		}
		if (stateTimer >= 5.5f)
		{
			CurrentBoss.Controller?.ClearOverride();
			FinishAttack();
		}
	}

	/// <summary>
	/// OrbitBurst: aims for 0.85 s, then dashes at 2700 units per second. It drops a burning trail
	/// spot every 100 units and hits a player within 340 once, at 1.4 of base damage with
	/// knockback.
	/// </summary>
	private static void UpdateFlameDash(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (stateTimer < 0.85f)
		{
			Vector2 vector = ((player != null) ? player.Position : (CurrentBoss.Position + new Vector2(1f, 0f)));
			Vector2 vector2 = vector - CurrentBoss.Position;
			float num = vector2.Length();
			dashDirection = ((num > 1f) ? (vector2 / num) : new Vector2(1f, 0f));
			// The dash overshoots the player (1.7 × distance + 400) but stops 250 short of the
			// arena edge. A player 600 away with the edge 1200 ahead gives min(1420, 950) = 950.
			dashLength = Math.Min(num * 1.7f + 400f, DistanceToEdge(CurrentBoss.Position, dashDirection) - 250f);
			FaceTowards(vector);
			return;
		}
		if (!dashStarted)
		{
			dashStarted = true;
			CurrentBoss.Controller?.PlayOverride(StringTable.xI(), 0.55f, true);
		}
		float num2 = DashSpeed * deltaTime;
		// The final step is shortened so dashTravelled lands exactly on dashLength and the end
		// check fires.
		if (dashTravelled + num2 > dashLength)
		{
			num2 = dashLength - dashTravelled;
		}
		CurrentBoss.Position += dashDirection * num2;
		dashTravelled += num2;
		FaceTowards(CurrentBoss.Position + dashDirection);
		dashTrailDistance += num2;
		// A while loop, so a long frame still drops one spot for every 100 units covered.
		while (dashTrailDistance >= 100f)
		{
			dashTrailDistance -= 100f;
			trails.Add(new Trail
			{
				Position = CurrentBoss.Position,
				lifetime = 2.4f,
				delay = 0f
			});
			session.GetParticleSystem()?.SpawnGlowingExplosionParticles(CurrentBoss.Position, 3, EmberColor, 0.9f);
		}
		if (!dashHit && player != null && !player.IsDead2() && Vector2.Distance(player.Position, CurrentBoss.Position) < 340f)
		{
			dashHit = true;
			if (TryHitPlayer(1.4, player.Position))
			{
				player.ApplyKnockback(dashDirection, 480f);
				session.Camera2?.StartShake(12f, 0.4f);
			}
		}
		if (dashTravelled >= dashLength)
		{
			CurrentBoss.Controller?.ClearOverride();
			session.GetParticleSystem()?.SpawnShockwaveRing(CurrentBoss.Position, 600f, EmberColor, 0.6f, 12f);
			session.Camera2?.StartShake(10f, 0.4f);
			FinishAttack();
		}
	}

	/// <summary>
	/// Each spot lives 2.4 s and hits a player within 170 for 0.35 of base damage, then waits 0.45
	/// s before it can hit again. Each spot keeps its own delay, so overlapping spots can each hit.
	/// </summary>
	private static void UpdateTrails(float deltaTime)
	{
		if (trails.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		for (int num = trails.Count - 1; num >= 0; num--)
		{
			Trail value = trails[num];
			value.lifetime -= deltaTime;
			if (value.lifetime <= 0f)
			{
				trails.RemoveAt(num);
				continue;
			}
			if (random.Next(4) == 0)
			{
				session.GetParticleSystem()?.SpawnUpwardParticles(value.Position, 1, EmberColor, 0.5f, 1f);
			}
			value.delay -= deltaTime;
			if (value.delay <= 0f && player != null && !player.IsDead2() && Vector2.Distance(player.Position, value.Position) < 170f)
			{
				value.delay = 0.45f;
				TryHitPlayer(0.35, player.Position);
			}
			trails[num] = value;
		}
	}

	/// <summary>
	/// Fires bolt rings at 0.4, 0.8 and 1.2 s; the while loop catches up if one frame passes
	/// several thresholds. The attack ends at BarrageDuration.
	/// </summary>
	private static void UpdateBarrage()
	{
		float[] array = new float[3] { 0.4f, 0.8f, 1.2f };
		while (waveIndex < array.Length && stateTimer >= array[waveIndex])
		{
			FireBoltRing(waveIndex);
			waveIndex++;
		}
		if (stateTimer >= BarrageDuration)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Fires a ring of 26 bolts about 13.8 degrees apart, leaving a gap around a random angle, plus
	/// one aimed Rose bolt. Later waves widen the gap (0.34, 0.38 and 0.42 rad either side) and
	/// speed up the bolts (500, 570, 640). Every ninth index gets the final flag.
	/// </summary>
	private static void FireBoltRing(int wave)
	{
		GameSession session = GameSession.GetInstance();
		Vector2 position = CurrentBoss.Position;
		float num = (float)random.NextDouble() * ((float)Math.PI * 2f);
		float num2 = 0.34f + (float)wave * 0.04f;
		BoltEffects.BoltKind modePrimary = wave switch
		{
			0 => BoltEffects.BoltKind.Ember,
			1 => BoltEffects.BoltKind.Arcane,
			_ => BoltEffects.BoltKind.Gold,
		};
		float num3 = 500f + (float)wave * 70f;
		long num4 = ScaledDamage(0.7);
		for (int i = 0; i < 26; i++)
		{
			float num5 = (float)Math.PI * 2f * (float)i / 26f;
			// WrapAngle keeps the difference within -π..π, so the gap also works across the 0/2π
			// seam.
			if (!(Math.Abs(MathHelper.WrapAngle(num5 - num)) < num2))
			{
				Vector2 direction = new Vector2(MathF.Cos(num5), MathF.Sin(num5));
				BoltEffects.FireBolt(position + direction * 260f, direction, num3, modePrimary, num4, 5f, 24f, 0, 0, 0f, 0f, i % 9 == 0);
			}
		}
		Caster player = session.player;
		Vector2 right = ((player != null) ? (player.Position - position) : new Vector2(1f, 0f));
		// The aimed bolt's direction is the raw offset to the player, or +X when there is no
		// player.
		BoltEffects.FireBolt(position, right, 300f, BoltEffects.BoltKind.Rose, ScaledDamage(1.0), 6f, 30f, 0, 0, 0.9f, 0f, true);
		session.GetParticleSystem()?.SpawnNovaPulse(position, 700f, BoltEffects.ColorFor(modePrimary), 50, 480f, 30, 1f);
		session.Camera2?.StartShake(6f, 0.25f);
	}

	/// <summary>
	/// After a 1.25 s warning, five spoke tips race out from spokeOrigin at 1500 per second, from
	/// 300 to the arena radius. The attack ends when the reach meets that radius.
	/// </summary>
	private static void UpdateSweep(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		if (!(stateTimer < 1.25f))
		{
			float num = session.Grid.GetParallax();
			spokeReach = Math.Min(num, spokeReach + SweepSpeed * deltaTime);
			ParticleSystem particleSystem = session.GetParticleSystem();
			Caster player = session.player;
			for (int i = 0; i < 5; i++)
			{
				Vector2 vector = new Vector2(MathF.Cos(spokeAngles[i]), MathF.Sin(spokeAngles[i]));
				Vector2 vector2 = spokeOrigin + vector * spokeReach;
				particleSystem?.SpawnGlowingExplosionParticles(vector2, 2, EmberColor, 0.8f);
				// A spoke raises a pillar each time its reach has grown 450 since its last pillar.
				if (spokeReach - spokePillarReach[i] >= 450f)
				{
					spokePillarReach[i] = spokeReach;
					particleSystem?.SpawnDivinePillar(vector2, 14, EmberColor, CrimsonColor, 430f, 48f);
					particleSystem?.SpawnFireNova(vector2, 220f, 30);
				}
				if (!spokeHit && player != null && !player.IsDead2())
				{
					Vector2 vector3 = player.Position - spokeOrigin;
					float num2 = Vector2.Dot(vector3, vector);
					float num3 = Math.Abs(vector3.X * vector.Y - vector3.Y * vector.X);
					// The player is hit within 150 across a spoke and in the 420-long band just
					// behind the tip. spokeHit is shared by all five spokes, so the whole sweep
					// hits at most once.
					if (num2 > spokeReach - 420f && num2 <= spokeReach && num3 < 150f)
					{
						spokeHit = true;
						TryHitPlayer(1.2, player.Position);
					}
				}
			}
			if (spokeReach >= num)
			{
				session.Camera2?.StartShake(8f, 0.35f);
				FinishAttack();
			}
		}
	}

	/// <summary>
	/// Lance: tracks the player for 0.9 s, then breathes along a fixed direction until 2.6 s.
	/// </summary>
	private static void UpdateFireBreath(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (stateTimer < 0.9f)
		{
			if (player != null && !player.IsDead2())
			{
				Vector2 vector = player.Position - CurrentBoss.Position;
				if (vector != Vector2.Zero)
				{
					vector.Normalize();
					breathDirection = vector;
				}
			}
			FaceTowards(CurrentBoss.Position + breathDirection);
			return;
		}
		// stateTimer − deltaTime < 0.9 holds only on the first frame past the windup, so the
		// animation, burst and starting reach are set once.
		if (stateTimer - deltaTime < 0.9f)
		{
			CurrentBoss.Controller?.PlayOverride(StringTable.yg(), 1.5f + 0.2f, false);
			session.GetParticleSystem()?.SpawnFireNova(CurrentBoss.Position + breathDirection * 450f, 300f, 40);
			session.Camera2?.StartShake(8f, 0.4f);
			breathReach = 400f;
		}
		breathBoltTimer -= deltaTime;
		// Two ember bolts every 0.12 s, spread up to ±0.425 rad around the breath; the while loop
		// fires extra pairs after a long frame.
		while (breathBoltTimer <= 0f)
		{
			breathBoltTimer += 0.12f;
			for (int i = 0; i < 2; i++)
			{
				float num = ((float)random.NextDouble() * 2f - 1f) * 0.5f * 0.85f;
				float num2 = MathF.Atan2(breathDirection.Y, breathDirection.X);
				Vector2 vector2 = new Vector2(MathF.Cos(num2 + num), MathF.Sin(num2 + num));
				BoltEffects.FireBolt(CurrentBoss.Position + vector2 * 420f, vector2, 950f, BoltEffects.BoltKind.Ember, ScaledDamage(0.45), 2.4210527f, 26f, 0, 0, 0f, 0f, false);
			}
		}
		// Fire creeps outward at 1400 per second from 400 to 2300, marking a 4.5 s fire tile every
		// 150 units from the previous reach. At 60 fps the reach grows about 23 per frame, so one
		// tile is marked per frame.
		float num3 = Math.Min(2300f, breathReach + 1400f * deltaTime);
		for (float num4 = breathReach; num4 < num3; num4 += 150f)
		{
			MarkFireAt(CurrentBoss.Position + breathDirection * num4, 4.5f);
		}
		breathReach = num3;
		breathHitCooldown -= deltaTime;
		if (breathHitCooldown <= 0f && player != null && !player.IsDead2())
		{
			breathHitCooldown = 0.35f;
			Vector2 vector3 = player.Position - CurrentBoss.Position;
			float num5 = vector3.Length();
			// Cone hit every 0.35 s: player within 2300 and less than 0.5 rad (about 29 degrees)
			// off the breath line. The Acos input is clamped because rounding can push the dot
			// product past ±1.
			if (num5 > 1f && num5 < 2300f && MathF.Acos(MathHelper.Clamp(Vector2.Dot(vector3 / num5, breathDirection), -1f, 1f)) < 0.5f && TryHitPlayer(0.5, player.Position))
			{
				player.ApplyFireDamage(ScaledDamage(0.12), 4f);
			}
		}
		if (stateTimer >= 2.6f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Queues six eruptions at random arena points, 0.25 s apart from 0.9 s, each with a fire
	/// radius of 1 or 2 tiles, plus a radius-2 eruption at the target at 1.1 s.
	/// </summary>
	private static void QueueFirePillars(Vector2 target)
	{
		TileMap map = GameSession.GetInstance().Grid;
		Vector2 vector = map.GetOrigin();
		float num = map.GetParallax() * 0.9f;
		for (int i = 0; i < 6; i++)
		{
			float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			float num3 = MathF.Sqrt((float)random.NextDouble()) * num;
			shockwaves.Add(new ShockwaveBurst
			{
				Position = vector + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * num3,
				timer = 0.9f + (float)i * 0.25f,
				count = 1 + random.Next(2)
			});
		}
		shockwaves.Add(new ShockwaveBurst
		{
			Position = target,
			timer = 1.1f,
			count = 2
		});
	}

	/// <summary>
	/// At zero each eruption marks a fire area of count tiles for 8 s and shows its effects. It
	/// never hits directly; the damage comes from UpdateFireCells while the player stands on the
	/// burning tiles.
	/// </summary>
	private static void UpdateShockwaves(float deltaTime)
	{
		if (shockwaves.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		for (int num = shockwaves.Count - 1; num >= 0; num--)
		{
			ShockwaveBurst value = shockwaves[num];
			value.timer -= deltaTime;
			if (value.timer > 0f)
			{
				shockwaves[num] = value;
				continue;
			}
			MarkFireArea(value.Position, value.count, 8f);
			session.GetParticleSystem()?.SpawnFireNova(value.Position, 300f + (float)value.count * 120f, 40);
			session.GetParticleSystem()?.SpawnDivinePillar(value.Position, 16, EmberColor, CrimsonColor, 420f, 60f);
			session.Camera2?.StartShake(5f, 0.2f);
			shockwaves.RemoveAt(num);
		}
	}

	/// <summary>
	/// Meteor runs in three phases, with chaseTimer reused as the phase clock. Rise ramps
	/// Acceleration to 400 over 0.8 s. Rain walks the boss toward the arena centre at 630 per
	/// second while dropping 16 markers 0.18 s apart. Fade eases Acceleration back down over 0.8 s
	/// and ends with a fire area under the boss.
	/// </summary>
	private static void UpdateMeteorStorm(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		switch (meteorState)
		{
		case MeteorState.Rise:
			chaseTimer += deltaTime;
			CurrentBoss.Acceleration = 400f * SmoothStep(chaseTimer / 0.8f);
			if (chaseTimer >= 0.8f)
			{
				meteorState = MeteorState.Rain;
				chaseTarget = session.Grid.GetOrigin();
				CurrentBoss.Controller?.PlayOverride(StringTable.yh(), 0.8f, true);
			}
			break;
		case MeteorState.Rain:
		{
			CurrentBoss.Acceleration = 400f;
			Vector2 vector = chaseTarget - CurrentBoss.Position;
			// The boss stops within 60 of the centre, so it does not jitter around it.
			if (vector.Length() > 60f)
			{
				vector.Normalize();
				CurrentBoss.Position += vector * (630f * deltaTime);
				FaceTowards(CurrentBoss.Position + vector);
			}
			meteorDropTimer -= deltaTime;
			if (meteorsLeft > 0 && meteorDropTimer <= 0f)
			{
				meteorDropTimer = 0.18f;
				meteorsLeft--;
				Vector2 vector2 = session.Grid.GetOrigin();
				float num = session.Grid.GetParallax() * 0.9f;
				Vector2 vector3;
				Caster player = session.player;
				// Checked after the decrement, so meteorsLeft 15, 12, 9, 6, 3 and 0 (six of the
				// sixteen) land 120 to 500 from the player. The others scatter over 90 percent of
				// the arena.
				if (meteorsLeft % 3 == 0 && player != null && !player.IsDead2())
				{
					float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
					vector3 = ClampToArena(player.Position + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * (120f + (float)random.NextDouble() * 380f), 250f);
				}
				else
				{
					float num3 = (float)random.NextDouble() * ((float)Math.PI * 2f);
					vector3 = vector2 + new Vector2(MathF.Cos(num3), MathF.Sin(num3)) * (MathF.Sqrt((float)random.NextDouble()) * num);
				}
				pulseMarkers.Add(new PulseMarker
				{
					Position = vector3,
					timer = 0.95f,
					delayed = true
				});
				// The last drop sets a 1.3 s wait, so Fade starts after the queued impacts have
				// mostly landed.
				if (meteorsLeft == 0)
				{
					meteorDropTimer = 1.3f;
				}
			}
			else if (meteorsLeft == 0 && meteorDropTimer <= 0f)
			{
				meteorState = MeteorState.Fade;
				chaseTimer = 0f;
				CurrentBoss.Controller?.PlayOverride(StringTable.yI(), 0.8f, false);
			}
			break;
		}
		case MeteorState.Fade:
			chaseTimer += deltaTime;
			CurrentBoss.Acceleration = 400f * (1f - SmoothStep(chaseTimer / 0.8f));
			if (chaseTimer >= 0.8f)
			{
				CurrentBoss.Acceleration = 0f;
				CurrentBoss.Controller?.ClearOverride();
				session.GetParticleSystem()?.SpawnMeteorShockwave(CurrentBoss.Position, 700f, EmberColor, new Color(90, 30, 15), 1.3f);
				session.Camera2?.StartShake(12f, 0.5f);
				MarkFireArea(CurrentBoss.Position, 1, 5f);
				FinishAttack();
			}
			break;
		}
	}

	/// <summary>
	/// Tracks the player until 0.63 s, then locks the target; the warning ring brightens at that
	/// moment. It strikes at 1.05 s within CageRadius and ends at 1.35 s. A hit adds fire damage
	/// and the aura and cage effects.
	/// </summary>
	private static void UpdateCageTrap(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (stateTimer < 0.63f && player != null && !player.IsDead2())
		{
			cageTarget = player.Position;
		}
		if (stateTimer < 1.05f)
		{
			FaceTowards(cageTarget);
			return;
		}
		// True only on the frame that crosses 1.05 s, so the strike happens once.
		if (stateTimer - deltaTime < 1.05f)
		{
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnImplosion(cageTarget, 420f, 30, VioletColor);
			particleSystem?.SpawnDivinePillar(cageTarget, 20, EmberColor, VioletColor, 500f, 70f);
			if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, cageTarget) < CageRadius && TryHitPlayer(0.8, player.Position))
			{
				player.ApplyHealingAura(1.4f);
				player.ApplyFireDamage(ScaledDamage(0.15), 5f);
				particleSystem?.SpawnCrystalCage(player.Position, 1.4f, EmberColor, 10, 48f, 90f);
				FloatingTextManager.Show(StringTable.akJ(), StringTable.akj(), player.Position + new Vector2(0f, -160f), EmberColor, false, false, null, false, false, 1.6f, false, 0f);
			}
		}
		if (stateTimer >= 1.05f + 0.3f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Winds up for 0.75 s, then launches two fire rings at radii 0 and -350, about 0.37 s apart.
	/// They are flagged fromPlayer, so UpdateBlastRings paints a fire band once they pass 900. The
	/// attack ends at 1.15 s.
	/// </summary>
	private static void UpdateQuake(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		if (stateTimer < 0.75f)
		{
			return;
		}
		if (stateTimer - deltaTime < 0.75f)
		{
			Vector2 position = CurrentBoss.Position;
			session.GetParticleSystem()?.SpawnMeteorShockwave(position, 800f, EmberColor, new Color(90, 30, 15), 1.4f);
			session.Camera2?.StartShake(15f, 0.55f);
			blastRings.Add(new BlastRing
			{
				Center = position,
				radius = 0f,
				maxRadius = 2200f,
				fromPlayer = true
			});
			blastRings.Add(new BlastRing
			{
				Center = position,
				radius = -350f,
				maxRadius = 2200f,
				fromPlayer = true
			});
		}
		if (stateTimer >= 1.15f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// After 1.1 s, fires three bolts 120 degrees apart every 0.09 s, turning the pattern 0.42 rad
	/// per volley to form a spiral, for about 26 volleys before the end at 3.4 s.
	/// </summary>
	private static void UpdateBoltSpiral(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		if (stateTimer < 1.1f)
		{
			return;
		}
		// Two slower aimed bolts fire on the frames that cross 1.6 s and 2.6 s.
		if ((stateTimer - deltaTime < 1.6f && stateTimer >= 1.6f) || (stateTimer - deltaTime < 2.6f && stateTimer >= 2.6f))
		{
			Caster player = session.player;
			Vector2 right = ((player != null) ? (player.Position - CurrentBoss.Position) : new Vector2(1f, 0f));
			BoltEffects.FireBolt(CurrentBoss.Position, right, 320f, BoltEffects.BoltKind.Verdant, ScaledDamage(1.0), 6f, 30f, 0, 0, 0.85f, 0f, true);
		}
		spiralTimer -= deltaTime;
		// spiralTimer starts at 0, so the first volley fires at 1.1 s; the loop adds volleys after
		// long frames.
		while (spiralTimer <= 0f)
		{
			spiralTimer += 0.09f;
			for (int i = 0; i < 3; i++)
			{
				float num = spiralAngle + (float)Math.PI * 2f * (float)i / 3f;
				Vector2 vector = new Vector2(MathF.Cos(num), MathF.Sin(num));
				BoltEffects.FireBolt(CurrentBoss.Position + vector * 300f, vector, 480f, BoltEffects.BoltKind.Ember, ScaledDamage(0.6), 6f, 22f, 0, 0, 0f, 0f, false);
			}
			spiralAngle += 0.42f;
		}
		if (stateTimer >= 3.4f)
		{
			CurrentBoss.Controller?.ClearOverride();
			FinishAttack();
		}
	}

	/// <summary>
	/// Adds one minion up to 160 from origin along each axis, clamped 200 inside the arena, unless
	/// MaxMinions (10) are already tracked. It gets 1.5 percent of the boss's max health (at least
	/// 1), 0.35 of base damage and 1.35 times the boss's base speed. Only a non-null result is
	/// tracked; the spawn effect plays either way.
	/// </summary>
	private static void SummonMinion(Vector2 origin)
	{
		if (CurrentBoss != null && minions.Count < MaxMinions)
		{
			GameSession session = GameSession.GetInstance();
			Vector2 vector = ClampToArena(origin + new Vector2(random.Next(-160, 161), random.Next(-160, 161)), 200f);
			long health = Math.Max(1L, (long)((double)CurrentBoss.MaxHealth * 0.015));
			long damage = ScaledDamage(0.35);
			int speed = (int)Math.Round((double)CurrentBoss.BaseSpeed * 1.35);
			Enemy minion = session.ActiveLevel.QueueMinion(vector, health, speed, damage, -1, 190);
			if (minion != null)
			{
				minions.Add(minion);
			}
			session.GetParticleSystem()?.SpawnImplosion(vector, 180f, 10, VioletColor);
			session.GetParticleSystem()?.SpawnGlowingExplosionParticles(vector, 4, FrostColor, 0.7f);
		}
	}

	/// <summary>
	/// Rupture: three waves at 0.45, 0.85 and 1.25 s, each trying two summons, or three when
	/// enraged, under the MaxMinions cap. The attack ends at 1.5 s.
	/// </summary>
	private static void UpdateSummon()
	{
		float[] array = new float[3] { 0.45f, 0.85f, 1.25f };
		while (summonWave < array.Length && stateTimer >= array[summonWave])
		{
			summonWave++;
			GameSession session = GameSession.GetInstance();
			session.GetParticleSystem()?.SpawnNovaPulse(CurrentBoss.Position, 420f, VioletColor, 24, 380f, 18, 0.8f);
			session.Camera2?.StartShake(4f, 0.2f);
			int num = ((!enraged) ? 2 : 3);
			for (int i = 0; i < num; i++)
			{
				SummonMinion(CurrentBoss.Position);
			}
		}
		if (stateTimer >= SummonDuration)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Queues eight strikes along the line from the boss through the target and 900 beyond,
	/// zig-zagging 220 to 340 to alternate sides. Their timers run 0.14 s apart from 0.75 s, so the
	/// strikes travel outward. Two more land 140 to 460 from the target at 1.0 and 1.35 s.
	/// </summary>
	private static void QueueLightningStrikes(Vector2 target)
	{
		Vector2 vector = target - CurrentBoss.Position;
		float num = vector.Length();
		Vector2 vector2 = ((num > 1f) ? (vector / num) : new Vector2(1f, 0f));
		Vector2 vector3 = new Vector2(0f - vector2.Y, vector2.X);
		float num2 = num + 900f;
		for (int i = 0; i < 8; i++)
		{
			// Evenly spaced from 350 to num2: with the target 1000 away, num2 is 1900 and the
			// strikes sit about 221 apart.
			float num3 = 350f + (num2 - 350f) * (float)i / 7f;
			float num4 = (float)((i % 2 == 0) ? 1 : (-1)) * (220f + (float)random.NextDouble() * 120f);
			bolts.Add(new Bolt
			{
				Position = ClampToArena(CurrentBoss.Position + vector2 * num3 + vector3 * num4, 200f),
				timer = 0.75f + (float)i * 0.14f
			});
		}
		for (int j = 0; j < 2; j++)
		{
			float num5 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			bolts.Add(new Bolt
			{
				Position = ClampToArena(target + new Vector2(MathF.Cos(num5), MathF.Sin(num5)) * (140f + (float)random.NextDouble() * 320f), 200f),
				timer = 1f + (float)j * 0.35f
			});
		}
	}

	/// <summary>
	/// Counts each strike down, glows at 0.25 s left, and at zero hits a player within StrikeRadius
	/// for full base damage plus a 40 percent slow. Struck entries are removed.
	/// </summary>
	private static void UpdateBolts(float deltaTime)
	{
		if (bolts.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		ParticleSystem particleSystem = session.GetParticleSystem();
		for (int num = bolts.Count - 1; num >= 0; num--)
		{
			Bolt value = bolts[num];
			value.timer -= deltaTime;
			if (!value.warned && value.timer <= 0.25f)
			{
				value.warned = true;
				particleSystem?.SpawnGlowingUpwardParticles(value.Position, 6, FrostColor, 1.2f);
			}
			if (value.timer <= 0f)
			{
				particleSystem?.SpawnLightningArc(value.Position + new Vector2(420f, -1100f), value.Position, FrostColor, 1.5f);
				particleSystem?.SpawnLightningArc(value.Position + new Vector2(-260f, -900f), value.Position, Color.White, 1f);
				particleSystem?.SpawnNovaPulse(value.Position, 320f, FrostColor, 24, 380f, 16, 0.8f);
				session.Camera2?.StartShake(5f, 0.2f);
				Caster player = session.player;
				if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, value.Position) < StrikeRadius && TryHitPlayer(1.0, player.Position))
				{
					player.ApplySlow(0.4f, 1.2f);
				}
				bolts.RemoveAt(num);
			}
			else
			{
				bolts[num] = value;
			}
		}
	}

	/// <summary>
	/// Tracks the player until 0.6 s. At 1.0 s it marks a radius-2 crystal area for 8 s and hits a
	/// player within 300, and it ends at 1.3 s.
	/// </summary>
	private static void UpdateCrystal(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (stateTimer < 0.6f && player != null && !player.IsDead2())
		{
			crystalTarget = player.Position;
		}
		if (stateTimer < 1f)
		{
			FaceTowards(crystalTarget);
		}
		else if (stateTimer - deltaTime < 1f)
		{
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnImplosion(crystalTarget, 420f, 26, CrystalColor);
			particleSystem?.SpawnShockwaveRing(crystalTarget, 420f, CrystalColor, 0.5f, 10f);
			MarkCrystalArea(crystalTarget, 2, 8f);
			if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, crystalTarget) < 300f && TryHitPlayer(0.7, player.Position))
			{
				player.ApplyHealingAura(1.6f);
				particleSystem?.SpawnCrystalCage(player.Position, 1.6f, CrystalColor, 10, 48f, 90f);
				FloatingTextManager.Show(StringTable.akK(), StringTable.akk(), player.Position + new Vector2(0f, -160f), CrystalColor, false, false, null, false, false, 1.6f, false, 0f);
			}
		}
		if (stateTimer >= 1.3f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Repeats windup and dash dashesLeft times. Each windup re-aims at the player for 0.5 s, and
	/// each dash runs at 3000 per second and may hit once within 320 with knockback. After the last
	/// dash FinishAttack runs; otherwise the next windup starts where the boss stopped.
	/// </summary>
	private static void UpdateChainDash(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (!chainDashing)
		{
			chainDashWindup += deltaTime;
			Vector2 vector = ((player != null) ? player.Position : (CurrentBoss.Position + new Vector2(1f, 0f)));
			Vector2 vector2 = vector - CurrentBoss.Position;
			float num = vector2.Length();
			chainDashDirection = ((num > 1f) ? (vector2 / num) : new Vector2(1f, 0f));
			// The dash overshoots the player by 420 but stops 220 short of the arena edge.
			chainDashLength = Math.Min(num + 420f, DistanceToEdge(CurrentBoss.Position, chainDashDirection) - 220f);
			FaceTowards(vector);
			if (!(chainDashWindup < 0.5f))
			{
				chainDashing = true;
				chainDashHit = false;
				chainDashTravelled = 0f;
				chainDashSpark = 0f;
				CurrentBoss.Controller?.PlayOverride(StringTable.xI(), 0.5f, true);
			}
			return;
		}
		float num2 = ChainDashSpeed * deltaTime;
		if (chainDashTravelled + num2 > chainDashLength)
		{
			num2 = chainDashLength - chainDashTravelled;
		}
		CurrentBoss.Position += chainDashDirection * num2;
		chainDashTravelled += num2;
		FaceTowards(CurrentBoss.Position + chainDashDirection);
		chainDashSpark += num2;
		while (chainDashSpark >= 130f)
		{
			chainDashSpark -= 130f;
			session.GetParticleSystem()?.SpawnGlowingExplosionParticles(CurrentBoss.Position, 2, FrostColor, 0.7f);
		}
		if (!chainDashHit && player != null && !player.IsDead2() && Vector2.Distance(player.Position, CurrentBoss.Position) < 320f)
		{
			chainDashHit = true;
			if (TryHitPlayer(0.9, player.Position))
			{
				player.ApplyKnockback(chainDashDirection, 380f);
				session.Camera2?.StartShake(9f, 0.3f);
			}
		}
		// The end check uses the exact length thanks to the clipped last step, so dashesLeft drops
		// once per dash.
		if (chainDashTravelled >= chainDashLength)
		{
			dashesLeft--;
			session.GetParticleSystem()?.SpawnNovaPulse(CurrentBoss.Position, 380f, FrostColor, 20, 360f, 14, 0.7f);
			if (dashesLeft <= 0)
			{
				CurrentBoss.Controller?.ClearOverride();
				FinishAttack();
			}
			else
			{
				chainDashing = false;
				chainDashWindup = 0f;
				CurrentBoss.Controller?.PlayOverride(StringTable.xz(), 0.5f, false);
			}
		}
	}

	/// <summary>
	/// Chooses 4 lines, or 5 when enraged, each a full chord of the arena circle. A line passes
	/// through a random point within 550 of the target, clamped 250 inside the edge. Its direction
	/// is spread evenly around the circle with up to 0.5 rad of jitter.
	/// </summary>
	private static void PlanLightningLines(Vector2 target)
	{
		TileMap map = GameSession.GetInstance().Grid;
		Vector2 vector = map.GetOrigin();
		float num = map.GetParallax();
		lineCount = ((!enraged) ? 4 : 5);
		for (int i = 0; i < lineCount; i++)
		{
			float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			Vector2 vector2 = ClampToArena(target + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * ((float)random.NextDouble() * 550f), 250f);
			float num3 = (float)Math.PI * 2f * (float)i / (float)lineCount + (float)random.NextDouble() * 0.5f;
			Vector2 vector3 = new Vector2(MathF.Cos(num3), MathF.Sin(num3));
			Vector2 vector4 = vector2 - vector;
			float num4 = Vector2.Dot(vector4, vector3);
			// Line-circle intersection. With d the point's offset from the centre and b its dot
			// product with the direction, the line meets the circle at -b ± √(b² − |d|² + R²); a
			// point at the centre gives ±R, a full diameter. A non-positive discriminant falls
			// back to R.
			float num5 = num4 * num4 - (vector4.LengthSquared() - num * num);
			float num6 = ((num5 > 0f) ? MathF.Sqrt(num5) : num);
			lineStarts[i] = vector2 + vector3 * (0f - num4 - num6);
			lineEnds[i] = vector2 + vector3 * (0f - num4 + num6);
		}
	}

	/// <summary>
	/// All lines strike together at 1.3 s, and the attack ends at 1.8 s.
	/// </summary>
	private static void UpdateLightningLines(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		if (stateTimer < 1.3f)
		{
			return;
		}
		if (stateTimer - deltaTime < 1.3f)
		{
			ParticleSystem particleSystem = session.GetParticleSystem();
			session.Camera2?.StartShake(10f, 0.4f);
			Caster player = session.player;
			for (int i = 0; i < lineCount; i++)
			{
				particleSystem?.SpawnLightningArc(lineStarts[i], lineEnds[i], FrostColor, 1.6f);
				particleSystem?.SpawnLightningArc(lineStarts[i], lineEnds[i], Color.White, 0.9f);
				if (player == null || player.IsDead2())
				{
					continue;
				}
				Vector2 vector = lineEnds[i] - lineStarts[i];
				float num = vector.Length();
				if (num < 1f)
				{
					continue;
				}
				Vector2 vector2 = vector / num;
				// The player is projected onto the segment and clamped to its ends. Being within
				// LineWidth of that closest point is a hit with a slow, and the loop stops on a
				// landed hit.
				float num2 = MathHelper.Clamp(Vector2.Dot(player.Position - lineStarts[i], vector2), 0f, num);
				if (Vector2.Distance(lineStarts[i] + vector2 * num2, player.Position) < LineWidth && TryHitPlayer(1.1, player.Position))
				{
					player.ApplySlow(0.5f, 1.5f);
					break;
				}
			}
		}
		if (stateTimer >= 1.8f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Uses the slam's timing over 1.25 s, moving from 0.31 to 1.0 s with a 460 Acceleration arc.
	/// Landing starts seven seconds of darkness through darknessTimer and fires three aimed bolts
	/// at 260, 320 and 380; only the first has the last flag set.
	/// </summary>
	private static void UpdateShadowLeap()
	{
		GameSession session = GameSession.GetInstance();
		float num = stateTimer / 1.25f;
		float num2 = MathHelper.Clamp((num - 0.25f) / 0.55f, 0f, 1f);
		CurrentBoss.Position = Vector2.Lerp(shadowLeapStart, shadowLeapTarget, num2);
		CurrentBoss.Acceleration = MathF.Sin(num2 * (float)Math.PI) * 460f;
		FaceTowards(shadowLeapTarget);
		if (!shadowLeapLanded && num2 >= 1f)
		{
			shadowLeapLanded = true;
			CurrentBoss.Acceleration = 0f;
			darknessTimer = DarknessDuration;
			Vector2 position = CurrentBoss.Position;
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnImplosion(position, 900f, 60, VioletColor);
			particleSystem?.SpawnNovaPulse(position, 700f, VioletColor, 40, 420f, 26, 1f);
			session.Camera2?.StartShake(9f, 0.4f);
			FloatingTextManager.Show(StringTable.akL(), StringTable.akl(), position + new Vector2(0f, -400f), VioletColor, false, false, null, false, false, 1.8f, false, 0f);
			Caster player = session.player;
			Vector2 direction = ((player != null) ? (player.Position - position) : new Vector2(1f, 0f));
			for (int i = 0; i < 3; i++)
			{
				BoltEffects.FireBolt(position, direction, 260f + (float)i * 60f, BoltEffects.BoltKind.Arcane, ScaledDamage(0.8), 6f, 26f, 0, 0, 0.8f, 0f, i == 0);
			}
		}
		if (num >= 1f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Scene tint override. During darkness it returns a near-black colour; in the last second it
	/// blends toward a lighter purple as darknessTimer falls, reaching halfway at 0.5 s left.
	/// Otherwise an Ultimate fight gets a red tint, darker in phase two, and every other case
	/// returns null.
	/// </summary>
	public static Color? GetAmbientColor
	{
		get
		{
			if (darknessTimer > 0f)
			{
				Color color = new Color(9, 7, 20);
				if (darknessTimer >= 1f)
				{
					return color;
				}
				return Color.Lerp(new Color(30, 24, 46), color, darknessTimer);
			}
			if (HasBoss && bossKind == BossKind.Ultimate)
			{
				return phaseTwo ? new Color(30, 8, 12) : new Color(34, 16, 18);
			}
			return null;
		}
	}

	/// <summary>
	/// Sets a crystal tile. It skips tiles outside the grid, tiles whose grid value is nonzero and
	/// tiles already burning. An existing crystal keeps the longer of its remaining time and the
	/// new duration.
	/// </summary>
	private static void MarkCrystalCell(Point cell, float duration)
	{
		TileMap map = GameSession.GetInstance().Grid;
		if (cell.X < 0 || cell.Y < 0 || cell.X >= map.GetWidth() || cell.Y >= map.GetHeight())
		{
			return;
		}
		if (map.grid[cell.X, cell.Y] != 0)
		{
			return;
		}
		if (fireCells.ContainsKey(cell))
		{
			return;
		}
		if (!crystalCells.TryGetValue(cell, out var value) || !(value >= duration))
		{
			crystalCells[cell] = duration;
		}
	}

	/// <summary>
	/// Marks a rough disc of tiles around the tile that contains center. The test i² + j² ≤ r² + 1
	/// gives 9 tiles for radius 1, 21 for radius 2 and 37 for radius 3; the fire and frost area
	/// markers use the same shape.
	/// </summary>
	private static void MarkCrystalArea(Vector2 center, int radius, float duration)
	{
		float num = GameSession.GetInstance().Grid.GetTileSize();
		Point origin = new Point((int)(center.X / num), (int)(center.Y / num));
		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				if (i * i + j * j <= radius * radius + 1)
				{
					MarkCrystalCell(new Point(origin.X + i, origin.Y + j), duration);
				}
			}
		}
	}

	/// <summary>
	/// Ages every crystal tile and slows a player standing on one by 45 percent every 0.5 s.
	/// </summary>
	private static void UpdateCrystalCells(float deltaTime)
	{
		if (crystalCells.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		// Keys are copied first because a Dictionary cannot be changed while it is enumerated. The
		// buffer is shared with the fire and frost updaters, which works because they run one
		// after another.
		cellKeysBuffer.Clear();
		foreach (KeyValuePair<Point, float> item in crystalCells)
		{
			cellKeysBuffer.Add(item.Key);
		}
		foreach (Point item2 in cellKeysBuffer)
		{
			float num = crystalCells[item2] - deltaTime;
			if (num <= 0f)
			{
				crystalCells.Remove(item2);
			}
			else
			{
				crystalCells[item2] = num;
			}
		}
		Caster player = session.player;
		if (player != null && !player.IsDead2())
		{
			float num2 = session.Grid.GetTileSize();
			Point item3 = new Point((int)(player.Position.X / num2), (int)(player.Position.Y / num2));
			if (crystalCells.ContainsKey(item3))
			{
				crystalDamageTimer -= deltaTime;
				if (crystalDamageTimer <= 0f)
				{
					crystalDamageTimer = 0.5f;
					player.ApplySlow(0.45f, 0.7f);
				}
			}
			else
			{
				// Stepping off crystal zeroes the timer, so the next step onto one slows at once.
				crystalDamageTimer = 0f;
			}
		}
	}

	/// <summary>
	/// Public crystal-tile query, paired with GetTileColor.
	/// </summary>
	public static bool IsTileMarked(int tileX, int tileY)
	{
		return crystalCells.ContainsKey(new Point(tileX, tileY));
	}

	/// <summary>
	/// Crystal tint for a tile: a pale blue-white that shimmers between 84 and 100 percent with
	/// time and tile position, and blends back to white over the last 0.8 s. An unmarked tile reads
	/// a duration of 0 and so returns plain white.
	/// </summary>
	public static Color GetTileColor(int tileX, int tileY)
	{
		crystalCells.TryGetValue(new Point(tileX, tileY), out var value);
		float num = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
		float num2 = 0.92f + 0.08f * MathF.Sin(num * 3f + (float)tileX * 2.1f + (float)tileY * 1.3f);
		float weight = ((value < 0.8f) ? (value / 0.8f) : 1f);
		Color sourceColor = new Color((int)(200f * num2), (int)(205f * num2), (int)(235f * num2));
		return Color.Lerp(Color.White, sourceColor, weight);
	}

	/// <summary>
	/// Follows the crystal and frost rules except that nothing blocks fire; frost and crystal skip
	/// burning tiles instead.
	/// </summary>
	private static void MarkFireCell(Point cell, float duration)
	{
		TileMap map = GameSession.GetInstance().Grid;
		if (cell.X < 0 || cell.Y < 0 || cell.X >= map.GetWidth() || cell.Y >= map.GetHeight())
		{
			return;
		}
		if (map.grid[cell.X, cell.Y] != 0)
		{
			return;
		}
		if (!fireCells.TryGetValue(cell, out var value) || !(value >= duration))
		{
			fireCells[cell] = duration;
		}
	}

	/// <summary>
	/// Marks the single tile that contains position.
	/// </summary>
	private static void MarkFireAt(Vector2 position, float duration)
	{
		float num = GameSession.GetInstance().Grid.GetTileSize();
		MarkFireCell(new Point((int)(position.X / num), (int)(position.Y / num)), duration);
	}

	private static void MarkFireArea(Vector2 center, int radius, float duration)
	{
		float num = GameSession.GetInstance().Grid.GetTileSize();
		Point origin = new Point((int)(center.X / num), (int)(center.Y / num));
		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				if (i * i + j * j <= radius * radius + 1)
				{
					MarkFireCell(new Point(origin.X + i, origin.Y + j), duration);
				}
			}
		}
	}

	/// <summary>
	/// Marks every tile whose centre lies between innerRadius and outerRadius from center, scanning
	/// a square one tile larger than the outer radius.
	/// </summary>
	private static void MarkFireRing(Vector2 center, float innerRadius, float outerRadius, float duration)
	{
		float num = GameSession.GetInstance().Grid.GetTileSize();
		int num2 = (int)(outerRadius / num) + 1;
		Point point = new Point((int)(center.X / num), (int)(center.Y / num));
		for (int i = -num2; i <= num2; i++)
		{
			for (int j = -num2; j <= num2; j++)
			{
				float num3 = Vector2.Distance(new Vector2(((float)point.X + (float)i + 0.5f) * num, ((float)point.Y + (float)j + 0.5f) * num), center);
				if (num3 >= innerRadius && num3 <= outerRadius)
				{
					MarkFireCell(new Point(point.X + i, point.Y + j), duration);
				}
			}
		}
	}

	/// <summary>
	/// Ages burning tiles. Every 0.5 s while the player stands on one, it tries a hit of 0.3 ×
	/// BiomeData.Armor of base damage and, if the hit lands, adds fire damage of 0.1 × Armor.
	/// Stepping off resets the timer, so the next burning tile hurts at once.
	/// </summary>
	private static void UpdateFireCells(float deltaTime)
	{
		if (fireCells.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		cellKeysBuffer.Clear();
		foreach (KeyValuePair<Point, float> item in fireCells)
		{
			cellKeysBuffer.Add(item.Key);
		}
		foreach (Point item2 in cellKeysBuffer)
		{
			float num = fireCells[item2] - deltaTime;
			if (num <= 0f)
			{
				fireCells.Remove(item2);
			}
			else
			{
				fireCells[item2] = num;
			}
		}
		Caster player = session.player;
		if (player == null || player.IsDead2())
		{
			return;
		}
		float num2 = session.Grid.GetTileSize();
		Point item3 = new Point((int)(player.Position.X / num2), (int)(player.Position.Y / num2));
		if (fireCells.ContainsKey(item3))
		{
			fireDamageTimer -= deltaTime;
			if (fireDamageTimer <= 0f)
			{
				fireDamageTimer = 0.5f;
				double num3 = BiomeData.Armor;
				if (TryHitPlayer(0.3 * num3, player.Position))
				{
					player.ApplyFireDamage(ScaledDamage(0.1 * num3), 3f);
				}
			}
		}
		else
		{
			fireDamageTimer = 0f;
		}
	}

	/// <summary>
	/// True while any blast ring or any fire, crystal or frost tile exists; pending markers,
	/// eruptions, strikes, trails and shards are not counted.
	/// </summary>
	public static bool HasHazards
	{
		get
		{
			if (blastRings.Count <= 0 && fireCells.Count <= 0 && crystalCells.Count <= 0)
			{
				return frostCells.Count > 0;
			}
			return true;
		}
	}

	public static bool IsTrailMarked(int tileX, int tileY)
	{
		return fireCells.ContainsKey(new Point(tileX, tileY));
	}

	/// <summary>
	/// Fire tile tint that flickers between 72 and 100 percent with time and position, and dims
	/// toward 35 percent over the final 0.9 s; 0.45 s left gives 0.675 before flicker.
	/// </summary>
	public static Color GetTrailColor(int tileX, int tileY)
	{
		fireCells.TryGetValue(new Point(tileX, tileY), out var value);
		float num = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
		float num2 = 0.86f + 0.14f * MathF.Sin(num * 5f + (float)tileX * 1.7f + (float)tileY * 2.3f);
		float num3 = ((value < 0.9f) ? (0.35f + 0.65f * (value / 0.9f)) : 1f);
		float num4 = num2 * num3;
		return new Color((int)(255f * num4), (int)(240f * num4), (int)(235f * num4));
	}

	/// <summary>
	/// Runs once per boss, on death with Health at or below zero. It plays large effects and shows
	/// a defeat text and message for the kind, then clears darkness. It reads CurrentBoss before
	/// UpdateBoss nulls it.
	/// </summary>
	private static void HandleBossDefeated()
	{
		defeatHandled = true;
		GameSession session = GameSession.GetInstance();
		Vector2 position = CurrentBoss.Position;
		ParticleSystem particleSystem = session.GetParticleSystem();
		particleSystem?.SpawnNovaPulse(position, 1800f, Color.White, 120, 640f, 80, 1.6f);
		particleSystem?.SpawnMeteorShockwave(position, 1400f, EmberColor, new Color(90, 30, 15), 1.8f);
		particleSystem?.SpawnShockwaveRing(position, 2200f, CrimsonColor, 1.1f, 22f);
		particleSystem?.SpawnDivinePillar(position, 100, Color.White, EmberColor, 1600f, 240f);
		particleSystem?.SpawnImplosion(position, 900f, 60, VioletColor);
		session.Camera2?.StartShake(24f, 1f);
		FloatingTextManager.Show(StringTable.akP(), bossKind switch
		{
			BossKind.Ember => StringTable.akM(),
			BossKind.Glacial => StringTable.akm(),
			BossKind.Verdant => StringTable.akN(),
			BossKind.Radiant => StringTable.akn(),
			BossKind.Ultimate => StringTable.akO(),
			_ => StringTable.ako(),
		}, position + new Vector2(0f, -600f), new Color(255, 215, 100), false, false, null, false, false, 2.6f, false, 0f);
		session.Messages.Add(bossKind switch
		{
			BossKind.Ember => StringTable.akp(),
			BossKind.Glacial => StringTable.akQ(),
			BossKind.Verdant => StringTable.akq(),
			BossKind.Radiant => StringTable.akR(),
			BossKind.Ultimate => StringTable.akr(),
			_ => StringTable.akS(),
		});
		session.MessageTimes.Add(0f);
		darknessTimer = 0f;
		// Every tracked minion still alive is sent through TakeHit and the list is emptied, so
		// summons do not outlive the fight; the reward follows unless the fight was started
		// without one.
		foreach (Enemy item in minions)
		{
			if (item != null && item.IsAlive())
			{
				session.GetParticleSystem()?.SpawnImplosion(item.Position, 160f, 8, VioletColor);
				item.TakeHit(2305843009213693951L, EvvaBex.ElementType.None, null, true, null, 1f, false, null, false);
			}
		}
		minions.Clear();
		if (!noReward)
		{
			GrantReward(session, position);
		}
	}

	/// <summary>
	/// Gold is 2500 + 250 per boss level, doubled for Ultimate: level 10 gives 5000, or 10000. With
	/// fewer than 50 items the player gets a godly item of the boss level; with 50 or more, 2000
	/// extra gold instead. MaxLives rises by one while it is below MaxRerolls.
	/// </summary>
	private static void GrantReward(GameSession session, Vector2 position)
	{
		Color color = new Color(255, 215, 100);
		int num = 2500 + bossLevel * 250;
		if (bossKind == BossKind.Ultimate)
		{
			num *= 2;
		}
		string text2;
		if (session.LocalPlayer.Items.Count < 50)
		{
			IItem item = ItemFactory.CreateItemOfRarity(bossLevel, EvvaBex.Interfaces.rarity.GODLY, false);
			session.LocalPlayer.Items.Add(item);
			session.CloseOverlay();
			text2 = StringTable.aks() + item.Name + StringTable.akT() + num + StringTable.iV();
		}
		else
		{
			num += 2000;
			text2 = StringTable.akt() + num + StringTable.akU();
		}
		session.LocalPlayer.Gold += num;
		if (session.MaxLives < session.MaxRerolls)
		{
			session.MaxLives++;
			text2 += StringTable.aku();
		}
		session.Messages.Add(text2);
		session.MessageTimes.Add(0f);
		FloatingTextManager.Show(StringTable.akV(), StringTable.akv(), position + new Vector2(0f, -350f), color, false, false, null, false, false, 2.2f, false, 0f);
		session.GetParticleSystem()?.SpawnDivinePillar(position, 60, Color.White, color, 900f, 120f);
		session.GetParticleSystem()?.SpawnGlowingUpwardParticles(position, 30, color, 3f);
	}

	/// <summary>
	/// Nova runs in three steps on stateTimer. Step 0 fades the boss out over 0.7 s while
	/// ambushTarget follows the player until 0.525 s. Step 1 waits unseen until 1.25 s. Step 2
	/// brings the boss back at the target, clamped 300 inside, and hits a player still within
	/// AmbushRadius of that target, adding poison on a hit. The attack ends at 1.75 s.
	/// </summary>
	private static void UpdateAmbush(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (ambushStep == 0)
		{
			CurrentBoss.FadeAmount = 1f - MathHelper.Clamp(stateTimer / 0.7f, 0f, 1f);
			if (stateTimer < 0.525f && player != null && !player.IsDead2())
			{
				ambushTarget = player.Position;
			}
			if (random.Next(2) == 0)
			{
				session.GetParticleSystem()?.SpawnCustomParticle(CurrentBoss.Position + new Vector2(((float)random.NextDouble() - 0.5f) * 280f, ((float)random.NextDouble() - 0.5f) * 280f), new Vector2(0f, -80f), 0.5f, MintColor, 9f, 1f, 0f);
			}
			if (stateTimer >= 0.7f)
			{
				ambushStep = 1;
				CurrentBoss.FadeAmount = 0f;
				PlayVanishEffect(CurrentBoss.Position);
			}
		}
		else if (ambushStep == 1)
		{
			if (stateTimer >= 1.25f)
			{
				ambushStep = 2;
				CurrentBoss.Position = ClampToArena(ambushTarget, 300f);
				CurrentBoss.ClearPath();
				CurrentBoss.FadeAmount = 1f;
				FacePlayer();
				CurrentBoss.Controller?.PlayOverride(StringTable.yG(), 0.45f, false);
				PlayAppearEffect(CurrentBoss.Position);
				session.GetParticleSystem()?.SpawnNovaPulse(CurrentBoss.Position, 520f, ToxicColor, 40, 420f, 26, 1f);
				session.Camera2?.StartShake(10f, 0.35f);
				if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, ambushTarget) < AmbushRadius && TryHitPlayer(1.3, player.Position))
				{
					PoisonPlayer();
				}
			}
		}
		else if (stateTimer >= 1.75f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Verdant version of the chain dash: 0.4 s aiming windups and dashes at 3400 per second that
	/// overshoot the player by 500 and stop 220 short of the edge. Each dash can hit once within
	/// 300, adding poison and knockback.
	/// </summary>
	private static void UpdateToxicDash(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (!toxicDashing)
		{
			toxicDashWindup += deltaTime;
			Vector2 vector = ((player != null) ? player.Position : (CurrentBoss.Position + new Vector2(1f, 0f)));
			Vector2 vector2 = vector - CurrentBoss.Position;
			float num = vector2.Length();
			toxicDashDirection = ((num > 1f) ? (vector2 / num) : new Vector2(1f, 0f));
			toxicDashLength = Math.Min(num + 500f, DistanceToEdge(CurrentBoss.Position, toxicDashDirection) - 220f);
			FaceTowards(vector);
			if (!(toxicDashWindup < 0.4f))
			{
				toxicDashing = true;
				toxicDashHit = false;
				toxicDashTravelled = 0f;
				toxicDashSpark = 0f;
				CurrentBoss.Controller?.PlayOverride(StringTable.xI(), 0.5f, true);
			}
			return;
		}
		float num2 = ToxicDashSpeed * deltaTime;
		if (toxicDashTravelled + num2 > toxicDashLength)
		{
			num2 = toxicDashLength - toxicDashTravelled;
		}
		CurrentBoss.Position += toxicDashDirection * num2;
		toxicDashTravelled += num2;
		FaceTowards(CurrentBoss.Position + toxicDashDirection);
		toxicDashSpark += num2;
		while (toxicDashSpark >= 110f)
		{
			toxicDashSpark -= 110f;
			session.GetParticleSystem()?.SpawnCustomParticle(CurrentBoss.Position, Vector2.Zero, 0.4f, MintColor, 12f, 1f, 0f);
			session.GetParticleSystem()?.SpawnGlowingExplosionParticles(CurrentBoss.Position, 2, ToxicColor, 0.6f);
		}
		if (!toxicDashHit && player != null && !player.IsDead2() && Vector2.Distance(player.Position, CurrentBoss.Position) < 300f)
		{
			toxicDashHit = true;
			if (TryHitPlayer(0.8, player.Position))
			{
				PoisonPlayer();
				player.ApplyKnockback(toxicDashDirection, 300f);
				session.Camera2?.StartShake(8f, 0.25f);
			}
		}
		if (toxicDashTravelled >= toxicDashLength)
		{
			toxicDashesLeft--;
			session.GetParticleSystem()?.SpawnNovaPulse(CurrentBoss.Position, 340f, MintColor, 18, 340f, 12, 0.6f);
			if (toxicDashesLeft <= 0)
			{
				CurrentBoss.Controller?.ClearOverride();
				FinishAttack();
			}
			else
			{
				toxicDashing = false;
				toxicDashWindup = 0f;
				CurrentBoss.Controller?.PlayOverride(StringTable.yK(), 0.4f, false);
			}
		}
	}

	/// <summary>
	/// Spiral: three spore fans at 0.35, 0.7 and 1.05 s, each re-aimed at the player; the attack
	/// ends at 1.5 s.
	/// </summary>
	private static void UpdateSporeVolley()
	{
		float[] array = new float[3] { 0.35f, 0.7f, 1.05f };
		while (sporeWave < array.Length && stateTimer >= array[sporeWave])
		{
			FireSporeFan();
			sporeWave++;
		}
		if (stateTimer >= 1.5f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Adds five shards at 0.17 rad steps centred on the player's direction, spanning ±0.34 rad.
	/// They start 260 out and fly at ShardSpeed for up to 3 s.
	/// </summary>
	private static void FireSporeFan()
	{
		Caster player = GameSession.GetInstance().player;
		Vector2 vector = ((player != null) ? player.Position : (CurrentBoss.Position + new Vector2(1f, 0f))) - CurrentBoss.Position;
		if (vector == Vector2.Zero)
		{
			vector = new Vector2(1f, 0f);
		}
		vector.Normalize();
		FaceTowards(CurrentBoss.Position + vector);
		float num = MathF.Atan2(vector.Y, vector.X);
		for (int i = 0; i < 5; i++)
		{
			float num2 = num + (float)(i - 2) * 0.17f;
			Vector2 vector2 = new Vector2(MathF.Cos(num2), MathF.Sin(num2));
			shards.Add(new Shard
			{
				Position = CurrentBoss.Position + vector2 * 260f,
				Velocity = vector2 * ShardSpeed,
				lifetime = 3f
			});
		}
		GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(CurrentBoss.Position + vector * 260f, 6, ToxicColor, 0.8f);
	}

	/// <summary>
	/// Moves each shard and removes it when its life ends, when it leaves the arena circle or when
	/// it touches the player.
	/// </summary>
	private static void UpdateShards(float deltaTime)
	{
		if (shards.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		for (int num = shards.Count - 1; num >= 0; num--)
		{
			Shard value = shards[num];
			value.Position += value.Velocity * deltaTime;
			value.lifetime -= deltaTime;
			if (random.Next(3) == 0)
			{
				session.GetParticleSystem()?.SpawnCustomParticle(value.Position, Vector2.Zero, 0.3f, ToxicColor, 6f, 1f, 0f);
			}
			bool flag = value.lifetime <= 0f;
			// The arena-exit test runs only when a grid exists with a positive radius.
			if (!flag && session.Grid != null && session.Grid.GetParallax() > 0f)
			{
				flag = Vector2.Distance(value.Position, session.Grid.GetOrigin()) > session.Grid.GetParallax();
			}
			// A shard that reaches the player is spent even if TryHitPlayer refuses the hit.
			if (!flag && player != null && !player.IsDead2() && Vector2.Distance(player.Position, value.Position) < ShardHitRadius)
			{
				flag = true;
				if (TryHitPlayer(0.5, player.Position))
				{
					PoisonPlayer();
				}
			}
			if (flag)
			{
				shards.RemoveAt(num);
			}
			else
			{
				shards[num] = value;
			}
		}
	}

	/// <summary>
	/// Detonates once at 0.45 s: three rings at radii 0, -380 and -760, and twelve shards in an
	/// even circle flying at 760 per second. The attack ends at 1.5 s.
	/// </summary>
	private static void UpdateToxicNova()
	{
		GameSession session = GameSession.GetInstance();
		if (!toxicNovaDone && stateTimer >= 0.45f)
		{
			toxicNovaDone = true;
			Vector2 position = CurrentBoss.Position;
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnNovaPulse(position, 900f, MintColor, 70, 520f, 50, 1.3f);
			particleSystem?.SpawnShockwaveRing(position, 1000f, ToxicColor, 0.8f, 14f);
			particleSystem?.SpawnGlowingUpwardParticles(position, 26, MintColor, 3f);
			session.Camera2?.StartShake(14f, 0.5f);
			for (int i = 0; i < 3; i++)
			{
				blastRings.Add(new BlastRing
				{
					Center = position,
					radius = (float)(-i) * 380f,
					maxRadius = 2300f
				});
			}
			for (int j = 0; j < 12; j++)
			{
				float num = (float)Math.PI * 2f * (float)j / 12f;
				Vector2 vector = new Vector2(MathF.Cos(num), MathF.Sin(num));
				shards.Add(new Shard
				{
					Position = position + vector * 260f,
					Velocity = vector * 760f,
					lifetime = 3f
				});
			}
			// Zeroing the teleport cooldown lets the next Attack-state frame start a teleport,
			// still subject to the 600 distance check.
			teleportCooldown = 0f;
		}
		if (stateTimer >= 1.5f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Lays four parallel vine lanes in a random direction, spaced 460 apart across it and centred
	/// on the target, at offsets −690, −230, 230 and 690. Each lane runs from 150 short of the
	/// arena edge behind to 150 short of the edge ahead.
	/// </summary>
	private static void PlanVines(Vector2 target)
	{
		float num = (float)random.NextDouble() * ((float)Math.PI * 2f);
		Vector2 vector = new Vector2(MathF.Cos(num), MathF.Sin(num));
		Vector2 vector2 = new Vector2(0f - vector.Y, vector.X);
		vineCount = VineCount;
		for (int i = 0; i < vineCount; i++)
		{
			Vector2 vector3 = target + vector2 * (((float)i - (float)(vineCount - 1) / 2f) * 460f);
			float num2 = DistanceToEdge(vector3, -vector) - 150f;
			float num3 = DistanceToEdge(vector3, vector) - 150f;
			vineStarts[i] = vector3 - vector * Math.Max(0f, num2);
			vineEnds[i] = vector3 + vector * Math.Max(0f, num3);
			vineProgress[i] = 0f;
			vineHit[i] = false;
		}
	}

	/// <summary>
	/// After 1.1 s each vine grows from start to end at 2800 per second. Each tip can hit a player
	/// within VineHitRadius once, adding poison on a hit. flag stays true while any vine is
	/// unfinished, so the attack ends once all are grown and at least 1.5 s have passed.
	/// </summary>
	private static void UpdateVines(float deltaTime)
	{
		if (stateTimer < 1.1f)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		bool flag = false;
		for (int i = 0; i < vineCount; i++)
		{
			if (vineProgress[i] >= 1f)
			{
				continue;
			}
			float num = Vector2.Distance(vineStarts[i], vineEnds[i]);
			if (num < 1f)
			{
				vineProgress[i] = 1f;
				continue;
			}
			flag = true;
			// Seconds since this vine began, with vine i starting 0.12 × i s late; a 2800-long
			// vine takes 1 s to grow.
			float num2 = stateTimer - 1.1f - (float)i * 0.12f;
			if (num2 < 0f)
			{
				continue;
			}
			float num3 = vineProgress[i];
			vineProgress[i] = Math.Min(1f, num2 * VineSpeed / num);
			Vector2 tip = Vector2.Lerp(vineStarts[i], vineEnds[i], vineProgress[i]);
			if (vineProgress[i] > num3)
			{
				session.GetParticleSystem()?.SpawnCustomParticle(tip, Vector2.Zero, 0.35f, MintColor, 11f, 1f, 0f);
				if (random.Next(2) == 0)
				{
					session.GetParticleSystem()?.SpawnGlowingExplosionParticles(tip, 1, ToxicColor, 0.5f);
				}
			}
			if (!vineHit[i] && player != null && !player.IsDead2() && Vector2.Distance(player.Position, tip) < VineHitRadius)
			{
				vineHit[i] = true;
				if (TryHitPlayer(0.9, player.Position))
				{
					PoisonPlayer();
				}
			}
		}
		if (!flag && stateTimer >= 1.5f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// One-second leap, moving from 20 to 80 percent of the time with a 420 Acceleration arc.
	/// Landing hits a player within VineLeapRadius at 1.5 of base damage, poisons, and heals the
	/// boss as if from damage of that same factor.
	/// </summary>
	private static void UpdateVineLeap()
	{
		GameSession session = GameSession.GetInstance();
		float num = stateTimer / 1f;
		float num2 = MathHelper.Clamp((num - 0.2f) / 0.6f, 0f, 1f);
		CurrentBoss.Position = Vector2.Lerp(vineLeapStart, vineLeapTarget, num2);
		CurrentBoss.Acceleration = MathF.Sin(num2 * (float)Math.PI) * 420f;
		FaceTowards(vineLeapTarget);
		if (!vineLeapLanded && num2 >= 1f)
		{
			vineLeapLanded = true;
			CurrentBoss.Acceleration = 0f;
			Vector2 position = CurrentBoss.Position;
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnShockwaveRing(position, 800f, ToxicColor, 0.7f, 12f);
			particleSystem?.SpawnNovaPulse(position, 700f, MintColor, 50, 480f, 36, 1.1f);
			particleSystem?.SpawnGlowingUpwardParticles(position, 18, ToxicColor, 2.4f);
			session.Camera2?.StartShake(16f, 0.5f);
			Caster player = session.player;
			if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, position) < VineLeapRadius && TryHitPlayer(1.5, player.Position))
			{
				PoisonPlayer();
				HealBossFrom(ScaledDamage(1.5), player.Position);
			}
		}
		if (num >= 1f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Frost version of UpdateFireBreath with the same timings and cone. Its bolts are frost at 0.4
	/// of base damage, it lays frost tiles instead of fire, and a cone hit also slows by half.
	/// </summary>
	private static void UpdateFrostBreath(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (stateTimer < 0.9f)
		{
			if (player != null && !player.IsDead2())
			{
				Vector2 vector = player.Position - CurrentBoss.Position;
				if (vector != Vector2.Zero)
				{
					vector.Normalize();
					breathDirection = vector;
				}
			}
			FaceTowards(CurrentBoss.Position + breathDirection);
			return;
		}
		if (stateTimer - deltaTime < 0.9f)
		{
			CurrentBoss.Controller?.PlayOverride(StringTable.yg(), 1.5f + 0.2f, false);
			session.GetParticleSystem()?.SpawnSnowflakeBurst(CurrentBoss.Position + breathDirection * 450f, 320f, FrostColor, 6);
			session.Camera2?.StartShake(8f, 0.4f);
			breathReach = 400f;
		}
		breathBoltTimer -= deltaTime;
		while (breathBoltTimer <= 0f)
		{
			breathBoltTimer += 0.12f;
			for (int i = 0; i < 2; i++)
			{
				float num = ((float)random.NextDouble() * 2f - 1f) * 0.5f * 0.85f;
				float num2 = MathF.Atan2(breathDirection.Y, breathDirection.X);
				Vector2 vector2 = new Vector2(MathF.Cos(num2 + num), MathF.Sin(num2 + num));
				BoltEffects.FireBolt(CurrentBoss.Position + vector2 * 420f, vector2, 950f, BoltEffects.BoltKind.Frost, ScaledDamage(0.4), 2.4210527f, 26f, 0, 0, 0f, 0f, false);
			}
		}
		float num3 = Math.Min(2300f, breathReach + 1400f * deltaTime);
		for (float num4 = breathReach; num4 < num3; num4 += 150f)
		{
			MarkFrostAt(CurrentBoss.Position + breathDirection * num4, 4.5f);
		}
		breathReach = num3;
		breathHitCooldown -= deltaTime;
		if (breathHitCooldown <= 0f && player != null && !player.IsDead2())
		{
			breathHitCooldown = 0.35f;
			Vector2 vector3 = player.Position - CurrentBoss.Position;
			float num5 = vector3.Length();
			if (num5 > 1f && num5 < 2300f && MathF.Acos(MathHelper.Clamp(Vector2.Dot(vector3 / num5, breathDirection), -1f, 1f)) < 0.5f && TryHitPlayer(0.45, player.Position))
			{
				player.ApplyFrostDamage(ScaledDamage(0.12), 3f);
				player.ApplySlow(0.5f, 1.5f);
			}
		}
		if (stateTimer >= 2.6f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Queues eight frost impacts across 90 percent of the arena, 0.22 s apart from 1.1 s. Two more
	/// fall 120 and 380 from the target at 1.2 and 1.55 s; these two are not clamped to the arena.
	/// </summary>
	private static void QueueIceMeteors(Vector2 target)
	{
		TileMap map = GameSession.GetInstance().Grid;
		Vector2 vector = map.GetOrigin();
		float num = map.GetParallax() * 0.9f;
		for (int i = 0; i < 8; i++)
		{
			float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			float num3 = MathF.Sqrt((float)random.NextDouble()) * num;
			pulseMarkers.Add(new PulseMarker
			{
				Position = vector + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * num3,
				timer = 1.1f + (float)i * 0.22f,
				frost = true
			});
		}
		for (int j = 0; j < 2; j++)
		{
			float num4 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			pulseMarkers.Add(new PulseMarker
			{
				Position = target + new Vector2(MathF.Cos(num4), MathF.Sin(num4)) * (120f + (float)j * 260f),
				timer = 1.2f + (float)j * 0.35f,
				frost = true
			});
		}
	}

	/// <summary>
	/// Frostfall follows the cage trap's timeline: it tracks until 0.63 s, strikes at 1.05 s and
	/// ends at 1.35 s. The strike leaves a radius-2 frost area for 7 s and cages a player within
	/// 300.
	/// </summary>
	private static void UpdateIceCage(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (stateTimer < 0.63f && player != null && !player.IsDead2())
		{
			frostCageTarget = player.Position;
		}
		if (stateTimer < 1.05f)
		{
			FaceTowards(frostCageTarget);
			return;
		}
		if (stateTimer - deltaTime < 1.05f)
		{
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnImplosion(frostCageTarget, 420f, 26, FrostColor);
			particleSystem?.SpawnShockwaveRing(frostCageTarget, 420f, Color.White, 0.5f, 10f);
			particleSystem?.SpawnFrostShards(frostCageTarget, 24, Color.LightCyan);
			MarkFrostArea(frostCageTarget, 2, 7f);
			if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, frostCageTarget) < 300f && TryHitPlayer(0.8, player.Position))
			{
				player.ApplyIceCage(1.3f);
				player.ApplyFrostDamage(ScaledDamage(0.1), 3f);
			}
		}
		if (stateTimer >= 1.05f + 0.3f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Three frost bolt rings at 0.4, 0.8 and 1.2 s; the attack ends at 1.5 s.
	/// </summary>
	private static void UpdateFrostRings()
	{
		float[] array = new float[3] { 0.4f, 0.8f, 1.2f };
		while (waveIndex < array.Length && stateTimer >= array[waveIndex])
		{
			FireFrostRing(waveIndex);
			waveIndex++;
		}
		if (stateTimer >= 1.5f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// The same 26-bolt ring with a widening gap as FireBoltRing, at 480, 550 and 620 per second
	/// and 0.6 of base damage, with no aimed bolt.
	/// </summary>
	private static void FireFrostRing(int wave)
	{
		GameSession session = GameSession.GetInstance();
		Vector2 position = CurrentBoss.Position;
		float num = (float)random.NextDouble() * ((float)Math.PI * 2f);
		float num2 = 0.34f + (float)wave * 0.04f;
		float speed = 480f + (float)wave * 70f;
		long num3 = ScaledDamage(0.6);
		for (int i = 0; i < 26; i++)
		{
			float num4 = (float)Math.PI * 2f * (float)i / 26f;
			if (!(Math.Abs(MathHelper.WrapAngle(num4 - num)) < num2))
			{
				Vector2 direction = new Vector2(MathF.Cos(num4), MathF.Sin(num4));
				BoltEffects.FireBolt(position + direction * 260f, direction, speed, BoltEffects.BoltKind.Frost, num3, 5f, 24f, 0, 0, 0f, 0f, i % 9 == 0);
			}
		}
		session.GetParticleSystem()?.SpawnNovaPulse(position, 700f, FrostColor, 50, 480f, 30, 1f);
		session.GetParticleSystem()?.SpawnSnowflakeBurst(position, 420f, Color.LightCyan, 6);
		session.Camera2?.StartShake(6f, 0.25f);
	}

	/// <summary>
	/// Tremor: after 0.75 s it launches two icy rings 420 apart (about 0.44 s), which paint a frost
	/// band once past 900; the attack ends at 1.05 s.
	/// </summary>
	private static void UpdateIceQuake(float deltaTime)
	{
		if (stateTimer < 0.75f)
		{
			return;
		}
		if (stateTimer - deltaTime < 0.75f)
		{
			GameSession session = GameSession.GetInstance();
			session.GetParticleSystem()?.SpawnNovaPulse(CurrentBoss.Position, 800f, FrostColor, 60, 500f, 40, 1.2f);
			session.GetParticleSystem()?.SpawnSnowflakeBurst(CurrentBoss.Position, 600f, Color.LightCyan, 6);
			session.Camera2?.StartShake(12f, 0.5f);
			for (int i = 0; i < 2; i++)
			{
				blastRings.Add(new BlastRing
				{
					Center = CurrentBoss.Position,
					radius = (float)(-i) * 420f,
					maxRadius = 2400f,
					icy = true
				});
			}
		}
		if (stateTimer >= 1.05f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Leap over 1.45 s, moving from 30 to 85 percent of the time with a 560 arc. Landing leaves a
	/// radius-3 frost area and two icy rings, and hits a player within 420 with frost damage and a
	/// 60 percent slow for 2.5 s.
	/// </summary>
	private static void UpdateIceSlam()
	{
		GameSession session = GameSession.GetInstance();
		float num = stateTimer / IceSlamDuration;
		float num2 = MathHelper.Clamp((num - 0.3f) / 0.55f, 0f, 1f);
		CurrentBoss.Position = Vector2.Lerp(leapStart, leapTarget, num2);
		CurrentBoss.Acceleration = MathF.Sin(num2 * (float)Math.PI) * 560f;
		FaceTowards(leapTarget);
		// The mid-leap animation call is made on every frame whose progress falls between 0.3 and
		// 0.36, a window of about 0.087 s.
		if (num >= 0.3f && num - 0.3f < 0.06f)
		{
			CurrentBoss.Controller?.PlayOverride(StringTable.yh(), 0.7975f, true);
		}
		if (!leapLanded && num2 >= 1f)
		{
			leapLanded = true;
			CurrentBoss.Acceleration = 0f;
			Vector2 position = CurrentBoss.Position;
			ParticleSystem particleSystem = session.GetParticleSystem();
			CurrentBoss.Controller?.PlayOverride(StringTable.yI(), 0.4f, false);
			particleSystem?.SpawnMeteorShockwave(position, 1000f, FrostColor, new Color(30, 60, 110), 1.7f);
			particleSystem?.SpawnNovaPulse(position, 900f, Color.White, 80, 540f, 50, 1.3f);
			particleSystem?.SpawnFrostShards(position, 32, Color.LightCyan);
			session.Camera2?.StartShake(22f, 0.75f);
			MarkFrostArea(position, 3, 8f);
			for (int i = 0; i < 2; i++)
			{
				blastRings.Add(new BlastRing
				{
					Center = position,
					radius = (float)(-i) * 420f,
					maxRadius = 2000f,
					icy = true
				});
			}
			Caster player = session.player;
			if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, position) < 420f && TryHitPlayer(1.4, player.Position))
			{
				player.ApplyFrostDamage(ScaledDamage(0.15), 3f);
				player.ApplySlow(0.6f, 2.5f);
			}
		}
		if (num >= 1f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Eruption covers the arena with markers in 4 lanes, or 5 in phase two, laid across a random
	/// direction. Lane centres split 95 percent of the radius evenly: with r = 1900 and 4 lanes
	/// they sit at −1425, −475, 475 and 1425. Markers sit every 380 along a lane, and only those
	/// inside the circle are kept. Lane i lands at 1.1 + 0.6 × i s, so the lanes fall in sequence.
	/// </summary>
	private static void QueueMeteorGrid()
	{
		TileMap map = GameSession.GetInstance().Grid;
		Vector2 vector = map.GetOrigin();
		float num = map.GetParallax() * 0.95f;
		float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
		Vector2 vector2 = new Vector2(MathF.Cos(num2), MathF.Sin(num2));
		Vector2 vector3 = new Vector2(0f - vector2.Y, vector2.X);
		int num3 = ((!phaseTwo) ? 4 : 5);
		for (int i = 0; i < num3; i++)
		{
			float num4 = (0f - num) + ((float)i + 0.5f) * (2f * num / (float)num3);
			for (float num5 = 0f - num; num5 <= num; num5 += 380f)
			{
				Vector2 vector4 = vector + vector2 * num4 + vector3 * num5;
				if (!(Vector2.Distance(vector4, vector) > num))
				{
					pulseMarkers.Add(new PulseMarker
					{
						Position = vector4,
						timer = 1.1f + (float)i * 0.6f
					});
				}
			}
		}
	}

	/// <summary>
	/// Charges rageChargesLeft times: a 0.8 s aiming windup, then a run at 2400 per second that
	/// overshoots the player by 600 and stops 260 short of the edge. Each run leaves a burning
	/// trail spot every 240 units and can hit once within 400 with knockback and fire.
	/// </summary>
	private static void UpdateRageCharge(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (!rageCharging)
		{
			rageWindup += deltaTime;
			Vector2 vector = ((player != null) ? player.Position : (CurrentBoss.Position + new Vector2(1f, 0f)));
			Vector2 vector2 = vector - CurrentBoss.Position;
			float num = vector2.Length();
			rageDirection = ((num > 1f) ? (vector2 / num) : new Vector2(1f, 0f));
			rageLength = Math.Min(num + 600f, DistanceToEdge(CurrentBoss.Position, rageDirection) - 260f);
			FaceTowards(vector);
			if (!(rageWindup < 0.8f))
			{
				rageCharging = true;
				rageHit = false;
				rageTravelled = 0f;
				rageTrailDistance = 0f;
				CurrentBoss.Controller?.PlayOverride(StringTable.xI(), 0.6f, true);
				session.Camera2?.StartShake(6f, 0.25f);
			}
			return;
		}
		float num2 = RageSpeed * deltaTime;
		if (rageTravelled + num2 > rageLength)
		{
			num2 = rageLength - rageTravelled;
		}
		CurrentBoss.Position += rageDirection * num2;
		rageTravelled += num2;
		FaceTowards(CurrentBoss.Position + rageDirection);
		rageTrailDistance += num2;
		while (rageTrailDistance >= 240f)
		{
			rageTrailDistance -= 240f;
			trails.Add(new Trail
			{
				Position = CurrentBoss.Position,
				lifetime = 2.4f,
				delay = 0f
			});
			session.GetParticleSystem()?.SpawnGlowingExplosionParticles(CurrentBoss.Position, 3, EmberColor, 0.8f);
		}
		if (!rageHit && player != null && !player.IsDead2() && Vector2.Distance(player.Position, CurrentBoss.Position) < 400f)
		{
			rageHit = true;
			if (TryHitPlayer(1.2, player.Position))
			{
				player.ApplyKnockback(rageDirection, 450f);
				player.ApplyFireDamage(ScaledDamage(0.12), 3f);
				session.Camera2?.StartShake(12f, 0.4f);
			}
		}
		if (rageTravelled >= rageLength)
		{
			rageChargesLeft--;
			session.GetParticleSystem()?.SpawnNovaPulse(CurrentBoss.Position, 460f, EmberColor, 24, 400f, 16, 0.8f);
			if (rageChargesLeft <= 0)
			{
				CurrentBoss.Controller?.ClearOverride();
				FinishAttack();
			}
			else
			{
				rageCharging = false;
				rageWindup = 0f;
				CurrentBoss.Controller?.PlayOverride(StringTable.yl(), 0.8f, false);
			}
		}
	}

	/// <summary>
	/// Icicles: num is stateTimer / 2.3. Acceleration eases up to 1400 over the first 35 percent,
	/// and the landing spot follows the player until 75 percent (1.725 s). From 80 percent the boss
	/// sits on the target while Acceleration falls back to 0. At 98 percent it lands: a fire area
	/// of radius 2 (3 in phase two), three rings, and a hit within SkySlamRadius at 1.8 of base
	/// damage.
	/// </summary>
	private static void UpdateSkySlam()
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		float num = stateTimer / 2.3f;
		float num2 = MathHelper.Clamp(num / 0.35f, 0f, 1f);
		if (num < 0.8f)
		{
			CurrentBoss.Acceleration = 1400f * SmoothStep(num2);
		}
		if (num < 0.75f && player != null && !player.IsDead2())
		{
			leapTarget = ClampToArena(player.Position, 350f);
		}
		if (num >= 0.8f)
		{
			CurrentBoss.Position = leapTarget;
			CurrentBoss.Acceleration = 1400f * (1f - MathHelper.Clamp((num - 0.8f) / 0.2f, 0f, 1f));
		}
		if (!leapLanded && num >= 0.98f)
		{
			leapLanded = true;
			CurrentBoss.Acceleration = 0f;
			Vector2 position = CurrentBoss.Position;
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnMeteorShockwave(position, 1300f, EmberColor, new Color(90, 30, 15), 2f);
			particleSystem?.SpawnNovaPulse(position, 1100f, CrimsonColor, 100, 600f, 60, 1.5f);
			particleSystem?.SpawnShockwaveRing(position, 1600f, Color.White, 0.8f, 16f);
			particleSystem?.SpawnDivinePillar(position, 40, Color.White, EmberColor, 900f, 120f);
			session.Camera2?.StartShake(26f, 0.9f);
			MarkFireArea(position, phaseTwo ? 3 : 2, 8f);
			for (int i = 0; i < 3; i++)
			{
				blastRings.Add(new BlastRing
				{
					Center = position,
					radius = (float)(-i) * 400f,
					maxRadius = 2600f
				});
			}
			if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, position) < SkySlamRadius && TryHitPlayer(1.8, player.Position))
			{
				player.ApplyFireDamage(ScaledDamage(0.15), 4f);
			}
		}
		if (num >= 1f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Five waves 0.4 s apart starting at 0.35 s; the attack ends at 2.3 s.
	/// </summary>
	private static void UpdateBoltCross()
	{
		float[] array = new float[5] { 0.35f, 0.75f, 1.15f, 1.55f, 1.95f };
		while (waveIndex < array.Length && stateTimer >= array[waveIndex])
		{
			FireBoltCross(waveIndex);
			waveIndex++;
		}
		if (stateTimer >= 2.3f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Fires 30 bolts in a circle, skipping directions within 0.3 rad of two opposite angles. That
	/// leaves two safe lanes, which rotate 0.55 rad per wave starting from 0.7. Waves alternate
	/// ember and arcane and gain 60 speed per wave from 520; in phase two each wave adds an aimed
	/// bolt.
	/// </summary>
	private static void FireBoltCross(int wave)
	{
		GameSession session = GameSession.GetInstance();
		Vector2 position = CurrentBoss.Position;
		float num = (float)wave * 0.55f + 0.7f;
		BoltEffects.BoltKind modePrimary = ((wave % 2 == 0) ? BoltEffects.BoltKind.Ember : BoltEffects.BoltKind.Arcane);
		float speed = 520f + (float)wave * 60f;
		long num2 = ScaledDamage(0.75);
		for (int i = 0; i < 30; i++)
		{
			float num3 = (float)Math.PI * 2f * (float)i / 30f;
			float num4 = Math.Abs(MathHelper.WrapAngle(num3 - num));
			float value = Math.Abs(MathHelper.WrapAngle(num3 - num - (float)Math.PI));
			if (!(num4 < 0.3f) && !(value < 0.3f))
			{
				Vector2 direction = new Vector2(MathF.Cos(num3), MathF.Sin(num3));
				BoltEffects.FireBolt(position + direction * 300f, direction, speed, modePrimary, num2, 5f, 24f, 0, 0, 0f, 0f, i % 8 == 0);
			}
		}
		Caster player = session.player;
		if (phaseTwo && player != null)
		{
			Vector2 right = player.Position - position;
			BoltEffects.FireBolt(position, right, 320f, BoltEffects.BoltKind.Rose, ScaledDamage(1.0), 6f, 30f, 0, 0, 1f, 0f, true);
		}
		session.GetParticleSystem()?.SpawnNovaPulse(position, 750f, BoltEffects.ColorFor(modePrimary), 50, 500f, 30, 1f);
		session.Camera2?.StartShake(7f, 0.25f);
	}

	/// <summary>
	/// Tracks the player until 0.6 s, strikes at 1.0 s on a 330 radius, and ends at 1.4 s.
	/// </summary>
	private static void UpdateThunder(float deltaTime)
	{
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (stateTimer < 0.6f && player != null && !player.IsDead2())
		{
			thunderTarget = player.Position;
		}
		if (stateTimer < 1f)
		{
			FaceTowards(thunderTarget);
			return;
		}
		if (stateTimer - deltaTime < 1f)
		{
			ParticleSystem particleSystem = session.GetParticleSystem();
			particleSystem?.SpawnImplosion(thunderTarget, 460f, 30, VioletColor);
			particleSystem?.SpawnShockwaveRing(thunderTarget, 460f, CrimsonColor, 0.5f, 10f);
			particleSystem?.SpawnLightningArc(CurrentBoss.Position, thunderTarget, CrimsonColor, 1.4f);
			particleSystem?.SpawnLightningArc(CurrentBoss.Position, thunderTarget, VioletColor, 1f);
			if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, thunderTarget) < ThunderRadius && TryHitPlayer(1.0, player.Position))
			{
				Vector2 right = CurrentBoss.Position - player.Position;
				float num = right.Length();
				// Pulls a struck player to within 250 of the boss: at 700 away, the knockback
				// toward the boss is 450.
				if (num > 250f)
				{
					player.ApplyKnockback(right, num - 250f);
				}
				player.ApplyBinding(0.35f, 3f);
				player.ApplyFireDamage(ScaledDamage(0.1), 3f);
				FloatingTextManager.Show(StringTable.akJ(), StringTable.akj(), player.Position + new Vector2(0f, -160f), VioletColor, false, false, null, false, false, 1.6f, false, 0f);
				session.Camera2?.StartShake(10f, 0.4f);
			}
		}
		if (stateTimer >= 1.4f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Two waves at 0.5 and 1.0 s: two guards in the first, then two in phase two or one otherwise;
	/// the attack ends at 1.6 s.
	/// </summary>
	private static void UpdateSummonGuards()
	{
		float[] array = new float[2] { 0.5f, 1f };
		while (guardWave < array.Length && stateTimer >= array[guardWave])
		{
			guardWave++;
			GameSession session = GameSession.GetInstance();
			session.GetParticleSystem()?.SpawnNovaPulse(CurrentBoss.Position, 500f, CrimsonColor, 28, 400f, 20, 0.9f);
			session.Camera2?.StartShake(5f, 0.2f);
			int num = ((guardWave == 1) ? 2 : (phaseTwo ? 2 : 1));
			for (int i = 0; i < num; i++)
			{
				SummonGuard(CurrentBoss.Position);
			}
		}
		if (stateTimer >= 1.6f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Spawns one guard up to 260 along each axis, clamped 220 inside, with 2 percent of max
	/// health, 0.5 of base damage and 1.2 times base speed. The cap compares MaxGuards (5) with the
	/// shared minions list, so earlier summons count toward it.
	/// </summary>
	private static void SummonGuard(Vector2 origin)
	{
		if (CurrentBoss == null || minions.Count >= MaxGuards)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		Vector2 vector = ClampToArena(origin + new Vector2(random.Next(-260, 261), random.Next(-260, 261)), 220f);
		long health = Math.Max(1L, (long)((double)CurrentBoss.MaxHealth * 0.02));
		long damage = ScaledDamage(0.5);
		int speed = (int)Math.Round((double)CurrentBoss.BaseSpeed * 1.2);
		Enemy guard = session.ActiveLevel.QueueMinion(vector, health, speed, damage, 3, 260);
		if (guard != null)
		{
			minions.Add(guard);
		}
		session.GetParticleSystem()?.SpawnMeteorShockwave(vector, 260f, EmberColor, new Color(90, 30, 15), 0.9f);
		session.GetParticleSystem()?.SpawnGlowingUpwardParticles(vector, 8, CrimsonColor, 1.5f);
	}

	/// <summary>
	/// Frost tiles follow the crystal rules: inside the grid, grid value zero, not burning, and the
	/// longer duration wins.
	/// </summary>
	private static void MarkFrostCell(Point cell, float duration)
	{
		TileMap map = GameSession.GetInstance().Grid;
		if (cell.X < 0 || cell.Y < 0 || cell.X >= map.GetWidth() || cell.Y >= map.GetHeight())
		{
			return;
		}
		if (map.grid[cell.X, cell.Y] != 0)
		{
			return;
		}
		if (fireCells.ContainsKey(cell))
		{
			return;
		}
		if (!frostCells.TryGetValue(cell, out var value) || !(value >= duration))
		{
			frostCells[cell] = duration;
		}
	}

	private static void MarkFrostAt(Vector2 position, float duration)
	{
		float num = GameSession.GetInstance().Grid.GetTileSize();
		MarkFrostCell(new Point((int)(position.X / num), (int)(position.Y / num)), duration);
	}

	private static void MarkFrostArea(Vector2 center, int radius, float duration)
	{
		float num = GameSession.GetInstance().Grid.GetTileSize();
		Point origin = new Point((int)(center.X / num), (int)(center.Y / num));
		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				if (i * i + j * j <= radius * radius + 1)
				{
					MarkFrostCell(new Point(origin.X + i, origin.Y + j), duration);
				}
			}
		}
	}

	private static void MarkFrostRing(Vector2 center, float innerRadius, float outerRadius, float duration)
	{
		float num = GameSession.GetInstance().Grid.GetTileSize();
		int num2 = (int)(outerRadius / num) + 1;
		Point point = new Point((int)(center.X / num), (int)(center.Y / num));
		for (int i = -num2; i <= num2; i++)
		{
			for (int j = -num2; j <= num2; j++)
			{
				float num3 = Vector2.Distance(new Vector2(((float)point.X + (float)i + 0.5f) * num, ((float)point.Y + (float)j + 0.5f) * num), center);
				if (num3 >= innerRadius && num3 <= outerRadius)
				{
					MarkFrostCell(new Point(point.X + i, point.Y + j), duration);
				}
			}
		}
	}

	/// <summary>
	/// Ages frost tiles. Every 0.5 s on one, the player is slowed 40 percent and takes frost damage
	/// of 0.06 of base damage. These effects are applied directly, without TryHitPlayer's checks.
	/// </summary>
	private static void UpdateFrostCells(float deltaTime)
	{
		if (frostCells.Count == 0)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		cellKeysBuffer.Clear();
		foreach (KeyValuePair<Point, float> item in frostCells)
		{
			cellKeysBuffer.Add(item.Key);
		}
		foreach (Point item2 in cellKeysBuffer)
		{
			float num = frostCells[item2] - deltaTime;
			if (num <= 0f)
			{
				frostCells.Remove(item2);
			}
			else
			{
				frostCells[item2] = num;
			}
		}
		Caster player = session.player;
		if (!(player == null || player.IsDead2()))
		{
			float num2 = session.Grid.GetTileSize();
			Point item3 = new Point((int)(player.Position.X / num2), (int)(player.Position.Y / num2));
			if (frostCells.ContainsKey(item3))
			{
				frostDamageTimer -= deltaTime;
				if (frostDamageTimer <= 0f)
				{
					frostDamageTimer = 0.5f;
					player.ApplySlow(0.4f, 0.7f);
					player.ApplyFrostDamage(ScaledDamage(0.06), 1.5f);
				}
			}
			else
			{
				frostDamageTimer = 0f;
			}
		}
	}

	public static bool IsFrostMarked(int tileX, int tileY)
	{
		return frostCells.ContainsKey(new Point(tileX, tileY));
	}

	/// <summary>
	/// Frost tint that flickers between 76 and 100 percent and dims toward 50 percent over the
	/// final 0.9 s.
	/// </summary>
	public static Color GetFrostColor(int tileX, int tileY)
	{
		frostCells.TryGetValue(new Point(tileX, tileY), out var value);
		float num = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
		float num2 = 0.88f + 0.12f * MathF.Sin(num * 4f + (float)tileX * 1.9f + (float)tileY * 2.6f);
		float num3 = ((value < 0.9f) ? (0.5f + 0.5f * (value / 0.9f)) : 1f);
		float num4 = num2 * num3;
		return new Color((int)(225f * num4), (int)(240f * num4), (int)(255f * num4));
	}

	/// <summary>
	/// Converts a factor into damage from the boss's BaseDamage, or from bonusHealthPool when there
	/// is no boss. The result is at least 1 and saturates at long.MaxValue: base 200 with factor
	/// 0.12 gives 24, factor 0.001 gives 1, and no base at all gives 1.
	/// </summary>
	private static long ScaledDamage(double factor)
	{
		double num = ((CurrentBoss != null) ? CurrentBoss.BaseDamage : ((bonusHealthPool > 0) ? ((double)bonusHealthPool) : 0.0));
		if (num <= 0.0)
		{
			return 1L;
		}
		double num2 = num * factor;
		if (!(num2 >= 9.223372036854776E+18))
		{
			return (long)Math.Max(1.0, num2);
		}
		return long.MaxValue;
	}

	/// <summary>
	/// One-way switch, ignored when already enraged or when there is no boss, so its effects,
	/// banner and message run once per fight.
	/// </summary>
	internal static void EnrageBoss()
	{
		if (enraged || CurrentBoss == null)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		enraged = true;
		session.GetParticleSystem()?.SpawnNovaPulse(CurrentBoss.Position, 1100f, CrimsonColor, 90, 520f, 60, 1.4f);
		session.Camera2?.StartShake(14f, 0.6f);
		SetBanner(bossTitle + StringTable.akW(), CrimsonColor, 2.5f);
		session.Messages.Add(bossKind switch
		{
			BossKind.Ember => StringTable.akw(),
			BossKind.Glacial => StringTable.akX(),
			BossKind.Verdant => StringTable.akx(),
			BossKind.Radiant => StringTable.akY(),
			BossKind.Ultimate => StringTable.aky(),
			_ => StringTable.akZ(),
		});
		session.MessageTimes.Add(0f);
	}

	/// <summary>
	/// The gate for boss hits. It returns false with no boss and no bonus pool, or when the player
	/// is missing, dead or has active timers. Otherwise it deals ScaledDamage(factor) and returns
	/// true, so callers add their extra effects only on a landed hit. Verdant bosses heal from the
	/// damage, and a boss with positive BonusScore also gets ApplyHealing for the same amount.
	/// </summary>
	private static bool TryHitPlayer(double factor, Vector2 effectPosition)
	{
		if (CurrentBoss == null && bonusHealthPool <= 0)
		{
			return false;
		}
		GameSession session = GameSession.GetInstance();
		Caster player = session.player;
		if (player == null || player.IsDead2() || player.HasActiveTimers())
		{
			return false;
		}
		long damage = ScaledDamage(factor);
		player.TakeDamage(damage, CurrentBoss, null);
		session.GetParticleSystem()?.SpawnGlowingExplosionParticles(effectPosition, 8, CrimsonColor, 0.9f);
		if (bossKind == BossKind.Verdant && CurrentBoss != null)
		{
			HealBossFrom(damage, player.Position);
		}
		if (CurrentBoss != null && CurrentBoss.BonusScore > 0)
		{
			CurrentBoss.ApplyHealing(damage);
		}
		return true;
	}

	/// <summary>
	/// Public wrappers that let other code mark fire (A), frost (B) or crystal (C) areas under the
	/// same rules.
	/// </summary>
	public static void QueueNovaA(Vector2 center, int radius, float duration)
	{
		MarkFireArea(center, radius, duration);
	}

	public static void QueueNovaB(Vector2 center, int radius, float duration)
	{
		MarkFrostArea(center, radius, duration);
	}

	public static void QueueNovaC(Vector2 center, int radius, float duration)
	{
		MarkCrystalArea(center, radius, duration);
	}

	/// <summary>
	/// Shows the attack name in the HUD banner for 2.2 s and as floating text 600 above the boss.
	/// </summary>
	private static void AnnounceAttack(string text, Color color)
	{
		SetBanner(text, color, 2.2f);
		FloatingTextManager.Show(StringTable.akz(), text, CurrentBoss.Position + new Vector2(0f, -600f), color, false, false, null, false, false, 2f, false, 0f);
	}

	private static void SetBanner(string text, Color color, float duration)
	{
		bannerText = text;
		bannerColor = color;
		bannerTimer = duration;
	}

	private static void FacePlayer()
	{
		Caster player = GameSession.GetInstance().player;
		if (player != null)
		{
			FaceTowards(player.Position);
		}
	}

	/// <summary>
	/// With the isometric view on, the boss faces along the on-screen offset, since world and
	/// screen directions differ there.
	/// </summary>
	private static void FaceTowards(Vector2 target)
	{
		Vector2 offset = ((!IsoGrid.IsometricEnabled) ? (target - CurrentBoss.Position) : (IsoGrid.WorldToScreen(target.X, target.Y) - IsoGrid.WorldToScreen(CurrentBoss.Position.X, CurrentBoss.Position.Y)));
		CurrentBoss.Controller?.FaceTowards(offset);
	}

	/// <summary>
	/// Pulls a point back inside a circle margin smaller than the arena radius, keeping its
	/// direction from the centre: with radius 2000 and margin 400, a point 2500 out moves to 1600.
	/// Points already inside are returned unchanged.
	/// </summary>
	private static Vector2 ClampToArena(Vector2 position, float margin)
	{
		TileMap map = GameSession.GetInstance().Grid;
		Vector2 value = map.GetOrigin();
		float num = map.GetParallax() - margin;
		Vector2 value2 = position - value;
		float num2 = value2.Length();
		if (!(num2 > num))
		{
			return position;
		}
		return value + value2 * (num / num2);
	}

	/// <summary>
	/// Distance along direction, expected to be unit length, from position to the arena circle,
	/// from the ray-circle equation; from the centre with radius 2000 it returns 2000. It never
	/// returns less than 300 and returns 300 when the ray misses, so dash lengths that subtract 220
	/// to 260 stay positive.
	/// </summary>
	private static float DistanceToEdge(Vector2 position, Vector2 direction)
	{
		TileMap map = GameSession.GetInstance().Grid;
		Vector2 value = position - map.GetOrigin();
		float num = map.GetParallax();
		float num2 = Vector2.Dot(value, direction);
		float value2 = value.LengthSquared() - num * num;
		float num3 = num2 * num2 - value2;
		if (num3 <= 0f)
		{
			return 300f;
		}
		return Math.Max(300f, 0f - num2 + MathF.Sqrt(num3));
	}

	/// <summary>
	/// World-to-screen conversion for all the square-based drawing; it returns the position
	/// unchanged without the isometric view.
	/// </summary>
	private static Vector2 ToScreen(Vector2 position)
	{
		if (!IsoGrid.IsometricEnabled)
		{
			return position;
		}
		return IsoGrid.WorldToScreen(position.X, position.Y);
	}

	/// <summary>
	/// Draws hazard warnings and attack telegraphs from the same state the updates use, as chains
	/// of squares from one texture. num2 is a shared pulse between 0.3 and 1.0. Markers, eruptions,
	/// strikes, crystal crosses, shards and trails draw even without a boss. Telegraphs draw only
	/// while an attack is running, which is state Recover.
	/// </summary>
	public static void DrawBossEffects(SpriteBatch spriteBatch)
	{
		GameSession session = GameSession.GetInstance();
		Texture2D pixel = session.textures?.GetTexture01();
		if ((object)pixel == null)
		{
			return;
		}
		float num = (float)session.GetElapsedTime().TotalSeconds;
		float num2 = 0.65f + 0.35f * MathF.Sin(num * 9f);
		foreach (PulseMarker item in pulseMarkers)
		{
			// Opacity rises from 0.25 to full at 0.6 s before impact. The inner ring grows from 8
			// percent of 300 to full over the last 1.6 s, so it is 150 at 0.8 s left.
			float num3 = MathHelper.Clamp(1.6f - item.timer, 0.25f, 1f);
			Color color = (item.frost ? FrostColor : CrimsonColor);
			Color color2 = (item.frost ? Color.White : EmberColor);
			DrawRing(spriteBatch, pixel, item.Position, 300f, color * (0.55f * num3 * num2), 5);
			DrawRing(spriteBatch, pixel, item.Position, 300f * ((item.timer > 1.6f) ? 0.08f : Math.Max(0.08f, 1f - item.timer / 1.6f)), color2 * (0.7f * num3), 4);
		}
		foreach (ShockwaveBurst item2 in shockwaves)
		{
			float num4 = MathHelper.Clamp(1.4f - item2.timer, 0.3f, 1f);
			float num5 = 150f + (float)item2.count * 220f;
			DrawRing(spriteBatch, pixel, item2.Position, num5, EmberColor * (0.55f * num4 * num2), 5);
			DrawRing(spriteBatch, pixel, item2.Position, num5 * 0.4f, CrimsonColor * (0.6f * num4), 4);
		}
		foreach (Bolt item3 in bolts)
		{
			float num6 = MathHelper.Clamp(1.3f - item3.timer, 0.25f, 1f);
			DrawRing(spriteBatch, pixel, item3.Position, 250f, FrostColor * (0.55f * num6 * num2), 5);
			DrawRing(spriteBatch, pixel, item3.Position, 87.5f, Color.White * (0.5f * num6), 3);
		}
		if (crystalCells.Count > 0)
		{
			float num7 = session.Grid.GetTileSize();
			foreach (KeyValuePair<Point, float> item4 in crystalCells)
			{
				Vector2 center = new Vector2((float)item4.Key.X + 0.5f, (float)item4.Key.Y + 0.5f) * num7;
				float num8 = ((item4.Value < 0.8f) ? (item4.Value / 0.8f) : 1f);
				Color lineColor = CrystalColor * (0.3f * num8);
				float num9 = num7 * 0.4f;
				DrawLine(spriteBatch, pixel, center + new Vector2(0f - num9, 0f - num9), center + new Vector2(num9, num9), lineColor, 3);
				DrawLine(spriteBatch, pixel, center + new Vector2(0f - num9, num9), center + new Vector2(num9, 0f - num9), lineColor, 3);
			}
		}
		if (CurrentBoss == null)
		{
			return;
		}
		bool flag = state == ControllerState.Recover;
		if (flag && currentAttack == AttackType.Orbit)
		{
			// During the 0.9 s windup the beams show faint and thin; after it they draw thick and
			// bright.
			bool flag2 = stateTimer < 0.9f;
			for (int i = 0; i < 3; i++)
			{
				float num10 = beamAngle + (float)Math.PI * 2f * (float)i / 3f;
				Vector2 vector = new Vector2(MathF.Cos(num10), MathF.Sin(num10));
				Vector2 vector2 = CurrentBoss.Position + vector * 300f;
				Vector2 vector3 = CurrentBoss.Position + vector * ArenaRadius;
				if (flag2)
				{
					DrawLine(spriteBatch, pixel, vector2, vector3, VioletColor * (0.3f * num2), 8);
					continue;
				}
				DrawLine(spriteBatch, pixel, vector2, vector3, CrimsonColor * 0.45f, 30);
				DrawLine(spriteBatch, pixel, vector2, vector3, Color.Lerp(VioletColor, Color.White, 0.6f) * 0.95f, 11);
			}
		}
		if (flag && currentAttack == AttackType.OrbitBurst && stateTimer < 0.85f)
		{
			Vector2 vector4 = CurrentBoss.Position + dashDirection * dashLength;
			DrawLine(spriteBatch, pixel, CurrentBoss.Position, vector4, EmberColor * (0.5f * num2), 22);
			DrawRing(spriteBatch, pixel, vector4, 220f, EmberColor * (0.6f * num2), 4);
		}
		if (flag && currentAttack == AttackType.Sweep)
		{
			float num11 = session.Grid.GetParallax();
			bool flag3 = stateTimer < 1.25f;
			// During the warning the markers run from the start; afterwards they run from the
			// current tip, so only the path still ahead shows.
			float startReach = (flag3 ? 300f : spokeReach);
			for (int j = 0; j < 5; j++)
			{
				Vector2 direction = new Vector2(MathF.Cos(spokeAngles[j]), MathF.Sin(spokeAngles[j]));
				for (float num12 = startReach; num12 < num11; num12 += 220f)
				{
					Vector2 vector5 = ToScreen(spokeOrigin + direction * num12);
					int num13 = 10 + (int)(4f * num2);
					spriteBatch.Draw(pixel, new Rectangle((int)vector5.X - num13 / 2, (int)vector5.Y - num13 / 4, num13, num13 / 2), CrimsonColor * (flag3 ? (0.55f * num2) : 0.35f));
				}
			}
		}
		if (flag && currentAttack == AttackType.Slam && !leapLanded)
		{
			DrawRing(spriteBatch, pixel, leapTarget, 420f, EmberColor * (0.6f * num2), 5);
			DrawRing(spriteBatch, pixel, leapTarget, 180f, CrimsonColor * (0.7f * num2), 4);
		}
		if (flag && (currentAttack == AttackType.Lance || currentAttack == AttackType.Comet) && breathDirection != Vector2.Zero)
		{
			bool flag4 = stateTimer >= 0.9f;
			Color value = ((currentAttack == AttackType.Comet) ? FrostColor : EmberColor);
			float num14 = MathF.Atan2(breathDirection.Y, breathDirection.X);
			Color value2 = (flag4 ? (value * 0.7f) : (value * (0.35f * num2)));
			for (int k2 = -1; k2 <= 1; k2 += 2)
			{
				float num15 = num14 + (float)k2 * 0.5f;
				Vector2 vector6 = new Vector2(MathF.Cos(num15), MathF.Sin(num15));
				DrawLine(spriteBatch, pixel, CurrentBoss.Position + vector6 * 400f, CurrentBoss.Position + vector6 * 2300f, value2, flag4 ? 14 : 8);
			}
			for (float num16 = -0.5f; num16 <= 0.5f; num16 += 0.125f)
			{
				Vector2 vector7 = new Vector2(MathF.Cos(num14 + num16), MathF.Sin(num14 + num16));
				Vector2 vector8 = ToScreen(CurrentBoss.Position + vector7 * 2300f);
				spriteBatch.Draw(pixel, new Rectangle((int)vector8.X - 5, (int)vector8.Y - 3, 10, 6), value2);
			}
		}
		if (flag && currentAttack == AttackType.CageTrap && stateTimer < 1.05f + 0.15f)
		{
			bool flag5 = stateTimer >= 0.63f;
			Color ringColor = (flag5 ? (VioletColor * (0.8f * num2)) : (VioletColor * 0.35f));
			DrawRing(spriteBatch, pixel, cageTarget, 280f, ringColor, flag5 ? 6 : 4);
			DrawLine(spriteBatch, pixel, CurrentBoss.Position, cageTarget, EmberColor * (0.4f * num2), 8);
		}
		if (flag && currentAttack == AttackType.Quake && stateTimer < 0.75f)
		{
			DrawRing(spriteBatch, pixel, CurrentBoss.Position, 900f, EmberColor * (0.5f * num2), 5);
		}
		if (flag && currentAttack == AttackType.Crystal && stateTimer < 1.15f)
		{
			bool flag6 = stateTimer >= 0.6f;
			Color ringColor2 = (flag6 ? (CrystalColor * (0.8f * num2)) : (CrystalColor * 0.35f));
			DrawRing(spriteBatch, pixel, crystalTarget, 300f, ringColor2, flag6 ? 6 : 4);
			DrawLine(spriteBatch, pixel, CurrentBoss.Position, crystalTarget, CrystalColor * (0.4f * num2), 6);
		}
		if (flag && currentAttack == AttackType.ChainDash && !chainDashing)
		{
			Vector2 vector9 = CurrentBoss.Position + chainDashDirection * chainDashLength;
			DrawLine(spriteBatch, pixel, CurrentBoss.Position, vector9, FrostColor * (0.5f * num2), 18);
			DrawRing(spriteBatch, pixel, vector9, 200f, FrostColor * (0.6f * num2), 4);
		}
		if (flag && currentAttack == AttackType.Pillars)
		{
			bool flag7 = stateTimer < 1.3f;
			for (int l = 0; l < lineCount; l++)
			{
				if (flag7)
				{
					DrawLine(spriteBatch, pixel, lineStarts[l], lineEnds[l], FrostColor * (0.35f * num2), 8);
					continue;
				}
				DrawLine(spriteBatch, pixel, lineStarts[l], lineEnds[l], FrostColor * 0.5f, 26);
				DrawLine(spriteBatch, pixel, lineStarts[l], lineEnds[l], Color.White * 0.9f, 10);
			}
		}
		if (flag && currentAttack == AttackType.ShadowLeap && !shadowLeapLanded)
		{
			DrawRing(spriteBatch, pixel, shadowLeapTarget, 260f, VioletColor * (0.5f * num2), 4);
		}
		foreach (Shard item5 in shards)
		{
			Vector2 vector10 = ToScreen(item5.Position);
			int num17 = 16 + (int)(4f * num2);
			spriteBatch.Draw(pixel, new Rectangle((int)vector10.X - num17 / 2, (int)vector10.Y - num17 / 4, num17, num17 / 2), ToxicColor * 0.85f);
			spriteBatch.Draw(pixel, new Rectangle((int)vector10.X - num17 / 4, (int)vector10.Y - num17 / 8, num17 / 2, num17 / 4), Color.White * 0.7f);
		}
		if (flag && currentAttack == AttackType.Nova && ambushStep < 2)
		{
			// 0.525 s is 75 percent of the 0.7 s fade, when the target stops following the player.
			bool flag8 = stateTimer >= 0.525f;
			Color ringColor3 = (flag8 ? (ToxicColor * (0.85f * num2)) : (MintColor * 0.35f));
			DrawRing(spriteBatch, pixel, ambushTarget, 340f, ringColor3, flag8 ? 6 : 4);
			DrawRing(spriteBatch, pixel, ambushTarget, 119f, ringColor3, 3);
		}
		if (flag && currentAttack == AttackType.ToxicDash && !toxicDashing)
		{
			Vector2 dashEnd = CurrentBoss.Position + toxicDashDirection * toxicDashLength;
			DrawLine(spriteBatch, pixel, CurrentBoss.Position, dashEnd, MintColor * (0.5f * num2), 18);
			DrawRing(spriteBatch, pixel, dashEnd, 200f, ToxicColor * (0.6f * num2), 4);
		}
		if (flag && currentAttack == AttackType.Dash)
		{
			bool flag9 = stateTimer < 1.1f;
			for (int m = 0; m < vineCount; m++)
			{
				if (flag9)
				{
					DrawLine(spriteBatch, pixel, vineStarts[m], vineEnds[m], MintColor * (0.35f * num2), 8);
				}
				else if (!(vineProgress[m] <= 0f) && !(vineProgress[m] >= 1f))
				{
					Vector2 vector11 = Vector2.Lerp(vineStarts[m], vineEnds[m], vineProgress[m]);
					Vector2 vector12 = Vector2.Lerp(vineStarts[m], vineEnds[m], Math.Max(0f, vineProgress[m] - 0.08f));
					DrawLine(spriteBatch, pixel, vector12, vector11, ToxicColor * 0.9f, 20);
					DrawRing(spriteBatch, pixel, vector11, 260f, MintColor * (0.45f * num2), 3);
				}
			}
		}
		if (flag && currentAttack == AttackType.VineLeap && !vineLeapLanded)
		{
			DrawRing(spriteBatch, pixel, vineLeapTarget, 380f, ToxicColor * (0.6f * num2), 5);
			DrawRing(spriteBatch, pixel, vineLeapTarget, 170f, MintColor * (0.7f * num2), 4);
		}
		if (orbState == OrbState.Active)
		{
			DrawRing(spriteBatch, pixel, teleportTarget, 240f, ToxicColor * (0.5f * num2), 4);
		}
		if (flag && currentAttack == AttackType.Frostfall && stateTimer < 1.05f + 0.15f)
		{
			bool flag10 = stateTimer >= 0.63f;
			Color ringColor4 = (flag10 ? (Color.White * (0.8f * num2)) : (FrostColor * 0.35f));
			DrawRing(spriteBatch, pixel, frostCageTarget, 300f, ringColor4, flag10 ? 6 : 4);
			DrawLine(spriteBatch, pixel, CurrentBoss.Position, frostCageTarget, FrostColor * (0.4f * num2), 8);
		}
		if (flag && currentAttack == AttackType.Tremor && stateTimer < 0.75f)
		{
			DrawRing(spriteBatch, pixel, CurrentBoss.Position, 900f, FrostColor * (0.5f * num2), 5);
		}
		if (flag && currentAttack == AttackType.IceSlam && !leapLanded)
		{
			DrawRing(spriteBatch, pixel, leapTarget, 420f, FrostColor * (0.6f * num2), 5);
			DrawRing(spriteBatch, pixel, leapTarget, 180f, Color.White * (0.7f * num2), 4);
		}
		if (flag && currentAttack == AttackType.RageCharge && !rageCharging)
		{
			Vector2 chargeEnd = CurrentBoss.Position + rageDirection * rageLength;
			DrawLine(spriteBatch, pixel, CurrentBoss.Position, chargeEnd, EmberColor * (0.5f * num2), 26);
			DrawRing(spriteBatch, pixel, chargeEnd, 260f, CrimsonColor * (0.6f * num2), 5);
		}
		if (flag && currentAttack == AttackType.Icicles && !leapLanded)
		{
			// 1.725 s is 75 percent of 2.3 s, when UpdateSkySlam stops following the player, so
			// the brighter ring marks the locked spot.
			bool flag11 = stateTimer >= 1.7249999f;
			Color ringColor5 = (flag11 ? (CrimsonColor * (0.85f * num2)) : (EmberColor * 0.4f));
			DrawRing(spriteBatch, pixel, leapTarget, 460f, ringColor5, flag11 ? 7 : 4);
			DrawRing(spriteBatch, pixel, leapTarget, 184f, ringColor5, 4);
		}
		if (flag && currentAttack == AttackType.Thunder && stateTimer < 1.15f)
		{
			bool flag12 = stateTimer >= 0.6f;
			Color ringColor6 = (flag12 ? (CrimsonColor * (0.85f * num2)) : (VioletColor * 0.4f));
			DrawRing(spriteBatch, pixel, thunderTarget, 330f, ringColor6, flag12 ? 6 : 4);
			DrawLine(spriteBatch, pixel, CurrentBoss.Position, thunderTarget, VioletColor * (0.45f * num2), 10);
		}
		foreach (Trail item6 in trails)
		{
			Vector2 vector13 = ToScreen(item6.Position);
			float num18 = MathHelper.Clamp(item6.lifetime / 2.4f, 0f, 1f);
			int num19 = (int)(90f * (0.7f + 0.3f * num2));
			spriteBatch.Draw(pixel, new Rectangle((int)vector13.X - num19 / 2, (int)vector13.Y - num19 / 4, num19, num19 / 2), EmberColor * (0.28f * num18));
			spriteBatch.Draw(pixel, new Rectangle((int)vector13.X - num19 / 4, (int)vector13.Y - num19 / 8, num19 / 2, num19 / 4), Color.White * (0.18f * num18));
		}
	}

	/// <summary>
	/// Draws only for a live boss with Mode 0: title and level label above a bar up to 900 wide (46
	/// percent of the screen), filled in 12 segments from crimson to ember. The bar also gets tenth
	/// ticks, a flash below 25 percent health, the health text and the banner.
	/// </summary>
	public static void DrawBossHud(SpriteBatch spriteBatch)
	{
		if (!HasBoss)
		{
			return;
		}
		GameSession session = GameSession.GetInstance();
		if ((int)session.Mode != 0)
		{
			return;
		}
		Texture2D pixel = session.textures?.GetTexture01();
		SpriteFont font = session.Font;
		if ((object)pixel == null || (object)font == null)
		{
			return;
		}
		int num = Math.Min((int)((float)session.ScreenWidth * 0.46f), 900);
		int num2 = 26;
		int num3 = (session.ScreenWidth - num) / 2;
		int num4 = 96;
		string text = bossTitle;
		float titleScale = 0.95f;
		Vector2 vector = font.MeasureString(text) * titleScale;
		DrawShadowedString(spriteBatch, font, text, new Vector2(num3, (float)num4 - vector.Y - 4f), enraged ? CrimsonColor : new Color(255, 200, 120), titleScale);
		float levelScale = 0.8f;
		Vector2 vector2 = font.MeasureString(levelLabel) * levelScale;
		DrawShadowedString(spriteBatch, font, levelLabel, new Vector2((float)(num3 + num) - vector2.X, (float)num4 - vector2.Y - 6f), new Color(120, 205, 255), levelScale);
		spriteBatch.Draw(pixel, new Rectangle(num3 + 3, num4 + 3, num, num2), Color.Black * 0.4f);
		spriteBatch.Draw(pixel, new Rectangle(num3, num4, num, num2), new Color(20, 10, 14));
		// Zero MaxHealth shows an empty bar instead of dividing by zero.
		float num5 = ((CurrentBoss.MaxHealth > 0) ? MathHelper.Clamp((float)((double)CurrentBoss.Health / (double)CurrentBoss.MaxHealth), 0f, 1f) : 0f);
		int num6 = (int)((float)num * num5);
		for (int l = 0; l < 12; l++)
		{
			// Segment edges come from integer products, so the pieces add up exactly to the filled
			// width.
			int x = num6 * l / 12;
			int num7 = num6 * (l + 1) / 12 - x;
			if (num7 > 0)
			{
				spriteBatch.Draw(pixel, new Rectangle(num3 + x, num4, num7, num2), Color.Lerp(CrimsonColor, EmberColor, (float)l / 11f));
			}
		}
		spriteBatch.Draw(pixel, new Rectangle(num3, num4, num6, 3), Color.White * 0.3f);
		if (num5 < 0.25f && num5 > 0f)
		{
			spriteBatch.Draw(pixel, new Rectangle(num3, num4, num6, num2), Color.White * (0.12f + 0.12f * MathF.Sin((float)session.GetElapsedTime().TotalSeconds * 10f)));
		}
		for (int n = 1; n < 10; n++)
		{
			spriteBatch.Draw(pixel, new Rectangle(num3 + num * n / 10, num4, 1, num2), Color.Black * 0.35f);
		}
		DrawFrame(spriteBatch, pixel, new Rectangle(num3 - 2, num4 - 2, num + 4, num2 + 4), 2, CrimsonColor * 0.9f);
		// The text is rebuilt only when Health changes, so the string is not rebuilt every frame.
		if (healthText == null || healthTextValue != CurrentBoss.Health)
		{
			healthText = CurrentBoss.Health + StringTable.DA() + CurrentBoss.MaxHealth;
			healthTextValue = CurrentBoss.Health;
		}
		float healthScale = 0.72f;
		Vector2 vector3 = font.MeasureString(healthText) * healthScale;
		DrawShadowedString(spriteBatch, font, healthText, new Vector2((float)num3 + ((float)num - vector3.X) / 2f, (float)num4 + ((float)num2 - vector3.Y) / 2f), Color.White, healthScale);
		if (bannerTimer > 0f && bannerText != null)
		{
			float bannerScale = 0.85f;
			string text2 = StringTable.aLA() + bannerText + StringTable.aLa();
			Vector2 vector4 = font.MeasureString(text2) * bannerScale;
			float num8 = 0.7f + 0.3f * MathF.Sin((float)session.GetElapsedTime().TotalSeconds * 12f);
			DrawShadowedString(spriteBatch, font, text2, new Vector2((float)num3 + ((float)num - vector4.X) / 2f, num4 + num2 + 8), bannerColor * num8, bannerScale);
		}
	}

	/// <summary>
	/// Adds lights for hazards and the boss. Fire tiles are sampled with stride count / 14, so 100
	/// tiles give stride 7 and 15 lights; shards use count / 8 the same way. The boss light's
	/// colour follows its kind, or crimson when enraged, and its radius grows to 1700 in darkness.
	/// A Verdant boss's light dims with FadeAmount, down to 0.1.
	/// </summary>
	public static void ContributeLights(LightRenderer lights)
	{
		if (pulseMarkers.Count > 0)
		{
			foreach (PulseMarker item in pulseMarkers)
			{
				lights.AddLight(item.Position, 500f, CrimsonColor, 0.7f);
			}
		}
		if (fireCells.Count > 0)
		{
			float num = GameSession.GetInstance().Grid.GetTileSize();
			int num2 = Math.Max(1, fireCells.Count / 14);
			int num3 = 0;
			foreach (KeyValuePair<Point, float> item2 in fireCells)
			{
				if (num3++ % num2 == 0)
				{
					lights.AddLight(new Vector2((float)item2.Key.X + 0.5f, (float)item2.Key.Y + 0.5f) * num, 380f, EmberColor, 0.6f);
				}
			}
		}
		foreach (ShockwaveBurst item3 in shockwaves)
		{
			lights.AddLight(item3.Position, 420f, CrimsonColor, 0.55f);
		}
		foreach (Trail item4 in trails)
		{
			lights.AddLight(item4.Position, 320f, EmberColor, 0.55f * MathHelper.Clamp(item4.lifetime / 2.4f, 0f, 1f));
		}
		foreach (BlastRing item5 in blastRings)
		{
			if (!(item5.radius <= 0f))
			{
				for (int i = 0; i < 4; i++)
				{
					float num4 = (float)Math.PI * 2f * (float)i / 4f;
					lights.AddLight(item5.Center + new Vector2(MathF.Cos(num4), MathF.Sin(num4)) * item5.radius, 420f, EmberColor, 0.5f);
				}
			}
		}
		foreach (Bolt item6 in bolts)
		{
			lights.AddLight(item6.Position, 380f, FrostColor, 0.55f);
		}
		if (shards.Count > 0)
		{
			int num5 = Math.Max(1, shards.Count / 8);
			for (int num6 = 0; num6 < shards.Count; num6 += num5)
			{
				lights.AddLight(shards[num6].Position, 260f, ToxicColor, 0.55f);
			}
		}
		if (CurrentBoss == null)
		{
			return;
		}
		Color color = (enraged ? CrimsonColor : ((bossKind == BossKind.Glacial) ? VioletColor : ((bossKind == BossKind.Verdant) ? ToxicColor : ((bossKind == BossKind.Radiant) ? FrostColor : ((bossKind != BossKind.Ultimate) ? new Color(255, 120, 80) : new Color(255, 70, 45))))));
		float intensity = 0.85f * ((bossKind == BossKind.Verdant) ? MathHelper.Clamp(CurrentBoss.FadeAmount, 0.1f, 1f) : 1f);
		float num7 = ((darknessTimer > 0f) ? 1700f : ((bossKind != BossKind.Ultimate) ? 1300f : 1600f));
		lights.AddLight(CurrentBoss.Position, num7, color, intensity);
		if (state == ControllerState.Recover && currentAttack == AttackType.Nova && ambushStep < 2)
		{
			lights.AddLight(ambushTarget, 620f, ToxicColor, 0.7f);
		}
		if (state == ControllerState.Recover && currentAttack == AttackType.Pillars)
		{
			bool flag = stateTimer >= 1.3f;
			for (int j = 0; j < lineCount; j++)
			{
				for (int l = 1; l <= 3; l++)
				{
					lights.AddLight(Vector2.Lerp(lineStarts[j], lineEnds[j], (float)l / 4f), 420f, FrostColor, flag ? 0.8f : 0.35f);
				}
			}
		}
		if (state == ControllerState.Recover && currentAttack == AttackType.Orbit && stateTimer >= 0.9f)
		{
			for (int num8 = 0; num8 < 3; num8++)
			{
				float num9 = beamAngle + (float)Math.PI * 2f * (float)num8 / 3f;
				Vector2 vector = new Vector2(MathF.Cos(num9), MathF.Sin(num9));
				for (float num10 = 600f; num10 < ArenaRadius; num10 += 700f)
				{
					lights.AddLight(CurrentBoss.Position + vector * num10, 380f, VioletColor, 0.6f);
				}
			}
		}
		if (state == ControllerState.Recover && currentAttack == AttackType.Sweep && stateTimer >= 1.25f)
		{
			for (int num11 = 0; num11 < 5; num11++)
			{
				Vector2 vector2 = new Vector2(MathF.Cos(spokeAngles[num11]), MathF.Sin(spokeAngles[num11]));
				lights.AddLight(spokeOrigin + vector2 * spokeReach, 520f, EmberColor, 0.8f);
			}
		}
		if (state == ControllerState.Recover && currentAttack == AttackType.Lance && stateTimer >= 0.9f && breathDirection != Vector2.Zero)
		{
			for (float num12 = 500f; num12 < 2300f; num12 += 600f)
			{
				lights.AddLight(CurrentBoss.Position + breathDirection * num12, 460f, EmberColor, 0.75f);
			}
		}
	}

	/// <summary>
	/// Approximates a circle with 44 squares placed in world space and projected one by one, so
	/// rings draw as ellipses in the isometric view.
	/// </summary>
	private static void DrawRing(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color, int size)
	{
		for (int i = 0; i < 44; i++)
		{
			float num = (float)Math.PI * 2f * (float)i / 44f;
			Vector2 vector = ToScreen(center + new Vector2(MathF.Cos(num), MathF.Sin(num)) * radius);
			spriteBatch.Draw(pixel, new Rectangle((int)vector.X - size / 2, (int)vector.Y - size / 2, size, size), color);
		}
	}

	/// <summary>
	/// One square every 130 world units, with at least two intervals (three squares) for short
	/// lines.
	/// </summary>
	private static void DrawLine(SpriteBatch spriteBatch, Texture2D pixel, Vector2 start, Vector2 end, Color color, int size)
	{
		float val = Vector2.Distance(start, end);
		int num = Math.Max(2, (int)(val / 130f));
		for (int i = 0; i <= num; i++)
		{
			Vector2 vector = ToScreen(Vector2.Lerp(start, end, (float)i / (float)num));
			spriteBatch.Draw(pixel, new Rectangle((int)vector.X - size / 2, (int)vector.Y - size / 2, size, size), color);
		}
	}

	/// <summary>
	/// Draws a black copy one pixel down and right under the coloured text.
	/// </summary>
	private static void DrawShadowedString(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, float scale)
	{
		spriteBatch.DrawString(font, text, position + Vector2.One, Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
	}

	/// <summary>
	/// Four filled strips of the given thickness along the inside of bounds.
	/// </summary>
	private static void DrawFrame(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, int thickness, Color color)
	{
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
		spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
	}

	/// <summary>
	/// Creates the readonly collections and the fixed colours. Array sizes match their users: five
	/// spokes, five lightning lines (MaxLines) and four vines (VineCount).
	/// </summary>
	static BossController()
	{
		trails = new List<Trail>();
		fireCells = new Dictionary<Point, float>();
		shockwaves = new List<ShockwaveBurst>();
		spokeAngles = new float[5];
		spokePillarReach = new float[5];
		minions = new List<Enemy>();
		bolts = new List<Bolt>();
		CrystalColor = new Color(230, 230, 245);
		chainDashDirection = new Vector2(1f, 0f);
		lineStarts = new Vector2[5];
		lineEnds = new Vector2[5];
		crystalCells = new Dictionary<Point, float>();
		orbState = OrbState.Idle;
		toxicDashDirection = new Vector2(1f, 0f);
		shards = new List<Shard>();
		vineStarts = new Vector2[4];
		vineEnds = new Vector2[4];
		vineProgress = new float[4];
		vineHit = new bool[4];
		frostCells = new Dictionary<Point, float>();
		rageDirection = new Vector2(1f, 0f);
		CrimsonColor = new Color(235, 60, 45);
		EmberColor = new Color(255, 140, 40);
		VioletColor = new Color(170, 90, 255);
		FrostColor = new Color(140, 220, 255);
		ToxicColor = new Color(110, 255, 130);
		MintColor = new Color(170, 245, 210);
		cellKeysBuffer = new List<Point>();
	}
}
