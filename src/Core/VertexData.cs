using Microsoft.Xna.Framework;

namespace Core
{
	/// <summary>
	/// Stride and Height are kept separately from Colors, so Colors.Length is not the only size to
	/// check when indexing. Columns, CellWidth and CellHeight give the frame grid on the sheet,
	/// and FrameCount how many of its cells hold a frame.
	/// </summary>
	internal struct VertexData
	{
		public Color[] Colors;

		public int Stride;

		public int Columns;

		public int Height;

		public int CellWidth;

		public int CellHeight;

		public int FrameCount;
	}
}
