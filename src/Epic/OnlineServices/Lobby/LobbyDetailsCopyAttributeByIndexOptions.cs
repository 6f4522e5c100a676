namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Input data for the <see cref="LobbyDetails.CopyAttributeByIndex" /> function
	/// </summary>
	public struct LobbyDetailsCopyAttributeByIndexOptions
	{
		/// <summary>
		/// Stored as given; the range is not checked here, so a value past the attribute count is
		/// passed on unchanged.
		/// </summary>
		private uint m_AttributeIndex;

		/// <summary>
		/// The index into the array of attributes to retrieve.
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
