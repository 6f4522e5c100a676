/*
 * Holds the attribute key as a native pointer. Set calls Dispose first, so any pointer from an
 * earlier Set goes to Helper.Dispose before the new key is converted.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsCopyAttributeByKeyOptionsInternal : ISettable<LobbyDetailsCopyAttributeByKeyOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_AttributeKey;

		public void Set(ref LobbyDetailsCopyAttributeByKeyOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.AttributeKey, ref m_AttributeKey);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_AttributeKey);
		}
	}
}
