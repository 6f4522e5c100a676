/*
 * Holds ownership as a 32-bit int: NotOwned is 0 and Owned is 1.
 */
namespace Epic.OnlineServices.Ecom
{
	public enum OwnershipStatus : int
	{
		NotOwned = 0,
		Owned
	}
}
