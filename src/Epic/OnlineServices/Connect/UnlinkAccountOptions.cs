using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for <see cref="ConnectInterface.UnlinkAccount" />.
	/// </summary>
	public struct UnlinkAccountOptions
	{
		/// <summary>
		/// The Product User ID of the local user.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
	}

	/// <summary>
	/// Holds only a version and the local user handle, in native order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct UnlinkAccountOptionsInternal : ISettable<UnlinkAccountOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		public void Set(ref UnlinkAccountOptions other)
		{
			// Prevents a leak when the struct is set more than once.
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
