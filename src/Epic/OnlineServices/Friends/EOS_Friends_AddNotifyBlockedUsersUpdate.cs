/*
 * Options for a blocked-users notification that is marked obsolete and hidden from editors. The
 * public struct has no fields, and the internal counterpart holds only the API version, which Set
 * writes as 1 after calling the empty Dispose.
 */
using System;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.Friends
{
	[System.Obsolete("AddNotifyBlockedUsersUpdate is deprecated. It is no longer supported and there is no replacement")]
	[System.ComponentModel.Browsable(false)]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public struct AddNotifyBlockedUsersUpdateOptions
	{
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
	internal struct AddNotifyBlockedUsersUpdateOptionsInternal : ISettable<AddNotifyBlockedUsersUpdateOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyBlockedUsersUpdateOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
