namespace Core
{
	/// <summary>
	/// There are 44 values, Group0 to Group43, numbered 0 to 43. Group0 is the default.
	/// </summary>
	public enum Category
	{
		Group0,
		Group1,
		Group2,
		Group3,
		Group4,
		Group5,
		Group6,
		Group7,
		Group8,
		Group9,
		Group10,
		Group11,
		Group12,
		Group13,
		Group14,
		Group15,
		Group16,
		Group17,
		Group18,
		Group19,
		Group20,
		Group21,
		Group22,
		Group23,
		Group24,
		Group25,
		Group26,
		Group27,
		Group28,
		Group29,
		Group30,
		Group31,
		Group32,
		Group33,
		Group34,
		Group35,
		Group36,
		Group37,
		Group38,
		Group39,
		Group40,
		Group41,
		Group42,
		Group43
	}
}
