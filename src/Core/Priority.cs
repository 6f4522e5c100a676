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
		Highest
	}
}
