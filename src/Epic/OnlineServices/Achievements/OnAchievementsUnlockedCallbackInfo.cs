/*
 * Delivers an unlock notification to managed code: the caller's client data, the local user and
 * the identifiers of the achievements unlocked. GetResultCode always returns null, because the
 * struct has no result field.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct OnAchievementsUnlockedCallbackInfo : ICallbackInfo
	{
		private object m_ClientData;
		private ProductUserId m_UserId;
		private Utf8String[] m_AchievementIds;
		public object ClientData
		{
			readonly get { return m_ClientData; }
			set { m_ClientData = value; }
		}
		public ProductUserId LocalUserId
		{
			readonly get { return m_UserId; }
			set { m_UserId = value; }
		}
		public Utf8String[] AchievementIds
		{
			readonly get { return m_AchievementIds; }
			set { m_AchievementIds = value; }
		}
		public object GetClientData()
		{
			return ClientData;
		}
		public Result? GetResultCode()
		{
			return null;
		}
	}
}
