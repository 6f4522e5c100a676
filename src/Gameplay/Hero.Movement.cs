/*
 * Runs the hero's per-frame movement and effects: light emission around the hero, a charge-based
 * dash, afterimage trails, teleporting, and choosing what to chase or attack. Embers is the shared
 * trail buffer. EmitTrail and UpdateTrail add to it, Update ages and removes expired entries, and
 * DrawTrail renders it, with at most 32 entries kept. Charges is spent by Unleash and refilled by
 * Update whenever RechargeTimer runs out. Update is the tick: it counts down every timer and calls
 * UpdateTrail, UpdateAbilities and UpdateSpells at set points in that order.
 */
using System;
using Boss;
using EvvaBex;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay;

public partial class Hero
{
    public Vector2 Position;

    private float BurnTimer2;

    private float FlashTimer;

    public bool IsCharged;

    public int OrbitCount;

    public int FrostLevel;

    /// <summary>
    /// Read by EmitLights. When IsCharged is set and this is above 300, it sizes an extra light as
    /// a fraction of 3000.
    /// </summary>
    private float ChargeLevel = 0f;

    private bool IsGlowing = false;

    /// <summary>
    /// Base angle of the orbit lights in EmitLights. Each orb is offset from it by an equal share
    /// of a full turn.
    /// </summary>
    private float OrbitAngle;

    private float RechargeTimer;

    private float PullTimer;

    private float DashTimer2;

    private float FlashTimer2;

    /// <summary>
    /// Fallback dash aim. Unleash dashes from Position toward this point when no input direction is
    /// given.
    /// </summary>
    private Vector2 LastAimPoint;

    /// <summary>
    /// Seconds until UpdateTrail may drop another afterimage. It is reset to 0.03 after each
    /// attempt that passes the cooldown.
    /// </summary>
    private float TrailCooldown;

    /// <summary>
    /// Together with LastTrailIndex, lets UpdateTrail skip an afterimage when the hero has barely
    /// moved and the attack frame is unchanged.
    /// </summary>
    private Vector2 LastTrailPosition;

    private float CurseTimer2;

    private float ReflectTimer;

    private Creature? LockedTarget;

    private float SplitTimer;

    private Vector2 SplitPosition;

    private float SplitRadius;

    private float HasteTimer2;

    private float LinkTimer;

    private float AuraTimer3;

    private Vector2 AuraPosition;

    private float ReticleTimer;

    private float EchoTimer;

    private float AuraTimer;

    private float BurstTimer;

    private int BurstCount;

    /// <summary>
    /// Health-scaled amount that Update pays down each frame and also subtracts from
    /// BonusAccumulator.
    /// </summary>
    private long PendingDrain;

    private float Energy;

    internal const float DashDuration = 0.42f;

    private float DashTimer;

    private bool IsDetonating = false;

    private float Clock;

    private int ComboCount;

    private float ComboTimer = 0f;

    private int MarkCount;

    private float MarkTimer = 0f;

    private int GuardStacks;

    private float GuardTimer = 0f;

    private float ArcTimer = 0f;

    private float ReboundTimer = 0f;

    private long ReboundCharge;

    private float BlastTimer = 0f;

    private Vector2 AnchorPoint;

    private float AnchorTimer = 0f;

    private Vector2 HealPulsePosition;

    private float HealPulseTimer = 0f;

    private float CooldownTimer = 0f;

    private float WarmupTimer = 0f;

    private float CloakTimer = 0f;

    private float DamageBonusRatio = 0f;

    private float SlowFieldTimer = 0f;

    private float ChillStrength = 0f;

    private float ChillTimer = 0f;

    private float FreezeStrength = 0f;

    private float FreezeTimer = 0f;

    private long BonusAccumulator;

    private float DrainTimer;

    private float ImmunityTimer = 0f;

    private const float DefaultRange = 1200f;

    private const float LeashRange = 2400f;

    public Vector2 Anchor;

    private bool IsAnchored;

    private float RetargetTimer;

    private readonly SpriteAnimator AttackController;

    /// <summary>
    /// Point the hero is walking toward. Null means no pending move. Dashing, teleporting and
    /// attacking in reach all clear it.
    /// </summary>
    private Vector2? MoveTarget;

    private System.Collections.Generic.List<Creature.PathNode>? AttachedMarks;

    private float CastCooldown;

    private float CleanseTimer;

    private int ChantCount;

    private float ChantTimer = 0f;

    private float ChargeTimer2;

    private const float BeamLength = 60f;

    private const float AngleSpread = 0.26f;

    private int ChantStep;

    private const float CurveStart = 0.16f;

    internal const float RingThickness = 0.45f;

    private const float RingRadius = 140f;

