using System;

namespace Epic.OnlineServices.Sanctions
{
	public struct QueryActivePlayerSanctionsOptions
	{
		#region Properties

		/// <summary>
		/// The Product User ID of the local user who queried for their sanctions
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// The Product User ID of the user who is to be queried
		/// </summary>
		public ProductUserId TargetUserId { get; set; }
		#endregion
	}

	/// <summary>
	/// Native layout for a sanction query; uses API version 2, unlike the other sanction options,
	/// which use 1.
	/// </summary>
	internal struct QueryActivePlayerSanctionsOptionsInternal : ISettable<QueryActivePlayerSanctionsOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_TargetUserId;
		#endregion

		#region Methods

		public void Set(ref QueryActivePlayerSanctionsOptions other)
		{
			// Releases both prior ids so a reused struct does not leak.
			Dispose();

			m_ApiVersion = SanctionsInterface.QueryActivePlayerSanctionsApiLatest;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.TargetUserId, ref m_TargetUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_TargetUserId);
		}
		#endregion
	}
}
