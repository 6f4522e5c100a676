namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Input data for the <see cref="LobbyDetails.GetMemberByIndex" /> function
	/// </summary>
	public struct LobbyDetailsGetMemberByIndexOptions
	{
		/// <summary>
		/// Not range-checked here; the caller must keep it below the member count.
		/// </summary>
		private uint m_MemberIndex;

		/// <summary>
		/// Index of the member to retrieve
		/// </summary>
		public uint MemberIndex
		{
			get
			{
				return m_MemberIndex;
			}

			set
			{
				m_MemberIndex = value;
			}
		}
	}
}
