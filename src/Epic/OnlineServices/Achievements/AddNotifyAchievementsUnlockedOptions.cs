using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Achievements
{
	/// <summary>
	/// Structure containing information about the Achievements being Notified as unlocked by the backend.
	/// </summary>
	public struct AddNotifyAchievementsUnlockedOptions
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyAchievementsUnlockedOptionsInternal : ISettable<AddNotifyAchievementsUnlockedOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyAchievementsUnlockedOptions other)
		{
			Dispose();
			// The public struct has no fields, so only the version is sent.
			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
