/*
 * Packs the local user for a sanction count query into an internal struct whose version comes from
 * SanctionsInterface.GetPlayerSanctionCountApiLatest. Set fills it and Dispose releases the
 * pointer.
 */
using System;

namespace Epic.OnlineServices.Sanctions
{
	public struct GetPlayerSanctionCountOptions
	{
		#region Properties

		/// <summary>
		/// The Product User ID of the local user
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
		#endregion
	}

	internal struct GetPlayerSanctionCountOptionsInternal : ISettable<GetPlayerSanctionCountOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;
		#endregion

		#region Methods

		public void Set(ref GetPlayerSanctionCountOptions other)
		{
			// Releases any pointer from an earlier Set before overwriting it.
			Dispose();

			m_ApiVersion = SanctionsInterface.GetPlayerSanctionCountApiLatest;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
		#endregion
	}
}
