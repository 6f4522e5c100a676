/*
 * Turns a building into a hovering combat unit: the constructor clones the building into Body and
 * points Body.Profile back at the seeker, which then owns movement and drawing while Body supplies
 * health, team, range, reload and the attacks themselves. Each frame, Update raises the unit
 * toward full hover height and refreshes its targets every half second. It then walks a cached
 * path toward the target or back home, fires through Body when reloaded and high enough, pushes
 * away from nearby seekers, updates tilt, dust and trail, and copies its position into Body before
 * Body.Update runs. DrawBase, Draw and DrawBody all pass the same on-map check; they read the
 * clock, hover height, tilt and trail that only Update advances.
 */
using System;
using System.Collections.Generic;
using EvvaBex.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AutoBuilder = Menus.AutoBuilder;
using Building = App.Rendering.Building;
using Enemy = Effects2.Enemy;
using FloatingTextManager = Menus.FloatingTextManager;
using IsoGrid = Effects2.IsoGrid;
using ItemDefinition = Items.ItemDefinition;
using Projectile = Effects2.Projectile;
using StringTable = App.Strings.StringTable;
using TileKind = Effects2.TileKind;
using TimeFormatter = Effects2.TimeFormatter;

namespace Core
{
    /// <summary>
    /// One instance per flying unit. Seeker keeps the movement, targeting and visual state, while
    /// the wrapped Body does the combat work and holds health.
    /// </summary>
    public class Seeker
    {
        /// <summary>
        /// Holds the result of building.Clone(). IsAlive follows its health, Team is its Group, and
        /// SyncBody rewrites its position, tile and orbit radius every frame.
        /// </summary>
        internal Building Body;
        /// <summary>
        /// World coordinates. Screen coordinates come from IsoGrid.WorldToScreen when isometric
        /// mode is on, and equal the world position otherwise.
        /// </summary>
        public Vector2 Position;

        private const float MaxHoverHeight = 160f;
        private const float TopOffset = 55f;
        private const float RiseSpeed = 130f;
        private const float RetargetInterval = 0.5f;
        private const float SeparationDistance = 130f;
        private const float SearchRadius = 1200f;

        /// <summary>
        /// Set once to the spawn point. When no target exists, Update steers back here if the
        /// seeker is more than 1.2 tiles away.
        /// </summary>
        private Vector2 homePosition;

        /// <summary>
        /// DustColor is used for the intro burst and the periodic dust. Own, Ally and Hostile are
        /// returned by TeamColor. The three Card colors paint DrawStatsCard.
        /// </summary>
        private static readonly Color DustColor = new Color(150, 138, 120);
        private static readonly Color OwnColor = new Color(90, 255, 130);
        private static readonly Color AllyColor = new Color(90, 170, 255);
        private static readonly Color HostileColor = new Color(255, 140, 0);
        private static readonly Color CardBackground = new Color(10, 16, 30);
        private static readonly Color CardAccent = new Color(64, 132, 222);
        private static readonly Color CardHighlight = new Color(120, 205, 255);

        /// <summary>
        /// Per-instance offset into the bob and idle-tilt sine waves, so that seekers spawned
        /// together do not move in step.
        /// </summary>
        private readonly float phase;
        private float tilt;
        /// <summary>
        /// Screen-space velocity, low-pass filtered in UpdateMotion. It drives the lean angle and
        /// decides whether trail sparks are emitted.
        /// </summary>
        private Vector2 smoothedVelocity;
        private const float BobAmplitude = 15f;
        /// <summary>
        /// The first UpdateMotion call has no previous position, so hasLastScreenPosition skips the
        /// velocity estimate that frame instead of measuring a jump from the origin.
        /// </summary>
        private Vector2 lastScreenPosition;
        private bool hasLastScreenPosition;
        private float dustTimer;
        private bool spawnedIntro;
        /// <summary>
        /// DrawBase reads this flag and IsTargeted; when either is set, it draws the dashed height
        /// guide.
        /// </summary>
        internal bool IsHighlighted;
        private const int TrailLength = 14;
        /// <summary>
        /// Starts at 0 and rises at 130 per second up to 160. That takes about 1.23 s, and the 120
        /// needed to engage is reached after about 0.92 s.
        /// </summary>
        private float hoverHeight;
        /// <summary>
        /// Starts at 0, so the first Update retargets immediately and then every 0.5 s.
        /// </summary>
        private float retargetTimer;
        internal bool IsTargeted;
        private const float TrailInterval = 0.05f;
        /// <summary>
        /// At most one of targetSeeker, targetEnemy and targetBuilding is set by Retarget, with
        /// priority in that order.
        /// </summary>
        private Seeker targetSeeker;
        /// <summary>
        /// Ring buffer of 14 sparks written at trailIndex. An Age of float.MaxValue marks a slot as
        /// never used, and any Age of 0.8 or more is neither aged nor drawn.
        /// </summary>
        private readonly Seeker.Spark[] trail = new Seeker.Spark[14];
        private const float TrailLifetime = 0.8f;
        private int trailIndex;
        /// <summary>
        /// Stays -1 when no spawn position is given; Retarget restricts building targets to a lane
        /// only when this is 0 or more.
        /// </summary>
        private readonly int laneIndex = -1;
        private float trailTimer;
        /// <summary>
        /// The cached route is passed back into FindPath on each new search; pathIndex is the next
        /// waypoint to head for.
        /// </summary>
        private List<Enemy.PathNode> path;
        private int pathIndex;
        private float repathTimer;
        /// <summary>
        /// The target the cached path was computed for, compared with the current target to detect
        /// that it has moved too far.
        /// </summary>
        private Vector2 pathGoal;
        private const float MaxTilt = 0.3f;
        private const float RepathInterval = 1.5f;
        private const float BaseSpriteSize = 110f;
        private const float HeightScale = 0.00075f;
        /// <summary>
        /// 600 squared: if the target is more than 600 units from pathGoal, FollowPath searches
        /// again right away instead of waiting for the timer.
        /// </summary>
        private const float RepathDistanceSquared = 360000f;
        private const float ShadowSize = 34f;
        private const float DustInterval = 0.33f;
        /// <summary>
        /// Incremented once per construction and used only to spread phase values.
        /// </summary>
        private static int instanceCount = 0;
        private Enemy targetEnemy;
        private Building targetBuilding;

        public float HoverHeight
        {
            get
            {
                // Two sine waves with amplitudes 15 and 6.75 are scaled by HoverBlend, so there is
                // no bobbing at ground level. For example, at hoverHeight 80 the blend is 0.5 and
                // the bob stays within about ±10.9.
                return hoverHeight + this.HoverBlend * ((float)System.Math.Sin((double)(elapsed * 1.35f + this.phase)) * 15f + (float)System.Math.Sin((double)(elapsed * 0.47f + this.phase * 2f)) * 6.75f);
            }
        }

        private float HoverBlend
        {
            // Fraction of full hover height, from 0 to 1. It fades the bob in as the seeker rises.
            get { return MathHelper.Clamp(hoverHeight / 160f, 0f, 1f); }
        }

        public float VisualTop
        {
            // Top of the unit, 55 above the bobbing height. TakeHit uses it to place damage text
            // and to pass a height to the attacker's Detonate.
            get { return this.HoverHeight + 55f; }
        }

