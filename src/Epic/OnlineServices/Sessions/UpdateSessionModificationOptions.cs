/*
 * Copies a session name into an internal struct with API version 1. Set stores the name as a
 * pointer and Dispose releases it.
 */
using System;

namespace Epic.OnlineServices.Sessions
{
	public struct UpdateSessionModificationOptions
	{
		#region Properties

		/// <summary>
		/// Name of the session
		/// </summary>
		public Utf8String SessionName { get; set; }
		#endregion
	}

	internal struct UpdateSessionModificationOptionsInternal : ISettable<UpdateSessionModificationOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_SessionName;
		#endregion

		#region Methods

		public void Set(ref UpdateSessionModificationOptions other)
		{
			// Releases the earlier pointer before it is replaced.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.SessionName, ref m_SessionName);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_SessionName);
		}
		#endregion
	}
}
