/*
 * Keeps a short history of positions for each keyed object and draws each history as a fading
 * ribbon. AddPoint appends or moves points and restyles the trail. Update advances the shared
 * clock, ages out old points, and forgets trails that have stayed empty past a grace period. Draw
 * packs every trail into one vertex and index list and draws it additively in a single call. Point
 * times and ages come from Time, which only Update advances, so between updates AddPoint and Draw
 * see time standing still.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Game
{
    internal static class TrailRenderer
    {
        /// <summary>
        /// New keys are ignored once 320 trails exist. Each trail keeps at most 24 points, dropping
        /// the oldest.
        /// </summary>
        private const int MaxTrails = 320;
        private const int MaxPointsPerTrail = 24;
        /// <summary>
        /// A point closer than this to the newest one replaces it instead of being appended.
        /// </summary>
        private const float MinPointSpacing = 14f;
        private const float StaleTrailGrace = 0.25f;

        private static readonly Dictionary<object, TrailHistory> Trails = new Dictionary<object, TrailHistory>();
        /// <summary>
        /// Reused by Update to collect expired keys, because the dictionary can't be changed while
        /// it is being enumerated.
        /// </summary>
        private static readonly List<object> ExpiredKeys = new List<object>();
        /// <summary>
        /// Starting sizes only; Draw grows these by doubling when more room is needed.
        /// </summary>
        private static VertexPositionColor[] VertexBuffer = new VertexPositionColor[3072];
        private static int[] IndexBuffer = new int[12288];
        private static float Time;
        private static BasicEffect TrailEffect;

        public static void Update(float deltaTime)
        {
            Time += deltaTime;
            ExpiredKeys.Clear();
            foreach (KeyValuePair<object, TrailHistory> entry in Trails)
            {
                TrailHistory trail = entry.Value;
                // Points are appended in time order, so the oldest sit at the front and removal
                // stops at the first one still within Lifetime.
                while (trail.Points.Count > 0 && Time - trail.Points[0].Time > trail.Lifetime)
                    trail.Points.RemoveAt(0);

                // An empty trail survives for StaleTrailGrace after its last AddPoint, so a key
                // that pauses briefly keeps its entry.
                if (trail.Points.Count == 0 && Time - trail.LastSeenTime > StaleTrailGrace)
                    ExpiredKeys.Add(entry.Key);
            }

            foreach (object key in ExpiredKeys)
                Trails.Remove(key);
        }

        public static void Clear()
        {
            Trails.Clear();
        }

        public static void AddPoint(object key, Vector2 worldPosition, float width, Color tint, float lifetime = 0.28f, float height = 0f)
        {
            // When Camera.lxv is set, Camera.a's result replaces the position. height is then
            // subtracted from Y.
            Vector2 position = Camera.lxv ? Camera.a(worldPosition.X, worldPosition.Y) : worldPosition;
            position.Y -= height;
            // With five arguments this binds to the overload below, which needs no default, so it
            // does not call itself.
            AddPoint(key, position, width, tint, lifetime);
        }

        public static void AddPoint(object key, Vector2 position, float width, Color tint, float lifetime = 0.28f)
        {
            if (!Trails.TryGetValue(key, out TrailHistory trail))
            {
                if (Trails.Count >= MaxTrails)
                    return;

                trail = new TrailHistory();
                Trails[key] = trail;
            }

            // Tint, width and lifetime belong to the whole trail, so the latest call restyles
            // every existing point. Lifetime is floored at 0.05.
            trail.Tint = tint;
            trail.Width = width;
            trail.Lifetime = Math.Max(0.05f, lifetime);
            trail.LastSeenTime = Time;

            List<TrailPoint> points = trail.Points;
            // Within 14 units of the newest point (compared squared, against 196), that point is
            // moved and its time refreshed. A slow or still object therefore keeps a fresh head
            // without filling the list.
            if (points.Count > 0 && Vector2.DistanceSquared(points[points.Count - 1].Position, position) < MinPointSpacing * MinPointSpacing)
            {
                points[points.Count - 1] = new TrailPoint { Position = position, Time = Time };
                return;
            }

            if (points.Count >= MaxPointsPerTrail)
                points.RemoveAt(0);

            points.Add(new TrailPoint { Position = position, Time = Time });
        }

        public static void Draw(GraphicsDevice device, global::Gameplay.d camera, int width, int height)
        {
            if (Trails.Count == 0 || camera == null)
                return;

            int vertexCount = 0;
            int indexCount = 0;
            foreach (TrailHistory trail in Trails.Values)
            {
                int pointCount = trail.Points.Count;
                // A trail needs at least two points to form a segment.
                if (pointCount < 2)
                    continue;

                // Each point adds three vertices and each segment twelve indices. For example, the
                // 3072-vertex buffer doubles to 6144 once more than 3072 vertices are needed.
                EnsureCapacity(ref VertexBuffer, vertexCount + pointCount * 3);
                EnsureCapacity(ref IndexBuffer, indexCount + (pointCount - 1) * 12);

                int firstVertex = vertexCount;
                for (int i = 0; i < pointCount; i++)
                {
                    TrailPoint point = trail.Points[i];
                    // The tangent runs from the previous point to the next, using the point itself
                    // at either end, and falls back to +X when the two coincide.
                    Vector2 previous = trail.Points[Math.Max(0, i - 1)].Position;
                    Vector2 tangent = trail.Points[Math.Min(pointCount - 1, i + 1)].Position - previous;
                    float length = tangent.Length();
                    tangent = length > 0.001f ? tangent / length : Vector2.UnitX;
                    Vector2 normal = new Vector2(-tangent.Y, tangent.X);

                    // age runs from 0 for a fresh point to 1 at its lifetime. At age 0.5 the core
                    // alpha is 0.25·255 → 63 and the half-width is 0.325·Width, shrinking to
                    // 0.15·Width at the end.
                    float age = MathHelper.Clamp((Time - point.Time) / trail.Lifetime, 0f, 1f);
                    float fade = (1f - age) * (1f - age);
                    float halfWidth = trail.Width * 0.5f * (0.3f + 0.7f * (1f - age));

                    Color core = trail.Tint;
                    core.A = (byte)(fade * 255f);
                    Color edge = trail.Tint;
                    // Edge vertices are fully transparent, so alpha falls off from the center line
                    // outward.
                    edge.A = 0;

                    // Vertices are written in the order edge, core, edge, which the index offsets
                    // below rely on.
                    VertexBuffer[vertexCount++] = new VertexPositionColor(new Vector3(point.Position + normal * halfWidth, 0f), edge);
                    VertexBuffer[vertexCount++] = new VertexPositionColor(new Vector3(point.Position, 0f), core);
                    VertexBuffer[vertexCount++] = new VertexPositionColor(new Vector3(point.Position - normal * halfWidth, 0f), edge);
                }

                for (int segment = 0; segment < pointCount - 1; segment++)
                {
                    // Each segment joins this point's three vertices to the next point's three
                    // with four triangles, two for each half of the ribbon.
                    int current = firstVertex + segment * 3;
                    int next = current + 3;

                    IndexBuffer[indexCount++] = current;
                    IndexBuffer[indexCount++] = current + 1;
                    IndexBuffer[indexCount++] = next;
                    IndexBuffer[indexCount++] = current + 1;
                    IndexBuffer[indexCount++] = next + 1;
                    IndexBuffer[indexCount++] = next;

                    IndexBuffer[indexCount++] = current + 1;
                    IndexBuffer[indexCount++] = current + 2;
                    IndexBuffer[indexCount++] = next + 1;
                    IndexBuffer[indexCount++] = current + 2;
                    IndexBuffer[indexCount++] = next + 2;
                    IndexBuffer[indexCount++] = next + 1;
                }
            }

            // Reached when every trail has fewer than two points.
            if (indexCount == 0)
                return;

            // Created once, on the first draw that has something to show, using the device passed
            // in.
            if (TrailEffect == null)
            {
                TrailEffect = new BasicEffect(device)
                {
                    VertexColorEnabled = true,
                    TextureEnabled = false,
                    LightingEnabled = false,
                    World = Matrix.Identity
                };
            }

            // The view matrix comes from camera.a(), and the projection maps width×height pixels
            // with a top-left origin.
            TrailEffect.View = camera.a();
            TrailEffect.Projection = Matrix.CreateOrthographicOffCenter(0f, width, height, 0f, 0f, 1f);
            // Additive blending weights color by source alpha, so the transparent edges add
            // nothing and older points add less.
            device.BlendState = BlendState.Additive;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
            TrailEffect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, VertexBuffer, 0, vertexCount, IndexBuffer, 0, indexCount / 3);
        }

        /// <summary>
        /// Doubles the current length until it reaches required, keeping existing contents. A
        /// buffer never shrinks.
        /// </summary>
        private static void EnsureCapacity<T>(ref T[] buffer, int required)
        {
            if (buffer.Length >= required)
                return;

            int size = buffer.Length;
            while (size < required)
                size *= 2;

            Array.Resize(ref buffer, size);
        }

        /// <summary>
        /// Per-key trail: one shared style plus up to MaxPointsPerTrail points, oldest first.
        /// </summary>
        private class TrailHistory
        {
            public Color Tint;
            public float Width;
            public float Lifetime;
            public float LastSeenTime;
            public readonly List<TrailPoint> Points = new List<TrailPoint>(MaxPointsPerTrail);
        }

        /// <summary>
        /// A position and the value of Time when it was recorded or last moved.
        /// </summary>
        private struct TrailPoint
        {
            public Vector2 Position;
            public float Time;
        }
    }
}
