/*
 * Carries a single NotificationLocation for UIInterface.SetDisplayPreference. A default instance
 * holds the enum's zero value.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	public struct SetDisplayPreferenceOptions
	{
		private NotificationLocation m_NewLocation;

		public readonly NotificationLocation GetLocation()
		{
			return m_NewLocation;
		}

		public void SetLocation(NotificationLocation value)
		{
			m_NewLocation = value;
		}
	}
}
