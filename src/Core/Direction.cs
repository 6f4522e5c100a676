namespace Core
{
	/// <summary>
	/// There are 29 values, Heading0 to Heading28, numbered 0 to 28.
	/// </summary>
	public enum Direction
	{
		Heading0,
		Heading1,
		Heading2,
		Heading3,
		Heading4,
		Heading5,
		Heading6,
		Heading7,
		Heading8,
		Heading9,
		Heading10,
		Heading11,
		Heading12,
		Heading13,
		Heading14,
		Heading15,
		Heading16,
		Heading17,
		Heading18,
		Heading19,
		Heading20,
		Heading21,
		Heading22,
		Heading23,
		Heading24,
		Heading25,
		Heading26,
		Heading27,
		Heading28
	}
}
