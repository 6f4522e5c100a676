/*
 * Lists five hero classes numbered 0 to 4, so a default HeroClass is Tank.
 */
namespace EvvaBex
{
	public enum HeroClass
	{
		Tank,
		Holy,
		Archer,
		Shadow,
		Warrior
	}
}
