/*
 * Holds the background mode as a 32-bit int: Leave is 0 and KeepAlive is 1.
 */
namespace Epic.OnlineServices.Platform
{
	public enum RTCBackgroundMode : int
	{
		Leave = 0,
		KeepAlive
	}
}
