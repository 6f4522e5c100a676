/*
 * Holds the pre-logout decision as a 32-bit int: Continue is 0 and Cancel is 1.
 */
namespace Epic.OnlineServices.IntegratedPlatform
{
	public enum IntegratedPlatformPreLogoutAction : int
	{
		Continue = 0,
		Cancel
	}
}
