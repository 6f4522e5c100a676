/*
 * Selects a result list as a 32-bit int: Success 0, Failure 1, Pending 2.
 */
namespace Epic.OnlineServices.Ecom
{
	public enum RedeemEntitlementsResultListType : int
	{
		Success = 0,
		Failure,
		Pending
	}
}
