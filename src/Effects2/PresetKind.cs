namespace Effects2
{
	/// <summary>
	/// The seven preset groups, numbered 0 to 6 in the order of Presets.PrimaryLabels, so a kind
	/// indexes the label, level and count arrays directly.
	/// </summary>
	public enum PresetKind
	{
		Basic,
		Standard,
		Strong,
		Quick,
		Special,
		Elite,
		Boss
	}
}
