/*
 * Six hero classes, numbered 0 to 5 from Tank to Assassin.
 */
namespace EvvaBex
{
	// ── Enums ──────────────────────────────────────────────────────────────────

	public enum HeroClass
	{
		Tank,
		Holy,
		Archer,
		Shadow,
		Warrior,
		Assassin
	}
}
