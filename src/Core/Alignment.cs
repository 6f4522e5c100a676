namespace Core
{
	/// <summary>
	/// Horizontal values come first (0 to 2) and vertical values follow (3 to 5) in one enum.
	/// The screen modes of GameSession.Mode follow them; a few modes carry a second name.
	/// </summary>
	public enum Alignment
	{
		Left,
		Center,
		Right,
		Top,
		Middle,
		Bottom,
		MainMenu,
		Playing,
		MapList,
		MapEditor,
		GameOver,
		Default = Playing,
		LevelEditor = MapList,
		Main = GameOver,
		Ended = GameOver
	}
}
