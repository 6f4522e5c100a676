/*
 * Native copy of SetDisplayPreferenceOptions. Set writes version 1 and then the location. Dispose
 * is empty because both fields are plain values, so the leading call does nothing.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct SetDisplayPreferenceOptionsInternal : ISettable<SetDisplayPreferenceOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private NotificationLocation m_NewLocation;

		public void Set(ref SetDisplayPreferenceOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			m_NewLocation = other.GetLocation();
		}

		public void Dispose()
		{
		}
	}
}
