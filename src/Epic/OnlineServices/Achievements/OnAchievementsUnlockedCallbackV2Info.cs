/*
 * Delivers a version 2 unlock notification: client data, the local user, a single achievement
 * identifier and an optional unlock time. Unlike the first version, it reports one achievement per
 * call, and GetResultCode always returns null.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	public struct OnAchievementsUnlockedCallbackV2Info : ICallbackInfo
	{
		private object m_ClientData;
		private ProductUserId m_UserId;
		private Utf8String m_AchievementId;
		private DateTimeOffset? m_UnlockTime;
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
		public Utf8String AchievementId
		{
			readonly get { return m_AchievementId; }
			set { m_AchievementId = value; }
		}
		public DateTimeOffset? UnlockTime
		{
			readonly get { return m_UnlockTime; }
			set { m_UnlockTime = value; }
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
