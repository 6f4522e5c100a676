using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace App.Rendering
{
	/// <summary>
	/// This is a mutable struct. Changing a copy taken from a collection leaves the stored element
	/// unchanged. Segments is a reference, so copies share one list.
	/// </summary>
	public struct Body
	{
		public Shape Owner;

		public Vector2 Position;

		public float Rotation;

		public Vector2 Velocity;

		public Color Tint;

		public float Scale;

		public Vector2 Start;

		public Vector2 End;

		public float Lifetime;

		public float Age;

		public float Length;

		public bool IsActive;

		public float Thickness;

		public int Count;

		public List<(Vector2 start, Vector2 end, bool isLower)> Segments;

		public Vector2 Target;
	}
}
