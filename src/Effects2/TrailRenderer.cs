/*
 * Keeps fading ribbon trails per owner object on a shared clock and draws them as soft-edged
 * strips. AddPoint can convert a position to isometric screen space and raise it by a height
 * offset. Points closer than 14 units to the previous point replace it; otherwise they are
 * appended, up to 24 per trail and 320 trails. Update advances the clock, drops points older than
 * each trail's lifetime and removes trails that have stayed empty for 0.25 s after their last add.
 * DrawTrails builds every trail with two or more points into shared, growable vertex and index
 * arrays and submits them in one additive draw.
 */
using System;
using System.Collections.Generic;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2;

/// <summary>
/// Fading ribbon trails keyed by an owner object. Points are added in world space, expire
/// after the trail's lifetime and are drawn additively through the camera transform.
/// </summary>
internal static class TrailRenderer
{
	private class Trail
	{
		/// <summary>
		/// Points are kept oldest first; the capacity matches the 24-point cap.
		/// </summary>
		public readonly List<TrailPoint> Points = new(24);

		public Color color;

		public float thickness;

		public float lifetime;

		/// <summary>
		/// Rewritten on every AddPoint, so it holds the time of the most recent add rather than
		/// when the trail began.
		/// </summary>
		public float createdAt;
	}

	private struct TrailPoint
	{
		public Vector2 Position;

		public float Timestamp;
	}

	private const int MaxTrails = 320;

	private const int MaxPoints = 24;

	private const float MinPointSpacing = 14f;

	private const float RemoveDelay = 0.25f;

	/// <summary>
	/// Keyed by the owner object itself, so each distinct owner gets its own trail.
	/// </summary>
	private static readonly Dictionary<object, Trail> trails = new Dictionary<object, Trail>();

	/// <summary>
	/// Scratch list for the keys to remove, because the dictionary cannot be changed while it is
	/// being enumerated.
	/// </summary>
	private static readonly List<object> expired = new List<object>();

	/// <summary>
	/// Seconds accumulated by Update; point timestamps and trail ages are measured against it.
	/// </summary>
	private static float time;

	/// <summary>
	/// Starting capacities only; EnsureCapacity enlarges these arrays during drawing, and the
	/// larger arrays are reused on later frames.
	/// </summary>
	private static VertexPositionColor[] vertices = new VertexPositionColor[3072];

	private static int[] indices = new int[12288];

	private static BasicEffect effect;

	public static void Update(float deltaTime)
	{
		time += deltaTime;
		expired.Clear();
		foreach (KeyValuePair<object, Trail> item in trails)
		{
			Trail trail = item.Value;
			// Because points are oldest first, trimming from the front until one is young enough
			// removes every expired point.
			while (trail.Points.Count > 0 && time - trail.Points[0].Timestamp > trail.lifetime)
			{
				trail.Points.RemoveAt(0);
			}
			if (trail.Points.Count == 0 && time - trail.createdAt > 0.25f)
			{
				expired.Add(item.Key);
			}
		}
		for (int i = 0; i < expired.Count; i++)
		{
			trails.Remove(expired[i]);
		}
	}

	public static void Clear()
	{
		trails.Clear();
	}

