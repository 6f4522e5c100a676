namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Input data for the <see cref="LobbyDetails.CopyMemberAttributeByIndex" /> function
	/// </summary>
	public struct LobbyDetailsCopyMemberAttributeByIndexOptions
	{
		/// <summary>
		/// Both fields go to the native side together; the index counts within this member's
		/// attributes only.
		/// </summary>
		private ProductUserId m_MemberId;
		private uint m_AttributeIndex;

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
		/// The index into the array of member attributes to retrieve.
		/// </summary>
		public uint AttributeIndex
		{
			get
			{
				return m_AttributeIndex;
			}

			set
			{
				m_AttributeIndex = value;
			}
		}
	}
}
