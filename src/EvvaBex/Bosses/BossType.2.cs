/*
 * Lists boss kinds with None at 0, so a default BossType is None.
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