        public bool IsAlive
        {
            // A null Body counts as dead, so the update and draw methods return early for it.
            get { return Body != null && Body.HasHealth(); }
        }

        public int Team
        {
            get { return Body.Group; }
        }

        /// <summary>
        /// The speed is shared by all seekers. It is the active level's baseSpeed, or 400 when
        /// there is no session or level. UpdateMotion also uses it as the reference speed for lean.
        /// </summary>
        private static float MoveSpeed
        {
            get
            {
                if (GameSession.GetInstance()?.ActiveLevel == null)
                {
                    return 400f;
                }
                return GameSession.GetInstance().ActiveLevel.baseSpeed;
            }
        }

        /// <summary>
        /// Seconds accumulated only in Update while alive. It drives the bob, idle sway and
        /// thruster flames, so these freeze when updates stop.
        /// </summary>
        private float elapsed;

        /// <summary>
        /// The passed building is read only for Clone and, without a spawn position, for its
        /// center; later changes go to Body.
        /// </summary>
        internal Seeker(Building building, Vector2? spawnPosition = default)
        {
            Body = building.Clone();
            Body.Profile = this;
            this.Position = spawnPosition != null ? spawnPosition.Value : building.GetCenter2();
            // A lane cell is looked up only for explicit spawns; spawning at the building's own
            // center leaves laneIndex at -1.
            if (spawnPosition != null)
                this.laneIndex = GameSession.GetInstance().GetCellAt(spawnPosition.Value);
            this.homePosition = this.Position;
            // Multiplying by 0.739 and wrapping at 2π spreads the phases. For example, the third
            // seeker created (count 2) gets 1.478.
            this.phase = instanceCount++ * 0.739f % 6.2831855f;
            // Marking every slot with the largest age keeps empty slots out of both the aging loop
            // and DrawTrail, which test Age < 0.8.
            for (int index = 0; index < trail.Length; index++)
                trail[index].Age = float.MaxValue;
            // Body gets its position and tile before the first Update or draw reads them.
            this.SyncBody();
        }

        /// <summary>
        /// Copies seeker state into Body. With tile size 300 and position (450, 620), Body.Position
        /// becomes (420, 590) and the tile point (1, 2).
        /// </summary>
        private void SyncBody()
        {
            TileMap map = GameSession.GetInstance().Grid;

            // Falls back to a 300-unit tile when there is no grid, so the constructor still works
            // before a map exists.
            float tileSize = map != null ? map.GetTileSize() : 300;
            this.Body.Position = this.Position - new Vector2(tileSize * 0.1f, tileSize * 0.1f);
            // The float-to-int cast truncates toward zero, so positions between -1 tile and 0 also
            // map to tile 0.
            this.Body.TilePoint(new Point((int)(this.Position.X / tileSize), (int)(this.Position.Y / tileSize)));
            // The orbit radius tracks the bobbing height plus 55, the same value VisualTop
            // returns.
            this.Body.OrbitRadius = this.HoverHeight + 55f;
        }

        /// <summary>
        /// Hits on a dead seeker are ignored, so damage text and the death effects fire at most
        /// once.
        /// </summary>
        internal void TakeHit(long amount, Building attacker, bool critical)
        {
            if (!this.IsAlive)
                return;
            // The ResistedDamage call returns the damage actually dealt, and health is then reduced by
            // that amount. The death check below reads IsAlive again, so the explosion and the
            // attacker callback fire only on the hit that kills.
            long dealt = this.Body.ResistedDamage(amount, null);
            this.Body.MaxHealth(this.Body.MaxHealth() - dealt);
            // Damage text sits 25 above VisualTop; critical hits are drawn OrangeRed and others
            // Khaki.
            Vector2 hitPosition = Projectile.ApplyHeightOffset(this.Position, this.VisualTop + 25f);
            FloatingTextManager.Show($"{StringTable.Dl()}{GetHashCode()}", '\0', dealt, hitPosition, critical ? Color.OrangeRed : Color.Khaki, true, false, null, false, false, 1f, critical);
            if (!this.IsAlive)
            {
                // The death effect is two bursts at the hit point, 22 orange-red particles then 14
                // gray ones. The attacker may be null, and then no Detonate call is made.
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(hitPosition, 22, Color.OrangeRed, 1f);
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(hitPosition, 14, Color.Gray, 0.8f);
                attacker?.Detonate(this.Position, this.VisualTop);
            }
        }

        /// <summary>
        /// The order matters. Retarget runs before GetChaseTarget, so the chase uses fresh targets.
        /// Movement and Separate run before UpdateMotion, so the measured velocity includes this
        /// frame's move. SyncBody runs before Body.Update, so Body fires from the current position.
        /// </summary>
        internal void Update(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> blockedTiles, TileMap map, List<Seeker> seekers)
        {
            if (!this.IsAlive)
                return;
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.elapsed += dt;
            // Rising is linear and clamped. At 60 fps each frame adds about 2.17 until 160 is
            // reached.
            if (this.hoverHeight < 160f)
                this.hoverHeight = System.Math.Min(160f, this.hoverHeight + 130f * dt);
            this.retargetTimer -= dt;
            if (this.retargetTimer <= 0f)
            {
                this.Retarget(enemies, seekers);
                this.retargetTimer = 0.5f;
            }
            // The seeker stops closing in at 85% of the body's range. For example, a range of 500
            // gives 425. A hidden body is further capped at 80% of its scaled range.
            float engageRange = this.Body.EffectiveRange() * 0.85f;
            if (this.Body.IsHiddenState())
                engageRange = System.Math.Min(engageRange, this.Body.GetScaledRange() * 0.8f);
            // With a target, the seeker moves only while beyond engageRange, so it halts and fires
            // once close enough. Without a target, it returns home only when farther than 1.2
            // tiles (360 units on a 300-unit tile, compared squared as 129600).
            Vector2? chaseTarget = this.GetChaseTarget();
            if (chaseTarget != null)
            {
                if (Vector2.Distance(this.Position, chaseTarget.Value) > engageRange)
                    this.FollowPath(chaseTarget.Value, dt, map);
            }
            else if (Vector2.DistanceSquared(this.Position, this.homePosition) > map.GetTileSize() * 1.2f * (map.GetTileSize() * 1.2f))
                this.FollowPath(this.homePosition, dt, map);
            // Needs both a reloaded body and at least 120 of raw hover height (the bob is
            // ignored), so seekers do not attack while still lifting off.
            if (this.Body.IsReloaded() && this.hoverHeight >= 120f)
                this.TryEngage(enemies, engageRange);
            // Separation runs after path movement, so seekers standing on the same route spread
            // apart before the motion and body updates.
            this.Separate(seekers, dt);
            this.UpdateMotion(dt);
            this.SyncBody();
            // Recoil state is sampled before Body.Update, so the dissipation particles spawn only
            // on the frame the recoil ends.
            bool wasCharging = this.Body.IsRecoiling();
            this.Body.Update(gameTime, enemies, blockedTiles);
            if (wasCharging && !this.Body.IsRecoiling())
            {
                // The particle radius is 32% of the drawn sprite size: 46.08 in isometric mode and
                // 35.2 otherwise, at the bobbing height.
                float spriteSize = IsoGrid.IsometricEnabled ? 144f : BaseSpriteSize;
                GameSession.GetInstance().GetParticleSystem().SpawnEnergyDissipation(Projectile.ApplyHeightOffset(this.Position, this.HoverHeight), spriteSize * 0.32f, this.Body.GetElementColor(), 11);
            }
        }

