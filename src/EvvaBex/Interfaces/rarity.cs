/*
 * Orders six rarity levels from COMMON at 0 to CURSED at 5; a default value is COMMON.
 */
namespace EvvaBex.Interfaces
{
	public enum rarity
	{
		COMMON,
		RARE,
		MYTHIC,
		LEGENDARY,
		GODLY,
		CURSED
	}
}
