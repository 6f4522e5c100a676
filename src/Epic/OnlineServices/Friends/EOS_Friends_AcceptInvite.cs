using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.Friends
{
	/// <summary>
	/// Data for accepting a friend invite.
	/// </summary>
	public struct AcceptInviteOptions
	{
		/// <summary>
		/// The Epic Online Services Account ID of the local player.
		/// </summary>
		private EpicAccountId m_LocalAccountId;
		public EpicAccountId LocalAccountId
		{
			readonly get { return m_LocalAccountId; }
			set { m_LocalAccountId = value; }
		}

		/// <summary>
		/// The Epic Online Services Account ID of the user who requested to be their friend.
		/// </summary>
		private EpicAccountId m_TargetAccountId;
		public EpicAccountId TargetAccountId
		{
			readonly get { return m_TargetAccountId; }
			set { m_TargetAccountId = value; }
		}
	}

	/// <summary>
	/// Field order must match the native struct; the account IDs go across as handle pointers.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 8)]
	internal struct AcceptInviteOptionsInternal : ISettable<AcceptInviteOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalAccountId;
		private IntPtr m_TargetAccountId;

		public void Set(ref AcceptInviteOptions other)
		{
			// Clears memory from an earlier Set before the struct is refilled.
			Dispose();

			// Version is fixed at 1 instead of taken from a named constant.
			m_ApiVersion = 1;
			Helper.Set(other.LocalAccountId, ref m_LocalAccountId);
			Helper.Set(other.TargetAccountId, ref m_TargetAccountId);
		}

		/// <summary>
		/// Releases whatever Helper.Set allocated for both IDs.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalAccountId);
			Helper.Dispose(ref m_TargetAccountId);
		}
	}
}
