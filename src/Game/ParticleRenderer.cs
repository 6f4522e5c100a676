/*
 * Runs a GPU particle system. Spawn methods turn game-space effects such as bursts, sparks, dust,
 * blood and debris into quads. WriteQuad packs each quad's start state into a staging array, and
 * Flush copies that array into a fixed ring of 30000 quads in a dynamic vertex buffer. Draw then
 * renders the whole ring in one indexed call, passing the accumulated time so the effect can
 * animate every quad from its stored spawn data. Advance should run once per frame: it moves the
 * clock, refills the spark and blood budgets, and clears the cached screen bounds that the
 * spawners test against.
 */
using Boss;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Runtime.InteropServices;

namespace Game
{
    /// <summary>
    /// GPU particle system. Quads are staged into a ring vertex buffer; each quad stores its spawn
    /// time, motion, size and colours so the effect can animate it without further CPU updates.
    /// Per-frame budgets limit how many sparks and blood drops are spawned.
    /// </summary>
    internal static class ParticleRenderer
    {
        /// <summary>
        /// Ring size in quads. Each quad uses four vertices and six indices, so the ring holds
        /// 120000 vertices and 180000 indices.
        /// </summary>
        private const int MaxQuads = 30000;

        /// <summary>
        /// Packed with no padding so the 68-byte layout matches the offsets in Declaration: 12
        /// bytes of position, three 16-byte vectors, then two 4-byte colours.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ParticleVertex : IVertexType
        {
            /// <summary>
            /// X and Y hold the spawn position. Z holds the time at which the quad was spawned,
            /// taken from time plus any offset.
            /// </summary>
            public Vector3 Position;

            /// <summary>
            /// Holds velocity X and Y, then gravity, then lifetime in seconds.
            /// </summary>
            public Vector4 Motion;

            /// <summary>
            /// X and Y are the corner sign (±1). Z is the quad size and W is the rotation. These
            /// are the only fields that differ between a quad's four vertices.
            /// </summary>
            public Vector4 Corner;

            /// <summary>
            /// Holds extraX, extraY, a mode number and extraW. Callers pass mode 0 by default, 1
            /// for blood drops, 2 for mist and landing puffs, 3 for debris and on-screen quads, and
            /// 4 for droplets.
            /// </summary>
            public Vector4 Extras;

            public Color Tint;

            public Color SecondaryTint;

            VertexDeclaration IVertexType.VertexDeclaration => Declaration;

            /// <summary>
            /// The three Vector4 fields go out as texture coordinates 0–2 and the two colours as
            /// colour channels 0 and 1. The offsets must stay in step with the field order above.
            /// </summary>
            public static readonly VertexDeclaration Declaration = new VertexDeclaration(new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0), new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0), new VertexElement(28, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1), new VertexElement(44, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2), new VertexElement(60, VertexElementFormat.Color, VertexElementUsage.Color, 0), new VertexElement(64, VertexElementFormat.Color, VertexElementUsage.Color, 1));
        }

        private static DynamicVertexBuffer vertexBuffer;

        private static IndexBuffer indexBuffer;

        private static Effect effect;

        private static EffectParameter worldViewProjectionParameter;

        private static EffectParameter timeParameter;

        /// <summary>
        /// Holds 4096 vertices, so one batch is at most 1024 quads before WriteQuad forces a flush.
        /// </summary>
        private static readonly ParticleVertex[] staging = new ParticleVertex[4096];

        /// <summary>
        /// Ring slot the next written quad will occupy. It wraps to 0 after slot 29999, so new
        /// quads overwrite the oldest ones.
        /// </summary>
        private static int nextQuad;

        /// <summary>
        /// Seconds accumulated by Advance. Each quad stores this value at spawn time, and Draw
        /// sends the current value to the effect.
        /// </summary>
        private static float time;

        /// <summary>
        /// Number of quads in staging that are not yet copied. flushStart is the ring slot of the
        /// first of them.
        /// </summary>
        private static int stagedQuads;

        private static int flushStart;

        private const int SparkBudget = 420;

        /// <summary>
        /// Shared by sparks, dust and debris. It is refilled in Advance, and a spawn call can drive
        /// it below zero; after that, every later call is refused until the next Advance.
        /// </summary>
        private static int sparkBudget = 420;

        private const int BloodBudget = 260;

        private static int bloodBudget = 260;

        /// <summary>
        /// Camera's visible rectangle grown by 300 on each side. It is computed at most once per
        /// frame, and Advance clears visibleBoundsValid.
        /// </summary>
        private static Rectangle visibleBounds;

        private static bool visibleBoundsValid;

        private const float Gravity = 1500f;

        private const float DropGravity = 1500f;

        private static readonly Random random = new Random();

        public static bool IsEffectLoaded()
        {
            return effect != null;
        }

        public static int GetQuadCapacity()
        {
            return 30000;
        }

        /// <summary>
        /// Accepts null to disable drawing and spawning. Either parameter is null when the effect
        /// has no parameter by that name, and Draw tolerates that through its null-conditional
        /// calls.
        /// </summary>
        public static void SetEffect(Effect value)
        {
            effect = value;
            worldViewProjectionParameter = value?.Parameters["WorldViewProjection"];
            timeParameter = value?.Parameters["Time"];
        }

        /// <summary>
        /// Call once per frame before spawning. Without it, budgets stay spent and the cached
        /// bounds go stale.
        /// </summary>
        public static void Advance(float elapsed)
        {
            time += elapsed;
            sparkBudget = 420;
            bloodBudget = 260;
            visibleBoundsValid = false;
        }

        /// <summary>
        /// Creates the buffers lazily on first Draw because a GraphicsDevice is needed. After that
        /// it does nothing.
        /// </summary>
        private static void EnsureBuffers(GraphicsDevice device)
        {
            if (vertexBuffer != null)
            {
                return;
            }
            vertexBuffer = new DynamicVertexBuffer(device, ParticleVertex.Declaration, 30000 * 4, BufferUsage.WriteOnly);
            // Fills every vertex with default values so all slots that Draw covers have defined
            // contents before any quad is written there.
            vertexBuffer.SetData(new ParticleVertex[30000 * 4]);
            // Each quad gets two triangles, (0,1,2) and (0,2,3), over its corners (-1,-1), (1,-1),
            // (1,1), (-1,1). For quad 2 that is indices 8,9,10,8,10,11.
            int[] indices = new int[30000 * 6];
            for (int quad = 0; quad < 30000; quad++)
            {
                int vertex = quad * 4;
                int index = quad * 6;
                indices[index] = vertex;
                indices[index + 1] = vertex + 1;
                indices[index + 2] = vertex + 2;
                indices[index + 3] = vertex;
                indices[index + 4] = vertex + 2;
                indices[index + 5] = vertex + 3;
            }
            // Uses 32-bit indices because vertex numbers reach 119999, past the 16-bit limit of
            // 65535.
            indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        /// <summary>
        /// Copies the staged quads into the ring, starting at byte flushStart × 4 × 68.
        /// </summary>
        private static void Flush()
        {
            if (stagedQuads != 0)
            {
                // Quads staged before the buffers exist are dropped rather than kept.
                if (vertexBuffer == null)
                {
                    stagedQuads = 0;
                    return;
                }
                int vertexStride = ParticleVertex.Declaration.VertexStride;
                // NoOverwrite is valid here because each batch lands in ring slots that, in the
                // current pass around the ring, no other batch has written.
                vertexBuffer.SetData(flushStart * 4 * vertexStride, staging, 0, stagedQuads * 4, vertexStride, SetDataOptions.NoOverwrite);
                stagedQuads = 0;
            }
        }

        /// <summary>
        /// Rejects quads with zero or negative life or size. In CPU particle mode, only position,
        /// velocity, life, size and start colour go to the CPU system; gravity, rotation, end
        /// colour and extras are dropped. Unlike the other spawners, it checks neither the effect,
        /// a budget nor screen bounds.
        /// </summary>
        public static void SpawnQuad(Vector2 position, Vector2 velocity, float gravity, float life, float size, float rotation, Color startColor, Color endColor, float extraX = 0f, float extraY = 0f)
        {
            if (!(life <= 0f) && !(size <= 0f))
            {
                if (Camera.UseCpuParticles)
                {
                    MainGame.Instance()?.Particles()?.SpawnGpuRedirect(position, velocity, life, size, startColor);
                    return;
                }
                // With a perspective camera, positions are projected to screen space before
                // storage. Otherwise game coordinates are used unchanged.
                Vector2 projected = ((!Camera.IsPerspective) ? position : Camera.Project(position.X, position.Y));
                WriteQuad(projected, velocity, gravity, life, size, rotation, startColor, endColor, extraX, extraY);
            }
        }

        /// <summary>
        /// Stages one quad at the next ring slot. timeOffset moves the stored spawn time later than
        /// the current time; mode and extraW fill Extras Z and W.
        /// </summary>
        private static void WriteQuad(Vector2 position, Vector2 velocity, float gravity, float life, float size, float rotation, Color startColor, Color endColor, float extraX, float extraY, float mode = 0f, float extraW = 0f, float timeOffset = 0f)
        {
            // Staging is full at 4096 vertices (1024 quads), so it is emptied before adding more.
            if (stagedQuads * 4 >= staging.Length)
            {
                Flush();
            }
            // The first quad of a new batch fixes where that batch starts in the ring, and Flush
            // relies on that.
            if (stagedQuads == 0)
            {
                flushStart = nextQuad;
            }
            int first = stagedQuads * 4;
            Vector3 origin = new Vector3(position, time + timeOffset);
            Vector4 motion = new Vector4(velocity.X, velocity.Y, gravity, life);
            Vector4 extras = new Vector4(extraX, extraY, mode, extraW);
            for (int i = 0; i < 4; i++)
            {
                staging[first + i].Position = origin;
                staging[first + i].Motion = motion;
                staging[first + i].Extras = extras;
                staging[first + i].Tint = startColor;
                staging[first + i].SecondaryTint = endColor;
            }
            staging[first].Corner = new Vector4(-1f, -1f, size, rotation);
            staging[first + 1].Corner = new Vector4(1f, -1f, size, rotation);
            staging[first + 2].Corner = new Vector4(1f, 1f, size, rotation);
            staging[first + 3].Corner = new Vector4(-1f, 1f, size, rotation);
            stagedQuads++;
            nextQuad++;
            // Flushing before wrapping keeps each batch contiguous. Without it, a batch would
            // cross slot 29999 and Flush would write past the ring's end.
            if (nextQuad >= 30000)
            {
                Flush();
                nextQuad = 0;
            }
        }

        /// <summary>
        /// Spawns count quads in random directions. Vertical speed is scaled by 0.6, and rotation
        /// is uniform in [-3, 3). Life and size are uniform within their ranges. A count of zero or
        /// less spawns nothing.
        /// </summary>
        public static void SpawnBurst(Vector2 position, int count, Color startColor, Color endColor, float minSpeed, float maxSpeed, float minLife, float maxLife, float minSize, float maxSize, float gravity)
        {
            for (int i = 0; i < count; i++)
            {
                float angle = (float)(random.NextDouble() * Math.PI * 2.0);
                float speed = minSpeed + (float)random.NextDouble() * (maxSpeed - minSpeed);
                Vector2 velocity = new Vector2(MathF.Cos(angle) * speed, MathF.Sin(angle) * speed * 0.6f);
                SpawnQuad(position, velocity, gravity, minLife + (float)random.NextDouble() * (maxLife - minLife), minSize + (float)random.NextDouble() * (maxSize - minSize), ((float)random.NextDouble() - 0.5f) * 6f, startColor, endColor);
            }
        }

        /// <summary>
        /// Returns false when nothing was spawned: no effect, CPU mode, an exhausted budget, or an
        /// origin off screen.
        /// </summary>
        public static bool SpawnSparks(Vector2 position, Vector2 direction, Color color, float intensity = 1f)
        {
            if (effect == null || Camera.UseCpuParticles || sparkBudget <= 0)
            {
                return false;
            }
            Vector2 origin = position;
            Vector2 heading = direction;
            if (Camera.IsPerspective)
            {
                origin = Camera.Project(position.X, position.Y);
                // Projects a point 40 units along direction and subtracts the projected origin,
                // which gives the heading in screen space.
                heading = Camera.Project(position.X + direction.X * 40f, position.Y + direction.Y * 40f) - origin;
            }
            if (!IsOnScreen(origin))
            {
                return false;
            }
            // A near-zero heading falls back to +X so that Normalize never divides by zero.
            if (heading.LengthSquared() < 0.0001f)
            {
                heading = new Vector2(1f, 0f);
            }
            heading.Normalize();
            float angle = MathF.Atan2(heading.Y, heading.X);
            intensity = MathHelper.Clamp(intensity, 0.6f, 2.4f);
            // Density shrinks as the frame's budget drains. With a full budget of 420 and
            // intensity 1, that gives 38 sparks and 6 drops, and the budget drops by 46 to 374.
            // The next call then gets density 0.3 + 0.7 × 374/420 ≈ 0.92.
            float budgetRatio = (float)sparkBudget / 420f;
            float density = 0.3f + 0.7f * budgetRatio;
            int sparkCount = Math.Min(sparkBudget, (int)((24f + 14f * intensity) * density));
            int dropCount = (int)(6f * density);
            // The extra 2 pays for the two flash quads written next.
            sparkBudget -= sparkCount + dropCount + 2;
            Color bright = Color.Lerp(color, Color.White, 0.8f);
            Color dark = Color.Lerp(color, Color.Black, 0.45f);
            float scale = 0.8f + 0.2f * intensity;
            WriteQuad(origin, Vector2.Zero, 0f, 0.13f, 44f * scale, 0f, Color.White, bright, 0f, 0f);
            WriteQuad(origin, Vector2.Zero, 0f, 0.22f, 95f * scale, 0f, color * 0.7f, color * 0.25f, 0f, 0f);
            for (int i = 0; i < sparkCount; i++)
            {
                // Every fourth spark (i = 3, 7, 11…) flies backwards within ±1.2 rad. The rest
                // spread ±0.75 rad around the heading.
                bool backward = (i & 3) == 3;
                float sparkAngle = (backward ? (angle + (float)Math.PI + ((float)random.NextDouble() - 0.5f) * 2.4f) : (angle + ((float)random.NextDouble() - 0.5f) * 1.5f));
                float t = (float)random.NextDouble();
                // Squaring t biases forward sparks toward the slower end of 520–1670.
                float speed = (backward ? (320f + 520f * t) : (520f + 1150f * t * t)) * (0.8f + 0.2f * intensity);
                Vector2 velocity = new Vector2(MathF.Cos(sparkAngle) * speed, MathF.Sin(sparkAngle) * speed);
                // Subtracting from Y gives every spark an upward kick of 130–390, since screen Y
                // grows downward.
                velocity.Y -= 130f + (float)random.NextDouble() * 260f;
                // Starts each spark 10 ms along its path so it does not sit inside the flash, and
                // makes every third spark white.
                WriteQuad(origin + velocity * 0.01f, velocity, 950f, 0.32f + (float)random.NextDouble() * 0.45f, (2.6f + (float)random.NextDouble() * 2.6f) * scale, 0f, (i % 3 == 0) ? Color.White : bright, color, 0.05f, 4.2f);
            }
            float dropHeight = 34f * scale;
            // Uses the unprojected game position, because the map is indexed in 300-unit tiles of
            // game space.
            bool walkable = IsWalkableAt(position);
            Vector2 dropOrigin = origin + new Vector2(0f, dropHeight);
            for (int j = 0; j < dropCount; j++)
            {
                float dropAngle = (float)random.NextDouble() * (float)Math.PI * 2f;
                float dropSpeed = 60f + (float)random.NextDouble() * 200f;
                Vector2 dropVelocity = new Vector2(MathF.Cos(dropAngle) * dropSpeed, MathF.Sin(dropAngle) * dropSpeed * 0.55f);
                // Drops start dropHeight below the origin and fall from that height. Over walkable
                // tiles they get zero bounce; elsewhere they get a bounce of 0.36–0.62.
                SpawnDroplet(dropOrigin, dropVelocity, dropHeight, 60f + (float)random.NextDouble() * 260f, walkable ? 0f : (0.36f + 0.26f * (float)random.NextDouble()), 0.2f + 0.5f * (float)random.NextDouble(), (4f + (float)random.NextDouble() * 4f) * scale, bright, dark);
            }
            return true;
        }

        /// <summary>
        /// Computes the quad's lifetime from a fall under gravity 1500. root = √(u² + 2·1500·h) is
        /// the landing speed, and (u + root)/1500 is the time to land. With u = 0 and h = 34, root
        /// ≈ 319.4 and the fall takes ≈ 0.213 s.
        /// </summary>
        private static void SpawnDroplet(Vector2 position, Vector2 velocity, float height, float upwardSpeed, float bounce, float linger, float size, Color startColor, Color endColor)
        {
            height = Math.Max(0f, height);
            float root = MathF.Sqrt(upwardSpeed * upwardSpeed + 3000f * height);
            float life = (upwardSpeed + root) / 1500f;
            // With bounce b, each of three rebounds adds 2·root·bᵏ/1500 of airtime, plus linger.
            // With b = 0.5 that is 2 × 319.4 × 0.875 / 1500 ≈ 0.373 s. With no bounce, only 0.09 s
            // is added.
            life = ((!(bounce > 0f)) ? (life + 0.09f) : (life + 2f * root * (bounce + bounce * bounce + bounce * bounce * bounce) / 1500f + linger));
            // Height and upward speed go into Extras X and Y, mode 4 marks the quad as a droplet,
            // and the bounce goes into Extras W.
            WriteQuad(position, velocity, 1500f, life, size, (float)random.NextDouble() * 6.2832f, startColor, endColor, height, upwardSpeed, 4f, bounce);
        }

        /// <summary>
        /// Returns false when no map is loaded. Callers then treat the spot as not walkable.
        /// </summary>
        private static bool IsWalkableAt(Vector2 position)
        {
            DungeonMap map = MainGame.Instance()?.tileMap;
            if (map == null)
            {
                return false;
            }
            return map.IsWalkable((int)MathF.Floor(position.X / 300f), (int)MathF.Floor(position.Y / 300f));
        }

        /// <summary>
        /// Follows the same guards and budget as SpawnSparks. lift raises the flash and adds to the
        /// droplets' fall height.
        /// </summary>
        public static bool SpawnDust(Vector2 position, Vector2 direction, Color color, float intensity = 1f, float lift = 0f)
        {
            if (effect == null || Camera.UseCpuParticles || sparkBudget <= 0)
            {
                return false;
            }
            Vector2 origin = position;
            Vector2 heading = direction;
            if (Camera.IsPerspective)
            {
                origin = Camera.Project(position.X, position.Y);
                heading = Camera.Project(position.X + direction.X * 40f, position.Y + direction.Y * 40f) - origin;
            }
            if (!IsOnScreen(origin))
            {
                return false;
            }
            // Without a usable heading, dust spreads radially instead of along a cone.
            bool hasHeading = heading.LengthSquared() > 0.0001f;
            if (hasHeading)
            {
                heading.Normalize();
            }
            float angle = (hasHeading ? MathF.Atan2(heading.Y, heading.X) : 0f);
            intensity = MathHelper.Clamp(intensity, 0.6f, 2.4f);
            lift = Math.Max(0f, lift);
            float density = 0.3f + 0.7f * ((float)sparkBudget / 420f);
            int count = Math.Min(sparkBudget, (int)((8f + 7f * intensity) * density));
            // Charges three more than the droplet count.
            sparkBudget -= count + 3;
            float scale = 0.8f + 0.2f * intensity;
            Color bright = Color.Lerp(color, Color.White, 0.6f);
            Color dark = Color.Lerp(color, Color.Black, 0.35f);
            bool walkable = IsWalkableAt(position);
            float dropHeight = 26f * scale;
            Vector2 dropOrigin = origin + new Vector2(0f, dropHeight);
            float fallHeight = dropHeight + lift;
            WriteQuad(origin - new Vector2(0f, lift), Vector2.Zero, 0f, 0.14f, 30f * scale, 0f, bright, color, 0f, 0f);
            float totalFall = 0f;
            for (int i = 0; i < count; i++)
            {
                float t = (float)random.NextDouble();
                float speed = (80f + 330f * t) * (0.8f + 0.2f * intensity);
                Vector2 velocity;
                if (hasHeading)
                {
                    float spread = angle + ((float)random.NextDouble() - 0.5f) * 1.1f;
                    velocity = new Vector2(MathF.Cos(spread) * speed, MathF.Sin(spread) * speed);
                }
                else
                {
                    float spread = (float)random.NextDouble() * (float)Math.PI * 2f;
                    // Radial dust is flattened vertically by 0.55 and slowed overall by 0.6.
                    velocity = new Vector2(MathF.Cos(spread) * speed, MathF.Sin(spread) * speed * 0.55f) * 0.6f;
                }
                float upwardSpeed = -50f + 300f * (float)random.NextDouble();
                // Sums each droplet's time to reach the ground, using the same formula as
                // SpawnDroplet. The average then sets where and when the landing puff appears.
                totalFall += (upwardSpeed + MathF.Sqrt(upwardSpeed * upwardSpeed + 3000f * fallHeight)) / 1500f;
                SpawnDroplet(dropOrigin + new Vector2(((float)random.NextDouble() - 0.5f) * 12f, ((float)random.NextDouble() - 0.5f) * 8f), velocity, fallHeight, upwardSpeed, walkable ? 0f : (0.36f + 0.28f * (float)random.NextDouble()), 0.25f + 0.55f * (float)random.NextDouble(), (4.5f + 4.5f * (float)random.NextDouble()) * scale, (i % 3 == 0) ? Color.White : bright, dark);
            }
            if (walkable && count > 0)
            {
                float averageFall = totalFall / count;
                // The puff sits 230 units per second of average fall along the heading, or
                // directly below the origin when there is no heading.
                Vector2 landing = dropOrigin + (hasHeading ? heading * (230f * averageFall) : Vector2.Zero);
                // Mode 2 with timeOffset = averageFall stores a spawn time that later by the
                // drops' average fall time.
                WriteQuad(landing, new Vector2(0f, -46f), -22f, 0.6f, 22f * scale, 0f, new Color(214, 224, 228, 105), new Color(214, 224, 228, 0), 0f, 0f, 2f, 0f, averageFall);
                if (Camera.IsPerspective)
                {
                    // Unprojecting and dividing by 300 converts the landing point to tile
                    // coordinates for the fog-of-war light.
                    FogOfWar.AddLight(Camera.Unproject(landing.X, landing.Y) / 300f, 0.6f + 0.4f * intensity);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when there is no camera, so no effect spawns then. The point is truncated
        /// to int before the containment test.
        /// </summary>
        private static bool IsOnScreen(Vector2 position)
        {
            if (!visibleBoundsValid)
            {
                Gameplay.Camera camera = MainGame.Instance()?.Camera;
                if (camera == null)
                {
                    return false;
                }
                visibleBounds = camera.GetVisibleBounds();
                visibleBounds.Inflate(300, 300);
                visibleBoundsValid = true;
            }
            return visibleBounds.Contains((int)position.X, (int)position.Y);
        }

        /// <summary>
        /// Uses a separate blood budget of 260. offset is applied only after the on-screen test, so
        /// the test uses the unshifted origin.
        /// </summary>
        public static bool SpawnBlood(Vector2 position, Vector2 direction, float intensity, Vector2 offset, float height)
        {
            if (effect == null || Camera.UseCpuParticles || bloodBudget <= 0)
            {
                return false;
            }
            Vector2 origin = position;
            Vector2 heading = direction;
            if (Camera.IsPerspective)
            {
                origin = Camera.Project(position.X, position.Y);
                heading = Camera.Project(position.X + direction.X * 40f, position.Y + direction.Y * 40f) - origin;
            }
            if (!IsOnScreen(origin))
            {
                return false;
            }
            origin += offset;
            bool hasHeading = heading.LengthSquared() > 0.0001f;
            if (hasHeading)
            {
                heading.Normalize();
            }
            float angle = (hasHeading ? MathF.Atan2(heading.Y, heading.X) : 0f);
            intensity = MathHelper.Clamp(intensity, 0.5f, 2.4f);
            // Raises the fall height to at least 8.
            height = Math.Max(8f, height);
            float budgetRatio = (float)bloodBudget / 260f;
            float density = 0.3f + 0.7f * budgetRatio;
            int count = Math.Min(bloodBudget, (int)((12f + 13f * intensity) * density));
            // The extra 2 pays for the two mist quads, which are mode 2.
            bloodBudget -= count + 2;
            float scale = 0.85f + 0.15f * intensity;
            Color mist = new Color(140, 10, 16, 215);
            Color mistEnd = new Color(90, 4, 8, 0);
            Vector2 push = (hasHeading ? (heading * 55f) : Vector2.Zero);
            WriteQuad(origin, push + new Vector2(0f, -18f), 70f, 0.3f, 26f * scale, 0f, mist, mistEnd, 0f, 0f, 2f);
            WriteQuad(origin + push * 0.15f, push * 1.8f + new Vector2(0f, -30f), 90f, 0.24f, 16f * scale, 0f, mist, mistEnd, 0f, 0f, 2f);
            Color dried = new Color(92, 4, 10);
            for (int i = 0; i < count; i++)
            {
                // Without a heading, or for every fourth drop, the direction is fully random.
                // Otherwise it spreads ±0.85 rad around the heading.
                float dropAngle = (!hasHeading || (i & 3) == 3) ? ((float)random.NextDouble() * (float)Math.PI * 2f) : (angle + ((float)random.NextDouble() - 0.5f) * 1.7f);
                // Every sixth drop (i = 0, 6, 12…) is large and slower.
                bool large = i % 6 == 0;
                float t = (float)random.NextDouble();
                float speed = (large ? (70f + 190f * t) : (110f + 430f * t)) * (0.75f + 0.25f * intensity);
                Vector2 velocity = new Vector2(MathF.Cos(dropAngle) * speed, MathF.Sin(dropAngle) * speed * 0.6f);
                velocity.Y -= 130f + (float)random.NextDouble() * 300f;
                // Randomises each drop's fall height by −18.4 to +27.6, with a floor of 6.
                float fallHeight = Math.Max(6f, height + ((float)random.NextDouble() - 0.4f) * 46f);
                // velocity.Y is negative after the upward kick, so −velocity.Y is the upward speed
                // in the SpawnDroplet formula.
                float fallTime = (-velocity.Y + MathF.Sqrt(velocity.Y * velocity.Y + 3000f * fallHeight)) / 1500f;
                float shade = (float)random.NextDouble();
                Color dropColor = new Color(128 + (int)(62f * shade), 4 + (int)(10f * shade), 10 + (int)(12f * shade));
                // Life is the fall time plus 0.7–1.8 s. The fall time is also stored in Extras W,
                // and mode 1 marks the quad as a blood drop.
                WriteQuad(origin + new Vector2(((float)random.NextDouble() - 0.5f) * 14f, ((float)random.NextDouble() - 0.5f) * 18f), velocity, 1500f, fallTime + 0.7f + (float)random.NextDouble() * 1.1f, (large ? (4.2f + 2.6f * t) : (2.2f + 2.4f * (float)random.NextDouble())) * scale, 0f, dropColor, dried, 0.022f, 0f, 1f, fallTime);
            }
            return true;
        }

        /// <summary>
        /// Takes position as given, without projection, unlike the other spawners. It still rejects
        /// quads off screen or with no life or size, and writes them as mode 3. It uses no budget.
        /// </summary>
        public static void SpawnOnScreen(Vector2 position, Vector2 velocity, float gravity, float life, float size, Color startColor, Color endColor, float extraX = 0f, float rotation = 0f, float extraY = 0f)
        {
            if (effect == null || Camera.UseCpuParticles || life <= 0f || size <= 0f)
            {
                return;
            }
            if (!IsOnScreen(position))
            {
                return;
            }
            WriteQuad(position, velocity, gravity, life, size, rotation, startColor, endColor, extraX, extraY, 3f);
        }

        /// <summary>
        /// Uses the shared spark budget, charging the shard count plus 2 for the flash quads.
        /// </summary>
        public static bool SpawnDebris(Vector2 position, Vector2 direction, Color color, Color accent, float intensity = 1f)
        {
            if (effect == null || Camera.UseCpuParticles || sparkBudget <= 0)
            {
                return false;
            }
            Vector2 origin = position;
            Vector2 heading = direction;
            if (Camera.IsPerspective)
            {
                origin = Camera.Project(position.X, position.Y);
                heading = Camera.Project(position.X + direction.X * 40f, position.Y + direction.Y * 40f) - origin;
            }
            if (!IsOnScreen(origin))
            {
                return false;
            }
            bool hasHeading = heading.LengthSquared() > 0.0001f;
            if (hasHeading)
            {
                heading.Normalize();
            }
            float angle = (hasHeading ? MathF.Atan2(heading.Y, heading.X) : 0f);
            intensity = MathHelper.Clamp(intensity, 0.5f, 2.5f);
            float density = 0.3f + 0.7f * ((float)sparkBudget / 420f);
            // With a full budget and intensity 1, this gives 38 shards.
            int count = Math.Min(sparkBudget, (int)((22f + 16f * intensity) * density));
            sparkBudget -= count + 2;
            float scale = 0.85f + 0.2f * intensity;
            WriteQuad(origin, Vector2.Zero, 0f, 0.16f, 46f * scale, 0f, Color.White, color, 0f, 0f);
            WriteQuad(origin, Vector2.Zero, 0f, 0.34f, 120f * scale, 0f, new Color(color.R, color.G, color.B, (byte)120), new Color(color.R, color.G, color.B, (byte)0), 0f, 0f);
            for (int i = 0; i < count; i++)
            {
                float t = (float)random.NextDouble();
                Vector2 velocity;
                Color shardColor;
                if (hasHeading)
                {
                    float spread = angle + ((float)random.NextDouble() - 0.5f) * 1.5f;
                    float speed = (240f + 620f * t * t) * (0.8f + 0.2f * intensity);
                    velocity = new Vector2(MathF.Cos(spread) * speed, MathF.Sin(spread) * speed);
                }
                else
                {
                    float spread = (float)random.NextDouble() * (float)Math.PI * 2f;
                    float speed = (160f + 400f * t) * (0.8f + 0.2f * intensity);
                    velocity = new Vector2(MathF.Cos(spread) * speed, MathF.Sin(spread) * speed * 0.55f);
                }
                // All shards get an upward kick of 30–120.
                velocity.Y -= 30f + (float)random.NextDouble() * 90f;
                // Every fourth shard takes the accent colour. Of the rest, those where i is a
                // multiple of 3 are lightened, so i = 0, 6 are light and i = 3, 7 use the accent.
                shardColor = ((i % 4 == 3) ? accent : ((i % 3 == 0) ? Color.Lerp(color, Color.White, 0.7f) : color));
                // Passes a negative gravity of −60 to −150, a rotation within ±1.2, and mode 3.
                // The end colour keeps the shard's RGB at alpha 90.
                WriteQuad(origin + velocity * 0.015f, velocity, -60f - 90f * (float)random.NextDouble(), 0.7f + (float)random.NextDouble() * 0.9f, (9f + 12f * (float)random.NextDouble()) * scale, ((float)random.NextDouble() - 0.5f) * 2.4f, shardColor, new Color(shardColor.R, shardColor.G, shardColor.B, (byte)90), 4f + 10f * (float)random.NextDouble(), 3.6f, 3f);
            }
            return true;
        }

        /// <summary>
        /// Does nothing without an effect or camera. Buffers are created before the flush so
        /// pending quads are not dropped on the first frame.
        /// </summary>
        public static void Draw(GraphicsDevice device, Gameplay.Camera camera, int width, int height)
        {
            if (effect != null && camera != null)
            {
                EnsureBuffers(device);
                Flush();
                // Top 0 and bottom height give a Y-down screen projection, which is multiplied
                // after the camera transform.
                Matrix projection = Matrix.CreateOrthographicOffCenter(0f, width, height, 0f, 0f, 1f);
                worldViewProjectionParameter?.SetValue(camera.GetTransform() * projection);
                timeParameter?.SetValue(time);
                device.BlendState = BlendState.AlphaBlend;
                device.DepthStencilState = DepthStencilState.None;
                device.RasterizerState = RasterizerState.CullNone;
                device.SetVertexBuffer(vertexBuffer);
                device.Indices = indexBuffer;
                effect.CurrentTechnique.Passes[0].Apply();
                // Draws all 30000 quads (60000 triangles) every frame, however many are live. Each
                // quad's appearance comes from its stored data and the Time parameter.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 60000);
                device.SetVertexBuffer(null);
            }
        }
    }
}
