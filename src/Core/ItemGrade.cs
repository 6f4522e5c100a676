namespace Core
{
	/// <summary>
	/// The quality an item rolls, stored as one byte: Normal is 0 and Masterwork 4, so any byte
	/// from 0 to 4 is a valid grade.
	/// </summary>
	public enum ItemGrade : byte
	{
		Normal,
		Fine,
		Superior,
		Exquisite,
		Masterwork,
		/// <summary>
		/// On a cursed item the same byte names its curse instead: Epic cuts rewards, Heavy slows
		/// the bearer, HoundQuickness lengthens the attack timer and Fragile raises damage taken.
		/// </summary>
		Epic = Fine,
		Heavy = Superior,
		HoundQuickness = Exquisite,
		Fragile = Masterwork
	}
}
