/*
 * Collects highlighted tiles and glowing beams into two static vertex lists, one alpha-blended and
 * one additive, and draws both in Flush. Callers queue work each frame with AddPoint and AddBeam,
 * then call Flush. Flush turns the queued tiles into floor quads at their tile heights, draws the
 * alpha-blended list and then the additive list with depth read but not written, and clears
 * everything.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace App.Rendering
{
    /// <summary>Additive beams of light for interactive world objects.</summary>
    internal static class DebugRenderer
    {
        /// <summary>
        /// Tiles wait here without geometry until Flush, because their height comes from the
        /// WorldRenderer passed to it.
        /// </summary>
        private static readonly List<(Point Tile, Color Color)> Queued = new();
        private static readonly List<VertexPositionColor> s_alphaBlendVertices = new(1024);
        private static readonly List<VertexPositionColor> AddedVertices = new(4096);
        /// <summary>
        /// Created on the first Flush that has something to draw, then reused.
        /// </summary>
        private static BasicEffect Effect;

        public static void ClearBuffers()
        {
            Queued.Clear();
            AddedVertices.Clear();
            s_alphaBlendVertices.Clear();
        }

        public static void AddPoint(int x, int y, Color color) => Queued.Add((new Point(x, y), color));

        /// <summary>
        /// Builds two triangles, a-b-c and a-c-d, so the corners must go around the quad's edge in
        /// order; a and b take the bottom colour, c and d the top.
        /// </summary>
        private static void AddQuad(List<VertexPositionColor> vertices,
            Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color bottom, Color top)
        {
            vertices.Add(new(a, bottom));
            vertices.Add(new(b, bottom));
            vertices.Add(new(c, top));
            vertices.Add(new(a, bottom));
            vertices.Add(new(c, top));
            vertices.Add(new(d, top));
        }

        /// <summary>
        /// The Vector2 Y of a and b is world Z, and the beam is lifted 3 units above floor.
        /// </summary>
        public static void AddBeam(Vector2 a, Vector2 b, float floor, bool corrupted, float phase)
        {
            var A = new Vector3(a.X, floor + 3f, a.Y);
            var B = new Vector3(b.X, floor + 3f, b.Y);
            var up = Vector3.Up * 80f; // visible into the sky
            var hot = corrupted ? new Color(255, 80, 70) : new Color(80, 180, 255);
            var core = corrupted ? new Color(255, 150, 140) : new Color(150, 240, 255);
            // Sin stays in -1..1, so pulse swings between 0.3 and 1.0.
            var pulse = 0.65f + 0.35f * MathF.Sin(phase * 5f); // breathing beam

            // Ground light + restrained vertical aura (not a daytime laser plane).
            AddQuad(s_alphaBlendVertices, A, B, B + up, A + up, hot * 0.20f, hot * 0.035f);

            // Horizontal bands resemble force-field step lines when repeated by height.
            for (int band = 1; band < 14; band++)
            {
                // Bands 1 to 13 start about 5.7 units apart, skipping 0 and 80; each is 1 unit
                // tall.
                var height = up * (band / 14f);
                AddQuad(AddedVertices, A + height, B + height, B + height + Vector3.Up, A + height + Vector3.Up,
                    hot * 0.13f, hot * 0.13f);
            }

            // Moving bright ring travels up each beam, making the effect feel alive.
            var ring = (MathF.Sin(phase * 2f) * 0.5f + 0.5f); // 0..1 over time
            // ring stays in 0..1, so this 5-unit quad starts between 0 and 80 units up.
            var ringHeight = up * ring;
            AddQuad(AddedVertices, A + ringHeight, B + ringHeight, B + ringHeight + Vector3.Up * 5f, A + ringHeight + Vector3.Up * 5f,
                core * 0.20f, core * 0.20f);

            // A horizontal direction across the beam; a and b must differ, since a zero cross
            // product cannot be normalized.
            var zDir = Vector3.Normalize(Vector3.Cross(B - A, Vector3.Up));
            for (int window = 0; window < 2; window++)
            {
                // Window 0 sits at the beam's foot and window 1 at its 80-unit top; each gets a
                // 16-unit glow, a 4-unit core and a flat 4-unit quad across the beam.
                var baseHeight = window * 80f;
                var baseA = A + Vector3.Up * baseHeight;
                var baseB = B + Vector3.Up * baseHeight;
                AddQuad(AddedVertices, baseA - Vector3.Up * 8f, baseB - Vector3.Up * 8f, baseB + Vector3.Up * 8f, baseA + Vector3.Up * 8f, hot * (0.12f * pulse), hot * (0.12f * pulse));
                AddQuad(AddedVertices, baseA - Vector3.Up * 2f, baseB - Vector3.Up * 2f, baseB + Vector3.Up * 2f, baseA + Vector3.Up * 2f, core * pulse, core * pulse);               // core
                AddQuad(AddedVertices, baseA - zDir * 2f, baseB - zDir * 2f, baseB + zDir * 2f, baseA + zDir * 2f, core * pulse, core * pulse);
            }

        }

        public static void Flush(GraphicsDevice gd, WorldRenderer h)
        {
            // One quad per tile, 300 world units across.
            const int Step = 300;

            foreach ((Point tile, Color color) in Queued)
            {
                // For example, tile (2, 3) covers x 600 to 900 and z 900 to 1200.
                float px = tile.X * Step, py = tile.Y * Step;
                float floor = h.GetTileHeight(tile.X, tile.Y) + 3f;
                AddQuad(s_alphaBlendVertices, new(px, floor, py), new(px + Step, floor, py),
                    new(px + Step, floor, py + Step), new(px, floor, py + Step), color, color);
            }
            // Points last one Flush, so they must be queued again every frame.
            Queued.Clear();
            // Returning here leaves the effect uncreated and the device states untouched.
            if (s_alphaBlendVertices.Count == 0 && AddedVertices.Count == 0) return;

            Effect ??= new BasicEffect(gd) { VertexColorEnabled = true, LightingEnabled = false, TextureEnabled = false };
            Effect.World = Matrix.Identity;
            Effect.View = OrbitCamera.View;
            Effect.Projection = OrbitCamera.ShadowProjection;
            gd.DepthStencilState = DepthStencilState.DepthRead; // always-on-top beams would hide the game
            // Quad winding is not kept consistent, so both sides must render.
            gd.RasterizerState = RasterizerState.CullNone;

            foreach (var pass in Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                gd.BlendState = BlendState.AlphaBlend;
                // Each three vertices make one triangle.
                if (s_alphaBlendVertices.Count > 0) gd.DrawUserPrimitives(PrimitiveType.TriangleList, s_alphaBlendVertices.ToArray(), 0, s_alphaBlendVertices.Count / 3);
                gd.BlendState = BlendState.Additive;
                if (AddedVertices.Count > 0) gd.DrawUserPrimitives(PrimitiveType.TriangleList, AddedVertices.ToArray(), 0, AddedVertices.Count / 3);
            }
            s_alphaBlendVertices.Clear();
            AddedVertices.Clear();
        }
    }
}
