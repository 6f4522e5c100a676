using App.Strings;

namespace Epic.OnlineServices.Logging
{
	/// <summary>
	/// This interface is used to manipulate the logging output from the SDK.
	/// </summary>
	public sealed class LoggingInterface
	{
		/// <summary>
		/// Registers a callback for all log output from the SDK.
		/// </summary>
		/// <param name="callback">A callback that is fired when a log message is generated.</param>
		public static Result SetLogMessageCallback(LogMessageFunc callback)
		{
			// The managed callback is stored under a key first so the static native handler can
			// look it up when the SDK fires it.
			Helper.AddStaticCallback(StringTable.LogMessageCallbackKey(), callback);
			// Registering the same cached static delegate each time keeps it from being collected
			// while native code holds it.
			return Bindings.EOS_Logging_SetCallback(LogMessageFuncInternalImplementation.InternalCallback);
		}

		/// <summary>
		/// Sets the log level for a given category on the SDK.
		/// </summary>
		/// <param name="logCategory">A logging category to adjust the level for.</param>
		/// <param name="logLevel">The new log level to set.</param>
		public static Result SetLogLevel(LogCategory logCategory, LogLevel logLevel)
		{
			return Bindings.EOS_Logging_SetLogLevel(logCategory, logLevel);
		}
	}

}
