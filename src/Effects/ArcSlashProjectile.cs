/*
 * Moves a slash projectile in a straight line each frame, damages enemies inside a capsule
 * trailing behind its head, and spawns crescent and trail particles while it is over a floor tile.
 * Update advances the position, then runs the sweep test, then calls the two particle emitters,
 * and returns true once the travelled distance reaches Range. The shared _time clock feeds both
 * the per-enemy hit throttle in _lastHitTimes and the size pulse of the particle crescents.
 * Drawing goes to the particle renderer through BuildInfo only when the external projector is on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using Core;
using Effects2;

namespace Effects
{
    /// <summary>
    /// Crescent slash projectile
    /// Sweeps straight forward through enemies, hitting each enemy at most once per hit interval
    /// </summary>
    internal class ArcSlashProjectile : Projectile
    {
        // Minimum time between two hits on the same enemy
        private const float HIT_INTERVAL = 0.1f;

        // Length of the swept segment behind the slash
        private const float SWEEP_LENGTH = 220f;

        // Hit radius around the swept segment
        private const float SWEEP_RADIUS = 95f;

        /// <summary>
        /// _time is seconds since spawn, summed from frame deltas; the hit-interval checks and the
        /// sine pulse both read it.
        /// </summary>
        private float _time;
        /// <summary>
        /// Separate accumulators gate the trail (0.03 s) and crescent (0.02 s) emitters; each is
        /// reset to zero rather than reduced, so a long frame yields one burst, not several.
        /// </summary>
        private float _trailTimer;
        private float _arcTimer;

        // Last hit time per enemy
        private readonly Dictionary<int, float> _lastHitTimes = new Dictionary<int, float>();

        public ArcSlashProjectile(
            Vector2 startPosition,
            Vector2 direction,
            float damage,
            float speed,
            long bulletID,
            Microsoft.Xna.Framework.Graphics.Texture2D texture,
            Building philosophy)
            : base(startPosition, direction, damage, speed, bulletID, texture, philosophy)
        {
            Target = true;

            BeamIgnoresWalls = true;
        }

        public override bool Update(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> spatialGrid)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            _time += dt;

            // Move forward
            float step = Speed * dt;
            // Position moves before the sweep runs, so the damage capsule ends at this frame's
            // head.
            Position += Direction * step;
            DistanceTravelled += step;

            ApplySweepDamage(enemies);
            SpawnArcParticles(dt);
            SpawnTrailParticles(dt);

            // Becomes true on the frame DistanceTravelled reaches or passes Range; with Speed 600
            // and Range 300 that is after half a second.
            return DistanceTravelled >= Range;
        }

        /// <summary>
        /// Damage enemies near the segment swept by the slash
        /// </summary>
        private void ApplySweepDamage(List<Enemy> enemies)
        {
            Vector2 head = Position;
            // The tail lies SWEEP_LENGTH times Direction's length behind the head; with a unit
            // Direction the capsule is a 220-long segment widened by 95 on every side.
            Vector2 tail = head - Direction * SWEEP_LENGTH;

            for (int i = enemies.Count - 1; i >= 0; i--)
            {
                Enemy enemy = enemies[i];
                if (!enemy.IsAlive()) continue;
                // Enemies whose Lane equals Tint.Group are never hit.
                if (Tint != null && enemy.Lane == Tint.Group) continue;

                // The test uses the center of the enemy's bounds, not its Position, so a large
                // enemy is reached only when its center comes within 95 of the segment.
                Vector2 enemyCenter = enemy.GetBounds().Center.ToVector2();
                if (!IsNearSegment(enemyCenter, tail, head, SWEEP_RADIUS)) continue;

                // An enemy hit at 1.00 s is skipped until _time reaches 1.10 s, so one that
                // lingers in the sweep is hit at most about ten times a second. Entries are keyed
                // by enemy Id and are never removed.
                if (_lastHitTimes.TryGetValue(enemy.Id, out float lastHit) && _time - lastHit < HIT_INTERVAL) continue;

                // The hit time is recorded before the Piercing check, so a piercing slash still
                // throttles enemies that this method does not pass to ApplyHit.
                _lastHitTimes[enemy.Id] = _time;

                if (!Piercing)
                {
                    ApplyHit(enemy, Tint);
                }

                // Enemy hit effect (cosmetic only)
                if (GameSession.GetInstance().random.NextDouble() < 0.25)
                {
                    GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(enemyCenter, 6, new Color(255, 235, 145), 0.45f);
                }
            }
        }

        /// <summary>
        /// Whether a point lies within the given radius of the segment from start to end
        /// </summary>
        private static bool IsNearSegment(Vector2 point, Vector2 start, Vector2 end, float radius)
        {
            Vector2 segment = end - start;
            float lengthSquared = segment.LengthSquared();
            // A near-zero segment, such as from a zero Direction, collapses the capsule into a
            // circle around end.
            if (lengthSquared <= 0.0001f)
            {
                return Vector2.Distance(point, end) <= radius;
            }

            // t is the point's projection onto the segment as a fraction of its length; clamping
            // keeps the closest point between start and end. Example: start (0,0), end (220,0),
            // point (300,50) gives t ≈ 1.36, clamped to 1, closest (220,0), distance ≈ 94.3,
            // inside radius 95.
            float t = Vector2.Dot(point - start, segment) / lengthSquared;
            t = Math.Clamp(t, 0f, 1f);
            Vector2 closest = start + segment * t;
            return Vector2.Distance(point, closest) <= radius;
        }

        /// <summary>
        /// Spawn trail particles drifting back from the slash
        /// </summary>
        private void SpawnTrailParticles(float dt)
        {
            _trailTimer += dt;
            if (_trailTimer < 0.03f)
            {
                return;
            }
            _trailTimer = 0f;

            // Do not draw particles outside arena
            if (!IsOnFloor(Position))
            {
                return;
            }

            Random random = GameSession.GetInstance().random;

            Vector2 forward = Direction;
            // A zero Direction falls back to +X so Normalize has a nonzero vector; only the local
            // copy is normalized, and Direction itself is left unchanged.
            if (forward.LengthSquared() <= 0.0001f)
            {
                forward = new Vector2(1f, 0f);
            }
            forward.Normalize();

            Vector2 side = new Vector2(-forward.Y, forward.X);

            // pulse swings between 0.94 and 1.06 about 2.5 times a second, using the same formula
            // as the crescent emitter so both share one radius.
            float pulse = 1f + (float)Math.Sin(_time * 16f) * 0.06f;
            float radius = 96.9f * pulse;
            // At angle 0, ArcPoint lands one radius ahead of its center, which is 0.22·radius
            // behind Position. Stepping back 0.35·radius leaves origin 0.43·radius ahead, about
            // 41.7 units at radius 96.9.
            Vector2 origin = ArcPoint(Position - forward * (radius * 0.22f), forward, side, radius, 0f) - forward * (radius * 0.35f);

            for (int i = 0; i < 5; i++)
            {
                float sideOffset = ((float)random.NextDouble() - 0.5f) * 26f;
                Vector2 particlePos = origin + side * sideOffset;
                Vector2 particleVelocity = -forward * (40f + (float)random.NextDouble() * 55f) + side * (((float)random.NextDouble() - 0.5f) * 24f);
                float lifetime = 0.16f + (float)random.NextDouble() * 0.14f;
                float particleSize = 5.2f + (float)random.NextDouble() * 3.9f;
                // Even indices are blue and odd ones pale gold, giving three blue and two gold
                // particles per burst.
                Color particleColor = i % 2 == 0 ? new Color(80, 180, 255) : new Color(255, 236, 150);

                GameSession.GetInstance().GetParticleSystem()
                    .SpawnCustomParticle(particlePos, particleVelocity, lifetime, particleColor, particleSize, 1f, 0f);
            }
        }

        /// <summary>
        /// Spawn particles along the crescent of the slash
        /// </summary>
        private void SpawnArcParticles(float dt)
        {
            _arcTimer += dt;
            if (_arcTimer < 0.02f)
            {
                return;
            }
            _arcTimer = 0f;

            // Do not draw particles outside arena
            if (!IsOnFloor(Position))
            {
                return;
            }

            Random random = GameSession.GetInstance().random;

            Vector2 forward = Direction;
            if (forward.LengthSquared() <= 0.0001f)
            {
                forward = new Vector2(1f, 0f);
            }
            forward.Normalize();

            Vector2 side = new Vector2(-forward.Y, forward.X);

            float pulse = 1f + (float)Math.Sin(_time * 16f) * 0.06f;
            float outerRadius = 96.9f * pulse;
            // The inner circle is 0.66 of the outer radius and its center sits 0.45·outer radius
            // further forward. At angle 0 the inner point is therefore 0.89·radius ahead of
            // Position and the outer one 0.78·radius.
            float innerRadius = outerRadius * 0.66f;
            Vector2 outerCenter = Position - forward * (outerRadius * 0.22f);
            Vector2 innerCenter = outerCenter + forward * (outerRadius * 0.45f);

            // The 148° arc runs from -74° to +74° around forward; with 18 samples and t = i/17,
            // both ends are included.
            float arcAngle = MathHelper.ToRadians(148f);
            float startAngle = -arcAngle * 0.5f;
            float endAngle = arcAngle * 0.5f;

            for (int i = 0; i < 18; i++)
            {
                float t = i / 17f;
                float angle = MathHelper.Lerp(startAngle, endAngle, t);
                Vector2 outerPoint = ArcPoint(outerCenter, forward, side, outerRadius, angle);
                Vector2 innerPoint = ArcPoint(innerCenter, forward, side, innerRadius, angle);
                Vector2 midPoint = Vector2.Lerp(outerPoint, innerPoint, 0.45f);

                // normal points from the inner arc to the outer one and falls back to side if the
                // two points coincide, so Normalize never gets a zero vector.
                Vector2 normal = outerPoint - innerPoint;
                if (normal.LengthSquared() <= 0.0001f)
                {
                    normal = side;
                }
                normal.Normalize();

                // Stronger towards the middle of the crescent
                float peak = 1f - Math.Abs((t - 0.5f) * 2f);
                // peak is 0 at both ends and rises toward the middle. No sample lands exactly on t
                // = 0.5, so the largest is 0.94 at i = 8 and 9, giving an outer speed along normal
                // of about 42.8.
                Vector2 outerVelocity = normal * (24f + peak * 20f) + forward * (34f + peak * 10f);
                Vector2 innerVelocity = normal * (10f + peak * 10f) + forward * (22f + peak * 8f);
                outerVelocity += side * (((float)random.NextDouble() - 0.5f) * 16f);
                innerVelocity += side * (((float)random.NextDouble() - 0.5f) * 12f);

                // Blue particles sit on the outer arc; the pale ones start 45% of the way toward
                // the inner arc and move more slowly.
                GameSession.GetInstance().GetParticleSystem().SpawnCustomParticle(outerPoint, outerVelocity, 0.16f + (float)random.NextDouble() * 0.14f, new Color(55, 140, 255), 5.2f + (float)random.NextDouble() * 2.5f, 1f, 0f);
                GameSession.GetInstance().GetParticleSystem().SpawnCustomParticle(midPoint, innerVelocity, 0.12f + (float)random.NextDouble() * 0.1f, new Color(255, 241, 170), 4.2f + (float)random.NextDouble() * 2.1f, 1f, 0f);
            }
        }

        /// <summary>
        /// Whether the world position lies on a floor tile of the current map
        /// </summary>
        private bool IsOnFloor(Vector2 worldPosition)
        {
            // A missing map counts as off-floor, which also stops both emitters.
            TileMap map = GameSession.GetInstance().Grid;
            if (map == null)
            {
                return false;
            }

            // Tile indices come from truncating division toward zero, so coordinates between
            // -tileSize and 0 map to index 0 and pass the lower-bound check.
            int tileSize = map.GetTileSize();
            Point tile = new Point(
                (int)(worldPosition.X / tileSize),
                (int)(worldPosition.Y / tileSize)
            );
            if (tile.X < 0 || tile.Y < 0 || tile.X >= map.kam.GetLength(0) || tile.Y >= map.kam.GetLength(1))
            {
                return false;
            }

            // Only cells equal to TileKind.B count as floor; any other kind suppresses particles.
            return map.kam[tile.X, tile.Y] == TileKind.B;
        }

        /// <summary>
        /// Particle-renderer description of the slash
        /// </summary>
        internal override Body BuildInfo()
        {
            // Starts from the base description and overwrites four fields; mva reuses the 95 hit
            // radius.
            Body data = base.BuildInfo();
            data.Owner = Shape.f;
            data.mva = SWEEP_RADIUS;
            data.Rotation = 55f;
            data.Tint = new Color(255, 236, 170);
            return data;
        }

        /// <summary>
        /// Draw the slash through the particle renderer when the external projector is enabled
        /// </summary>
        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch n)
        {
            // With the projector off, this method draws nothing, and the slash shows only through
            // the particles spawned in Update.
            if (IsoGrid.ExternalProjectorEnabled)
            {
                Body data = BuildInfo();
                ParticleRenderer.Emit(in data);
            }
        }

        /// <summary>
        /// Point on a circle of the given radius around center, at an angle measured from the forward direction
        /// </summary>
        private static Vector2 ArcPoint(Vector2 center, Vector2 forward, Vector2 side, float radius, float angle)
        {
            // Angle 0 gives center + forward·radius and 90° gives center + side·radius, so
            // positive angles turn from forward toward side.
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            return center + forward * (cos * radius) + side * (sin * radius);
        }
    }
}
