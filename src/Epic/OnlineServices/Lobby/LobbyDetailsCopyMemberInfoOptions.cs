namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Input data for the <see cref="LobbyDetails.CopyMemberInfo" /> function.
	/// </summary>
	public struct LobbyDetailsCopyMemberInfoOptions
	{
		/// <summary>
		/// Passed to the native side as the only input for the member lookup.
		/// </summary>
		private ProductUserId m_MemberId;

		/// <summary>
		/// Product User ID of the member to retrieve.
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
