/*
 * Turns the identifier options into a version number and a pointer produced by Helper.Set. Set
 * first calls Dispose, so a reused struct passes its old pointer to Helper.Dispose before the new
 * one is written.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct CopyAchievementDefinitionV2ByAchievementIdOptionsInternal : ISettable<CopyAchievementDefinitionV2ByAchievementIdOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_AchievementId;
		public void Set(ref CopyAchievementDefinitionV2ByAchievementIdOptions other)
		{
			Dispose();
			m_ApiVersion = 2;
			Helper.Set(other.AchievementId, ref m_AchievementId);
		}
		public void Dispose()
		{
			Helper.Dispose(ref m_AchievementId);
		}
	}
}
