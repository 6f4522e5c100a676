namespace Core
{
	/// <summary>
	/// The weather a biome brings onto the map; None is 0, the default outside a run.
	/// </summary>
	public enum WeatherType
	{
		None,
		Snow,
		Rain,
		Shadow,
		Ash,
		Frost,
		Storm
	}
}
