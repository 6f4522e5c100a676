/*
 * Holds log levels as a 32-bit int, rising in steps of 100 from Off at 0 to VeryVerbose at 600.
 */
namespace Epic.OnlineServices.Logging
{
	public enum LogLevel : int
	{
		Off = 0,
		Fatal = 100,
		Error = 200,
		Warning = 300,
		Info = 400,
		Verbose = 500,
		VeryVerbose = 600
	}
}
