namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Input data for the <see cref="LobbyDetails.CopyMemberAttributeByKey" /> function
	/// </summary>
	public struct LobbyDetailsCopyMemberAttributeByKeyOptions
	{
		/// <summary>
		/// The member ID and the key are converted on their own, so either one may be null
		/// independently.
		/// </summary>
		private ProductUserId m_MemberId;
		private Utf8String m_AttributeKey;

		/// <summary>
		/// ID of the member whose attributes are being requested.
		/// </summary>
		public ProductUserId MemberId
		{
			get
			{
				return m_MemberId;
			}

			set
			{
				m_MemberId = value;
			}
		}

		/// <summary>
		/// The attribute key that is to be copied.
		/// </summary>
		public Utf8String AttributeKey
		{
			get
			{
				return m_AttributeKey;
			}

			set
			{
				m_AttributeKey = value;
			}
		}
	}
}
