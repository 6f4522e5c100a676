/*
 * Queues glow quads and draws them through a custom Effect in one indexed draw per batch. AddGlow
 * and AddSecondaryGlow each turn a glow description into four vertices via WriteCommand. AddGlow
 * fills a 64-command world queue that Render draws, and AddSecondaryGlow fills an 8-command queue
 * that Flush(SpriteBatch) drains in the middle of sprite drawing. That flush uses SpriteBatchState
 * to end the caller's batch, draw, and begin it again with the same settings. If the state can't
 * be read, the queued commands move into the world queue instead. Until SetEffect receives an
 * Effect, every add and draw does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Runtime.InteropServices;

namespace Boss
{
    internal static class GlowRenderer
    {
        /// <summary>
        /// Commands per world batch. Each uses four vertices and six indices, so 64 commands need
        /// 256 vertices, which short indices can address.
        /// </summary>
        private const int RoundedCornerMaterialIsometricVertexBudgetBatchSize = 64;
        /// <summary>
        /// Sent unchanged as BudgetParameter's value on every draw.
        /// </summary>
        private const float RoundedCornerMaterialIsometricVertexBudgetWorldToScreenVertexRatedBudget = 3f;
        /// <summary>
        /// Cover quad bound in units of the glow's local axes. The far end along axisX is always at
        /// +1.28, and the side reach along axisY is at most ±1.28.
        /// </summary>
        private const float RoundedCornerMaterialIsometricVertexBudgetScreenHalfExtent = 1.28f;
        /// <summary>
        /// Scales the vertical push that a non-zero radius adds to axisY.
        /// </summary>
        private const float RoundedCornerMaterialIsometricVertexBudgetIsoZAxis = 0.82f;
        /// <summary>
        /// Screen scales that Iso applies to (gx - gy) and (gx + gy) when Camera.lxv is set.
        /// </summary>
        private const float RoundedCornerMaterialIsometricVertexBudgetIsoXScale = 0.70666665f;
        private const float RoundedCornerMaterialIsometricVertexBudgetIsoYScale = 0.4f;
        /// <summary>
        /// Default radius, outline softness and fill opacity for both Add methods.
        /// </summary>
        private const float RoundedCornerMaterialIsometricVertexBudgetRadius = 0.2f;
        private const float RoundedCornerMaterialIsometricVertexBudgetOutlineSoftness = 0.56f;
        private const float RoundedCornerMaterialIsometricVertexBudgetFillOpacity = 1f;
        /// <summary>
        /// A halfWidth at or above this starts the cover quad at -1.28 along axisX, the full back
        /// extent.
        /// </summary>
        private const float RoundedCornerMaterialIsometricVertexBudgetFullCoverArc = 2.6f;
        /// <summary>
        /// For narrower glows, keeps the quad's back edge at least this far behind the center.
        /// </summary>
        private const float RoundedCornerMaterialIsometricVertexBudgetCornerClearance = 0.14f;
        /// <summary>
        /// Added to the sine-based side reach so narrow glows still get some width.
        /// </summary>
        private const float RoundedCornerMaterialIsometricVertexBudgetMinimumCoverReach = 0.16f;

        /// <summary>
        /// World queue storage, four vertices per command, filled from index 0 up to CommandCount
        /// commands.
        /// </summary>
        private static readonly GlowVertex[] Vertices = new GlowVertex[RoundedCornerMaterialIsometricVertexBudgetBatchSize * 4];
        /// <summary>
        /// Secondary queue storage: 32 vertices, which is room for 8 commands.
        /// </summary>
        private static readonly GlowVertex[] PixelVertices = new GlowVertex[32];
        /// <summary>
        /// Built once and shared by both queues, since every command uses the same quad layout.
        /// </summary>
        private static readonly short[] Indices = BuildIndices();
        private static int CommandCount;
        private static int PixelCommandCount;
        /// <summary>
        /// These stay null until SetEffect runs; the Add methods check Effect and drop commands
        /// while it is null.
        /// </summary>
        private static Effect Effect;
        private static EffectParameter TransformParameter;
        private static EffectParameter BudgetParameter;

        /// <summary>
        /// A disposed Effect counts as not ready, so draws are skipped for it.
        /// </summary>
        public static bool IsReady => Effect != null && !Effect.IsDisposed;

        public static void SetEffect(Effect effect)
        {
            Effect = effect;
            // Passing null clears the effect and both parameters. If a lookup yields null, Flush
            // skips setting that parameter.
            TransformParameter = effect?.Parameters[Localization.LocalizedText.adu()];
            BudgetParameter = effect?.Parameters[Localization.LocalizedText.aiC()];
        }

        /// <summary>
        /// Builds two triangles per quad, (0,1,2) and (0,2,3), matching WriteCommand's corner
        /// order: top-left, top-right, bottom-right, bottom-left. For quad 2 this gives
        /// 8,9,10,8,10,11.
        /// </summary>
        private static short[] BuildIndices()
        {
            short[] indices = new short[RoundedCornerMaterialIsometricVertexBudgetBatchSize * 6];
            for (int i = 0; i < RoundedCornerMaterialIsometricVertexBudgetBatchSize; i++)
            {
                int vertex = i * 4;
                int index = i * 6;
                indices[index] = (short)vertex;
                indices[index + 1] = (short)(vertex + 1);
                indices[index + 2] = (short)(vertex + 2);
                indices[index + 3] = (short)vertex;
                indices[index + 4] = (short)(vertex + 2);
                indices[index + 5] = (short)(vertex + 3);
            }
            return indices;
        }

        /// <summary>
        /// Silently drops the glow when no effect is set, when 64 commands are already queued, or
        /// when WriteCommand rejects it. The count only advances after all four vertices are
        /// written, so a rejected command leaves its slot free.
        /// </summary>
        public static void AddGlow(Vector2 center, float yaw, float halfLength, float halfWidth, float outline, bool mirrorX,
            Color fill, Color outlineColor, float receptiveness,
            ClipMode surface = ClipMode.None,
            float radius = RoundedCornerMaterialIsometricVertexBudgetRadius,
            float outlineSoftness = RoundedCornerMaterialIsometricVertexBudgetOutlineSoftness,
            float fillOpacity = RoundedCornerMaterialIsometricVertexBudgetFillOpacity)
        {
            if (Effect == null || CommandCount >= RoundedCornerMaterialIsometricVertexBudgetBatchSize)
                return;

            if (WriteCommand(Vertices, CommandCount * 4, center, yaw, halfLength, halfWidth, outline, mirrorX,
                fill, outlineColor, receptiveness, surface, radius, outlineSoftness, fillOpacity))
                CommandCount++;
        }

        /// <summary>
        /// Same as AddGlow but into the 8-command secondary queue that Flush(SpriteBatch) drains.
        /// Render discards whatever is still waiting here.
        /// </summary>
        public static void AddSecondaryGlow(Vector2 center, float yaw, float halfLength, float halfWidth, float outline,
            bool mirrorX, Color fill, Color outlineColor, float receptiveness,
            ClipMode surface = ClipMode.None,
            float radius = RoundedCornerMaterialIsometricVertexBudgetRadius,
            float outlineSoftness = RoundedCornerMaterialIsometricVertexBudgetOutlineSoftness,
            float fillOpacity = RoundedCornerMaterialIsometricVertexBudgetFillOpacity)
        {
            if (Effect == null || PixelCommandCount >= PixelVertices.Length / 4)
                return;

            if (WriteCommand(PixelVertices, PixelCommandCount * 4, center, yaw, halfLength, halfWidth, outline, mirrorX,
                fill, outlineColor, receptiveness, surface, radius, outlineSoftness, fillOpacity))
                PixelCommandCount++;
        }

        public static void Flush(SpriteBatch spriteBatch)
        {
            // The counter is reset before any check, so queued secondary commands are discarded
            // when there is no batch or effect to draw with.
            int queued = PixelCommandCount;
            PixelCommandCount = 0;
            if (queued == 0 || spriteBatch == null || !IsReady)
                return;

            // Without the batch's Begin settings the batch can't be restarted, so as many commands
            // as fit are copied into the world queue for Render. With 62 world commands and 5
            // queued, 2 are moved and the other 3 are lost.
            if (!SpriteBatchState.TryGetState(spriteBatch, out SpriteBatchState state))
            {
                int captureCount = Math.Min(queued, RoundedCornerMaterialIsometricVertexBudgetBatchSize - CommandCount);
                if (captureCount > 0)
                    Array.Copy(PixelVertices, 0, Vertices, CommandCount * 4, captureCount * 4);
                CommandCount += Math.Max(0, captureCount);
                return;
            }

            GraphicsDevice device = spriteBatch.GraphicsDevice;
            // Ending the batch first draws its pending sprites before the glows. It also keeps the
            // device state set by Flush from being mixed with the batch's own state.
            spriteBatch.End();
            // The batch's own transform (identity if it had none) is used, so glows line up with
            // the sprites around them.
            Flush(device, PixelVertices, queued, state.Transform ?? Matrix.Identity, device.Viewport.Width, device.Viewport.Height);
            // Begins the caller's batch again with its original arguments, so sprites drawn after
            // this call render as before.
            state.Begin(spriteBatch);
        }

        private static bool WriteCommand(GlowVertex[] vertices, int baseIndex, Vector2 center, float yaw, float halfLength, float halfWidth,
            float outline, bool mirrorX,
            Color fill, Color outlineColor, float receptiveness, ClipMode surface,
            float radius, float outlineSoftness, float fillOpacity)
        {
            // Rejects glows that are too short, have outline at or above 1, or are nearly
            // invisible. Nothing is written in that case.
            if (halfLength <= 1f || outline >= 1f || fillOpacity <= 0.01f)
                return false;

            outline = Math.Max(0f, outline);
            // halfWidth is used as an angle in radians below, so it is kept within [0.2, π].
            halfWidth = MathHelper.Clamp(halfWidth, 0.2f, MathF.PI);

            float cos = MathF.Cos(yaw);
            float sin = MathF.Sin(yaw);
            float mirror = mirrorX ? -1f : 1f;
            // axisX points along yaw and axisY perpendicular to it, flipped by mirrorX. Both are
            // scaled to halfLength and passed through Iso.
            Vector2 axisX = Iso(cos, sin) * halfLength;
            Vector2 axisY = Iso(-sin * mirror, cos * mirror) * halfLength;
            // A non-zero radius shrinks axisY by cos(radius) and adds a vertical push of
            // halfLength·0.82·sin(radius), in whichever Y direction axisY already points.
            if (radius != 0f)
            {
                axisY *= MathF.Cos(radius);
                axisY.Y += halfLength * RoundedCornerMaterialIsometricVertexBudgetIsoZAxis * MathF.Sin(radius) * (axisY.Y < 0f ? -1f : 1f);
            }
            // Determinant of the 2x2 matrix with columns axisX and axisY. Below 1 in magnitude the
            // axes are nearly parallel and the inverse would grow huge, so the glow is dropped.
            float determinant = axisX.X * axisY.Y - axisY.X * axisX.Y;
            if (MathF.Abs(determinant) < 1f)
                return false;

            // Entries of that matrix's inverse, which map a screen offset from center back into
            // local axis units.
            Vector4 transform = new Vector4(axisY.Y / determinant, -axisY.X / determinant, -axisX.Y / determinant, axisX.X / determinant);
            // Back edge of the cover quad along axisX. For halfWidth 0.5, cos gives 0.878·1.28 −
            // 0.14 ≈ 0.98, so min picks −0.14. For halfWidth 2.0 it is −0.416·1.28 − 0.14 ≈ −0.67,
            // and from 2.6 upward it is −1.28.
            float coverSx = halfWidth >= RoundedCornerMaterialIsometricVertexBudgetFullCoverArc
                ? -RoundedCornerMaterialIsometricVertexBudgetScreenHalfExtent
                : Math.Min(-RoundedCornerMaterialIsometricVertexBudgetCornerClearance, MathF.Cos(halfWidth) * RoundedCornerMaterialIsometricVertexBudgetScreenHalfExtent - RoundedCornerMaterialIsometricVertexBudgetCornerClearance);
            // Side reach along axisY. For halfWidth 0.5 it is 0.479·1.28 + 0.16 ≈ 0.77; from π/2
            // upward it is the full 1.28.
            float coverExtent = halfWidth >= MathF.PI * 0.5f
                ? RoundedCornerMaterialIsometricVertexBudgetScreenHalfExtent
                : Math.Min(RoundedCornerMaterialIsometricVertexBudgetScreenHalfExtent,
                    MathF.Sin(halfWidth) * RoundedCornerMaterialIsometricVertexBudgetScreenHalfExtent + RoundedCornerMaterialIsometricVertexBudgetMinimumCoverReach);
            // Packs center, outline, the halfWidth angle, receptiveness, softness and clamped
            // opacity; all four vertices of the quad carry the same values.
            var style = new Vector4(center.X, center.Y, outline, halfWidth);
            var aa = new Vector4(receptiveness, outlineSoftness, MathHelper.Clamp(fillOpacity, 0f, 1f), 0f);

            // Screen-space corners, spanning coverSx to 1.28 along axisX and ±coverExtent along
            // axisY.
            Vector2 topLeft = center + axisX * coverSx - axisY * coverExtent;
            Vector2 topRight = center + axisX * RoundedCornerMaterialIsometricVertexBudgetScreenHalfExtent - axisY * coverExtent;
            Vector2 bottomRight = center + axisX * RoundedCornerMaterialIsometricVertexBudgetScreenHalfExtent + axisY * coverExtent;
            Vector2 bottomLeft = center + axisX * coverSx + axisY * coverExtent;
            // Clipping replaces the rotated quad with its axis-aligned bounding box, then cuts it
            // at center.Y. Above keeps only Y up to center.Y, and any other mode keeps only Y from
            // center.Y onward.
            if (surface != ClipMode.None)
            {
                float left = Math.Min(Math.Min(topLeft.X, topRight.X), Math.Min(bottomRight.X, bottomLeft.X));
                float right = Math.Max(Math.Max(topLeft.X, topRight.X), Math.Max(bottomRight.X, bottomLeft.X));
                float top = Math.Min(Math.Min(topLeft.Y, topRight.Y), Math.Min(bottomRight.Y, bottomLeft.Y));
                float bottom = Math.Max(Math.Max(topLeft.Y, topRight.Y), Math.Max(bottomRight.Y, bottomLeft.Y));
                if (surface == ClipMode.Above)
                    bottom = Math.Min(bottom, center.Y);
                else
                    top = Math.Max(top, center.Y);

                // A box lying wholly on the discarded side has no area left, so the glow is
                // dropped.
                if (bottom <= top)
                    return false;

                topLeft = new Vector2(left, top);
                topRight = new Vector2(right, top);
                bottomRight = new Vector2(right, bottom);
                bottomLeft = new Vector2(left, bottom);
            }
            // The write order must match BuildIndices' corner order, or the two triangles won't
            // cover the quad.
            WriteVertex(vertices, baseIndex, topLeft, transform, style, aa, fill, outlineColor);
            WriteVertex(vertices, baseIndex + 1, topRight, transform, style, aa, fill, outlineColor);
            WriteVertex(vertices, baseIndex + 2, bottomRight, transform, style, aa, fill, outlineColor);
            WriteVertex(vertices, baseIndex + 3, bottomLeft, transform, style, aa, fill, outlineColor);
            return true;
        }

        /// <summary>
        /// Every vertex of a quad gets the same shape data and colors; only the position differs.
        /// </summary>
        private static void WriteVertex(GlowVertex[] vertices, int index, Vector2 position, Vector4 transform,
            Vector4 geometry, Vector4 receiver, Color fill, Color outline)
        {
            vertices[index].Position = new Vector3(position, 0f);
            vertices[index].Transform = transform;
            vertices[index].Parameters = geometry;
            vertices[index].Shape = receiver;
            vertices[index].Color = fill;
            vertices[index].EdgeColor = outline;
        }

        /// <summary>
        /// Without Camera.lxv the vector passes through unchanged. With it, (1, 0) becomes (0.707,
        /// 0.4) and (0, 1) becomes (−0.707, 0.4).
        /// </summary>
        private static Vector2 Iso(float gx, float gy)
        {
            if (!global::Game.Camera.lxv)
                return new Vector2(gx, gy);

            return new Vector2((gx - gy) * RoundedCornerMaterialIsometricVertexBudgetIsoXScale, (gx + gy) * RoundedCornerMaterialIsometricVertexBudgetIsoYScale);
        }

        public static void Render(GraphicsDevice device, Matrix view, int width, int height)
        {
            // Both counters are reset, so secondary commands not yet flushed are dropped. Glows
            // added after this start a new batch.
            int queued = CommandCount;
            CommandCount = 0;
            PixelCommandCount = 0;
            if (queued == 0 || !IsReady)
                return;

            Flush(device, Vertices, queued, view, width, height);
        }

        private static void Flush(GraphicsDevice device, GlowVertex[] vertices, int queued, Matrix view, int width, int height)
        {
            // view is followed by a pixel orthographic projection with a top-left origin and Y
            // pointing down over a width×height target.
            TransformParameter?.SetValue(view * Matrix.CreateOrthographicOffCenter(0f, width, height, 0f, 0f, 1f));
            BudgetParameter?.SetValue(RoundedCornerMaterialIsometricVertexBudgetWorldToScreenVertexRatedBudget);
            // No culling is needed because a mirrorX flip reverses the quad's winding.
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
            // Only the first pass of the current technique is applied.
            Effect.CurrentTechnique.Passes[0].Apply();
            // Draws queued*4 vertices as queued*2 triangles from the shared index list.
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, queued * 4, Indices, 0, queued * 2);
        }

        /// <summary>
        /// Pack = 1 with this field order gives the byte offsets 0, 12, 28, 44, 60 and 64 that
        /// Declaration lists, 68 bytes per vertex. Reordering or resizing fields means the
        /// declaration must change too.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct GlowVertex : IVertexType
        {
            public Vector3 Position;
            public Vector4 Transform;
            public Vector4 Parameters;
            public Vector4 Shape;
            public Color Color;
            public Color EdgeColor;

            VertexDeclaration IVertexType.VertexDeclaration => Declaration;
            public static readonly VertexDeclaration Declaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(28, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
                new VertexElement(44, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2),
                new VertexElement(60, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                new VertexElement(64, VertexElementFormat.Color, VertexElementUsage.Color, 1));
        }

        /// <summary>
        /// Picks which side of center.Y WriteCommand keeps. None leaves the quad rotated and uncut.
        /// </summary>
        public enum ClipMode
        {
            None = 0,
            Above = 1,
            Below = 2,
        }
    }
}
