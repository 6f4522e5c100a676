/*
 * Queues and draws short-lived spell visuals for Caster. CastSpellEffect takes an upgrade's name
 * and an aim direction and turns them into one or more SpellCast records through QueueEffect.
 * QueueEffect stamps each record with a start time from the session clock and a random seed, and
 * drops the oldest entry from the shared ActiveEffects list once it holds more than 96. The
 * drawing helpers build every shape from stretched texture segments: DrawSegment is the base,
 * DrawGlowSegment, DrawRing and DrawRingSegments chain it, DrawDisc fills with strips, and
 * DrawFireburst layers arcs, streaks and sparks. World points pass through ToScreenPoint, and
 * DrawFireburst gets its flicker from HashToUnitFloat fed with a seed and a frame number taken
 * from time, so the same seed and time always give the same picture.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class Caster
{
    /// <summary>
    /// One queued visual effect, filled in only by QueueEffect. Radius and Width take QueueEffect's
    /// size and scale arguments, and Anchor is the owning Caster, which may be null.
    /// </summary>
    private sealed class SpellCast
    {
        internal Caster.SlotRank Kind;

        internal Vector2 Target;

        internal Vector2 Origin;

        /// <summary>
        /// Absolute session time in seconds at which the effect begins. It already includes any
        /// delay, so it can lie in the future.
        /// </summary>
        internal double StartTime;

        internal float Duration;

        internal float Radius;

        internal float Width;

        internal float Angle;

        internal Caster Anchor;

        /// <summary>
        /// Random value in the range 1 to 29999, fixed per effect so that its randomized drawing
        /// stays stable from frame to frame.
        /// </summary>
        internal int Seed;
    }

    private const float EffectTravelSpeed = 1250f;

    internal const float PrimaryFollowFactor = 0.45f;

    internal const float SecondaryFollowFactor = 0.22f;

    internal const float ShortDelay = 0.3f;

    internal const float MinimumStep = 0.05f;

    public const int Unlimited = int.MaxValue;

    public const int MinimumLevel = 1;

    private const float ContactRange = 110f;

    private const float SearchRange = 600f;

    public const int MaxComboSteps = 5;

    public const int RunSpeed = 200;

    public const int WalkSpeed = 40;

    private const float DashDuration = 0.45f;

    private const float HitPause = 0.06f;

    private const float OffTypeCostMultiplier = 1.6f;

    internal const float ArenaRadius = 497f;

    private readonly EvvaBex.HeroClass heroClass;

    private Building caster;

    private int level;

    public Vector2 Position;

    private long startTicks;

    private long endTicks;

    private float charge;

    private float cooldown;

    internal float ArmorBonus;

    private float damage;

    internal float AttackSpeedBonus;

    private float radius;

    private bool SpiralAuraShown;

    private long timeOffset;

    private readonly float basePower;

    public float BonusPower;

    private readonly long baseHealth;

    private readonly long baseDamage;

    private readonly float baseAttackTime;

    private readonly long baseArmor;

    private readonly float attackRange;

    public const int DefaultChainCount = 2;

    private bool LastHitWasCritical;

    private long LastDamage;

    private int ChainStepCount;

    public bool HasPendingRefresh;

    private const float RushDelay = 0.35f;

    private float BurnLevel;

    private bool isFlashing;

    private Vector2 knockbackVelocity;

    private const float MoveStepCost = 0.07f;

    private const float ManaCostFactor = 0.4f;

    private const float ManaRegenRatio = 0.7f;

    private const float BaseWalkSpeed = 26f;

    private const float BaseRunSpeed = 40f;

    internal bool reflectActive;

    internal bool isLocked;

    internal long HealthBonus;

    internal long ShieldBonus;

    internal long ArmorBonus2;

    internal float ManaRegenBonus;

    public const int MaxTier = 4;

    private int Tier;

    private EvvaBex.HeroClass lastHeroClass;

    private int Rank;

    private bool IsActive2;

    public float BonusFlatArmor;

    public float HealthScale;

    public int BerserkerStacks;

    public int ChainLevel;

    public int ExtraStrikes;

    public int BrandStacks;

    public int PulseCount;

    public int MarkCount;

    public int BonusArmor;

    public bool HasGuardianAngel;

    public int ChainCount;

    private bool needsReset;

    private float FlashTimer;

    private bool EchoActive;

    private bool BuffActive;

    internal float chargeProgress;

    private float CooldownTimer;

    public bool HasPaladinFlag;

    public bool HasBleedFlag;

    public bool HasGlassDancer;

    public bool HasBulwark;

    public bool HasCurseFlag;

    public bool HasBloodRitual;

    public bool HasRampage;

    public int ExplosionTally;

    public int ArrowTally;

    public bool HasGravityWell;

    public bool HasFreezeFlag;

    public bool HasShieldFlag;

    public int EngineerStacks;

    public bool HasLastLaugh;

    public bool HasEchoCast;

    private float chargeTime;

    private float chargeAmount;

    private float ChargeAmount;

    private float chainCooldown;

    private float sparkCooldown;

    private float explosionTimer;

    private bool HasEchoFlag;

    private float glowTimer;

    private bool IsChargeReady;

    private float slamTimer;

    private int OverchargeStacks;

    private float OverchargeTimer;

    private bool OverchargeTriggered;

    private float OrbitPhase;

    private float novaTimer2;

    private float novaTick;

    private float quakeTimer;

    private float quakeTick;

    private float shockTimer;

    private float beaconTimer;

    private bool keyLatched;

    private int stormCounter;

    private const float WeaponHitRange = 300f;

    private const float HitCooldownSeconds = 3f;

    private float RecoverTimer;

    private float EchoTimer;

    private float MarkTimer;

    private float FadeOutTimer;

    private const float FollowDelay = 0.35f;

    private bool hasTargetPoint;

    private Vector2 TargetPoint;

    internal const int SpellSegmentCount = 32;

    internal const float SegmentStep = 0.03f;

    internal const float SegmentRatio = 0.42f;

    internal const float SegmentRadius = 44f;

    private float ScanTimer2;

    private Vector2 LastTrailPosition;

    private float ChillTimer2;

    private float DecayTimer;

    private float divineMultiplier;

    private float sparkTimer;

    private Enemy LockedTarget;

    private float tetherTimer2;

    private long tetherBaseDamage;

    private long tetherBonusDamage;

    private float tetherTickTimer2;

    private float VoidTimer;

    private Vector2 VoidCenter;

    private float VoidRadius;

    private float quakeTickTimer;

    private float PulseTimer;

    private float shadowTrailTimer;

    private Vector2 previousPosition;

    private int lightningCounter;

    private int pulseCounter;

    private float EchoTimer2;

    private int novaDepth;

    private float CurseTimer;

    private Vector2 CursePosition;

    private int fanCounter;

    private int pulseCounter2;

    private int novaCounter;

    private float RecoilTimer;

    private float SlowTimer;

    private float PendingBonus;

    private bool HasLifeLeechFlag;

    private float pulseTimer;

    private float burnTimer;

    private float BlindTimer;

    private float idleTimer;

    private bool hadSpiritBuff;

    private float DrainTimer;

    private int DrainStacks;

    private int implosionCounter;

    private long DrainReserve;

    private float trailTimer;

    private bool IsDivineActive;

    public bool HasSecondWindPending;

    private bool HasRevived;

    private float NovaTimer;

    private float implosionTimer;

    private int implosionCharge;

    private long novaDamagePerHit;

    private float arcTimer;

    private float arcPulseTimer;

    private Vector2 arcStart;

    private Vector2 arcEnd;

    private long arcDamage;

    private float flameTimer;

    private float flamePulseTimer;

    private long flameNovaDamage;

    private float meteorTimer;

    private int meteorsToSpawn;

    private long meteorDamage;

    private float ChannelTimer;

    private float shockwavePulseTimer;

    private float ChillTimer;

    private float frostSpawnTimer;

    private float frostDamageTimer;

    private float drainBonus;

    private float drainAccumulator;

    private float leechAccumulator;

    private float healAuraLevel;

    private float healBoltCooldown;

    private float cooldownTimer;

    private float KnockbackTimer;

    private Vector2 leapStart;

    private Vector2 leapEnd;

    private long leapDamage;

    private float leapRadius;

    private float leapBonusHit;

    private const float KnockbackDuration = 0.42f;

    private float novaTimer;

    private float novaTickTimer;

    private long novaDamage;

    private float novaRadius;

    private float BuffTimer;

    private float beamTickTimer;

    private Vector2 BlastCenter;

    private float AuraTimer;

    private float AuraPhase;

    private Vector2 FrostCenter;

    private float FrostTimer;

    private float FrostInterval;

    private float ShockTimer;

    private float ArcaneTimer;

    private float CurseTickTimer;

    private bool HasPendingRelease;

    private long storedCharge;

    private Vector2 ImplosionCenter;

    private float ImplosionTimer;

    private float ImplosionTickTimer;

    private long ImplosionDamage;

    private float SpinTimer;

    private float SpinAngle;

    private float SpinTickTimer;

    private long SpinDamage;

    private float pulsePhase;

    public bool HasRecallFlag;

    private int ComboCount;

    private float ComboTimer;

    private int markCounter;

    private int CastCount;

    private float castTimer;

    private int BurstCount;

    private float BurstTimer;

    private int StackCount;

    private float StackTimer;

    private float StunTimer;

    private float bulwarkTimer;

    private float FrostTimer2;

    private float lightningTickTimer;

    private float lightningTimer;

    private const float PulseInterval = 2f;

    private float BurnTimer;

    private float flameTickTimer;

    private long storedDamage;

    private float FrostTimer3;

    private float pulseTickTimer;

    private float pulseFlameTimer;

    private Vector2 ArcCenter;

    private float ArcTimer;

    private float auraTickTimer;

    private Vector2 PoisonCenter;

    private float PoisonTimer;

    private float spikeTickTimer;

    private float arcaneTickTimer;

    private float InvulnTimer;

    private float ReflectTimer;

    private float ShockwaveSource;

    private float CloakTimer;

    private float EmpowerTimer;

    private long ComboCounter;

    private float OrbitTimer;

    private float ChainTimer;

    private float ChainTickTimer;

    private float GlowTimer;

    private bool IsBlessed;

    private float ScanTimer;

    private float PillarTimer;

    private bool HasNovaFired;

    internal long BonusDamageFlat;

    private bool IsDead;

    private bool IsInvulnerable2;

    private bool IsStealthed2;

    private Vector2 LastMoveDirection;

    private float StaggerValue;

    private float StaggerTimer;

    private float FreezeValue;

    private float FreezeTimer;

    private float ShockedValue;

    private float ShockedTimer;

    private long DivineBank;

    private float DivineTimer;

    private float novaCooldown;

    private float lightningCooldown;

    private float bladeCooldown;

    private float SpawnTimer;

    private float empowerTimer;

    private float BoostTimer;

    private const float ChainRange = 1200f;

    private const float AuraRadius = 2400f;

    public Vector2 Anchor;

    private bool IsAiming;

    public bool IsLeaping;

    private float RetargetTimer;

    private bool hasPath;

    private readonly AnimatedSprite Appearance;

    private System.Nullable<Vector2> queuedTarget;

    private List<Enemy.PathNode> pendingEffects;

    private int pathIndex;

    private float LockoutTimer;

    private bool isCastQueued;

    private bool isChainCooldown;

    private Vector2 aimTarget;

    /// <summary>
    /// Used as a time step, as a length and as a ratio: 0.3 s extra delay for the ray effects, the
    /// shortest segment DrawSegment will draw, and the core thickness fraction in DrawGlowSegment.
    /// </summary>
    private const float BetaFactor = 0.3f;

    private bool MirrorSlash;

    private string AnimationName;

    private int FrameIndex;

    private float FrameTimer;

    private float DyingElapsed;

    private float frostTimer;

    private float slowAmount;

    private float healingTimer;

    private float FrostTimer4;

    private float cageTickTimer;

    private float curseTimer;

    private float FireTimer;

    private float BaseRadius;

    private float spiritTickTimer;

    private long fireDamage;

    private float poisonTimer;

    private float poisonTickTimer;

    private float poisonAccumulator;

    private long poisonDamage;

    private float frostTimer2;

    private float frostTickTimer;

    private float frostAccumulator;

    private long frostDamage;

    private float slowDecayTimer;

    private float ChainTimer2;

    private float slowFactor;

    private Vector2 pushVelocity;

    private EvvaBex.HeroClass cachedClass;

    private int pendingCount;

    private float ActiveTimer;

    private float novaTickTimer2;

    private float glowTickTimer;

    private float glowTimer2;

    private float novaRatio;

    private float tetherTimer;

    private float tetherTickTimer;

    private float orbTimer;

    private float orbSearchRange;

    private float orbDamageScale;

    private float focusCharge;

    private float implosionTickTimer;

    private int focusStacks;

    private float implosionScale;

    private const float RingWidth = 16f;

    private const float ConeSpread = 1.22f;

    private int sigilIndex;

    private float spawnAccumulator;

    private float intensity;

    private const float FullIntensity = 1f;

    private const float SpawnInterval = 0.028f;

    private const int MaxParticles = 420;

    private const int TrailLength = 8;

    private static int NextEffectId;

    private static ushort FrameTicks;

    /// <summary>
    /// Re-read from the game session on every access, so two uses in one call can differ slightly.
    /// </summary>
    private static double CurrentTimeSeconds => GameSession.GetInstance().GetElapsedTime().TotalSeconds;

    /// <summary>
    /// Appends an effect whose StartTime is now plus delay. Callers pass size, scale and angle
    /// positionally, so argument order matters: size goes to Radius and scale goes to Width.
    /// </summary>
    private static void QueueEffect(SlotRank kind, Vector2 start, Vector2 end, float duration, float size = 0f, float scale = 1f, float angle = 0f, Caster owner = null, float delay = 0f)
    {
        List<SpellCast> effects = ActiveEffects;
        effects.Add(new SpellCast
        {
            Kind = kind,
            Origin = start,
            Target = end,
            StartTime = CurrentTimeSeconds + delay,
            Duration = duration,
            Radius = size,
            Width = scale,
            Angle = angle,
            Anchor = owner,
            Seed = GameSession.GetInstance().random.Next(1, 30000)
        });
        // Keeps the list bounded. With at most 96 entries before the add, removing index 0 (the
        // oldest) brings the count back to 96.
        if (ActiveEffects.Count > 96)
        {
            ActiveEffects.RemoveAt(0);
        }
    }

    /// <summary>
    /// Maps an upgrade name to its effect(s) and returns true when the name matched one of the
    /// eight cases. It returns false for a null name or an unknown name, and then nothing is
    /// queued. The owner == null branches add extra effects only when no caster is attached.
    /// </summary>
    internal static bool CastSpellEffect(Upgrade upgrade, Vector2 origin, Vector2 target, Caster owner, float size, float range)
    {
        Vector2 direction = target - origin;
        // A zero-length aim would make Normalize produce NaN, so it falls back to facing +X.
        if (direction == Vector2.Zero)
        {
            direction = new Vector2(1f, 0f);
        }
        else
        {
            direction.Normalize();
        }

        string name = upgrade.Name;
        if (name == null)
        {
            return false;
        }

        // Travel time is range / 1250 seconds plus a 0.7 s tail. For example, range 600 gives 0.48
        // + 0.7 = 1.18 s for the ZeroAlt effect, and 0.48 s for the Zero line drawn with Width 3.
        if (name == StringTable.aA())
        {
            QueueEffect(SlotRank.ZeroAlt, origin, origin + direction * range, range / 1250f + 0.7f);
            if (owner == null)
            {
                QueueEffect(SlotRank.Zero, origin, origin + direction * range, range / 1250f, 0f, 3f);
            }
            return true;
        }

        if (name == StringTable.qk())
        {
            // The aim angle is passed as the ThreeAlt effect's Angle and also serves as the first
            // ray's direction below.
            float angle = MathF.Atan2(direction.Y, direction.X);
            QueueEffect(SlotRank.ThreeAlt, origin, target, 0.75f, 0f, 1f, angle, owner);
            if (owner == null)
            {
                // Six Zero rays spaced TwoPi/6 (60°) apart, starting at the aim angle. Their
                // delays stagger from 0.3 s to 0.55 s in 0.05 s steps, so they appear one after
                // another.
                for (int ray = 0; ray < 6; ray++)
                {
                    float rayAngle = angle + MathHelper.TwoPi * ray / 6f;
                    Vector2 rayDirection = new Vector2(MathF.Cos(rayAngle), MathF.Sin(rayAngle));
                    QueueEffect(SlotRank.Zero, origin, origin + rayDirection * range, range / 1250f, 0f, 1.5f, 0f, null, BetaFactor + ray * 0.05f);
                }
            }
            return true;
        }

        if (name == StringTable.qi())
        {
            // The duration is never below 1 s, even if upgrade.Duration is zero or negative.
            QueueEffect(SlotRank.TwoAlt, origin, origin, Math.Max(1f, upgrade.Duration), 0f, 1f, 0f, owner);
            return true;
        }

        if (name == StringTable.aD())
        {
            // Centered on the target point rather than the origin, with size as its radius,
            // lasting at least 1 s.
            QueueEffect(SlotRank.One, target, target, Math.Max(1f, upgrade.Duration), size);
            return true;
        }

        if (name == StringTable.ab())
        {
            QueueEffect(SlotRank.Three, origin, origin, 0.9f, 0f, 1f, 0f, owner);
            return true;
        }

        if (name == StringTable.Qy())
        {
            // Runs from origin to target over KnockbackDuration (0.42 s).
            QueueEffect(SlotRank.OneAlt, origin, target, KnockbackDuration);
            return true;
        }

        if (name == StringTable.qA())
        {
            // At the target with size as its radius, lasting at least 1.5 s.
            QueueEffect(SlotRank.Two, target, target, Math.Max(1.5f, upgrade.Duration), size);
            return true;
        }

        if (name == StringTable.ae())
        {
            // A fixed 0.95 s effect at the target, with size as its radius.
            QueueEffect(SlotRank.Four, target, target, 0.95f, size);
            return true;
        }

        return false;
    }

    /// <summary>
    /// A stationary FourAlt effect of 0.52 s at one point.
    /// </summary>
    private static void SpawnBurst(Vector2 position)
    {
        QueueEffect(SlotRank.FourAlt, position, position, 0.52f);
    }

    /// <summary>
    /// Returns the point unchanged when isometric mode is off, so every drawing helper works in
    /// both modes by routing points through here.
    /// </summary>
    private static Vector2 ToScreenPoint(Vector2 point)
    {
        if (!IsoGrid.IsometricEnabled)
        {
            return point;
        }
        return IsoGrid.WorldToScreen(point.X, point.Y);
    }

    /// <summary>
    /// Mixes two ints into a float in [0, 1]. Integer overflow in the products wraps silently in
    /// C#'s default unchecked context, and masking with 65535 keeps the low 16 bits, so even
    /// negative inputs give a value from 0 to 65535 before the division.
    /// </summary>
    private static float HashToUnitFloat(int x, int y)
    {
        return ((x * 73856093 ^ y * 19349663) & 65535) / 65535f;
    }

    /// <summary>
    /// Draws a line by rotating the texture to the segment's angle and scaling it to (length,
    /// thickness). When the texture is one pixel this gives exactly that line. The (0, 0.5) origin
    /// centers the thickness on the line. Segments shorter than 0.3 are skipped.
    /// </summary>
    private static void DrawSegment(SpriteBatch spriteBatch, Texture2D pixel, Vector2 from, Vector2 to, Color color, float thickness)
    {
        Vector2 delta = to - from;
        float length = delta.Length();
        if (length < BetaFactor)
        {
            return;
        }
        spriteBatch.Draw(pixel, from, null, color, MathF.Atan2(delta.Y, delta.X), new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// A colored pass at 0.85 × alpha, then a white core on top. The core is 0.3 × thickness but
    /// never under 1.5, so thickness 4 gives a 1.5 core and thickness 10 gives a 3 core.
    /// </summary>
    private static void DrawGlowSegment(SpriteBatch spriteBatch, Texture2D pixel, Vector2 from, Vector2 to, Color color, float thickness, float alpha)
    {
        DrawSegment(spriteBatch, pixel, from, to, color * (0.85f * alpha), thickness);
        DrawSegment(spriteBatch, pixel, from, to, Color.White * (0.9f * alpha), Math.Max(1.5f, thickness * BetaFactor));
    }

    private static Vector2 PointOnCircle(Vector2 center, float radius, float angle)
    {
        return center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
    }

    /// <summary>
    /// Each step advances TwoPi/48, so fraction sets how much of the circle is drawn. Fraction 0.5
    /// gives 24 segments (a half circle), and values above 1 are clamped to a full circle.
    /// Fractions just above zero still draw one segment. Points are projected one by one, so in
    /// isometric mode the ring follows the projected shape.
    /// </summary>
    private static void DrawRing(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color, float thickness, float startAngle = 0f, float fraction = 1f, int gapEvery = 0)
    {
        if (radius <= 1f || fraction <= 0f)
        {
            return;
        }
        int steps = Math.Max(1, (int)(48f * Math.Min(1f, fraction)));
        Vector2 previous = ToScreenPoint(PointOnCircle(center, radius, startAngle));
        for (int step = 1; step <= steps; step++)
        {
            Vector2 next = ToScreenPoint(PointOnCircle(center, radius, startAngle + MathHelper.TwoPi * step / 48f));
            // When gapEvery is n > 0, every nth segment is left out to make a dashed ring. 0 draws
            // all of them.
            if (gapEvery == 0 || step % gapEvery != 0)
            {
                DrawSegment(spriteBatch, pixel, previous, next, color, thickness);
            }
            previous = next;
        }
    }

    /// <summary>
    /// Draws a closed polygon with the given number of sides using glow segments. A count of zero
    /// or less draws nothing, because the loop body, where the division happens, never runs.
    /// </summary>
    private static void DrawRingSegments(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, int segments, float startAngle, Color color, float thickness, float alpha)
    {
        Vector2 previous = ToScreenPoint(PointOnCircle(center, radius, startAngle));
        for (int segment = 1; segment <= segments; segment++)
        {
            Vector2 next = ToScreenPoint(PointOnCircle(center, radius, startAngle + MathHelper.TwoPi * segment / segments));
            DrawGlowSegment(spriteBatch, pixel, previous, next, color, thickness, alpha);
            previous = next;
        }
    }

    /// <summary>
    /// Fills a circle with horizontal 2-pixel strips every other screen row. Radii of 2 or less are
    /// skipped.
    /// </summary>
    private static void DrawDisc(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color)
    {
        if (radius <= 2f)
        {
            return;
        }
        Vector2 screenCenter = ToScreenPoint(center);
        float halfWidth = radius;
        float halfHeight = radius;
        // Projects two diagonal offsets of length radius (0.7071 per axis) and takes their screen
        // X and Y distances from the center as the half-width and half-height of the on-screen
        // ellipse.
        if (IsoGrid.IsometricEnabled)
        {
            halfWidth = MathF.Abs(ToScreenPoint(center + new Vector2(radius, -radius) * 0.7071f).X - screenCenter.X);
            halfHeight = MathF.Abs(ToScreenPoint(center + new Vector2(radius, radius) * 0.7071f).Y - screenCenter.Y);
        }
        if (halfWidth < 2f || halfHeight < 2f)
        {
            return;
        }
        for (int row = -(int)halfHeight; row <= (int)halfHeight; row += 2)
        {
            float t = row / halfHeight;
            // Ellipse half-span at this row. For example, halfWidth 40, halfHeight 20 and row 10
            // give t = 0.5 and span = 40 × 0.866 ≈ 34.6, so the strip is about 69 pixels wide.
            float span = halfWidth * MathF.Sqrt(Math.Max(0f, 1f - t * t));
            if (span < 1f)
            {
                continue;
            }
            spriteBatch.Draw(pixel, new Rectangle((int)(screenCenter.X - span), (int)screenCenter.Y + row, (int)(span * 2f), 2), color);
        }
    }

    /// <summary>
    /// Draws an arc-shaped burst behind origin, facing along direction: six trailing streaks, then
    /// echo layers from echoes down to 1, then the main layer 0 last so it sits on top. Only the
    /// main layer gets the rim, the tip squares and the sparks. If echoes is negative, only the
    /// streaks are drawn.
    /// </summary>
    internal static void DrawFireburst(SpriteBatch spriteBatch, Texture2D pixel, Texture2D glowTexture, Vector2 origin, Vector2 direction, float power, Color color, float time, float alpha = 1f, float angleOffset = 0f, float sizeScale = 1f, int echoes = 1, int seed = 0)
    {
        if (pixel == null || alpha <= 0.01f)
        {
            return;
        }
        if (direction == Vector2.Zero)
        {
            direction = new Vector2(1f, 0f);
        }
        else
        {
            direction.Normalize();
        }

        // The perpendicular to the aim, used for sideways offsets of the streaks and sparks.
        Vector2 normal = new Vector2(-direction.Y, direction.X);
        float powerRoot = MathF.Sqrt(power);
        // Size grows linearly with power, and thickness grows with its square root. Power 1 gives
        // reach 80 and depth 38. Power 4 gives reach 320 and depth 62 × 2 = 124.
        float reach = 80f * power * sizeScale;
        float depth = (30f + 8f * power) * powerRoot * sizeScale;
        float baseAngle = MathF.Atan2(direction.Y, direction.X) + angleOffset;
        // The hash input changes 22 times per second, which drives the flicker. Lateral offsets
        // use frame / 2, so they change only 11 times per second.
        int frame = (int)(time * 22f);

        for (int streak = 0; streak < 6; streak++)
        {
            // The lateral offset stays within ±0.75 × reach of the axis. The back offset is 0.55
            // to 1.45 reach, and the length is 50 to 160 times the square root of power. Even
            // streaks are white and odd ones take the color.
            float lateral = (HashToUnitFloat(seed + frame / 2, streak) - 0.5f) * 1.5f * reach;
            float back = reach * (0.55f + 0.9f * HashToUnitFloat(seed + frame, streak + 11));
            float streakLength = (50f + 110f * HashToUnitFloat(seed + frame, streak + 23)) * powerRoot;
            Vector2 streakStart = origin + normal * lateral - direction * back;
            Color streakColor = streak % 2 == 0 ? Color.White : color;
            DrawSegment(spriteBatch, pixel, streakStart, streakStart - direction * streakLength, streakColor * (0.45f * alpha), 2f);
        }

        for (int layer = echoes; layer >= 0; layer--)
        {
            // The main layer uses full alpha. Echo layer n uses 0.2 / n and sits a further 0.38 ×
            // reach back, so farther echoes are fainter and trail behind.
            float layerAlpha = alpha * (layer == 0 ? 1f : 0.2f / layer);
            Vector2 layerCenter = origin - direction * (reach * 0.6f + layer * reach * 0.38f);
            // The band count follows depth but stays between 6 and 30. Depth 38 gives 12 bands,
            // each about 38/12 + 1.3 ≈ 4.47 thick, which slightly overlaps neighbors so no gaps
            // show.
            int bands = Math.Clamp((int)(depth / 3f), 6, 30);
            float bandThickness = depth / bands + 1.3f;

            for (int band = 0; band < bands; band++)
            {
                float t = (band + 1f) / bands;
                // Bands run from inner to outer, reaching exactly reach at t = 1. With reach 80,
                // depth 38 and 12 bands, the innermost band has radius 80 − 38 × 11/12 ≈ 45.2.
                float bandRadius = reach - depth * (1f - t);
                // Outer bands open wider. t = 0.5 gives spread ≈ 0.665, so that band covers ±0.86
                // rad around the aim, while t = 1 covers the full ±1.3 rad.
                float spread = MathF.Pow(t, 0.58823526f);
                Color bandColor;
                // Echo layers use the plain color fading toward the inside. On the main layer, the
                // outer 18% blends from color to white, and the inner bands blend from ArcaneColor
                // to color with alpha 0.1 + 0.85t².
                if (layer > 0)
                {
                    bandColor = color * (layerAlpha * t);
                }
                else if (t > 0.82f)
                {
                    bandColor = Color.Lerp(color, Color.White, (t - 0.82f) / 0.18f) * layerAlpha;
                }
                else
                {
                    bandColor = Color.Lerp(ArcaneColor, color, t / 0.82f) * (layerAlpha * (0.1f + 0.85f * t * t));
                }

                // Wider bands get more steps (at least 4, at most 26), so their curves stay
                // smooth.
                int steps = Math.Max(4, (int)(26f * spread));
                Vector2 previous = Vector2.Zero;
                for (int step = 0; step <= steps; step++)
                {
                    float angle = baseAngle + (-1f + 2f * step / steps) * spread * 1.3f;
                    // The Y component is scaled by 0.86, which flattens the arc vertically. The
                    // rim and tip positions below use the same flattening so they line up with the
                    // bands.
                    Vector2 point = layerCenter + new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.86f) * bandRadius;
                    // Step 0 only records the start point, so the initial Vector2.Zero is never
                    // drawn from.
                    if (step > 0)
                    {
                        DrawSegment(spriteBatch, pixel, previous, point, bandColor, bandThickness);
                    }
                    previous = point;
                }
            }

            if (layer > 0)
            {
                continue;
            }

            // The rim sits 4 × sqrt(power) outside reach. It is brightest at the center of the arc
            // and fades to zero at both ends through 1 − |offset|.
            Vector2 previousRim = Vector2.Zero;
            for (int step = 0; step <= 26; step++)
            {
                float offset = -1f + 2f * step / 26f;
                float angle = baseAngle + offset * 1.3f;
                Vector2 point = layerCenter + new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.86f) * (reach + 4f * powerRoot);
                if (step > 0)
                {
                    DrawSegment(spriteBatch, pixel, previousRim, point, color * (BetaFactor * layerAlpha * (1f - MathF.Abs(offset))), 9f * powerRoot);
                }
                previousRim = point;
            }

            // side −1 and +1 pick the two arc ends at ±1.3 rad. Each end gets a white square, 5
            // pixels across at power 1, plus three sparks.
            for (int side = -1; side <= 1; side += 2)
            {
                float angle = baseAngle + side * 1.3f;
                Vector2 tip = layerCenter + new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.86f) * reach;
                int tipSize = (int)(3f + 2f * powerRoot);
                spriteBatch.Draw(pixel, new Rectangle((int)tip.X - tipSize / 2, (int)tip.Y - tipSize / 2, tipSize, tipSize), Color.White * layerAlpha);
                for (int spark = 0; spark < 3; spark++)
                {
                    // Each spark sits 10 to 36 × sqrt(power) behind its tip along the aim and
                    // within ±11 sideways. The side-dependent hash offsets keep the two ends from
                    // mirroring each other.
                    Vector2 sparkOffset = -direction * (10f + 26f * HashToUnitFloat(seed + frame, spark + side * 7 + 40)) * powerRoot
                        + normal * ((HashToUnitFloat(seed + frame, spark + side * 5 + 60) - 0.5f) * 22f);
                    spriteBatch.Draw(pixel, new Rectangle((int)(tip.X + sparkOffset.X), (int)(tip.Y + sparkOffset.Y), 3, 3), color * (0.8f * layerAlpha));
                }
            }
        }
    }
}
