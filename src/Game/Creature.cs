/*
 * Holds one creature's combat and movement state and the rules that change it: health updates,
 * dashes, separation pushes, item traits and a timed elemental attack cycle. Health writes go
 * through SetHealth, which stores requested losses in ShieldBank or OverflowEnergy instead of
 * applying them while IsDead2 or IsFrozen is set. Nudge, TryDash/UpdateDash and UpdateHoming write
 * Position directly after their own gating checks, and the dash and homing paths also test
 * IsWalkable. UpdateElement runs a per-frame state machine: ActionTimer counts down to choose an
 * attack, ChargeTimer plays wind-up effects and then releases it, and BurstTimer carries on the
 * Level5 spiral. Creatures with OwnerId of zero or more are skipped by the dash, homing, impact,
 * stun and element paths.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public partial class Creature
    {
        private DamageZone Host;

        internal bool IsFollowing;

        public Microsoft.Xna.Framework.Vector2 Position;

        internal const double BaseRange = 100.0;

        /// <summary>
        /// While set, SetHealth leaves Health unchanged and adds losses to OverflowEnergy, and
        /// Nudge, TryDash and CanMove all treat the creature as unable to move.
        /// </summary>
        public bool IsFrozen;

        /// <summary>
        /// Running total of health losses requested while IsFrozen; SetHealth caps each addition
        /// and then caps the total, so the sum stays bounded.
        /// </summary>
        public long OverflowEnergy;

        /// <summary>
        /// While set, SetHealth stores requested losses in ShieldBank instead of applying them, and
        /// Nudge, TryDash and CanMove all refuse movement.
        /// </summary>
        public bool IsDead2;

        /// <summary>
        /// Running total of health losses requested while IsDead2, capped the same way as
        /// OverflowEnergy.
        /// </summary>
        public long ShieldBank;

        public int Level2;

        public int Bounty;

        public int BonusDamagePercent;

        public bool IsFixed;

        public bool IsStunned3;

        public float Charge;

        private Microsoft.Xna.Framework.Graphics.Texture2D Sprite;

        private const float PulseScale2 = 1.1f;

        private int pathStep;

        private float AttackCooldown;

        private static Microsoft.Xna.Framework.Graphics.Texture2D SharedSprite;

        private const float ChaseRange = 500f;

        /// <summary>
        /// Added to lat in IsNearAnchor to widen the anchor radius.
        /// </summary>
        private const float ReachRadius = 70f;

        /// <summary>
        /// IsNearAnchor is only ever true while this is set; IsActiveOrLocked also counts it.
        /// </summary>
        private bool IsAggro;

        private Microsoft.Xna.Framework.Vector2 Anchor;

        private bool IsDormant;

        private int SlotIndex;

        private global::Gameplay.Actor Ability;

        private float Delay;

        /// <summary>
        /// Raised by ApplyImpact and ExtendStun through Math.Max, so a shorter new stun never cuts
        /// an active longer one short.
        /// </summary>
        private float StunTimer;

        private const float MaxLeash = 800f;

        private bool IsEngaged;

        private Creature Leader;

        private float Momentum;

        internal bool IsHidden;

        internal bool IsRooted;

        /// <summary>
        /// Kept in the range 1 to 10 once AddCombo has run, because AddCombo adds at least 1 and
        /// clamps at 10.
        /// </summary>
        internal int ComboCount;

        /// <summary>
        /// Has the same value as the base dash speed literal that TryDash multiplies by the profile
        /// knockback scale.
        /// </summary>
        internal const float KnockbackForce = 100f;

        /// <summary>
        /// Has the same value as the DashTimer duration that TryDash assigns.
        /// </summary>
        private const float DashDuration = 0.12f;

        /// <summary>
        /// Displacement still left in the current dash; UpdateDash subtracts each step it applies,
        /// so the steps of an uninterrupted dash add up to the starting value.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 DashVelocity;

        /// <summary>
        /// Seconds left in the current dash; UpdateDash uses it as the divisor that spreads
        /// DashVelocity over the remaining time.
        /// </summary>
        private float DashTimer;

        internal bool IsDashing;

        private const float SteerFactor = 0.7f;

        /// <summary>
        /// Point given to the most recent ApplyImpact call.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 ImpactPoint;

        /// <summary>
        /// IsImpacted reports true while this is above zero; ApplyImpact can only lengthen it.
        /// </summary>
        private float EmpowerCooldown;

        /// <summary>
        /// Per-trait counts indexed by the ItemTrait value, created by ApplyItems with 129 byte
        /// slots on the first stackable trait; each count stops at 255. Null means no stackable
        /// trait has been applied, and CountTrait then returns 0.
        /// </summary>
        private byte[] TraitCounts;

        /// <summary>
        /// Created lazily by GetEffects, or by ApplyItems once TraitCounts exists;
        /// ComputeTraitFactor passes it to Core.ComputeBonusDamage.
        /// </summary>
        private global::Gameplay.Equipment Effects;

        internal HashSet<long> VisitedIds;

        /// <summary>
        /// Selects the attack pattern UpdateElement runs; Level0 turns the whole cycle off.
        /// </summary>
        public ChargeElement Element;

        /// <summary>
        /// Seconds until UpdateElement picks the next attack; each release or range failure sets it
        /// again.
        /// </summary>
        private float ActionTimer;

        /// <summary>
        /// Seconds left in the spiral volley that the Level5 release starts; while above zero,
        /// UpdateElement does nothing else.
        /// </summary>
        private float BurstTimer;

        /// <summary>
        /// Time gathered since the last spiral shot pair, spent in 0.06 second steps so that frame
        /// rate does not change the shot count.
        /// </summary>
        private float BurstInterval;

        /// <summary>
        /// Current angle of the first spiral arm, in radians; the second arm mirrors it.
        /// </summary>
        private float BurstAngle;

        /// <summary>
        /// Wind-up seconds left before release; while above zero, UpdateElement only plays pulse
        /// effects.
        /// </summary>
        private float ChargeTimer;

        /// <summary>
        /// Countdown to the next wind-up pulse; starting it at 0 makes the first pulse show on the
        /// first charging frame.
        /// </summary>
        private float ChargePulse;

        /// <summary>
        /// Hero position captured when a Level1 charge begins; the strike lands there even if the
        /// hero has moved.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 ChargeTarget;

        public bool CanEmpowerAttack;

        internal global::Boss.GameContext Owner;

        internal bool IsPaused;

        private Microsoft.Xna.Framework.Point Cell;

        private float SpawnTimer;

        private const float MinSpeed = 5f;

        private float Drift;

        private const float MaxDrift = 5f;

        private global::Gameplay.AnimatedSprite Animator;

        private global::Gameplay.SpriteAnimator Controller;

        private Microsoft.Xna.Framework.Vector2 Offset;

        private bool IsRetreating;

        private Microsoft.Xna.Framework.Vector2 Heading;

        private const float SightRange = 20f;

        private bool useWhiteTint;

        private bool IsBerserk;

        private float Aggression;

        private float BurnInterval;

        private long BurnDamage;

        private bool IsCursed;

        private float PoisonTimer;

        private float PoisonAccumulator;

        private long Experience;

        private bool CanSpreadDamage;

        private float ShieldCharge;

        private float Sway;

        private float Glow;

        private bool IsChilled;

        private float ChillTimer;

        private float Blink;

        private float Pulse;

        private float ShockCharge;

        internal float ScaleX;

        internal float HasteTimer;

        internal float Tilt;

        internal byte Priority;

        private bool IsInvulnerable;

        private float Heat;

        private const float SlowRate = 0.05f;

        private const float TurnSpeed = 8f;

        internal EvvaBex.ElementType ElementKind;

        private bool IsEthereal;

        private int BurnStacks;

        private int Ammo;

        private int ChillStacks;

        private bool IsGrounded;

        private bool IsJumping2;

        private float JumpHeight;

        private float VerticalSpeed;

        private long Coins;

        private float Friction;

        private int Rounds;

        private float Cooldown;

        private const float CooldownFloor = 0.5f;

        private int id;

        private string FireLabel;

        private string IceLabel;

        private string PoisonLabel;

        private string Caption;

        private string DamageLabel;

        private string BloodLabel;

        private string Footnote;

        private const int MaxStacks = 10;

        private float Bounce;

        private bool IsAggroed;

        private float RetargetTimer;

        private const float PatrolSpeed = 3f;

        private int Hits;

        private int Shots;

        private float Spread;

        private HashSet<int> ActiveIds;

        private const float SearchRadius = 5f;

        private const int MaxEnemies = 100;

        public bool IsDisabled;

        private SpecialType Special;

        private float Haste;

        private const float MaxRange = 2000f;

        private const float Strength = 6f;

        private float Rage;

        private float DashBoostTimer;

        private const float ExplodeRadius = 3.5f;

        private const float Fade = 0.45f;

        private const float Sharpness = 3.2f;

        private const float Intensity = 0.65f;

        private const float Width2 = 180f;

        private const float Threshold = 0.5f;

        private string Name;

        private float Wetness;

        private const float Height2 = 300f;

        public string AbilityName;

        public global::Boss.GameContext Carrier;

        private string Key;

        private Slot Container;

        public Microsoft.Xna.Framework.Vector2? FocusPoint;

        internal bool IsSolid;

        internal bool IsVisible;

        internal double Phase;

        internal double Clock;

        public long BurnDamage2;

        public double BurnUntil;

        internal bool IsFocusing;

        private float PathPause;

        internal Microsoft.Xna.Framework.Vector2 Hover;

        internal bool IsReady2;

        private bool IsBlocked;

        private float Reach;

        internal const float MaxTrackRange = 1500f;

        private int Index;

        private float Spin;

        private float Wind;

        private float Gravity;

        private float Drag;

        private float Bias;

        private float Jitter;

        private float Flow;

        private float ReductionRate;

        private int Generation;

        public long Essence;

        private Affinity Mind;

        private long Reserve;

        private EvvaBex.ElementType PrimaryElement2;

        private EvvaBex.ElementType SecondaryElement;

        public float Mass;

        private int Chain;

        private int Burst;

        private int Tally;

        private float Surge;

        private bool IsRecoiling;

        private long Stock;

        private bool IsAlerted;

        private float Wrath;

        private float AbilityCooldown;

        private const float ThreatRange = 700f;

        private float Rhythm;

        private const float NearRange = 300f;

        private const float Margin = 60f;

        private const float Smoothing = 0.1f;

        private long baseMaxHealth;

        private int Stacks;

        private long Cost;

        private bool IsCorrupted;

        private global::Game.Ui.Aura Weapon;

        private EvvaBex.Bosses.BossType Boss;

        private float hitFlashTimer;

        private const float LowHealthRatio = 0.4f;

        private float DissipateTimer;

        private const float Lunge = 0.35f;

        private float Brace;

        private const float Damping = 0.9f;

        private float Dread;

        private float Lull;

        private int BonusDamage;

        private float BonusTimer;

        private bool IsPhasing;

        private const float HalfLife = 0.5f;

        private const float Decay = 0.2f;

        private const int WarmupFrames = 300;

        private float ArmorBreakTimer;

        private float ArmorBreakFraction;

        private float Chill;

        private long ArmorBreakDamage;

        private const int MinCount = 50;

        private const int MaxCount = 100;

        private float Stability;

        private static Microsoft.Xna.Framework.Graphics.Effect ShaderEffect;

        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamTint;

        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamTime;

        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamGlow;

        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamScale;

        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamOffset;

        private static Microsoft.Xna.Framework.Graphics.EffectParameter ParamAlpha;

        private static Microsoft.Xna.Framework.Graphics.EffectPass shaderPass;

        private bool IsShaderReady;

        public const float BlastRadius = 4f;

        public const int BaseHealth = 100;

        public const int SlotCount = 8;

        public const int MaxDistance = 200;

        private Microsoft.Xna.Framework.Vector2 Facing;

        private float Turbulence;

        private float Rebound;

        private const float FrameStep = 0.022222223f;

        private bool IsOverdrive;

        /// <summary>
        /// TryDash refuses to start a dash while this is above zero.
        /// </summary>
        public float CooldownTimer;

        public float FallHeight;

        public const float JumpImpulse = 2.5f;

        private bool IsDying;

        private bool IsRespawning;

        private int Lane;

        private const float Tolerance = 0.05f;

        private const float UnitScale = 1f;

        private bool IsHighlighted2;

        public bool IsDebug;

        private static bool IsNotifyingHit;

        private float ChannelTimer;

        private float Glimmer;

        private float Drone;

        private float BuffTimer;

        private Microsoft.Xna.Framework.Vector2 Gust;

        private Microsoft.Xna.Framework.Vector2 Waypoint;

        internal bool IsBumping;

        private const float Tick = 0.05f;

        private const float SafeRange = 400f;

        private string Mark;

        private string Sigil;

        private string Glyph;

        private Microsoft.Xna.Framework.Vector2 Pivot;

        private Microsoft.Xna.Framework.Vector2 Origin;

        private Microsoft.Xna.Framework.Vector2 Focal;

        private string Banner;

        private Microsoft.Xna.Framework.Vector2 Aim;

        private string Motto;

        private string Rune;

        private Microsoft.Xna.Framework.Vector2 Cursor;

        private Microsoft.Xna.Framework.Vector2 Marker;

        private bool IsCompleted;

        internal double Duration;

        internal float Strain;

        internal global::Gameplay.Hero Room;

        private const int MaxTargets = 3;

        internal const float BlastSize = 220f;

        private bool IsTransient;

        /// <summary>
        /// Adds a timestamped position sample to Mover, which FollowPath later reads from.
        /// </summary>
        public void PushMover(Microsoft.Xna.Framework.Vector2 position, double time)
        {
            Mover.AddSample(position, time);
        }

        /// <summary>
        /// Moves the creature along the Mover's samples, using clock.Residual to map the given time
        /// onto the sample timeline.
        /// </summary>
        public void FollowPath(ClockOffsetFilter clock, double time)
        {
            // Without a ready clock filter or at least one sample there is nothing to follow, so
            // Position is left untouched.
            if (clock == null || !clock.IsReady() || !Mover.HasSamples())
            {
                return;
            }
            Mover.Update(clock.Residual(time, 100d), 0d, 0f);
            Position = Mover.Current;
        }

        public long GetHealth()
        {
            return Health;
        }

        /// <summary>
        /// Writes Health unless a state guard intercepts the change. The checks run in order: dead,
        /// then frozen, then shrunk, so a creature that is both dead and frozen banks into
        /// ShieldBank. Example: with Health 500 and IsFrozen set, SetHealth(350) adds 150 to
        /// OverflowEnergy and Health stays 500.
        /// </summary>
        public void SetHealth(long value)
        {
            if (IsDead2)
            {
                if (value < Health)
                {
                    // The loss added in one call is capped by the smaller constant, then the total
                    // is capped by the larger one; both sit well below long.MaxValue, so the
                    // addition cannot overflow before Math.Min clamps it.
                    ShieldBank = Math.Min(2305843009213693951L, ShieldBank + Math.Min(1152921504606846975L, Health - value));
                }
                return;
            }
            if (IsFrozen)
            {
                // A request for zero while frozen is ignored without being banked, and so is any
                // increase.
                if (value < Health && value != 0L)
                {
                    OverflowEnergy = Math.Min(2305843009213693951L, OverflowEnergy + Math.Min(1152921504606846975L, Health - value));
                }
                return;
            }
            // While shrunk, increases are dropped but losses still apply.
            if (IsShrunk() && value > Health)
            {
                return;
            }
            Health = value;
        }

        /// <summary>
        /// Writes Health and MaxHealth directly, bypassing SetHealth's guards. MaxHealth is at
        /// least 1 and Health is clamped to the range 1 to MaxHealth, so this call can never leave
        /// the creature at zero; for example (0, 0) gives MaxHealth 1 and Health 1.
        /// </summary>
        public void SetHealthWithMax(long health, long maxHealth)
        {
            MaxHealth = Math.Max(1L, maxHealth);
            Health = Math.Clamp(health, 1L, MaxHealth);
        }

        public int GetWidth()
        {
            return BodyWidth;
        }

        public int GetHeight()
        {
            return BodyHeight;
        }

        /// <summary>
        /// Reads through GetHealth, so anything that changes GetHealth changes this test too.
        /// </summary>
        public bool HasHealth()
        {
            return GetHealth() > 0L;
        }

        public bool ReadBerserk()
        {
            return IsBerserk;
        }

        /// <summary>
        /// Moves by the offset with no walkability check, unlike the dash and homing paths. Dead or
        /// frozen creatures never move, and creatures with an OwnerId move only once the world is
        /// ready.
        /// </summary>
        public void Nudge(Microsoft.Xna.Framework.Vector2 offset)
        {
            if (IsDead2)
            {
                return;
            }
            if (IsFrozen)
            {
                return;
            }
            if (OwnerId >= 0 && !global::Gameplay.MainGame.Instance().IsWorldReady())
            {
                return;
            }
            Position += offset;
        }

        /// <summary>
        /// Any one of these states blocks a new dash and also cancels a running dash inside
        /// UpdateDash.
        /// </summary>
        internal bool IsBusy()
        {
            return IsStunned() || IsEmpowered() || IsDashing || HasSpecial() || IsHighlighted() || IsShrunk() || IsStunned3;
        }

        /// <summary>
        /// Starts a dash that pushes the creature directly away from source, at 100 times the
        /// profile knockback scale, spread over 0.12 seconds. Example: Position (10,0) with source
        /// (0,0) gives direction (1,0) and DashVelocity (100×scale, 0).
        /// </summary>
        internal void TryDash(Microsoft.Xna.Framework.Vector2 source)
        {
            // Only creatures without an OwnerId can be pushed, and only while alive in a ready
            // world.
            if (!global::Gameplay.MainGame.Instance().IsWorldReady() || !HasHealth() || OwnerId >= 0)
            {
                return;
            }
            if (IsDead2 || IsFrozen || IsBusy())
            {
                return;
            }
            if (IsJumping() || CooldownTimer > 0f)
            {
                return;
            }
            Microsoft.Xna.Framework.Vector2 direction = Position - source;
            float lengthSquared = direction.LengthSquared();
            // When the creature sits within 1 unit of source the direction is not defined, so an
            // angle taken from CellY gives a fixed fallback; creatures with different CellY values
            // then spread in different directions.
            if (lengthSquared < 1f)
            {
                float angle = CellY * 2.399963f;
                direction = new Microsoft.Xna.Framework.Vector2(MathF.Cos(angle), MathF.Sin(angle));
            }
            else
            {
                direction /= MathF.Sqrt(lengthSquared);
            }
            DashVelocity = direction * (100f * global::Boss.ProfileStore.GetKnockbackScale());
            DashTimer = 0.12f;
        }

        /// <summary>
        /// Applies one frame of the dash. It moves by the share elapsed/DashTimer of the remaining
        /// velocity, so the dash ends exactly when the timer runs out. Example: DashVelocity
        /// (12,0), DashTimer 0.12, elapsed 0.04 gives step (4,0); the next frame at elapsed 0.04
        /// takes half of (8,0), and the last takes all of (4,0), for a total of 12.
        /// </summary>
        private void UpdateDash(float elapsed, DungeonMap map)
        {
            // A jump or any busy state cancels the dash at once by zeroing only the timer.
            if (IsJumping() || IsBusy())
            {
                DashTimer = 0f;
                return;
            }
            // When the frame is as long as or longer than the time left, the whole remaining
            // velocity is applied, so no leftover is carried into the next frame.
            float fraction = DashTimer <= elapsed ? 1f : elapsed / DashTimer;
            Microsoft.Xna.Framework.Vector2 step = DashVelocity * fraction;
            Microsoft.Xna.Framework.Vector2 target = Position + step;
            // If the next point is not walkable, the dash stops where it is rather than sliding or
            // taking a shorter step.
            if (!IsWalkable(map, target))
            {
                DashTimer = 0f;
                return;
            }
            Position = target;
            DashVelocity -= step;
            DashTimer -= elapsed;
            if (DashTimer <= 0f)
            {
                DashTimer = 0f;
            }
        }

        /// <summary>
        /// Unlike IsBusy, this also requires no OwnerId and checks IsDisabled, IsPlaced, IsFrozen
        /// and IsDead2.
        /// </summary>
        internal bool CanMove()
        {
            return OwnerId < 0 && !IsStunned() && !IsEmpowered() && !IsDashing && !IsDisabled && !IsPlaced() && !IsFrozen && !IsDead2;
        }

        /// <summary>
        /// Uses the larger body side; a 40 by 60 body gives 60 × 0.27 = 16.2.
        /// </summary>
        internal float GetRadius()
        {
            return Math.Max(BodyWidth, BodyHeight) * 0.27f;
        }

        /// <summary>
        /// Pushes the creature apart from nearby creatures, using the separation vector from the
        /// spawner. The push length is capped at 1.5, and the speed is at least 200 × 0.7 = 140
        /// units per second per unit of push.
        /// </summary>
        private void UpdateHoming(float elapsed, DungeonMap map)
        {
            if (OwnerId >= 0 || IsStunned() || IsEmpowered() || IsHighlighted() || IsShrunk() || IsStunned3)
            {
                return;
            }
            EnemySpawner spawner = global::Gameplay.MainGame.Instance().Enemies;
            if (spawner == null)
            {
                return;
            }
            Microsoft.Xna.Framework.Vector2 push = spawner.GetSeparation(this, GetRadius());
            float lengthSquared = push.LengthSquared();
            // A push shorter than 0.02 (squared 0.0004) is treated as none, so creatures that are
            // almost settled do not jitter.
            if (lengthSquared < 0.0004f)
            {
                return;
            }
            float length = MathF.Sqrt(lengthSquared);
            if (length > 1.5f)
            {
                push *= 1.5f / length;
            }
            // Example: a push of (3,0) is cut to (1.5,0); with MoveSpeed 100 the speed base rises
            // to 200, giving 200 × 0.7 × 1.5 = 210 units per second, or 3.5 units at elapsed 1/60.
            Microsoft.Xna.Framework.Vector2 target = Position + push * (Math.Max(MoveSpeed, 200) * 0.7f * elapsed);
            // If the target point is not walkable the push is dropped for this frame.
            if (IsWalkable(map, target))
            {
                Position = target;
            }
        }

        /// <summary>
        /// Amounts below 1 still add 1, and the total never goes above 10.
        /// </summary>
        public void AddCombo(int amount)
        {
            ComboCount = Math.Min(10, ComboCount + Math.Max(1, amount));
        }

        internal bool IsImpacted()
        {
            return EmpowerCooldown > 0f;
        }

        /// <summary>
        /// Owned creatures ignore impacts. Both timers use Math.Max, so a weaker impact cannot
        /// shorten one already running.
        /// </summary>
        public void ApplyImpact(Microsoft.Xna.Framework.Vector2 point, float duration)
        {
            if (OwnerId >= 0)
            {
                return;
            }
            ImpactPoint = point;
            EmpowerCooldown = Math.Max(EmpowerCooldown, duration);
            StunTimer = Math.Max(StunTimer, duration);
        }

        /// <summary>
        /// A fixed base plus Id(), so the cap differs from creature to creature by its Id.
        /// </summary>
        internal long GetEssenceCap()
        {
            return 8589934592L + Id();
        }

        /// <summary>
        /// Returns 0 until ApplyItems has stored a stackable trait.
        /// </summary>
        internal int CountTrait(EvvaBex.ItemTrait trait)
        {
            if (TraitCounts != null)
            {
                return TraitCounts[(int)trait];
            }
            return 0;
        }

        internal global::Gameplay.Equipment GetEffects()
        {
            return Effects ?? (Effects = new global::Gameplay.Equipment());
        }

        /// <summary>
        /// Applies an item list to this creature. Stackable traits are counted in TraitCounts,
        /// while GlassCannon items are not stored and instead scale Attack and MaxHealth once for
        /// the whole list. Counts and multipliers both build up if the method is called more than
        /// once.
        /// </summary>
        public void ApplyItems(List<global::f.Item> items)
        {
            if (items == null)
            {
                return;
            }
            int glassCannons = 0;
            for (int i = 0; i < items.Count; i++)
            {
                // A null item counts as ItemTrait.None.
                EvvaBex.ItemTrait trait = items[i]?.GetTrait() ?? EvvaBex.ItemTrait.None;
                if (trait == EvvaBex.ItemTrait.GlassCannon)
                {
                    glassCannons++;
                }
                else if (Core.IsStackableTrait(trait))
                {
                    if (TraitCounts == null)
                    {
                        TraitCounts = new byte[129];
                    }
                    if (TraitCounts[(int)trait] < 255)
                    {
                        TraitCounts[(int)trait]++;
                    }
                }
            }
            // Once traits are tracked, Effects must exist, because ComputeTraitFactor passes it
            // on.
            if (TraitCounts != null && Effects == null)
            {
                Effects = new global::Gameplay.Equipment();
            }
            if (glassCannons > 0)
            {
                // Example: 2 glass cannons raise Attack 100 to 180. MaxHealth 1000 drops to 399
                // instead of 400, because 0.3f as a float is slightly above 0.3. From 3 glass
                // cannons on, the 0.1 floor holds MaxHealth at one tenth.
                Attack = Math.Max(1L, (long)(Attack * (1d + 0.4f * glassCannons)));
                MaxHealth = Math.Max(1L, (long)(MaxHealth * Math.Max(0.1, 1d - 0.3f * glassCannons)));
                // Goes through SetHealth, so the dead, frozen and shrunk rules decide whether the
                // lower cap takes effect.
                SetHealth(Math.Min(GetHealth(), MaxHealth));
            }
        }

        /// <summary>
        /// Returns 0 with no tracked traits. Otherwise it passes the Berserker and Juggernaut
        /// counts and the health ratio to Core.ComputeBonusDamage; for example 250 of 1000 health
        /// gives 0.25, and a MaxHealth of 0 counts as full health.
        /// </summary>
        private float ComputeTraitFactor()
        {
            if (TraitCounts != null)
            {
                double healthRatio = MaxHealth > 0L ? (double)GetHealth() / MaxHealth : 1d;
                return Core.ComputeBonusDamage(Effects, CountTrait(EvvaBex.ItemTrait.Berserker), CountTrait(EvvaBex.ItemTrait.Juggernaut), healthRatio);
            }
            return 0f;
        }

        public bool IsImpaired()
        {
            return IsBerserk || IsCursed || IsAffected() || CanSpreadDamage;
        }

        /// <summary>
        /// Owned creatures ignore this; otherwise it only lengthens StunTimer, never shortens it.
        /// </summary>
        public void ExtendStun(float duration)
        {
            if (OwnerId >= 0)
            {
                return;
            }
            StunTimer = Math.Max(StunTimer, duration);
        }

        /// <summary>
        /// Level1 to Level3 use fixed colours, Level4 to Level9 take the matching projectile kind's
        /// colour from Vfx, and Level0 or any other value gives White.
        /// </summary>
        public static Microsoft.Xna.Framework.Color GetElementColor(ChargeElement element)
        {
            switch (element)
            {
                case ChargeElement.Level1:
                    return new Microsoft.Xna.Framework.Color(255, 110, 40);
                case ChargeElement.Level2:
                    return new Microsoft.Xna.Framework.Color(190, 120, 255);
                case ChargeElement.Level3:
                    return new Microsoft.Xna.Framework.Color(255, 150, 70);
                case ChargeElement.Level4:
                    return global::Boss.Vfx.GetColor(global::Boss.Vfx.ProjectileKind.Orb);
                case ChargeElement.Level5:
                    return global::Boss.Vfx.GetColor(global::Boss.Vfx.ProjectileKind.Spiral);
                case ChargeElement.Level6:
                    return global::Boss.Vfx.GetColor(global::Boss.Vfx.ProjectileKind.Spread);
                case ChargeElement.Level7:
                    return global::Boss.Vfx.GetColor(global::Boss.Vfx.ProjectileKind.Volley);
                case ChargeElement.Level8:
                    return global::Boss.Vfx.GetColor(global::Boss.Vfx.ProjectileKind.Heavy);
                case ChargeElement.Level9:
                    return global::Boss.Vfx.GetColor(global::Boss.Vfx.ProjectileKind.Ring);
                default:
                    return Microsoft.Xna.Framework.Color.White;
            }
        }

        /// <summary>
        /// Non-null only while a Level1 charge is winding up, since that is the only element that
        /// aims at a ground point.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2? GetChargeGoal()
        {
            if (Element != ChargeElement.Level1 || !(ChargeTimer > 0f))
            {
                return null;
            }
            return ChargeTarget;
        }

        /// <summary>
        /// Next(9) returns 0 to 8, so Level1 to Level9 are each chosen with equal chance and Level0
        /// never is. The first attack is then delayed by 2.5 to 5 seconds.
        /// </summary>
        public void RandomizeElement(Random random)
        {
            ChargeElement element;
            switch (random.Next(9))
            {
                case 0:
                    element = ChargeElement.Level1;
                    break;
                case 1:
                    element = ChargeElement.Level2;
                    break;
                case 2:
                    element = ChargeElement.Level3;
                    break;
                case 3:
                    element = ChargeElement.Level4;
                    break;
                case 4:
                    element = ChargeElement.Level5;
                    break;
                case 5:
                    element = ChargeElement.Level6;
                    break;
                case 6:
                    element = ChargeElement.Level7;
                    break;
                case 7:
                    element = ChargeElement.Level8;
                    break;
                default:
                    element = ChargeElement.Level9;
                    break;
            }
            Element = element;
            ActionTimer = 2.5f + (float)random.NextDouble() * 2.5f;
        }

        /// <summary>
        /// Runs one frame of the element attack cycle. Priority goes burst, then charge, then idle
        /// countdown, and each phase returns early, so only one phase runs per frame. The idle
        /// phase starts a charge, and the charge's release either sets ActionTimer or, for Level5,
        /// starts a burst.
        /// </summary>
        private void UpdateElement(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (Element == ChargeElement.Level0)
            {
                return;
            }
            global::Gameplay.MainGame game = global::Gameplay.MainGame.Instance();
            if (!game.IsWorldReady() || !HasHealth() || OwnerId >= 0)
            {
                return;
            }
            global::Gameplay.Hero hero = game.Hero;
            ParticleSystem particles = game.Particles();
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Spiral burst phase: fires two opposite-rotating arms until BurstTimer runs out.
            if (BurstTimer > 0f)
            {
                BurstTimer -= elapsed;
                BurstInterval += elapsed;
                // The arm angle turns at 5.6548667 radians per second.
                BurstAngle += 5.6548667f * elapsed;
                Microsoft.Xna.Framework.Color burstColor = global::Boss.Vfx.GetColor(global::Boss.Vfx.ProjectileKind.Spiral);
                // The loop catches up on long frames; elapsed 0.15 with BurstInterval 0 fires two
                // pairs and keeps 0.03 for the next frame.
                while (BurstInterval >= 0.06f)
                {
                    BurstInterval -= 0.06f;
                    for (int arm = 0; arm < 2; arm++)
                    {
                        // The second arm uses the mirrored angle plus half a turn, so the two arms
                        // rotate in opposite directions.
                        float angle = arm == 0 ? BurstAngle : -BurstAngle + MathF.PI;
                        global::Boss.Vfx.SpawnProjectile(Position, new Microsoft.Xna.Framework.Vector2(MathF.Cos(angle), MathF.Sin(angle)), 420f, global::Boss.Vfx.ProjectileKind.Spiral, Math.Max(1L, Attack), 4f, 26f, 0, 0, 0f, 0f, false);
                    }
                }
                particles?.SpawnGlowingParticles(Position, 3, burstColor, 1.2f);
                // ActionTimer is only set again when the burst ends, giving a 6.5 to 9 second
                // pause.
                if (BurstTimer <= 0f)
                {
                    ActionTimer = 6.5f + (float)game.Rng.NextDouble() * 2.5f;
                }
                return;
            }

            // Charge phase: pulses every 0.18 seconds, then releases on the frame ChargeTimer
            // reaches zero.
            if (ChargeTimer > 0f)
            {
                ChargeTimer -= elapsed;
                ChargePulse -= elapsed;
                if (ChargePulse <= 0f)
                {
                    ChargePulse = 0.18f;
                    // Level3 has no case here, so its wind-up plays no pulse effect.
                    switch (Element)
                    {
                        case ChargeElement.Level1:
                            particles?.SpawnShockwaveRing(ChargeTarget, 300f, new Microsoft.Xna.Framework.Color(255, 70, 30), 0.35f, 6f);
                            particles?.SpawnUpwardParticles(ChargeTarget, 4, new Microsoft.Xna.Framework.Color(255, 120, 40), 0.8f, 1f);
                            break;
                        case ChargeElement.Level2:
                            particles?.SpawnShockedStatic(Position);
                            particles?.SpawnGlowingParticles(Position, 3, new Microsoft.Xna.Framework.Color(190, 120, 255), 0.7f);
                            break;
                        case ChargeElement.Level4:
                        case ChargeElement.Level5:
                        case ChargeElement.Level6:
                        case ChargeElement.Level7:
                        case ChargeElement.Level8:
                        case ChargeElement.Level9:
                            {
                                Microsoft.Xna.Framework.Color pulseColor = GetElementColor(Element);
                                particles?.SpawnImplosion(Position, 300f, 16, pulseColor);
                                particles?.SpawnShockwaveRing(Position, 340f, pulseColor, 0.3f, 9f);
                                particles?.SpawnGlowingUpwardParticles(Position, 7, pulseColor, 1.3f);
                                break;
                            }
                    }
                }
                // Still winding up; the release below runs only once the timer has crossed zero.
                if (ChargeTimer > 0f)
                {
                    return;
                }
                switch (Element)
                {
                    case ChargeElement.Level4:
                        // Level4 fires a single orb at double Attack; with no living hero it skips
                        // the shot but still resets the timer.
                        if (hero != null && !hero.IsDead())
                        {
                            Microsoft.Xna.Framework.Vector2 toHero = hero.Position - Position;
                            float distance = Math.Max(1f, toHero.Length());
                            // Example: at distance 1040 the travel time is 1040/520 × 0.85 = 1.7
                            // seconds; at distance 100 it would be 0.16 seconds and is raised to
                            // 0.35.
                            float travelTime = Math.Max(0.35f, distance / 520f * 0.85f);
                            global::Boss.Vfx.SpawnProjectile(Position, toHero, 520f, global::Boss.Vfx.ProjectileKind.Orb, Math.Max(1L, Attack * 2L), 6f, 46f, 2, 0, 0f, travelTime, true);
                            particles?.SpawnGlowingExplosionParticles(Position, 12, GetElementColor(Element), 0.9f);
                        }
                        ActionTimer = 7f + (float)game.Rng.NextDouble() * 3f;
                        return;
                    case ChargeElement.Level5:
                        // No ActionTimer is set here; the burst phase sets it once the 1.4 second
                        // spiral ends.
                        BurstTimer = 1.4f;
                        BurstInterval = 0f;
                        BurstAngle = (float)(game.Rng.NextDouble() * 6.2831854820251465);
                        particles?.SpawnSnowflakeBurst(Position, 260f, GetElementColor(Element), 6);
                        return;
                    case ChargeElement.Level6:
                        if (hero != null && !hero.IsDead())
                        {
                            Microsoft.Xna.Framework.Vector2 toHero = hero.Position - Position;
                            // If the hero is exactly on the creature, +X is used so the fan still
                            // has a direction.
                            if (toHero == Microsoft.Xna.Framework.Vector2.Zero)
                            {
                                toHero = new Microsoft.Xna.Framework.Vector2(1f, 0f);
                            }
                            float baseAngle = MathF.Atan2(toHero.Y, toHero.X);
                            // Three shots at −35, 0 and +35 degrees from the hero direction, each
                            // at 1.5 times Attack.
                            for (int shot = -1; shot <= 1; shot++)
                            {
                                float angle = baseAngle + shot * Microsoft.Xna.Framework.MathHelper.ToRadians(35f);
                                global::Boss.Vfx.SpawnProjectile(Position, new Microsoft.Xna.Framework.Vector2(MathF.Cos(angle), MathF.Sin(angle)), 260f, global::Boss.Vfx.ProjectileKind.Spread, Math.Max(1L, (long)(Attack * 1.5)), 6.5f, 42f, 0, 0, 1.7f, 0f, true);
                            }
                            particles?.SpawnImplosion(Position, 300f, 24, GetElementColor(Element));
                        }
                        ActionTimer = 8f + (float)game.Rng.NextDouble() * 3f;
                        return;
                    case ChargeElement.Level7:
                        if (hero != null && !hero.IsDead())
                        {
                            Microsoft.Xna.Framework.Vector2 toHero = hero.Position - Position;
                            if (toHero == Microsoft.Xna.Framework.Vector2.Zero)
                            {
                                toHero = new Microsoft.Xna.Framework.Vector2(1f, 0f);
                            }
                            float baseAngle = MathF.Atan2(toHero.Y, toHero.X);
                            // Five fast shots 12 degrees apart, covering −24 to +24 degrees, each
                            // at 0.6 times Attack.
                            for (int shot = -2; shot <= 2; shot++)
                            {
                                float angle = baseAngle + shot * Microsoft.Xna.Framework.MathHelper.ToRadians(12f);
                                global::Boss.Vfx.SpawnProjectile(Position, new Microsoft.Xna.Framework.Vector2(MathF.Cos(angle), MathF.Sin(angle)), 720f, global::Boss.Vfx.ProjectileKind.Volley, Math.Max(1L, (long)(Attack * 0.6)), 2.6f, 24f, 0, 0, 0f, 0f, false);
                            }
                            particles?.SpawnTracerLine(Position, Position + toHero * 0.35f, GetElementColor(Element), 16);
                        }
                        ActionTimer = 5f + (float)game.Rng.NextDouble() * 2f;
                        return;
                    case ChargeElement.Level8:
                        if (hero != null && !hero.IsDead())
                        {
                            Microsoft.Xna.Framework.Vector2 toHero = hero.Position - Position;
                            global::Boss.Vfx.SpawnProjectile(Position, toHero, 380f, global::Boss.Vfx.ProjectileKind.Heavy, Math.Max(1L, (long)(Attack * 1.5)), 9f, 48f, 0, 3, 0f, 0f, true);
                            particles?.SpawnGlowingSpiralParticles(Position, 16, GetElementColor(Element), 1f);
                        }
                        ActionTimer = 7f + (float)game.Rng.NextDouble() * 3f;
                        return;
                    case ChargeElement.Level9:
                        {
                            // Sixteen shots spaced evenly around a full turn from a random
                            // starting angle; no hero is needed for this one.
                            float startAngle = (float)(game.Rng.NextDouble() * 6.2831854820251465);
                            for (int shot = 0; shot < 16; shot++)
                            {
                                float angle = startAngle + 6.2831855f * shot / 16f;
                                global::Boss.Vfx.SpawnProjectile(Position, new Microsoft.Xna.Framework.Vector2(MathF.Cos(angle), MathF.Sin(angle)), 480f, global::Boss.Vfx.ProjectileKind.Ring, Math.Max(1L, Attack), 3.2f, 28f, 0, 0, 0f, 0f, false);
                            }
                            Microsoft.Xna.Framework.Color ringColor = GetElementColor(Element);
                            particles?.SpawnShockwaveRing(Position, 320f, ringColor, 0.5f, 10f);
                            particles?.SpawnShockedStatic(Position);
                            game.Camera?.Shake(3f, 0.2f);
                            ActionTimer = 6f + (float)game.Rng.NextDouble() * 2.5f;
                            return;
                        }
                    // Damage is checked against ChargeTarget, captured when the charge began, so a
                    // hero who leaves the 300 radius during the 0.9 second wind-up takes no
                    // damage.
                    case ChargeElement.Level1:
                        particles?.SpawnFireNova(ChargeTarget, 300f, 60);
                        particles?.SpawnShockwaveRing(ChargeTarget, 300f, new Microsoft.Xna.Framework.Color(255, 90, 30), 0.6f, 16f);
                        particles?.SpawnMeteorShockwave(ChargeTarget, 300f, Microsoft.Xna.Framework.Color.OrangeRed, new Microsoft.Xna.Framework.Color(120, 30, 10), 1.1f);
                        particles?.SpawnDivinePillar(ChargeTarget, 20, Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.OrangeRed, 420f, 40f);
                        game.Camera?.Shake(4f, 0.25f);
                        if (hero != null && !hero.IsDead() && Microsoft.Xna.Framework.Vector2.Distance(hero.Position, ChargeTarget) <= 300f)
                        {
                            hero.TakeDamage(Math.Max(1L, Attack * 2L), this, null);
                        }
                        ActionTimer = 4.5f + (float)game.Rng.NextDouble() * 2f;
                        return;
                    case ChargeElement.Level2:
                        if (hero != null && !hero.IsDead())
                        {
                            Microsoft.Xna.Framework.Color violet = new Microsoft.Xna.Framework.Color(190, 120, 255);
                            Microsoft.Xna.Framework.Vector2 start = Position;
                            // Teleports to 150 units from the hero, on the side the creature was
                            // already on; for example, a creature at (1000,0) with the hero at
                            // (0,0) lands at (150,0). No walkability check is done.
                            Microsoft.Xna.Framework.Vector2 away = Position - hero.Position;
                            if (away == Microsoft.Xna.Framework.Vector2.Zero)
                            {
                                away = new Microsoft.Xna.Framework.Vector2(1f, 0f);
                            }
                            away.Normalize();
                            Position = hero.Position + away * 150f;
                            particles?.SpawnImplosion(start, 200f, 22, violet);
                            particles?.SpawnTracerLine(start, Position, violet, 24);
                            particles?.SpawnGlowingExplosionParticles(Position, 12, violet, 1f);
                            particles?.SpawnShockwaveRing(Position, 250f, violet, 0.5f, 10f);
                        }
                        ActionTimer = 5f + (float)game.Rng.NextDouble() * 2.5f;
                        return;
                    case ChargeElement.Level3:
                        {
                            Microsoft.Xna.Framework.Color healColor = new Microsoft.Xna.Framework.Color(255, 140, 60);
                            particles?.SpawnShockwaveRing(Position, 500f, healColor, 0.8f, 14f);
                            particles?.SpawnNovaPulse(Position, 500f, healColor, 50, 440f, 24, 1f);
                            particles?.SpawnGlowingUpwardParticles(Position, 10, healColor, 1.2f);
                            int healed = 0;
                            // Heals every living creature in the spawner with the same OwnerId
                            // within 500 units, this one included, by a tenth of its MaxHealth (at
                            // least 1) and no higher than MaxHealth. For example, MaxHealth 95
                            // heals 9 and MaxHealth 5 heals 1. The heal goes through SetHealth, so
                            // its guards still apply.
                            foreach (Creature ally in game.Enemies.GetAll().Values)
                            {
                                if (ally.HasHealth() && ally.OwnerId == OwnerId && !(Microsoft.Xna.Framework.Vector2.Distance(Position, ally.Position) > 500f))
                                {
                                    ally.SetHealth(Math.Min(ally.MaxHealth, ally.GetHealth() + Math.Max(1L, ally.MaxHealth / 10L)));
                                    // The post-increment lets counts 0 to 7 through, so only the
                                    // first eight healed allies get particles.
                                    if (healed++ < 8)
                                    {
                                        particles?.SpawnUpwardParticles(ally.Position, 4, healColor, 0.7f, 1f);
                                    }
                                }
                            }
                            ActionTimer = 6f + (float)game.Rng.NextDouble() * 2.5f;
                            return;
                        }
                    default:
                        return;
                }
            }

            // Idle phase: once ActionTimer runs out, a charge starts if the hero is within that
            // element's range.
            ActionTimer -= elapsed;
            if (ActionTimer > 0f)
            {
                return;
            }
            if (hero == null || hero.IsDead())
            {
                // With no living hero the cycle retries after 2 seconds.
                ActionTimer = 2f;
                return;
            }
            float heroDistance = Microsoft.Xna.Framework.Vector2.Distance(Position, hero.Position);
            // An element whose range check fails retries after 1 second without charging. Level2
            // also refuses when the hero is closer than 400, and Level3 has no range check.
            switch (Element)
            {
                case ChargeElement.Level1:
                    if (heroDistance > 1400f)
                    {
                        ActionTimer = 1f;
                        return;
                    }
                    ChargeTarget = hero.Position;
                    ChargeTimer = 0.9f;
                    ChargePulse = 0f;
                    return;
                case ChargeElement.Level2:
                    if (heroDistance < 400f || heroDistance > 1800f)
                    {
                        ActionTimer = 1f;
                        return;
                    }
                    ChargeTimer = 0.6f;
                    ChargePulse = 0f;
                    return;
                case ChargeElement.Level3:
                    ChargeTimer = 0.4f;
                    ChargePulse = 0f;
                    return;
                case ChargeElement.Level4:
                case ChargeElement.Level8:
                    if (heroDistance > 2600f)
                    {
                        ActionTimer = 1f;
                        return;
                    }
                    ChargeTimer = 0.8f;
                    ChargePulse = 0f;
                    return;
                case ChargeElement.Level6:
                    if (heroDistance > 2600f)
                    {
                        ActionTimer = 1f;
                        return;
                    }
                    ChargeTimer = 1f;
                    ChargePulse = 0f;
                    return;
                case ChargeElement.Level7:
                    if (heroDistance > 1800f)
                    {
                        ActionTimer = 1f;
                        return;
                    }
                    ChargeTimer = 0.55f;
                    ChargePulse = 0f;
                    return;
                case ChargeElement.Level5:
                case ChargeElement.Level9:
                    if (heroDistance > 1500f)
                    {
                        ActionTimer = 1f;
                        return;
                    }
                    ChargeTimer = 0.7f;
                    ChargePulse = 0f;
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Reduces incoming damage through the Ward stat. The local hero within 350 units reduces
        /// it by 15 percent per Ward level; failing that, the first other non-ally hero found
        /// within 350 with a matching Ward ability gives a flat 15 percent. Only one reduction ever
        /// applies, and the result is at least 1.
        /// </summary>
        private long ScaleCostForEnemies(long damage)
        {
            global::Gameplay.Hero hero = global::Gameplay.MainGame.Instance().Hero;
            if (hero != null && !hero.IsDead() && hero.HasStat(global::Gameplay.StatKind.Ward) && Microsoft.Xna.Framework.Vector2.Distance(Position, hero.Position) <= 350f)
            {
                // Example: Ward level 2 turns 100 into 70; at level 7 or higher the factor is zero
                // or below, and the result is held at 1.
                return Math.Max(1L, (long)(damage * (1d - 0.15 * hero.GetStatLevel(global::Gameplay.StatKind.Ward))));
            }
            Dictionary<int, global::Gameplay.Hero2> heroes = global::Gameplay.MainGame.Instance().ActiveBattle?.GetHeroes();
            if (heroes != null)
            {
                foreach (global::Gameplay.Hero2 other in heroes.Values)
                {
                    // 122500 is 350 squared, the same radius as the local hero check, compared
                    // without taking a square root.
                    if (other != null && !other.isDead && !other.isAlly && Microsoft.Xna.Framework.Vector2.DistanceSquared(Position, other.Position) <= 122500f && other.HasMatchingAbility(global::Gameplay.StatKind.Ward))
                    {
                        return Math.Max(1L, (long)(damage * 0.85));
                    }
                }
            }
            return damage;
        }

        /// <summary>
        /// True only while IsAggro, when Position is within lat plus ReachRadius of Anchor.
        /// </summary>
        private bool IsNearAnchor()
        {
            return IsAggro && Microsoft.Xna.Framework.Vector2.Distance(Position, Anchor) <= lat + ReachRadius;
        }

        /// <summary>
        /// A creature with no health is never counted, whatever its aggro, engagement or follow
        /// flags say.
        /// </summary>
        public bool IsActiveOrLocked()
        {
            return HasHealth() && (IsAggro || IsEngaged || IsFollowing);
        }
    }
}
