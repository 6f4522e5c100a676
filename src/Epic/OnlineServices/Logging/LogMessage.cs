namespace Epic.OnlineServices.Logging
{
	/// <summary>
	/// This is the structure containing all the information for each log message
	/// </summary>
	public struct LogMessage
	{
		/// <summary>
		/// The category corresponding to these log messages
		/// </summary>
		private Utf8String m_Category;
		/// <summary>
		/// The data for this log message
		/// </summary>
		private Utf8String m_Message;
		/// <summary>
		/// The log level of this error
		/// </summary>
		private LogLevel m_Level;

		/// <summary>
		/// Category, message and level are copied from native memory when the callback fires.
		/// </summary>
		public Utf8String Category
		{
			get
			{
				return m_Category;
			}

			set
			{
				m_Category = value;
			}
		}

		public Utf8String Message
		{
			get
			{
				return m_Message;
			}

			set
			{
				m_Message = value;
			}
		}

		public LogLevel Level
		{
			get
			{
				return m_Level;
			}

			set
			{
				m_Level = value;
			}
		}
	}
}
