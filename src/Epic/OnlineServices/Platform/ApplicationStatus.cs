/*
 * Holds the application state as a 32-bit int: Stopped 0, Foreground 1, Background 2, Exiting 3.
 */
namespace Epic.OnlineServices.Platform
{
	public enum ApplicationStatus : int
	{
		Stopped = 0,
		Foreground,
		Background,
		Exiting
	}
}