        /// <summary>
        /// Picks one target by priority. First the nearest hostile seeker within 1200 units, then
        /// the nearest hostile enemy within 1200 units standing on a B tile, then the nearest
        /// hostile building, which has no distance limit. Each stage returns as soon as it finds
        /// something.
        /// </summary>
        private void Retarget(List<Enemy> enemies, List<Seeker> seekers)
        {
            // Dead targets are dropped first. Every branch below overwrites all three fields
            // anyway.
            if (this.targetSeeker != null && !this.targetSeeker.IsAlive)
                this.targetSeeker = null;
            if (this.targetEnemy != null && !this.targetEnemy.IsAlive())
                this.targetEnemy = null;
            if (this.targetBuilding != null && !this.targetBuilding.HasHealth())
                this.targetBuilding = null;
            // 1200 squared. Comparing squared distances avoids a square root per candidate.
            float searchRadiusSquared = 1440000f;
            Seeker nearestSeeker = null;
            float bestSeekerDistance = searchRadiusSquared;
            foreach (Seeker other in seekers)
            {
                // Skips itself, dead seekers and allies. A strict < keeps the first of two seekers
                // at equal distance.
                if (other != this && other.IsAlive && !AutoBuilder.AreAllies(other.Team, this.Team))
                {
                    float distance = Vector2.DistanceSquared(other.Position, this.Position);
                    if (distance < bestSeekerDistance)
                    {
                        bestSeekerDistance = distance;
                        nearestSeeker = other;
                    }
                }
            }

            if (nearestSeeker != null)
            {
                this.targetSeeker = nearestSeeker;
                this.targetEnemy = null;
                this.targetBuilding = null;
                return;
            }
            this.targetSeeker = null;

            TileMap map = GameSession.GetInstance().Grid;
            int tileSize = map.GetTileSize();
            // The map is kam's first two dimensions; enemies outside it fail the bounds test
            // below.
            int width = map.kam.GetLength(0);
            int height = map.kam.GetLength(1);
            Enemy nearestEnemy = null;
            float bestEnemyDistance = searchRadiusSquared;
            foreach (Enemy enemy in enemies)
            {
                // Enemies are matched against this team through their Lane value.
                if (enemy.IsAlive() && !AutoBuilder.AreAllies(enemy.Lane, this.Team))
                {
                    int tileX = (int)(enemy.Position.X / tileSize);
                    int tileY = (int)(enemy.Position.Y / tileSize);
                    if (tileX >= 0 && tileY >= 0 && tileX < width && tileY < height && map.kam[tileX, tileY] == TileKind.B)
                    {
                        float distance = Vector2.DistanceSquared(enemy.Position, this.Position);
                        if (distance < bestEnemyDistance)
                        {
                            bestEnemyDistance = distance;
                            nearestEnemy = enemy;
                        }
                    }
                }
            }
            if (nearestEnemy != null)
            {
                this.targetEnemy = nearestEnemy;
                this.targetBuilding = null;
                return;
            }
            this.targetEnemy = null;

            // Lane restriction applies only to lane-spawned seekers, and only while
            // HasPlayerAgents returns true.
            bool restrictToLane = this.laneIndex >= 0 && GameSession.GetInstance().HasPlayerAgents();
            Rectangle laneArea = default(Rectangle);
            Rectangle baseArea = default(Rectangle);
            float laneTileSize = 1f;
            if (restrictToLane)
            {
                laneTileSize = map.GetTileSize();
                laneArea = map.GetZones()[this.laneIndex].Bounds;
                // Teams 0 and above use GetCullArea as their extra base area; negative teams use
                // GetVisibleArea.
                baseArea = ((this.Team >= 0) ? map.GetCullArea() : map.GetVisibleArea());
            }
            Building nearestBuilding = null;
            float bestBuildingDistance = float.MaxValue;
            foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
            {
                // Buildings count only if they are alive, are not flagged IsDisabled, and are not
                // friendly. For team 0 and above they must also pass AutoBuilder.IsAutoTeam; a negative
                // team only goes after buildings of team 0 and above.
                if (building != null && building.HasHealth() && !building.IsDisabled && !AutoBuilder.AreAllies(building.Group, this.Team) && ((this.Team >= 0) ? AutoBuilder.IsAutoTeam(building.Group) : (building.Group >= 0)))
                {
                    if (restrictToLane)
                    {
                        // Building centers are converted to tile coordinates because the lane and
                        // base rectangles are tested with tile indices.
                        int tileX = (int)(building.GetCenter2().X / laneTileSize);
                        int tileY = (int)(building.GetCenter2().Y / laneTileSize);
                        if (!laneArea.Contains(tileX, tileY) && !baseArea.Contains(tileX, tileY))
                        {
                            continue;
                        }
                    }
                    float distance = Vector2.DistanceSquared(building.GetCenter2(), this.Position);
                    if (restrictToLane && laneArea.Contains((int)(building.GetCenter2().X / laneTileSize), (int)(building.GetCenter2().Y / laneTileSize)))
                    {
                        // Subtracting 1e12 ranks every lane building ahead of base-area buildings.
                        // For example, a lane building 2000 away scores about -1e12 and beats a
                        // base building 100 away (1e4).
                        distance -= 1E+12f;
                    }
                    if (distance < bestBuildingDistance)
                    {
                        bestBuildingDistance = distance;
                        nearestBuilding = building;
                    }
                }
            }
            // Null when no building qualifies; the seeker then idles and drifts home.
            this.targetBuilding = nearestBuilding;
        }

        /// <summary>
        /// Re-checks each target's liveness in the same priority as Retarget, because a target can
        /// die in the up to 0.5 s between retargets. It returns a copy of the target position, or
        /// null.
        /// </summary>
        private Vector2? GetChaseTarget()
        {
            if (this.targetSeeker != null && this.targetSeeker.IsAlive)
                return new Vector2(this.targetSeeker.Position.X, this.targetSeeker.Position.Y);
            if (this.targetEnemy != null && this.targetEnemy.IsAlive())
                return new Vector2(this.targetEnemy.Position.X, this.targetEnemy.Position.Y);
            if (this.targetBuilding != null && this.targetBuilding.HasHealth())
                return new Vector2(this.targetBuilding.GetCenter2().X, this.targetBuilding.GetCenter2().Y);
            return default(Vector2?);
        }

