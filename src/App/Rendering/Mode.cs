/*
 * Numbers modes from None at 0, which is also a default Mode, through Soul at 28, with no two
 * names sharing a value.
 */
namespace App.Rendering
{
	public enum Mode
	{
		None,
		Single,
		Burst,
		Spread,
		Chain,
		Beam,
		Orbit,
		Nova,
		Rain,
		Wave,
		Summon,
		HeavyShot,
		Rapid,
		Pierce,
		Range,
		Haste,
		Cooldown,
		Lifetime,
		PiercingShot,
		PrisonKey,
		Potion,
		Cookie,
		Journal,
		DragonKey,
		DeathNote,
		Mercury,
		Metronome,
		Key,
		Soul
	}
}
