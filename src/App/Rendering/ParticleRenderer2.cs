/*
 * Builds camera-facing particle sprites and flat ground rings from a ParticleSystem each frame and
 * draws them with one shared BasicEffect. Draw clears three static vertex lists, fills them
 * through AddBillboardQuad and AddRing, then sends them to the GPU with alpha-blended sprites
 * first, additive glow sprites next and additive rings last. The effect, texture and index array
 * are created lazily on the first call and reused afterwards, so every call shares that static
 * state. Calls are not meant to overlap, because the lists are cleared and refilled on each Draw.
 */
using System;
using System.Collections.Generic;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering
{
    internal static class ParticleRenderer2
    {
        /// <summary>
        /// Four vertices per sprite, in the corner order that the shared index pattern expects.
        /// </summary>
        private static readonly List<VertexPositionColorTexture> alphaQuads = new(16384);
        private static readonly List<VertexPositionColorTexture> additiveQuads = new(16384);
        /// <summary>
        /// Plain triangle list of 12 vertices per ring segment, drawn without indices.
        /// </summary>
        private static readonly List<VertexPositionColorTexture> ringVertices = new(4096);
        private static BasicEffect effect;
        private static Texture2D particleTexture;

        /// <summary>
        /// Number of particles that passed the filter in the last Draw call.
        /// </summary>
        public static int DrawnCount { get; private set; }

        private static void EnsureResources(GraphicsDevice device)
        {
            // Resources are created only once, for the device given on the first call.
            if (effect != null)
                return;

            effect = new BasicEffect(device)
            {
                TextureEnabled = true,
                VertexColorEnabled = true,
                LightingEnabled = false
            };

            // Procedural soft-radial particle sprite (white, alpha = falloff). Tinted per-vertex.
            particleTexture = new Texture2D(device, 32, 32);
            // Each pixel's coordinates are mapped to -0.5..0.5 around the texture centre, and
            // distance is then doubled so that 1 touches the inscribed circle's edge.
            var pixels = new Color[1024];
            for (var y = 0; y < 32; y++)
            {
                for (var x = 0; x < 32; x++)
                {
                    var dx = ((x + 0.5f) / 32f) - 0.5f;
                    var dy = ((y + 0.5f) / 32f) - 0.5f;
                    var distance = MathF.Sqrt((dx * dx) + (dy * dy)) * 2f;
                    // Soft falloff plus a bright inner core.
                    var alpha = MathHelper.Clamp(1f - distance, 0f, 1f);
                    // Smoothstep of the linear falloff, a*a*(3-2a): a=0.5 stays 0.5, and a=0.56
                    // (distance 0.44) gives about 0.59, which the core boost raises to about 0.84.
                    alpha *= alpha * (3f - 2f * alpha);
                    if (distance < 0.45f)
                        alpha = Math.Min(1f, alpha + 0.25f);

                    // Colour equals alpha in every channel, which suits the premultiplied
                    // AlphaBlend used for the sprites.
                    pixels[(y * 32) + x] = new Color(alpha, alpha, alpha, alpha);
                }
            }

            particleTexture.SetData(pixels);
        }

        // One shared quad-index buffer: the same 6-index-per-quad pattern for
        // every particle, so sprites are indexed draws instead of expanding
        // every quad into 6 duplicated vertices.
        private static short[] quadIndices = Array.Empty<short>();

        private static void EnsureQuadIndices(int quadCount)
        {
            // Grows only when more quads are needed, so the array is rebuilt at most a few times.
            if (quadIndices.Length >= quadCount * 6)
                return;
            // At least 1024 quads are built at once so that small frames do not rebuild the array
            // repeatedly.
            var capacity = Math.Max(quadCount, 1024);
            quadIndices = new short[capacity * 6];
            // Filling stops at quad 16384, where the vertex number would pass the 65536 limit of
            // 16-bit indices.
            for (var quad = 0; quad < capacity && (quad * 4) + 3 < 65536; quad++)
            {
                var vertex = quad * 4;
                var index = quad * 6;
                // Two triangles per quad, (0,1,2) and (0,2,3), which match the corner order
                // written by AddBillboardQuad.
                quadIndices[index] = (short)vertex;
                quadIndices[index + 1] = (short)(vertex + 1);
                quadIndices[index + 2] = (short)(vertex + 2);
                quadIndices[index + 3] = (short)vertex;
                quadIndices[index + 4] = (short)(vertex + 2);
                quadIndices[index + 5] = (short)(vertex + 3);
            }
        }

        public static void AddBillboardQuad(
            List<VertexPositionColorTexture> vertices,
            Vector3 center,
            float size,
            Color color,
            Vector3 right,
            Vector3 up)
        {
            // The size is a half-extent, so a size of 2 gives a quad 4 units wide.
            var rightOffset = right * size;
            var upOffset = up * size;
            vertices.Add(
                new VertexPositionColorTexture(
                    center - rightOffset + upOffset,
                    color,
                    new Vector2(0f, 0f)));
            vertices.Add(
                new VertexPositionColorTexture(
                    center + rightOffset + upOffset,
                    color,
                    new Vector2(1f, 0f)));
            vertices.Add(
                new VertexPositionColorTexture(
                    center + rightOffset - upOffset,
                    color,
                    new Vector2(1f, 1f)));
            vertices.Add(
                new VertexPositionColorTexture(
                    center - rightOffset - upOffset,
                    color,
                    new Vector2(0f, 1f)));
        }

        /// <summary>
        /// The view and projection are copied into the effect. Only particles whose UseGravity is
        /// set become sprites.
        /// </summary>
        public static void Draw(
            GraphicsDevice device,
            ParticleSystem particleSystem,
            Matrix view,
            Matrix projection)
        {
            if (particleSystem == null)
                return;

            EnsureResources(device);
            alphaQuads.Clear();
            additiveQuads.Clear();
            ringVertices.Clear();
            DrawnCount = 0;
            // The rows of the inverted view matrix are the camera's right and up axes in world
            // space, so quads built from them always face the camera.
            var inverseView = Matrix.Invert(view);
            var right =
                Vector3.Normalize(new Vector3(inverseView.M11, inverseView.M12, inverseView.M13));
            var up =
                Vector3.Normalize(new Vector3(inverseView.M21, inverseView.M22, inverseView.M23));
            var particles = particleSystem.Particles;
            for (var i = 0; i < particles.Count; i++)
            {
                var particle = particles[i];
                if (!particle.UseGravity)
                    continue;

                // The 0.001 floor keeps a MaxLife of zero from dividing by zero.
                var lifeFraction = MathHelper.Clamp(
                    particle.Life / Math.Max(0.001f, particle.MaxLife),
                    0f,
                    1f);
                // For example, Depth 6 gives 3; at half life the 0.7..1.0 scale is 0.85, so the
                // size is 2.55.
                var size = Math.Max(1.5f, particle.Depth * 0.5f) * (0.7f + (0.3f * lifeFraction));
                if (particle.IsSpawned)
                {
                    // Spawned particles glow additively, 35% larger and at most 90% bright.
                    // Scaling the colour also fades its alpha.
                    var glowColor = particle.Tint * (lifeFraction * 0.9f);
                    if (additiveQuads.Count / 4 < 15000) // global cap to bound draw cost
                        AddBillboardQuad(additiveQuads, particle.Position3D, size * 1.35f, glowColor, right, up);
                }
                else
                {
                    // Multiplying the whole colour, alpha included, by the remaining life fades
                    // the premultiplied sprite out evenly.
                    var color = particle.Tint * lifeFraction;
                    if (alphaQuads.Count / 4 < 15000) // global cap to bound draw cost
                        AddBillboardQuad(alphaQuads, particle.Position3D, size, color, right, up);
                }

                DrawnCount++;
            }

            // Each ring's 2D centre is placed on the XZ plane at height 2. Rings that are too
            // small or too faint are skipped.
            foreach (var (center, radius, thickness, color, strength) in particleSystem.RingWaves3D())
            {
                if (radius <= 1f || strength <= 0.01f)
                    continue;

                AddRing(
                    ringVertices,
                    new Vector3(center.X, 2f, center.Y),
                    radius,
                    thickness,
                    color * (strength * 0.85f),
                    Color.White * (strength * 0.9f));
            }

            effect.View = view;
            effect.Projection = projection;
            effect.World = Matrix.Identity;
            effect.Texture = particleTexture;
            // Depth is read but not written, so opaque scene geometry hides particles, yet
            // particles never hide each other by depth.
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = SamplerState.LinearClamp;
            if (alphaQuads.Count > 0)
            {
                // The alpha-blended sprites go first, and the additive glow and rings are then
                // added on top.
                device.BlendState = BlendState.AlphaBlend;
                DrawQuads(device, alphaQuads);
            }

            if (additiveQuads.Count > 0)
            {
                device.BlendState = BlendState.Additive;
                DrawQuads(device, additiveQuads);
            }

            if (ringVertices.Count > 0)
            {
                device.BlendState = BlendState.Additive;
                // Rings are drawn untextured. Texturing is turned back on afterwards because the
                // next frame's sprite passes share this effect.
                effect.TextureEnabled = false;
                foreach (var pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    var vertices = ringVertices.ToArray();
                    device.DrawUserPrimitives(
                        PrimitiveType.TriangleList,
                        vertices,
                        0,
                        vertices.Length / 3);
                }

                effect.TextureEnabled = true;
            }
        }

        private static void DrawQuads(GraphicsDevice device, List<VertexPositionColorTexture> quads)
        {
            // Four vertices make each quad, so 400 list entries give 100 quads.
            var quadCount = quads.Count / 4;
            EnsureQuadIndices(quadCount);

            // Flush in <=16k-sprite chunks (65536 verts / 4) using the shared
            // index buffer, instead of expanding 6 vertices per quad.
            var vertices = quads.ToArray();
            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                var drawn = 0;
                while (drawn < quadCount)
                {
                    // Each batch covers at most 16000 quads, or 64000 vertices, and stays below
                    // the 16-bit index limit. The vertex offset drawn*4 lets every batch reuse
                    // indices from zero, so only the first 16000 quads of index data are ever
                    // read.
                    var batch = Math.Min(quadCount - drawn, 16000);
                    device.DrawUserIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        vertices,
                        drawn * 4,
                        batch * 4,
                        quadIndices,
                        0,
                        batch * 2);
                    // Two triangles are drawn per quad, which is why the primitive count is
                    // batch*2.
                    drawn += batch;
                }
            }
        }

        internal static void AddRing(
            List<VertexPositionColorTexture> vertices,
            Vector3 center,
            float radius,
            float thickness,
            Color bandColor,
            Color edgeColor)
        {
            // For example, radius 10 and thickness 4 give a band from 6 out to 10 and a thin edge
            // from 10 out to 11. The inner radius is clamped at 0 for thick rings.
            var innerRadius = Math.Max(0f, radius - thickness);
            var ringRadius = radius;
            var outerRadius = radius + (thickness * 0.25f);
            var uv = new Vector2(0.5f, 0.5f);
            // There are 40 segments, each with 12 vertices, so one ring adds 480 vertices and 160
            // triangles.
            for (var i = 0; i < 40; i++)
            {
                var angle = i / 40f * MathF.PI * 2f;
                var nextAngle = (i + 1) / 40f * MathF.PI * 2f;
                var direction = new Vector3(MathF.Cos(angle), 0f, MathF.Sin(angle));
                var nextDirection = new Vector3(MathF.Cos(nextAngle), 0f, MathF.Sin(nextAngle));
                // Inner vertices carry a zero colour, so under additive blending the band fades
                // from full colour at the radius down to nothing at its inner edge.
                var innerA = new VertexPositionColorTexture(center + (direction * innerRadius), bandColor * 0f, uv);
                var ringA = new VertexPositionColorTexture(center + (direction * ringRadius), bandColor, uv);
                var innerB = new VertexPositionColorTexture(center + (nextDirection * innerRadius), bandColor * 0f, uv);
                var ringB = new VertexPositionColorTexture(center + (nextDirection * ringRadius), bandColor, uv);
                vertices.Add(innerA);
                vertices.Add(ringA);
                vertices.Add(innerB);
                vertices.Add(innerB);
                vertices.Add(ringA);
                vertices.Add(ringB);
                // The outer edge fades the same way from edgeColor at the radius to zero at radius
                // plus a quarter of the thickness.
                var outerA = new VertexPositionColorTexture(center + (direction * outerRadius), edgeColor * 0f, uv);
                var outerB = new VertexPositionColorTexture(center + (nextDirection * outerRadius), edgeColor * 0f, uv);
                var edgeA = new VertexPositionColorTexture(center + (direction * ringRadius), edgeColor, uv);
                var edgeB = new VertexPositionColorTexture(center + (nextDirection * ringRadius), edgeColor, uv);
                vertices.Add(edgeA);
                vertices.Add(outerA);
                vertices.Add(edgeB);
                vertices.Add(edgeB);
                vertices.Add(outerA);
                vertices.Add(outerB);
            }
        }
    }
}
