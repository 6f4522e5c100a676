/*
 * Advances a beam along its velocity each frame and damages creatures lying near a segment that
 * trails behind its current position. A per-creature cooldown means a creature inside the band is
 * hit about every 0.1 s rather than every frame. waveTimer is the shared clock: it timestamps hits
 * in lastHitTimes and drives the wobble of the particle crescent. Update moves, then damages, then
 * spawns arc and trail particles, and reports completion once distanceTraveled reaches lifespan.
 * Remote copies skip the damage, but the cooldown bookkeeping and particles still run.
 */
using System;
using System.Collections.Generic;
using Boss;
using Game;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Projectiles
{
    /// <summary>
    /// A sweeping arc beam. Every entity along the line trailing behind it is hit,
    /// at most once per short cooldown per target.
    /// </summary>
    internal class SweepBeamProjectile : Projectile
    {
        #region Constants

        /// <summary>
        /// Seconds of waveTimer a creature must wait between hits. Example: hit at 0.50, skipped at
        /// 0.58 (gap 0.08), hit again and re-stamped at 0.61.
        /// </summary>
        private const float RAPID_HIT_BASE_INTERVAL = 0.1f;
        /// <summary>
        /// Trailing segment length as a multiple of velocity, measured back from position.
        /// </summary>
        private const float FIELDSPLITTER_RANGE = 220f;
        /// <summary>
        /// Maximum distance from the segment to a creature's bounds centre; BuildVisuals also uses
        /// it as the drawn width.
        /// </summary>
        private const float FIELDSPLITTER_WIDTH = 95f;
        /// <summary>
        /// Base radius of the particle crescent before wobble.
        /// </summary>
        private const float ARC_WIDTH = 96.9f;
        private static readonly Color BeamTint = new(255, 236, 170);

        #endregion

        #region Fields

        /// <summary>
        /// Seconds since the beam's first Update; the hit stamps in lastHitTimes are readings of
        /// this clock.
        /// </summary>
        private float waveTimer;
        /// <summary>
        /// Each effect accumulator resets to zero when it fires, dropping any leftover time.
        /// </summary>
        private float trailAccum;
        private float arcAccum;
        /// <summary>
        /// Keyed by entity.Id(), and entries are only added or overwritten for as long as the
        /// beam lives.
        /// </summary>
        private readonly Dictionary<int, float> lastHitTimes = new();

        #endregion

        public SweepBeamProjectile(Vector2 cords, Vector2 velocity, float speed,
                                   float lifespan, long OwnerID,
                                   Texture2D spriteTexture, GameContext spriteEffect)
            : base(cords, velocity, speed, lifespan, OwnerID, spriteTexture, spriteEffect)
        {
            // Update never reads stoneColliders, so nothing in this class stops the beam at
            // terrain.
            SetPiercing(true);
            SetIgnoresTerrain(true);
        }

        #region Update

        public override bool Update(GameTime gameTime, List<Creature> entities, Dictionary<Point, Rectangle> stoneColliders)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            waveTimer += deltaTime;

            // Velocity is scaled by speed times delta, so lifespan is a travelled distance.
            float distanceThisFrame = speed * deltaTime;
            position += velocity * distanceThisFrame;
            distanceTraveled += distanceThisFrame;

            DamageEntitiesOnPath(entities);
            SpawnArcParticles(deltaTime);
            SpawnCutterTrail(deltaTime);

            return distanceTraveled >= lifespan;
        }

        private void DamageEntitiesOnPath(List<Creature> entities)
        {
            Vector2 start = position;
            // end lies behind the beam. With zero velocity the segment collapses to a point, and
            // IsNearSegment falls back to plain distance.
            Vector2 end = start - velocity * FIELDSPLITTER_RANGE;

            // Iterating in reverse keeps the indices valid if a hit removes a creature from the
            // list mid-loop.
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                Creature entity = entities[i];
                if (!entity.HasHealth())
                    continue;
                // Creatures belonging to the owner are skipped; with no owner, nothing is
                // filtered.
                if (Owner() != null && entity.OwnerId == Owner().Id)
                    continue;

                Vector2 center = entity.GetBounds().Center.ToVector2();
                if (!IsNearSegment(center, end, start, FIELDSPLITTER_WIDTH))
                    continue;

                if (lastHitTimes.TryGetValue(entity.Id(), out float lastHitTime) &&
                    waveTimer - lastHitTime < RAPID_HIT_BASE_INTERVAL)
                    continue;

                // The stamp is written before the remote check, so remote copies keep the same
                // cooldown rhythm while applying no damage.
                lastHitTimes[entity.Id()] = waveTimer;
                if (!IsRemote())
                    HitEntity(entity, Owner());

                // The 25% particle roll happens only on frames where a hit passes the cooldown.
                if (MainGame.Instance().Rng.NextDouble() < 0.25)
                    MainGame.Instance().Particles().SpawnExplosionParticles(center, 6, new Color(255, 235, 145), 0.45f);
            }
        }

        private static bool IsNearSegment(Vector2 point, Vector2 segmentStart, Vector2 segmentEnd, float maxDistance)
        {
            Vector2 segment = segmentEnd - segmentStart;
            float lengthSquared = segment.LengthSquared();
            // At near-zero length the point is compared with segmentEnd, which
            // DamageEntitiesOnPath passes as the beam's position.
            if (lengthSquared <= 0.0001f)
                return Vector2.Distance(point, segmentEnd) <= maxDistance;

            // t projects the point onto the segment and is clamped, so points past either end
            // measure to that endpoint. Example: segment (0,0) to (220,0), point (300,50): t ≈
            // 1.36 clamps to 1, closest is (220,0), distance ≈ 94.3, which is within 95.
            float t = Vector2.Dot(point - segmentStart, segment) / lengthSquared;
            t = Math.Clamp(t, 0f, 1f);
            Vector2 closest = segmentStart + segment * t;
            return Vector2.Distance(point, closest) <= maxDistance;
        }

        #endregion

        #region Visuals

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Only the batched renderer draws the beam body; otherwise nothing is drawn here and
            // the beam shows only through its particles.
            if (Camera.UseBatchedRenderer)
            {
                ProjectileVisuals renderArgs = BuildVisuals();
                ProjectileRenderer.Submit(in renderArgs);
                return;
            }
        }

        internal override ProjectileVisuals BuildVisuals()
        {
            ProjectileVisuals packet = base.BuildVisuals();
            packet.Kind = SpriteBlend.Sweep;
            packet.Width = FIELDSPLITTER_WIDTH;
            packet.Length = 55f;
            packet.Tint = BeamTint;
            return packet;
        }

        private void SpawnCutterTrail(float deltaTime)
        {
            // Fires every 0.03 s. The timer resets before the visibility check, so a hidden beam
            // still uses up its interval.
            trailAccum += deltaTime;
            if (trailAccum < 0.03f)
                return;

            trailAccum = 0f;
            if (!IsVisibleAt(position))
                return;

            Random rng = MainGame.Instance().Rng;
            Vector2 forward = velocity;
            // A near-zero velocity falls back to +X so that Normalize always has a nonzero vector.
            if (forward.LengthSquared() <= 0.0001f)
                forward = new Vector2(1f, 0f);
            forward.Normalize();
            Vector2 side = new Vector2(-forward.Y, forward.X);

            // Wobble of ±6% at 16 rad/s of waveTimer gives widths from about 91.1 to 102.7.
            float wobble = 1f + (float)Math.Sin(waveTimer * 16f) * 0.06f;
            float width = ARC_WIDTH * wobble;
            // This works out to position + forward × 0.43 × width (−0.22 + 1 − 0.35), about 41.7
            // units ahead at base width; particles spawn there and drift backward.
            Vector2 tail = PointOnArc(position - forward * (width * 0.22f), forward, side, width, 0f) - forward * (width * 0.35f);

            for (int i = 0; i < 5; i++)
            {
                float lateral = ((float)rng.NextDouble() - 0.5f) * 26f;
                Vector2 spawnPos = tail + side * lateral;
                // Drift is 40–95 backward plus up to ±12 sideways. Lifetimes run 0.16–0.30 and
                // sizes 5.2–9.1, with even indices blue and odd ones gold (three blue, two gold).
                Vector2 drift = -forward * (40f + (float)rng.NextDouble() * 55f) + side * (((float)rng.NextDouble() - 0.5f) * 24f);
                float life = 0.16f + (float)rng.NextDouble() * 0.14f;
                float size = 5.2f + (float)rng.NextDouble() * 3.9f;
                Color color = i % 2 == 0 ? new Color(80, 180, 255) : new Color(255, 236, 150);
                MainGame.Instance().Particles().SpawnCustomParticle(spawnPos, drift, life, color, size, 1f, 0f);
            }
        }

        private void SpawnArcParticles(float deltaTime)
        {
            arcAccum += deltaTime;
            if (arcAccum < 0.02f)
                return;

            arcAccum = 0f;
            if (!IsVisibleAt(position))
                return;

            Random rng = MainGame.Instance().Rng;
            Vector2 forward = velocity;
            if (forward.LengthSquared() <= 0.0001f)
                forward = new Vector2(1f, 0f);
            forward.Normalize();
            Vector2 side = new Vector2(-forward.Y, forward.X);

            float wobble = 1f + (float)Math.Sin(waveTimer * 16f) * 0.06f;
            float outerRadius = ARC_WIDTH * wobble;
            float innerRadius = outerRadius * 0.66f;
            // The outer arc is centred 0.22 r behind position. The inner arc, of radius 0.66 r, is
            // centred 0.45 r ahead of that, which is 0.23 r ahead of position.
            Vector2 outerCenter = position - forward * (outerRadius * 0.22f);
            Vector2 innerCenter = outerCenter + forward * (outerRadius * 0.45f);

            // A 148° sweep, spanning ±74° around forward.
            float sweep = MathHelper.ToRadians(148f);
            float startAngle = -sweep * 0.5f;
            float endAngle = sweep * 0.5f;

            for (int i = 0; i < 18; i++)
            {
                // Dividing by 17 makes the 18 samples include both ends of the sweep.
                float progress = i / 17f;
                float angle = MathHelper.Lerp(startAngle, endAngle, progress);
                Vector2 outerPoint = PointOnArc(outerCenter, forward, side, outerRadius, angle);
                Vector2 innerPoint = PointOnArc(innerCenter, forward, side, innerRadius, angle);
                Vector2 midPoint = Vector2.Lerp(outerPoint, innerPoint, 0.45f);

                Vector2 outward = outerPoint - innerPoint;
                // Where the two arcs cross the points coincide, so side stands in for the zero
                // vector before normalising.
                if (outward.LengthSquared() <= 0.0001f)
                    outward = side;
                outward.Normalize();

                // This is 1 at the middle of the sweep and 0 at the ends. Samples 8 and 9
                // (progress ≈ 0.47 and 0.53) get about 0.94, so the centre particles push
                // furthest.
                float middleWeight = 1f - Math.Abs((progress - 0.5f) * 2f);
                Vector2 outerDrift = outward * (24f + middleWeight * 20f) + forward * (34f + middleWeight * 10f);
                Vector2 innerDrift = outward * (10f + middleWeight * 10f) + forward * (22f + middleWeight * 8f);
                outerDrift += side * (((float)rng.NextDouble() - 0.5f) * 16f);
                innerDrift += side * (((float)rng.NextDouble() - 0.5f) * 12f);

                // Blue particles ride the outer arc; gold ones sit 45% of the way toward the inner
                // arc and drift less.
                MainGame.Instance().Particles().SpawnCustomParticle(outerPoint, outerDrift,
                    0.16f + (float)rng.NextDouble() * 0.14f, new Color(55, 140, 255),
                    5.2f + (float)rng.NextDouble() * 2.5f, 1f, 0f);
                MainGame.Instance().Particles().SpawnCustomParticle(midPoint, innerDrift,
                    0.12f + (float)rng.NextDouble() * 0.1f, new Color(255, 241, 170),
                    4.2f + (float)rng.NextDouble() * 2.1f, 1f, 0f);
            }
        }

        /// <summary>
        /// A null map, an off-map cell or a tile not marked Tile.Visible all count as hidden, which
        /// matches the culling in NovaProjectile.Draw.
        /// </summary>
        private bool IsVisibleAt(Vector2 worldPosition)
        {
            DungeonMap map = MainGame.Instance().tileMap;
            if (map == null)
                return false;

            int tileSize = map.TileSize();
            Point cell = new Point((int)(worldPosition.X / tileSize), (int)(worldPosition.Y / tileSize));
            if (cell.X < 0 || cell.Y < 0 || cell.X >= map.Tiles2.GetLength(0) || cell.Y >= map.Tiles2.GetLength(1))
                return false;

            return map.Tiles2[cell.X, cell.Y] == Tile.Visible;
        }

        /// <summary>
        /// Angle 0 gives center + forward × radius, and positive angles swing toward side. forward
        /// and side must be unit length and perpendicular, as both callers build them.
        /// </summary>
        private static Vector2 PointOnArc(Vector2 center, Vector2 forward, Vector2 side, float radius, float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            return center + forward * (cos * radius) + side * (sin * radius);
        }

        #endregion
    }
}
