/*
 * Holds the account id kind as a 32-bit int: Epic is 0 and External is 1.
 */
namespace Epic.OnlineServices.Metrics
{
	public enum MetricsAccountIdType : int
	{
		Epic = 0,
		External
	}
}
