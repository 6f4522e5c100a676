namespace Effects2
{
	/// <summary>
	/// What the player has seen of one map cell. Unexplored is 0, so a new grid starts unseen;
	/// Explored cells were seen before and Visible cells are lit now.
	/// </summary>
	public enum TileKind : byte
	{
		Unexplored,
		Explored,
		Visible,
		/// <summary>
		/// Short names of the unseen and lit states, used where a layout fills the whole grid.
		/// </summary>
		A = Unexplored,
		B = Visible,
		/// <summary>
		/// An unseen cell still shows bare floor and nothing on it.
		/// </summary>
		Floor = Unexplored,
		Empty = Unexplored,
		/// <summary>
		/// Only a lit cell is open to building, pathing and placing.
		/// </summary>
		Open = Visible,
		Path = Visible,
		Placeable = Visible
	}
}
