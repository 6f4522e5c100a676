using System;

namespace Epic.OnlineServices.Sanctions
{
	public struct CreatePlayerSanctionAppealOptions
	{
		#region Properties

		/// <summary>
		/// The Product User ID of the local user
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// Reason the user is appealing this sanction
		/// </summary>
		public SanctionAppealReason AppealReason { get; set; }

		/// <summary>
		/// Additional details about why this sanction should be appealed
		/// </summary>
		public Utf8String AppealDetails { get; set; }
		#endregion
	}

	/// <summary>
	/// Native layout for an appeal request; the reason enum is copied by value, while the ids and
	/// strings are marshalled.
	/// </summary>
	internal struct CreatePlayerSanctionAppealOptionsInternal : ISettable<CreatePlayerSanctionAppealOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private SanctionAppealReason m_AppealReason;

		private IntPtr m_AppealDetails;
		#endregion

		#region Methods

		public void Set(ref CreatePlayerSanctionAppealOptions other)
		{
			// Frees both the user id and the details string from any earlier Set before they are
			// replaced.
			Dispose();

			m_ApiVersion = SanctionsInterface.CreatePlayerSanctionAppealApiLatest;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			m_AppealReason = other.AppealReason;
			Helper.Set(other.AppealDetails, ref m_AppealDetails);
		}

		public void Dispose()
		{
			// Both pointer fields must be released here; the enum field owns no memory.
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_AppealDetails);
		}
		#endregion
	}
}