    internal const float GlowAlpha = 0.6f;

    /// <summary>
    /// Clock time at which a white flash ends. EmitLights fades that light out over the last 0.35
    /// seconds before it.
    /// </summary>
    private float ColorFadeTime = 0f;

    /// <summary>
    /// Afterimage buffer. Each entry's Radius counts down as remaining life and Speed keeps the
    /// starting life, so Radius/Speed goes from 1 to 0.
    /// </summary>
    private readonly System.Collections.Generic.List<VisualParticle> Embers;

    private int LastTrailIndex;

    /// <summary>
    /// Dash charges. Unleash spends one, and Update keeps the count between zero and 1 plus the
    /// stacks of trait 38.
    /// </summary>
    private int Charges;

    private readonly System.Collections.Generic.List<ProjectileSettings> Projectiles;

    private readonly System.Collections.Generic.List<ImpactSettings> Bolts;

    internal static readonly Color HolyColor;

    internal static readonly Color AccentColor;

    internal static readonly Color ShadowColor;

    internal static readonly Color GlowColor;

    /// <summary>
    /// Adds one light for each active effect, with radius and intensity taken from that effect's
    /// timer or stack value. Nothing is added when the layer is null or the hero is dead.
    /// </summary>
    internal void EmitLights(LightLayer? lights)
    {
        if (lights == null || IsDead())
        {
            return;
        }
        lights.AddLight(Position, 1800f, Color.Lerp(CurrentColor(), Color.White, 0.55f));
        if (MainGame.Instance().IsInteractive2())
        {
            // Two sine waves at different rates give an irregular flicker that stays within 1 ±
            // 0.08 of full radius.
            float flicker = 1f + 0.05f * MathF.Sin(Clock * 3.1f) + 0.03f * MathF.Sin(Clock * 7.7f);
            lights.AddLight(Position, 2400f * flicker, new Color(255, 205, 140));
        }
        float fadeLeft = ColorFadeTime - Clock;
        if (fadeLeft > 0f)
        {
            // Squared fade: with 0.35 s left the intensity is 1, and with 0.175 s left it is 0.25,
            // so the light drops off quickly near the end.
            float fade = fadeLeft / 0.35f;
            lights.AddLight(Position, 900f, new Color(255, 240, 215), fade * fade);
        }
        if (BurnTimer2 > 0f)
        {
            lights.AddLight(Position, 700f, new Color(255, 70, 55), 0.45f * BurnTimer2 * BurnTimer2);
        }
        foreach (ImpactSettings bolt in Bolts)
        {
            // The Max guard keeps a zero bolt.a from dividing by zero. The light shows only while
            // bolt.A is below bolt.a.
            float remaining = 1f - bolt.A / global::System.Math.Max(0.01f, bolt.a);
            if (remaining > 0f)
            {
                lights.AddLight(Position, 700f + bolt.C, bolt.jyi, 0.5f * remaining * remaining);
            }
        }
        if (CleanseTimer > 0f)
        {
            lights.AddLight(Position, 1100f, new Color(255, 130, 40), 0.8f + 0.2f * MathF.Sin(Clock * 11f));
        }
        if (DashTimer2 > 0f)
        {
            lights.AddLight(Position, 1000f, new Color(190, 120, 255), MathHelper.Clamp(DashTimer2 / 0.55f, 0f, 1f));
        }
        if (MainGame.Instance().HasTierFive())
        {
            lights.AddLight(Position, 900f, ShadowColor, 0.3f + 0.1f * MathF.Sin(Clock * 2.2f));
        }
        if (CurseTimer2 > 0f)
        {
            lights.AddLight(Position, 900f, GlowColor, 0.7f);
        }
        if (SplitTimer > 0f)
        {
            lights.AddLight(SplitPosition, SplitRadius * 1.6f, new Color(120, 60, 200), 0.85f);
        }
        if (LockedTarget != null && LockedTarget.HasHealth())
        {
            lights.AddLight(GetAnchorPosition(LockedTarget), 500f, ShadowColor, 0.8f);
        }
        if (FlashTimer > 0f)
        {
            lights.AddLight(Position, 1200f, new Color(255, 225, 120));
        }
        if (IsGlowing)
        {
            lights.AddLight(Position, 1100f, new Color(255, 200, 90), 0.5f);
        }
        if (IsCharged && ChargeLevel > 300f)
        {
            // Example: ChargeLevel 1500 gives charge 0.5, for radius 1050 and intensity 0.625.
            float charge = ChargeLevel / 3000f;
            lights.AddLight(Position, 500f + 1100f * charge, new Color(140, 210, 255), 0.25f + 0.75f * charge);
        }
        if (FrostLevel > 0)
        {
            // Radius grows by 80 per frost level above one. FrostLevel 3 gives 860.
            lights.AddLight(Position, 700f + 80f * (float)(FrostLevel - 1), new Color(120, 220, 255), 0.35f);
        }
        if (ReboundTimer > 0f)
        {
            // Intensity goes from 0.5 to 1 as ReboundCharge approaches 30% of max health. With max
            // health 1000 and charge 150, the ratio is 150/300 = 0.5 and the intensity is 0.75. A
            // max health of zero gives 0.5.
            lights.AddLight(Position, 900f, new Color(255, 140, 60), 0.5f + 0.5f * MathHelper.Clamp((GetMaxHealth() > 0L) ? ((float)ReboundCharge / global::System.Math.Max(1f, (float)GetMaxHealth() * 0.3f)) : 0f, 0f, 1f));
        }
        if (BlastTimer > 0f)
        {
            lights.AddLight(Position, 1300f, new Color(255, 110, 30), 0.85f);
        }
        if (AnchorTimer > 0f)
        {
            lights.AddLight(AnchorPoint, 1200f, HolyColor, 0.8f);
        }
        if (HealPulseTimer > 0f)
        {
            lights.AddLight(HealPulsePosition, 900f, new Color(90, 200, 80), 0.6f);
        }
        if (ArcTimer > 0f)
        {
            lights.AddLight(Position, 1100f, AccentColor, 0.8f);
        }
        // Projectile lights stop at 40 so a crowded screen does not flood the light layer.
        int lit = 0;
        foreach (ProjectileSettings projectile in Projectiles)
        {
            lights.AddLight(projectile.jyy, 320f * projectile.b, ((projectile.jzh.HasValue) ? projectile.jzh.Value : new Color(140, 235, 170)), 0.9f);
            if (++lit >= 40)
            {
                break;
            }
        }
        if (OrbitCount > 0)
        {
            // One more orb than OrbitCount, spaced evenly 240 units out. OrbitCount 2 gives three
            // orbs 120 degrees apart.
            int orbs = OrbitCount + 1;
            for (int i = 0; i < orbs; i++)
            {
                float orbAngle = OrbitAngle + MathHelper.TwoPi * (float)i / (float)orbs;
                Vector2 orbPosition = Position + new Vector2(MathF.Cos(orbAngle), MathF.Sin(orbAngle)) * 240f;
                lights.AddLight(orbPosition, 300f, CurrentColor(), 0.9f);
            }
        }
    }

