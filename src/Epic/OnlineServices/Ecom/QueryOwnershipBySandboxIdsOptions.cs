using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Input parameters for the <see cref="EcomInterface.QueryOwnershipBySandboxIds" /> function.
	/// </summary>
	public struct QueryOwnershipBySandboxIdsOptions
	{
		private EpicAccountId m_LocalUserId;
		/// <summary>
		/// Every sandbox id is marshalled as a native string. The count is taken from this array
		/// when the options are set.
		/// </summary>
		private Utf8String[] m_SandboxIds;

		/// <summary>
		/// EpicAccountId of user being queried
		/// </summary>
		public EpicAccountId LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }

		/// <summary>
		/// Array of Sandbox Ids to check ownership of
		/// </summary>
		public Utf8String[] SandboxIds { get => m_SandboxIds; set => m_SandboxIds = value; }
	}

	/// <summary>
	/// In this layout, the pointer comes before its count, which is the reverse of the redeem
	/// options.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryOwnershipBySandboxIdsOptionsInternal : ISettable<QueryOwnershipBySandboxIdsOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_SandboxIds;
		private uint m_SandboxIdsCount;

		public void Set(ref QueryOwnershipBySandboxIdsOptions other)
		{
			// Set disposes first, so calling it again does not leak the earlier id array.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			// The count is written from the array length, for example two sandbox ids give a count
			// of 2.
			Helper.Set(other.SandboxIds, ref m_SandboxIds, out m_SandboxIdsCount, true);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			// This frees the user id and the native string array that Set created.
			Helper.Dispose(ref m_SandboxIds);
		}
	}
}
