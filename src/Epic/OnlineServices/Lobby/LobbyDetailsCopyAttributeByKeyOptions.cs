namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Input data for the <see cref="LobbyDetails.CopyAttributeByKey" /> function
	/// </summary>
	public struct LobbyDetailsCopyAttributeByKeyOptions
	{
		/// <summary>
		/// A null key is copied through as is; nothing here rejects it.
		/// </summary>
		private Utf8String m_AttributeKey;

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
