namespace Effects2
{
	/// <summary>
	/// An enemy's element status, which is also the element a wave resists: none, then the nine
	/// elements in ElementType's order (fire, ice, poison, lightning, radiation, energy, ethereal,
	/// spirit, earth). Declared in that order, so A is no element and a to e follow the nine elements.
	/// </summary>
	public enum LoreKey
	{
		A,
		a,
		B,
		b,
		C,
		c,
		D,
		d,
		E,
		e
	}
}
