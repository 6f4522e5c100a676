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
		Debug,
		/// <summary>
		/// Short names of the same layers, in order.
		/// </summary>
		A = Background,
		a = Ground,
		B = Decals,
		b = Shadows,
		C = Objects,
		c = Units,
		D = Projectiles,
		d = Effects,
		E = Overlay,
		e = Lighting,
		F = Weather,
		f = Interface,
		G = Debug
	}
}
