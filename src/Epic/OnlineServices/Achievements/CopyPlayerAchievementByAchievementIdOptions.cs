/*
 * Names the local user, the target user and the achievement identifier for copying one player's
 * achievement record. The two users are ProductUserId handles, and the identifier is a Utf8String.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct CopyPlayerAchievementByAchievementIdOptions
	{
		private ProductUserId m_LocalUserId;
		private Utf8String m_AchievementId;
		private ProductUserId m_TargetUserId;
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
		public ProductUserId TargetUserId
		{
			readonly get { return m_TargetUserId; }
			set { m_TargetUserId = value; }
		}
	}
}
