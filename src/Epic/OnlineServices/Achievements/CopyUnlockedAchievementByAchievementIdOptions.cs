/*
 * Carries the local user and the achievement identifier used to copy one unlocked achievement.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct CopyUnlockedAchievementByAchievementIdOptions
	{
		private ProductUserId m_LocalUserId;
		private Utf8String m_AchievementId;
		public ProductUserId LocalUserId
		{
			readonly get { return m_LocalUserId; }
			set { m_LocalUserId = value; }
		}
		public Utf8String AchievementId
		{
			readonly get { return m_AchievementId; }
			set { m_AchievementId = value; }
		}
	}
}
