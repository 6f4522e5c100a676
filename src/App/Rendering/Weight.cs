namespace App.Rendering
{
	public enum Weight : byte
	{
		/// <summary>
		/// The underlying type is byte. Linear is 0 and is the default curve.
		/// </summary>
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		Step,
		Smooth,
		a = Linear,
		A = EaseIn,
		b = EaseOut,
		B = EaseInOut,
		c = Step,
		C = Smooth,
		/// <summary>
		/// The hero-class poses share the curve values: Tank is a, Default is A.
		/// </summary>
		Tank = a,
		Default = A,
		Holy = b,
		Archer = B,
		Shadow = c,
		Warrior = C
	}
}
