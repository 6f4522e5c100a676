/*
 * Holds the achievement identifier, as a Utf8String, used to copy one version 2 definition.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct CopyAchievementDefinitionV2ByAchievementIdOptions
	{
		private Utf8String m_AchievementId;
		public Utf8String AchievementId
		{
			readonly get { return m_AchievementId; }
			set { m_AchievementId = value; }
		}
	}
}
