namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Data container for details stored for a player within a lobby
	/// </summary>
	public struct LobbyDetailsMemberInfo
	{
		private ProductUserId m_MemberId;
		/// <summary>
		/// Unsigned slot number taken straight from the native field.
		/// </summary>
		private uint m_SlotIndex;
		private bool m_IsOwner;

		/// <summary>
		/// The Product User ID of this player.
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
		/// Slot held by this member in the lobby
		/// </summary>
		public uint SlotIndex
		{
			get
			{
				return m_SlotIndex;
			}

			set
			{
				m_SlotIndex = value;
			}
		}

		/// <summary>
		/// Indicates whether this member owns the lobby
		/// </summary>
		public bool IsOwner
		{
			get
			{
				return m_IsOwner;
			}

			set
			{
				m_IsOwner = value;
			}
		}
	}
}