	public static void AddPoint(object owner, Vector2 position, float thickness, Color color, float lifetime = 0.28f, float heightOffset = 0f)
	{
		Vector2 screen = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(position.X, position.Y) : position);
		screen.Y -= heightOffset;
		AddPoint(owner, screen, thickness, color, lifetime);
	}

	public static void AddPoint(object owner, Vector2 position, float thickness, Color color, float lifetime = 0.28f)
	{
		if (!trails.TryGetValue(owner, out var trail))
		{
			// The cap only refuses new owners; existing trails still accept points.
			if (trails.Count >= 320)
			{
				return;
			}
			trail = new Trail();
			trails[owner] = trail;
		}
		// Colour, width and lifetime are overwritten on each call, so the latest call styles the
		// whole trail.
		trail.color = color;
		trail.thickness = thickness;
		trail.lifetime = Math.Max(0.05f, lifetime);
		trail.createdAt = time;
		// 196 is 14 squared: a point 10 units from the last one replaces it, so the trail tip
		// follows the owner, while a point 15 units away is appended.
		if (trail.Points.Count > 0 && Vector2.DistanceSquared(trail.Points[trail.Points.Count - 1].Position, position) < 196f)
		{
			List<TrailPoint> points = trail.Points;
			int index = trail.Points.Count - 1;
			TrailPoint item = new TrailPoint
			{
				Position = position,
				Timestamp = time
			};
			points[index] = item;
			return;
		}
		// At 24 points the oldest one is dropped before appending.
		if (trail.Points.Count >= 24)
		{
			trail.Points.RemoveAt(0);
		}
		List<TrailPoint> points2 = trail.Points;
		TrailPoint item2 = new TrailPoint
		{
			Position = position,
			Timestamp = time
		};
		points2.Add(item2);
	}

	public static void DrawTrails(GraphicsDevice device, GameCamera camera, int width, int height)
	{
		if (trails.Count == 0 || camera == null)
		{
			return;
		}
		int vertexCount = 0;
		int indexCount = 0;
		foreach (Trail trail in trails.Values)
		{
			int count = trail.Points.Count;
			if (count < 2)
			{
				continue;
			}
			// Each point adds three vertices (edge, centre, edge), and each segment between points
			// adds twelve indices, which form four triangles.
			EnsureCapacity(ref vertices, vertexCount + count * 3);
			EnsureCapacity(ref indices, indexCount + (count - 1) * 12);
			int firstVertex = vertexCount;
			for (int i = 0; i < count; i++)
			{
				TrailPoint point = trail.Points[i];
				Vector2 previous = trail.Points[Math.Max(0, i - 1)].Position;
				// Direction runs from the previous point to the next one, and the end points use
				// their single neighbour. If the two positions coincide, UnitX is used.
				Vector2 direction = trail.Points[Math.Min(count - 1, i + 1)].Position - previous;
				float length = direction.Length();
				direction = ((length > 0.001f) ? (direction / length) : Vector2.UnitX);
				Vector2 normal = new Vector2(0f - direction.Y, direction.X);
				// For example, at half the lifetime fade is 0.25 (centre alpha 63) and the half
				// width is 65% of half the thickness; at the end it shrinks to 30%.
				float age = MathHelper.Clamp((time - point.Timestamp) / trail.lifetime, 0f, 1f);
				float fade = (1f - age) * (1f - age);
				float halfWidth = trail.thickness * 0.5f * (0.3f + 0.7f * (1f - age));
				Color centerColor = trail.color;
				centerColor.A = (byte)(fade * 255f);
				Color edgeColor = trail.color;
				edgeColor.A = 0;
				// Edge vertices have zero alpha, so under additive blending, which scales by
				// source alpha, the strip fades softly to nothing at its sides.
				vertices[vertexCount++] = new VertexPositionColor(new Vector3(point.Position + normal * halfWidth, 0f), edgeColor);
				vertices[vertexCount++] = new VertexPositionColor(new Vector3(point.Position, 0f), centerColor);
				vertices[vertexCount++] = new VertexPositionColor(new Vector3(point.Position - normal * halfWidth, 0f), edgeColor);
			}
			for (int j = 0; j < count - 1; j++)
			{
				int current = firstVertex + j * 3;
				int next = current + 3;
				// Two triangles join the left edge to the centre line between this point and the
				// next; the last six indices do the same on the right side.
				indices[indexCount++] = current;
				indices[indexCount++] = current + 1;
				indices[indexCount++] = next;
				indices[indexCount++] = current + 1;
				indices[indexCount++] = next + 1;
				indices[indexCount++] = next;
				indices[indexCount++] = current + 1;
				indices[indexCount++] = current + 2;
				indices[indexCount++] = next + 1;
				indices[indexCount++] = current + 2;
				indices[indexCount++] = next + 2;
				indices[indexCount++] = next + 1;
			}
		}
		// Reached when no trail has two points yet.
		if (indexCount == 0)
		{
			return;
		}
		if (effect == null)
		{
			effect = new BasicEffect(device)
			{
				VertexColorEnabled = true,
				TextureEnabled = false,
				LightingEnabled = false,
				World = Matrix.Identity
			};
		}
		effect.View = camera.Transform;
		// Pixel-space projection with y pointing down; combined with the camera view, trail
		// positions line up with the rest of the world drawing.
		effect.Projection = Matrix.CreateOrthographicOffCenter(0f, width, height, 0f, 0f, 1f);
		// These device states remain set after the call returns.
		device.BlendState = BlendState.Additive;
		device.DepthStencilState = DepthStencilState.None;
		device.RasterizerState = RasterizerState.CullNone;
		((Effect)effect).CurrentTechnique.Passes[0].Apply();
		// Every trail goes out in one call; the triangle count is the index count divided by
		// three.
		device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertexCount, indices, 0, indexCount / 3);
	}

	private static void EnsureCapacity<T>(ref T[] array, int required)
	{
		if (array.Length >= required)
		{
			return;
		}
		int size = array.Length;
		// Capacity doubles until it fits; for example, 3072 grows to 6144 when 3500 are needed.
		while (size < required)
		{
			size *= 2;
		}
		Array.Resize(ref array, size);
	}
}
