using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	/// <summary>
	/// Data containing information about messages to send from the anti-cheat client to the anti-cheat server
	/// </summary>
	public struct OnMessageToServerCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// Context that was passed in when the notification was registered
		/// </summary>
		public object ClientData { get; set; }
		/// <summary>
		/// Message bytes to send to the anti-cheat server
		/// </summary>
		public ArraySegment<byte> MessageData { get; set; }

		/// <summary>
		/// Returns the context object registered with the notification, so the caller can recover
		/// its own state inside the handler.
		/// </summary>
		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Always null, because a message notification carries no result code.
		/// </summary>
		public Result? GetResultCode()
		{
			return null;
		}
	}

	/// <summary>
	/// Sequential layout with 8-byte packing keeps the field order and alignment the native side
	/// reads. Reordering or inserting fields breaks the layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct OnMessageToServerCallbackInfoInternal : ICallbackInfoInternal, IGettable<OnMessageToServerCallbackInfo>
	{
		private IntPtr m_ClientData;
		private IntPtr m_MessageData;
		private uint m_MessageDataLengthBytes;

		public IntPtr ClientDataHandle
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out OnMessageToServerCallbackInfo other)
		{
			other = default(OnMessageToServerCallbackInfo);
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ArraySegment<byte> messageData;
			// The length field bounds the copy, so the segment covers exactly
			// m_MessageDataLengthBytes bytes from the native pointer.
			Helper.Get(m_MessageData, out messageData, m_MessageDataLengthBytes);
			other.MessageData = messageData;
		}
	}
}
