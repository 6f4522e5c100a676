/*
 * Native-layout user token. Get turns the user id pointer into a ProductUserId and the access
 * token pointer into a Utf8String, both through Helper.Get overloads.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct UserTokenInternal : IGettable<UserToken>
	{
		/// <summary>
		/// Part of the native layout, but Get does not read it.
		/// </summary>
		private int m_ApiVersion;
		private System.IntPtr m_ProductUserId;
		private System.IntPtr m_AccessToken;

		public void Get(out UserToken output)
		{
			output = new UserToken();
			ProductUserId ProductUserIdPublic;
			Helper.Get<ProductUserId>(m_ProductUserId, out ProductUserIdPublic);
			output.ProductUserId = ProductUserIdPublic;
			Utf8String AccessTokenPublic;
			Helper.Get(m_AccessToken, out AccessTokenPublic);
			output.AccessToken = AccessTokenPublic;
		}
	}
}
