/*
 * Names the local user, the target user and a numeric position for copying one player's
 * achievement by index. The index is a uint, so it cannot be negative, but it is not range-checked
 * here.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct CopyPlayerAchievementByIndexOptions
	{
		private ProductUserId m_LocalUserId;
		private uint m_AchievementIndex;
		private ProductUserId m_TargetUserId;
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
		public ProductUserId TargetUserId
		{
			readonly get { return m_TargetUserId; }
			set { m_TargetUserId = value; }
		}
	}
}
