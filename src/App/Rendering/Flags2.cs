namespace App.Rendering
{
	/// <summary>
	/// The values are sequential (0 to 25), not powers of two, so they cannot be combined with |.
	/// The byte range holds them.
	/// </summary>
	public enum Flags2 : byte
	{
		Flag0,
		Flag1,
		Flag2,
		Flag3,
		Flag4,
		Flag5,
		Flag6,
		Flag7,
		Flag8,
		Flag9,
		Flag10,
		Flag11,
		Flag12,
		Flag13,
		Flag14,
		Flag15,
		Flag16,
		Flag17,
		Flag18,
		Flag19,
		Flag20,
		Flag21,
		Flag22,
		Flag23,
		Flag24,
		Flag25
	}
}
