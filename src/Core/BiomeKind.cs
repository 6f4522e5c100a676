namespace Core
{
	/// <summary>
	/// A roguelike biome. Toxic to Void are numbered 0 to 9 in the order of BiomeData.Biomes, so a
	/// kind casts straight to its table index; None is -1, outside the table, so it has no biome.
	/// </summary>
	public enum BiomeKind
	{
		None = -1,
		Toxic,
		Inferno,
		Bloom,
		Frost,
		Cursed,
		Tidal,
		Volcanic,
		Radiant,
		Dune,
		Void,
		/// <summary>
		/// The plain map with no biome rules, which a reset returns to.
		/// </summary>
		Standard = None,
		Default = None
	}
}
