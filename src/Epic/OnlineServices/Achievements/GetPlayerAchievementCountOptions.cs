/*
 * Holds the user whose player achievements are counted; the value is stored in m_UserId.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct GetPlayerAchievementCountOptions
	{
		private ProductUserId m_UserId;
		public ProductUserId LocalUserId
		{
			readonly get { return m_UserId; }
			set { m_UserId = value; }
		}
	}
}