        /// <summary>
        /// Tries one attack per call. A targeted seeker in range is fired at and the reload reset.
        /// Otherwise the nearest hostile enemy in range on a B tile is attacked, even if it is not
        /// targetEnemy. Otherwise the target building in range is fired at and the reload reset.
        /// Returns whether any attack happened.
        /// </summary>
        private bool TryEngage(List<Enemy> enemies, float range)
        {
            float rangeSquared = range * range;
            if (this.targetSeeker != null && this.targetSeeker.IsAlive && Vector2.DistanceSquared(new Vector2(this.targetSeeker.Position.X, this.targetSeeker.Position.Y), this.Position) <= rangeSquared)
            {
                this.Body.FireAt(null, this.targetSeeker, 0f, null, null);
                this.Body.ResetReload();
                return true;
            }
            TileMap map = GameSession.GetInstance().Grid;
            int tileSize = map.GetTileSize();
            int width = map.kam.GetLength(0);
            int height = map.kam.GetLength(1);
            Enemy nearestEnemy = null;
            // Starting the best distance at range squared makes the range test and the nearest
            // search one comparison.
            float bestDistance = rangeSquared;
            foreach (Enemy enemy in enemies)
            {
                if (enemy.IsAlive() && !AutoBuilder.AreAllies(enemy.Lane, this.Team))
                {
                    float distance = Vector2.DistanceSquared(enemy.Position, this.Position);
                    // Negating > lets equal distances through, so an enemy exactly at range counts
                    // and a later enemy at the same distance replaces an earlier one.
                    if (!(distance > bestDistance))
                    {
                        int tileX = (int)(enemy.Position.X / tileSize);
                        int tileY = (int)(enemy.Position.Y / tileSize);
                        if (tileX >= 0 && tileY >= 0 && tileX < width && tileY < height && map.kam[tileX, tileY] == TileKind.B)
                        {
                            bestDistance = distance;
                            nearestEnemy = enemy;
                        }
                    }
                }
            }
            if (nearestEnemy != null)
            {
                // Passes the full enemy list as well as the chosen one.
                this.Body.AttackEnemies(nearestEnemy, enemies);
                return true;
            }
            if (this.targetBuilding != null && this.targetBuilding.HasHealth() && Vector2.DistanceSquared(new Vector2(this.targetBuilding.GetCenter2().X, this.targetBuilding.GetCenter2().Y), this.Position) <= rangeSquared)
            {
                this.Body.FireAt(this.targetBuilding, null, 0f, null, null);
                this.Body.ResetReload();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Used both for velocity tracking and as the draw anchor, so the lean follows on-screen
        /// motion in isometric mode.
        /// </summary>
        private Vector2 GetScreenPosition()
        {
            return IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(this.Position.X, this.Position.Y) : this.Position;
        }

        /// <summary>
        /// Updates the visual state: smoothed velocity, tilt, spark ages, and the intro, dust and
        /// trail particle spawns.
        /// </summary>
        private void UpdateMotion(float dt)
        {
            // Without this guard a zero dt would divide by zero in the velocity estimate.
            if (dt <= 0f)
                return;
            Vector2 screenPosition = this.GetScreenPosition();
            if (this.hasLastScreenPosition)
            {
                Vector2 velocity = (screenPosition - this.lastScreenPosition) / dt;
                // The blend factor is dt×8, clamped to 1. At 60 fps that is about 0.133, so
                // velocity settles over roughly a tenth of a second.
                this.smoothedVelocity = Vector2.Lerp(this.smoothedVelocity, velocity, MathHelper.Clamp(dt * 8f, 0f, 1f));
            }
            this.lastScreenPosition = screenPosition;
            this.hasLastScreenPosition = true;
            float speed = System.Math.Max(1f, MoveSpeed);
            // Counts as moving above 20% of MoveSpeed. At 400 that is 80 units per second,
            // compared squared as 6400.
            bool moving = this.smoothedVelocity.LengthSquared() > speed * 0.2f * (speed * 0.2f);
            float lean = MathHelper.Clamp(this.smoothedVelocity.X / speed, -1f, 1f);
            // A moving seeker leans up to ±0.3 radians with horizontal speed. An idle one sways
            // slowly by ±0.066 using its phase.
            float targetTilt = moving ? (lean * 0.3f) : ((float)System.Math.Sin((double)(this.elapsed * 0.9f + this.phase)) * 0.066f);
            // Tilt eases toward the target angle at dt×4 per frame, about 6.7% at 60 fps.
            this.tilt = MathHelper.Lerp(this.tilt, targetTilt, MathHelper.Clamp(dt * 4f, 0f, 1f));
            for (int index = 0; index < this.trail.Length; index++)
            {
                // Only live sparks are aged, so unused slots keep float.MaxValue and never
                // overflow toward a visible age.
                if (this.trail[index].Age < 0.8f)
                {
                    var spark = this.trail[index];
                    spark.Age += dt;
                    this.trail[index] = spark;
                }
            }
            // Without a particle system the method stops here, so the intro burst, dust and trail
            // spawns all wait until one exists.
            ParticleSystem particleSystem = GameSession.GetInstance()?.GetParticleSystem();
            if (particleSystem == null)
            {
                return;
            }
            // The 16-particle dust burst fires once, on the first frame a particle system is
            // available.
            if (!this.spawnedIntro)
            {
                this.spawnedIntro = true;
                particleSystem.SpawnExplosionParticles(this.Position, 16, DustColor, 1.3f);
            }
            // Dust puffs every 0.33 s whether or not the seeker is moving.
            this.dustTimer -= dt;
            if (this.dustTimer <= 0f)
            {
                this.dustTimer = DustInterval;
                particleSystem.SpawnParticles(this.Position, 2, DustColor, 0.8f);
            }
            // Trail sparks are emitted only while moving.
            if (!moving)
            {
                return;
            }
            this.trailTimer -= dt;
            if (this.trailTimer > 0f)
            {
                return;
            }
            // One spark every 0.05 s. With 14 slots, continuous motion reuses a slot after 0.7 s,
            // shortly before its 0.8 s lifetime ends.
            this.trailTimer = TrailInterval;
            this.trail[this.trailIndex] = new Seeker.Spark
            {
                Position = this.Position,
                Height = this.HoverHeight,
                Age = 0f
            };
            // Wraps the write index so the oldest slot is overwritten next.
            this.trailIndex = (this.trailIndex + 1) % this.trail.Length;
        }

        /// <summary>
        /// Moves straight toward the target at MoveSpeed. The step is not clamped at the target: at
        /// 400 per second and 60 fps each step is about 6.7 units.
        /// </summary>
        private void MoveToward(Vector2 target, float dt)
        {
            Vector2 direction = target - this.Position;
            // Returns on a zero offset, because normalizing a zero vector would give NaN.
            if (direction == Vector2.Zero)
                return;
            direction.Normalize();
            this.Position += direction * MoveSpeed * dt;
        }

        /// <summary>
        /// Moves along a cached path to target, searching again when the path is missing or used
        /// up, when 1.5 s have passed, or when the target has moved more than 600 units. Without a
        /// map it moves in a straight line.
        /// </summary>
        private void FollowPath(Vector2 target, float dt, TileMap map)
        {
            if (map == null)
            {
                this.MoveToward(target, dt);
                return;
            }
            this.repathTimer -= dt;
            if (this.path == null || this.path.Count == 0 || this.pathIndex >= this.path.Count || this.repathTimer <= 0f || Vector2.DistanceSquared(this.pathGoal, target) > RepathDistanceSquared)
            {
                // A search runs only when one of these two calls returns true. Otherwise the old
                // path, if any, stays in use and the timer keeps counting down.
                if (Enemy.PathFinder.CanSearch() || SpriteOverlay.TryBeginPass())
                {
                    // The seeker's team is passed to FindPath, and the previous list is handed
                    // back in.
                    this.path = Enemy.PathFinder.FindPath(this.Position, target, map, null, this.Team, this.path);
                    this.pathIndex = 0;
                    this.pathGoal = target;
                    this.repathTimer = RepathInterval;
                }
            }
            // If no path exists yet, the seeker does not move this frame.
            if (this.path != null && this.path.Count != 0)
            {
                // Waypoints within 110 units (12100 squared) count as reached. Several can be
                // skipped in one frame.
                while (this.pathIndex < this.path.Count && Vector2.DistanceSquared(this.Position, new Vector2(this.path[this.pathIndex].kqz.X, this.path[this.pathIndex].kqz.Y)) < 12100f)
                {
                    this.pathIndex++;
                }
                // After the last waypoint the seeker heads directly for the target.
                this.MoveToward((this.pathIndex < this.path.Count) ? new Vector2(this.path[this.pathIndex].kqz.X, this.path[this.pathIndex].kqz.Y) : target, dt);
                return;
            }
        }

        /// <summary>
        /// Pushes only this seeker away from each live neighbour closer than 130 units; each
        /// neighbour moves itself in its own call.
        /// </summary>
        private void Separate(List<Seeker> seekers, float dt)
        {
            foreach (Seeker other in seekers)
            {
                if (other != this && other.IsAlive)
                {
                    Vector2 offset = this.Position - other.Position;
                    float distance = offset.Length();
                    // Skips distances of 0.01 or less to avoid dividing by zero, so two seekers on
                    // the exact same point are not pushed apart.
                    if (distance > 0.01f && distance < 130f)
                    {
                        // The push speed is (130 - d)×2 along the separating direction. At d = 100
                        // that is 60 units per second, about 1 unit per frame at 60 fps.
                        this.Position += offset / distance * (130f - distance) * 2f * dt;
                    }
                }
            }
        }

        /// <summary>
        /// Negative teams are hostile orange. A non-negative team equal to the local player's Level
        /// is green, and any other non-negative team is blue.
        /// </summary>
        private Color TeamColor
        {
            get
            {
                if (this.Team >= 0)
                {
                    // Defaults to 0 when there is no session or local player.
                    int localTeam = GameSession.GetInstance()?.LocalPlayer?.Level ?? 0;
                    if (this.Team != localTeam)
                    {
                        return AllyColor;
                    }
                    return OwnColor;
                }
                return HostileColor;
            }
        }

        /// <summary>
        /// Draws the sprite through one outline-shader pass. The outline uses the team colour,
        /// blended toward the body's element colour (lightened 35% with white) as the recoil
        /// progress rises.
        /// </summary>
        internal void DrawBody(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            if (!this.IsAlive)
                return;
            Texture2D texture = this.Body.Sprite;
            if (texture == null)
                return;
            Vector2 screenPosition;
            if (!this.TryGetScreenPosition(out screenPosition))
                return;
            float charge = this.Body.RecoilProgress();
            Color outline = this.TeamColor;
            if (charge > 0f)
                outline = Color.Lerp(outline, Color.Lerp(this.Body.GetElementColor(), Color.White, 0.35f), charge);
            // The longer texture side is fitted to 144 (isometric) or 110, then multiplied by
            // Scale. For example, a 220×200 texture at full hover gives 0.5 × 1.12 = 0.56.
            float scale = (IsoGrid.IsometricEnabled ? 144f : BaseSpriteSize) / System.Math.Max(texture.Width, texture.Height) * this.Scale;
            // Width grows from 3.6 at no charge to 13.8 at full charge and is divided by the
            // sprite scale, so a scale of 0.5 doubles it. The divisor is floored at 0.05.
            float outlineWidth = (3.6f + 10.2f * charge) / System.Math.Max(0.05f, scale);
            // Parameter names come from StringTable. The null-conditional skips any parameter the
            // effect lacks.
            effect.Parameters[StringTable.a()]?.SetValue((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds);
            effect.Parameters[StringTable.B()]?.SetValue(outlineWidth);
            effect.Parameters[StringTable.b()]?.SetValue(0f);
            effect.Parameters[StringTable.DM()]?.SetValue(1f);
            effect.Parameters[StringTable.Dm()]?.SetValue(outline.ToVector4());
            effect.Parameters[StringTable.C()]?.SetValue(new Vector2(texture.Width, texture.Height));
            // The pass is applied before the Draw call below, so the parameters set here affect
            // this sprite.
            effect.CurrentTechnique.Passes[0].Apply();
            Vector2 bodyPosition = screenPosition - new Vector2(0f, this.HoverHeight);
            // The recoil scale stretches only the height, so the anchor uses the stretched height.
            float height = texture.Height * scale * this.Body.GetRecoilScale();
            // The origin is the texture's bottom centre; TiltedAnchor shifts the position so the
            // rotation keeps the sprite's middle in place.
            spriteBatch.Draw(texture, this.TiltedAnchor(bodyPosition, height), null, Color.White, this.tilt, new Vector2(texture.Width / 2f, texture.Height), new Vector2(scale, scale * this.Body.GetRecoilScale()), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// The shared gate for all three draw methods. It fails when there is no map or the seeker
        /// is off the grid, so those seekers get no shadow, sprite or health bar.
        /// </summary>
        private bool TryGetScreenPosition(out Vector2 screenPosition)
        {
            screenPosition = Vector2.Zero;
            TileMap map = GameSession.GetInstance()?.Grid;
            if (map == null)
            {
                return false;
            }
            int tileSize = map.GetTileSize();
            int tileX = (int)(this.Position.X / tileSize);
            int tileY = (int)(this.Position.Y / tileSize);
            if (tileX < 0 || tileY < 0 || tileX >= map.kam.GetLength(0) || tileY >= map.kam.GetLength(1))
            {
                return false;
            }
            // Seekers that pass AutoBuilder.IsAutoTeam are not drawn unless they stand on a B tile.
            // Out-of-map seekers are never drawn.
            if (AutoBuilder.IsAutoTeam(this.Team) && map.kam[tileX, tileY] != TileKind.B)
            {
                return false;
            }
            screenPosition = this.GetScreenPosition();
            return true;
        }

        private float Scale
        {
            // Grows 0.075% per unit of height. At 160 the scale is 1.12, and the bob makes it
            // breathe slightly.
            get { return 1f + this.HoverHeight * HeightScale; }
        }

        /// <summary>
        /// With the origin at the sprite's base, rotating by tilt would swing the middle sideways.
        /// This position puts the middle at basePosition minus half the height for any tilt; at
        /// tilt 0 it is just basePosition.
        /// </summary>
        private Vector2 TiltedAnchor(Vector2 basePosition, float height)
        {
            float halfHeight = height * 0.5f;
            return basePosition - new Vector2(0f, halfHeight) + new Vector2(-halfHeight * (float)System.Math.Sin((double)this.tilt), halfHeight * (float)System.Math.Cos((double)this.tilt));
        }

        /// <summary>
        /// Draws the ground glow, whose strength rises with height divided by 160. The bob can push
        /// this slightly above 1, to about 1.14.
        /// </summary>
        internal void DrawBase(SpriteBatch spriteBatch)
        {
            if (!this.IsAlive)
                return;
            Vector2 screenPosition;
            if (!this.TryGetScreenPosition(out screenPosition))
                return;
            GlowEffects.DrawGlow(spriteBatch, screenPosition, ShadowSize, this.HoverHeight / 160f);
            if (this.IsTargeted || this.IsHighlighted)
                this.DrawHeightGuide(spriteBatch, screenPosition);
        }

        /// <summary>
        /// Draws a dashed vertical line from the ground up to the hover height.
        /// </summary>
        private void DrawHeightGuide(SpriteBatch spriteBatch, Vector2 groundPosition)
        {
            Texture2D pixel = GameSession.GetInstance().textures?.GetTexture01();
            if (pixel == null)
                return;
            float height = this.HoverHeight;
            Color color = new Color(150, 205, 255) * 0.5f;
            // Dashes start 4 above the ground, repeat every 10 and are up to 5 long. At height 30
            // there are dashes at 4, 14 and 24, and the last is cut to 5.
            for (float offset = 4f; offset < height; offset += 10f)
            {
                float dashLength = System.Math.Min(5f, height - offset);
                spriteBatch.Draw(pixel, new Vector2(groundPosition.X - 1f, groundPosition.Y - offset - dashLength), null, color, 0f, Vector2.Zero, new Vector2(2f, dashLength), SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Submits the trail, thrusters, sprite and health bar in that order. Team tint and bar
        /// colour are chosen per frame.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch)
        {
            if (!this.IsAlive)
                return;
            Vector2 screenPosition;
            if (!this.TryGetScreenPosition(out screenPosition))
                return;
            GameSession session = GameSession.GetInstance();
            // The body is lifted from the ground point by the bobbing height, matching DrawBody.
            Vector2 bodyPosition = screenPosition - new Vector2(0f, this.HoverHeight);
            ArtCatalog art = session.textures;
            Texture2D pixel = art.GetTexture01();
            if (pixel != null)
            {
                this.DrawTrail(spriteBatch, pixel);
            }
            if (pixel != null)
            {
                this.DrawThrusters(spriteBatch, pixel, bodyPosition);
            }
            Texture2D texture = this.Body.Sprite;
            if (texture != null)
            {
                float scale = (IsoGrid.IsometricEnabled ? 144f : BaseSpriteSize) / System.Math.Max(texture.Width, texture.Height) * this.Scale;
                // Seekers that pass IsAutoTeam get a reddish tint; all others are drawn untinted.
                Color tint = AutoBuilder.IsAutoTeam(this.Team) ? new Color(255, 150, 150) : Color.White;
                float height = texture.Height * scale * this.Body.GetRecoilScale();
                spriteBatch.Draw(texture, this.TiltedAnchor(bodyPosition, height), null, tint, this.tilt, new Vector2(texture.Width / 2f, texture.Height), new Vector2(scale, scale * Body.GetRecoilScale()), SpriteEffects.None, 0f);
                Texture2D barTexture = art.GetTexture01();
                if (barTexture != null && this.Body.ComputeSurvivability() > 0L)
                {
                    // The bar fraction is MaxHealth() over ComputeSurvivability(), clamped to 0 to
                    // 1; the surrounding check skips the bar when the divisor is not positive.
                    float healthFraction = MathHelper.Clamp(this.Body.MaxHealth() / (float)this.Body.ComputeSurvivability(), 0f, 1f);
                    float barWidth = 64f;
                    float barHeight = 5f;
                    // The 64-wide bar is centred 12 above the sprite's scaled top.
                    Vector2 barPosition = bodyPosition - new Vector2(barWidth / 2f, height + 12f);
                    spriteBatch.Draw(barTexture, barPosition, null, Color.Black * 0.6f, 0f, Vector2.Zero, new Vector2(barWidth, barHeight), SpriteEffects.None, 0f);
                    // Above 0.5 is green, above 0.25 orange, otherwise red. For example, 0.3 gives
                    // orange.
                    Color barColor = (healthFraction > 0.5f) ? Color.LimeGreen : ((healthFraction > 0.25f) ? Color.Orange : Color.Red);
                    spriteBatch.Draw(barTexture, barPosition, null, barColor, 0f, Vector2.Zero, new Vector2(barWidth * healthFraction, barHeight), SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>
        /// Draws each live spark at its recorded world position and height, converted to screen
        /// space.
        /// </summary>
        private void DrawTrail(SpriteBatch spriteBatch, Texture2D pixel)
        {
            for (int index = 0; index < this.trail.Length; index++)
            {
                float age = this.trail[index].Age;
                if (age < 0.8f)
                {
                    // Progress runs from 0 to 1 over the 0.8 s lifetime. At age 0.4 the spark has
                    // risen 7 units, is 15.5 across and has alpha 0.25.
                    float progress = age / 0.8f;
                    Vector2 position = ((IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(this.trail[index].Position.X, this.trail[index].Position.Y) : this.trail[index].Position) - new Vector2(0f, this.trail[index].Height - progress * 14f));
                    float size = MathHelper.Lerp(9f, 22f, progress);
                    // The colour fades from warm orange to gray while the alpha falls from 0.5 to
                    // 0.
                    Color color = Color.Lerp(new Color(255, 170, 90), new Color(90, 88, 96), progress) * (0.5f * (1f - progress));
                    spriteBatch.Draw(pixel, position, null, color, 0f, new Vector2(0.5f, 0.5f), new Vector2(size, size), SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>
        /// Two flame columns, 9 units left and right of centre and 16 above the body base. Each has
        /// 9 particles cycling downward; they follow neither tilt nor recoil.
        /// </summary>
        private void DrawThrusters(SpriteBatch spriteBatch, Texture2D pixel, Vector2 bodyPosition)
        {
            Vector2 leftNozzle = bodyPosition + new Vector2(-9f, -16f);
            Vector2 rightNozzle = bodyPosition + new Vector2(9f, -16f);
            for (int side = 0; side < 2; side++)
            {
                Vector2 nozzle = (side == 0) ? leftNozzle : rightNozzle;
                // The right side is offset 2.1 in the cycle, which wraps to 0.1, so the two jets
                // do not flicker in step.
                float sideOffset = side * 2.1f;
                for (int flame = 0; flame < 9; flame++)
                {
                    // Particles are spaced 1/9 apart in a cycle that repeats 2.6 times a second,
                    // so each takes about 0.38 s to travel its 46 units.
                    float progress = (this.elapsed * 2.6f + sideOffset + flame / 9f) % 1f;
                    // Sideways sway grows from 1.5 to 6.5 as a particle travels, widening the
                    // flame toward its tip.
                    float sway = (float)System.Math.Sin((double)(this.elapsed * 14f + flame * 2.3f + sideOffset * 3f)) * (1.5f + progress * 5f);
                    Vector2 position = nozzle + new Vector2(sway, progress * 46f);
                    float size = MathHelper.Lerp(11f, 3f, progress);
                    Color color;
                    // Colour goes white to yellow by 0.25, yellow to orange-red by 0.6, then
                    // toward dark red.
                    if (progress < 0.25f)
                    {
                        color = Color.Lerp(Color.White, Color.Yellow, progress / 0.25f);
                    }
                    else if (progress < 0.6f)
                    {
                        color = Color.Lerp(Color.Yellow, Color.OrangeRed, (progress - 0.25f) / 0.35f);
                    }
                    else
                    {
                        color = Color.Lerp(Color.OrangeRed, Color.DarkRed, (progress - 0.6f) / 0.4f);
                    }
                    // Fades to 25% opacity at the end of the cycle.
                    color *= 1f - progress * 0.75f;
                    spriteBatch.Draw(pixel, position, null, color, 0f, new Vector2(0.5f, 0.5f), new Vector2(size, size), SpriteEffects.None, 0f);
                }
                // The 8×5 nozzle cap is drawn after its flames.
                spriteBatch.Draw(pixel, nozzle, null, Color.White * 0.9f, 0f, new Vector2(0.5f, 0.5f), new Vector2(8f, 5f), SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Hit test for a world-space point. The point is converted to screen space the same way as
        /// the body position, then tested against a box around the lifted sprite.
        /// </summary>
        internal bool ContainsPoint(Vector2 worldPoint)
        {
            Vector2 screenPoint = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(worldPoint.X, worldPoint.Y) : worldPoint;
            Vector2 bodyPosition = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(this.Position.X, this.Position.Y) : this.Position) - new Vector2(0f, this.HoverHeight);
            float scale = this.Scale;
            // The box is 110×165 scaled, from 130×scale above the lifted position to 35×scale
            // below it; tilt is ignored. At scale 1.12 it is about 123×184.
            Rectangle bounds = new Rectangle((int)(bodyPosition.X - 55f * scale), (int)(bodyPosition.Y - 130f * scale), (int)(110f * scale), (int)(165f * scale));
            return bounds.Contains((int)screenPoint.X, (int)screenPoint.Y);
        }

        /// <summary>
        /// Unknown rarities fall back to white, the same as COMMON.
        /// </summary>
        private static Color RarityColor(rarity itemRarity)
        {
            switch (itemRarity)
            {
                case rarity.COMMON:
                    return Color.White;
                case rarity.RARE:
                    return Color.DeepSkyBlue;
                case rarity.MYTHIC:
                    return Color.MediumPurple;
                case rarity.LEGENDARY:
                    return Color.Orange;
                case rarity.GODLY:
                    return Color.Crimson;
                case rarity.CURSED:
                    return Color.DarkOrchid;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Lays out a card centred above anchor: a header with portrait, name, subtitle and level
        /// badge; a health bar; two columns of three stats; and six item slots. Its size is
        /// measured from the font before anything is drawn.
        /// </summary>
        private void DrawStatsCard(SpriteBatch spriteBatch, Vector2 anchor, float lift)
        {
            GameSession session = GameSession.GetInstance();
            Texture2D pixel = session.textures.GetTexture01();
            SpriteFont font = session.HudFont ?? session.Font;
            if (pixel == null || font == null) {
                return;
            }
            var cardFormat = System.Globalization.CultureInfo.InvariantCulture;
            // The top stripe and name use the primary element's colour when one is set, otherwise
            // CardHighlight.
            Color accent = this.Body.PrimaryElement() != default ? ElementSpread.ElementColor(this.Body.PrimaryElement()) : CardHighlight;
            string name = this.Body.Kind;
            string subtitle = StringTable.DN();
            string levelText = $"{StringTable.Dn()}{this.Body.Level2}{StringTable.DL()}";
            string healthText = this.Body.MaxHealth().ToString(StringTable.DO(), cardFormat) + StringTable.DA() + this.Body.ComputeSurvivability().ToString(StringTable.DO(), cardFormat);
            (string, string)[] leftStats = new (string, string)[]
            {
                new (StringTable.Do(), this.Body.Damage().ToString(StringTable.DO(), cardFormat)),
                new (StringTable.DP(), TimeFormatter.FormatRate(this.Body.AttackInterval())),
                new (StringTable.Dp(), (this.Body.AuraPower() * 100f).ToString(StringTable.DQ(), cardFormat) + StringTable.Dq())
            };
            (string, string)[] rightStats = new (string, string)[]
            {
                new (StringTable.DR(), this.Body.Attack().ToString(StringTable.DO(), cardFormat)),
                new (StringTable.Dr(), (this.Body.EffectiveRange()).ToString(StringTable.DS(), cardFormat)),
                new (StringTable.Ds(), this.Body.startTick.ToString(StringTable.DO(), cardFormat))
            };
            // One measured line height sets all row spacing.
            float lineHeight = font.MeasureString(StringTable.DT()).Y;
            float labelWidth = 0f;
            float leftValueWidth = 0f;
            float rightValueWidth = 0f;
            foreach ((string label, string value) in leftStats)
            {
                labelWidth = System.Math.Max(labelWidth, font.MeasureString(label).X);
                leftValueWidth = System.Math.Max(leftValueWidth, font.MeasureString(value).X);
            }
            foreach ((string label, string value) in rightStats)
            {
                labelWidth = System.Math.Max(labelWidth, font.MeasureString(label).X);
                rightValueWidth = System.Math.Max(rightValueWidth, font.MeasureString(value).X);
            }
            // Both columns share one label width, the widest label plus 8 padding, so values line
            // up across columns.
            labelWidth += 8f;
            float columnGap = 18f;
            float statsWidth = labelWidth + leftValueWidth + columnGap + (labelWidth + rightValueWidth);
            float headerWidth = 46f + System.Math.Max(font.MeasureString(name).X, font.MeasureString(subtitle).X + font.MeasureString(levelText).X + 8f);
            float minWidth = 181f;
            // The card is the widest of header, stats and 181, plus 24 padding. For example, a 150
            // header and 170 stats give 181 + 24 = 205.
            float cardWidth = System.Math.Max(System.Math.Max(headerWidth, statsWidth), minWidth) + 24f;
            float rowCount = 3f;
            // Padding 12, then the header (at least 36), a 9 gap, the 9-high bar, another 9 gap,
            // three rows, 8, the 26-high slots and 12. With line height 16 this is 178.
            float cardHeight = 12f + System.Math.Max(36f, lineHeight * 2f + 4f) + 9f + 9f + 9f + rowCount * (lineHeight + 3f) + 8f + 26f + 12f;
            // The card's bottom edge sits lift + 32 above anchor.
            Vector2 cardOrigin = anchor - new Vector2(cardWidth / 2f, lift + 32f + cardHeight);
            // A black shadow offset by 4 is drawn first, so the background covers all but its
            // right and bottom edges.
            spriteBatch.Draw(pixel, cardOrigin + new Vector2(4f, 4f), null, Color.Black * 0.4f, 0f, Vector2.Zero, new Vector2(cardWidth, cardHeight), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, cardOrigin, null, CardBackground * 0.96f, 0f, Vector2.Zero, new Vector2(cardWidth, cardHeight), SpriteEffects.None, 0f);
            // A 3-unit accent stripe with a faint 6-unit band below replaces a top border; the
            // bottom, left and right get 1-unit lines.
            spriteBatch.Draw(pixel, cardOrigin, null, accent, 0f, Vector2.Zero, new Vector2(cardWidth, 3f), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, cardOrigin + new Vector2(0f, 3f), null, accent * 0.25f, 0f, Vector2.Zero, new Vector2(cardWidth, 6f), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, cardOrigin + new Vector2(0f, cardHeight - 1f), null, CardAccent * 0.8f, 0f, Vector2.Zero, new Vector2(cardWidth, 1f), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, cardOrigin, null, CardAccent * 0.8f, 0f, Vector2.Zero, new Vector2(1f, cardHeight), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, cardOrigin + new Vector2(cardWidth - 1f, 0f), null, CardAccent * 0.8f, 0f, Vector2.Zero, new Vector2(1f, cardHeight), SpriteEffects.None, 0f);
            Vector2 cursor = cardOrigin + new Vector2(12f, 9.6f);
            Texture2D portrait = this.Body.Sprite;
            spriteBatch.Draw(pixel, cursor, null, CardAccent * 0.6f, 0f, Vector2.Zero, new Vector2(36f, 36f), SpriteEffects.None, 0f);
            // The 36 frame is filled 1 unit in by a 34 square, leaving a 1-unit accent border.
            spriteBatch.Draw(pixel, cursor + Vector2.One, null, CardBackground, 0f, Vector2.Zero, new Vector2(ShadowSize, ShadowSize), SpriteEffects.None, 0f);
            if (portrait != null)
            {
                // The portrait is fitted into a 30 box and centred at the frame's middle.
                float portraitScale = 30f / System.Math.Max(portrait.Width, portrait.Height);
                Vector2 portraitSize = new Vector2(portrait.Width, portrait.Height) * portraitScale;
                spriteBatch.Draw(portrait, cursor + new Vector2(18f, 18f) - portraitSize / 2f, null, Color.White, 0f, Vector2.Zero, portraitScale, SpriteEffects.None, 0f);
            }
            Vector2 textOrigin = cursor + new Vector2(46f, 0f);
            spriteBatch.DrawString(font, name, textOrigin, accent);
            spriteBatch.DrawString(font, subtitle, textOrigin + new Vector2(0f, lineHeight + 3f), CardAccent);
            Vector2 levelSize = font.MeasureString(levelText);
            // The badge is right-aligned 12 from the card edge, on the subtitle's line.
            Vector2 levelBadge = new Vector2(cardOrigin.X + cardWidth - 12f - levelSize.X - 6f, textOrigin.Y + lineHeight + 1f);
            spriteBatch.Draw(pixel, levelBadge, null, CardAccent * 0.35f, 0f, Vector2.Zero, new Vector2(levelSize.X + 6f, lineHeight + 3f), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, levelBadge, null, CardAccent, 0f, Vector2.Zero, new Vector2(2f, lineHeight + 3f), SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, levelText, levelBadge + new Vector2(3f, 1f), CardHighlight);
            // Moves below the header block; the health bar starts here.
            cursor.Y += System.Math.Max(36f, lineHeight * 2f + 4f) + 9f;
            // When ComputeSurvivability() is not positive, the fraction is 0 and the bar is drawn
            // empty.
            float healthFraction = this.Body.ComputeSurvivability() > 0L ? MathHelper.Clamp((float)this.Body.MaxHealth() / (float)this.Body.ComputeSurvivability(), 0f, 1f) : 0f;
            float barWidth = cardWidth - 24f;
            Color barColor = (healthFraction > 0.5f) ? Color.LimeGreen : ((healthFraction > 0.25f) ? Color.Orange : Color.Red);
            spriteBatch.Draw(pixel, cursor, null, Color.Black * 0.7f, 0f, Vector2.Zero, new Vector2(barWidth, 9f), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, cursor, null, barColor * 0.9f, 0f, Vector2.Zero, new Vector2(barWidth * healthFraction, 9f), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, cursor, null, barColor * 0.35f, 0f, Vector2.Zero, new Vector2(barWidth * healthFraction, 2f), SpriteEffects.None, 0f);
            Vector2 healthSize = font.MeasureString(healthText);
            // Shrinks the health text to fit 17 units in height, but never enlarges it. It is
            // centred on the bar.
            float healthScale = System.Math.Min(1f, 17f / healthSize.Y);
            spriteBatch.DrawString(font, healthText, cursor + new Vector2(barWidth / 2f - healthSize.X * healthScale / 2f, 4.5f - healthSize.Y * healthScale / 2f), Color.White, 0f, Vector2.Zero, healthScale, SpriteEffects.None, 0f);
            // Skips the 9-high bar plus a 9 gap, matching the height sum.
            cursor.Y += 18f;
            for (int row = 0; row < 3; row++)
            {
                float rowY = cursor.Y + row * (lineHeight + 3f);
                spriteBatch.DrawString(font, leftStats[row].Item1, new Vector2(cursor.X, rowY), CardAccent);
                spriteBatch.DrawString(font, leftStats[row].Item2, new Vector2(cursor.X + labelWidth, rowY), Color.White);
                // The right column starts after the shared label width, the widest left value and
                // an 18 gap.
                float rightColumnX = cursor.X + labelWidth + leftValueWidth + columnGap;
                spriteBatch.DrawString(font, rightStats[row].Item1, new Vector2(rightColumnX, rowY), CardAccent);
                spriteBatch.DrawString(font, rightStats[row].Item2, new Vector2(rightColumnX + labelWidth, rowY), Color.White);
            }
            cursor.Y += 3f * (lineHeight + 3f) + 8f;
            // There are six item slots at a 31-unit pitch. Slots past the end of the list, or when
            // Effects2 is null, are drawn empty.
            for (int slot = 0; slot < 6; slot++)
            {
                // Slots are 26 square at a 31 pitch, so six span 181, the same as the minimum
                // inner width.
                Vector2 slotPosition = cursor + new Vector2(slot * 31f, 0f);
                Items.ItemDefinition item = (this.Body.Effects2 != null && slot < this.Body.Effects2.Count) ? this.Body.Effects2[slot] : null;
                // Filled slots are framed in their rarity colour, empty ones in faint accent.
                Color slotColor = (item != null) ? RarityColor(item.Rarity) : (CardAccent * 0.3f);
                spriteBatch.Draw(pixel, slotPosition + new Vector2(2f, 2f), null, Color.Black * 0.4f, 0f, Vector2.Zero, new Vector2(26f, 26f), SpriteEffects.None, 0f);
                spriteBatch.Draw(pixel, slotPosition, null, slotColor, 0f, Vector2.Zero, new Vector2(26f, 26f), SpriteEffects.None, 0f);
                spriteBatch.Draw(pixel, slotPosition + new Vector2(2f, 2f), null, CardBackground, 0f, Vector2.Zero, new Vector2(22f, 22f), SpriteEffects.None, 0f);
                if (item != null)
                {
                    spriteBatch.Draw(pixel, slotPosition + new Vector2(2f, 2f), null, slotColor * 0.18f, 0f, Vector2.Zero, new Vector2(22f, 22f), SpriteEffects.None, 0f);
                    if (item.Icon != null)
                    {
                        // Icons are fitted into a 20 box and centred in the slot.
                        float iconScale = 20f / System.Math.Max(item.Icon.Width, item.Icon.Height);
                        Vector2 iconSize = new Vector2(item.Icon.Width, item.Icon.Height) * iconScale;
                        spriteBatch.Draw(item.Icon, slotPosition + new Vector2(13f, 13f) - iconSize / 2f, null, Color.White, 0f, Vector2.Zero, iconScale, SpriteEffects.None, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// One trail sample: world position, hover height at emission, and age in seconds. Ages of
        /// 0.8 or more are ignored.
        /// </summary>
        private struct Spark
        {
            public Vector2 Position;
            public float Height;
            public float Age;
        }
    }
}
