using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for <see cref="ConnectInterface.TransferDeviceIdAccount" />.
	/// </summary>
	public struct TransferDeviceIdAccountOptions
	{
		/// <summary>
		/// The Product User ID of the local user.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// The new Product User ID.
		/// </summary>
		public ProductUserId NewUserId { get; set; }

		/// <summary>
		/// The target Product User ID of the transfer.
		/// </summary>
		public ProductUserId TargetUserId { get; set; }
	}

	/// <summary>
	/// Three consecutive handle fields after the version; order must match the native struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct TransferDeviceIdAccountOptionsInternal : ISettable<TransferDeviceIdAccountOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private IntPtr m_NewUserId;
		private IntPtr m_TargetUserId;
		public void Set(ref TransferDeviceIdAccountOptions other)
		{
			// Clears previous allocations before overwriting the pointers.
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.NewUserId, ref m_NewUserId);
			Helper.Set(other.TargetUserId, ref m_TargetUserId);
		}

		/// <summary>
		/// Each of the three IDs is released independently, so a partly set struct still frees
		/// cleanly.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_NewUserId);
			Helper.Dispose(ref m_TargetUserId);
		}
	}
}
