/*
 * Native log message: Get converts the category and message pointers to Utf8String and copies the
 * level as is; there is no Set, so messages flow only from native to managed.
 */
using System;

namespace Epic.OnlineServices.Logging
{
	internal struct LogMessageInternal : IGettable<LogMessage>
	{
		private IntPtr m_Category;
		private IntPtr m_Message;
		private LogLevel m_Level;

		public void Get(out LogMessage other)
		{
			other = default(LogMessage);
			Utf8String categoryExternal;
			Helper.Get(m_Category, out categoryExternal);
			other.Category = categoryExternal;
			Utf8String messageExternal;
			Helper.Get(m_Message, out messageExternal);
			other.Message = messageExternal;
			other.Level = m_Level;
		}
	}
}
