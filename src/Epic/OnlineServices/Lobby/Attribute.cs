/*
 * Pairs a nullable AttributeData with a LobbyAttributeVisibility, so an attribute can carry
 * visibility while Data is null; AttributeInternal.Get fills it.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct Attribute
	{
		private AttributeData? m_Data;
		private LobbyAttributeVisibility m_Visibility;

		public AttributeData? Data
		{
			get
			{
				return m_Data;
			}

			set
			{
				m_Data = value;
			}
		}

		public LobbyAttributeVisibility Visibility
		{
			get
			{
				return m_Visibility;
			}

			set
			{
				m_Visibility = value;
			}
		}
	}
}
