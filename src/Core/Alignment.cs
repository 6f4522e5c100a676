namespace Core
{
	/// <summary>
	/// Horizontal values come first (0 to 2) and vertical values follow (3 to 5) in one enum.
	/// </summary>
	public enum Alignment
	{
		Left,
		Center,
		Right,
		Top,
		Middle,
		Bottom
	}
}
