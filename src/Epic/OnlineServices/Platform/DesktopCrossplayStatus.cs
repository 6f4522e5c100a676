/*
 * Holds the crossplay status as a 32-bit int; Ok is 0, and the others count up to Unknown at 8.
 */
namespace Epic.OnlineServices.Platform
{
	public enum DesktopCrossplayStatus : int
	{
		Ok = 0,
		NotBootstrapped,
		ServiceUnavailable,
		UnsupportedClient,
		AccountNotLinked,
		ExpiredToken,
		PlatformUnavailable,
		InvalidCredentials,
		Unknown
	}
}
