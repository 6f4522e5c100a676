/*
 * Flattens the by-index player options into a version number, two user pointers and the raw index.
 * Only the pointer fields go through Helper.Set and Helper.Dispose. The index is a plain value
 * copied as is, so Dispose skips it.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct CopyPlayerAchievementByIndexOptionsInternal : ISettable<CopyPlayerAchievementByIndexOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private uint m_AchievementIndex;
		private IntPtr m_TargetUserId;
		public void Set(ref CopyPlayerAchievementByIndexOptions other)
		{
			Dispose();
			m_ApiVersion = 2;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
			m_AchievementIndex = other.Index;
			Helper.Set((Handle)other.TargetUserId, ref m_TargetUserId);
		}
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_TargetUserId);
		}
	}
}
