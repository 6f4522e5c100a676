/*
 * Wraps a SessionModification handle for a session update. Set stores it as a pointer field beside
 * API version 1, and Dispose hands that pointer back to Helper.Dispose.
 */
using System;

namespace Epic.OnlineServices.Sessions
{
	public struct UpdateSessionOptions
	{
		#region Properties

		/// <summary>
		/// Handle to modify previously retrieved from CreateSessionModification.
		/// </summary>
		public SessionModification SessionModification { get; set; }
		#endregion
	}

	internal struct UpdateSessionOptionsInternal : ISettable<UpdateSessionOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_SessionModificationHandle;
		#endregion

		#region Methods

		public void Set(ref UpdateSessionOptions other)
		{
			// Clears any pointer from an earlier Set before storing the new handle.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.SessionModification, ref m_SessionModificationHandle);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_SessionModificationHandle);
		}
		#endregion
	}
}
