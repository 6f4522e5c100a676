/*
 * Converts the player-achievement-by-identifier options into a version number and three pointers.
 * Helper.Set produces each pointer, either from a ProductUserId cast to Handle or from the
 * Utf8String. Set begins with Dispose, and Dispose hands every pointer field to Helper.Dispose, so
 * a reused struct does not keep its earlier pointers.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct CopyPlayerAchievementByAchievementIdOptionsInternal : ISettable<CopyPlayerAchievementByAchievementIdOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private IntPtr m_AchievementId;
		private IntPtr m_TargetUserId;
		public void Set(ref CopyPlayerAchievementByAchievementIdOptions other)
		{
			Dispose();
			m_ApiVersion = 2;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.AchievementId, ref m_AchievementId);
			Helper.Set((Handle)other.TargetUserId, ref m_TargetUserId);
		}
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_AchievementId);
			Helper.Dispose(ref m_TargetUserId);
		}
	}
}
