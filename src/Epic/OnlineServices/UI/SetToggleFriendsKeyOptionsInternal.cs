/*
 * Native copy of SetToggleFriendsKeyOptions. Set writes version 1 and copies the key combination
 * unchanged. Dispose is empty because nothing here is a pointer.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct SetToggleFriendsKeyOptionsInternal : ISettable<SetToggleFriendsKeyOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private KeyCombination m_KeyCombination;

		public void Set(ref SetToggleFriendsKeyOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			m_KeyCombination = other.GetKey();
		}

		public void Dispose()
		{
		}
	}
}
