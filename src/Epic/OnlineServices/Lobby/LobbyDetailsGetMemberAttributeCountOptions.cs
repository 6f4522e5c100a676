namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Input data for the <see cref="LobbyDetails.GetMemberAttributeCount" /> function.
	/// </summary>
	public struct LobbyDetailsGetMemberAttributeCountOptions
	{
		/// <summary>
		/// Picks the member whose attributes are counted; the value is passed through without any
		/// check.
		/// </summary>
		private ProductUserId m_MemberId;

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
	}
}
