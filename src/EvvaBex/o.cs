/*
 * Defines roguelike biomes and explicitly numbered monster kinds.
 */
namespace EvvaBex
{
	public enum RoguelikeBiome
	{
		Lava = 0,
		Ice,
		Desert,
		Water
	}

	public enum MonsterType
	{
		/// <summary>
		/// Starts at 1, so a default MonsterType (0) names no member.
		/// </summary>
		LavaSlime = 1,
		Ghost = 2,
		HoodedGhost = 3,
		Warlock = 4,
		SoulSlime = 5,
		BombSlime = 6,
		ElectricSlime = 7,
		IceSlime = 8,
		EarthTitan = 9,
		NatureSpirit = 10,
		StoneTitan = 11,
		WorldEnder = 12,
		DemonSlime = 13,
		CrystalSlime = 14,
		FireSlime = 15,
		AncientOne = 16
	}
}
