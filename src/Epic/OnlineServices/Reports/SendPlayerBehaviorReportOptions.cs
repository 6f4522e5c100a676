/*
 * Managed input for a player behavior report: the reporting and reported users, a
 * PlayerReportsCategory, and two strings, Message and Context.
 * SendPlayerBehaviorReportOptionsInternal.Set converts the ids and strings into native pointers
 * and copies the category as is.
 */
namespace Epic.OnlineServices.Reports
{
	public struct SendPlayerBehaviorReportOptions
	{
		private ProductUserId m_ReporterUserId;
		private ProductUserId m_ReportedUserId;
		/// <summary>
		/// An enum value, copied straight into the native struct with no pointer involved.
		/// </summary>
		private PlayerReportsCategory m_Category;
		private Utf8String m_Message;
		private Utf8String m_Context;

		public ProductUserId ReporterUserId
		{
			get
			{
				return m_ReporterUserId;
			}
			set
			{
				m_ReporterUserId = value;
			}
		}

		public ProductUserId ReportedUserId
		{
			get
			{
				return m_ReportedUserId;
			}
			set
			{
				m_ReportedUserId = value;
			}
		}

		public PlayerReportsCategory Category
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

		public Utf8String Context
		{
			get
			{
				return m_Context;
			}
			set
			{
				m_Context = value;
			}
		}
	}
}
