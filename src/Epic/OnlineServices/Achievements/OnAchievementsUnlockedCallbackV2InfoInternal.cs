/*
 * Native layout of the version 2 unlock notification, with the unlock time held as a long. Get
 * converts the client data, user handle and identifier through Helper.Get, and turns m_UnlockTime
 * into a DateTimeOffset? the same way. ClientDataHandle returns the client data pointer
 * unconverted.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct OnAchievementsUnlockedCallbackV2InfoInternal : ICallbackInfoInternal, IGettable<OnAchievementsUnlockedCallbackV2Info>
	{
		private IntPtr m_ClientData;
		private IntPtr m_UserId;
		private IntPtr m_AchievementId;
		private long m_UnlockTime;
		public IntPtr ClientDataHandle
		{
			get { return m_ClientData; }
		}
		public void Get(out OnAchievementsUnlockedCallbackV2Info output)
		{
			output = default(OnAchievementsUnlockedCallbackV2Info);
			Helper.Get(m_ClientData, out object to);
			output.ClientData = to;
			Helper.Get<ProductUserId>(m_UserId, out ProductUserId to2);
			output.LocalUserId = to2;
			Helper.Get(m_AchievementId, out Utf8String to3);
			output.AchievementId = to3;
			Helper.Get(m_UnlockTime, out DateTimeOffset? to4);
			output.UnlockTime = to4;
		}
	}
}
