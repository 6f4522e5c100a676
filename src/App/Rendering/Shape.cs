/*
 * Lists shapes stored in one byte, from Circle at 0 through Flame at 38; Default and the
 * one-letter names reuse existing values.
 */
namespace App.Rendering
{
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
		Blob,
		Tether,
		Chain,
		Rock,
		Fireball,
		Drill,
		Gust,
		Pinwheel,
		Arrow,
		Spark,
		Plasma,
		Blade,
		Soul,
		Crosshair,
		Vortex,
		Sun,
		Stone,
		Segment,
		Petal,
		LightningBeam,
		Frost,
		Flame,
		Default = Circle,
		/// <summary>
		/// These names add no new values; for example, e compares equal to Fireball (21) and i
		/// compares equal to Chain (19).
		/// </summary>
		e = Fireball,
		f = Blade,
		F = Orb,
		G = Tether,
		i = Chain
	}
}
