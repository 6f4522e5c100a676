/*
 * Native copy of SetToggleFriendsButtonOptions. Set writes version 1 and copies the flags
 * unchanged. Dispose is empty, since neither field holds a pointer.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct SetToggleFriendsButtonOptionsInternal : ISettable<SetToggleFriendsButtonOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private InputStateButtonFlags m_ButtonCombination;

		public void Set(ref SetToggleFriendsButtonOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			m_ButtonCombination = other.GetButtonFlags();
		}

		public void Dispose()
		{
		}
	}
}
