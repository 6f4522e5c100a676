/*
 * Options for a friends-update notification that is marked obsolete and hidden from browsing. The
 * internal form carries just an API version, fixed at 1 by Set, and since it holds no pointers,
 * Dispose has nothing to release.
 */
using System;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.Friends
{
	[System.Obsolete("AddNotifyFriendsUpdate is deprecated. It is no longer supported and there is no replacement")]
	[System.ComponentModel.Browsable(false)]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public struct AddNotifyFriendsUpdateOptions
	{
	}

	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
	internal struct AddNotifyFriendsUpdateOptionsInternal : ISettable<AddNotifyFriendsUpdateOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyFriendsUpdateOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
