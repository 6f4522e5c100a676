/*
 * Read-only native view of a lobby attribute: Get follows the m_Data pointer as an
 * AttributeDataInternal to build the nullable Data and copies Visibility unchanged.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct AttributeInternal : IGettable<Attribute>
	{
		private int m_ApiVersion;
		private IntPtr m_Data;
		private LobbyAttributeVisibility m_Visibility;

		public void Get(out Attribute other)
		{
			other = default(Attribute);
			AttributeData? dataExternal;
			Helper.Get<AttributeDataInternal, AttributeData>(m_Data, out dataExternal);
			other.Data = dataExternal;
			other.Visibility = m_Visibility;
		}
	}
}