    /// <summary>
    /// Dash: spends a charge, moves up to 300 units along the aim while respecting map collision,
    /// then applies trait-based hits and knockback, visuals, the trail and a sound. It does nothing
    /// when the aura is inactive, the hero is dead, the fourth ability slot is active, or no charge
    /// is left.
    /// </summary>
    private void Unleash(Vector2 direction, DungeonMap map)
    {
        if (!IsAuraActive() || IsDead() || MainGame.Instance().IsActiveAbility(MainGame.Slot.Fourth) || Charges <= 0)
        {
            return;
        }
        Charges--;
        // The recharge countdown starts only if one is not already running, so dashing again does
        // not push back a refill in progress.
        if (RechargeTimer <= 0f)
        {
            RechargeTimer = GetCritBonus2();
        }
        ReticleTimer = 1f;
        // Explicit input is passed through Camera.A when either camera flag is set. With no input,
        // the hero dashes toward LastAimPoint, and if that is the current position it falls back
        // to straight down just below.
        Vector2 dashDirection = ((direction != Vector2.Zero) ? ((!global::Game.Camera.lxw && !global::Game.Camera.lxv) ? direction : global::Game.Camera.A(direction)) : (LastAimPoint - Position));
        if (dashDirection == Vector2.Zero)
        {
            dashDirection = new Vector2(0f, 1f);
        }
        dashDirection.Normalize();
        PullTimer = 0.35f + 0.3f * (float)CountTrait((ItemTrait)25);
        DashTimer2 = 0.55f;
        FlashTimer2 = 0.35f;
        Vector2 start = Position;
        Vector2 end = Position;
        // Eight steps of 37.5 units, each checked by ResolveMovement, so a wall stops the dash
        // partway instead of letting one 300-unit jump pass through it.
        for (int i = 0; i < 8; i++)
        {
            end = ResolveMovement(map, end + dashDirection * 37.5f);
        }
        Position = end;
        // Moving Anchor and clearing the move target and marks keeps later movement from pulling
        // the hero back to where the dash started.
        Anchor = end;
        MoveTarget = null;
        AttachedMarks?.Clear();
        ParticleSystem? particles = MainGame.Instance().Particles();
        Color color = new Color(190, 120, 255);
        if (CountTrait((ItemTrait)25) > 0)
        {
            Vector2 travel = Position - start;
            float length = travel.Length();
            if (length > 1f)
            {
                Vector2 along = travel / length;
                long damage = GetDamageOutput();
                foreach (Creature enemy in GetUnitsById().Values)
                {
                    if (enemy.HasHealth() && IsValidTarget(enemy))
                    {
                        Vector2 enemyPosition = GetAnchorPosition(enemy);
                        // Projects each enemy onto the dash segment and clamps to its ends. An
                        // enemy within 140 units of the segment is hit. Example: start (0,0), end
                        // (300,0), enemy (150,100) projects to 150 with offset 100, so it is hit.
                        float projected = MathHelper.Clamp(Vector2.Dot(enemyPosition - start, along), 0f, length);
                        float offset = Vector2.Distance(start + along * projected, enemyPosition);
                        if (!(offset > 140f))
                        {
                            ApplyDamage(enemy, damage);
                            particles?.SpawnGlowingExplosionParticles(enemyPosition, 8, color, 0.9f);
                        }
                    }
                }
            }
        }
        int blastStacks = CountTrait((ItemTrait)39);
        if (blastStacks > 0)
        {
            // Damage scales with trait 39 stacks and is never below 1.
            ApplyAreaHit(Position, 1000f, global::System.Math.Max(1L, GetDamageOutput() * blastStacks), 0f, MainGame.Instance().tileMap, 14);
            SpawnBurstAndQueueHits(Position, 1000f, color);
            FloatingText.A($"{Localization.LocalizedText.YA()}{GetLevel()}", Localization.LocalizedText.Ya(), Position + new Vector2(0f, -190f), color, false, false, null, false, false, 1.5f, false, 0f);
        }
        if (CountTrait((ItemTrait)24) > 0)
        {
            // The knockback field is centred on the dash start, not the end, and pushes enemies
            // within 900 units of that point away from it.
            AuraTimer3 = 2f;
            AuraPosition = start;
            foreach (Creature enemy in GetUnitsById().Values)
            {
                if (enemy.HasHealth() && IsValidTarget(enemy) && !(Vector2.Distance(start, GetAnchorPosition(enemy)) > 900f))
                {
                    MainGame.Instance().KnockBack(enemy, start, 2f);
                }
            }
            particles?.SpawnShockwaveRing(start, 600f, color, 0.6f, 10f);
            particles?.SpawnGlowingSpiralParticles(start, 12, color, 1.4f);
            FloatingText.A($"{Localization.LocalizedText.YB()}{GetLevel()}", Localization.LocalizedText.Yb(), start + new Vector2(0f, -150f), color, false, false, null, false, false, 1f, false, 0f);
        }
        if (particles != null)
        {
            Vector2 side = new Vector2(0f - dashDirection.Y, dashDirection.X);
            for (int j = -1; j <= 1; j++)
            {
                Vector2 lineStart = start + side * 60f * (float)j;
                particles.SpawnTracerLine(lineStart, lineStart + dashDirection * 270f, (j == 0) ? Color.White : color, 14);
            }
            // Places three particles at the quarter points between the start and the final
            // position.
            Vector2 stepOffset = (Position - start) / 4f;
            for (int step = 1; step < 4; step++)
            {
                particles.SpawnCustomParticle(start + stepOffset * step, -dashDirection * 220f, 0.25f, Color.Lerp(color, Color.White, 0.35f), 9f);
            }
            particles.SpawnGlowingExplosionParticles(start, 10, color, 0.9f);
            particles.SpawnGlowingExplosionParticles(Position, 14, color, 1.1f);
        }
        EmitTrail(start, Position);
        SoundEffect? soundEffect = MainGame.Instance().Hud?.J();
        if (soundEffect != null)
        {
            global::Boss.SoundPlayer.A(soundEffect, 1f, Position, MainGame.Instance().Camera.A(), 5000f);
        }
    }

