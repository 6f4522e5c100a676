/*
 * Carries the local user and the position of the unlocked achievement to copy, by index.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct CopyUnlockedAchievementByIndexOptions
	{
		private ProductUserId m_LocalUserId;
		private uint m_AchievementIndex;
		public ProductUserId LocalUserId
		{
			readonly get { return m_LocalUserId; }
			set { m_LocalUserId = value; }
		}
		public uint Index
		{
			readonly get { return m_AchievementIndex; }
			set { m_AchievementIndex = value; }
		}
	}
}
