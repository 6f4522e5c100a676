using System;

namespace Epic.OnlineServices.Sanctions
{
	public struct CopyPlayerSanctionByIndexOptions
	{
		#region Properties

		/// <summary>
		/// The Product User ID of the local user
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// The index of the sanction in question. This index is indexed starting from 0
		/// </summary>
		public uint PlayerSanctionIndex { get; set; }
		#endregion
	}

	/// <summary>
	/// Native layout for CopyPlayerSanctionByIndex; the index is passed through unchanged as a
	/// zero-based value.
	/// </summary>
	internal struct CopyPlayerSanctionByIndexOptionsInternal : ISettable<CopyPlayerSanctionByIndexOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private uint m_SanctionIndex;
		#endregion

		#region Methods

		public void Set(ref CopyPlayerSanctionByIndexOptions other)
		{
			// Clears earlier native allocations first, so calling Set twice never leaks the user
			// id.
			Dispose();

			m_ApiVersion = SanctionsInterface.CopyPlayerSanctionByIndexApiLatest;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			// No range check happens here; an index at or past the sanction count is left for
			// native code to reject.
			m_SanctionIndex = other.PlayerSanctionIndex;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
		#endregion
	}
}
