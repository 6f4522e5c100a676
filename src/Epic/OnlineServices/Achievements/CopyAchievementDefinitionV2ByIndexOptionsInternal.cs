/*
 * Flattens the version 2 index options into a version number and the index. Dispose is empty
 * because neither field is a pointer.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct CopyAchievementDefinitionV2ByIndexOptionsInternal : ISettable<CopyAchievementDefinitionV2ByIndexOptions>, IDisposable
	{
		private int m_ApiVersion;
		private uint m_AchievementIndex;
		public void Set(ref CopyAchievementDefinitionV2ByIndexOptions other)
		{
			Dispose();
			m_ApiVersion = 2;
			m_AchievementIndex = other.Index;
		}
		public void Dispose()
		{
		}
	}
}
