/*
 * Keeps one hero's on-screen state in sync with incoming updates and renders it: the hero's body,
 * its death animation, its projectiles, its afterimages, its ability effects and its cooldown
 * panels. ApplyNetState feeds positions into one of two trails. Positions with a timestamp go,
 * through a clock-offset filter, into the predictive trail; positions without one go into the
 * timed trail. Update then pulls the smoothed Position from whichever trail is active and advances
 * speed, effects, projectiles, the ghost trail and animation, in that order. CastAbility, MoveTo
 * and Dash add entries to the shared effect, status, projectile and cooldown lists, and
 * UpdateEffects ages and removes those entries. Draw and DrawBody only read that state, and the
 * death frame shows only after Update has picked a death clip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gameplay
{
    public class Hero2
    {
        /// <summary>
        /// Draw scale for the sprite and its effects, and the scale given to PixelCollision, so hit
        /// tests match what is drawn.
        /// </summary>
        private const float BaseScale = 497f;
        /// <summary>
        /// Delay handed to the clock filter's Residual each frame. The extrapolation limit is
        /// passed to the predictive trail only while the hero is moving and alive; otherwise zero
        /// is passed.
        /// </summary>
        private const double InterpolationDelayMs = 100d;
        private const double ExtrapolationLimitMs = 100d;
        /// <summary>
        /// Fallback speed used in Update when a projectile's own Speed is zero or negative, and the
        /// speed of the plain shot fired by MoveTo.
        /// </summary>
        private const float ProjectileSpeed = 3000f;
        /// <summary>
        /// Default Range of a new Projectile. With ProjectileSpeed, a default shot lives for 900 /
        /// 3000 = 0.3 seconds of travel.
        /// </summary>
        private const float ProjectileRange = 900f;
        internal const float HitSlowFactor = 0.08f;
        internal const float HitSlowRadius = 0.5f;
        /// <summary>
        /// Display length in seconds for a cooldown entry whose ability duration is not positive.
        /// </summary>
        private const float DefaultCooldownDisplay = 1.5f;
        /// <summary>
        /// Most cooldown entries kept at once. TrackCooldown evicts an entry before it adds a
        /// fourth.
        /// </summary>
        private const int MaxCooldownSlots = 3;

        readonly EvvaBex.HeroClass heroClass;
        /// <summary>
        /// Used for positions that arrive without a timestamp. ResetTrails resets it together with
        /// remoteTrail.
        /// </summary>
        readonly global::Game.TimedTrail localTrail = new global::Game.TimedTrail();
        readonly global::Game.PredictiveTrail remoteTrail = new global::Game.PredictiveTrail();
        /// <summary>
        /// Receives pairs of (sample timestamp, server time) in ApplyNetState. It must report
        /// IsReady before Update trusts the predictive trail.
        /// </summary>
        readonly global::Game.ClockOffsetFilter clockFilter = new global::Game.ClockOffsetFilter();
        /// <summary>
        /// Passed to DrawStatusPanel and never read here.
        /// </summary>
        readonly global::Game.TrailingBar healthBar = new global::Game.TrailingBar();
        readonly SpriteAnimator animator;

        /// <summary>
        /// Update overwrites this every frame from the active trail. Any direct assignment, as in
        /// Dash, must be paired with ResetTrails or the next Update pulls the hero back.
        /// </summary>
        public Vector2 Position;
        /// <summary>
        /// Together with dashDurationMs and rootEndTime, copied verbatim from ApplyNetState and
        /// only handed to DrawStatusPanel. This class does no arithmetic on them.
        /// </summary>
        public long stunEndTime;
        public long dashDurationMs = 300L;
        public long rootEndTime;
        public int level = 1;
        public readonly List<string> abilityNames = new List<string>();
        public readonly List<global::Items.Item> itemList = new List<global::Items.Item>();
        public bool isDead;
        public int rank;
        /// <summary>
        /// Stays -1 unless a constructor argument supplies an index. IsTargetable treats a negative
        /// value as not targetable unless isAlly is set.
        /// </summary>
        public int ownerIndex = -1;
        public bool isInvisible;
        public long silenceEndTime;
        public long tauntEndTime;
        public float moveSpeed;
        public float attackSpeed;
        public float armor;
        public float magicResist;
        public bool isAlly;
        /// <summary>
        /// Both are in game-elapsed seconds and are compared against MainGame elapsed time in Draw.
        /// A change in shieldEndTime also restarts the highlight pulse in UpdateHighlight.
        /// </summary>
        internal double shieldEndTime;
        internal double burnEndTime;

        /// <summary>
        /// Set by each ApplyNetState call, so the choice of trail follows whether the latest update
        /// carried a timestamp.
        /// </summary>
        private bool useRemoteTrail;
        /// <summary>
        /// Previous attacking flag from the network. It lets ApplyNetState start an attack clip
        /// only on the rising edge.
        /// </summary>
        bool wasAttacking;
        /// <summary>
        /// Death animation state. deathClip is chosen once per death in Update, and deathFrame and
        /// deathFrameTimer step through it at a fixed rate.
        /// </summary>
        string deathClip;
        int deathFrame;
        float deathFrameTimer;
        bool deathStarted;
        /// <summary>
        /// End of the current Vanish channel in game-elapsed seconds. IsChanneling compares against
        /// it, and the Vanish cooldown entry uses it as its running end time.
        /// </summary>
        double channelEndTime;
        /// <summary>
        /// Flipped before each Holy shot, so successive shots curve in opposite directions.
        /// </summary>
        bool alternateSide;
        /// <summary>
        /// ghostTimer throttles afterimage emission. lastGhostPosition and lastGhostFrame suppress
        /// duplicates, and -1 forces the next emission.
        /// </summary>
        private float ghostTimer;
        private Vector2 lastGhostPosition;
        int lastGhostFrame = -1;
        /// <summary>
        /// Unit vector of the last aim. It starts pointing up the screen and drives the dust drift
        /// and the clone offsets.
        /// </summary>
        Vector2 facing = new Vector2(0f, -1f);
        bool isMoving;
        /// <summary>
        /// Starts at -10 so the "more than 0.6 s since the last attack" check in ApplyNetState
        /// passes at game start.
        /// </summary>
        double lastAttackTime = -10d;
        /// <summary>
        /// smoothedSpeed is an exponentially smoothed speed in units per second. isRunning flips
        /// with hysteresis, on above 300 and off below 230.
        /// </summary>
        float smoothedSpeed;
        bool isRunning;
        bool slashFlip;
        /// <summary>
        /// -1 means no leap. Otherwise it holds seconds since the leap began and is cleared once it
        /// reaches 0.42.
        /// </summary>
        float leapTime = -1f;
        Color leapColor;
        bool wasChanneling;
        /// <summary>
        /// Eases toward the strongest size boost among active statuses and multiplies the draw
        /// scale.
        /// </summary>
        float speedScale = 1f;
        float channelSparkTimer;
        /// <summary>
        /// highlightAlpha fades in and out while the local hero targets this owner. highlightTime
        /// drives the 0.5 s pulse, and lastShieldTime detects shield changes that restart it.
        /// </summary>
        float highlightAlpha;
        float highlightTime;
        double lastShieldTime;

        /// <summary>
        /// Holds both locally fired shots and server-synced trail projectiles, which
        /// SyncProjectiles tells apart with isTrail.
        /// </summary>
        readonly List<Projectile> projectiles = new List<Projectile>();
        /// <summary>
        /// Afterimage sprites. Radius is used as remaining lifetime in seconds, and the list is
        /// capped at 32 by TrimGhostTrail.
        /// </summary>
        readonly List<Hero.VisualParticle> ghostTrail = new List<Hero.VisualParticle>();
        readonly List<Hero.ImpactSettings> slashEffects = new List<Hero.ImpactSettings>();
        readonly List<DelayedCallback> delayedActions = new List<DelayedCallback>();
        readonly List<StatusEffect> statusEffects = new List<StatusEffect>();
        readonly List<AbilityCooldown> cooldowns = new List<AbilityCooldown>();

        public EvvaBex.HeroClass GetHeroClass() { return heroClass; }

        /// <summary>
        /// Resets both trails so that whichever one becomes active starts at this point instead of
        /// sliding from an older one.
        /// </summary>
        void ResetTrails(Vector2 position) { localTrail.Reset(position); remoteTrail.Reset(position); }

        public int Direction() { return animator.Direction(); }
        public bool IsPlaying() { return animator.IsPlaying(); }
        internal float AnimationProgress() { return animator.Progress(); }
        internal Vector2 SpritePosition() { return animator.Position(); }

        /// <summary>
        /// Replaces the contents rather than the list objects, because both lists are readonly and
        /// may be referenced elsewhere.
        /// </summary>
        public void SetLoadout(int newLevel, int newRank, List<string> abilities, List<global::Items.Item> items) {
            level = newLevel;
            rank = newRank;
            abilityNames.Clear();
            abilityNames.AddRange(abilities);
            itemList.Clear();
            itemList.AddRange(items);
        }

        /// <summary>
        /// Scans every default roster entry. The result is true only when an entry matches the key,
        /// belongs to this hero's class and has its Id listed in abilityNames. An empty
        /// abilityNames always gives false.
        /// </summary>
        public bool HasMatchingAbility(AbilityKey key) {
            foreach (SpellData spell in UnitRoster.DefaultUnits) {
                if (spell.Key == key) {
                    if (spell.OwnerClass == GetHeroClass()) {
                        if (abilityNames.Contains(spell.Id)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both trails start at the spawn point, so the first Update does not interpolate from the
        /// origin.
        /// </summary>
        public Hero2(EvvaBex.HeroClass heroClass, Vector2 position, int ownerIndex = -1) {
            this.heroClass = heroClass;
            Position = position;
            ResetTrails(position);
            this.ownerIndex = ownerIndex;
            animator = new SpriteAnimator(Hero.GetClassBaseStat(heroClass));
        }

        /// <summary>
        /// The result comes from a pixel test, not a path check. It is false when dead; otherwise
        /// it tests the animator's current frame, drawn at the camera-projected Position and
        /// BaseScale, against a circle of the given radius at point.
        /// </summary>
        internal bool CanMoveTo(Vector2 point, float radius) {
            return !isDead && PixelCollision.Intersects(animator, global::Game.Camera.Project(Position.X, Position.Y), BaseScale, point, radius);
        }

        /// <summary>
        /// Dead heroes never count as channeling, even if channelEndTime is still in the future.
        /// </summary>
        public bool IsChanneling() {
            return !isDead && MainGame.Instance().Elapsed().TotalSeconds < channelEndTime;
        }

        /// <summary>
        /// Unknown names do nothing.
        /// </summary>
        internal void TriggerAbility(string name) {
            SpellData spell = UnitRoster.FindUnitByName(name);
            if (spell == null) {
                return;
            }
            double now = MainGame.Instance().Elapsed().TotalSeconds;
            if (spell.Effect == SpellEffect.Vanish) {
                // Extends from whichever is later, the current end or now, so time stacks only on
                // a channel that is still running. For example, end 10, now 8 and duration 3 give
                // 13; end 5, now 8 and duration 3 give 11.
                channelEndTime = System.Math.Max(channelEndTime, now) + spell.Duration;
                Hero.SpawnRingBursts(ghostTrail, animator, Position);
                return;
            }
            // For non-Vanish spells the debug flag cancels any running channel.
            if (Hero.DebugDrawEnabled) {
                channelEndTime = 0;
            }
        }

        internal void ClearCooldownOnReset() {
            if (Hero.DebugDrawEnabled) {
                channelEndTime = 0;
            }
        }

        /// <summary>
        /// Works as mark and sweep. Every projectile is marked inactive, each moving snapshot
        /// reactivates or creates the trail projectile with its Index, and the sweep then deletes
        /// trail projectiles that were not refreshed. Shots without isTrail are never removed by
        /// the sweep.
        /// </summary>
        internal void SyncProjectiles(List<Hero.ParticleInstance> snapshots) {
            foreach (Projectile projectile in projectiles) {
                projectile.isActive = false;
            }
            foreach (Hero.ParticleInstance snapshot in snapshots) {
                // A snapshot with zero velocity is skipped, so its existing trail projectile stays
                // inactive and is removed by the sweep below.
                if (snapshot.Velocity == Vector2.Zero) {
                    continue;
                }
                Projectile match = null;
                foreach (Projectile candidate in projectiles) {
                    // Matching only considers trail projectiles, so a locally fired shot that
                    // happens to share an Id is never claimed.
                    if (candidate.isTrail && candidate.Id == snapshot.Index) {
                        match = candidate;
                        break;
                    }
                }
                if (match == null) {
                    match = new Projectile { Id = snapshot.Index, isTrail = true, Position = snapshot.Position };
                    projectiles.Add(match);
                } else {
                    // 62500 is 250 squared. A correction of more than 250 units snaps; a smaller
                    // one moves halfway. For example, local (0,0) and snapshot (100,0) give
                    // (50,0), while snapshot (300,0) snaps straight there.
                    match.Position = Vector2.DistanceSquared(match.Position, snapshot.Position) > 62500f ? snapshot.Position : Vector2.Lerp(match.Position, snapshot.Position, 0.5f);
                }
                match.isActive = true;
                match.Velocity = snapshot.Velocity;
                match.Speed = snapshot.Size;
                match.Scale = snapshot.Drag;
                match.Curve = snapshot.Lifetime;
                match.isGlowing = snapshot.Visible;
                match.Collides = snapshot.Collides;
                match.Tint = snapshot.Overlay;
                // Range is extended by the snapshot's age beyond the local one. Update removes
                // trail projectiles only when Age reaches max(Range + 600, 4000), so for example
                // Range 700 still gives a limit of 4000.
                match.Range = match.Age + snapshot.Age;
            }
            // Iterates backward so RemoveAt does not skip the element that slides into the freed
            // index.
            for (int i = projectiles.Count - 1; i >= 0; i--) {
                if (projectiles[i].isTrail && !projectiles[i].isActive) {
                    projectiles.RemoveAt(i);
                }
            }
        }

        public void Dash(Vector2 from, Vector2 to) {
            if (isDead) {
                return;
            }
            float distance = Vector2.Distance(from, to);
            // A move shorter than 40 units is dropped entirely, and Position is not updated
            // either.
            if (distance < 40) {
                return;
            }
            // This is the same condition as IsConcealed. A concealed hero relocates without shards
            // or particles, so nothing reveals the move.
            if (MainGame.Instance().CanTarget(this) || (IsChanneling() && IsTargetable())) {
                Position = to;
                ResetTrails(to);
                return;
            }
            // Dividing by distance is safe here because the early return guarantees at least 40.
            Vector2 direction = (to - from) / distance;
            animator.UpdateDirection(Hero.ComputeDisplacement(from, to));
            (Texture2D shardTex, FrameCache shardFrames, int shardRow) = animator.GetFrameInfo();
            if (shardTex != null && shardFrames != null) {
                // One shard per 45 units, clamped to 4–10, spread evenly between the endpoints.
                // For 300 units this gives 6 shards at f = 1/7 … 6/7, with lifetimes from 0.31 s
                // to 0.57 s, so shards near the destination last longer.
                int n = Math.Clamp((int)(distance / 45f), 4, 10);
                for (int i = 0; i < n; i++) {
                    float f = (float)(i + 1) / (n + 1);
                    float l = 0.26f + 0.36f * f;
                    ghostTrail.Add(new Hero.VisualParticle { Position = Vector2.Lerp(from, to, f), Radius = l, Speed = l, Angle = f, Sprite = shardTex, Renderer = shardFrames, Frames = shardRow });
                }
                TrimGhostTrail();
            }
            ParticleSystem particles = MainGame.Instance().Particles();
            if (particles != null) {
                Color violet = new Color(190, 120, 255);
                Vector2 perpendicular = new Vector2(-direction.Y, direction.X);
                // Three tracer lines offset -60, 0 and +60 units sideways, each covering 90% of
                // the distance. The centre line is white.
                for (int i = -1; i <= 1; i++) {
                    Vector2 start = from + perpendicular * 60 * i;
                    particles.SpawnTracerLine(start, start + direction * (distance * 0.9f), i == 0 ? Color.White : violet, 14);
                }
                particles.SpawnGlowingExplosionParticles(from, 10, violet, 0.9f);
                particles.SpawnGlowingExplosionParticles(to, 14, violet, 1.1f);
            }
            // Position and trails are set last so the effects above use the original Position
            // where they read it.
            Position = to;
            ResetTrails(to);
        }

        /// <summary>
        /// Drops the oldest entries from the front, keeping the newest 32.
        /// </summary>
        void TrimGhostTrail() {
            if (ghostTrail.Count > 32) {
                ghostTrail.RemoveRange(0, ghostTrail.Count - 32);
            }
        }

        /// <summary>
        /// Ages every afterimage first, whatever the state, so existing ones always fade out.
        /// Radius drops by dt and the entry is removed at zero; the modified value is stored back
        /// at its index.
        /// </summary>
        void UpdateGhostTrail(float dt) {
            for (int n = ghostTrail.Count - 1; n >= 0; n--) {
                Hero.VisualParticle p = ghostTrail[n];
                p.Radius -= dt;
                if (p.Radius <= 0) {
                    ghostTrail.RemoveAt(n);
                } else {
                    ghostTrail[n] = p;
                }
            }
            // New emission stops, and the throttle resets, when the hero is dead, during a depth
            // pass, when interaction is not locked, when no clip is playing, or when the hero can
            // be targeted. Clearing lastGhostFrame makes the next allowed emission happen at once.
            if (isDead || global::Game.Camera.IsDepthPass || !MainGame.Instance().IsInteractionLocked() || !animator.IsPlaying() || MainGame.Instance().CanTarget(this)) {
                ghostTimer = 0;
                lastGhostFrame = -1;
                return;
            }
            ghostTimer -= dt;
            if (ghostTimer > 0) {
                return;
            }
            // At most one afterimage every 0.03 s.
            ghostTimer = 0.03f;
            (Texture2D dustTex, FrameCache dustFrames, int dustRow) = animator.GetFrameInfo();
            if (dustTex == null || dustFrames == null) {
                return;
            }
            // Skips a new afterimage when the hero moved under 3 units and the frame row is
            // unchanged, so standing still does not stack identical copies.
            if (Vector2.DistanceSquared(Position, lastGhostPosition) < 3 * 3 && dustRow == lastGhostFrame) {
                return;
            }
            lastGhostPosition = Position;
            lastGhostFrame = dustRow;
            ghostTrail.Add(new Hero.VisualParticle {
                Position = Position,
                Radius = 0.42f,
                Speed = 0.42f,
                Angle = 0,
                Sprite = dustTex,
                Renderer = dustFrames,
                Frames = dustRow,
                Looping = true,
                Tint = Hero.GetClassColor(GetHeroClass()),
                Velocity = -facing * 44
            });
            TrimGhostTrail();
        }

        public void Steer(Vector2 target) {
            if (isDead) {
                return;
            }
            // The two checks both require the target to be more than 1 unit away. This avoids
            // normalising a zero vector and leaves facing and direction unchanged for tiny moves.
            if (Vector2.DistanceSquared(target, Position) > 1) {
                facing = Vector2.Normalize(target - Position);
            }
            if (Vector2.DistanceSquared(target, Position) > 1) {
                animator.UpdateDirection(Hero.ComputeDisplacement(Position, target));
            }
            animator.PlayRandomClip();
        }

        /// <summary>
        /// Despite its name, Position is not changed here. The hero turns toward target, plays an
        /// attack clip, records lastAttackTime and optionally adds a slash effect and a projectile.
        /// </summary>
        public void MoveTo(Vector2 target, bool fire, float duration = 0f, Hero.EffectSpec spec = default(Hero.EffectSpec)) {
            if (isDead) {
                return;
            }
            Vector2 direction = target - Position;
            // A zero offset falls back to +X so the projectile velocity is never zero.
            if (direction == Vector2.Zero) {
                direction = new Vector2(1f, 0f);
            } else {
                direction.Normalize();
            }
            // A positive duration plays a clip timed to that duration toward the target. Otherwise
            // the direction is updated and a random clip is played.
            if (duration > 0f) {
                animator.PlayRandomClipFacing(Hero.ComputeDisplacement(Position, target), duration);
            } else {
                animator.UpdateDirection(Hero.ComputeDisplacement(Position, target));
                animator.PlayRandomClip();
            }
            lastAttackTime = MainGame.Instance().Elapsed().TotalSeconds;
            facing = direction;
            // The slash appears for timed attacks that do not fire, and Holy heroes get it even
            // when firing, so a Holy attack shows both.
            if (duration > 0f && (!fire || GetHeroClass() == EvvaBex.HeroClass.Holy)) {
                SpawnSlash(target, duration, spec);
            }
            // No shot is created while IsOffPath reports true for this hero.
            if (fire && !MainGame.Instance().IsOffPath(this)) {
                // Holy shots are slower (1250), larger, glowing and curved ±0.5 in alternation.
                // The return skips the plain shot below.
                if (GetHeroClass() == EvvaBex.HeroClass.Holy) {
                    alternateSide = !alternateSide;
                    projectiles.Add(new Projectile {
                        Position = Position,
                        Velocity = direction,
                        Speed = 1250f,
                        Scale = 1.25f,
                        isGlowing = true,
                        Curve = alternateSide ? -0.5f : 0.5f,
                        Tint = Hero.HolyColor
                    });
                    return;
                }
                // The plain shot uses ProjectileSpeed and the default 900 range.
                projectiles.Add(new Projectile { Position = Position, Velocity = direction, Speed = ProjectileSpeed });
            }
        }

        /// <summary>
        /// A non-negative timestamp routes the sample through the clock filter and the predictive
        /// trail. The default -1 feeds the timed trail instead. Each call also overwrites level,
        /// status end times and isDead.
        /// </summary>
        public void ApplyNetState(Vector2 position, bool moving, int direction, bool attacking, long stunEnd, long dashDuration, long rootEnd, int newLevel, bool dead, double timestamp = -1.0) {
            if (timestamp >= 0.0) {
                clockFilter.AddSample(timestamp, global::Gameplay.Ui.Battle.ServerTime());
                remoteTrail.AddSample(position, timestamp);
                useRemoteTrail = true;
            } else {
                localTrail.AddPoint(position);
                useRemoteTrail = false;
            }
            isMoving = moving;
            double now = MainGame.Instance().Elapsed().TotalSeconds;
            // The network direction is applied only when no clip or override is playing, so local
            // attacks keep their own facing.
            if (!animator.IsPlaying() && !animator.HasOverride()) {
                animator.SetDirection(direction);
            }
            // Starts a clip only on the rising edge of attacking, when nothing is playing, and
            // when more than 0.6 s has passed since the last locally started attack. This avoids
            // replaying an attack MoveTo already showed.
            if (attacking && !wasAttacking && !animator.IsPlaying() && now - lastAttackTime > 0.6) {
                animator.PlayRandomClip();
            }
            // Moving without attacking cancels a clip back to idle, but only after 0.15 s, so a
            // fresh attack clip is not cut immediately.
            if (!attacking && moving && animator.IsPlaying() && now - lastAttackTime > 0.15) {
                animator.ReturnToIdle();
            }
            wasAttacking = attacking;
            stunEndTime = stunEnd;
            dashDurationMs = dashDuration;
            rootEndTime = rootEnd;
            level = newLevel;
            isDead = dead;
        }

        public void Update(GameTime gameTime) {
            // Update steps in a fixed order: position, speed estimate, effects, projectiles, ghost
            // trail, and then either the death frame or the animator.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Vector2 previous = Position;
            // Until the clock filter is ready, the hero falls back to the timed trail even when
            // timestamped samples are arriving.
            if (useRemoteTrail && clockFilter.IsReady()) {
                clockFilter.Step(gameTime.ElapsedGameTime.TotalMilliseconds);
                remoteTrail.Update(clockFilter.Residual(global::Gameplay.Ui.Battle.ServerTime(), InterpolationDelayMs), (isMoving && !isDead) ? ExtrapolationLimitMs : 0.0, dt);
                Position = remoteTrail.Current;
            } else {
                localTrail.UpdatePosition();
                Position = localTrail.Current;
            }
            UpdateSpeed(previous, dt);
            UpdateEffects(dt);
            for (int i = projectiles.Count - 1; i >= 0; i--) {
                Projectile projectile = projectiles[i];
                // Age accumulates distance travelled, not time. At Speed 3000 and dt 0.016, a shot
                // moves 48 units per frame and passes the default 900 range after 19 frames.
                float step = (projectile.Speed > 0f ? projectile.Speed : ProjectileSpeed) * dt;
                projectile.Position += projectile.Velocity * step;
                projectile.Age += step;
                // Trail projectiles get a looser limit, max(Range + 600, 4000). Other shots die
                // exactly at Range.
                if (projectile.Age >= (projectile.isTrail ? Math.Max(projectile.Range + 600f, 4000f) : projectile.Range)) {
                    projectiles.RemoveAt(i);
                } else {
                    // Keeps only the last 10 positions for the beam tail.
                    projectile.trail.Add(projectile.Position);
                    if (projectile.trail.Count > 10) {
                        projectile.trail.RemoveAt(0);
                    }
                    // Counts frames alive. It is passed as the frame count for sparks and beam
                    // drawing.
                    projectile.bounceCount++;
                    Hero.SpawnSparkParticles(projectile.Position, projectile.Velocity, projectile.Scale, projectile.isGlowing, projectile.Tint, projectile.bounceCount);
                }
            }
            UpdateGhostTrail(dt);
            // Clearing this while alive means the next death picks a new clip and restarts at
            // frame 0.
            if (!isDead) {
                deathStarted = false;
            }
            if (isDead) {
                if (!deathStarted) {
                    deathStarted = true;
                    string[] clips = animator.Sheet().DeathClips;
                    // The death clip is chosen at random once per death from the sheet's list.
                    deathClip = clips[MainGame.Instance().Rng.Next(clips.Length)];
                    deathFrame = 0;
                    deathFrameTimer = 0f;
                }
                // The value from ResolveOriginX is used as the frame count. Frames advance every
                // 0.06 s and hold on the last one, max - 1; a value of 1 or less keeps frame 0.
                int max = SpriteLibrary.GetLoadedSprite(animator.SheetIndex(), deathClip).ResolveOriginX();
                deathFrameTimer += dt;
                while (deathFrameTimer >= 0.06f) {
                    deathFrameTimer -= 0.06f;
                    if (deathFrame < max - 1) {
                        deathFrame++;
                    }
                }
                // A dead hero skips animator.Update, so the normal animation freezes under the
                // death clip.
                return;
            }
            animator.Update(dt, GetAnimationSpeed());
        }

        public void Draw(SpriteBatch spriteBatch) {
            Hero.DrawActiveEffects(spriteBatch);
            Vector2 drawPosition = global::Game.Camera.ProjectionEnabled ? global::Game.Camera.Project(Position.X, Position.Y) : Position;
            // The death frame appears only after Update has chosen deathClip, and nothing is drawn
            // in the depth pass.
            if (isDead && deathClip != null) {
                if (global::Game.Camera.IsDepthPass) {
                    return;
                }
                FrameCache frames = SpriteLibrary.GetLoadedSprite(animator.SheetIndex(), deathClip);
                Texture2D texture = frames.GetFrame(animator.Direction());
                SpriteAnimator.DrawFrame(spriteBatch, texture, frames, deathFrame, drawPosition, BaseScale, Color.White, 1f);
                return;
            }
            // Targetable heroes get a reddish tint and others a golden one, each a 35% blend from
            // white.
            Color color = IsTargetable() ? Color.Lerp(Color.White, new Color(255, 90, 90), 0.35f) : Color.Lerp(Color.White, Color.Gold, 0.35f);
            bool channeling = IsChanneling();
            // A targetable hero that is channeling is invisible: only its projectiles are drawn.
            // Any other channeling hero is drawn at 22% alpha in the blood colour.
            if (channeling && IsTargetable()) {
                DrawProjectiles(spriteBatch);
                return;
            }
            float alpha = channeling ? 0.22f : 1f;
            if (channeling) {
                color = Hero.BloodColor;
            }
            // The scale grows with speedScale, up to 1.6 times during Charge, and the leap lift
            // raises the drawn position.
            float scale = BaseScale * GetSpeedScale();
            float lift = LeapHeight();
            drawPosition.Y -= lift;
            ApplyStatusTint(ref color, ref alpha);
            if (!global::Game.Camera.IsDepthPass) {
                Hero.DrawTrail(spriteBatch, ghostTrail, scale);
            }
            if (!global::Game.Camera.IsDepthPass) {
                DrawShadowClones(spriteBatch, scale);
            }
            if (highlightAlpha > 0.01f && !global::Game.Camera.IsDepthPass) {
                global::Boss.EffectSpriteDrawer.DrawAnimatedSprite(spriteBatch, animator, drawPosition, scale, Hero.RedColor, highlightAlpha, HighlightPulse(), Hero.ClassHeightFactor(GetHeroClass()) - 0.5f, 1f);
            }
            Hero.DrawBoltEffects(spriteBatch, slashEffects, drawPosition);
            if (!global::Game.Camera.IsDepthPass) {
                Hero.DrawOutlined(animator, spriteBatch, drawPosition, scale, color, alpha);
            }
            // Flash strength is the remaining shield time over 0.45 s, so it fades during the last
            // 0.45 s. An active burn holds it at 0.5 or more. Brightness is 255 × (0.3 + 0.55 ×
            // flash), which gives 216 at full flash and 146 at 0.5.
            float shieldFlash = (float)((shieldEndTime - MainGame.Instance().Elapsed().TotalSeconds) / 0.45f);
            if (burnEndTime > MainGame.Instance().Elapsed().TotalSeconds) {
                shieldFlash = Math.Max(shieldFlash, 0.5f);
            }
            if (shieldFlash > 0f && !global::Game.Camera.IsDepthPass) {
                shieldFlash = Math.Min(1f, shieldFlash);
                int brightness = (int)(255f * (0.3f + 0.55f * shieldFlash));
                animator.Draw(spriteBatch, drawPosition, scale, new Color(brightness, brightness, brightness, 0), 1f);
            }
            if (!global::Game.Camera.IsDepthPass) {
                // The animator draws at the same lifted position and alpha as the outline above.
                animator.DrawAt(drawPosition, scale, 0.24f, lift, alpha);
            }
            Hero.DrawBoltStreaks(spriteBatch, slashEffects, drawPosition);
            DrawProjectiles(spriteBatch);
        }

        /// <summary>
        /// Allies always return true. Other heroes need an owner index, an active battle, no
        /// loading screen, and BossTrigger not pairing that owner with the local player.
        /// </summary>
        internal bool IsTargetable() {
            if (isAlly) {
                return true;
            }
            MainGame game = MainGame.Instance();
            return ownerIndex >= 0 && game.ActiveBattle != null && !game.IsLoadingScreen() && !global::Gameplay.Ui.BossTrigger.IsAlly(ownerIndex, game.Player.GetIndex());
        }

        /// <summary>
        /// The pixel and glow textures and the clock are fetched once per call rather than per
        /// projectile.
        /// </summary>
        void DrawProjectiles(SpriteBatch spriteBatch) {
            if (projectiles.Count == 0) {
                return;
            }
            Texture2D pixel = MainGame.Instance().pixelTexture2.Pixel();
            Texture2D glow = MainGame.Instance().pixelTexture2.Glow();
            float totalSeconds = (float)MainGame.Instance().Elapsed().TotalSeconds;
            foreach (Projectile projectile in projectiles) {
                Hero.DrawChargedBeam(spriteBatch, pixel, glow, totalSeconds, projectile.Position, projectile.Velocity, projectile.Scale, projectile.isGlowing, projectile.Curve, projectile.Tint, projectile.trail, projectile.bounceCount, projectile.Age, projectile.Range, projectile.Collides);
            }
        }

        /// <summary>
        /// Draws the status panel and cooldowns. Both are skipped while dead or concealed, which
        /// uses the same two tests as IsConcealed.
        /// </summary>
        public void DrawBody(SpriteBatch spriteBatch) {
            if (isDead) {
                return;
            }
            if (IsChanneling() && IsTargetable()) {
                return;
            }
            if (MainGame.Instance().CanTarget(this)) {
                return;
            }
            Vector2 drawPosition = global::Game.Camera.ProjectionEnabled ? global::Game.Camera.Project(Position.X, Position.Y) : Position;
            Hero.DrawStatusPanel(spriteBatch, drawPosition, stunEndTime, dashDurationMs, rootEndTime, level, IsTargetable(), healthBar);
            DrawCooldowns(spriteBatch, drawPosition);
        }

        /// <summary>
        /// Estimates speed from the distance moved this frame. Zero dt is ignored, and a jump of
        /// more than 300 units is treated as a snap rather than as speed.
        /// </summary>
        private void UpdateSpeed(Vector2 previous, float dt) {
            if (dt <= 0f) {
                return;
            }
            float distance = Vector2.Distance(previous, Position);
            if (distance > 300f) {
                return;
            }
            float speed = distance / dt;
            // Below 5 units per second the hero counts as stopped, but the estimate is reset only
            // when the network also says not moving. Brief stalls during movement therefore keep
            // the old speed.
            if (speed < 5f) {
                if (!isMoving) {
                    smoothedSpeed = 0f;
                    isRunning = false;
                }
                return;
            }
            // Under 25 the estimate is seeded directly from the raw speed instead of easing up
            // from zero.
            if (smoothedSpeed < 25f) {
                smoothedSpeed = speed;
                isRunning = speed > 300f;
                return;
            }
            // Exponential smoothing with a 0.08 s time constant. At dt 0.016 the blend is 1 -
            // e^-0.2 ≈ 0.18 of the gap per frame.
            float blend = 1f - MathF.Exp(-dt / 0.08f);
            smoothedSpeed += (speed - smoothedSpeed) * blend;
            // The hysteresis keeps isRunning from flickering: it turns on above 300 and off only
            // below 230.
            if (isRunning) {
                if (smoothedSpeed < 230f) {
                    isRunning = false;
                }
            } else if (smoothedSpeed > 300f) {
                isRunning = true;
            }
        }

        /// <summary>
        /// Returns 0 when nearly still, 200 when walking and 400 when running, using the thresholds
        /// kept by UpdateSpeed.
        /// </summary>
        private float GetAnimationSpeed() {
            if (smoothedSpeed < 25f) {
                return 0f;
            }
            if (!isRunning) {
                return 200f;
            }
            return 400f;
        }

        /// <summary>
        /// Adds one slash arc plus a fan of sparks. Nothing is added while concealed. The arc angle
        /// comes from ComputeDisplacement and the aim angle from the raw offset; both fall back to
        /// +X when zero.
        /// </summary>
        private void SpawnSlash(Vector2 target, float duration, Hero.EffectSpec spec = default(Hero.EffectSpec)) {
            if (IsConcealed()) {
                return;
            }
            Vector2 direction = Hero.ComputeDisplacement(Position, target);
            if (direction == Vector2.Zero) {
                direction = new Vector2(1f, 0f);
            }
            Color color = Hero.GetClassColor(GetHeroClass());
            Color accent = Hero.GetClassAccentColor(GetHeroClass());
            Vector2 aim = target - Position;
            if (aim == Vector2.Zero) {
                aim = new Vector2(1f, 0f);
            }
            float range;
            float arc;
            Hero.GetRangeAndArc(GetHeroClass(), out range, out arc);
            // A set spec replaces the class default range, arc and both colours.
            if (spec.IsSet()) {
                range = spec.Range;
                arc = spec.Arc;
                color = spec.Color;
                accent = spec.AccentColor;
            }
            slashFlip = !slashFlip;
            slashEffects.Add(new Hero.ImpactSettings {
                Duration = Math.Max(0.24f, duration * 0.95f),
                Angle = MathF.Atan2(direction.Y, direction.X),
                Flipped = slashFlip,
                Color = color,
                AimAngle = MathF.Atan2(aim.Y, aim.X),
                Range = range,
                Arc = arc,
                AccentColor = accent,
                Seed = (float)MainGame.Instance().Rng.NextDouble()
            });
            // Only the newest 6 slashes are kept; the oldest is dropped first.
            if (slashEffects.Count > 6) {
                slashEffects.RemoveAt(0);
            }

            ParticleSystem particles = MainGame.Instance().Particles();
            if (particles == null) {
                return;
            }
            Vector2 sparkDirection = target - Position;
            if (sparkDirection == Vector2.Zero) {
                sparkDirection = new Vector2(1f, 0f);
            }
            float baseAngle = MathF.Atan2(sparkDirection.Y, sparkDirection.X);
            // Five sparks are fanned at offsets of -0.56 to +0.56 radians in 0.28 steps, starting
            // 60 units out at 420 units per second. The centre spark is white.
            for (int i = 0; i < 5; i++) {
                float angle = baseAngle + ((i - 2f) * 0.28f);
                Vector2 dir = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                particles.SpawnCustomParticle(Position + (dir * 60f), dir * 420f, 0.22f, i == 2 ? Color.White : color, 6f, 1f, 0f);
            }
        }

        /// <summary>
        /// A null action is ignored and a non-positive delay runs at once. Once 96 actions are
        /// pending, new ones are dropped silently.
        /// </summary>
        internal void ScheduleAction(float delay, Action action) {
            if (action == null) {
                return;
            }
            if (delay <= 0f) {
                action();
                return;
            }
            if (delayedActions.Count >= 96) {
                return;
            }
            delayedActions.Add(new DelayedCallback {
                Delay = delay,
                Callback = action
            });
        }

        /// <summary>
        /// True when the game can target this hero, or when it is channeling while targetable. In
        /// both cases visuals are suppressed.
        /// </summary>
        bool IsConcealed() => MainGame.Instance().CanTarget(this) || (IsChanneling() && IsTargetable());

        /// <summary>
        /// Only blocks in endless mode when IsOffPath is true; in every other case it returns
        /// false. A point outside the grid counts as blocked, and any tile other than Floor blocks.
        /// </summary>
        internal bool IsTileBlocked(Vector2 point) {
            MainGame game = MainGame.Instance();
            if (!game.IsEndlessMode() || !game.IsOffPath(this)) {
                return false;
            }
            global::Game.Tile[,] tiles = game.tileMap?.Tiles;
            if (tiles == null) {
                return false;
            }
            int tileSize = game.tileMap.TileSize();
            // Casting truncates toward zero. With tile size 64, the point (130, 70) maps to (2,
            // 1), and X values between -64 and 0 map to column 0.
            int x = (int)(point.X / tileSize);
            int y = (int)(point.Y / tileSize);
            if (x < 0 || y < 0 || x >= tiles.GetLength(0) || y >= tiles.GetLength(1)) {
                return true;
            }
            return tiles[x, y] != global::Game.Tile.Floor;
        }

        /// <summary>
        /// Ignored when dead or when the name or level is unknown. TriggerAbility runs first so a
        /// Vanish channel is active before the cooldown below reads channelEndTime.
        /// </summary>
        internal void CastAbility(string name, int spellLevel, Vector2 origin, Vector2 target) {
            if (isDead) {
                return;
            }
            SpellData spell = UnitRoster.FindUnitByName(name)?.AtLevel(spellLevel);
            if (spell == null) {
                return;
            }
            TriggerAbility(name);
            double now = MainGame.Instance().Elapsed().TotalSeconds;
            Vector2 toTarget = target - Position;
            // Aiming changes only when the target is more than 1 unit away, which avoids
            // normalising a zero vector.
            bool hasDirection = toTarget.LengthSquared() > 1f;
            if (hasDirection) {
                facing = Vector2.Normalize(toTarget);
            }
            Vector2 displacement = Hero.ComputeDisplacement(Position, target);
            bool isLeap = spell.Effect == SpellEffect.Leap || spell.Effect == SpellEffect.ShadowStep;
            // Spells of this hero's class that have skill info play a named override animation.
            // Other spells fall back to a timed generic clip, but only when no override is already
            // running.
            if (spell.OwnerClass == GetHeroClass() && Hero.GetSkillInfo(spell, out string animationName, out float animationSpeed, out bool loops)) {
                if (hasDirection) {
                    animator.UpdateDirection(displacement);
                }
                if (isLeap) {
                    Color flashColor = spell.Effect == SpellEffect.ShadowStep ? Hero.AssassinColor : Hero.EmberColor;
                    // Leap and ShadowStep start 0.08 s late through ScheduleAction, then start the
                    // lift arc. The isDead check skips the leap if the hero died in the meantime.
                    ScheduleAction(0.08f, () => {
                        if (isDead) {
                            return;
                        }
                        animator.PlayOverride(animationName, animationSpeed, loops);
                        leapTime = 0f;
                        leapColor = flashColor;
                    });
                } else {
                    animator.PlayOverride(animationName, animationSpeed, loops);
                }
            } else if (!animator.HasOverride()) {
                // Clip durations in seconds per effect. Anything not listed uses 0.4.
                float duration;
                switch (spell.Effect) {
                    case SpellEffect.Cleave:
                        duration = 0.22f;
                        break;
                    case SpellEffect.Smite:
                    case SpellEffect.Volley:
                        duration = 0.25f;
                        break;
                    case SpellEffect.Pierce:
                        duration = 0.2f;
                        break;
                    case SpellEffect.Stab:
                        duration = 0.18f;
                        break;
                    default:
                        duration = 0.4f;
                        break;
                }
                if (hasDirection) {
                    animator.PlayRandomClipFacing(displacement, duration);
                } else {
                    animator.PlayRandomClip();
                }
                lastAttackTime = now;
            }

            // Effects not listed below add no status. FlameWhirl and Inferno get radius floors of
            // 220 and 300.
            float radius = ScaleRadius(spell.Radius);
            switch (spell.Effect)
            {
                case SpellEffect.BladeStorm:
                    AddStatus(spell.Effect, spell.Duration, radius);
                    break;
                case SpellEffect.FlameWhirl:
                    AddStatus(spell.Effect, spell.Duration, Math.Max(220f, radius));
                    break;
                case SpellEffect.Inferno:
                    AddStatus(spell.Effect, spell.Duration, Math.Max(300f, radius));
                    break;
                case SpellEffect.Blessing:
                case SpellEffect.ShadowVeil:
                case SpellEffect.BattleCry:
                case SpellEffect.Immolate:
                case SpellEffect.Charge:
                case SpellEffect.Empower:
                case SpellEffect.MirrorImage:
                case SpellEffect.Berserk:
                case SpellEffect.Thunder:
                case SpellEffect.Frenzy:
                    AddStatus(spell.Effect, spell.Duration, radius);
                    break;
            }
            // Every successful cast records a cooldown entry, even for effects that add no status.
            TrackCooldown(spell, Hero.GetAbilityDuration(spell), now);
        }

        /// <summary>
        /// Each BonusAbilityRadius trait adds 15%. Once the world is ready the radius is raised to
        /// max(radius × 1.75, 750). For example, radius 200 with two traits gives 750 × 1.3 = 975
        /// when ready, and 200 × 1.3 = 260 before.
        /// </summary>
        private float ScaleRadius(float radius)
        {
            float bonus = 1f + (0.15f * global::Game.Core.CountTraitInstances(itemList, EvvaBex.ItemTrait.BonusAbilityRadius));
            return (MainGame.Instance().IsWorldReady() ? Math.Max(radius * 1.75f, 750f) : radius) * bonus;
        }

        /// <summary>
        /// A short facing clip toward direction. It is skipped when dead, during an override or for
        /// a zero vector.
        /// </summary>
        internal void Nudge(Vector2 direction, float duration) {
            if (isDead || animator.HasOverride() || direction == Vector2.Zero) {
                return;
            }
            animator.PlayRandomClipFacing(Hero.ComputeDisplacement(Position, Position + direction), duration);
            lastAttackTime = MainGame.Instance().Elapsed().TotalSeconds;
            facing = direction;
        }

        /// <summary>
        /// Shots start 40 units ahead along direction. Update scales movement by direction's
        /// length, so a non-unit direction changes the real speed. At 160 live projectiles, or when
        /// IsOffPath is true, nothing is added.
        /// </summary>
        internal void EmitProjectile(Vector2 direction, float speed, float range, float scale, Color? tint) {
            if (isDead || direction == Vector2.Zero) {
                return;
            }
            if (projectiles.Count >= 160) {
                return;
            }
            if (MainGame.Instance().IsOffPath(this)) {
                return;
            }
            projectiles.Add(new Projectile {
                Position = Position + (direction * 40f),
                Velocity = direction,
                Speed = speed,
                Range = range,
                Scale = scale,
                Tint = tint
            });
        }

        /// <summary>
        /// Spreads count shots evenly around a circle, alternating the two colours. For example, 10
        /// shots are 36° apart; a count of 0 adds nothing.
        /// </summary>
        internal void SpawnRing(int count, float startAngle, float range) {
            if (isDead) {
                return;
            }
            for (int i = 0; i < count; i++) {
                float angle = startAngle + (2f * MathF.PI * i / count);
                EmitProjectile(new Vector2(MathF.Cos(angle), MathF.Sin(angle)), 2300f, range, 1.1f, i % 2 == 0 ? Hero.AssassinColor : Hero.BloodColor);
            }
        }

        /// <summary>
        /// A half-sine arc over 0.42 s, peaking at 190 units 0.21 s into the leap.
        /// </summary>
        private float LeapHeight() {
            if (leapTime >= 0f) {
                return MathF.Sin(MathHelper.Clamp(leapTime / 0.42f, 0f, 1f) * MathF.PI) * 190f;
            }
            return 0f;
        }

        /// <summary>
        /// A non-positive duration is ignored. An existing status of the same kind is replaced, not
        /// stacked, so a recast restarts its timer and radius, and its zeroed pulse timers make the
        /// first tick fire immediately.
        /// </summary>
        private void AddStatus(SpellEffect kind, float duration, float radius) {
            if (duration <= 0f) {
                return;
            }
            for (int i = 0; i < statusEffects.Count; i++) {
                if (statusEffects[i].Kind == kind) {
                    statusEffects.RemoveAt(i);
                    break;
                }
            }
            statusEffects.Add(new StatusEffect {
                Kind = kind,
                timeLeft = duration,
                radius = radius
            });
        }

        private bool HasStatus(SpellEffect kind) {
            for (int i = 0; i < statusEffects.Count; i++) {
                if (statusEffects[i].Kind == kind) {
                    return true;
                }
            }
            return false;
        }

        private float GetSpeedScale() {
            return speedScale;
        }

        /// <summary>
        /// ShadowVeil overrides the colour with purple and halves whatever alpha the caller passed
        /// in.
        /// </summary>
        private void ApplyStatusTint(ref Color color, ref float alpha) {
            if (!HasStatus(SpellEffect.ShadowVeil)) {
                return;
            }
            color = new Color(150, 90, 220);
            alpha *= 0.5f;
        }

        /// <summary>
        /// Draws two clones, one on each side, each as a glow pass slightly larger and 3 units
        /// lower, then the body in a shadow tint that pulses at 6 radians per second.
        /// </summary>
        private void DrawShadowClones(SpriteBatch spriteBatch, float scale) {
            if (!HasStatus(SpellEffect.MirrorImage)) {
                return;
            }
            (Texture2D texture, FrameCache frames, int row) = animator.GetFrameInfo();
            if (texture == null || frames == null || texture.IsDisposed) {
                return;
            }
            float pulse = 0.5f + (0.5f * MathF.Sin((float)MainGame.Instance().Elapsed().TotalSeconds * 6f));
            for (int side = -1; side <= 1; side += 2) {
                Vector2 clonePosition = ClonePosition(side);
                Vector2 drawPosition = global::Game.Camera.ProjectionEnabled ? global::Game.Camera.Project(clonePosition.X, clonePosition.Y) : clonePosition;
                SpriteAnimator.DrawFrame(spriteBatch, texture, frames, row, drawPosition + new Vector2(0f, 3f), scale * 1.02f, Hero.GlowColor * 0.75f, 1f);
                SpriteAnimator.DrawFrame(spriteBatch, texture, frames, row, drawPosition, scale, Color.Lerp(Hero.ShadowColor, Color.White, 0.2f * pulse) * 0.85f, 1f);
            }
        }

        /// <summary>
        /// Offsets 150 units sideways and 40 units behind the facing direction. A near-zero facing
        /// falls back to +X.
        /// </summary>
        private Vector2 ClonePosition(int side) {
            Vector2 forward = facing.LengthSquared() > 0.001f ? Vector2.Normalize(facing) : new Vector2(1f, 0f);
            Vector2 sideways = new Vector2(-forward.Y, forward.X);
            return Position + (sideways * side * 150f) - forward * 40f;
        }

        /// <summary>
        /// Each frame this ages slashes, runs due callbacks, updates the highlight and the leap,
        /// handles channel visuals, ticks statuses and eases speedScale, then updates cooldowns.
        /// </summary>
        private void UpdateEffects(float dt) {
            MainGame game = MainGame.Instance();
            ParticleSystem particles = game.Particles();
            Random random = game.Rng;
            for (int i = slashEffects.Count - 1; i >= 0; i--)
            {
                slashEffects[i].Elapsed += dt;
                if (slashEffects[i].Elapsed >= slashEffects[i].Duration) {
                    slashEffects.RemoveAt(i);
                }
            }
            // Death discards pending callbacks, statuses and cooldowns and resets every transient
            // visual, so nothing resumes after respawn.
            if (isDead) {
                delayedActions.Clear();
                statusEffects.Clear();
                cooldowns.Clear();
                if (animator.HasOverride()) {
                    animator.ClearOverride();
                }

                leapTime = -1f;
                speedScale = 1f;
                highlightAlpha = 0f;
                wasChanneling = false;
                return;
            }
            // Each entry is removed before its callback runs, so a callback that schedules new
            // actions only appends behind the backward loop and is not run this frame.
            for (int i = delayedActions.Count - 1; i >= 0; i--)
            {
                DelayedCallback callback = delayedActions[i];
                callback.Delay -= dt;
                if (callback.Delay > 0f)
                {
                    delayedActions[i] = callback;
                }
                else
                {
                    delayedActions.RemoveAt(i);
                    callback.Callback();
                }
            }
            // Computed after callbacks have run, so a leap started by a callback this frame
            // already uses it.
            bool hidden = IsConcealed();
            UpdateHighlight(dt);
            if (leapTime >= 0f) {
                leapTime += dt;
                if (!hidden)
                {
                    particles?.SpawnGlowingExplosionParticles(Position, 2, leapColor, 0.5f);
                }
                if (leapTime >= 0.42f)
                {
                    leapTime = -1f;
                }
            }
            bool channeling = IsChanneling();
            // Sparks every 0.06 s while channeling, but only for heroes that are not targetable.
            // Targetable channelers are fully hidden.
            if (channeling && !IsTargetable() && particles != null) {
                channelSparkTimer -= dt;
                if (channelSparkTimer <= 0f) {
                    channelSparkTimer = 0.06f;
                    for (int i = 0; i < 3; i++) {
                        Vector2 offset = new Vector2((float)(random.NextDouble() - 0.5) * 130f, (float)(random.NextDouble() - 0.5) * 130f);
                        particles.SpawnCustomParticle(Position + offset, new Vector2(0f, -70f) + (offset * 0.3f), 0.5f, i == 0 ? Hero.AssassinColor : Hero.BloodColor, 4f + (4f * (float)random.NextDouble()), 1f, 0f);
                    }
                }
            }
            // The falling edge of a channel plays an implosion unless the hero can be targeted.
            if (wasChanneling && !channeling && !game.CanTarget(this))
            {
                particles?.SpawnImplosion(Position, 200f, 16, Hero.BloodColor);
                particles?.SpawnGlowingSpiralParticles(Position, 10, Hero.AssassinColor, 0.9f);
            }
            wasChanneling = channeling;
            float targetScale = 1f;
            // targetScale ends as the largest boost among active statuses: 1.6 for Charge, 1.45
            // for BattleCry, otherwise 1. Each status is a struct, so the edited copy must be
            // written back.
            for (int i = statusEffects.Count - 1; i >= 0; i--)
            {
                StatusEffect status = statusEffects[i];
                status.timeLeft -= dt;
                status.pulseTimer -= dt;
                status.secondaryTimer -= dt;
                if (status.Kind == SpellEffect.Charge)
                {
                    targetScale = Math.Max(targetScale, 1.6f);
                }
                else if (status.Kind == SpellEffect.BattleCry)
                {
                    targetScale = Math.Max(targetScale, 1.45f);
                }
                TickStatus(ref status, hidden, particles, random);
                if (status.timeLeft > 0f)
                {
                    statusEffects[i] = status;
                }
                else
                {
                    statusEffects.RemoveAt(i);
                    EndStatus(status, hidden, particles);
                }
            }
            // Eases toward targetScale at rate 10 per second. At dt 0.016 about 15% of the gap
            // closes per frame.
            speedScale += (targetScale - speedScale) * (1f - MathF.Exp(-dt * 10f));
            UpdateCooldowns(dt);
        }

        /// <summary>
        /// Most cases reset pulseTimer only when they actually spawn particles. While hidden or
        /// without a particle system the timer stays at or below zero, so the first visible frame
        /// fires at once. BladeStorm always resets, and it fires its projectile ring even when
        /// hidden.
        /// </summary>
        private void TickStatus(ref StatusEffect status, bool hidden, ParticleSystem particles, Random random) {
            switch (status.Kind) {
                case SpellEffect.BladeStorm:
                    if (status.pulseTimer <= 0f)
                    {
                        status.pulseTimer = 0.35f;
                        status.angle += 0.37f;
                        // Each 0.35 s pulse turns the ring by 0.37 radians and fires 10 shots with
                        // at least 300 range.
                        SpawnRing(10, status.angle, Math.Max(300f, status.radius));
                        if (!hidden && particles != null) {
                            particles.SpawnShockwaveRing(Position, 180f, Hero.AssassinColor, 0.3f, 6f);
                        }
                    }
                    break;
                case SpellEffect.Frenzy:
                    if (status.pulseTimer <= 0f && !hidden && particles != null) {
                        status.pulseTimer = 0.12f;
                        particles.SpawnGlowingUpwardParticles(Position, 3, Hero.AssassinColor, 1.2f);
                        particles.SpawnGlowingExplosionParticles(Position + new Vector2((float)(random.NextDouble() * 150.0 - 75.0), (float)(random.NextDouble() * 150.0 - 75.0)), 2, Hero.BloodColor, 0.6f);
                    }
                    break;
                case SpellEffect.BattleCry:
                    if (status.pulseTimer <= 0f && !hidden && particles != null) {
                        status.pulseTimer = 0.15f;
                        particles.SpawnGlowingUpwardParticles(Position, 4, Hero.WarriorColor, 1.3f);
                        particles.SpawnGlowingExplosionParticles(Position + new Vector2((float)(random.NextDouble() * 160.0 - 80.0), (float)(random.NextDouble() * 160.0 - 80.0)), 2, Hero.EmberColor, 0.6f);
                    }
                    break;
                case SpellEffect.Berserk:
                    if (status.pulseTimer <= 0f && !hidden && particles != null) {
                        status.pulseTimer = 0.12f;
                        particles.SpawnGlowingUpwardParticles(Position, 3, Hero.WarriorColor, 1.2f);
                        particles.SpawnParticles(Position + new Vector2((float)(random.NextDouble() * 120.0 - 60.0), (float)(random.NextDouble() * 120.0 - 60.0)), 2, new Color(200, 30, 50), 0.6f);
                    }
                    break;
                case SpellEffect.Charge:
                    {
                        // The dust ring is wider once the world is ready. The main ring pulses
                        // every 0.5 s and flame jets every 0.2 s, each on its own timer.
                        float ringRadius = MainGame.Instance().IsWorldReady() ? 420f : 280f;
                        Color dustColor = new Color(210, 175, 110);
                        if (status.pulseTimer <= 0f)
                        {
                            status.pulseTimer = 0.5f;
                            if (!hidden)
                            {
                                particles?.SpawnShockwaveRing(Position, ringRadius, dustColor, 0.45f, 9f);
                                particles?.SpawnUpwardParticles(Position, 8, dustColor, 1.4f, 1f);
                            }
                        }
                        if (status.secondaryTimer <= 0f) {
                            status.secondaryTimer = 0.2f;
                            if (!hidden && particles != null) {
                                particles.SpawnFlameJet(Position, 4);
                            }
                        }
                        break;
                    }
                case SpellEffect.Immolate:
                    if (status.pulseTimer <= 0f && !hidden && particles != null) {
                        status.pulseTimer = 0.15f;
                        Color color = new Color(255, 140, 60);
                        for (int i = 0; i < 3; i++)
                        {
                            float angle = (float)(random.NextDouble() * 6.2831854820251465);
                            Vector2 position = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 140f;
                            particles.SpawnCustomParticle(position, new Vector2(0f, -60f), 0.4f, color, 6f, 1f, 0f);
                        }
                    }
                    break;
                case SpellEffect.Thunder:
                    if (status.pulseTimer <= 0f && !hidden && particles != null) {
                        status.pulseTimer = 0.09f;
                        // A lightning arc appears in about one of four 0.09 s pulses.
                        if (random.NextDouble() < 0.25) {
                            particles.SpawnLightningArc(Position + new Vector2(0f, -120f), Position + new Vector2(((float)random.NextDouble() - 0.5f) * 280f, -30f), Hero.HolyColor, 1f);
                        }
                    }
                    break;
                case SpellEffect.Inferno:
                    {
                        Color fireColor = new Color(255, 150, 70);
                        if (status.pulseTimer <= 0f)
                        {
                            // Inferno implodes and rings once per second over its scaled radius,
                            // with finer embers every 0.12 s on the secondary timer.
                            status.pulseTimer = 1f;
                            if (!hidden)
                            {
                                particles?.SpawnImplosion(Position, status.radius, 30, fireColor);
                                particles?.SpawnShockwaveRing(Position, status.radius, fireColor, 0.45f, 8f);
                            }
                        }
                        if (status.secondaryTimer <= 0f) {
                            status.secondaryTimer = 0.12f;
                            if (!hidden && particles != null) {
                                particles.SpawnGlowingUpwardParticles(Position, 4, fireColor, 1.2f);
                                particles.SpawnGlowingParticles(Position, 2, Color.White, 0.6f);
                            }
                        }
                        break;
                    }
                case SpellEffect.Empower:
                    if (status.pulseTimer <= 0f && !hidden && particles != null) {
                        status.pulseTimer = 0.1f;
                        Color classColor = Hero.GetClassColor(GetHeroClass());
                        float angle = (float)(random.NextDouble() * 6.2831854820251465);
                        particles.SpawnCustomParticle(Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 90f, new Vector2(0f, -140f), 0.35f, classColor, 5f, 1f, 0f);
                        particles.SpawnGlowingParticles(Position, 2, Color.Lerp(classColor, Color.White, 0.5f), 0.5f);
                    }
                    break;
                case SpellEffect.FlameWhirl:
                    if (status.pulseTimer <= 0f)
                    {
                        status.pulseTimer = 0.25f;
                        if (!hidden && particles != null) {
                            // The spin follows the game clock rather than the status, so the
                            // spokes keep rotating between 0.25 s pulses.
                            float spin = (float)MainGame.Instance().Elapsed().TotalSeconds * 9f;
                            for (int i = 0; i < 6; i++)
                            {
                                float angle = spin + (6.2831855f * i / 6f);
                                Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                                particles.SpawnTracerLine(Position + direction * 40f, Position + direction * status.radius, i % 2 == 0 ? Color.White : Hero.EmberColor, 7);
                            }
                            particles.SpawnShockwaveRing(Position, status.radius, Hero.EmberColor, 0.3f, 6f);
                        }
                    }
                    break;
                case SpellEffect.Blessing:
                    if (status.pulseTimer <= 0f && !hidden && particles != null) {
                        status.pulseTimer = 0.1f;
                        for (int i = 0; i < 8; i++)
                        {
                            float angle = (float)(random.NextDouble() * 6.2831854820251465);
                            Vector2 position = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 150f;
                            particles.SpawnCustomParticle(position, new Vector2(0f, -40f), 0.5f, new Color(255, 235, 150), 5f, 1f, 0f);
                        }
                    }
                    break;
                case SpellEffect.ShadowVeil:
                    if (status.pulseTimer <= 0f && !hidden && particles != null) {
                        status.pulseTimer = 0.05f;
                        for (int i = 0; i < 4; i++)
                        {
                            Vector2 displacement = new Vector2((float)(random.NextDouble() - 0.5) * 140f, (float)(random.NextDouble() - 0.5) * 140f);
                            particles.SpawnCustomParticle(Position + displacement, new Vector2(0f, -60f) + (displacement * 0.4f), 0.45f, i % 2 == 0 ? Hero.GlowColor : Hero.ShadowColor, 5f + (4f * (float)random.NextDouble()), 1f, 0f);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// BladeStorm clears the animation override even when hidden. Every closing visual is
        /// skipped while hidden.
        /// </summary>
        private void EndStatus(StatusEffect status, bool hidden, ParticleSystem particles) {
            if (status.Kind == SpellEffect.BladeStorm) {
                animator.ClearOverride();
            }
            if (hidden) {
                return;
            }
            switch (status.Kind) {
                case SpellEffect.ShadowVeil:
                    particles?.SpawnImplosion(Position, 200f, 16, Hero.ShadowColor);
                    particles?.SpawnGlowingSpiralParticles(Position, 10, Hero.ShadowColor, 0.9f);
                    break;
                case SpellEffect.Immolate:
                    {
                        Color fireColor = new Color(255, 140, 60);
                        float novaRadius = MainGame.Instance().IsWorldReady() ? 650f : 320f;
                        Hero.PlayExplosionEffect(Position, fireColor, 2f);
                        particles?.SpawnNovaPulse(Position, novaRadius, fireColor, 70, 480f, 36, 1.2f);
                        particles?.SpawnFireNova(Position, novaRadius, 60);
                        Hero.SpawnRadialBurst(Position, novaRadius, fireColor);
                        break;
                    }
                case SpellEffect.Frenzy:
                    particles?.SpawnNovaPulse(Position, 300f, Hero.AssassinColor, 40, 420f, 24, 1f);
                    break;
                case SpellEffect.Berserk:
                    Hero.PlayExplosionEffect(Position, Hero.WarriorColor, 2f);
                    particles?.SpawnNovaPulse(Position, 420f, Hero.WarriorColor, 70, 500f, 36, 1.2f);
                    particles?.SpawnShockwaveRing(Position, 480f, Hero.WarriorColor, 0.6f, 14f);
                    break;
                case SpellEffect.Inferno:
                    {
                        Color fireColor = new Color(255, 150, 70);
                        Hero.PlayExplosionEffect(Position, fireColor, 2.4f);
                        particles?.SpawnNovaPulse(Position, status.radius, fireColor, 80, 520f, 40, 1.3f);
                        particles?.SpawnFireNova(Position, status.radius, 70);
                        particles?.SpawnDivinePillar(Position, 40, Color.White, fireColor, 620f, 70f);
                        Hero.SpawnRadialBurst(Position, status.radius, fireColor);
                        break;
                    }
                case SpellEffect.MirrorImage:
                    particles?.SpawnImplosion(ClonePosition(-1), 200f, 16, Hero.ShadowColor);
                    particles?.SpawnImplosion(ClonePosition(1), 200f, 16, Hero.ShadowColor);
                    break;
            }
        }

        /// <summary>
        /// Ramps from 0 to 1 over the first 0.5 s of highlighting.
        /// </summary>
        private float HighlightPulse() {
            return MathHelper.Clamp(highlightTime / 0.5f, 0f, 1f);
        }

        /// <summary>
        /// Fades in over 0.16 s while the local hero targets this owner and fades out over 0.3 s
        /// otherwise. The pulse restarts when the fade starts from nothing or when shieldEndTime
        /// changes.
        /// </summary>
        private void UpdateHighlight(float dt) {
            Hero localHero = MainGame.Instance().Hero;
            if (localHero != null && localHero.IsTargetingId(ownerIndex))
            {
                if (highlightAlpha <= 0.001f || shieldEndTime != lastShieldTime)
                {
                    highlightTime = 0f;
                }

                lastShieldTime = shieldEndTime;
                highlightTime += dt;
                highlightAlpha = Math.Min(1f, highlightAlpha + (dt / 0.16f));
            }
            else
            {
                highlightAlpha = Math.Max(0f, highlightAlpha - (dt / 0.3f));
            }
        }

        /// <summary>
        /// Reuses the entry with the same spell Id, so a recast restarts its timer. When the list
        /// is full, the first untimed entry is evicted; if there is none, the oldest at index 0 is
        /// removed.
        /// </summary>
        private void TrackCooldown(SpellData spell, float duration, double now)
        {
            AbilityCooldown cooldown = null;
            for (int i = 0; i < cooldowns.Count; i++)
            {
                if (cooldowns[i].Ability.Id == spell.Id)
                {
                    cooldown = cooldowns[i];
                    break;
                }
            }
            if (cooldown == null)
            {
                if (cooldowns.Count >= MaxCooldownSlots)
                {
                    int index = 0;
                    for (int i = 0; i < cooldowns.Count; i++)
                    {
                        if (!cooldowns[i].isTimed)
                        {
                            index = i;
                            break;
                        }
                    }
                    cooldowns.RemoveAt(index);
                }
                cooldown = new AbilityCooldown
                {
                    abilityName = spell.Title.ToUpperInvariant()
                };
                cooldowns.Add(cooldown);
            }
            cooldown.Ability = spell;
            cooldown.startTime = now;
            cooldown.isTimed = (duration > 0f);
            cooldown.duration = (cooldown.isTimed ? duration : DefaultCooldownDisplay);
            // Setting -1 forces DrawCooldowns to rebuild the label on its next call.
            cooldown.lastTenths = -1;
        }

        /// <summary>
        /// Removes expired entries, then eases each entry's slot toward its list index, so the
        /// panels slide up when one disappears.
        /// </summary>
        private void UpdateCooldowns(float dt)
        {
            if (cooldowns.Count == 0)
            {
                return;
            }
            double now = MainGame.Instance().Elapsed().TotalSeconds;
            for (int i = cooldowns.Count - 1; i >= 0; i--)
            {
                AbilityCooldown cooldown = cooldowns[i];
                // A Vanish entry lives exactly as long as the channel. It is removed when
                // channeling stops, and its duration follows channelEndTime while the channel is
                // extended.
                if (cooldown.Ability.Effect == SpellEffect.Vanish)
                {
                    if (!IsChanneling())
                    {
                        cooldowns.RemoveAt(i);
                        continue;
                    }
                    cooldown.duration = (float)(channelEndTime - cooldown.startTime);
                }
                if (now - cooldown.startTime >= cooldown.duration)
                {
                    cooldowns.RemoveAt(i);
                }
            }
            for (int i = 0; i < cooldowns.Count; i++)
            {
                AbilityCooldown cooldown = cooldowns[i];
                if (!cooldown.slotInitialized)
                {
                    cooldown.slot = i;
                    cooldown.slotInitialized = true;
                }
                else
                {
                    // At rate 14 per second and dt 0.016, about 20% of the gap closes per frame. A
                    // new entry snaps straight to its index.
                    cooldown.slot += (i - cooldown.slot) * (1f - MathF.Exp(-dt * 14f));
                }
            }
        }

        /// <summary>
        /// Panels are anchored a fixed distance above the lane line under the hero. Entries with no
        /// time left are skipped, not drawn.
        /// </summary>
        private void DrawCooldowns(SpriteBatch spriteBatch, Vector2 position)
        {
            if (cooldowns.Count == 0)
            {
                return;
            }
            MainGame game = MainGame.Instance();
            Texture2D pixel = game.pixelTexture2.Pixel();
            SpriteFont font = game.AltFont ?? game.Font;
            if (pixel == null || font == null)
            {
                return;
            }
            bool useAltFont = font != game.Font;
            double now = game.Elapsed().TotalSeconds;
            Vector2 anchor = new Vector2(position.X, global::Game.HealthBar.ShiftByThree(Hero.GetLaneY(position)) - 10f);

            foreach (AbilityCooldown cooldown in cooldowns)
            {
                float elapsed = (float)(now - cooldown.startTime);
                float remaining = cooldown.duration - elapsed;
                if (remaining <= 0f)
                {
                    continue;
                }
                if (cooldown.isTimed)
                {
                    // Rounds remaining time up to tenths and rebuilds the label only when that
                    // count changes. For example, 2.34 s gives 24 and reads 2, separator, 4,
                    // suffix. Untimed entries never get a label here.
                    int tenths = Math.Max(0, (int)MathF.Ceiling(remaining * 10f));
                    if (tenths != cooldown.lastTenths)
                    {
                        cooldown.lastTenths = tenths;
                        cooldown.label = (tenths / 10).ToString() + Localization.LocalizedText.DecimalSeparator() + (tenths % 10).ToString() + Localization.LocalizedText.SecondsSuffix();
                    }
                }
                Texture2D icon = null;
                game.pixelTexture2.SpellIcons()?.TryGetValue(cooldown.Ability.Id, out icon);
                // Wrapping at one hour keeps the float clock small enough to stay precise for
                // animation.
                global::Game.HudPanel.DrawPanel(spriteBatch, pixel, font, useAltFont, icon, cooldown.abilityName, cooldown.label, Hero.GetClassColor(cooldown.Ability.OwnerClass), anchor, cooldown.slot, elapsed, remaining, cooldown.duration, cooldown.isTimed, (float)(now % 3600.0));
            }
        }

        /// <summary>
        /// A single shot or synced trail projectile. Age is distance travelled; Range is the
        /// distance limit; trail holds the recent positions used for the beam tail.
        /// </summary>
        private class Projectile
        {
            public ushort Id;
            public bool isTrail;
            public bool isActive;
            public Vector2 Position;
            public Vector2 Velocity;
            public float Age;
            public float Speed;
            public bool isGlowing;
            public float Curve;
            public Color? Tint;
            public bool Collides;
            public int bounceCount;
            public float Range = ProjectileRange;
            public float Scale = 1f;
            public readonly List<Vector2> trail = new List<Vector2>();
        }

        /// <summary>
        /// Mutable per-ability panel state. slot is a fractional list position used for sliding,
        /// and lastTenths caches the value the label was built from.
        /// </summary>
        private class AbilityCooldown
        {
            public SpellData Ability;
            public double startTime;
            public float duration;
            public bool isTimed;
            public float slot;
            public bool slotInitialized;
            public string label;
            public string abilityName;
            public int lastTenths = -1;
        }

        /// <summary>
        /// A value type, so every loop that edits one copies it, changes it and stores it back at
        /// its index.
        /// </summary>
        private struct StatusEffect
        {
            public SpellEffect Kind;
            public float timeLeft;
            public float pulseTimer;
            public float secondaryTimer;
            public float radius;
            public float angle;
        }

        /// <summary>
        /// A value type. Callers decrement Delay on a copy and write it back, and the callback runs
        /// once Delay reaches zero.
        /// </summary>
        private struct DelayedCallback
        {
            public float Delay;
            public Action Callback;
        }
    }
}
