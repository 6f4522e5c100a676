/*
 * Converts the unlocked-by-identifier options into a version number and two pointers. Set calls
 * Dispose first, so both earlier pointers go to Helper.Dispose before new ones are written.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct CopyUnlockedAchievementByAchievementIdOptionsInternal : ISettable<CopyUnlockedAchievementByAchievementIdOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private IntPtr m_AchievementId;
		public void Set(ref CopyUnlockedAchievementByAchievementIdOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.AchievementId, ref m_AchievementId);
		}
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_AchievementId);
		}
	}
}
