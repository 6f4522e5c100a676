using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	/// <summary>
	/// Input parameters for the <see cref="CustomInvitesInterface.AcceptRequestToJoin" /> function.
	/// </summary>
	public struct AcceptRequestToJoinOptions
	{
		/// <summary>
		/// Local product user Id that is accepting the request.
		/// </summary>
		private ProductUserId m_LocalUserId;

		/// <summary>
		/// The remote product user Id that originally requested to join.
		/// </summary>
		private ProductUserId m_TargetUserId;

		/// <summary>
		/// Local product user Id that is accepting the request.
		/// </summary>
		public ProductUserId LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }

		/// <summary>
		/// The remote product user Id that originally requested to join.
		/// </summary>
		public ProductUserId TargetUserId { get => m_TargetUserId; set => m_TargetUserId = value; }
	}

	/// <summary>
	/// The layout must match the native options: version first, then the local user id, then the
	/// target user id.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AcceptRequestToJoinOptionsInternal : ISettable<AcceptRequestToJoinOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_TargetUserId;

		public void Set(ref AcceptRequestToJoinOptions other)
		{
			// Set disposes first, so calling it again on the same struct frees the previously set
			// ids before storing new ones.
			Dispose();

			m_ApiVersion = 1;
			// The managed ids are stored as native pointers. Dispose releases what Set allocated.
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.TargetUserId, ref m_TargetUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_TargetUserId);
		}
	}
}
