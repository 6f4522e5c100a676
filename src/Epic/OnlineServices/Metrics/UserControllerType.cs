/*
 * Holds the controller kind as a 32-bit int numbered 0 through 3: Unknown, Keyboard, Gamepad,
 * Other.
 */
namespace Epic.OnlineServices.Metrics
{
	public enum UserControllerType : int
	{
		Unknown = 0,
		Keyboard,
		Gamepad,
		Other
	}
}
