/*
 * Native-layout form of SendPlayerBehaviorReportOptions. Set stamps
 * ReportsInterface.SendPlayerBehaviorReportApiVersion, casts both user ids to Handle, and stores
 * them and the two strings as pointers. Dispose releases those four pointers.
 */
namespace Epic.OnlineServices.Reports
{
	internal struct SendPlayerBehaviorReportOptionsInternal : ISettable<SendPlayerBehaviorReportOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_ReporterUserId;
		private System.IntPtr m_ReportedUserId;
		private PlayerReportsCategory m_Category;
		private System.IntPtr m_Message;
		private System.IntPtr m_Context;

		public void Set(ref SendPlayerBehaviorReportOptions other)
		{
			// Pointers from a previous Set are released here, before new values overwrite them.
			Dispose();

			m_ApiVersion = ReportsInterface.SendPlayerBehaviorReportApiVersion;
			Helper.Set((Handle)other.ReporterUserId, ref m_ReporterUserId);
			Helper.Set((Handle)other.ReportedUserId, ref m_ReportedUserId);
			// The category is a plain enum, so it is assigned directly and needs no disposal.
			m_Category = other.Category;
			Helper.Set(other.Message, ref m_Message);
			Helper.Set(other.Context, ref m_Context);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_ReporterUserId);
			Helper.Dispose(ref m_ReportedUserId);
			Helper.Dispose(ref m_Message);
			Helper.Dispose(ref m_Context);
		}
	}
}
