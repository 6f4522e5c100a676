/*
 * Carries the index of the version 2 achievement definition to copy.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct CopyAchievementDefinitionV2ByIndexOptions
	{
		private uint m_AchievementIndex;
		public uint Index
		{
			readonly get { return m_AchievementIndex; }
			set { m_AchievementIndex = value; }
		}
	}
}
