/*
 * Implements the Assassin side of the hero: timed states, effects, damage bonuses and passive
 * healing. ShadowTimer, cooldownTimer, auraLingerTimer, StunTimer2 and the assassinStacks count
 * are the shared state read here. TriggerBurst, DrawAura, ApplyAssassinBonus and
 * UpdateAssassinPassives each read those timers, and ResetState puts them back to their starting
 * values. Damage goes through ApplyAssassinBonus, which stacks the Isolation and Ambush
 * multipliers on top of ApplyBonusDamage. PlayDivineSpawn and SpawnRingBursts are static and emit
 * effects at a given position without touching hero state. Healing always goes through Heal, which
 * works in fractions of max health.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay {

    public partial class Hero {
        internal const string ReapersClawName = "reapers-claw";
        internal const string GhostShroudName = "ghost-shroud";
        internal const string DeathPounceName = "death-pounce";
        internal const float BaseMoveSpeed = 300f;
        internal const int MaxAssassinStacks = 2;

        /// <summary>
        /// While positive the hero counts as active (see IsActive); TriggerBurst zeroes it when it
        /// fires its effects.
        /// </summary>
        private float ShadowTimer;
        private float rateScale;
        private float auraTickTimer;
        /// <summary>
        /// Cut directly by the Vitality passive while assassinStacks is 1; that subtraction has no
        /// floor, so it can drop below zero.
        /// </summary>
        private float stackTimer;
        /// <summary>
        /// While positive, the next hit from ApplyAssassinBonus with Ambush learned gets the Ambush
        /// multiplier and sets this back to zero, so one window pays out once.
        /// </summary>
        private float auraLingerTimer;
        private bool isMarked;
        private float pulseTimer;
        private float pulseTickTimer;
        private float pulseDamage;
        private float pulseProgress;
        private long pulseTotalDamage;
        /// <summary>
        /// Positive means stunned (IsStunned); while it is positive, UpdateAssassinPassives heals
        /// 4% of max health per call and zeroes one status timer.
        /// </summary>
        private float StunTimer2;
        private float novaTickTimer2;
        /// <summary>
        /// Drives DrawAura: nothing is drawn at zero or below, and the animation plays as this
        /// counts down through the last GlowAlpha seconds.
        /// </summary>
        private float cooldownTimer;

        private const float AssassinParam01 = 0.6f;
        private const float AssassinParam02 = 1250f;
        internal const float AssassinParam03 = 0.45f;
        internal const float AssassinParam04 = 0.22f;
        internal const float AssassinParam05 = 0.3f;
        internal const float AssassinParam06 = 0.05f;
        internal const float AssassinParam07 = 0.015f;
        internal const float AssassinParam08 = 0.02f;
        internal const float AssassinParam09 = 2f;
        internal const int AssassinParam10 = 4;
        internal const int AssassinParam11 = 3;
        internal const float AssassinParam12 = 0.05f;
        internal const float AssassinParam13 = 0.08f;
        internal const float AssassinParam14 = 340f;
        internal const float AssassinParam15 = 420f;
        internal const float AssassinParam16 = 0.65f;
        internal const float AssassinParam17 = 1.5f;
        internal const float AssassinParam18 = 0.01f;
        internal const float AssassinParam19 = 0.015f;
        internal const float AssassinParam20 = 320f;
        internal const float AssassinParam21 = 360f;
        private const float AssassinParam22 = 0.5f;
        internal const int AssassinParam23 = 6;
        internal const int AssassinParam24 = 8;
        internal const float AssassinParam25 = 0.04f;
        internal const float AssassinParam26 = 0.05f;
        internal const float AssassinParam27 = 4f;
        internal const float AssassinParam28 = 5f;
        internal const float AssassinParam29 = 0.06f;
        internal const float AssassinParam30 = 0.015f;
        internal const float AssassinParam31 = 0.15f;
        internal const float AssassinParam32 = 0.15f;
        internal const float AssassinParam33 = 0.35f;
        internal const float AssassinParam34 = 0.25f;
        internal const float AssassinParam35 = 4f;
        internal const float AssassinParam36 = 0.3f;
        internal const float AssassinParam37 = 60f;
        internal const float AssassinParam38 = 0.12f;
        internal const float AssassinParam39 = 0.18f;
        internal const float AssassinParam40 = 0.2f;
        internal const float AssassinParam41 = 0.5f;
        internal const float AssassinParam42 = 0.6f;
        internal const float AssassinParam43 = 0.8f;
        internal const float AssassinParam44 = 1f;
        internal const float AssassinParam45 = 4f;
        internal const float AssassinParam46 = 0.5f;
        internal const float AssassinParam47 = 0.3f;
        internal const float AssassinParam48 = 0.4f;
        internal const float AssassinParam49 = 2f;
        internal const float AssassinParam50 = 0.12f;
        internal const float AssassinParam51 = 3f;

        private int comboCount;
        private bool burstPending;
        private float auraTimer2;
        private int comboStacks;
        private float chargeRate;
        private float decayTimer;
        private float bonusTimer;
        private float healAccumulator;
        private float explosionCharge;
        private float auraTimer3;
        private bool hasAura;
        private int burnTickCount;
        private int frostTickCount;
        private int shockTickCount;
        private double burnTickTimer;
        private double damageTaken;
        private double elapsedTime;
        public const int MaxStacks = 5;
        public const int BaseDuration = 600;
        public const int MinLevel = 1;
        private const float StackParam1 = 110f;
        private const float StackParam2 = 600f;
        private const float StackParam3 = 450f;
        private const float StackParam4 = 250f;
        public const int StackParam5 = 5;
        public const int StackParam6 = 200;
        public const int StackParam7 = 40;
        private const float StackParam8 = 0.45f;
        private const float StackParam9 = 0.06f;
        private const float StackParam10 = 1.6f;
        /// <summary>
        /// Same value as the 497 literal DrawAura uses for its vertical ring offset and its glow
        /// scale.
        /// </summary>
        internal const float SpriteWidth = 497f;
        private readonly HeroClass heroClass;
        private GameContext equippedItem;
        private int level;
        public Vector2 Position;
        private long goldTotal;
        private long experienceTotal;
        private float damageBonus;
        private float attackRate;
        internal float BonusDefense;
        private float magicPower;
        internal float AttackSpeedBonus;
        private float cooldownReduction;
        private bool AuraActivated;
        private long killCount;
        private readonly float baseDefense;
        public float RangeFlat;
        private readonly long BaseHealth;
        private readonly long BaseDamage;
        private readonly float BaseCooldown;
        private readonly long BaseArmor;
        private readonly float BaseAbilityPower;
        public const int HitParam1 = 2;
        private bool LastHitWasProc;
        private long LastHitDamage;
        private int PulseCounter;
        public bool hasMovedThisTurn;
        private const float RecoilParam1 = 0.35f;
        private float BurnTimer2;
        private bool isFlashing;
        private Vector2 recoilVelocity;
        private const float RecoilParam2 = 0.07f;
        private const float RecoilParam3 = 0.4f;
        private const float RecoilParam4 = 0.7f;
        private const float RecoilParam5 = 26f;
        private const float RecoilParam6 = 40f;
        internal bool ExtraFlag1;
        internal bool IsDead2;
        internal long BonusHealthPoints;
        internal long BonusShieldPoints;
        internal long BonusEnergyPoints;
        internal float BonusAttack;
        public const int TierParam = 4;
        private int weaponTier;
        private HeroClass CachedHeroClass;
        private int skillPoints;
        private bool isCharging;
        public float BonusRegen;
        public float RegenPct;
        public int BerserkerStacks;
        public int ChainLevel;
        public int ForkCount;
        public int BrandStacks;
        public int RegenPerHit;
        public int StonePactStacks;
        public int ExtraStacks;
        public bool GuardianAngel;
        public int ConduitStacks;
        private bool isPaused;
        private float FlashTimer;
        private bool IsChaining;
        private bool IsOverdrive;
        internal float BurnChance;
        private float cooldownTimer2;
        public bool IsCharged;
        public bool HasChainSpark;
        public bool GlassDancer;
        public bool Bulwark;
        public bool Deadeye;
        public bool BloodRitual;
        public bool IsCharging3;
        public int OrbitCount;
        public int FrostLevel;
        public bool GravityWell;
        public bool HasVenomAura;
        public bool HasMarkAura;
        public int EngineerStacks;
        public bool LastLaugh;
        public bool EchoCast;
        public float AbilityDamageBonus;
        public int Evolved;
        public int SetBonuses;
        private bool isChainReacting;
        private float elapsedTime2;
        private float StackedCharge;
        private float ChargeLevel;
        private float frostPulseTimer2;
        private float shockTimer;
        private float auraStrength;
        private bool IsGlowing;
        private float pillarTimer;
        private bool IsReady;
        private float starfallTimer;
        private int ChargeCount;
        private float ChargeTimer3;
        private bool ChargeTriggered;
        private float OrbitAngle;
        private float orbitPulseTimer;
        private float orbitTickTimer;
        private float frostTickTimer2;
        private float frostRingTimer;
        private float venomTimer;
        private float markTimer;
        private bool stackingDisabled;
        private int lightningCounter;
        private const float PullParam1 = 300f;
        private const float PullParam2 = 3f;
        private float RechargeTimer;
        private float PullTimer;
        private float DashTimer2;
        private float FlashTimer2;
        private const float AimParam = 0.35f;
        private bool AimFlag;
        private Vector2 LastAimPoint;
        internal const int TrailParam1 = 32;
        internal const float TrailParam2 = 0.03f;
        internal const float TrailParam3 = 0.42f;
        internal const float TrailParam4 = 44f;
        private float TrailCooldown;
        private Vector2 LastTrailPosition;
        private float CurseTimer2;
        private float ReflectTimer;
        private float divineDamageMultiplier;
        private float particleTick;
        private Creature LockedTarget;
        private float markTimer2;
        private long markBaseDamage;
        private long MarkedDamage;
        private float markPulseTimer;
        private float SplitTimer;
        private Vector2 SplitPosition;
        private float SplitRadius;
        private float vortexTick;
        private float HasteTimer2;
        private float trailTimer;
        private Vector2 previousPosition;
        private int lightningTicks;
        private int PulseCounter2;
        private float LinkTimer;
        private int NovaDepth;
        private float AuraTimer3;
        private Vector2 AuraPosition;
        private int bladeCounter;
        private int pulseCounter;
        private int novaTicks;
        private float ReticleTimer;
        private float EchoTimer;
        private float Charge;
        private bool hasFocusRing;
        private float flameTickTimer2;
        private float flameTextTimer;
        private float AuraTimer;
        private float calmTimer;
        private bool wasPurified;
        private float BurstTimer;
        private int BurstCount;
        private int ImplodeCounter;
        private long PendingDrain;
        private float trailSampleTimer;
        private bool isRefreshing;
        public bool SecondWindPending;
        private bool hasRevived;
        private float auraTimer;
        private float implosionTimer;
        private int implosionDamage;
        private long implosionStrength;
        private float chainTimer;
        private float chainPulseTimer;
        private Vector2 beamStart;
        private Vector2 beamEnd;
        private long chainDamage;
        private float flameTimer;
        private float flameTickTimer;
        private long flameDamage;
        private float meteorTimer;
        private int meteorsRemaining;
        private long meteorDamage;
        private float DazeTimer;
        private float blastPulseTimer;
        private float AttackCooldown;
        private float frostPulseTimer;
        private float frostSlowTimer;
        private float BurnTimer;
        private float drainAccumulator;
        private float passiveAccumulator;
        private float HealAuraTimer;
        private float HealPulseCooldown;
        private float warmupTimer;
        private float LiftTimer;
        private Vector2 dashStart;
        private Vector2 dashEnd;
        private long dashDamage;
        private float detonateRadius;
        private float Energy;
        internal const float DashDuration = 0.42f;
        private float novaTimer;
        private float novaTickTimer;
        private long novaDamage;
        private float novaRadius;
        private float DashTimer;
        private float beaconTickTimer;
        private Vector2 ShockCenter;
        private float ShockwaveTimer;
        private float ShockwaveInterval;
        private Vector2 SnowCenter;
        private float SnowTimer;
        private float SnowInterval;
        private float StunTimer;
        private float ArcaneTimer;
        private float ArcaneInterval;
        private bool IsDetonating;
        private long pendingDetonationDamage;
        private Vector2 ImplodeCenter;
        private float ImplodeTimer;
        private float ImplodeInterval;
        private long ImplodeDamage;
        private float SpinTimer;
        private float SpinAngle;
        private float ChargeTimer;
        private long SpinDamage;
        private float Clock;
        public bool hasRapidSpirit;
        private int ComboCount;
        private float ComboTimer;
        private int pulseCounter2;
        private int SwingCount;
        private float swingValue;
        private int MarkCount;
        private float MarkTimer;
        private int GuardStacks;
        private float GuardTimer;
        private float RingTimer;
        private float RingTickTimer;
        private float ArcTimer;
        private float ArcTickTimer;
        private float HasteTimer;
        private const float baseInterval = 2f;
        private float ReboundTimer;
        private float SpiralTickTimer;
        private long ReboundCharge;
        private float BlastTimer;
        private float ShockTickTimer;
        private float FlameTickTimer;
        private Vector2 AnchorPoint;
        private float AnchorTimer;
        private float PullTickTimer;
        private Vector2 HealPulsePosition;
        private float HealPulseTimer;
        private float VineTickTimer;
        private float AuraTimer2;
        private float CooldownTimer;
        private float WarmupTimer;
        private float barrierPriority;
        private float CloakTimer;
        private float StackResetTimer;
        private long StackCount;
        private float OrbitTimer;
        private float ChainTimer;
        private float ChainInterval;
        private float DoubleXpTimer;
        private bool HasHazard;
        private float ScanTimer;
        private float PillarTimer;
        private bool IsEmpowered;
        internal long BonusDamageFlat;
        private bool isDead;
        private bool isInvisible;
        private bool isStunned;
        private Vector2 facingDirection;
        private float DamageBonusRatio;
        private float SlowFieldTimer;
        private float ChillStrength;
        private float ChillTimer;
        private float FreezeStrength;
        private float FreezeTimer;
        private long BonusAccumulator;
        private float DrainTimer;
        private float burstCooldown;
        private float volleyCooldown;
        private float echoCooldown;
        private float goldenCooldown;
        private float EmpowerTimer;
        private float ImmunityTimer;
        private const float DefaultRange = 1200f;
        private const float LeashRange = 2400f;
        public Vector2 Anchor;
        private bool IsAnchored;
        public bool AnchorFlag;
        private float RetargetTimer;
        private bool RetargetFlag;
        private readonly SpriteAnimator AttackController;
        private Vector2? MoveTarget;
        private List<Creature.PathNode> AttachedMarks;
        private int PathIndex;
        private float CastCooldown;
        private bool CastPending;
        private bool ComboArmed;
        private Vector2 AimTarget;
        private const float AimParam2 = 0.3f;
        private bool FlipSide;
        private string TextureName;
        private int FrameIndex;
        private float tickAccumulator;
        private float FadeTime;
        private int AccumulatedSurge;
        internal float CritBonus;
        internal float ArmorFlat;
        internal float ExtraBonus;
        private float FrostTimer2;
        private float burnDamage;
        private float freezeTimer;
        private float FrostTimer;
        private float crystalTickTimer;
        private float DeathMarkTimer;
        private float CleanseTimer;
        private float blessingTimer;
        private float burnParticleTimer;
        private long burnDamage2;
        private float PoisonTimer;
        private float frostTickTimer;
        private float frostParticleTimer;
        private long frostDamage;
        private float ChillTimer2;
        private float shockTickTimer;
        private float shockParticleTimer;
        private long shockDamage;
        private float statusValue;
        private float CurseTimer;
        private float poisonRate;
        private Vector2 pushVelocity;
        private double tauntEndTime;
        private bool hasTauntTarget;
        private int ChantCount;
        private float ChantTimer;
        private const float ChantParam = 0.3f;
        private HeroClass CachedAbilityClass;
        private int cachedAbilityIndex;
        private const float ComboWindowSeconds = 0.07f;
        private float NextTrailTime;
        private long BloodAccumulator;
        internal const int BloodParam = 10;
        private float ChargeTimer2;
        private float NovaTickTimer;
        private float GlowTickTimer;
        private float NovaRadius;
        private float NovaDrainRatio;
        private float BarrageTimer;
        private float BarrageTickTimer;
        private float OrbitTimer2;
        private float OrbitSeekRange;
        private float OrbitDrainRatio;
        private float EnrageTimer;
        private float HolyTickTimer;
        private int HolyStacks;
        private float HolyStackRatio;
        private const float ArcSegmentCount = 16f;
        private const float ConeMinimum = 1.22f;
        private const float BeamLength = 60f;
        private const float AngleSpread = 0.26f;
        private const float CurveExponent = 1.15f;
        private const float OrbitRadius = 150f;
        private int ColorCursor;
        private int ChantStep;
        internal const float FloatingTextOffset = -400f;
        private float SpawnAccumulator;
        private float RingIntensity;
        private const float SpawnParam1 = 1f;
        private const float SpawnInterval = 0.028f;
        private const int MaxEnemyCount = 420;
        private const float SpawnParam2 = 0.5f;
        private const float GlowHeight = 2.6f;
        private const float TrailStartOffset = -12f;
        private const float BaseSpeed = 50f;
        private const float CurveStart = 0.16f;
        private const float CurveParam = 9f;
        private const float CurveMax = 13.5f;
        private const int CacheParam1 = 12;
        private const int CacheParam2 = 8;
        private static int nextCacheSlot;
        private static ushort spawnCounter;
        private Creature lockedEnemy;
        private GameContext lockedBuilding;
        private float retargetTimer;
        private bool ShouldRedirect;
        /// <summary>
        /// Scale of the white core drawn inside each diamond of the DrawAura ring, relative to its
        /// colored outer diamond.
        /// </summary>
        internal const float RingThickness = 0.45f;
        private double lockStartTime;
        internal const double LockParam = 0.09;
        private Creature queuedEnemy;
        private GameContext queuedBuilding;
        private const float RingRadius = 140f;
        /// <summary>
        /// Used by DrawAura as the length, in seconds of cooldownTimer, over which the ring
        /// expands, and by the Isolation effect as its particle scale.
        /// </summary>
        internal const float GlowAlpha = 0.6f;
        private float holdTimer;
        private Vector2 lastAimPoint;
        private Creature aimedEnemy;
        private GameContext aimedBuilding;
        private bool PathBlocked;
        private bool PathFlag;
        private Vector2 pulseOrigin;
        private const float PathParam = 0.5f;
        private float PathTimer;
        private bool IsSettled;

        /// <summary>
        /// A creature counts only when it is non-null, has a LastFrame of zero or more, and reports
        /// IsVisible; all three must hold.
        /// </summary>
        private static bool IsVisibleCreature(Creature creature) {
            return creature != null && creature.LastFrame >= 0 && creature.IsVisible;
        }

        /// <summary>
        /// Needs both a running ShadowTimer and a living hero, so a hero that dies while the timer
        /// runs reads as inactive.
        /// </summary>
        public bool IsActive => ShadowTimer > 0f && !IsDead();

        internal bool IsStunned => StunTimer2 > 0f;

        /// <summary>
        /// Returns the current assassinStacks count, not a rank; -1 means the hero is not an
        /// Assassin or the id is not the one localized key checked.
        /// </summary>
        internal int GetAbilityLevel(string abilityId) {
            if (Class() != HeroClass.Assassin || !(abilityId == Localization.LocalizedText.St())) {
                return -1;
            }
            return assassinStacks;
        }

        /// <summary>
        /// Sets the Assassin timers back to zero and clears the mark flag; assassinStacks starts at
        /// 2, the same value as MaxAssassinStacks.
        /// </summary>
        private void ResetState() {
            ShadowTimer = 0f;
            rateScale = 0f;
            auraLingerTimer = 0f;
            assassinStacks = 2;
            stackTimer = 0f;
            isMarked = false;
            pulseTimer = 0f;
            StunTimer2 = 0f;
            cooldownTimer = 0f;
        }

        /// <summary>
        /// Ends an active shadow state with a burst of implosion, glow, ring and light flash at the
        /// hero's position; with no active state it does nothing.
        /// </summary>
        private void TriggerBurst() {
            if (ShadowTimer <= 0f) {
                return;
            }
            // The timer is cleared before the effects run, so a second call in the same frame hits
            // the early return and does not play the burst twice.
            ShadowTimer = 0f;
            // The particle calls use null-conditional access, so a missing particle system skips
            // only the particles while the lighting flash still runs.
            ParticleSystem particles = MainGame.Instance().Particles();
            particles?.SpawnImplosion(Position, 220f, 20, BloodColor);
            particles?.SpawnGlowingExplosionParticles(Position, 14, AssassinColor, 1f);
            particles?.SpawnShockwaveRing(Position, 190f, AssassinColor, 0.3f, 7f);
            MainGame.Instance().GetLighting()?.AddFlash(Position, 520f, AssassinColor, 0.18f);
        }

        /// <summary>
        /// Static so it can play at any position without a hero instance; it layers implosion,
        /// pillar, nova, two rings, spiral and upward particles, then a ring of custom sparks.
        /// </summary>
        internal static void PlayDivineSpawn(Vector2 position) {
            ParticleSystem particles = MainGame.Instance().Particles();
            if (particles != null) {
                Random rng = MainGame.Instance().Rng;
                particles.SpawnImplosion(position, 320f, 38, DarkPurpleColor);
                particles.SpawnDivinePillar(position, 30, Color.White, BloodColor, 520f, 48f);
                particles.SpawnNovaPulse(position, 330f, BloodColor, 70, 560f, 34, 1.2f);
                particles.SpawnShockwaveRing(position, 320f, AssassinColor, 0.5f, 10f);
                particles.SpawnShockwaveRing(position, 190f, Color.White, 0.35f, 6f);
                particles.SpawnGlowingSpiralParticles(position, 26, BloodColor, 1.5f);
                particles.SpawnGlowingUpwardParticles(position, 16, AssassinColor, 1.6f);
                // A random start angle turns the whole spark ring each call, while the 22 sparks
                // stay evenly spaced at TwoPi/22 apart.
                float startAngle = (float)(rng.NextDouble() * MathHelper.TwoPi);
                for (int i = 0; i < 22; i++) {
                    float angle = startAngle + MathHelper.TwoPi * i / 22f;
                    Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                    float speed = 360f + (float)rng.NextDouble() * 260f;
                    // Every third spark is white; of the rest, even indices get AssassinColor and
                    // odd ones BloodColor, e.g. i=0 white, i=2 Assassin, i=3 white, i=5 Blood.
                    Color tint = i % 3 == 0 ? Color.White : i % 2 == 0 ? AssassinColor : BloodColor;
                    // Sparks start 36 units out along their direction at 360 to 620 speed, and a
                    // fixed (-90, -90) velocity is added so the whole ring drifts up and left.
                    particles.SpawnCustomParticle(position + direction * 36f, direction * speed + new Vector2(-90f, -90f), 0.5f + (float)rng.NextDouble() * 0.25f, tint, 5f + 6f * (float)rng.NextDouble(), 1f, 0f);
                }
            }
            // Sits outside the null check, so the flash plays even when no particle system is
            // available.
            MainGame.Instance().GetLighting()?.AddFlash(position, 900f, Color.Lerp(BloodColor, Color.White, 0.5f), 0.3f);
        }

        /// <summary>
        /// Appends ten sprite particles to a caller-owned list and trims it to its newest 32; the
        /// sprite comes from the animator's current frame info.
        /// </summary>
        internal static void SpawnRingBursts(List<VisualParticle> particles, SpriteAnimator animator, Vector2 origin) {
            // Null inputs or Camera.SkipEffects leave the list untouched; a missing texture or
            // frame cache below also exits before anything is added.
            if (particles == null || animator == null || Camera.SkipEffects) {
                return;
            }
            (Texture2D texture, FrameCache frames, int frameCount) = animator.GetFrameInfo();
            if (texture == null || frames == null) {
                return;
            }
            // Eight radial particles sit at half-step angles, (i + 0.5) / 8 of a turn, so the
            // first points at 22.5 degrees and none lies on an axis.
            for (int i = 0; i < 8; i++) {
                float angle = MathHelper.TwoPi * (i + 0.5f) / 8f;
                Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                // Cycles over i % 3: life 0.5, 0.55, 0.6 and speed 230, 280, 330 (230 + BaseSpeed
                // * step); the same value fills both Radius and Speed.
                float life = 0.5f + 0.05f * (i % 3);
                particles.Add(new VisualParticle {
                    Position = origin,
                    Radius = life,
                    Speed = life,
                    Angle = 0f,
                    Sprite = texture,
                    Renderer = frames,
                    Frames = frameCount,
                    Looping = true,
                    Tint = i % 2 == 0 ? BloodColor : AssassinColor,
                    Velocity = direction * (230f + BaseSpeed * (i % 3))
                });
            }
            // Two extra particles travel along (-1, -1) at 150 and 260 speed (OrbitRadius + 110 *
            // i), the first white and the second BloodColor.
            for (int i = 0; i < 2; i++) {
                float life = 0.7f + 0.15f * i;
                particles.Add(new VisualParticle {
                    Position = origin,
                    Radius = life,
                    Speed = life,
                    Angle = 0f,
                    Sprite = texture,
                    Renderer = frames,
                    Frames = frameCount,
                    Looping = true,
                    Tint = i == 0 ? Color.White : BloodColor,
                    Velocity = new Vector2(-1f, -1f) * (OrbitRadius + 110f * i)
                });
            }
            // Removes from the front, so the oldest entries go first; e.g. a list at 40 after
            // adding loses its first 8 and keeps the last 32.
            if (particles.Count > 32) {
                particles.RemoveRange(0, particles.Count - 32);
            }
        }

        /// <summary>
        /// Draws an expanding elliptical ring of diamonds, twelve radial spokes and three glow
        /// layers while cooldownTimer is running; the caller owns the SpriteBatch Begin/End.
        /// </summary>
        private void DrawAura(SpriteBatch spriteBatch, Vector2 center) {
            if (cooldownTimer <= 0f) {
                return;
            }
            Atlas atlas = MainGame.Instance().pixelTexture2;
            Texture2D glow = atlas.GlowTexture();
            Texture2D pixel = atlas.PixelTexture();
            // Without the pixel texture nothing is drawn; a missing glow texture skips only the
            // final glow layers.
            if (pixel == null) {
                return;
            }
            // Progress runs 0 to 1 as cooldownTimer falls from GlowAlpha (0.6) to 0; any value
            // above 0.6 clamps progress to 0 and holds the opening frame.
            float progress = 1f - MathHelper.Clamp(cooldownTimer / GlowAlpha, 0f, 1f);
            // Cubic ease-out for size, quadratic fade for alpha: at progress 0.5, easeOut = 1 -
            // 0.125 = 0.875 and fade = 0.25, so the ring radius is 70 + 330 * 0.875 = 358.75.
            float easeOut = 1f - (1f - progress) * (1f - progress) * (1f - progress);
            float fade = (1f - progress) * (1f - progress);
            // Moves the ring center vertically from the given center by 497 * (VerticalFraction()
            // - 0.5); a fraction of 0.5 leaves it at the center.
            Vector2 ringCenter = center + new Vector2(0f, 497f * (VerticalFraction() - 0.5f));
            float ringRadius = 70f + 330f * easeOut;
            // The 26 ring points rotate by up to 0.9 radians over the animation, and their Y
            // offset is halved so the ring reads as a flat ellipse.
            for (int i = 0; i < 26; i++) {
                float angle = MathHelper.TwoPi * i / 26f + progress * 0.9f;
                Vector2 point = ringCenter + new Vector2(MathF.Cos(angle) * ringRadius, MathF.Sin(angle) * ringRadius * 0.5f);
                Color tint = i % 2 == 0 ? BloodColor : AssassinColor;
                float size = (i % 2 == 0 ? 9f : 6f) * (1f - 0.5f * progress);
                // A PiOver4 rotation turns each square pixel into a diamond; the white pass at
                // size * RingThickness gives it a bright core.
                spriteBatch.Draw(pixel, point, null, tint * (0.85f * fade), MathHelper.PiOver4, new Vector2(0.5f, 0.5f), size, SpriteEffects.None, 0f);
                spriteBatch.Draw(pixel, point, null, Color.White * (0.7f * fade), MathHelper.PiOver4, new Vector2(0.5f, 0.5f), size * RingThickness, SpriteEffects.None, 0f);
            }
            // The spokes use the same half-height squash as the ring, so their directions lie on
            // the ellipse.
            for (int i = 0; i < 12; i++) {
                float angle = MathHelper.TwoPi * i / 12f + progress * 0.7f;
                Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.5f);
                // The squashed direction is shorter than 1 near the vertical, and scaling the
                // spoke length by it keeps spokes shorter toward the top and bottom.
                float stretch = direction.Length();
                float rotation = MathF.Atan2(direction.Y, direction.X);
                // Each spoke starts offset from the center and grows outward because its origin is
                // (0, 0.5), the left middle of the pixel.
                float offset = 30f + OrbitRadius * easeOut;
                float length = (70f + 250f * easeOut) * stretch;
                float width = (i % 2 == 0 ? 8f : 5f) * (1f - progress);
                Color tint = i % 2 == 0 ? Color.White : BloodColor;
                // A faint AssassinColor underlay at GlowHeight times the width is drawn first, and
                // the brighter spoke goes on top.
                spriteBatch.Draw(pixel, ringCenter + direction * offset, null, AssassinColor * (0.3f * fade), rotation, new Vector2(0f, 0.5f), new Vector2(length, width * GlowHeight), SpriteEffects.None, 0f);
                spriteBatch.Draw(pixel, ringCenter + direction * offset, null, tint * (0.85f * fade), rotation, new Vector2(0f, 0.5f), new Vector2(length, width), SpriteEffects.None, 0f);
            }
            if (glow != null) {
                Vector2 origin = new Vector2(glow.Width / 2f, glow.Height / 2f);
                // Scales the glow texture so its width maps to 497 units before each layer applies
                // its own growth factor.
                float scale = 497f / glow.Width;
                spriteBatch.Draw(glow, center, null, DarkPurpleColor * (0.55f * (1f - progress)), 0f, origin, scale * (0.5f + 1.5f * easeOut), SpriteEffects.None, 0f);
                spriteBatch.Draw(glow, center, null, BloodColor * (0.55f * fade), 0f, origin, scale * (0.35f + 1.1f * easeOut), SpriteEffects.None, 0f);
                spriteBatch.Draw(glow, center, null, Color.White * (0.9f * fade * (1f - progress)), 0f, origin, scale * (0.2f + 0.55f * easeOut), SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Looks up the unit by a localized name and takes the Range from its stats at the hero's
        /// rank in the same key; 12 is returned when no such unit is found.
        /// </summary>
        private float GetAttackRange() {
            HeroAbility ability = UnitRoster.FindUnitByName(Localization.LocalizedText.St());
            if (ability != null) {
                return ability.GetLevelStats(GetAbilityRank(Localization.LocalizedText.St())).Range;
            }
            return 12f;
        }

        /// <summary>
        /// Fraction is of max health, e.g. 0.03 of 1000 gives 30 before ApplyDamageModifiers; zero,
        /// negative or dead returns without change.
        /// </summary>
        private void Heal(float fraction) {
            if (fraction <= 0f || IsDead()) {
                return;
            }
            // The long cast truncates and Math.Max lifts the result to 1, so max health 20 at 0.03
            // still heals 1; the sum is capped at max health.
            SetHealth(Math.Min(GetMaxHealth(), GetHealth() + ApplyDamageModifiers(Math.Max(1L, (long)(GetMaxHealth() * fraction)))));
        }

        /// <summary>
        /// True when no other living, valid creature lies within 300 units of the point and no
        /// other building with HasAbility lies within the building clearance of its tile center.
        /// </summary>
        private bool IsSpawnClear(Vector2 point, Creature ignoredCreature, GameContext ignoredBuilding = null) {
            // 90000 is 300 squared, compared against squared distances so no square roots are
            // needed.
            float clearanceSq = 90000f;
            foreach (Creature creature in GetUnitsById().Values) {
                if (creature != ignoredCreature && creature.HasHealth() && IsValidTarget(creature) && Vector2.DistanceSquared(point, GetAnchorPosition(creature)) <= clearanceSq) {
                    return false;
                }
            }
            // Falls back to a tile size of 300 when there is no tile map, giving a building
            // clearance of 300 + 150 = 450.
            int tileSize = MainGame.Instance().tileMap?.GetTileSize() ?? 300;
            float buildingClearance = 300f + tileSize * 0.5f;
            foreach (GameContext building in MainGame.Instance().Cells.Values) {
                // Buildings are measured from the center of their tile, Position plus half the
                // tile size on each axis.
                if (building != ignoredBuilding && HasAbility(building) && Vector2.DistanceSquared(point, building.Position + new Vector2(tileSize / 2f, tileSize / 2f)) <= buildingClearance * buildingClearance) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For an Assassin with a target, runs ApplyBonusDamage first, then multiplies by the
        /// Isolation and Ambush factors; otherwise damage comes back unchanged.
        /// </summary>
        private long ApplyAssassinBonus(Creature target, long damage) {
            if (Class() != HeroClass.Assassin || target == null) {
                return damage;
            }
            damage = ApplyBonusDamage(target, damage);
            Vector2 targetPosition = GetAnchorPosition(target);
            ParticleSystem particles = MainGame.Instance().Particles();
            // Passes the target as the ignored creature so it does not block its own isolation
            // check.
            if (HasAbility(Skill.Isolation) && IsSpawnClear(targetPosition, target)) {
                // At multiplier 1 this is +25%: 400 becomes 500; Math.Max keeps the result at 1 or
                // more.
                damage = Math.Max(1L, (long)(damage * (1d + 0.25 * GetAbilityMultiplier(Skill.Isolation))));
                particles?.SpawnGlowingExplosionParticles(targetPosition, 4, AssassinColor, GlowAlpha);
            }
            // Ambush consumes the linger window, so only the first hit while auraLingerTimer is
            // positive gets the bonus.
            if (auraLingerTimer > 0f && HasAbility(Skill.Ambush)) {
                auraLingerTimer = 0f;
                // Applied after Isolation, so the two multiply: 400 becomes 500, then 1000 at
                // multiplier 1 for both.
                damage = Math.Max(1L, (long)(damage * (1d + 1d * GetAbilityMultiplier(Skill.Ambush))));
                MainGame.Instance().MoveEntity(target, 0.5f, 2f);
                particles?.SpawnImplosion(targetPosition, 200f, 20, DarkPurpleColor);
                PlayExplosionEffect(targetPosition, AssassinColor, 1.5f);
                particles?.SpawnShockwaveRing(targetPosition, 200f, BloodColor, 0.4f, 8f);
                MainGame.Instance().Camera?.Shake(4f, 0.2f);
                // The popup text is a localized prefix followed by the hero level, placed 150
                // units above the target.
                FloatingText.Spawn($"{Localization.LocalizedText.XF()}{GetLevel()}", Localization.LocalizedText.Xf(), targetPosition + new Vector2(0f, -150f), Color.Lerp(AssassinColor, Color.White, 0.35f), false, false, null, false, false, 1.7f, false, 0f);
            }
            return damage;
        }

        /// <summary>
        /// Applies the Vitality and stun passives once per call; each call heals again, so how
        /// often it is called sets how much it heals.
        /// </summary>
        private void UpdateAssassinPassives() {
            if (Class() != HeroClass.Assassin) {
                return;
            }
            // Vitality heals 3% of max health times its multiplier and cuts a cooldown by 3
            // seconds times the multiplier, on the timer that matches the current stack count.
            if (HasAbility(Skill.Vitality)) {
                float multiplier = GetAbilityMultiplier(Skill.Vitality);
                Heal(0.03f * multiplier);
                float cooldownCut = 3f * multiplier;
                // With no stacks left, the cut goes to the status timer under the localized key,
                // floored at 0; it applies only when that entry exists and is above 0.
                if (assassinStacks == 0) {
                    if (statusTimers.TryGetValue(Localization.LocalizedText.St(), out float remaining) && remaining > 0f) {
                        statusTimers[Localization.LocalizedText.St()] = Math.Max(0f, remaining - cooldownCut);
                    }
                } else if (assassinStacks < 2) {
                    stackTimer -= cooldownCut;
                }
            }
            if (StunTimer2 > 0f) {
                // Only resets a status entry that already exists; a missing key is not added.
                if (statusTimers.ContainsKey(Localization.LocalizedText.SS())) {
                    statusTimers[Localization.LocalizedText.SS()] = 0f;
                }
                // Heals a flat 4% of max health with no multiplier, independent of Vitality.
                Heal(0.04f);
                MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 6, AssassinColor, 0.9f);
            }
        }
    }
}
