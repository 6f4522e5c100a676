/*
 * Converts the empty public options for V2 unlock notifications into the sequential native struct
 * passed to AddNotifyAchievementsUnlockedV2; the only content is the API version number that Set
 * writes.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Achievements
{
	/// <summary>
	/// Options for registering to receive V2 achievement unlock notifications
	/// </summary>
	public struct AddNotifyAchievementsUnlockedV2Options
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyAchievementsUnlockedV2OptionsInternal : ISettable<AddNotifyAchievementsUnlockedV2Options>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyAchievementsUnlockedV2Options other)
		{
			Dispose();
			m_ApiVersion = 2;
		}

		public void Dispose()
		{
		}
	}
}
