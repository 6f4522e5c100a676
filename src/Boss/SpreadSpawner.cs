/*
 * Plans enemy spawn positions for a timed phase and hands them to an EnemySpawner a few at a time.
 * Begin resets the static state and derives a multiplier, wave batch size, trickle rate, wave
 * schedule and speed scale. Tick, called each frame, fires due waves, turns trickle time into
 * single spawns, rebuilds a stalled queue and releases queued points. QueueFormation finds an open
 * off-screen anchor around the hero and lays rows of lanes into the shared queue, with queueCursor
 * marking what has been released. Nothing runs until Begin succeeds.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Game;
using Gameplay;

namespace Boss
{
    internal static class SpreadSpawner
    {
        /// <summary>
        /// Cap on alive plus pending enemies, checked before waves, trickle, rebuilds and releases.
        /// </summary>
        internal const int MaxQueued = 420;
        internal const float MinRate = 3f;
        internal const float MaxRate = 5f;
        internal const int DirectionCount = 10;
        internal const float SpawnSpeedFactor = 0.9f;
        internal const float SpacingBoost = 1.15f;
        private const float BatchFraction = 0.85f;
        private const float WaveSpan = 17f;
        private const float BurstSpan = 8.5f;
        /// <summary>
        /// Golden angle in radians; repeated steps spread directions evenly around the circle.
        /// </summary>
        private const float GoldenAngle = 2.399963f;
        private const float AngleJitter = 0.45f;
        /// <summary>
        /// Seconds removed from the duration before the wave span is planned.
        /// </summary>
        private const float StartDelay = 22f;
        private const int MinBatch = 8;
        private const int MaxBatch = 150;
        private const float LaneSpacing = 118f;
        private const float RowSpacing = 128f;
        private const int MaxLanes = 26;
        private const int MaxPerFrame = 6;
        private const float MinDistance = 1400f;
        private const float MaxDistance = 5200f;
        private const float DistanceStep = 150f;
        private const float OffscreenDistance = 2800f;
        private const int ViewMargin = 260;
        private const float StallTime = 1.5f;

        /// <summary>
        /// Set only by a successful Begin and cleared by Reset; IsActive requires it.
        /// </summary>
        private static bool mmg;
        private static float clock;
        private static float nextWaveTime;
        private static float waveInterval;
        private static float trickleRate;
        private static float trickleAccumulator;
        private static int wavesLeft;
        private static int batchSize;
        private static int queueCursor;
        private static float stallTimer;
        private static float speedScale = 1f;
        private static float lastAngle = float.NaN;
        private static readonly List<Vector2> queue = new List<Vector2>(160);

        internal static float Scale { get; private set; } = 1f;

        internal static bool IsActive
        {
            get { return mmg && MainGame.Instance != null && MainGame.Instance.IsWorldReady(); }
        }

        /// <summary>
        /// Speed factor from the last Begin while active, otherwise 1.
        /// </summary>
        internal static float GetSpeedScale()
        {
            if (!IsActive)
            {
                return 1f;
            }

            return speedScale;
        }

        internal static void Reset()
        {
            mmg = false;
            Scale = 1f;
            speedScale = 1f;
            lastAngle = float.NaN;
            clock = 0f;
            nextWaveTime = 0f;
            waveInterval = 0f;
            trickleRate = 0f;
            trickleAccumulator = 0f;
            wavesLeft = 0;
            batchSize = 0;
            queue.Clear();
            queueCursor = 0;
            stallTimer = 0f;
        }

        /// <summary>
        /// Only Reset runs when the world is not ready or when duration or interval is not
        /// positive.
        /// </summary>
        internal static void Begin(int level, float duration, double spawnInterval)
        {
            Reset();
            MainGame game = MainGame.Instance;
            if (game == null || !game.IsWorldReady() || duration <= 0f || spawnInterval <= 0d)
            {
                return;
            }

            mmg = true;
            float levelFactor = MathHelper.Clamp((level - 1) / 9f, 0f, 1f);
            Scale = MathHelper.Lerp(MinRate, MaxRate, levelFactor) * TrialManager.GetSpeedMultiplier();
            // Example with level 5, duration 60, interval 1 and a multiplier of 1: Scale about
            // 3.89, baseCount 60, scaledCount about 233.3, span 38, waveCount 3, batchSize 66,
            // trickle about 0.59 per second. That gives burstCount 5 waves 7.6 s apart,
            // plannedCount about 365.3 and speedScale about 0.164.
            double baseCount = duration / spawnInterval;
            double scaledCount = baseCount * Scale;
            float span = Math.Max(1f, duration - StartDelay);
            int waveCount = Math.Max(1, (int)MathF.Ceiling(span / WaveSpan));
            batchSize = Math.Clamp((int)Math.Round(scaledCount * BatchFraction / waveCount), MinBatch, MaxBatch);
            trickleRate = (float)(Math.Max(0d, scaledCount - (double)batchSize * waveCount) / duration);
            int burstCount = Math.Max(1, (int)MathF.Ceiling(span / BurstSpan));
            waveInterval = span / burstCount;
            wavesLeft = burstCount;
            // StallTime doubles as the first wave's start time.
            nextWaveTime = StallTime;
            double plannedCount = (double)batchSize * burstCount + (double)trickleRate * duration;
            // Shrinks speed by baseCount / plannedCount when the plan exceeds the unscaled count.
            speedScale = plannedCount > baseCount ? (float)(baseCount / plannedCount) : 1f;
        }

        /// <summary>
        /// Order matters: waves and trickle add to the queue, stall handling may relocate what is
        /// pending, then up to MaxPerFrame points are released.
        /// </summary>
        internal static void Tick(float deltaSeconds, EnemySpawner spawner, bool running)
        {
            if (!IsActive || spawner == null)
            {
                return;
            }

            MainGame game = MainGame.Instance;
            // While not running, pending points are dropped only if controls are locked; otherwise
            // they wait.
            if (!running)
            {
                if (game.ControlsLocked)
                {
                    queue.Clear();
                    queueCursor = 0;
                }

                return;
            }

            clock += deltaSeconds;
            if (wavesLeft > 0 && clock >= nextWaveTime)
            {
                // A wave is used up even when skipped for lack of room or a failed formation.
                wavesLeft--;
                nextWaveTime += waveInterval;
                // Room subtracts pending points, so a wave cannot plan past the cap; fewer than
                // MinBatch slots skips it.
                int room = MaxQueued - spawner.GetAliveCount() - PendingCount;
                int count = Math.Min(batchSize, room);
                if (count >= MinBatch && QueueFormation(spawner, count, true))
                {
                    stallTimer = 0f;
                }
            }

            trickleAccumulator += trickleRate * deltaSeconds;
            // Each whole unit queues one enemy at its own formation; the fraction carries over.
            while (trickleAccumulator >= 1f)
            {
                trickleAccumulator--;
                if (spawner.GetAliveCount() + PendingCount < MaxQueued)
                {
                    QueueFormation(spawner, 1, false);
                }
            }

            if (PendingCount == 0)
            {
                return;
            }

            // Counts time with points pending and none released; after 1.5 s the remaining count
            // is rebuilt at a fresh formation from a random angle.
            stallTimer += deltaSeconds;
            if (stallTimer > StallTime && spawner.GetAliveCount() < MaxQueued)
            {
                int pending = PendingCount;
                queue.Clear();
                queueCursor = 0;
                stallTimer = 0f;
                QueueFormation(spawner, pending, false);
            }

            int released = 0;
            // At most six per frame, and release pauses while alive enemies are at the cap.
            for (; queueCursor < queue.Count && released < MaxPerFrame && spawner.GetAliveCount() < MaxQueued; released++)
            {
                spawner.QueueSpawn(queue[queueCursor++], true);
            }

            if (released > 0)
            {
                stallTimer = 0f;
            }

            if (queueCursor >= queue.Count)
            {
                // Emptying once all are released keeps the list from growing across the phase.
                queue.Clear();
                queueCursor = 0;
            }
        }

        private static int PendingCount
        {
            get { return queue.Count - queueCursor; }
        }

        /// <summary>
        /// Returns false when there is no map or count is not positive.
        /// </summary>
        private static bool QueueFormation(EnemySpawner spawner, int count, bool isWave)
        {
            MainGame game = MainGame.Instance;
            DungeonMap map = game.tileMap;
            if (map == null || map.Tiles == null || count <= 0)
            {
                return false;
            }

            Vector2 center = game.Hero != null && !game.Hero.IsDead() ? game.Hero.Position : map.Origin2;
            // Four enemies per lane, up to 26 lanes: 66 enemies give 17 lanes, half width 944, and
            // rows of 17, 17, 17 and 15.
            int lanes = Math.Clamp((int)Math.Ceiling(count / 4f), 1, MaxLanes);
            float halfWidth = (lanes - 1) * 0.5f * LaneSpacing;
            Rectangle view;
            view = default(Rectangle);
            // Without an attached camera view, an anchor only needs to be at least
            // OffscreenDistance away.
            bool useView = global::Game.Camera.Enabled && !global::Game.Camera.Detached && game.Camera != null;
            if (useView)
            {
                view = game.Camera.GetViewBounds();
                view.Inflate(ViewMargin, ViewMargin);
            }

            Random rng = game.Rng;
            float baseAngle = (float)(rng.NextDouble() * 6.2831854820251465);
            // Waves step a golden angle on from the last wave's side, jittered up to 0.45 rad;
            // other calls start at random.
            if (isWave && !float.IsNaN(lastAngle))
            {
                baseAngle = lastAngle + GoldenAngle + (float)(rng.NextDouble() * 2.0 - 1.0) * AngleJitter;
            }

            int bestScore = -1;
            Vector2 bestPosition = center;
            Vector2 bestDirection = Vector2.UnitX;
            // Tries up to ten directions a golden angle apart and keeps the one with the most open
            // tiles across the formation.
            for (int attempt = 0; attempt < DirectionCount; attempt++)
            {
                float angle = baseAngle + attempt * GoldenAngle;
                Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                Vector2 candidate;
                candidate = default(Vector2);
                bool found = false;
                // 26 distances are tried; the first open point outside the view inflated by 260
                // pixels becomes the anchor.
                for (float distance = MinDistance; distance <= MaxDistance; distance += DistanceStep)
                {
                    Vector2 point = center + direction * distance;
                    if (IsOpen(map, point) && !(useView ? view.Contains(global::Game.Camera.WorldToScreen(point.X, point.Y).ToPoint()) : distance < OffscreenDistance))
                    {
                        candidate = point;
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    Vector2 side = new Vector2(0f - direction.Y, direction.X);
                    int score = 0;
                    // Seven samples from -halfWidth to +halfWidth; 7 open ends the search.
                    for (int lane = -3; lane <= 3; lane++)
                    {
                        if (IsOpen(map, candidate + side * (halfWidth * lane / 3f)))
                        {
                            score++;
                        }
                    }

                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestPosition = candidate;
                        bestDirection = direction;
                        if (score == 7)
                        {
                            break;
                        }
                    }
                }
            }

            // No anchor anywhere: one spawner spawn point is tried per enemy, returning false only
            // if none succeeded.
            if (bestScore < 0)
            {
                bool added = false;
                for (int index = 0; index < count; index++)
                {
                    if (spawner.TryGetSpawnPoint(out var point))
                    {
                        queue.Add(point);
                        added = true;
                    }
                }

                return added;
            }

            if (isWave)
            {
                // Only waves record their side, so trickle and rebuilds leave the rotation alone.
                lastAngle = MathF.Atan2(bestDirection.Y, bestDirection.X);
            }

            Vector2 across = new Vector2(0f - bestDirection.Y, bestDirection.X);
            int placed = 0;
            for (int row = 0; placed < count; row++)
            {
                // Rows extend away from the centre, 128 units apart.
                Vector2 rowCenter = bestPosition + bestDirection * (row * RowSpacing);
                for (int lane = 0; lane < lanes && placed < count; lane++, placed++)
                {
                    float jitterX = (float)(rng.NextDouble() - 0.5) * 50f;
                    float jitterY = (float)(rng.NextDouble() - 0.5) * 50f;
                    // Each point is jittered up to 25 units across and along.
                    Vector2 point = rowCenter + across * ((lane - (lanes - 1) * 0.5f) * LaneSpacing + jitterX) + bestDirection * jitterY;
                    if (!IsOpen(map, point))
                    {
                        // Blocked points are pulled toward the row centre in quarter steps, else
                        // fall back to the anchor the ray search found open.
                        Vector2 fallback = bestPosition;
                        for (int step = 1; step <= 4; step++)
                        {
                            Vector2 pulled = Vector2.Lerp(point, rowCenter, step / 4f);
                            if (IsOpen(map, pulled))
                            {
                                fallback = pulled;
                                break;
                            }
                        }

                        point = fallback;
                    }

                    queue.Add(point);
                }
            }

            return true;
        }

        /// <summary>
        /// Negative coordinates or a non-positive tile size count as blocked; e.g. (200, 130) with
        /// 64-unit tiles maps to column 3, row 2. Preview maps also reject tiles outside Bounds.
        /// </summary>
        private static bool IsOpen(DungeonMap map, Vector2 position)
        {
            int tileSize = map.TileSize;
            if (tileSize <= 0 || position.X < 0f || position.Y < 0f)
            {
                return false;
            }

            int column = (int)(position.X / tileSize);
            int row = (int)(position.Y / tileSize);
            if (map.IsPreview() && !map.Bounds.Contains(column, row))
            {
                return false;
            }

            return map.IsOpen(column, row);
        }
    }
}
