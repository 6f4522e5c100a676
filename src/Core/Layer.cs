namespace Core
{
	internal enum Layer
	{
		/// <summary>
		/// Declaration order gives the numeric order from Background at 0 to Debug at 12.
		/// </summary>
		Background,
		Ground,
		Decals,
		Shadows,
		Objects,
		Units,
		Projectiles,
		Effects,
		Overlay,
		Lighting,
		Weather,
		Interface,
		Debug
	}
}
