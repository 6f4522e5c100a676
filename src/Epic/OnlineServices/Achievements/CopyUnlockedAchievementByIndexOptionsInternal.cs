/*
 * Flattens the unlocked-by-index options into a version number, one user pointer and the index.
 * Dispose passes only the user pointer to Helper.Dispose, because the index is a plain value.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct CopyUnlockedAchievementByIndexOptionsInternal : ISettable<CopyUnlockedAchievementByIndexOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private uint m_AchievementIndex;
		public void Set(ref CopyUnlockedAchievementByIndexOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
			m_AchievementIndex = other.Index;
		}
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
