/*
 * Holds the aggregation mode as a 32-bit int: Min 0, Max 1, Sum 2, Latest 3.
 */
namespace Epic.OnlineServices.Leaderboards
{
	public enum LeaderboardAggregation : int
	{
		Min = 0,
		Max,
		Sum,
		Latest
	}
}
