/*
 * Managed copy of one RTC admin user token: the owning ProductUserId and the access token string,
 * filled by UserTokenInternal.Get.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	public struct UserToken
	{
		private ProductUserId m_ProductUserId;
		private Utf8String m_AccessToken;

		public ProductUserId ProductUserId
		{
			get
			{
				return m_ProductUserId;
			}
			set
			{
				m_ProductUserId = value;
			}
		}

		public Utf8String AccessToken
		{
			get
			{
				return m_AccessToken;
			}
			set
			{
				m_AccessToken = value;
			}
		}
	}
}
