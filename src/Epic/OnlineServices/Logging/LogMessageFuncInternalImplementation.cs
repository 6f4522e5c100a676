/*
 * Bridges native log output to the managed callback: InternalCallback hands out one cached
 * delegate, and HandleLogMessage looks up the registered LogMessageFunc by a fixed key and calls
 * it with the converted message.
 */
using App.Strings;

namespace Epic.OnlineServices.Logging
{
	internal static class LogMessageFuncInternalImplementation
	{
		private static LogMessageFuncInternal s_Delegate;
		public static LogMessageFuncInternal InternalCallback
		{
			get
			{
				if (s_Delegate == null)
				{
					// Holding the delegate in a static field keeps it reachable for as long as
					// native code may call it.
					s_Delegate = new LogMessageFuncInternal(HandleLogMessage);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(LogMessageFuncInternal))]
		public static void HandleLogMessage(ref LogMessageInternal messageInternal)
		{
			LogMessageFunc callback;
			// If no callback is registered under that key, the message is dropped.
			if (Helper.TryGetStaticCallback(StringTable.LogMessageCallbackKey(), out callback))
			{
				LogMessage messageExternal;
				Helper.Get(ref messageInternal, out messageExternal);
				callback(ref messageExternal);
			}
		}
	}
}
