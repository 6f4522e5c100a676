/*
 * Holds the permission state as a 32-bit int: Pending 0, Granted 1, Denied 2.
 */
namespace Epic.OnlineServices.KWS
{
	public enum KWSPermissionStatus : int
	{
		Pending = 0,
		Granted,
		Denied
	}
}