    /// <summary>
    /// Renders the afterimage buffer. life is the remaining fraction, Radius over Speed. Entries
    /// with a null or disposed sprite are skipped.
    /// </summary>
    internal static void DrawTrail(SpriteBatch spriteBatch, System.Collections.Generic.List<VisualParticle> particles, float scale)
    {
        foreach (VisualParticle particle in particles)
        {
            if (particle.Sprite == null || particle.Sprite.IsDisposed)
            {
                continue;
            }
            float life = particle.Radius / particle.Speed;
            Vector2 drawPosition = (global::Game.Camera.lxv ? global::Game.Camera.a(particle.Position.X, particle.Position.Y) : particle.Position);
            if (particle.Looping)
            {
                // Looping entries come from UpdateTrail. They drift along Velocity with ease-out,
                // where age 0.5 gives 0.75 of the drift, and shrink from 1.06 to 0.94 of scale.
                float age = 1f - life;
                float ease = 1f - (1f - age) * (1f - age);
                Vector2 drifted = particle.Position + particle.Velocity * ease;
                Vector2 driftedPosition = (global::Game.Camera.lxv ? global::Game.Camera.a(drifted.X, drifted.Y) : drifted);
                float drawScale = scale * (1.06f - 0.12f * age);
                Color core = Color.Lerp(particle.Tint, Color.White, 0.35f);
                // Four faint copies offset 4 pixels up, down, left and right form a halo whose
                // alpha is CurveStart times life.
                float haloAlpha = CurveStart * life;
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, driftedPosition + new Vector2(-4f, 0f), drawScale, particle.Tint * haloAlpha);
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, driftedPosition + new Vector2(4f, 0f), drawScale, particle.Tint * haloAlpha);
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, driftedPosition + new Vector2(0f, -4f), drawScale, particle.Tint * haloAlpha);
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, driftedPosition + new Vector2(0f, 4f), drawScale, particle.Tint * haloAlpha);
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, driftedPosition, drawScale, core * (0.85f * life));
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, driftedPosition, drawScale, Color.White * (0.5f * (life * life) * life));
            }
            else
            {
                // Dash afterimages from EmitTrail split into cyan and magenta copies. The gap
                // widens from 3 to 14 pixels as life runs out. Angle holds the position along the
                // dash and sets the blend between the two colours.
                float split = 3f + 11f * (1f - life);
                Color tint = Color.Lerp(new Color(60, 235, 255), new Color(255, 70, 210), particle.Angle);
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, drawPosition + new Vector2(0f - split, 0f), scale, new Color(0, 220, 255) * (0.35f * life));
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, drawPosition + new Vector2(split, 0f), scale, new Color(255, 40, 130) * (0.35f * life));
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, drawPosition, scale, tint * (0.55f * life));
                SpriteAnimator.DrawFrame(spriteBatch, particle.Sprite, particle.Renderer, particle.Frames, drawPosition, scale, Color.White * (0.3f * (life * life)));
            }
        }
    }

    /// <summary>
    /// Lays afterimages along a movement segment and reports it to the animator and, for the main
    /// hero, to the active battle. Segments shorter than 40 units do nothing.
    /// </summary>
    private void EmitTrail(Vector2 from, Vector2 to)
    {
        if (!(Vector2.Distance(from, to) < 40f))
        {
            MainGame.Instance().Animator?.A(from, to);
            if (this == MainGame.Instance().Hero)
            {
                MainGame.Instance().ActiveBattle?.A(GetLevel(), from, to);
            }
            (Texture2D, FrameCache?, int) frame = AttackController.GetFrameInfo();
            Texture2D texture = frame.Item1;
            FrameCache? frameCache = frame.Item2;
            int frameIndex = frame.Item3;
            if (texture != null && frameCache != null)
            {
                // One image per 45 units, kept between 4 and 10. A 300-unit dash gives 6.67,
                // truncated to 6.
                int count = global::System.Math.Clamp((int)(Vector2.Distance(from, to) / 45f), 4, 10);
                for (int i = 0; i < count; i++)
                {
                    // progress runs from 1/(count+1) to count/(count+1), so no image sits exactly
                    // on either end. Later images live longer, from 0.26 up to 0.62 seconds.
                    float progress = (float)(i + 1) / (float)(count + 1);
                    float lifetime = 0.26f + 0.36f * progress;
                    Embers.Add(new VisualParticle
                    {
                        Position = Vector2.Lerp(from, to, progress),
                        Radius = lifetime,
                        Speed = lifetime,
                        Angle = progress,
                        Sprite = texture,
                        Renderer = frameCache,
                        Frames = frameIndex
                    });
                }
                // Drops the oldest entries from the front so the buffer never holds more than 32.
                if (Embers.Count > 32)
                {
                    Embers.RemoveRange(0, Embers.Count - 32);
                }
            }
        }
    }

    /// <summary>
    /// Drops a tinted afterimage at the hero roughly every 0.03 s while the attack animation plays.
    /// It stops when the aura is off, the hero is dead, or the camera flag is set.
    /// </summary>
    private void UpdateTrail(float deltaTime)
    {
        if (!IsAuraActive() || IsDead() || global::Game.Camera.lxw)
        {
            return;
        }
        if (!AttackController.IsPlaying())
        {
            // Clearing the cooldown and frame index when the animation stops lets the next attack
            // leave an image on its first frame.
            TrailCooldown = 0f;
            LastTrailIndex = -1;
            return;
        }
        TrailCooldown -= deltaTime;
        if (TrailCooldown > 0f)
        {
            return;
        }
        TrailCooldown = 0.03f;
        (Texture2D, FrameCache?, int) frame = AttackController.GetFrameInfo();
        Texture2D texture = frame.Item1;
        FrameCache? frameCache = frame.Item2;
        int frameIndex = frame.Item3;
        if (texture == null || frameCache == null)
        {
            return;
        }
        // DistanceSquared below 9 means the hero moved less than 3 units. A duplicate image is
        // skipped only if the frame is also unchanged.
        if (Vector2.DistanceSquared(Position, LastTrailPosition) < 9f && frameIndex == LastTrailIndex)
        {
            return;
        }
        LastTrailPosition = Position;
        LastTrailIndex = frameIndex;
        Vector2 drift = FacingDirection();
        // Drifts opposite to the facing direction, or downward when facing is near zero.
        drift = ((!(drift.LengthSquared() > 0.001f)) ? new Vector2(0f, 1f) : (-Vector2.Normalize(drift)));
        Embers.Add(new VisualParticle
        {
            Position = Position,
            Radius = 0.42f,
            Speed = 0.42f,
            Angle = 0f,
            Sprite = texture,
            Renderer = frameCache,
            Frames = frameIndex,
            Looping = true,
            Tint = CurrentColor(),
            Velocity = drift * 44f
        });
        if (Embers.Count > 32)
        {
            Embers.RemoveRange(0, Embers.Count - 32);
        }
    }

    /// <summary>
    /// Instantly moves the hero and resets movement: anchor, target, marks, anchored state and
    /// retarget delay. Bursts of particles mark both the old and new positions.
    /// </summary>
    public void Teleport(Vector2 destination)
    {
        ParticleSystem? particles = MainGame.Instance().Particles();
        particles?.SpawnExplosionParticles(Position, 12, new Color(120, 205, 255), 0.6f);
        Position = destination;
        Anchor = destination;
        MoveTarget = null;
        AttachedMarks?.Clear();
        IsAnchored = false;
        // A zero delay lets the next RetargetNearest start a new move at once instead of waiting
        // out the throttle.
        RetargetTimer = 0f;
        if (!(particles == null))
        {
            particles.SpawnExplosionParticles(destination, 12, new Color(120, 205, 255), 0.6f);
        }
    }

    /// <summary>
    /// Same reset as Teleport, but the destination is the tile centre of the equipped item, and it
    /// only acts when that item exists and its W() is true.
    /// </summary>
    private void SnapToAnchor()
    {
        GameContext? equipped = GetEquippedItem();
        if (equipped == null || !equipped.W())
        {
            return;
        }
        Vector2 center = MainGame.Instance().GetTileCenter(equipped);
        ParticleSystem? particles = MainGame.Instance().Particles();
        particles?.SpawnExplosionParticles(Position, 12, new Color(120, 205, 255), 0.6f);
        Position = center;
        Anchor = center;
        MoveTarget = null;
        AttachedMarks?.Clear();
        IsAnchored = false;
        RetargetTimer = 0f;
        if (!(particles == null))
        {
            particles.SpawnExplosionParticles(center, 12, new Color(120, 205, 255), 0.6f);
        }
    }

    /// <summary>
    /// Picks what to chase. First it looks for the nearest valid enemy within max(1200, attack
    /// range). If there is none, it looks for the nearest qualifying cell, preferring cells whose
    /// myh matches the fJ text. If there is no cell either, it hands off to SelectTarget.
    /// </summary>
    private void RetargetNearest(global::System.Collections.Generic.List<Creature> enemies, float deltaTime)
    {
        RetargetTimer -= deltaTime;
        Creature? nearest = null;
        float nearestDistance = global::System.Math.Max(1200f, GetAttackRange2());
        foreach (Creature enemy in enemies)
        {
            if (!(enemy == null) && enemy.HasHealth() && IsValidTarget(enemy))
            {
                float distance = Vector2.Distance(Position, GetAnchorPosition(enemy));
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = enemy;
                }
            }
        }
        if (nearest != null)
        {
            Vector2 target = GetAnchorPosition(nearest);
            // Reach is the attack range if auto attack is available, otherwise the total move
            // speed. Half the enemy's width is subtracted from the distance, so the check uses its
            // edge.
            float reach = (CanAutoAttack() ? GetAttackRange2() : GetTotalMoveSpeed());
            if (Vector2.Distance(Position, target) - nearest.GetWidth() * 0.5f <= reach)
            {
                MoveTarget = null;
                Aim(target);
                TryAttack(target);
            }
            else
            {
                MoveTarget = target;
            }
            RetargetTimer = 0f;
            return;
        }
        GameContext? closestCell = null;
        GameContext? preferredCell = null;
        float closestDistance = float.MaxValue;
        float preferredDistance = float.MaxValue;
        foreach (GameContext cell in MainGame.Instance().Cells.Values)
        {
            if (cell != null && cell.W() && global::Gameplay.Ui.BossTrigger.D(cell.mxu))
            {
                float distanceSquared = Vector2.DistanceSquared(Position, cell.myf);
                if (distanceSquared < closestDistance)
                {
                    closestDistance = distanceSquared;
                    closestCell = cell;
                }
                if (cell.myh == Localization.LocalizedText.fJ() && distanceSquared < preferredDistance)
                {
                    preferredDistance = distanceSquared;
                    preferredCell = cell;
                }
            }
        }
        if (preferredCell != null)
        {
            closestCell = preferredCell;
        }
        if (closestCell == null)
        {
            SelectTarget(enemies);
            return;
        }
        // Falls back to 300 when no tile map exists. Cell positions are corners, so half a tile is
        // added to reach the centre.
        int tileSize = MainGame.Instance().tileMap?.TileSize() ?? 300;
        Vector2 cellCenter = closestCell.myf + new Vector2(tileSize / 2f, tileSize / 2f);
        float cellReach = (IsMeleeClass() ? (GetTotalMoveSpeed() * 1.3f) : GetAttackRange2());
        if (Vector2.Distance(Position, cellCenter) - (float)tileSize * 0.5f <= cellReach)
        {
            MoveTarget = null;
            AttachedMarks?.Clear();
            Aim(cellCenter);
            TryAttack(cellCenter);
        }
        else if (!(RetargetTimer > 0f) || !MoveTarget.HasValue)
        {
            BeginMove(cellCenter);
            RetargetTimer = 1.5f;
        }
    }

    /// <summary>
    /// Attacks the nearest attackable thing in range, in this order: a valid enemy not excluded by
    /// A, then the nearest minion, then the nearest other hero. It does nothing while dead, on cast
    /// cooldown, or mid-attack.
    /// </summary>
    private void AcquireLink(global::System.Collections.Generic.List<Creature> enemies)
    {
        if (IsDead() || CastCooldown > 0f || AttackController.IsPlaying())
        {
            return;
        }
        float closest = GetAttackRange2();
        Creature? best = null;
        foreach (Creature enemy in enemies)
        {
            if (!(enemy == null) && enemy.HasHealth() && IsValidTarget(enemy) && !A(enemy))
            {
                float distance = Vector2.Distance(Position, GetAnchorPosition(enemy)) - enemy.GetWidth() * 0.5f;
                if (distance < closest)
                {
                    closest = distance;
                    best = enemy;
                }
            }
        }
        if (best != null)
        {
            TryAttack(GetAnchorPosition(best));
            return;
        }
        // When no enemy matched, closest is still the attack range, so the minion and hero
        // searches reach 100 units past it.
        H? minion = FindNearestMinion(Position, closest + 100f);
        if (minion != null)
        {
            TryAttack(minion.hdr);
            return;
        }
        global::System.Collections.Generic.KeyValuePair<int, Hero2>? other = FindNearestEnemy(Position, closest + 100f, false);
        if (other.HasValue)
        {
            TryAttack(other.Value.Value.Position);
        }
    }

    /// <summary>
    /// Per-frame tick. The order matters: buffs expire before the clock advances, embers are aged
    /// before UpdateTrail adds new ones, and charges are topped up before UpdateSpells runs.
    /// </summary>
    private void Update(float deltaTime)
    {
        UpdateTimers(deltaTime);
        if (SlowFieldTimer > 0f)
        {
            SlowFieldTimer -= deltaTime;
            if (SlowFieldTimer <= 0f)
            {
                DamageBonusRatio = 0f;
            }
        }
        if (ChillTimer > 0f)
        {
            ChillTimer -= deltaTime;
            if (ChillTimer <= 0f)
            {
                ChillStrength = 0f;
            }
        }
        if (FreezeTimer > 0f)
        {
            FreezeTimer -= deltaTime;
            if (FreezeTimer <= 0f)
            {
                FreezeStrength = 0f;
            }
        }
        if (DrainTimer > 0f)
        {
            DrainTimer -= deltaTime;
            if (DrainTimer <= 0f)
            {
                // When the drain window closes, a pending detonation is released before the
                // accumulated bonus is cleared.
                if (IsDetonating)
                {
                    ReleasePendingDetonation();
                }
                BonusAccumulator = 0L;
            }
        }
        Clock += deltaTime;
        if (ChantCount > 0)
        {
            ChantTimer -= deltaTime;
            if (ChantTimer <= 0f)
            {
                // The step cycles 0 to 4 each time the chant timer runs out. The tally is shown
                // and then reset.
                ChantStep = (ChantStep + 1) % 5;
                FloatingText.A($"{Localization.LocalizedText.hQ()}{GetLevel()}{Localization.LocalizedText.YC()}{ChantStep}", $"{Localization.LocalizedText.bm()}{ChantCount}{Localization.LocalizedText.jR()}", Position + new Vector2(40f, -130f), new Color(255, 215, 90), false, false, null, false, false, 1f, false, 0f);
                ChantCount = 0;
            }
        }
        UpdateAbilities(deltaTime);
        if (ImmunityTimer > 0f)
        {
            ImmunityTimer -= deltaTime;
        }
        if (ComboTimer > 0f)
        {
            ComboTimer -= deltaTime;
            if (ComboTimer <= 0f)
            {
                ComboCount = 0;
            }
        }
        if (MarkTimer > 0f)
        {
            MarkTimer -= deltaTime;
            if (MarkTimer <= 0f)
            {
                MarkCount = 0;
            }
        }
        if (GuardTimer > 0f)
        {
            GuardTimer -= deltaTime;
            if (GuardTimer <= 0f)
            {
                GuardStacks = 0;
            }
        }
        if (CooldownTimer > 0f)
        {
            CooldownTimer -= deltaTime;
        }
        if (FlashTimer > 0f)
        {
            FlashTimer -= deltaTime;
        }
        if (RechargeTimer > 0f)
        {
            RechargeTimer -= deltaTime;
        }
        if (PullTimer > 0f)
        {
            PullTimer -= deltaTime;
        }
        if (DashTimer2 > 0f)
        {
            DashTimer2 -= deltaTime;
        }
        if (FlashTimer2 > 0f)
        {
            FlashTimer2 -= deltaTime;
        }
        for (int i = Embers.Count - 1; i >= 0; i--)
        {
            VisualParticle ember = Embers[i];
            ember.Radius -= deltaTime;
            if (ember.Radius <= 0f)
            {
                Embers.RemoveAt(i);
            }
            else
            {
                Embers[i] = ember;
            }
        }
        UpdateTrail(deltaTime);
        if (HasteTimer2 > 0f)
        {
            HasteTimer2 -= deltaTime;
        }
        if (ReflectTimer > 0f)
        {
            ReflectTimer -= deltaTime;
        }
        if (LinkTimer > 0f)
        {
            LinkTimer -= deltaTime;
        }
        if (WarmupTimer > 0f)
        {
            WarmupTimer -= deltaTime;
        }
        if (CloakTimer > 0f)
        {
            CloakTimer -= deltaTime;
        }
        if (AuraTimer3 > 0f)
        {
            AuraTimer3 -= deltaTime;
        }
        if (ReticleTimer > 0f)
        {
            ReticleTimer -= deltaTime;
        }
        if (EchoTimer > 0f)
        {
            EchoTimer -= deltaTime;
        }
        if (AuraTimer > 0f)
        {
            AuraTimer -= deltaTime;
        }
        if (BurstTimer > 0f)
        {
            BurstTimer -= deltaTime;
            if (BurstTimer <= 0f)
            {
                BurstCount = 0;
            }
        }
        if (PendingDrain > 0)
        {
            // Pays down 2% of max health per second, at least 1 per frame and never more than what
            // is left. With max health 5000 and a 0.016 s frame, 1.6 truncates to 1.
            long drained = global::System.Math.Max(1L, (long)(GetMaxHealth() * 0.02f * deltaTime));
            drained = global::System.Math.Min(drained, PendingDrain);
            PendingDrain -= drained;
            BonusAccumulator = global::System.Math.Max(0L, BonusAccumulator - drained);
        }
        // A loss of trait 38 stacks clamps Charges down. Refills then add one charge per
        // RechargeTimer expiry and restart the timer only while still below max. Example: with max
        // 3 and 1 charge, two expiries bring it to 3 and the timer stops.
        int maxCharges = 1 + CountTrait((ItemTrait)38);
        if (Charges > maxCharges)
        {
            Charges = maxCharges;
        }
        if (Charges < maxCharges && RechargeTimer <= 0f)
        {
            Charges++;
            if (Charges < maxCharges)
            {
                RechargeTimer = GetCritBonus2();
            }
        }
        UpdateSpells(deltaTime);
    }

    /// <summary>
    /// True while the ChargeTimer2 countdown is positive.
    /// </summary>
    public bool IsCharging()
    {
        return ChargeTimer2 > 0f;
    }
}
