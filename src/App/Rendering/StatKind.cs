namespace App.Rendering
{
	/// <summary>
	/// The slot a building's Counts entry stands for; the value is the index into Counts, so the
	/// seven kinds line up with the seven preset slots.
	/// </summary>
	public enum StatKind
	{
		Base,
		Elemental,
		Healing,
		Range,
		Block,
		Critical,
		Defense
	}
}
