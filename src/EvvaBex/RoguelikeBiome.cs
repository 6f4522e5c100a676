/*
 * Lists four biomes numbered 0 to 3; a default value is Lava.
 */
namespace EvvaBex
{
	public enum RoguelikeBiome
	{
		Lava,
		Ice,
		Desert,
		Water
	}
}
