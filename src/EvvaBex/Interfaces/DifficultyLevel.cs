/*
 * Orders six difficulty levels from Easy at 0 to Legendary at 5; a default value is Easy.
 */
namespace EvvaBex.Interfaces
{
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
