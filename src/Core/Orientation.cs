namespace Core
{
	internal enum Orientation
	{
		/// <summary>
		/// The order runs clockwise from North at 0.
		/// </summary>
		North,
		East,
		South,
		West,
		/// <summary>
		/// What a grant carries: a trait count, a tag, a named stat amount or a flag. A to b are the
		/// short names of the same four.
		/// </summary>
		Trait = North,
		Tag = East,
		Stat = South,
		Flag = West,
		A = Trait,
		a = Tag,
		B = Stat,
		b = Flag
	}
}
