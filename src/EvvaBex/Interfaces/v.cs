/*
 * Two rankings, rarity tiers and difficulty levels, each numbered from 0.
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

	public enum DifficultyLevel
	{
		Easy,
		Normal,
		Hard,
		Nightmare,
		Impossible,
		Legendary
	}
}
