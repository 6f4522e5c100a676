namespace Core
{
	internal enum Orientation
	{
		/// <summary>
		/// The order runs clockwise from North at 0.
		/// </summary>
		North,
		East,
		South,
		West
	}
}
