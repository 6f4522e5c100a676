/*
 * Models one shot fired by a building, and moves, resolves and draws it each frame. The owner
 * calls Update every tick and drops the shot once Update returns true, then calls Draw. Update
 * picks a mode from flags set after construction: a short-lived drawn segment, a homing shot
 * locked to a seeker, building, caster or hero, a parabolic arc, an instant beam raycast against
 * walls and enemies, or a straight bullet that may bounce once. Enemy hits go through ApplyHit and
 * locked-target hits through the static DamageTarget, and the building in Tint is the damage
 * source, colour key and sound key for both. Draw either hands a Body to ParticleRenderer when the
 * external projector is on, or draws sprites itself while Position briefly holds screen
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2;

internal class Projectile
{
    /// <summary>
    /// World-space centre of the shot. The hit rectangles in Update are built around it, and Draw
    /// swaps it to screen coordinates for the length of one draw and then restores it.
    /// </summary>
    public Vector2 Position;
    /// <summary>
    /// Bullets advance Speed × seconds along this vector, and RaycastRectangle measures distances
    /// along it. Both are true distances only while it has unit length.
    /// </summary>
    public Vector2 Direction;
    public float Speed;
    /// <summary>
    /// Bullets end once DistanceTravelled exceeds Range. Beams use Range as the ray length.
    /// </summary>
    public float Range;
    public float DistanceTravelled;
    public long Damage;

    /// <summary>
    /// Its width and height size the hit rectangle of bullets and arcs, and its width sets the
    /// stretch of a non-lightning beam sprite.
    /// </summary>
    Texture2D projectileTexture;
    /// <summary>
    /// Only one bounce is allowed. A wall contact after the first bounce makes Update return true.
    /// </summary>
    bool hasBounced;
    /// <summary>
    /// Makes TriggerChainShards run at most once per projectile, even when one shot damages several
    /// enemies.
    /// </summary>
    bool chainTriggered;
    /// <summary>
    /// Used only in the TrackingStart pass-through mode. HashSet.Add returns false for an Id
    /// already present, so each enemy takes one hit from this projectile.
    /// </summary>
    readonly HashSet<int> hitEnemyIds = new HashSet<int>();

    /// <summary>
    /// Visual height above the ground. It is subtracted from screen Y in Draw and fed to
    /// ApplyHeightOffset. For non-beam untargeted shots it decays at 200 units per second.
    /// </summary>
    public float HeightOffset;

    /// <summary>
    /// When set, Update only runs down segmentTimer and Draw renders the line from SegmentStart to
    /// SegmentEnd, raised by StartOffsetY and EndOffsetY. Segments never hit anything.
    /// </summary>
    internal bool IsSegment;
    internal Vector2 SegmentStart;
    internal Vector2 SegmentEnd;
    internal float StartOffsetY;
    internal float EndOffsetY;
    internal bool UseBeamEffect;
    /// <summary>
    /// Selects the particle set HitTarget spawns on a locked-target hit. Values 1 to 5 have
    /// effects; any other value spawns only the impact sound.
    /// </summary>
    internal byte ImpactKind;

    /// <summary>
    /// After the damage in ApplyHit, an enemy that is still alive gets ApplyShock with SlowDuration
    /// and SlowFactor.
    /// </summary>
    public bool ApplySlow;
    public float SlowFactor;
    public float SlowDuration = 4f;

    /// <summary>
    /// Beams with this set draw with DrawLightning and report Shape.LightningBeam. Their hits in
    /// the lightning branch also spawn SpawnShockedStatic.
    /// </summary>
    internal bool IsLightning;
    /// <summary>
    /// Without this flag, the beam branch of Update overwrites BeamColor on every call.
    /// </summary>
    internal bool UseCustomColor;
    internal Color BeamColor = Color.LightYellow;

    /// <summary>
    /// The arc's ground point moves from ArcStart to ArcEnd over ArcDuration seconds. Lift is 4 ×
    /// ArcHeight × (t − t²), which is 0 at both ends and exactly ArcHeight at t = 0.5. With the
    /// defaults it peaks at 350.
    /// </summary>
    public bool IsArc;
    public Vector2 ArcStart;
    public Vector2 ArcEnd;
    public float ArcDuration = 1f;
    public float ArcTime;
    public float ArcHeight = 350f;

    /// <summary>
    /// Used by BuildInfo to turn heights into Body heights. For example, a beam with HeightOffset
    /// 40 starts at 210 + 40 × 1.25 = 260.
    /// </summary>
    internal const float HeightScale = 1.25f;
    internal const float BaseOffset = 210f;
    private const int TrailLength = 10;

    /// <summary>
    /// UpdateTargeted removes the shot after 6 seconds of flight, whether or not it reached its
    /// target.
    /// </summary>
    float lifetimeRemaining = 6f;
    /// <summary>
    /// −1 means no height has been captured yet. The first targeted arc update stores HeightOffset
    /// here, and UpdateUntargeted clamps with Max(0, …) so the marker counts as 0.
    /// </summary>
    float arcStartHeight = -1f;
    /// <summary>
    /// Lifetime of a segment in seconds. The same value divides it to give the fade alpha (0.25
    /// left gives 0.5).
    /// </summary>
    float segmentTimer = 0.5f;

    /// <summary>
    /// Computed on the first beam update and left unchanged once beamFired is set. After that,
    /// beamFadeTimer counts down the 0.5 second fade.
    /// </summary>
    Vector2 beamStart;
    Vector2 beamEnd;
    bool beamFired;
    float beamFadeTimer = 0.5f;
    /// <summary>
    /// Flipped on every call that sees Tint.IsInvulnerable, so the colour alternates between
    /// AccentColor and the base colour from one call to the next.
    /// </summary>
    bool alternateColor;

    /// <summary>
    /// Screen-space points for the healer orb's trail, at most TrailLength of them, oldest first.
    /// </summary>
    readonly List<Vector2> trailPoints = new List<Vector2>();

    /// <summary>
    /// Colours for DrawHealerOrb and SpawnHealerBurst. HealerGlow has the same value
    /// ColorForBuilding returns for the StringTable.fb() kind.
    /// </summary>
    private static readonly Color HealerLight = new Color(255, 214, 120);
    private static readonly Color HealerGlow = new Color(255, 150, 60);
    private static readonly Color HealerEmber = new Color(255, 92, 40);

    internal static readonly List<Projectile> ActiveProjectiles = new List<Projectile>();

    /// <summary>
    /// Several properties act differently than their names suggest. Target turns on area damage
    /// within a TurnRate radius, and TurnRate is that radius. TrackingEnd is the element passed to
    /// TakeHit. RetargetOnLoss scales the sprite and trail, and SeekRange tints them. TrackingStart
    /// makes the shot pass through enemies. MaxSpeed lets it ignore walls, and MinSpeed blocks
    /// chain shards. Piercing suppresses all damage, HitInterval is passed on as the critical flag,
    /// and Tint is the firing building.
    /// </summary>
    public bool Target { get; set; }
    public float TurnRate { get; set; } = 50f;
    public ElementType TrackingEnd { get; set; }
    public float RetargetOnLoss { get; set; } = 1f;
    public Color SeekRange { get; set; } = Color.White;
    public bool TrackingStart { get; set; }
    public bool Acceleration { get; set; }
    public bool MaxSpeed { get; set; }
    public bool MinSpeed { get; set; }
    public bool Piercing { get; set; }
    public bool HitInterval { get; set; }
    public Building Tint { get; set; }
    public Building TargetBuilding { get; set; }
    public Seeker TargetSeeker { get; set; }
    public Caster TargetCaster { get; set; }
    public global::Core.Hero TargetHero { get; set; }
    public bool IsBeam { get; set; }
    public bool BeamIgnoresWalls { get; set; }

    /// <summary>
    /// Read on every check. While true, beams skip the wall raycast and bullets pass through walls.
    /// </summary>
    internal static bool IsPlayfieldLocked => GameSession.GetInstance().IsSelectionLocked;

    /// <summary>
    /// Shots whose source kind matches the StringTable.fb() entry draw with DrawHealerOrb and spawn
    /// SpawnHealerBurst when a bullet hit ends them.
    /// </summary>
    internal bool IsHealer => Tint != null && Tint.Kind == StringTable.fb();

    // Setters and helpers by the names other classes call them. SetPiercing is the flag kept
    // in Target, SetCritical the one in HitInterval, SetBlocking the one in BeamIgnoresWalls.
    internal void SetElement(ElementType element) => TrackingEnd = element;

    internal void A(ElementType element) => TrackingEnd = element;

    internal void SetCritical(bool critical) => HitInterval = critical;

    internal void D(bool critical) => HitInterval = critical;

    internal void SetPiercing(bool piercing) => Target = piercing;

    internal void A(bool piercing) => Target = piercing;

    internal void SetBlocking(bool blocking) => BeamIgnoresWalls = blocking;

    internal void E(bool blocking) => BeamIgnoresWalls = blocking;

    /// <summary>
    /// B, c and d set Acceleration, Piercing and IsBeam. Setting Piercing makes ApplyHit and
    /// HitTarget deal no damage.
    /// </summary>
    internal void B(bool value) => Acceleration = value;

    internal void c(bool value) => Piercing = value;

    internal void d(bool beam) => IsBeam = beam;

    /// <summary>
    /// SetPrecise switches on pass-through hits, SetActive lets bullets ignore walls, and
    /// SetVisible stops this shot from spawning chain shards.
    /// </summary>
    internal void SetPrecise(bool pierce) => TrackingStart = pierce;

    internal void SetActive(bool passWalls) => MaxSpeed = passWalls;

    internal void SetVisible(bool shard) => MinSpeed = shard;

    internal void SetTarget(Building building) => TargetBuilding = building;

    internal void SetTint(Color color) => SeekRange = color;

    internal void A(Color color) => SeekRange = color;

    /// <summary>
    /// Duration sets the area radius used by Target hits, arcs and the healer burst. GrowthRate
    /// sets the draw scale.
    /// </summary>
    internal void Duration(float value) => TurnRate = value;

    internal void GrowthRate(float value) => RetargetOnLoss = value;

    /// <summary>
    /// The tower becomes Tint, and the launch sound plays at once. That sound needs Tint and
    /// Position, so they are assigned before ApplyElementSound runs. Direction is stored as given,
    /// without normalising.
    /// </summary>
    public Projectile(Vector2 position, Vector2 direction, float speed, float range, long damage, Texture2D texture, Building tower = null)
    {
        Position = position;
        Direction = direction;
        Speed = speed;
        Range = range;
        Damage = damage;
        projectileTexture = texture;
        DistanceTravelled = 0f;
        Tint = tower;
        ApplyElementSound();
    }

    /// <summary>
    /// Returns true when the shot is finished and should be removed. Segments are checked first,
    /// then locked targets, then arcs, beams and bullets in that order. The bullet branch removes
    /// dead enemies from the caller's list.
    /// </summary>
    public virtual bool Update(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> walls)
    {
        if (IsSegment)
        {
            segmentTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            return segmentTimer <= 0f;
        }

        if (TargetBuilding != null || TargetSeeker != null || TargetCaster != null || TargetHero != null)
        {
            return UpdateTargeted(gameTime);
        }

        // Beams keep their height, because it raises the beam's start. A bullet at height 100
        // reaches the ground after 0.5 seconds.
        if (!IsBeam && HeightOffset > 0f)
        {
            HeightOffset = Math.Max(0f, HeightOffset - 200f * (float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        if (IsArc)
        {
            ArcTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // With ArcDuration 1 and ArcTime 0.25, t is 0.25 and lift is 4 × 350 × 0.1875 = 262.5,
            // which is subtracted from the ground point's Y.
            float t = Math.Clamp(ArcTime / ArcDuration, 0f, 1f);
            Vector2 ground = Vector2.Lerp(ArcStart, ArcEnd, t);
            float lift = 4f * ArcHeight * (t - t * t);
            Position = new Vector2(ground.X, ground.Y - lift);

            // The rectangle is centred on Position, using the texture's size.
            Rectangle arcBounds = new Rectangle((int)(Position.X - projectileTexture.Width / 2f), (int)(Position.Y - projectileTexture.Height / 2f),
                projectileTexture.Width, projectileTexture.Height);

            SpawnElementParticles();

            foreach (Enemy enemy in enemies)
            {
                // The first overlapping enemy sets off an area hit. Every hittable enemy within
                // TurnRate of Position is damaged, including the overlapping one only if its own
                // Position lies inside that radius.
                if (CanHit(enemy) && arcBounds.Intersects(enemy.GetBounds()))
                {
                    foreach (Enemy other in enemies)
                    {
                        if (CanHit(other) && Vector2.Distance(other.Position, Position) <= TurnRate)
                        {
                            ApplyHit(other, Tint);
                        }
                    }

                    GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, 300f, ColorForBuilding(Tint.Kind), 2.5f);
                    PlayImpactSound();
                    return true;
                }
            }

            // An arc that lands without touching an enemy ends without dealing damage.
            return t >= 1f;
        }

        if (IsBeam)
        {
            // The base colour is the primary element's colour. When the tower has no element, it
            // falls back to the colour for the tower kind.
            Color baseColor = Tint.PrimaryElement() != ElementType.None ? ElementSpread.ElementColor(Tint.PrimaryElement()) : ColorForBuilding(Tint.Kind);
            Color altColor = Tint.AccentColor;
            Color beamColor;

            if (UseCustomColor)
            {
                beamColor = BeamColor;
            }
            else if (Tint.IsInvulnerable)
            {
                alternateColor = !alternateColor;
                beamColor = alternateColor ? altColor : baseColor;
                BeamColor = beamColor;
            }
            else
            {
                beamColor = baseColor;
                BeamColor = baseColor;
            }

            // The beam resolves its hit only on the first update. Later updates only run down the
            // fade, and the beam is removed after 0.5 seconds.
            if (beamFired)
            {
                beamFadeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                return beamFadeTimer <= 0f;
            }

            // Beams start at the tower's centre, not at Position. The end is first set to full
            // Range and then shortened by whatever the ray hits.
            beamStart = Tint.GetCenter();
            beamEnd = beamStart + Direction * Range;

            float wallDistance = float.MaxValue;

            // Each non-empty wall is raycast with 2 units of padding, and the nearest entry
            // distance is kept. A miss reports float.MaxValue, so it never wins.
            if (!BeamIgnoresWalls && !IsPlayfieldLocked)
            {
                foreach (Rectangle wall in walls.Values)
                {
                    if (wall.Width > 0 && wall.Height > 0)
                    {
                        float distance = RaycastRectangle(beamStart, Direction, wall, 2f, Range);
                        if (distance < wallDistance)
                        {
                            wallDistance = distance;
                        }
                    }
                }
            }

            Enemy hitEnemy = null;
            float enemyDistance = float.MaxValue;

            // The hit enemy is the one whose padded bounds the ray enters first, within Range.
            foreach (Enemy enemy in enemies)
            {
                if (CanHit(enemy))
                {
                    float distance = RaycastRectangle(beamStart, Direction, enemy.GetBounds(), 2f, Range);
                    if (distance < enemyDistance)
                    {
                        enemyDistance = distance;
                        hitEnemy = enemy;
                    }
                }
            }

            // On a tie the wall wins and blocks the beam. For example, a wall at 120 and an enemy
            // at 180 end the beam at 120 with no damage, and it still fades normally because false
            // is returned.
            if (wallDistance <= enemyDistance && wallDistance <= Range)
            {
                beamEnd = beamStart + Direction * wallDistance;
                beamFired = true;
                return false;
            }

            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

            if (hitEnemy != null)
            {
                // Area damage is centred where the ray enters the enemy's box, but the drawn beam
                // ends at the enemy's centre.
                Vector2 impactPoint = beamStart + Direction * enemyDistance;
                beamEnd = hitEnemy.Position;
                beamFired = true;

                // With Target set, every hittable enemy within TurnRate of the impact point is
                // hit. Otherwise only the first enemy along the ray is hit.
                if (Target)
                {
                    foreach (Enemy enemy in enemies)
                    {
                        if (CanHit(enemy) && Vector2.Distance(enemy.Position, impactPoint) <= TurnRate)
                        {
                            ApplyHit(enemy, Tint);
                        }
                    }
                }
                else
                {
                    ApplyHit(hitEnemy, Tint);
                }

                // Floating damage text is shown only for towers without an element.
                if (Tint.PrimaryElement() == ElementType.None)
                {
                    Vector2 textPosition = hitEnemy.Position + new Vector2(0f, -30f);
                    FloatingTextManager.Show(StringTable.aEv(), '\0', Damage, textPosition, Color.MonoGameOrange, true, false, null, false, false, 1f, false);
                }

                PlayImpactSound();

                // The lightning element, or the StringTable.jj() kind, gets white sparks. Every
                // other source gets a burning splash plus either healing-bolt particles or a
                // tether and explosion.
                if (Tint.PrimaryElement() == ElementType.Lightning || Tint.Kind == StringTable.jj())
                {
                    particles.SpawnExplosionParticles(beamEnd, 12, Color.White, 0.8f);
                    if (IsLightning)
                    {
                        particles.SpawnShockedStatic(beamEnd);
                    }
                }
                else
                {
                    particles.SpawnAOEBurningEffect(beamEnd, 120f, beamColor, 1.5f);
                    if (Tint.Kind == StringTable.hP())
                    {
                        particles.SpawnHealingBoltParticles(beamStart, beamEnd, 100, Color.AliceBlue);
                    }
                    else
                    {
                        particles.SpawnTetherParticles(beamStart, beamEnd, beamColor, 1.2f, 4f);
                        particles.SpawnExplosionParticles(beamEnd, 16, Color.White, 0.8f);
                    }
                }

                return false;
            }

            // Reached when nothing blocked the ray within Range. The beam is drawn at full length,
            // and the ground effects are skipped for the same lightning group as above.
            if (!beamFired)
            {
                beamFired = true;
                beamEnd = beamStart + Direction * Range;
                if (Tint.PrimaryElement() != ElementType.Lightning && Tint.Kind != StringTable.jj())
                {
                    particles.SpawnAOEBurningEffect(beamEnd, 120f, beamColor, 1.5f);
                    particles.SpawnTetherParticles(beamStart, beamEnd, beamColor, 1.2f, 4f);
                }
            }

            beamFired = true;
            return false;
        }

        // Straight bullets: move, then test walls, then test enemies against the rectangle at the
        // new position.
        if (!IsArc)
        {
            float stepDistance = Speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
            Position += Direction * stepDistance;
            DistanceTravelled += stepDistance;

            Rectangle bounds = new Rectangle((int)(Position.X - projectileTexture.Width / 2f), (int)(Position.Y - projectileTexture.Height / 2f),
                projectileTexture.Width, projectileTexture.Height);

            // Only the first non-empty wall that overlaps is handled in a frame, because every
            // branch that reaches a wall either breaks out of the loop or returns.
            foreach (Rectangle wall in walls.Values)
            {
                if (wall.Width > 0 && wall.Height > 0 && bounds.Intersects(wall) && !IsArc)
                {
                    if (MaxSpeed)
                        break;

                    if (IsPlayfieldLocked)
                        break;

                    if (hasBounced)
                        return true;

                    Bounce(wall);
                    hasBounced = true;
                    break;
                }
            }

            // The loop runs backwards so that RemoveAt does not skip the element that shifts into
            // slot i.
            for (int i = enemies.Count - 1; i >= 0; i--)
            {
                if (!enemies[i].IsAlive())
                {
                    enemies.RemoveAt(i);
                }
                else if (CanHit(enemies[i]) && bounds.Intersects(enemies[i].GetBounds()))
                {
                    // Pass-through mode damages each enemy once and keeps flying, so the shot ends
                    // only by range or by a wall.
                    if (TrackingStart)
                    {
                        if (hitEnemyIds.Add(enemies[i].Id))
                        {
                            ApplyHit(enemies[i], Tint);
                            PlayImpactSound();
                        }
                    }
                    else
                    {
                        // Target mode damages every hittable enemy within TurnRate of the bullet.
                        // Either way, a normal hit ends the bullet.
                        if (Target)
                        {
                            foreach (Enemy other in enemies)
                            {
                                if (CanHit(other) && Vector2.Distance(other.Position, Position) <= TurnRate)
                                {
                                    ApplyHit(other, Tint);
                                }
                            }
                        }
                        else
                        {
                            ApplyHit(enemies[i], Tint);
                        }

                        if (IsHealer)
                        {
                            SpawnHealerBurst();
                        }

                        PlayImpactSound();
                        return true;
                    }
                }
            }
        }

        // Reached when no hit ended the shot this frame. It then ends only after travelling past
        // Range.
        SpawnElementParticles();
        return DistanceTravelled > Range;
    }

    /// <summary>
    /// Follows the first live target in the order seeker, building, caster, hero. When none is
    /// alive, the shot carries on as an untargeted shot. The 6 second lifetime is checked before
    /// anything else.
    /// </summary>
    private bool UpdateTargeted(GameTime gameTime)
    {
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        lifetimeRemaining -= elapsed;
        if (lifetimeRemaining <= 0f)
            return true;

        Vector2 targetPosition;
        float targetHeight;

        if (TargetSeeker != null && TargetSeeker.IsAlive)
        {
            targetPosition = TargetSeeker.Position;
            targetHeight = TargetSeeker.VisualTop;
        }
        else if (TargetBuilding != null && TargetBuilding.HasHealth())
        {
            targetPosition = TargetBuilding.Position;
            targetHeight = 0f;
        }
        else if (TargetCaster != null && !TargetCaster.IsDead2())
        {
            targetPosition = TargetCaster.Position;
            targetHeight = 0f;
        }
        else if (TargetHero != null && !TargetHero.IsDead)
        {
            targetPosition = TargetHero.Position;
            targetHeight = 0f;
        }
        else
        {
            return UpdateUntargeted(elapsed);
        }

        if (IsArc)
        {
            // HeightOffset is captured once, when the arc starts, so the height blend always runs
            // from the launch height to the target's height.
            if (arcStartHeight < 0f)
            {
                arcStartHeight = HeightOffset;
            }

            ArcTime += elapsed;
            float t = Math.Clamp(ArcTime / ArcDuration, 0f, 1f);
            // ArcEnd follows a moving target every frame, so the landing point is wherever the
            // target is at t = 1.
            ArcEnd = targetPosition;
            Position = Vector2.Lerp(ArcStart, ArcEnd, t);
            float lift = 4f * ArcHeight * (t - t * t);
            HeightOffset = MathHelper.Lerp(arcStartHeight, targetHeight, t) + lift;
            SpawnElementParticles();

            if (t >= 1f)
            {
                HitTarget(targetPosition);
                return true;
            }

            return false;
        }

        Vector2 toTarget = targetPosition - Position;
        float distance = toTarget.Length();
        float stepDistance = Speed * elapsed;

        // For example, Speed 600 at 1/60 s gives a step of 10, so the hit radius is 45. A step
        // longer than the remaining distance also counts as a hit, so a fast shot cannot
        // overshoot.
        if (distance <= Math.Max(45f, stepDistance))
        {
            HitTarget(targetPosition);
            return true;
        }

        // The direction is re-aimed straight at the target every frame, so homing is instant and
        // has no turn limit.
        Direction = toTarget / distance;
        Position += Direction * stepDistance;
        DistanceTravelled += stepDistance;
        // Height eases toward the target's height in proportion to the step. At height 100 with
        // target 0, a step of 10 and a distance of 200, it drops by 5 to 95.
        HeightOffset += (targetHeight - HeightOffset) * Math.Min(1f, stepDistance / distance);
        SpawnElementParticles();
        return false;
    }

    /// <summary>
    /// An arc lands at its last ArcEnd and ends there without damage. Other shots keep their last
    /// Direction and end past Range, and the lifetime check in UpdateTargeted still applies to
    /// both.
    /// </summary>
    private bool UpdateUntargeted(float elapsed)
    {
        if (IsArc)
        {
            ArcTime += elapsed;
            float t = Math.Clamp(ArcTime / ArcDuration, 0f, 1f);
            Position = Vector2.Lerp(ArcStart, ArcEnd, t);
            float lift = 4f * ArcHeight * (t - t * t);
            HeightOffset = MathHelper.Lerp(Math.Max(0f, arcStartHeight), 0f, t) + lift;
            SpawnElementParticles();
            return t >= 1f;
        }

        float stepDistance = Speed * elapsed;
        Position += Direction * stepDistance;
        DistanceTravelled += stepDistance;

        if (HeightOffset > 0f)
        {
            HeightOffset = Math.Max(0f, HeightOffset - 200f * elapsed);
        }

        SpawnElementParticles();
        return DistanceTravelled > Range;
    }

    private void HitTarget(Vector2 targetPosition)
    {
        // Only seekers have a visual height. The other target types are hit at ground level.
        float height = TargetSeeker?.VisualTop ?? 0f;

        if (!Piercing)
        {
            DamageTarget(Tint, TargetBuilding, TargetSeeker, Damage, HitInterval, targetPosition, height, TargetCaster, TargetHero);
        }

        // Effects are placed at the target's raised screen point, even when Piercing suppressed
        // the damage.
        Vector2 impact = ApplyHeightOffset(targetPosition, height);
        ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

        switch (ImpactKind)
        {
            case 1:
                particles.SpawnExplosionParticles(impact, 18, Color.Violet, 1f);
                particles.SpawnUpwardParticles(impact, 10, Color.HotPink, 1.2f, 1f);
                break;
            case 2:
                particles.SpawnExplosionParticles(impact, 26, Color.White, 1.2f);
                particles.SpawnExplosionParticles(impact, 16, Color.MediumPurple, 0.9f);
                break;
            case 3:
                particles.SpawnParticles(impact, 12, Color.LightPink, 1.2f);
                particles.SpawnExplosionParticles(impact, 8, Color.DeepPink, 0.6f);
                break;
            case 4:
                particles.SpawnExplosionParticles(impact, 30, Color.OrangeRed, 1.3f);
                particles.SpawnExplosionParticles(impact, 14, Color.Yellow, 0.9f);
                particles.SpawnUpwardParticles(impact, 12, Color.Orange, 1.5f, 1f);
                break;
            case 5:
                particles.SpawnExplosionParticles(impact, 34, Color.White, 1.4f);
                particles.SpawnExplosionParticles(impact, 16, Color.LightYellow, 1f);
                break;
        }

        PlayImpactSound();
    }

    /// <summary>
    /// Only the first non-null target is damaged, in the order caster, hero, seeker, building. The
    /// attacker's TotalDamage grows by the full damage value, not by what the target actually lost.
    /// </summary>
    internal static void DamageTarget(Building attacker, Building building, Seeker seeker, long damage, bool special, Vector2 position, float height, Caster caster = null, global::Core.Hero hero = null)
    {
        Color color;

        if (caster != null)
        {
            caster.TakeDamage(damage, null, attacker);
            if (attacker != null)
            {
                attacker.TotalDamage += damage;
            }
        }
        else if (hero != null)
        {
            hero.TakeDamage(damage);
            if (attacker != null)
            {
                attacker.TotalDamage += damage;
            }
        }
        else if (seeker != null)
        {
            seeker.TakeHit(damage, attacker, special);
            if (attacker != null)
            {
                attacker.TotalDamage += damage;
            }
        }
        else if (building != null)
        {
            building.TakeDamage(damage, null);
            if (attacker != null)
            {
                attacker.TotalDamage += damage;
            }

            // A source building with a Link makes the damaged building schedule a burst toward the
            // linked building's position.
            if (attacker?.Link != null)
            {
                building.ScheduleBurstTo(attacker.Link.Position);
            }

            // When a building is left with no health, every active enemy's path is cleared.
            if (!building.HasHealth())
            {
                if (GameSession.GetInstance()?.ActiveLevel != null)
                {
                    foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.ActiveEnemies)
                    {
                        enemy.ClearPath();
                    }
                }
            }
        }

        // The explosion uses the attacker's element colour, else its kind colour, and white when
        // there is no attacker.
        color = attacker != null && attacker.PrimaryElement() != ElementType.None
            ? ElementSpread.ElementColor(attacker.PrimaryElement())
            : attacker != null ? ColorForBuilding(attacker.Kind) : Color.White;

        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(ApplyHeightOffset(position, height), 12, color, 0.6f);
    }

    /// <summary>
    /// Emits a small puff at the shot's raised position on each call, which is once per Update in
    /// most modes. It returns early when the external projector draws the shots or when there is no
    /// source building. Each group of kinds returns after its own effect.
    /// </summary>
    public void SpawnElementParticles()
    {
        if (IsoGrid.ExternalProjectorEnabled)
            return;

        if (Tint == null)
            return;

        Color baseColor = ColorForBuilding(Tint.Kind);
        Color altColor = Tint.AccentColor;
        Color color = baseColor;

        if (Tint.IsInvulnerable)
        {
            alternateColor = !alternateColor;
            color = alternateColor ? altColor : baseColor;
        }

        Vector2 drawPosition = ApplyHeightOffset(Position, HeightOffset);
        string name = Tint.Kind;

        if (name == StringTable.jJ() || name == StringTable.jD() || name == StringTable.ja()
            || name == StringTable.jF() || name == StringTable.je() || name == StringTable.El()
            || name == StringTable.jb() || name == StringTable.jf() || name == StringTable.jk())
        {
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(drawPosition, 2, color, 0.3f);
            return;
        }

        if (name == StringTable.jd())
        {
            GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(drawPosition, 3, color, 0.3f);
            return;
        }

        if (name == StringTable.JZ() || name == StringTable.jB())
        {
            GameSession.GetInstance().GetParticleSystem().SpawnParticles(drawPosition, 1, color, 0.9f);
            return;
        }

        if (name == StringTable.jh())
        {
            GameSession.GetInstance().GetParticleSystem().SpawnParticles(drawPosition, 1, Color.Orange, 0.5f);
            return;
        }

        if (name == StringTable.jK())
        {
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(drawPosition, 3, Color.White, 0.5f);
            return;
        }

        // Kinds not matched above leave a trail only on locked-target shots.
        if (TargetBuilding != null || TargetSeeker != null)
        {
            Color trailColor = color;
            // A white trail is replaced by the tower's primary element colour when the tower has
            // one.
            if (trailColor == Color.White && Tint.PrimaryElement() != ElementType.None)
            {
                trailColor = ElementSpread.ElementColor(Tint.PrimaryElement());
            }

            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(drawPosition, 2, trailColor, 0.35f);
        }
    }

    /// <summary>
    /// Draws nothing unless the segment's start lies on a Floor tile, so that is checked before any
    /// alpha or colour work.
    /// </summary>
    private void DrawSegment(SpriteBatch spriteBatch)
    {
        TileMap map = GameSession.GetInstance().Grid;
        int tileSize = map.GetTileSize();
        Point tile = new Point((int)(SegmentStart.X / tileSize), (int)(SegmentStart.Y / tileSize));

        if (tile.X < 0 || tile.Y < 0 || tile.X >= map.Tiles.GetLength(0) || tile.Y >= map.Tiles.GetLength(1)
            || map.Tiles[tile.X, tile.Y] != TileKind.Floor)
            return;

        float alpha = Math.Clamp(segmentTimer / 0.5f, 0f, 1f);
        if (alpha <= 0f)
            return;

        // The offsets are subtracted after the isometric conversion, so they are screen-space
        // heights.
        Vector2 start = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(SegmentStart.X, SegmentStart.Y) : SegmentStart;
        Vector2 end = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(SegmentEnd.X, SegmentEnd.Y) : SegmentEnd;
        start.Y -= StartOffsetY;
        end.Y -= EndOffsetY;

        if (UseBeamEffect)
        {
            DrawLightning(spriteBatch, start, end, BeamColor, alpha);
            return;
        }

        Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
        if (pixel == null)
            return;

        Vector2 delta = end - start;
        float length = delta.Length();
        if (length < 0.0001f)
            return;

        float angle = (float)Math.Atan2(delta.Y, delta.X);
        Vector2 origin = new Vector2(0f, 0.5f);

        // Three stacked lines, 14, 6 and 2 units thick, with fading alpha give a soft glow around
        // a white core. The origin (0, 0.5) centres each line's thickness on the path.
        spriteBatch.Draw(pixel, start, null, BeamColor * (0.25f * alpha), angle, origin, new Vector2(length, 14f), SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, start, null, BeamColor * (0.6f * alpha), angle, origin, new Vector2(length, 6f), SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, start, null, Color.White * alpha, angle, origin, new Vector2(length, 2f), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Zero or negative heights, and projector mode, return the position unchanged. In isometric
    /// mode both axes shift by height × 300 / 240, so a height of 100 moves the point up and left
    /// by 125. In flat mode only Y drops by the height.
    /// </summary>
    internal static Vector2 ApplyHeightOffset(Vector2 position, float height)
    {
        if (height <= 0f || IsoGrid.ExternalProjectorEnabled)
            return position;

        if (IsoGrid.IsometricEnabled)
        {
            float shift = height * 300f / 240f;
            return position - new Vector2(shift, shift);
        }

        return position - new Vector2(0f, height);
    }

    /// <summary>
    /// Plays the launch sound once, at construction. The kind picks the clip and volume, and the
    /// sound plays at Position relative to the camera with a 5000 unit range. Unmatched kinds stay
    /// silent.
    /// </summary>
    internal void ApplyElementSound()
    {
        if (Tint == null)
            return;

        Core.SoundBank sounds = GameSession.GetInstance().EffectHost;
        GameCamera camera = GameSession.GetInstance().Camera2;
        string name = Tint.Kind;

        if (name == StringTable.jB())
        {
            AudioManager.PlaySoundAt(sounds.Effect10(), 0.2f, Position, camera.Position, 5000f);
        }
        else if (name == StringTable.jh())
        {
            AudioManager.PlaySoundAt(sounds.Effect05(), 0.4f, Position, camera.Position, 5000f);
        }
        else if (name == StringTable.jK())
        {
            AudioManager.PlaySoundAt(sounds.Effect05(), 0.7f, Position, camera.Position, 5000f);
        }
        else if (name == StringTable.je() || name == StringTable.El() || name == StringTable.jF()
                 || name == StringTable.jD() || name == StringTable.jd() || name == StringTable.JZ()
                 || name == StringTable.jJ() || name == StringTable.hP() || name == StringTable.jf()
                 || name == StringTable.jk() || name == StringTable.jb())
        {
            AudioManager.PlaySoundAt(sounds.Effect05(), 0.5f, Position, camera.Position, 5000f);
        }
    }

    /// <summary>
    /// Maps the source kind to an impact clip and volume. Unmatched kinds, or no source at all,
    /// return without playing anything.
    /// </summary>
    public void PlayImpactSound()
    {
        if (Tint == null)
            return;

        Core.SoundBank sounds = GameSession.GetInstance().EffectHost;
        GameCamera camera = GameSession.GetInstance().Camera2;
        string name = Tint.Kind;

        SoundEffect effect;
        float volume;

        if (name == StringTable.Ek() || name == StringTable.EL() || name == StringTable.je()
            || name == StringTable.jD() || name == StringTable.jf() || name == StringTable.El()
            || name == StringTable.jF() || name == StringTable.jJ() || name == StringTable.jd())
        {
            effect = sounds.Effect04();
            volume = 0.9f;
        }
        else if (name == StringTable.jj())
        {
            effect = sounds.Effect12();
            volume = 0.9f;
        }
        else if (name == StringTable.eT() || name == StringTable.ER() || name == StringTable.ee()
                 || name == StringTable.fa() || name == StringTable.jk())
        {
            effect = sounds.Effect01();
            volume = 0.9f;
        }
        else if (name == StringTable.ja())
        {
            effect = sounds.Effect18();
            volume = 0.9f;
        }
        else if (name == StringTable.jG() || name == StringTable.jE())
        {
            effect = sounds.Effect02();
            volume = 0.9f;
        }
        else if (name == StringTable.Hu() || name == StringTable.HV())
        {
            effect = sounds.Effect06();
            volume = 0.9f;
        }
        else if (name == StringTable.jB())
        {
            effect = sounds.Effect06();
            volume = 0.8f;
        }
        else if (name == StringTable.jh() || name == StringTable.fB())
        {
            effect = sounds.Effect04();
            volume = 0.8f;
        }
        else if (name == StringTable.jb())
        {
            effect = sounds.Effect02();
            volume = 0.8f;
        }
        else if (name == StringTable.jc())
        {
            effect = sounds.Effect12();
            volume = 0.7f;
        }
        else if (name == StringTable.jK())
        {
            effect = sounds.Effect02();
            volume = 1f;
        }
        else
        {
            return;
        }

        AudioManager.PlaySoundAt(effect, volume, Position, camera.Position, 5000f);
    }

    /// <summary>
    /// Deals this shot's damage to one enemy and applies the side effects in order: the optional
    /// effect entry, chain shards, damage, slow, life steal and damage recording.
    /// </summary>
    public void ApplyHit(Enemy enemy, Building tower = null)
    {
        if (Piercing)
            return;

        // Enemies in a lane allied with the source's group take no hit at all.
        if (Tint != null && enemy != null && AutoBuilder.AreAllies(enemy.Lane, Tint.Group))
            return;

        if (Tint != null && Tint.Kind == StringTable.jk())
        {
            // The multiplier is 0.005 per level, so level 10 gives 0.05. Level 0 gives exactly 0
            // and is replaced by 1.005. The entry lasts 2.
            float multiplier = 0.005f * Tint.Level();
            if (multiplier == 0f)
            {
                multiplier = 1.005f;
            }

            enemy.Effects.Add((multiplier, 2f));
        }

        // Shards are spawned before the damage, so they spawn even when this hit kills the enemy.
        TriggerChainShards(enemy);

        long healthBefore = enemy.Health;
        enemy.TakeHit(Damage, TrackingEnd, tower, false, null, 1f, HitInterval, null, false);

        if (ApplySlow && enemy.IsAlive())
        {
            enemy.ApplyShock(SlowDuration, SlowFactor);
        }

        Building source = Tint ?? tower;
        // Damage dealt is the health actually lost, clamped at 0, and only when there is a source
        // building.
        long dealt = source != null ? Math.Max(0L, healthBefore - enemy.Health) : 0L;

        if (source != null && source.GetStatSpeed() > 0f)
        {
            // For example, 200 damage dealt with a stat of 0.1 heals the source for 20. Fractions
            // are dropped when converting to long, so a heal below 1 shows nothing.
            long healed = (long)(dealt * source.GetStatSpeed());
            if (healed > 0L)
            {
                source.Heal(healed);
                string title = $"{source.CurrentIndex}{StringTable.aEW()}";
                FloatingTextManager.Show(title, $"{StringTable.bm()}{healed}", source.GetCenter() + new Vector2(0f, -40f), Color.Cyan,
                    false, false, null, false, false, 1f, false, 0f);
            }
        }

        source?.RecordDamage(dealt);
    }

    /// <summary>
    /// Dead or null enemies are never hittable. Shots without a source hit everything else, and
    /// shots with one skip allied lanes.
    /// </summary>
    private bool CanHit(Enemy enemy)
    {
        if (enemy == null || !enemy.IsAlive())
            return false;

        if (Tint == null)
            return true;

        return !AutoBuilder.AreAllies(enemy.Lane, Tint.Group);
    }

    /// <summary>
    /// Slab test against the rectangle grown by padding on every side. It returns the entry
    /// distance along direction, or float.MaxValue on a miss or beyond maxDistance. For example,
    /// from (0,0) along (1,0), a box spanning X 100 to 150 and Y −10 to 10 with padding 2 gives X
    /// entry 98 and exit 152, Y passes, and the result is 98.
    /// </summary>
    private static float RaycastRectangle(Vector2 origin, Vector2 direction, Rectangle rectangle, float padding, float maxDistance)
    {
        float left = rectangle.Left - padding;
        float right = rectangle.Right + padding;
        float top = rectangle.Top - padding;
        float bottom = rectangle.Bottom + padding;

        float near = 0f;
        float far = maxDistance;

        // A ray parallel to this axis can only hit when the origin already lies within the padded
        // range on it.
        if (direction.X > -1e-06f && direction.X < 1e-06f)
        {
            if (origin.X < left || origin.X > right)
                return float.MaxValue;
        }
        else
        {
            float inverse = 1f / direction.X;
            float t1 = (left - origin.X) * inverse;
            float t2 = (right - origin.X) * inverse;
            if (t1 > t2)
            {
                float swap = t1;
                t1 = t2;
                t2 = swap;
            }

            if (t1 > near)
                near = t1;
            if (t2 < far)
                far = t2;
            // Once the latest entry is past the earliest exit, the intervals do not overlap and
            // the ray misses.
            if (near > far)
                return float.MaxValue;
        }

        if (direction.Y > -1e-06f && direction.Y < 1e-06f)
        {
            if (origin.Y < top || origin.Y > bottom)
                return float.MaxValue;
        }
        else
        {
            float inverse = 1f / direction.Y;
            float t1 = (top - origin.Y) * inverse;
            float t2 = (bottom - origin.Y) * inverse;
            if (t1 > t2)
            {
                float swap = t1;
                t1 = t2;
                t2 = swap;
            }

            if (t1 > near)
                near = t1;
            if (t2 < far)
                far = t2;
            if (near > far)
                return float.MaxValue;
        }

        // The result is 0 when the origin is inside the padded box, because near starts at 0 and
        // is only ever raised.
        return near;
    }

    /// <summary>
    /// Fires up to two ice shards at the enemies nearest to the one just hit. This happens once per
    /// projectile, only for towers with ice as either element and the skill checked below. Shards
    /// carry MinSpeed, so they never chain again.
    /// </summary>
    private void TriggerChainShards(Enemy enemy)
    {
        if (chainTriggered)
            return;

        if (MinSpeed)
            return;

        if (Tint == null || enemy == null)
            return;

        if (Tint.PrimaryElement() != ElementType.Ice && Tint.SecondaryElement() != ElementType.Ice)
            return;

        if (!SpellKeys.HasSkill(Tint, StringTable.aEw()))
            return;

        chainTriggered = true;

        EnemySpawner spawner = GameSession.GetInstance()?.ActiveLevel;
        if (spawner == null)
            return;

        // Candidates are alive enemies other than the one hit, outside the source's own lane, and
        // within 260 of the hit enemy. The two nearest are taken.
        List<Enemy> nearest = spawner.ActiveEnemies
            .Where(other => !ReferenceEquals(other, enemy) && other.IsAlive())
            .Where(other => Tint == null || !(other.Lane == Tint.Group))
            .Where(other => Vector2.Distance(other.Position, enemy.Position) <= 260f)
            .OrderBy(other => Vector2.Distance(other.Position, enemy.Position))
            .Take(2)
            .ToList();

        foreach (Enemy other in nearest)
        {
            // Shards are aimed from this projectile's position, not from the enemy that was hit.
            Vector2 toOther = other.Position - Position;
            if (toOther == Vector2.Zero)
                continue;

            toOther.Normalize();
            // Half damage, truncated, and never below 1. Damage 3 gives 1, and Damage 1 gives 0.5,
            // which truncates to 0 and is raised to 1.
            long shardDamage = Math.Max(1L, (long)(Damage * 0.5f));

            // Each shard flies at 950 for up to 420 with no area hit, ice element, no critical
            // flag and a light cyan tint at 0.8 scale. It is handed to the tower, which then owns
            // its updates.
            Projectile shard = new Projectile(Position, toOther, 950f, 420f, shardDamage, projectileTexture, Tint);
            shard.Target = false;
            shard.TurnRate = 0f;
            shard.TrackingEnd = ElementType.Ice;
            shard.HitInterval = false;
            shard.MinSpeed = true;
            shard.SeekRange = Color.LightCyan;
            shard.RetargetOnLoss = 0.8f;

            Tint.AddProjectile(shard);
        }
    }

    /// <summary>
    /// Reflects Direction off the wall face the centre lies outside of. With a wall spanning X 100
    /// to 200 and Y 0 to 100, a centre at (95, 50) is outside on X only, so X flips. A centre
    /// outside on both axes, or inside the wall, flips both axes.
    /// </summary>
    private void Bounce(Rectangle wall)
    {
        // Position is the centre, as the hit bounds in Update treat it.
        Vector2 center = Position;
        bool outsideX = center.X < wall.Left || center.X > wall.Right;
        bool outsideY = center.Y < wall.Top || center.Y > wall.Bottom;

        if (outsideX && !outsideY)
        {
            Direction.X *= -1f;
        }
        else if (outsideY && !outsideX)
        {
            Direction.Y *= -1f;
        }
        else
        {
            Direction.X *= -1f;
            Direction.Y *= -1f;
        }

        Direction.Normalize();
    }

    /// <summary>
    /// Colour for trails and Body tints. An element colour is lightened 35% toward white; otherwise
    /// a non-white tint is used, and failing that a warm default.
    /// </summary>
    private Color TrailColor()
    {
        if (TrackingEnd != ElementType.None)
            return Color.Lerp(ElementSpread.ElementColor(TrackingEnd), Color.White, 0.35f);

        if (SeekRange != Color.White)
            return SeekRange;

        return new Color(255, 215, 130);
    }

    /// <summary>
    /// Builds the Body that ParticleRenderer draws when the external projector is on. Count uses
    /// GetHashCode as a per-object key, and Age estimates flight time as distance over speed.
    /// Segments, beams and arcs each return their own shape; other shots pick a shape by kind.
    /// </summary>
    internal virtual Body BuildInfo()
    {
        Body body = new Body { Count = GetHashCode(), Age = DistanceTravelled / Math.Max(1f, Speed), Alpha = 1f };

        // Offset is 40% of a tile on both axes, with 300 used when no grid is available.
        float tileSize = GameSession.GetInstance()?.Grid?.GetTileSize() ?? 300;
        body.Offset = new Vector2(tileSize * 0.4f, tileSize * 0.4f);

        if (IsSegment)
        {
            body.Owner = Shape.Segment;
            body.Start = SegmentStart;
            body.End = SegmentEnd;
            body.StartHeight = BaseOffset + StartOffsetY * HeightScale;
            body.EndHeight = 60f + EndOffsetY * HeightScale;
            body.Glow = UseBeamEffect;
            body.Alpha = Math.Clamp(segmentTimer / 0.5f, 0f, 1f);
            body.Tint = TrailColor();
            body.Size = 9f;
            return body;
        }

        if (IsBeam)
        {
            body.Owner = IsLightning ? Shape.LightningBeam : Shape.Beam;
            body.Start = beamStart;
            body.End = beamEnd;
            body.StartHeight = BaseOffset + HeightOffset * HeightScale;
            body.EndHeight = 45f;
            body.Alpha = beamFired ? Math.Clamp(beamFadeTimer / 0.5f, 0f, 1f) : 1f;
            body.Tint = BeamColor;
            body.Size = Tint != null && Tint.Kind == StringTable.ja() ? 14f : 10f;
            return body;
        }

        // The offset fades out over the first 260 units of travel. With 300 tiles the offset is
        // 120, and at 130 travelled half of it, 60, remains.
        body.Position = Position + body.Offset * Math.Max(0f, 1f - DistanceTravelled / 260f);
        body.Direction = Direction;
        body.Tint = TrailColor();
        body.Size = 13f * Math.Max(1f, RetargetOnLoss);

        // Rotation is given a height value: it falls from 210 by 0.55 per unit travelled, never
        // below 45, plus the scaled HeightOffset. At 200 travelled it is 100 before the offset.
        float height = Math.Max(45f, BaseOffset - DistanceTravelled * 0.55f);
        body.Rotation = height + HeightOffset * HeightScale;

        if (IsArc)
        {
            float t = Math.Clamp(ArcTime / Math.Max(0.01f, ArcDuration), 0f, 1f);
            float lift = 4f * ArcHeight * (t - t * t);
            // Adding lift cancels the lift that the untargeted arc in Update subtracted from
            // Position. The lift goes into Rotation as height instead.
            body.Position = Position + new Vector2(0f, lift);
            body.Rotation = 40f + lift * HeightScale;

            Vector2 arcDirection = ArcEnd - ArcStart;
            if (arcDirection.LengthSquared() > 0.0001f)
            {
                arcDirection.Normalize();
            }

            body.Direction = arcDirection;
            body.Owner = Shape.Arc;
            body.Size = 11f;
            return body;
        }

        // Shots without a source use the StringTable.t() entry, which then goes through the same
        // kind matching.
        string name = Tint?.Kind ?? StringTable.t();
        Shape shape;

        if (name == StringTable.jD() || name == StringTable.jG() || name == StringTable.El() || name == StringTable.ja())
        {
            shape = Shape.Flame;
        }
        else if (name == StringTable.jF())
        {
            shape = Shape.Frost;
        }
        else if (name == StringTable.jJ())
        {
            shape = Shape.Vortex;
        }
        else if (name == StringTable.jf())
        {
            shape = Shape.Stone;
        }
        else if (name == StringTable.jd())
        {
            shape = Shape.Orb;
        }
        else if (name == StringTable.JZ() || name == StringTable.ed())
        {
            shape = Shape.Spark;
        }
        else if (name == StringTable.jB())
        {
            shape = Shape.Petal;
        }
        else if (name == StringTable.fb())
        {
            shape = Shape.Sun;
        }
        else
        {
            shape = Shape.Default;
        }

        body.Owner = shape;

        // Kinds without their own shape fall back to Flame for fire and Frost for ice.
        if (TrackingEnd == ElementType.Fire && body.Owner == Shape.Default)
        {
            body.Owner = Shape.Flame;
        }

        if (TrackingEnd == ElementType.Ice && body.Owner == Shape.Default)
        {
            body.Owner = Shape.Frost;
        }

        return body;
    }

    /// <summary>
    /// In projector mode only the Body is emitted. Otherwise segments draw themselves, and other
    /// shots are drawn only while their world position lies on a Floor tile.
    /// </summary>
    public virtual void Draw(SpriteBatch spriteBatch)
    {
        if (IsoGrid.ExternalProjectorEnabled)
        {
            Body body = BuildInfo();
            ParticleRenderer.Emit(in body);
            return;
        }

        if (IsSegment)
        {
            DrawSegment(spriteBatch);
            return;
        }

        TileMap map = GameSession.GetInstance().Grid;
        int tileSize = map.GetTileSize();
        Point tile = new Point((int)(Position.X / tileSize), (int)(Position.Y / tileSize));

        if (tile.X >= 0 && tile.Y >= 0 && tile.X < map.Tiles.GetLength(0) && tile.Y < map.Tiles.GetLength(1)
            && map.Tiles[tile.X, tile.Y] == TileKind.Floor)
        {
            // Position holds screen coordinates until the restore at the end of this block. Every
            // draw in between, and the trail point, uses the screen position.
            Vector2 worldPosition = Position;

            if (IsoGrid.IsometricEnabled)
            {
                Position = IsoGrid.WorldToScreen(worldPosition.X, worldPosition.Y);
            }

            if (HeightOffset != 0f)
            {
                Position.Y -= HeightOffset;
            }

            if (!IsBeam && !IsoGrid.ExternalProjectorEnabled)
            {
                TrailRenderer.AddPoint(this, Position, 12f * Math.Max(1f, RetargetOnLoss), TrailColor(), 0.26f);
            }

            if (IsBeam && beamFired && beamFadeTimer > 0f)
            {
                // beamFadeTimer starts at 0.5, so a plain beam is drawn at half alpha at most.
                // Lightning doubles the value and reaches full alpha.
                float alpha = beamFadeTimer;

                if (IsLightning)
                {
                    Vector2 start = beamStart;
                    Vector2 end = beamEnd;

                    if (IsoGrid.IsometricEnabled)
                    {
                        start = IsoGrid.WorldToScreen(beamStart.X, beamStart.Y);
                        end = IsoGrid.WorldToScreen(beamEnd.X, beamEnd.Y);
                    }

                    if (HeightOffset != 0f)
                    {
                        start.Y -= HeightOffset;
                    }

                    DrawLightning(spriteBatch, start, end, BeamColor, Math.Min(1f, alpha * 2f));
                }
                else
                {
                    Vector2 start = beamStart;
                    Vector2 end = beamEnd;

                    if (IsoGrid.IsometricEnabled)
                    {
                        start = IsoGrid.WorldToScreen(beamStart.X, beamStart.Y);
                        end = IsoGrid.WorldToScreen(beamEnd.X, beamEnd.Y);
                    }

                    if (HeightOffset != 0f)
                    {
                        start.Y -= HeightOffset;
                    }

                    Vector2 delta = end - start;
                    float length = delta.Length();
                    float angle = (float)Math.Atan2(delta.Y, delta.X);
                    // The texture is scaled along X to span the beam, with its vertical middle on
                    // the line.
                    Vector2 origin = new Vector2(0f, projectileTexture.Height / 2f);

                    spriteBatch.Draw(projectileTexture, start, null, BeamColor * alpha, angle, origin,
                        new Vector2(length / projectileTexture.Width, 1f), SpriteEffects.None, 0f);
                }
            }

            if (!IsBeam)
            {
                if (IsHealer)
                {
                    DrawHealerOrb(spriteBatch);
                }
                else if (RetargetOnLoss == 1f && SeekRange == Color.White)
                {
                    // Unscaled, untinted shots draw with Position as the texture's top-left
                    // corner.
                    spriteBatch.Draw(projectileTexture, Position, Color.White);
                }
                else
                {
                    // The scaled path draws at Position + origin around the centre, so the
                    // unscaled top-left still matches the fast path while scaling grows around the
                    // middle.
                    Vector2 origin = new Vector2(projectileTexture.Width / 2f, projectileTexture.Height / 2f);
                    spriteBatch.Draw(projectileTexture, Position + origin, null, SeekRange, 0f, origin, RetargetOnLoss, SpriteEffects.None, 0f);
                }
            }

            Position = worldPosition;
        }
    }

    /// <summary>
    /// Draws the healer shot as a spinning ember cross with a fading trail and three orbiting
    /// sparks, all from one texture. Spin grows with both distance and game time.
    /// </summary>
    private void DrawHealerOrb(SpriteBatch spriteBatch)
    {
        Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
        float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
        float spin = DistanceTravelled * 0.05f + time * 6f;
        Vector2 center = Position;
        Vector2 origin = new Vector2(0.5f, 0.5f);

        if (IsoGrid.IsometricEnabled)
        {
            // In isometric mode the orb is raised by 306, shrinking to 0 at 600 travelled. At 300
            // travelled it is raised by 153.
            float lift = 306f * Math.Max(0f, 1f - DistanceTravelled / 600f);
            center.Y -= lift;
        }

        // A new trail point is added only after the orb moves more than 14 units (196 is 14
        // squared). Past TrailLength points, the oldest is dropped.
        if (trailPoints.Count == 0 || Vector2.DistanceSquared(trailPoints[trailPoints.Count - 1], center) > 196f)
        {
            trailPoints.Add(center);
            if (trailPoints.Count > TrailLength)
            {
                trailPoints.RemoveAt(0);
            }
        }

        Vector2 previous = trailPoints[0];

        // The loop runs one step past the stored points so the last piece connects to the current
        // centre. Fade rises from the oldest piece to 1 at the newest.
        for (int i = 1; i <= trailPoints.Count; i++)
        {
            Vector2 current = i < trailPoints.Count ? trailPoints[i] : center;
            Vector2 delta = current - previous;
            float length = delta.Length();

            if (length > 0.5f)
            {
                float fade = (float)i / (float)trailPoints.Count;
                float angle = (float)Math.Atan2(delta.Y, delta.X);
                Vector2 lineOrigin = new Vector2(0f, 0.5f);

                spriteBatch.Draw(pixel, previous, null, HealerEmber * (0.15f + 0.45f * fade), angle, lineOrigin,
                    new Vector2(length, 3f + 8f * fade), SpriteEffects.None, 0f);
                spriteBatch.Draw(pixel, previous, null, HealerLight * (0.1f + 0.35f * fade), angle, lineOrigin,
                    new Vector2(length, 1.5f + 3.5f * fade), SpriteEffects.None, 0f);
                spriteBatch.Draw(pixel, current, null, HealerGlow * (0.25f + 0.45f * fade), spin + i * 0.9f, origin,
                    5f + 9f * fade, SpriteEffects.None, 0f);
            }

            previous = current;
        }

        // A soft halo, two crossed glow bars, two counter-rotating light bars and a white core,
        // drawn in that order so the core sits on top.
        spriteBatch.Draw(pixel, center, null, HealerGlow * 0.32f, spin * 0.5f, origin, 44f, SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, center, null, HealerGlow, spin, origin, new Vector2(36f, 6f), SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, center, null, HealerGlow, spin + MathHelper.PiOver2, origin, new Vector2(36f, 6f), SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, center, null, HealerLight, -spin * 1.4f, origin, new Vector2(21f, 4.5f), SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, center, null, HealerLight, -spin * 1.4f + MathHelper.PiOver2, origin, new Vector2(21f, 4.5f), SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, center, null, Color.White, spin, origin, 9f, SpriteEffects.None, 0f);

        // Three sparks 120° apart orbit on an ellipse 26 wide and 15.6 tall, turning 1.8 times
        // faster than the spin.
        for (int i = 0; i < 3; i++)
        {
            float angle = spin * 1.8f + i * MathHelper.TwoPi / 3f;
            Vector2 satellite = center + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle) * 0.6f) * 26f;
            spriteBatch.Draw(pixel, satellite, null, HealerLight * 0.9f, angle, origin, 4.5f, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// A nova pulse with TurnRate as its radius, plus 14 particles spread evenly around the circle.
    /// Their speeds cycle 260, 350, 440, their lifetimes 0.45, 0.57, 0.69, and their colours
    /// alternate glow and light.
    /// </summary>
    private void SpawnHealerBurst()
    {
        ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

        if (particles == null)
            return;

        particles.SpawnNovaPulse(Position, TurnRate, HealerGlow, 36, 420f, 18, 0.8f);

        for (int i = 0; i < 14; i++)
        {
            float angle = MathHelper.TwoPi * i / 14f;
            Vector2 velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (260f + i % 3 * 90f);

            particles.SpawnCustomParticle(Position, velocity, 0.45f + i % 3 * 0.12f, i % 2 == 0 ? HealerGlow : HealerLight, 4.5f, 1f, 0f);
        }
    }

    /// <summary>
    /// Maps a building kind to its effect colour. The first match wins, and unknown kinds get
    /// white. Several kinds share a colour.
    /// </summary>
    public static Color ColorForBuilding(string name)
    {
        if (name == StringTable.jk())
            return Color.LimeGreen;
        if (name == StringTable.jJ())
            return Color.Purple;
        if (name == StringTable.jD())
            return Color.OrangeRed;
        if (name == StringTable.jd())
            return Color.White;
        if (name == StringTable.ja())
            return Color.Yellow;
        if (name == StringTable.jF())
            return Color.LightSkyBlue;
        if (name == StringTable.je())
            return Color.DeepPink;
        if (name == StringTable.jj())
            return Color.Cyan;
        if (name == StringTable.Ek())
            return Color.LightCoral;
        if (name == StringTable.EL())
            return Color.LightCoral;
        if (name == StringTable.El())
            return Color.IndianRed;
        if (name == StringTable.ER())
            return Color.LightPink;
        if (name == StringTable.ee())
            return Color.Gold;
        if (name == StringTable.fa())
            return Color.LightGoldenrodYellow;
        if (name == StringTable.jB())
            return Color.LightPink;
        if (name == StringTable.jh())
            return Color.Orange;
        if (name == StringTable.fB())
            return Color.OrangeRed;
        if (name == StringTable.fb())
            return new Color(255, 150, 60);
        if (name == StringTable.jc())
            return new Color(140, 210, 255);
        if (name == StringTable.jb())
            return Color.GreenYellow;
        if (name == StringTable.JZ())
            return Color.Magenta;
        if (name == StringTable.jG())
            return Color.Red;
        if (name == StringTable.jf())
            return Color.RosyBrown;
        if (name == StringTable.jA())
            return Color.Gold;

        return Color.White;
    }

    /// <summary>
    /// Draws two wide translucent glow bands under a jagged core line. The core is re-randomised on
    /// every call, so it flickers from frame to frame.
    /// </summary>
    internal static void DrawLightning(SpriteBatch spriteBatch, Vector2 start, Vector2 end, Color color, float alpha)
    {
        Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
        if (pixel == null)
            return;

        Vector2 delta = end - start;
        float length = delta.Length();
        if (length < 0.0001f)
            return;

        float angle = (float)Math.Atan2(delta.Y, delta.X);

        spriteBatch.Draw(pixel, start, null, color * (0.18f * alpha), angle, new Vector2(0f, 0.5f), new Vector2(length, 18.9f), SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, start, null, color * (0.32f * alpha), angle, new Vector2(0f, 0.5f), new Vector2(length, 8.1f), SpriteEffects.None, 0f);

        Vector2 unit = delta / length;
        Vector2 normal = new Vector2(-unit.Y, unit.X);
        // For example, length 320 gives 20 pieces with a jitter of 13.5, the cap, while length 100
        // gives the minimum of 10 pieces with a jitter of 8.1.
        int segments = Math.Max(10, (int)(length / 16f));
        float jitter = Math.Min(13.5f, length * 0.081f);
        Color coreColor = Color.Lerp(color, Color.White, 0.35f);
        Vector2 previous = start;

        for (int i = 1; i <= segments; i++)
        {
            float t = (float)i / (float)segments;
            Vector2 point = Vector2.Lerp(start, end, t);

            // The sine envelope keeps offsets small near both ends, and the last point gets no
            // offset, so the line always meets end exactly.
            if (i < segments)
            {
                float envelope = (float)Math.Sin(t * Math.PI);
                float offset = ((float)Random.Shared.NextDouble() - 0.5f) * 2f * jitter * envelope;
                point += normal * offset;
            }

            DrawSegmentLine(spriteBatch, pixel, previous, point, 3.375f, coreColor * alpha);
            previous = point;
        }
    }

    /// <summary>
    /// Draws one straight line of the given thickness centred on the path. Lines shorter than
    /// 0.0001 are skipped.
    /// </summary>
    internal static void DrawSegmentLine(SpriteBatch spriteBatch, Texture2D pixel, Vector2 start, Vector2 end, float thickness, Color color)
    {
        Vector2 delta = end - start;
        float length = delta.Length();
        if (length < 0.0001f)
            return;

        float angle = (float)Math.Atan2(delta.Y, delta.X);
        spriteBatch.Draw(pixel, start, null, color, angle, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
    }
}
