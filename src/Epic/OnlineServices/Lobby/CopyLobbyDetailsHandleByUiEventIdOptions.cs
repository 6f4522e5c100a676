/*
 * Carries the numeric UI event id that the internal options copy across unchanged.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct CopyLobbyDetailsHandleByUiEventIdOptions
	{
		private ulong m_UiEventId;

		public ulong UiEventId
		{
			get
			{
				return m_UiEventId;
			}

			set
			{
				m_UiEventId = value;
			}
		}
	}
}
