/*
 * Holds one drawable effect's data as a struct of public fields: placement and motion, start and
 * end points, timing, look and an optional list of segments. The properties at the end store
 * nothing of their own, and each reads and writes one of the fields.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace App.Rendering
{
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

		/// <summary>
		/// Copying a Body copies only this list reference, so both copies share one list; in a
		/// default Body it is null.
		/// </summary>
		public List<(Vector2 start, Vector2 end, bool isLower)> Segments;

		public Vector2 Target;
		public float Size;
		public float StartHeight;
		public float EndHeight;
		public Vector2 Offset;
		public float Alpha;
		public Vector2 Direction;
		public bool Glow;
		public bool Jagged;
		public Vector2 Source { get => Start; set => Start = value; }
		public Vector2 SourceOffset { get => Offset; set => Offset = value; }
		public float SourceHeight { get => StartHeight; set => StartHeight = value; }
		public float TargetHeight { get => EndHeight; set => EndHeight = value; }
		/// <summary>
		/// Several names share one field: Intensity and C both write Alpha, SourceHeight and mvb
		/// both write StartHeight, and TargetHeight and mvc both write EndHeight.
		/// </summary>
		public float Intensity { get => Alpha; set => Alpha = value; }
		public float mva { get => Size; set => Size = value; }
		public float mvb { get => StartHeight; set => StartHeight = value; }
		public float mvc { get => EndHeight; set => EndHeight = value; }
		public bool mvd { get => Jagged; set => Jagged = value; }
		public float C { get => Alpha; set => Alpha = value; }
	}
}
