/*
 * Appends a two-layer blob mesh to vertex and index lists that the caller owns. AddBlob derives a
 * whitened core colour and a darkened rim colour. It then calls AddLayer twice: once for a wide,
 * dim shell and once for a smaller, brighter core raised slightly. Each layer lays out 7 rings of
 * 7 vertices plus one tip vertex, joins neighbouring rings into quads and fans the top ring to the
 * tip.
 */
namespace App.Rendering;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>Builds an animated, flickering blob mesh from stacked vertex rings.</summary>
public static class BlobMeshBuilder
{
    private const int RingCount = 7;
    private const int SegmentsPerRing = 7;
    public const int MaxVertexBudget = 100;

    /// <summary>
    /// Each call adds 100 vertices, 50 per layer. The core runs 1.3 times faster with a shifted
    /// seed, so the two layers move out of step.
    /// </summary>
    public static void AddBlob(List<VertexPositionColor> vertices, List<short> indices, Vector3 origin, float height, float radius, Vector3 color, float time, float seed)
    {
        Vector3 coreColor = Vector3.Lerp(color, Vector3.One, 0.75f);
        Vector3 rimColor = Vector3.Lerp(color, new Vector3(0.25f, 0.02f, 0.02f), 0.6f);
        AddLayer(vertices, indices, origin, height, radius, color, rimColor, time, seed, 1f, 0.55f);
        AddLayer(vertices, indices, origin + Vector3.Up * (height * 0.04f), height * 0.62f, radius * 0.55f, coreColor, color, time * 1.3f, seed + 1.7f, 1f, 0.9f);
    }

    /// <summary>
    /// Indices are absolute positions counted from firstVertex and stored as short, so they hold
    /// only while the list has at most 32768 vertices.
    /// </summary>
    private static void AddLayer(List<VertexPositionColor> vertices, List<short> indices, Vector3 origin, float height, float radius, Vector3 baseColor, Vector3 tipColor, float time, float seed, float brightness, float alpha)
    {
        int firstVertex = vertices.Count;
        // Flicker stays between 0.82 and 1.18 and stretches every ring height and the tip height
        // together.
        float flicker = 1f + 0.12f * MathF.Sin(time * 9.1f + seed) + 0.06f * MathF.Sin(time * 14.7f + seed * 2.3f);
        for (int ring = 0; ring < 7; ring++)
        {
            float t = (float)ring / 6f;
            float ringY = height * flicker * t * 0.92f;
            // The profile is widest where 0.08 + 0.95t reaches 0.5, at about t = 0.44.
            float profile = MathF.Pow(MathF.Sin(MathF.PI * MathF.Min(1f, 0.08f + t * 0.95f)), 0.65f);
            float ringRadius = radius * profile * (1f - 0.25f * t);
            // Sway scales with t squared, so the base ring stays at the origin while the upper
            // rings swing.
            float swayX = MathF.Sin(time * 5.3f + seed + t * 2.2f) * radius * 0.45f * t * t;
            float swayZ = MathF.Cos(time * 4.1f + seed * 1.3f + t * 1.9f) * radius * 0.4f * t * t;
            Vector3 ringColor = Vector3.Lerp(baseColor, tipColor, t * t);
            // Fade is zero at the top ring, so colour dims toward black, while a Color built from
            // a Vector3 keeps full alpha.
            float fade = brightness * System.MathF.Pow(1f - t, 0.9f) * alpha;
            Color vertexColor = new(ringColor * fade);
            for (int segment = 0; segment < 7; segment++)
            {
                float angle = (float)segment / 7f * MathF.PI * 2f;
                float wobble = 1f + 0.2f * MathF.Sin(time * 11f + segment * 2.1f + seed + ring * 1.3f);
                float segmentRadius = ringRadius * wobble;
                vertices.Add(new VertexPositionColor(new Vector3(origin.X + swayX + MathF.Cos(angle) * segmentRadius, origin.Y + ringY, origin.Z + swayZ + MathF.Sin(angle) * segmentRadius), vertexColor));
            }
        }
        float tipY = height * flicker;
        float tipX = MathF.Sin(time * 5.3f + seed + 2.2f) * radius * 0.5f;
        float tipZ = MathF.Cos(time * 4.1f + seed * 1.3f + 1.9f) * radius * 0.45f;
        vertices.Add(new VertexPositionColor(new Vector3(origin.X + tipX, origin.Y + tipY, origin.Z + tipZ), new Color(tipColor * 0.15f * alpha)));
        int tipIndex = vertices.Count - 1;
        for (int ring = 0; ring < 6; ring++)
        {
            for (int segment = 0; segment < 7; segment++)
            {
                int nextSegment = (segment + 1) % 7;
                // Vertex (ring, segment) sits at firstVertex + ring * 7 + segment, and the modulo
                // closes each band.
                int lowerLeft = firstVertex + ring * 7 + segment;
                int lowerRight = firstVertex + ring * 7 + nextSegment;
                int upperLeft = firstVertex + (ring + 1) * 7 + segment;
                int upperRight = firstVertex + (ring + 1) * 7 + nextSegment;
                indices.Add((short)lowerLeft);
                indices.Add((short)upperLeft);
                indices.Add((short)lowerRight);
                indices.Add((short)lowerRight);
                indices.Add((short)upperLeft);
                indices.Add((short)upperRight);
            }
        }
        // 42 is 6 rings times 7 segments, which makes it the first vertex of the top ring.
        int topRing = firstVertex + 42;
        for (int segment = 0; segment < 7; segment++)
        {
            indices.Add((short)(topRing + segment));
            indices.Add((short)tipIndex);
            indices.Add((short)(topRing + (segment + 1) % 7));
        }
    }
}
