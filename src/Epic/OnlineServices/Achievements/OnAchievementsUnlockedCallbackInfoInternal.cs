/*
 * Native layout of the unlock notification: a client data pointer, a user pointer, and an
 * identifier array given as a count plus a pointer. Get converts each into managed values, using
 * m_AchievementsCount to size the Utf8String array. ClientDataHandle exposes the raw client data
 * pointer unchanged.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct OnAchievementsUnlockedCallbackInfoInternal : ICallbackInfoInternal, IGettable<OnAchievementsUnlockedCallbackInfo>
	{
		private IntPtr m_ClientData;
		private IntPtr m_UserId;
		private uint m_AchievementsCount;
		private IntPtr m_AchievementIds;
		public IntPtr ClientDataHandle
		{
			get { return m_ClientData; }
		}
		public void Get(out OnAchievementsUnlockedCallbackInfo output)
		{
			output = default(OnAchievementsUnlockedCallbackInfo);
			Helper.Get(m_ClientData, out object to);
			output.ClientData = to;
			Helper.Get<ProductUserId>(m_UserId, out ProductUserId to2);
			output.LocalUserId = to2;
			Helper.Get(m_AchievementIds, out Utf8String[] to3, m_AchievementsCount, true);
			output.AchievementIds = to3;
		}
	}
}
