/*
 * Key and typed value of a lobby attribute, converted to and from native form by
 * AttributeDataInternal.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct AttributeData
	{
		private Utf8String m_Key;
		private AttributeDataValue m_Value;

		public Utf8String Key
		{
			get
			{
				return m_Key;
			}

			set
			{
				m_Key = value;
			}
		}

		public AttributeDataValue Value
		{
			get
			{
				return m_Value;
			}

			set
			{
				m_Value = value;
			}
		}
	}
}
