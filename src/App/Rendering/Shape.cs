namespace App.Rendering
{
	/// <summary>
	/// The underlying type is byte. Circle is 0 and is the default shape.
	/// </summary>
	public enum Shape : byte
	{
		Circle,
		Square,
		Triangle,
		Diamond,
		Star,
		Ring,
		Line,
		Arc,
		Cross,
		Hexagon,
		Spiral,
		Bolt,
		Cone,
		Wave,
		Beam,
		Shard,
		Orb,
		Blob
	}
}
