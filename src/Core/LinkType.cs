namespace Core
{
	/// <summary>
	/// The bonus a link between two buildings carries; None is no link. A to b are the short
	/// names of the same four values, in declaration order.
	/// </summary>
	public enum LinkType
	{
		None,
		Regen,
		Health,
		Speed,
		A = None,
		a = Regen,
		B = Health,
		b = Speed
	}
}
