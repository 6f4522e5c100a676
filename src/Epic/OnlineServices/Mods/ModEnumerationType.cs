/*
 * Holds the enumeration kind as a 32-bit int: Installed is 0 and Available is 1.
 */
namespace Epic.OnlineServices.Mods
{
	public enum ModEnumerationType : int
	{
		Installed = 0,
		Available
	}
}
