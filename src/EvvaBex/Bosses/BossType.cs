/*
 * Boss kinds; None is 0, so it is the enum's default value.
 */
namespace EvvaBex.Bosses
{
	public enum BossType
	{
		None,
		Golem,
		Crystal,
		Stone,
		Tree,
		Ancient
	}
}
