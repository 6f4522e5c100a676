namespace Core
{
	public enum Priority
	{
		/// <summary>
		/// Lowest is 0 and Highest is 6, so ordered comparisons follow the rank.
		/// </summary>
		Lowest,
		Lower,
		Low,
		Normal,
		High,
		Higher,
		Highest,
		/// <summary>
		/// The stat names, one for each rank in order, and their short names used by the loadout
		/// rows. Mastery and Power are the same stat, capped at 40 points.
		/// </summary>
		Vigor = Lowest,
		Strength = Lower,
		Dexterity = Low,
		Spirit = Normal,
		Toughness = High,
		Wisdom = Higher,
		Mastery = Highest,
		Power = Mastery,
		A = Vigor,
		a = Strength,
		B = Dexterity,
		b = Spirit,
		C = Toughness,
		c = Wisdom,
		D = Mastery
	}
}
