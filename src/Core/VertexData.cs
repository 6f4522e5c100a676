using Microsoft.Xna.Framework;

namespace Core
{
	/// <summary>
	/// Stride, Width and Height are kept separately from Colors, so Colors.Length is not the only
	/// size to check when indexing.
	/// </summary>
	internal struct VertexData
	{
		public Color[] Colors;

		public int Stride;

		public int Width;

		public int Height;

		public int OffsetX;

		public int OffsetY;

		public int Frame;
	}
}
