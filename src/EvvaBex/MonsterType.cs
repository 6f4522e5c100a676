/*
 * Numbers monster types starting at 1, so 0, which is a default value, matches no name.
 */
namespace EvvaBex
{
	public enum MonsterType
	{
		LavaSlime = 1,
		Ghost,
		HoodedGhost,
		Warlock,
		SoulSlime,
		BombSlime,
		ElectricSlime,
		IceSlime,
		EarthTitan,
		NatureSpirit,
		StoneTitan,
		WorldEnder,
		/// <summary>
		/// Declaration order and numeric order differ here: AncientOne is 16 even though it is
		/// declared before 13 to 15.
		/// </summary>
		AncientOne = 16,
		DemonSlime = 13,
		CrystalSlime = 14,
		FireSlime = 15
	}
}
