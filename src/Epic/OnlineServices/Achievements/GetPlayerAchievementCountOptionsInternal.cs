/*
 * Stamps a version number and copies LocalUserId into the m_UserId pointer with Helper.Set. This
 * runs after a Dispose call has passed any previous pointer to Helper.Dispose.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct GetPlayerAchievementCountOptionsInternal : ISettable<GetPlayerAchievementCountOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_UserId;
		public void Set(ref GetPlayerAchievementCountOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set((Handle)other.LocalUserId, ref m_UserId);
		}
		public void Dispose()
		{
			Helper.Dispose(ref m_UserId);
		}
	}
}
