/*
 * Renders spell bodies and ground markers for one frame in two steps: callers queue work with
 * Emit, QueueRing and QueueShadow, and a single Draw call consumes and clears those queues. On its
 * first call, Draw builds a shared BasicEffect, eight procedural meshes and a radial glow texture.
 * It then draws ground shadows and rings, and walks the queued bodies, combining vertex-shaded
 * meshes, beam or bolt strips, glow billboards and particle emissions differently for each shape.
 * Strips and billboards are only collected into one vertex list during that walk. They are drawn
 * together at the end with additive blending, in index batches. All state is static, so every
 * caller shares the same queues, meshes and effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering;

/// <summary>
/// Draws queued spell bodies in the 3D scene: small lit meshes, additive glow billboards,
/// feathered beams and jagged bolts, plus ground rings and soft shadows underneath.
/// Also feeds trail and spark particles into the particle system.
/// </summary>
internal static class ParticleRenderer {
    /// <summary>
    /// Shared by every draw in this class and created on the first Draw. EnsureResources checks it
    /// for null to decide whether the one-time setup of meshes and glow texture has run. Each draw
    /// here sets World, colours and the texture flag before use.
    /// </summary>
    private static Microsoft.Xna.Framework.Graphics.BasicEffect effect;
    private static Microsoft.Xna.Framework.Graphics.Texture2D glowTexture; // soft radial sprite for the additive billboards
    /// <summary>
    /// Bodies queued by Emit since the last Draw. Draw walks them in queue order and clears the
    /// list only after a pass that actually had bodies.
    /// </summary>
    private static readonly System.Collections.Generic.List<Body> pendingBodies = new(256);
    /// <summary>
    /// Four vertices per quad, shared by glow billboards and beam or bolt strips. AddGlow and
    /// AddStrip stop adding once it holds 8000 quads, and Draw clears it before each body pass.
    /// </summary>
    private static readonly System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture> glowVertices = new(8192);
    /// <summary>
    /// Shared index table for glowVertices, six indices per quad: triangles 0-1-2 and 0-2-3
    /// relative to each quad's first vertex. It starts empty, and EnsureQuadIndices only ever
    /// replaces it with a larger one.
    /// </summary>
    private static short[] quadIndices = System.Array.Empty<short>();

    /// <summary>
    /// Built once in EnsureResources and reused by several shapes at different scales. tubeMesh is
    /// the open-sided variant produced by BuildCone.
    /// </summary>
    private static ParticleRenderer.BakedMesh sphereMesh, diamondMesh, cubeMesh, coneMesh, tubeMesh, torusMesh, kiteMesh, bladeMesh;
    private static Microsoft.Xna.Framework.Vector3 cameraPosition; // camera position, for the beam billboards
    private static int drawnCount; // bodies drawn this frame
    /// <summary>
    /// Rings (Kind 0) and shadows (Kind 1) queued since the last Draw. BuildGroundRings turns them
    /// into triangles and empties this list every frame, even when no bodies are pending.
    /// </summary>
    private static readonly System.Collections.Generic.List<ParticleRenderer.GroundRing> groundRings = new(64);
    /// <summary>
    /// Triangle list, three vertices per triangle, for additive ring outlines and their optional
    /// filled discs. It is rebuilt from scratch each frame.
    /// </summary>
    private static readonly System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture> ringVertices = new(4096);
    /// <summary>
    /// Triangle list for shadow discs, drawn with alpha blending before the rings.
    /// </summary>
    private static readonly System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture> shadowVertices = new(2048);
    /// <summary>
    /// The fixed seed makes the sequence of trail and spark offsets repeat from run to run. Because
    /// EmitTrail and EmitSparks share it, the order of emissions decides which random values each
    /// particle gets.
    /// </summary>
    private static readonly System.Random random = new(9173); // cosmetic effect particles only

    /// <summary>Number of bodies drawn by the last <see cref="Draw"/> call.</summary>
    public static int GetFrameCounter
    {
        // Reset to zero at the start of Draw and incremented once per queued body. Beams, bolts
        // and chains whose strips are skipped for being too short or too dim still count.
        get => drawnCount;
        private set => drawnCount = value;
    }

    /// <summary>Queues one body for the next draw.</summary>
    public static void Emit(in Body body)
    {
        // The body is copied into the queue. Nothing is drawn until the next Draw call, which
        // empties the queue.
        pendingBodies.Add(body);
    }

    /// <summary>Queues a coloured ground ring, optionally with a filled additive disc.</summary>
    public static void QueueRing(Microsoft.Xna.Framework.Vector2 center, float radius, float width, Microsoft.Xna.Framework.Color tint, float intensity = 0f)
    {
        // Width matters only for the outline built by AddRing. An intensity of 0 (the default) or
        // anything up to 0.001 produces no filled disc.
        ParticleRenderer.GroundRing ring = default;
        ring.Center = center;
        ring.Radius = radius;
        ring.Width = width;
        ring.Tint = tint;
        // Kind 0 sends this entry down the additive ring branch of BuildGroundRings.
        ring.Kind = 0;
        ring.Intensity = intensity;
        groundRings.Add(ring);
    }

    /// <summary>Queues a soft dark shadow disc on the ground.</summary>
    public static void QueueShadow(Microsoft.Xna.Framework.Vector2 center, float radius, float intensity)
    {
        // Width stays 0 because shadows are filled discs only. The tint is recorded, but the
        // shadow branch builds its own black colours.
        ParticleRenderer.GroundRing ring = default;
        ring.Center = center;
        ring.Radius = radius;
        ring.Tint = Microsoft.Xna.Framework.Color.Black;
        // Kind 1 sends this entry down the alpha-blended shadow branch.
        ring.Kind = 1;
        ring.Intensity = intensity;
        groundRings.Add(ring);
    }

    /// <summary>Turns the queued rings and shadows into vertex lists and empties the queue.</summary>
    private static void BuildGroundRings()
    {
        // Both lists are rebuilt from the current queue only, so a ring or shadow lasts exactly
        // one frame unless it is queued again.
        ringVertices.Clear();
        shadowVertices.Clear();
        // Every ground vertex gets the texture centre as its UV. Texturing is disabled when these
        // lists are drawn, so the coordinate has no visible effect.
        Microsoft.Xna.Framework.Vector2 uv = new(0.5f, 0.5f);
        foreach (ParticleRenderer.GroundRing ring in groundRings)
        {
            // Ground X maps to world X and ground Y to world Z. The fixed height of 2.5 lifts the
            // markers slightly above height zero.
            Microsoft.Xna.Framework.Vector3 center = new(ring.Center.X, 2.5f, ring.Center.Y);
            if (ring.Kind == 0)
            {
                // The outline gets the tint and a second colour, halfway between the tint and
                // white, at 80 percent strength.
                ParticleRenderer2.AddRing(ringVertices, center, ring.Radius, ring.Width, ring.Tint, Microsoft.Xna.Framework.Color.Lerp(ring.Tint, Microsoft.Xna.Framework.Color.White, 0.5f) * 0.8f);
                if (ring.Intensity > 0.001f)
                {
                    // The fill is a 36-triangle fan whose centre is only a quarter as bright as
                    // its rim, so the disc glows most near its edge. With intensity 0.8 the centre
                    // gets 0.2 of the tint and the rim 0.8.
                    Microsoft.Xna.Framework.Color inner = ring.Tint * (ring.Intensity * 0.25f);
                    Microsoft.Xna.Framework.Color outer = ring.Tint * ring.Intensity;
                    for (int i = 0; i < 36; i++)
                    {
                        // Each wedge spans 10 degrees (2π/36). The last wedge ends at exactly 2π,
                        // so the fan closes on itself.
                        float angle = i / 36f * Microsoft.Xna.Framework.MathHelper.TwoPi;
                        float nextAngle = (i + 1) / 36f * Microsoft.Xna.Framework.MathHelper.TwoPi;
                        Microsoft.Xna.Framework.Vector3 edge = center + new Microsoft.Xna.Framework.Vector3(MathF.Cos(angle), 0f, MathF.Sin(angle)) * ring.Radius;
                        Microsoft.Xna.Framework.Vector3 nextEdge = center + new Microsoft.Xna.Framework.Vector3(MathF.Cos(nextAngle), 0f, MathF.Sin(nextAngle)) * ring.Radius;
                        ringVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(center, inner, uv));
                        ringVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(edge, outer, uv));
                        ringVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(nextEdge, outer, uv));
                    }
                }
            }
            else
            {
                // Shadows fade from alpha 255 × intensity at the centre to fully transparent at
                // the rim. Intensity 0.5 gives a centre alpha of 127 after truncation.
                Microsoft.Xna.Framework.Color inner = new(0, 0, 0, (int)(255f * ring.Intensity));
                Microsoft.Xna.Framework.Color outer = new(0, 0, 0, 0);
                for (int i = 0; i < 36; i++)
                {
                    float angle = i / 36f * Microsoft.Xna.Framework.MathHelper.TwoPi;
                    float nextAngle = (i + 1) / 36f * Microsoft.Xna.Framework.MathHelper.TwoPi;
                    Microsoft.Xna.Framework.Vector3 edge = center + new Microsoft.Xna.Framework.Vector3(MathF.Cos(angle), 0f, MathF.Sin(angle)) * ring.Radius;
                    Microsoft.Xna.Framework.Vector3 nextEdge = center + new Microsoft.Xna.Framework.Vector3(MathF.Cos(nextAngle), 0f, MathF.Sin(nextAngle)) * ring.Radius;
                    shadowVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(center, inner, uv));
                    shadowVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(edge, outer, uv));
                    shadowVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(nextEdge, outer, uv));
                }
            }
        }

        // Emptying the queue here means each QueueRing or QueueShadow call produces output for
        // exactly one frame.
        groundRings.Clear();
    }

    /// <summary>Draws the shadows (alpha blended) and then the rings (additive).</summary>
    private static void DrawGroundRings(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
    {
        // Skips all render-state changes when nothing was queued.
        if (ringVertices.Count == 0 && shadowVertices.Count == 0)
        {
            return;
        }

        // Ground vertices are already in world space and carry their own colours. Identity world,
        // white diffuse, no emissive and no texture let those colours show unchanged.
        effect.World = Microsoft.Xna.Framework.Matrix.Identity;
        effect.DiffuseColor = Microsoft.Xna.Framework.Vector3.One;
        effect.EmissiveColor = Microsoft.Xna.Framework.Vector3.Zero;
        effect.TextureEnabled = false;
        // Depth is tested but not written, so flat markers hide behind nearer geometry without
        // blocking anything drawn later over them.
        device.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.DepthRead;
        foreach (Microsoft.Xna.Framework.Graphics.EffectPass pass in effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            if (shadowVertices.Count > 0)
            {
                // Shadows go first with ordinary alpha blending so they darken the ground. Rings
                // are added afterwards, so they are not dimmed by the shadows.
                device.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied;
                // The vertex list is copied into an array because DrawUserPrimitives takes one.
                // The triangle count is the vertex count divided by three.
                Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] shadows = shadowVertices.ToArray();
                device.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, shadows, 0, shadows.Length / 3);
            }

            if (ringVertices.Count > 0)
            {
                device.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Additive;
                Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] rings = ringVertices.ToArray();
                device.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, rings, 0, rings.Length / 3);
            }
        }
    }

    /// <summary>Baked brightness for a normal: sky/ground hemisphere plus a fixed key-light term.</summary>
    private static Microsoft.Xna.Framework.Color Shade(Microsoft.Xna.Framework.Vector3 normal)
    {
        // Bakes sky-and-key lighting into a brightness between 0.62 and 1.0; the clamped term
        // favours normals facing up, toward -X and toward +Z. A normal of (0, 1, 0) gives 0.6 +
        // 0.4 = 1.0 and full brightness. (0, -1, 0) clamps to 0, giving 0.62. (1, 0, 0) gives
        // 0.15, about 0.677.
        float brightness = 0.62f + 0.38f * Microsoft.Xna.Framework.MathHelper.Clamp(normal.Y * 0.6f + 0.4f - normal.X * 0.25f + normal.Z * 0.1f, 0f, 1f);
        return new Microsoft.Xna.Framework.Color(brightness, brightness, brightness, 1f);
    }

    /// <summary>Vertex-lit mesh; each vertex colour is the baked shade of its normal.</summary>
    private static ParticleRenderer.BakedMesh BuildMesh(System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> positions, System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> normals, System.Collections.Generic.List<short> indices)
    {
        // Positions and normals must have equal lengths, since each vertex reads the normal at its
        // own index. Normals are consumed here and not kept in the mesh.
        Microsoft.Xna.Framework.Graphics.VertexPositionColor[] vertices = new Microsoft.Xna.Framework.Graphics.VertexPositionColor[positions.Count];
        for (int i = 0; i < positions.Count; i++)
        {
            vertices[i] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(positions[i], Shade(normals[i]));
        }

        ParticleRenderer.BakedMesh mesh = new ParticleRenderer.BakedMesh();
        mesh.Vertices = vertices;
        // Indices are 16-bit, so any mesh built through here must keep its vertex numbers within
        // the range a short can address.
        mesh.Indices = indices.ToArray();
        return mesh;
    }

    /// <summary>UV sphere shaded by per-vertex normals (optionally reshaped via <paramref name="deform"/>).</summary>
    private static ParticleRenderer.BakedMesh BuildSphere(int slices, int stacks, System.Func<Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework.Vector3> deform = null)
    {
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> positions = new();
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> normals = new();
        System.Collections.Generic.List<short> indices = new();
        // Vertices form a grid of stacks + 1 rows by slices + 1 columns. The extra column repeats
        // azimuth 0 at 2π so the last cell in each row has its own closing vertices. With 12
        // slices and 7 stacks that is 13 × 8 = 104 vertices and 12 × 7 × 2 = 168 triangles.
        for (int i = 0; i <= stacks; i++)
        {
            float polar = MathF.PI * i / stacks;
            for (int j = 0; j <= slices; j++)
            {
                float azimuth = Microsoft.Xna.Framework.MathHelper.TwoPi * j / slices;
                // The point on the unit sphere doubles as its own normal. Polar 0 is the +Y pole
                // and polar π the -Y pole.
                Microsoft.Xna.Framework.Vector3 normal = new Microsoft.Xna.Framework.Vector3(MathF.Sin(polar) * MathF.Cos(azimuth), MathF.Cos(polar),
                    MathF.Sin(polar) * MathF.Sin(azimuth));
                // deform changes only the position; shading still uses the undeformed sphere
                // normal.
                Microsoft.Xna.Framework.Vector3 position = deform?.Invoke(normal) ?? normal;
                positions.Add(position);
                normals.Add(normal);
            }
        }

        for (int k = 0; k < stacks; k++)
        {
            for (int l = 0; l < slices; l++)
            {
                // Each grid cell between rows k and k + 1 becomes two triangles. The row stride is
                // slices + 1 because of the repeated seam column.
                int topLeft = k * (slices + 1) + l;
                int topRight = topLeft + 1;
                int bottomLeft = topLeft + slices + 1;
                int bottomRight = bottomLeft + 1;
                indices.Add((short)topLeft);
                indices.Add((short)bottomLeft);
                indices.Add((short)topRight);
                indices.Add((short)topRight);
                indices.Add((short)bottomLeft);
                indices.Add((short)bottomRight);
            }
        }

        return BuildMesh(positions, normals, indices);
    }

    /// <summary>Diamond / bipyramid with flat faces: a square in the XY plane with tips on ±Z.</summary>
    private static ParticleRenderer.BakedMesh BuildDiamond()
    {
        // MeshBuilder is a struct holding three list references. AddTriangle takes it by ref and
        // appends to those same lists.
        ParticleRenderer.MeshBuilder builder = default;
        builder.Positions = new System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3>();
        builder.Normals = new System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3>();
        builder.TriangleIndices = new System.Collections.Generic.List<short>();
        // The four equator corners lie on the unit circle in the XY plane, and the tips sit at z =
        // +1 and z = -1. After Orient, the tips point along and against the direction of travel.
        Microsoft.Xna.Framework.Vector3[] corners = new Microsoft.Xna.Framework.Vector3[4]
        {
            new(1f, 0f, 0f),
            new(0f, 1f, 0f),
            new(-1f, 0f, 0f),
            new(0f, -1f, 0f)
        };
        for (int i = 0; i < 4; i++)
        {
            // The top triangle uses corner order i, i+1 and the bottom one reverses it, so both
            // normals point outward. For corners (1,0,0), (0,1,0) and tip (0,0,1) the cross
            // product is (1,1,1), pointing away from the centre. The result is 8 triangles with 24
            // unshared vertices.
            AddTriangle(corners[i], corners[(i + 1) % 4], new Microsoft.Xna.Framework.Vector3(0f, 0f, 1f), ref builder);
            AddTriangle(corners[(i + 1) % 4], corners[i], new Microsoft.Xna.Framework.Vector3(0f, 0f, -1f), ref builder);
        }

        return BuildMesh(builder.Positions, builder.Normals, builder.TriangleIndices);
    }

    /// <summary>Unit cube with flat-shaded faces.</summary>
    private static ParticleRenderer.BakedMesh BuildCube()
    {
        // The second list holds face normals rather than colours; BuildMesh turns each one into a
        // shade.
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> vertices = new();
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> colors = new();
        System.Collections.Generic.List<short> indices = new();
        Microsoft.Xna.Framework.Vector3[] array = new Microsoft.Xna.Framework.Vector3[6]
        {
            Microsoft.Xna.Framework.Vector3.UnitX,
            -Microsoft.Xna.Framework.Vector3.UnitX,
            Microsoft.Xna.Framework.Vector3.UnitY,
            -Microsoft.Xna.Framework.Vector3.UnitY,
            Microsoft.Xna.Framework.Vector3.UnitZ,
            -Microsoft.Xna.Framework.Vector3.UnitZ
        };
        foreach (Microsoft.Xna.Framework.Vector3 faceNormal in array)
        {
            // Picks two axes spanning the face. For the ±Y faces the tangent is X; otherwise it is
            // Y crossed with the face normal, which is horizontal and perpendicular to it.
            Microsoft.Xna.Framework.Vector3 tangent = MathF.Abs(faceNormal.Y) > 0.5f ? Microsoft.Xna.Framework.Vector3.UnitX : Microsoft.Xna.Framework.Vector3.Cross(Microsoft.Xna.Framework.Vector3.UnitY, faceNormal);
            Microsoft.Xna.Framework.Vector3 bitangent = Microsoft.Xna.Framework.Vector3.Cross(faceNormal, tangent);
            int count = vertices.Count;
            // Corners are face normal ± tangent ± bitangent. Each face is therefore a square of
            // side 2 centred at distance 1 from the origin, giving corners at ±1 on every axis.
            // Four separate corners per face keep the faces flat-shaded: 24 vertices and 12
            // triangles in total.
            vertices.Add((faceNormal - tangent) - bitangent);
            vertices.Add((faceNormal + tangent) - bitangent);
            vertices.Add(faceNormal + tangent + bitangent);
            vertices.Add((faceNormal - tangent) + bitangent);
            for (int j = 0; j < 4; j++)
            {
                colors.Add(faceNormal);
            }

            // Two triangles, 0-1-2 and 0-2-3, over the face's four corners, offset by the vertex
            // count before this face.
            indices.Add((short)count);
            indices.Add((short)(count + 1));
            indices.Add((short)(count + 2));
            indices.Add((short)count);
            indices.Add((short)(count + 2));
            indices.Add((short)(count + 3));
        }

        return BuildMesh(vertices, colors, indices);
    }

    /// <summary>Cone along Z with its tip at +Z, or an open tube when <paramref name="tube"/> is set; capped at -Z.</summary>
    private static ParticleRenderer.BakedMesh BuildCone(int segments, bool tube)
    {
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> vertices = new();
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> colors = new();
        System.Collections.Generic.List<short> indices = new();
        // Each of segments + 1 angles (the last repeats the first) adds two vertices. One lies on
        // the base circle at z = -1. The other is the apex (0, 0, 1) for the cone, or the matching
        // circle point at z = +1 for the tube. Eight segments give 18 vertices, 19 with the cap
        // centre.
        for (int i = 0; i <= segments; i++)
        {
            float angle = Microsoft.Xna.Framework.MathHelper.TwoPi * i / segments;
            Microsoft.Xna.Framework.Vector3 radial = new(MathF.Cos(angle), MathF.Sin(angle), 0f);
            vertices.Add(radial + new Microsoft.Xna.Framework.Vector3(0f, 0f, -1f));
            colors.Add(radial);
            vertices.Add(tube ? radial + new Microsoft.Xna.Framework.Vector3(0f, 0f, 1f) : new Microsoft.Xna.Framework.Vector3(0f, 0f, 1f));
            // Cone side normals tilt 45 degrees toward +Z, halfway between the radial direction
            // and the axis. The tube keeps purely radial normals. The apex is repeated per segment
            // so each copy carries its own normal.
            colors.Add(tube ? radial : Microsoft.Xna.Framework.Vector3.Normalize(radial + Microsoft.Xna.Framework.Vector3.UnitZ));
        }

        for (int j = 0; j < segments; j++)
        {
            // Vertices alternate base, top, so a segment's pair starts at 2j and the next pair at
            // 2j + 2. Each side quad becomes two triangles.
            int bottom = j * 2;
            int top = bottom + 1;
            int nextBottom = bottom + 2;
            int nextTop = bottom + 3;
            indices.Add((short)bottom);
            indices.Add((short)nextBottom);
            indices.Add((short)top);
            indices.Add((short)top);
            indices.Add((short)nextBottom);
            indices.Add((short)nextTop);
        }

        // The cap centre (0, 0, -1) is appended after the side vertices and fanned to consecutive
        // base vertices, closing the base. Nothing is added at +Z, so the tube stays open there.
        int count = vertices.Count;
        vertices.Add(new Microsoft.Xna.Framework.Vector3(0f, 0f, -1f));
        colors.Add(-Microsoft.Xna.Framework.Vector3.UnitZ);
        for (int k = 0; k < segments; k++)
        {
            indices.Add((short)count);
            indices.Add((short)(k * 2));
            indices.Add((short)(k * 2 + 2));
        }

        return BuildMesh(vertices, colors, indices);
    }

    /// <summary>Torus lying in the XZ plane.</summary>
    private static ParticleRenderer.BakedMesh BuildTorus(float tubeRadius, int ringSegments, int tubeSegments)
    {
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> vertices = new();
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> colors = new();
        System.Collections.Generic.List<short> indices = new();
        // The ring radius is fixed at 1 and tubeRadius is measured against it. EnsureResources
        // passes 0.14 with 16 ring and 6 tube segments, giving 17 × 7 = 119 vertices.
        for (int i = 0; i <= ringSegments; i++)
        {
            float ringAngle = Microsoft.Xna.Framework.MathHelper.TwoPi * i / ringSegments;
            Microsoft.Xna.Framework.Vector3 ringDirection = new(MathF.Cos(ringAngle), 0f, MathF.Sin(ringAngle));
            for (int j = 0; j <= tubeSegments; j++)
            {
                float tubeAngle = Microsoft.Xna.Framework.MathHelper.TwoPi * j / tubeSegments;
                // The tube normal mixes the outward ring direction with +Y, and the vertex is
                // pushed out along it from the ring point by tubeRadius.
                Microsoft.Xna.Framework.Vector3 normal = ringDirection * MathF.Cos(tubeAngle) + Microsoft.Xna.Framework.Vector3.UnitY * MathF.Sin(tubeAngle);
                vertices.Add(ringDirection + (normal * tubeRadius));
                colors.Add(normal);
            }
        }

        for (int k = 0; k < ringSegments; k++)
        {
            for (int l = 0; l < tubeSegments; l++)
            {
                // Same grid stitching as the sphere, with a stride of tubeSegments + 1 for the
                // repeated seam vertex.
                int topLeft = k * (tubeSegments + 1) + l;
                int topRight = topLeft + 1;
                int bottomLeft = topLeft + tubeSegments + 1;
                int bottomRight = bottomLeft + 1;
                indices.Add((short)topLeft);
                indices.Add((short)bottomLeft);
                indices.Add((short)topRight);
                indices.Add((short)topRight);
                indices.Add((short)bottomLeft);
                indices.Add((short)bottomRight);
            }
        }

        return BuildMesh(vertices, colors, indices);
    }

    /// <summary>Flat double-sided kite in the XZ plane.</summary>
    private static ParticleRenderer.BakedMesh BuildKite()
    {
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> vertices = new();
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> colors = new();
        System.Collections.Generic.List<short> indices = new();
        // Kite outline in the XZ plane: a long point at z = +1, a short point at z = -1, and its
        // widest span of 1.2 at z = -0.2.
        Microsoft.Xna.Framework.Vector3[] array = new Microsoft.Xna.Framework.Vector3[4]
        {
            new(0f, 0f, -1f),
            new(0.6f, 0f, -0.2f),
            new(0f, 0f, 1f),
            new(-0.6f, 0f, -0.2f)
        };
        // The outline is added twice: once with normal +Y, and once with -Y and reversed winding.
        // Each face thus gets its own shading and a winding matching its normal.
        foreach (int side in new int[2] { 1, -1 })
        {
            int count = vertices.Count;
            Microsoft.Xna.Framework.Vector3[] corners = array;
            foreach (Microsoft.Xna.Framework.Vector3 item in corners)
            {
                vertices.Add(item);
                colors.Add(Microsoft.Xna.Framework.Vector3.UnitY * side);
            }

            if (side > 0)
            {
                indices.Add((short)count);
                indices.Add((short)(count + 1));
                indices.Add((short)(count + 2));
                indices.Add((short)count);
                indices.Add((short)(count + 2));
                indices.Add((short)(count + 3));
            }
            else
            {
                indices.Add((short)count);
                indices.Add((short)(count + 2));
                indices.Add((short)(count + 1));
                indices.Add((short)count);
                indices.Add((short)(count + 3));
                indices.Add((short)(count + 2));
            }
        }

        return BuildMesh(vertices, colors, indices);
    }

    /// <summary>Double-sided crescent blade curving around the origin in the XZ plane.</summary>
    private static ParticleRenderer.BakedMesh BuildBlade()
    {
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> vertices = new();
        System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> colors = new();
        System.Collections.Generic.List<short> indices = new();
        // The crescent sweeps from -1.22 to +1.22 radians around +Z in 14 steps, giving 15
        // cross-sections and 30 vertices.
        float startAngle = -1.22f;
        float endAngle = 1.22f;
        int steps = 14;
        for (int i = 0; i <= steps; i++)
        {
            float angle = Microsoft.Xna.Framework.MathHelper.Lerp(startAngle, endAngle, i / (float)steps);
            // Thickness is 1 at the middle and about 0.06 at the ends (1 - 1.22 / 1.3), so the
            // blade tapers to points.
            float thickness = 1f - (MathF.Abs(angle) / 1.3f);
            Microsoft.Xna.Framework.Vector3 direction = new(MathF.Sin(angle), 0f, MathF.Cos(angle));
            // At the middle, the inner edge sits at radius 0.78 and 0.25 below the plane, and the
            // outer edge at radius 1.05 and 0.25 above it. The cross-section is therefore a
            // slanted sliver.
            float innerRadius = 1f - (0.22f * thickness);
            float outerRadius = 1f + (0.05f * thickness);
            vertices.Add(direction * innerRadius + Microsoft.Xna.Framework.Vector3.UnitY * -0.25f * thickness);
            // Inner-edge vertices are shaded as if facing the centre, and outer-edge vertices as
            // if facing outward.
            colors.Add(-direction);
            vertices.Add(direction * outerRadius + Microsoft.Xna.Framework.Vector3.UnitY * 0.25f * thickness);
            colors.Add(direction);
        }

        for (int j = 0; j < steps; j++)
        {
            int inner = j * 2;
            int outer = inner + 1;
            int nextInner = inner + 2;
            int nextOuter = inner + 3;
            // Each segment adds its two triangles twice, the second time with opposite winding, so
            // both faces of the sheet are emitted.
            indices.Add((short)inner);
            indices.Add((short)nextInner);
            indices.Add((short)outer);
            indices.Add((short)outer);
            indices.Add((short)nextInner);
            indices.Add((short)nextOuter);
            indices.Add((short)inner);
            indices.Add((short)outer);
            indices.Add((short)nextInner);
            indices.Add((short)outer);
            indices.Add((short)nextOuter);
            indices.Add((short)nextInner);
        }

        return BuildMesh(vertices, colors, indices);
    }

    /// <summary>
    /// The effect doubles as the initialisation flag. Everything below is created once, on the
    /// first Draw, with that first device.
    /// </summary>
    private static void EnsureResources(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
    {
        if (effect != null)
        {
            return;
        }

        // Lighting is off and vertex colours are on, so the brightness baked into each mesh vertex
        // supplies the shading.
        effect = new Microsoft.Xna.Framework.Graphics.BasicEffect(device)
        {
            VertexColorEnabled = true,
            LightingEnabled = false,
            TextureEnabled = false
        };
        sphereMesh = BuildSphere(12, 7);
        diamondMesh = BuildDiamond();
        cubeMesh = BuildCube();
        coneMesh = BuildCone(8, false);
        tubeMesh = BuildCone(8, true);
        torusMesh = BuildTorus(0.14f, 16, 6);
        kiteMesh = BuildKite();
        bladeMesh = BuildBlade();
        // A 32 × 32 radial glow sprite. Billboards sample all of it, while strips sample only down
        // its centre column.
        glowTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(device, 32, 32);
        Microsoft.Xna.Framework.Color[] pixels = new Microsoft.Xna.Framework.Color[1024];
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                // Texel centres are mapped to -0.5..0.5 and the distance is doubled, so it reaches
                // 1 at the inscribed circle. Alpha is (1 - distance) squared and zero outside that
                // circle. Texel (16, 16) has distance ≈ 0.044, giving alpha ≈ 0.956² ≈ 0.914; the
                // corner texels get 0.
                float dx = (x + 0.5f) / 32f - 0.5f;
                float dy = (y + 0.5f) / 32f - 0.5f;
                float distance = MathF.Sqrt(dx * dx + dy * dy) * 2f;
                float alpha = Microsoft.Xna.Framework.MathHelper.Clamp(1f - distance, 0f, 1f);
                alpha *= alpha;
                // Colour channels equal alpha, so the sprite is premultiplied and stays black
                // wherever it is transparent.
                pixels[y * 32 + x] = new Microsoft.Xna.Framework.Color(alpha, alpha, alpha, alpha);
            }
        }

        glowTexture.SetData(pixels);
    }

    /// <summary>
    /// The ground plane is world XZ with Y up. The ground Y coordinate becomes world Z and height
    /// becomes world Y.
    /// </summary>
    private static Microsoft.Xna.Framework.Vector3 ToWorld(Microsoft.Xna.Framework.Vector2 groundPosition, float height) => new(groundPosition.X, height, groundPosition.Y);

    /// <summary>
    /// Builds a world matrix whose local +Z points along the ground direction. CreateWorld stores
    /// the negation of its forward argument in the third row, so passing -forward maps local +Z
    /// onto forward. Scale is applied first, then roll about local Z, then orientation and
    /// translation, so roll spins a mesh around its own flight axis.
    /// </summary>
    private static Microsoft.Xna.Framework.Matrix Orient(Microsoft.Xna.Framework.Vector3 position, Microsoft.Xna.Framework.Vector2 direction, float scale, Microsoft.Xna.Framework.Vector3? scale3 = null, float roll = 0f)
    {
        Microsoft.Xna.Framework.Vector3 forward = new(direction.X, 0f, direction.Y);
        // A near-zero direction (squared length under 1e-6), as for a stationary body, falls back
        // to +Z instead of normalising a zero vector.
        forward = forward.LengthSquared() >= 1E-06f ? Microsoft.Xna.Framework.Vector3.Normalize(forward) : Microsoft.Xna.Framework.Vector3.UnitZ;
        // scale3 overrides the uniform scale when given. Callers pass Vector3.One to get a rolled,
        // oriented frame without scaling.
        Microsoft.Xna.Framework.Matrix result = Microsoft.Xna.Framework.Matrix.CreateScale(scale3 ?? new Microsoft.Xna.Framework.Vector3(scale));
        if (roll != 0f)
        {
            result *= Microsoft.Xna.Framework.Matrix.CreateRotationZ(roll);
        }

        return result * Microsoft.Xna.Framework.Matrix.CreateWorld(position, -forward, Microsoft.Xna.Framework.Vector3.Up);
    }

    private static void DrawMesh(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, ParticleRenderer.BakedMesh mesh, Microsoft.Xna.Framework.Matrix world, Microsoft.Xna.Framework.Color color, float emissive, bool additive = false)
    {
        // Opaque meshes write depth. Additive shells only test it, so overlapping halos do not
        // hide each other or anything drawn after them.
        device.BlendState = additive ? Microsoft.Xna.Framework.Graphics.BlendState.Additive : Microsoft.Xna.Framework.Graphics.BlendState.Opaque;
        device.DepthStencilState = additive ? Microsoft.Xna.Framework.Graphics.DepthStencilState.DepthRead : Microsoft.Xna.Framework.Graphics.DepthStencilState.Default;
        effect.World = world;
        // For additive draws, the tint's alpha also scales the diffuse colour, so multiplying a
        // Color by 0.55 dims it twice: once in RGB and once through alpha. Tint (200, 100, 50,
        // 255) × 0.55 becomes (110, 55, 27, 140), a diffuse of about (0.24, 0.12, 0.06).
        effect.DiffuseColor = color.ToVector3() * (additive ? (color.A / 255f) : 1f);
        effect.EmissiveColor = color.ToVector3() * emissive;
        foreach (Microsoft.Xna.Framework.Graphics.EffectPass currentTechniquePass in effect.CurrentTechnique.Passes)
        {
            currentTechniquePass.Apply();
            // Indexed triangle list; the triangle count is the index count divided by three.
            device.DrawUserIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, mesh.Vertices, 0, mesh.Vertices.Length, mesh.Indices, 0, mesh.Indices.Length / 3);
        }
    }

    /// <summary>One camera-facing glow billboard (skipped once the quad budget is full).</summary>
    private static void AddGlow(Microsoft.Xna.Framework.Vector3 position, float size, Microsoft.Xna.Framework.Color color, Microsoft.Xna.Framework.Vector3 viewRight, Microsoft.Xna.Framework.Vector3 viewUp)
    {
        // The budget counts whole quads. Once 8000 are queued, further glows this frame are
        // dropped.
        if (glowVertices.Count / 4 >= 8000)
        {
            return;
        }

        // AddBillboardQuad receives the camera's right and up axes, so the sprite is laid out in
        // the view plane.
        ParticleRenderer2.AddBillboardQuad(glowVertices, position, size, color, viewRight, viewUp);
    }

    /// <summary>Feathered straight beam: soft wide strip, bright core, glows at both ends.</summary>
    private static void AddBeam(Microsoft.Xna.Framework.Vector3 from, Microsoft.Xna.Framework.Vector3 to, float width, Microsoft.Xna.Framework.Color color, float intensity, Microsoft.Xna.Framework.Vector3 viewRight, Microsoft.Xna.Framework.Vector3 viewUp)
    {
        // Beams shorter than one unit, or with intensity at or below 0.01, add nothing.
        Microsoft.Xna.Framework.Vector3 tail = to - from;
        float length = tail.Length();
        if (length < 1f || intensity <= 0.01f)
        {
            return;
        }

        tail /= length;
        // The strip's side axis is perpendicular to both the beam and the view direction from its
        // midpoint, so the flat strip is seen face-on. When the camera looks straight along the
        // beam the cross product vanishes, and Y is used instead.
        Microsoft.Xna.Framework.Vector3 viewDir = Microsoft.Xna.Framework.Vector3.Normalize(cameraPosition - ((from + to) * 0.5f));
        Microsoft.Xna.Framework.Vector3 side = Microsoft.Xna.Framework.Vector3.Cross(tail, viewDir);
        side = side.LengthSquared() >= 1E-06f ? Microsoft.Xna.Framework.Vector3.Normalize(side) : Microsoft.Xna.Framework.Vector3.UnitY;
        // A dim wide strip plus a near-white narrow core. AddStrip treats width as a half-width,
        // so width 10 gives an outer strip 20 across and a core 6.4 across.
        Microsoft.Xna.Framework.Color base2 = ad(color, 0.35f * intensity);
        Microsoft.Xna.Framework.Color core = Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.75f) * (0.9f * intensity);
        AddStrip(from, to, side, width, base2);
        AddStrip(from, to, side, width * 0.32f, core);
        // The target end glows larger (3 × width) and brighter (0.8) than the source end (2.2 ×
        // width, 0.6).
        AddGlow(from, width * 2.2f, color * (0.6f * intensity), viewRight, viewUp);
        AddGlow(to, width * 3f, color * (0.8f * intensity), viewRight, viewUp);
    }

    /// <summary>
    /// Scales every channel, alpha included, by the factor.
    /// </summary>
    private static Microsoft.Xna.Framework.Color ad(Microsoft.Xna.Framework.Color color, float scale) => color * scale;

    /// <summary>One soft strip quad between two points (sampled down the sprite's centre column).</summary>
    private static void AddStrip(Microsoft.Xna.Framework.Vector3 from, Microsoft.Xna.Framework.Vector3 to, Microsoft.Xna.Framework.Vector3 side, float halfWidth, Microsoft.Xna.Framework.Color color)
    {
        // Same 8000-quad budget as AddGlow, shared through the same vertex list.
        if (glowVertices.Count / 4 >= 8000)
        {
            return;
        }

        // The offset is the half-width along side, so the quad spans twice halfWidth across.
        Microsoft.Xna.Framework.Vector3 offset = side * halfWidth;
        // The long edges sample v = 0 and v = 1 at u = 0.5, the transparent top and bottom of the
        // glow sprite. Interpolation passes through its bright centre, so the strip fades toward
        // both edges along its whole length. Vertex order matches the 0-1-2, 0-2-3 pattern in
        // quadIndices.
        glowVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(from + offset, color, new Microsoft.Xna.Framework.Vector2(0.5f, 0f)));
        glowVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(to + offset, color, new Microsoft.Xna.Framework.Vector2(0.5f, 0f)));
        glowVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(to - offset, color, new Microsoft.Xna.Framework.Vector2(0.5f, 1f)));
        glowVertices.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture(from - offset, color, new Microsoft.Xna.Framework.Vector2(0.5f, 1f)));
    }

    /// <summary>Deterministic hash of three integers to [-1, 1].</summary>
    private static float Hash(int x, int y, int z)
    {
        // Multiplies each input by a large odd constant, XORs the results, then folds high bits
        // down twice to mix them. The z product is formed in 64-bit and explicitly truncated to 32
        // bits.
        int hash = (x * 374761393) ^ (y * 668265263) ^ unchecked((int)(z * 2246822519L));
        hash = (hash ^ (int)((uint)hash >> 13)) * 1274126177;
        // Only the low 16 bits are kept and scaled: 0 maps to -1, 65535 to +1, and 32768 to about
        // 0.000015. Equal inputs always give the same value.
        return (float)((uint)(hash ^ (int)((uint)hash >> 16)) & 65535u) / 65535f * 2f - 1f;
    }

    /// <summary>Jagged bolt: jittered segments between the end points with small side forks; deterministic per seed and time step.</summary>
    private static void AddBolt(Microsoft.Xna.Framework.Vector3 from, Microsoft.Xna.Framework.Vector3 to, float width, Microsoft.Xna.Framework.Color color, float intensity, int seed, float time, Microsoft.Xna.Framework.Vector3 viewRight, Microsoft.Xna.Framework.Vector3 viewUp)
    {
        // Uses the same cut-offs as AddBeam: length under 1 or intensity at most 0.01 draws
        // nothing.
        Microsoft.Xna.Framework.Vector3 direction = to - from;
        float length = direction.Length();
        if (length < 1f || intensity <= 0.01f)
        {
            return;
        }

        direction /= length;
        // side and lift form a frame perpendicular to the bolt: side is horizontal, and lift lies
        // in the vertical plane containing the bolt. For a vertical bolt the cross with Up
        // vanishes, and X is used.
        Microsoft.Xna.Framework.Vector3 side = Microsoft.Xna.Framework.Vector3.Cross(direction, Microsoft.Xna.Framework.Vector3.Up);
        side = side.LengthSquared() >= 1E-06f ? Microsoft.Xna.Framework.Vector3.Normalize(side) : Microsoft.Xna.Framework.Vector3.UnitX;
        Microsoft.Xna.Framework.Vector3 lift = Microsoft.Xna.Framework.Vector3.Cross(side, direction);
        // The truncation means the hash inputs, and with them the bolt's shape, change only when
        // time crosses a multiple of 1/18.
        int timeStep = (int)(time * 18f); // quantized time so the shape flickers at a fixed rate
        // Roughly one segment per 45 units plus four, kept between 6 and 18. A 300-unit bolt gets
        // 6 + 4 = 10 segments; bolts from about 630 units up get 18.
        int segments = Math.Clamp((int)(length / 45f) + 4, 6, 18);
        // For a 300-unit bolt this is 36; from about 583 units on it stays at 70.
        float jitter = Math.Min(length * 0.12f, 70f); // how far the bolt wanders sideways
        Microsoft.Xna.Framework.Vector3 point = from;
        Microsoft.Xna.Framework.Color halo = color * (0.3f * intensity);
        Microsoft.Xna.Framework.Color core = Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.8f) * intensity;
        Microsoft.Xna.Framework.Vector3 viewDir = Microsoft.Xna.Framework.Vector3.Normalize(cameraPosition - ((from + to) * 0.5f));
        for (int i = 1; i <= segments; i++)
        {
            float t = i / (float)segments;
            // sin(πt) is 0 at both ends and 1 halfway, so the bolt stays pinned to its end points
            // and wanders most in the middle. The final point is set to exactly to.
            float envelope = MathF.Sin(t * MathF.PI);
            // The sideways offset hashes with seed and the lift offset with seed + 7 at 60
            // percent, so the two axes move independently.
            Microsoft.Xna.Framework.Vector3 next = i == segments ? to : from + (direction * (length * t)) + (side * (Hash(seed, i, timeStep) * jitter * envelope)) + (lift * (Hash(seed + 7, i, timeStep) * jitter * 0.6f * envelope));
            // Each segment gets its own camera-facing side axis, since the jittered segments point
            // in different directions.
            Microsoft.Xna.Framework.Vector3 stripSide = Microsoft.Xna.Framework.Vector3.Cross(Microsoft.Xna.Framework.Vector3.Normalize(next - point), viewDir);
            stripSide = stripSide.LengthSquared() >= 1E-06f ? Microsoft.Xna.Framework.Vector3.Normalize(stripSide) : Microsoft.Xna.Framework.Vector3.UnitY;
            AddStrip(point, next, stripSide, width * 1.6f, halo);
            AddStrip(point, next, stripSide, width * 0.45f, core);
            // Forks sprout after points 2, 6, 10 and 14, but never from the last two points. A
            // 10-segment bolt forks after points 2 and 6.
            if (i % 4 == 2 && i < segments - 1)
            {
                // Fork ends reach up to 1.2 × jitter sideways, always toward +lift because of the
                // absolute value, and 8 percent of the bolt length further toward the target.
                Microsoft.Xna.Framework.Vector3 forkEnd = next + (side * (Hash(seed + 3, i, timeStep) * jitter * 1.2f)) + (lift * (MathF.Abs(Hash(seed + 5, i, timeStep)) * jitter)) + (direction * (length * 0.08f));
                Microsoft.Xna.Framework.Vector3 forkSide = Microsoft.Xna.Framework.Vector3.Cross(Microsoft.Xna.Framework.Vector3.Normalize(forkEnd - next), viewDir);
                forkSide = forkSide.LengthSquared() >= 1E-06f ? Microsoft.Xna.Framework.Vector3.Normalize(forkSide) : Microsoft.Xna.Framework.Vector3.UnitY;
                AddStrip(next, forkEnd, forkSide, width * 0.3f, core * 0.7f);
            }

            // The next segment starts where this one ended, keeping the bolt continuous.
            point = next;
        }

        AddGlow(from, width * 3f, color * (0.5f * intensity), viewRight, viewUp); // dim glow at the source
        AddGlow(to, width * 5f, color * (0.9f * intensity), viewRight, viewUp); // bright glow at the target
    }

    /// <summary>Draws the ground rings and all bodies emitted since the last call under the given 3D camera.</summary>
    public static void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, ParticleSystem particles, Microsoft.Xna.Framework.Matrix view, Microsoft.Xna.Framework.Matrix projection, float time)
    {
        // Reset even when nothing is queued, so the counter reads 0 after an empty frame.
        drawnCount = 0;
        // Must run before the effect is touched; on the first call it creates the effect, meshes
        // and glow texture.
        EnsureResources(device);
        // Set here because the ground markers are drawn with this effect before any body.
        effect.View = view;
        effect.Projection = projection;
        BuildGroundRings(); // rings and shadows go down first, under the bodies
        DrawGroundRings(device);
        // With no bodies, the method ends after the ground pass and no glow pass runs.
        if (pendingBodies.Count == 0)
        {
            return;
        }

        glowVertices.Clear();
        // The inverse view is the camera's world matrix. Its translation is the camera position
        // used by beams and bolts, and its first two rows are the camera's right and up axes for
        // billboards.
        Microsoft.Xna.Framework.Matrix inverseView = Microsoft.Xna.Framework.Matrix.Invert(view);
        cameraPosition = inverseView.Translation;
        Microsoft.Xna.Framework.Vector3 viewRight = Microsoft.Xna.Framework.Vector3.Normalize(new Microsoft.Xna.Framework.Vector3(inverseView.M11, inverseView.M12, inverseView.M13));
        Microsoft.Xna.Framework.Vector3 viewUp = Microsoft.Xna.Framework.Vector3.Normalize(new Microsoft.Xna.Framework.Vector3(inverseView.M21, inverseView.M22, inverseView.M23));
        effect.View = view;
        effect.Projection = projection;
        effect.TextureEnabled = false;
        effect.Texture = null;
        // Culling is off so flat meshes such as the kite and blade, and shells with mirrored or
        // squashed scales, show from either side.
        device.RasterizerState = Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone;
        for (int i = 0; i < pendingBodies.Count; i++)
        {
            Body body = pendingBodies[i];
            drawnCount++;
            // Ground position maps to world X and Z, and body.Rotation supplies the vertical
            // coordinate.
            Microsoft.Xna.Framework.Vector3 position = ToWorld(body.Position, body.Rotation);
            // Sizes below 4 are raised to 4 so tiny bodies stay visible.
            float size = Math.Max(4f, body.Size);
            // Spin advances 4 radians per time unit. body.Count shifts the phase by 0.37 radians
            // per step, so bodies with different counts do not rotate in lockstep.
            float spin = (time * 4f) + (body.Count * 0.37f);
            switch (body.Owner)
            {
                case Shape.Beam: // feathered beam, sparks at the target while strong
                    // The source end is Source plus SourceOffset at SourceHeight; the target end
                    // is Target at TargetHeight.
                    AddBeam(ToWorld(body.Source + body.SourceOffset, body.SourceHeight), ToWorld(body.Target, body.TargetHeight), size, body.Tint, body.Intensity, viewRight, viewUp);
                    // Two sparks per frame at speed 70 at the target, but only while intensity
                    // exceeds 0.4.
                    if (!(body.Intensity > 0.4f))
                    {
                        break;
                    }

                    EmitSparks(particles, ToWorld(body.Target, body.TargetHeight), body.Tint, 2, 70f);
                    break;
                case Shape.Bolt: // jagged lightning bolt, whitish sparks at the target while strong
                    // Bolts use 60 percent of size as strip width and body.Count as hash seed, so
                    // each body keeps its own shape between flicker steps.
                    AddBolt(ToWorld(body.Source + body.SourceOffset, body.SourceHeight), ToWorld(body.Target, body.TargetHeight), size * 0.6f, body.Tint, body.Intensity, body.Count, time, viewRight, viewUp);
                    // Above intensity 0.5, three sparks per frame, halfway to white and faster
                    // than beam sparks.
                    if (!(body.Intensity > 0.5f))
                    {
                        break;
                    }

                    EmitSparks(particles, ToWorld(body.Target, body.TargetHeight), Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.5f), 3, 120f);
                    break;
                case Shape.Tether: // jagged bolt or feathered beam between source and target
                    // Jagged tethers draw narrower (0.5 × size) than smooth ones (0.7 × size).
                    if (body.Jagged)
                    {
                        AddBolt(ToWorld(body.Source + body.SourceOffset, body.SourceHeight), ToWorld(body.Target, body.TargetHeight), size * 0.5f, body.Tint, body.Intensity, body.Count, time, viewRight, viewUp);
                    }
                    else
                    {
                        AddBeam(ToWorld(body.Source + body.SourceOffset, body.SourceHeight), ToWorld(body.Target, body.TargetHeight), size * 0.7f, body.Tint, body.Intensity, viewRight, viewUp);
                    }

                    break;
                case Shape.Chain: // chained links; weaker links are drawn dimmer
                    // A chain without segments draws nothing but still counts as drawn.
                    if (body.Segments == null)
                    {
                        break;
                    }

                    for (int j = 0; j < body.Segments.Count; j++)
                    {
                        (Microsoft.Xna.Framework.Vector2, Microsoft.Xna.Framework.Vector2, bool) link = body.Segments[j];
                        // Only the first link starts at the source height and with the source
                        // offset. Every later link runs from target height to target height.
                        float startHeight = ((j == 0) ? body.SourceHeight : body.TargetHeight);
                        Microsoft.Xna.Framework.Vector2 start = ((j == 0) ? (link.Item1 + body.SourceOffset) : link.Item1);
                        if (body.Jagged)
                        {
                            // Adding j × 31 to the seed gives each link its own bolt shape. Links
                            // whose third item is false are drawn at 70 percent intensity, in both
                            // the bolt and beam branches.
                            AddBolt(ToWorld(start, startHeight), ToWorld(link.Item2, body.TargetHeight), size * 0.55f, body.Tint, body.Intensity * (link.Item3 ? 1f : 0.7f), body.Count + (j * 31), time, viewRight, viewUp);
                        }
                        else
                        {
                            AddBeam(ToWorld(start, startHeight), ToWorld(link.Item2, body.TargetHeight), size * 0.8f, body.Tint, body.Intensity * (link.Item3 ? 1f : 0.7f), viewRight, viewUp);
                        }
                    }

                    break;
                case Shape.Orb: // bright core, counter-rotating additive halo, glow and two trails
                    {
                        Microsoft.Xna.Framework.Color core = Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.45f);
                        // Scale comes before rotation and translation, so the core sphere spins in
                        // place around Y.
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.9f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(spin) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), core, 0.9f);
                        // The shell is flattened slightly (1.5, 1.3, 1.5) and turns the other way
                        // at 0.6 of the speed. As an additive draw, its 0.55-scaled tint is dimmed
                        // again through alpha.
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.5f, size * 1.3f, size * 1.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(-spin * 0.6f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), body.Tint * 0.55f, 0.6f, true);
                        AddGlow(position, size * 3.2f, body.Tint * 0.7f, viewRight, viewUp);
                        // Two trails: rising additive tinted particles (rise 60), and a single
                        // dark non-additive smoke puff per frame that rises more slowly (30).
                        EmitTrail(particles, position, body.Velocity, body.Tint, 2, 36f, size * 0.8f, 0.45f, true, 60f);
                        EmitTrail(particles, position, body.Velocity, new Microsoft.Xna.Framework.Color(70, 60, 60), 1, 20f, size * 1.1f, 0.7f, false, 30f);
                        break;
                    }
                case Shape.Shard: // stretched diamond along the flight direction, glow and a light trail
                    // scale3 stretches the diamond to 2.4 × size along local Z, the flight axis,
                    // and rolls it by 0.8 × spin around that axis.
                    DrawMesh(device, diamondMesh, Orient(position, body.Velocity, 1f, new Microsoft.Xna.Framework.Vector3(size * 0.55f, size * 0.55f, size * 2.4f), spin * 0.8f), Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.3f), 0.55f);
                    AddGlow(position, size * 2.2f, body.Tint * 0.45f, viewRight, viewUp);
                    // A negative rise gives the trail a downward vertical velocity.
                    EmitTrail(particles, position, body.Velocity, Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.5f), 1, 25f, size * 0.5f, 0.5f, true, -20f);
                    break;
                case Shape.Rock: // tumbling boulder with an orbiting chip and a dust trail
                    {
                        Microsoft.Xna.Framework.Color stone = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(120, 100, 82), body.Tint, 0.35f);
                        // Tumbling rotates about X and then Z at different rates. The same matrix
                        // rotates the chip's offset, so the chip orbits with the boulder.
                        Microsoft.Xna.Framework.Matrix tumble = Microsoft.Xna.Framework.Matrix.CreateRotationX(spin * 0.9f) * Microsoft.Xna.Framework.Matrix.CreateRotationZ(spin * 0.6f);
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.2f, size * 0.9f, size * 1f) * tumble * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), stone, 0.05f);
                        // The chip sits 0.6 × size from the centre along the tumbled X axis.
                        DrawMesh(device, cubeMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.5f) * tumble * Microsoft.Xna.Framework.Matrix.CreateTranslation(position + Microsoft.Xna.Framework.Vector3.Transform(new Microsoft.Xna.Framework.Vector3(size * 0.6f, 0f, 0f), tumble)), stone, 0.05f);
                        EmitTrail(particles, position, body.Velocity, new Microsoft.Xna.Framework.Color(140, 125, 100), 1, 15f, size * 0.8f, 0.6f, false, 10f);
                        break;
                    }
                case Shape.Fireball: // breathing core with a hot cap, glow and rising embers
                    {
                        // Pulse ranges from 0.88 to 1.12. Horizontal scale multiplies by it while
                        // vertical scale divides, so the ball squashes and stretches; body.Count
                        // shifts each ball's phase.
                        float pulse = 1f + (0.12f * MathF.Sin((time * 9f) + body.Count));
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.1f * pulse, size * 0.85f / pulse, size * 1.1f * pulse) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), body.Tint, 0.5f);
                        // The cap is a smaller, whiter sphere raised half a size above the centre.
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.45f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position + new Microsoft.Xna.Framework.Vector3(0f, size * 0.5f, 0f)), Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.5f), 0.7f);
                        AddGlow(position, size * 2.4f, body.Tint * 0.5f, viewRight, viewUp);
                        // Small additive particles with the longest life of these trails (0.8) and
                        // a vertical velocity of -80.
                        EmitTrail(particles, position, body.Velocity, body.Tint, 1, 10f, size * 0.45f, 0.8f, true, -80f);
                        break;
                    }
                case Shape.Drill: // spinning block with a ring around it and a golden trail
                    // The block is aligned with the flight direction and rolled at 1.5 × spin
                    // around it.
                    DrawMesh(device, cubeMesh, Orient(position, body.Velocity, size * 0.7f, null, spin * 1.5f), Microsoft.Xna.Framework.Color.Lerp(body.Tint, new Microsoft.Xna.Framework.Color(140, 130, 120), 0.5f), 0.2f);
                    // The torus lies in XZ; a quarter turn about X puts it in XY, which after
                    // Orient lies across the flight axis, so the ring circles the block. It shares
                    // the block's roll.
                    DrawMesh(device, torusMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.1f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(MathF.PI / 2f) * Orient(position, body.Velocity, 1f, Microsoft.Xna.Framework.Vector3.One, spin * 1.5f), Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.Gray, 0.3f), 0.25f);
                    EmitTrail(particles, position, body.Velocity, new Microsoft.Xna.Framework.Color(255, 220, 120), 1, 60f, size * 0.3f, 0.3f, true, 20f);
                    break;
                case Shape.Gust: // fast spinning streak, additive sweep and trail
                    // Stretched to 1.8 × size along Z, tipped a quarter turn about X so that axis
                    // stands vertical, then spun around Y.
                    DrawMesh(device, diamondMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.9f, size * 0.9f, size * 1.8f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(MathF.PI / 2f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(spin * 1.3f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.4f), 0.8f);
                    // A second diamond, stretched along X and spun the opposite way at the same
                    // rate, drawn additively as a sweep.
                    DrawMesh(device, diamondMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.6f, size * 0.5f, size * 0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(-spin * 1.3f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), body.Tint, 0.7f, true);
                    AddGlow(position, size * 2.8f, body.Tint * 0.6f, viewRight, viewUp);
                    EmitTrail(particles, position, body.Velocity, Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.3f), 1, 30f, size * 0.4f, 0.6f, true, 25f);
                    break;
                case Shape.Pinwheel: // two counter-spinning kites and a trail
                    for (int k = 0; k < 2; k++)
                    {
                        // The two kites use tilts of 0.6 and 1.6 radians and spin phases 1.7
                        // radians apart, and the second is raised 0.4 × size.
                        DrawMesh(device, kiteMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.6f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(0.6f + k) * Microsoft.Xna.Framework.Matrix.CreateRotationY(spin * 2f + (k * 1.7f)) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position + new Microsoft.Xna.Framework.Vector3(0f, k * size * 0.4f, 0f)), Microsoft.Xna.Framework.Color.Lerp(body.Tint, new Microsoft.Xna.Framework.Color(255, 160, 200), 0.5f), 0.45f);
                    }

                    EmitTrail(particles, position, body.Velocity, Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.4f), 1, 15f, size * 0.35f, 0.8f, true, -15f);
                    break;
                case Shape.Arrow: // shaft, tip cone ahead on +Z, three fins, glowing tail with smoke
                    {
                        // The tube spans z from -1 to +1, so a Z scale of 2.2 × size makes the
                        // shaft run from -2.2 to +2.2 size.
                        Microsoft.Xna.Framework.Vector3 scale = new Microsoft.Xna.Framework.Vector3(size * 0.42f, size * 0.42f, size * 2.2f);
                        Microsoft.Xna.Framework.Color metal = Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(165, 170, 180), body.Tint, 0.25f);
                        // A frame aligned with the flight direction and slowly rolled; every arrow
                        // part below is placed in its local space.
                        Microsoft.Xna.Framework.Matrix frame = Orient(position, body.Velocity, 1f, Microsoft.Xna.Framework.Vector3.One, spin * 0.5f);
                        DrawMesh(device, tubeMesh, Microsoft.Xna.Framework.Matrix.CreateScale(scale) * frame, metal, 0.05f);
                        // The cone runs from z = -1 to +1. Scaled by 0.7 × size and moved to 2.9 ×
                        // size, it spans 2.2 to 3.6 size, so its base meets the shaft's front end.
                        DrawMesh(device, coneMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.42f, size * 0.42f, size * 0.7f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(0f, 0f, size * 2.9f) * frame, body.Tint, 0.35f);
                        for (int l = 0; l < 3; l++)
                        {
                            // Each fin is a thin cube placed 0.6 × size off the axis and 1.7 ×
                            // size back, then turned in 120-degree steps about the axis before the
                            // frame is applied.
                            DrawMesh(device, cubeMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.08f, size * 0.7f, size * 0.6f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(0f, size * 0.6f, -size * 1.7f) * Microsoft.Xna.Framework.Matrix.CreateRotationZ(l * Microsoft.Xna.Framework.MathHelper.TwoPi / 3f) * frame, metal, 0.05f);
                        }

                        // The tail point sits 2.6 × size behind the centre, just past the shaft's
                        // end at 2.2. The additive sphere, glow and both trails are all placed
                        // there.
                        Microsoft.Xna.Framework.Vector3 tail = Microsoft.Xna.Framework.Vector3.Transform(new Microsoft.Xna.Framework.Vector3(0f, 0f, -size * 2.6f), frame);
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.55f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(tail), Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.5f), 1f, true);
                        AddGlow(tail, size * 2.2f, body.Tint * 0.8f, viewRight, viewUp);
                        EmitTrail(particles, tail, body.Velocity, new Microsoft.Xna.Framework.Color(120, 120, 125), 2, 18f, size * 0.9f, 0.9f, false, 25f);
                        EmitTrail(particles, tail, body.Velocity, Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.3f), 1, 30f, size * 0.4f, 0.25f, true, 0f);
                        break;
                    }
                case Shape.Spark: // pulsing spark with an additive shell and bright glow
                    {
                        // Size varies by ±8 percent at 12 radians per time unit, phase-shifted by
                        // body.Count.
                        float pulse = 1f + (0.08f * MathF.Sin((time * 12f) + body.Count));
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * pulse) * Microsoft.Xna.Framework.Matrix.CreateRotationY(spin) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.35f), 0.9f);
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.7f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), body.Tint * 0.4f, 0.5f, true);
                        AddGlow(position, size * 3.5f, body.Tint * 0.8f, viewRight, viewUp);
                        EmitTrail(particles, position, body.Velocity, body.Tint, 2, 40f, size * 0.6f, 0.5f, true, 50f);
                        break;
                    }
                case Shape.Plasma: // white-hot ball, three spinning additive rings and eight flickering spikes
                    {
                        Microsoft.Xna.Framework.Color arc = Microsoft.Xna.Framework.Color.Lerp(body.Tint, new Microsoft.Xna.Framework.Color(200, 160, 255), 0.4f);
                        // A small white core at full emissive; the three rings around it turn
                        // about different axes at different rates, so they never line up for long.
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.3f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), Microsoft.Xna.Framework.Color.White, 1f);
                        DrawMesh(device, torusMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.95f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(time * 2.1f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(time * 0.7f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), arc, 0.8f, true);
                        DrawMesh(device, torusMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.7f) * Microsoft.Xna.Framework.Matrix.CreateRotationZ(time * -1.6f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(time * 1.1f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), arc, 0.8f, true);
                        DrawMesh(device, torusMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.15f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(MathF.PI / 2f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(time * 1.9f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), arc * 0.7f, 0.6f, true);
                        // Eight spikes 45 degrees apart. Each is a thin cube pushed 0.6 × size out
                        // along Z, tilted by a sine that differs per spike, then turned around Y
                        // by an angle advancing 2.4 radians per time unit.
                        for (int m = 0; m < 8; m++)
                        {
                            float angle = (time * 2.4f) + (m * MathF.PI * 2f / 8f);
                            DrawMesh(device, cubeMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.05f, size * 0.05f, size * 0.9f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(0f, 0f, size * 0.6f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(0.5f * MathF.Sin((time * 1.3f) + m)) * Microsoft.Xna.Framework.Matrix.CreateRotationY(angle) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), arc, 0.9f, true);
                        }

                        AddGlow(position, size * 3f, arc * 0.5f, viewRight, viewUp);
                        EmitTrail(particles, position, body.Velocity, arc, 2, 90f, size * 0.25f, 0.6f, true, 40f);
                        break;
                    }
                case Shape.Blade: // additive crescent blade with a white core and sparks along its edge
                    {
                        Microsoft.Xna.Framework.Color edge = Microsoft.Xna.Framework.Color.Lerp(body.Tint, new Microsoft.Xna.Framework.Color(255, 240, 200), 0.5f);
                        // The blade frame is aligned with flight and scaled to size wide, 0.6 ×
                        // size tall and 0.9 × size deep, with no roll.
                        Microsoft.Xna.Framework.Matrix frame = Orient(position, body.Velocity, 1f, new Microsoft.Xna.Framework.Vector3(size, size * 0.6f, size * 0.9f));
                        DrawMesh(device, bladeMesh, frame, edge * 0.6f, 0.9f, true);
                        // The white core is the same blade scaled 0.85 horizontally and 0.5
                        // vertically inside that frame.
                        DrawMesh(device, bladeMesh, Microsoft.Xna.Framework.Matrix.CreateScale(0.85f, 0.5f, 0.85f) * frame, Microsoft.Xna.Framework.Color.White * 0.8f, 1f, true);
                        // Five sparks at -1, -0.5, 0, 0.5 and 1 radian on the unit arc in blade
                        // space. They lie within the blade's ±1.22 span at its radius of 1, so the
                        // frame carries them onto the edge.
                        for (int n = -2; n <= 2; n++)
                        {
                            float angle = n * 0.5f;
                            Microsoft.Xna.Framework.Vector3 point = Microsoft.Xna.Framework.Vector3.Transform(new Microsoft.Xna.Framework.Vector3(MathF.Sin(angle), 0f, MathF.Cos(angle)), frame);
                            EmitSparks(particles, point, edge, 1, 30f);
                        }

                        break;
                    }
                case Shape.Soul: // ball with three orbiting white motes
                    {
                        Microsoft.Xna.Framework.Color core = Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.3f);
                        DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), core, 0.9f);
                        for (int moteIndex = 0; moteIndex < 3; moteIndex++)
                        {
                            // The motes are 2.09 radians (about 120 degrees) apart and orbit at
                            // 1.6 × size. They bob vertically at 1.7 times the orbit frequency.
                            float angle = (time * 5f) + (moteIndex * 2.09f);
                            Microsoft.Xna.Framework.Vector3 motePosition = position + new Microsoft.Xna.Framework.Vector3(MathF.Cos(angle) * size * 1.6f, MathF.Sin(angle * 1.7f) * size * 0.6f, MathF.Sin(angle) * size * 1.6f);
                            DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.25f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(motePosition), Microsoft.Xna.Framework.Color.White, 1f, true);
                        }

                        AddGlow(position, size * 3f, body.Tint * 0.7f, viewRight, viewUp);
                        EmitTrail(particles, position, body.Velocity, Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.5f), 2, 40f, size * 0.35f, 0.7f, true, 30f);
                        break;
                    }
                case Shape.Crosshair: // grey tube with two crossed bars
                    {
                        // Rolled at three times spin around the flight axis.
                        Microsoft.Xna.Framework.Matrix frame = Orient(position, body.Velocity, 1f, Microsoft.Xna.Framework.Vector3.One, spin * 3f);
                        DrawMesh(device, tubeMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.35f, size * 0.35f, size * 1.1f) * frame, new Microsoft.Xna.Framework.Color(150, 150, 150), 0.05f);
                        // The two bars lie along the rolled frame's X and Y axes, across the tube.
                        DrawMesh(device, cubeMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.4f, size * 0.1f, size * 0.1f) * frame, new Microsoft.Xna.Framework.Color(190, 190, 190), 0.1f);
                        DrawMesh(device, cubeMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 0.1f, size * 1.4f, size * 0.1f) * frame, new Microsoft.Xna.Framework.Color(190, 190, 190), 0.1f);
                        EmitTrail(particles, position, body.Velocity, new Microsoft.Xna.Framework.Color(130, 130, 130), 1, 10f, size * 0.6f, 0.5f, false, 15f);
                        break;
                    }
                default:
                    // Any other shape gets a tinted sphere spinning around Y inside a larger
                    // additive shell, with a glow and a trail.
                    DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size) * Microsoft.Xna.Framework.Matrix.CreateRotationY(spin) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), Microsoft.Xna.Framework.Color.Lerp(body.Tint, Microsoft.Xna.Framework.Color.White, 0.3f), 0.75f);
                    DrawMesh(device, sphereMesh, Microsoft.Xna.Framework.Matrix.CreateScale(size * 1.45f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(position), body.Tint * 0.4f, 0.5f, true);
                    AddGlow(position, size * 2.6f, body.Tint * 0.55f, viewRight, viewUp);
                    EmitTrail(particles, position, body.Velocity, body.Tint, 1, 30f, size * 0.5f, 0.5f, true, 25f);
                    break;
            }
        }

        // The body queue is emptied before the glow pass, so the next frame starts with only newly
        // emitted bodies.
        pendingBodies.Clear();
        if (glowVertices.Count <= 0)
        {
            return;
        }

        // Makes sure the shared index table covers every quad queued this frame, at most 8000
        // because of the budget.
        EnsureQuadIndices(glowVertices.Count / 4);
        // Glows and strips are drawn last, additively and without depth writes, so they brighten
        // everything drawn earlier and do not block each other.
        device.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Additive;
        device.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.DepthRead;
        effect.World = Microsoft.Xna.Framework.Matrix.Identity;
        effect.DiffuseColor = Microsoft.Xna.Framework.Vector3.One;
        effect.EmissiveColor = Microsoft.Xna.Framework.Vector3.Zero;
        effect.TextureEnabled = true;
        effect.Texture = glowTexture;
        // Clamping keeps the sprite's transparent border from wrapping around at its edges.
        device.SamplerStates[0] = Microsoft.Xna.Framework.Graphics.SamplerState.LinearClamp;
        Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] array = glowVertices.ToArray();
        int quadCount = array.Length / 4;
        foreach (Microsoft.Xna.Framework.Graphics.EffectPass currentTechniquePass in effect.CurrentTechnique.Passes)
        {
            currentTechniquePass.Apply();
            int firstQuad = 0;
            while (firstQuad < quadCount)
            {
                // Up to 16000 quads per draw, i.e. 64000 vertices, below the 65536 a 16-bit index
                // can address. The vertex offset firstQuad × 4 lets every batch reuse the index
                // table from zero.
                int batch = Math.Min(quadCount - firstQuad, 16000);
                device.DrawUserIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, array, firstQuad * 4, batch * 4, quadIndices, 0, batch * 2);
                firstQuad += batch;
            }
        }

        // Leaves the effect untextured for the next frame's mesh draws.
        effect.TextureEnabled = false;
    }

    private static void EnsureQuadIndices(int quadCount)
    {
        // Returns when the table already holds six indices for every requested quad; the table
        // never shrinks.
        if (quadIndices.Length >= quadCount * 6)
        {
            return;
        }

        // Allocates room for at least 2048 quads, so small counts do not cause repeated
        // reallocation.
        int capacity = Math.Max(quadCount, 2048);
        quadIndices = new short[capacity * 6];
        // Filling stops once a quad's last vertex would pass 65535, the 16-bit limit. Entries
        // beyond 16384 quads stay zero, and vertex numbers from 32768 up are stored as negative
        // shorts with the same bit pattern.
        for (int i = 0; i < capacity && (i * 4) + 3 < 65536; i++)
        {
            int vertex = i * 4;
            int index = i * 6;
            quadIndices[index] = (short)vertex;
            quadIndices[index + 1] = (short)(vertex + 1);
            quadIndices[index + 2] = (short)(vertex + 2);
            quadIndices[index + 3] = (short)vertex;
            quadIndices[index + 4] = (short)(vertex + 2);
            quadIndices[index + 5] = (short)(vertex + 3);
        }
    }

    /// <summary>Trail particles left behind a moving body, drifting against its velocity.</summary>
    private static void EmitTrail(ParticleSystem particles, Microsoft.Xna.Framework.Vector3 position, Microsoft.Xna.Framework.Vector2 velocity, Microsoft.Xna.Framework.Color color, int count, float speed, float size, float life, bool additive, float rise)
    {
        if (particles == null)
        {
            return;
        }

        // The body's ground velocity is negated but not normalised, so faster bodies throw their
        // trail back faster; speed multiplies it further.
        Microsoft.Xna.Framework.Vector3 backward = new Microsoft.Xna.Framework.Vector3(-velocity.X, 0f, -velocity.Y);
        for (int i = 0; i < count; i++)
        {
            // Each particle starts at a random offset within a cube of side 1.2 × size centred on
            // the position. Twice that offset is added to its velocity, so particles spread
            // outward from the body.
            Microsoft.Xna.Framework.Vector3 offset = new Microsoft.Xna.Framework.Vector3((float)(random.NextDouble() - 0.5), (float)(random.NextDouble() - 0.5), (float)(random.NextDouble() - 0.5)) * (size * 1.2f);
            // rise goes straight into the vertical velocity; negative values make particles sink.
            Microsoft.Xna.Framework.Vector3 particleVelocity = (backward * speed) + new Microsoft.Xna.Framework.Vector3(0f, rise, 0f) + (offset * 2f);
            // Lifetime is randomised to 70–130 percent of life, and size to 80–130 percent of
            // size.
            particles.Spawn3D(position + offset, particleVelocity, life * (0.7f + (0.6f * (float)random.NextDouble())), color, size * (0.8f + (0.5f * (float)random.NextDouble())), additive, 1f);
        }
    }

    /// <summary>Sparks thrown up from a point, falling under gravity.</summary>
    private static void EmitSparks(ParticleSystem particles, Microsoft.Xna.Framework.Vector3 position, Microsoft.Xna.Framework.Color color, int count, float speed)
    {
        if (particles == null)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            // Horizontal components range from -speed to +speed and the vertical one from 0 to 1.6
            // × speed, so sparks always start upward. Speed 70 gives up to ±70 sideways and up to
            // 112 upward.
            Microsoft.Xna.Framework.Vector3 velocity = new Microsoft.Xna.Framework.Vector3((float)(random.NextDouble() - 0.5), (float)random.NextDouble() * 0.8f, (float)(random.NextDouble() - 0.5)) * (speed * 2f);
            // Lifetimes of 0.25–0.55 and sizes of 5–9, always additive and independent of the
            // body's size.
            particles.Spawn3D(position, velocity, 0.25f + (0.3f * (float)random.NextDouble()), color, 5f + (4f * (float)random.NextDouble()), true, 1f);
        }
    }

    /// <summary>Appends one flat-shaded triangle to the builder.</summary>
    private static void AddTriangle(Microsoft.Xna.Framework.Vector3 v0, Microsoft.Xna.Framework.Vector3 v1, Microsoft.Xna.Framework.Vector3 v2, ref ParticleRenderer.MeshBuilder builder)
    {
        // The normal follows the winding: it is the cross of (v1 - v0) and (v2 - v0), so reversing
        // the vertex order flips it.
        Microsoft.Xna.Framework.Vector3 normal = Microsoft.Xna.Framework.Vector3.Normalize(Microsoft.Xna.Framework.Vector3.Cross(v1 - v0, v2 - v0));
        // Each triangle gets three fresh vertices sharing one normal, which is what keeps its face
        // flat-shaded.
        int count = builder.Positions.Count;
        builder.Positions.Add(v0);
        builder.Positions.Add(v1);
        builder.Positions.Add(v2);
        builder.Normals.Add(normal);
        builder.Normals.Add(normal);
        builder.Normals.Add(normal);
        builder.TriangleIndices.Add((short)count);
        builder.TriangleIndices.Add((short)(count + 1));
        builder.TriangleIndices.Add((short)(count + 2));
    }

    /// <summary>
    /// Filled once by BuildMesh: position-colour vertices carrying the baked shade, plus 16-bit
    /// triangle-list indices, passed as they are to DrawUserIndexedPrimitives.
    /// </summary>
    private sealed class BakedMesh
    {
        public Microsoft.Xna.Framework.Graphics.VertexPositionColor[] Vertices;

        public short[] Indices;
    }

    /// <summary>
    /// Three parallel lists that AddTriangle appends to. Positions and normals grow together three
    /// at a time, and indices are sequential.
    /// </summary>
    private struct MeshBuilder
    {
        public System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> Positions;

        public System.Collections.Generic.List<Microsoft.Xna.Framework.Vector3> Normals;

        public System.Collections.Generic.List<short> TriangleIndices;
    }

    /// <summary>
    /// One queued ground marker, consumed and discarded by BuildGroundRings in the frame it was
    /// queued.
    /// </summary>
    private struct GroundRing
    {
        public Microsoft.Xna.Framework.Vector2 Center;

        public float Radius;

        /// <summary>
        /// Read only for rings, where it is passed to AddRing for the outline.
        /// </summary>
        public float Width;

        public Microsoft.Xna.Framework.Color Tint;

        /// <summary>
        /// 0 selects the ring branch; any other value goes to the shadow branch.
        /// </summary>
        public byte Kind;

        /// <summary>
        /// For rings, the fill brightness, with values up to 0.001 meaning no fill. For shadows,
        /// the centre opacity as a fraction of 255.
        /// </summary>
        public float Intensity;
    }
}
