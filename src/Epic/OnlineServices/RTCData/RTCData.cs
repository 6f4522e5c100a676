/*
 * Wraps the data-channel half of RTC rooms: sending raw bytes, being told when bytes arrive or a
 * participant's data status changes, and submitting sending or receiving updates. Outbound, each
 * managed options struct is copied into an Internal twin of unmanaged pointers, passed with
 * InnerHandle to a Bindings function, and disposed after the call. Inbound, native code calls a
 * static handler with an Internal info struct. The handler converts it through Get and finds the
 * delegate that AddCallback registered for the client-data pointer. AddNotify registrations are
 * tied to the returned id and released by the matching RemoveNotify. The UpdateReceiving and
 * UpdateSending handlers look theirs up with TryGetAndRemoveCallback instead.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.RTCData
{
	/// <summary>
	/// Selects which local user and room the data-received notification is registered for.
	/// </summary>
	public struct AddNotifyDataReceivedOptions
	{
		private ProductUserId m_LocalUserId;

		private Utf8String m_RoomName;

		public ProductUserId LocalUserId
		{
			readonly get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

		public Utf8String RoomName
		{
			readonly get
			{
				return m_RoomName;
			}
			set
			{
				m_RoomName = value;
			}
		}
	}
	/// <summary>
	/// Unmanaged twin passed to EOS_RTCData_AddNotifyDataReceived. Its sequential layout with
	/// 8-byte packing must match the native struct field for field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyDataReceivedOptionsInternal : ISettable<AddNotifyDataReceivedOptions>, IDisposable
	{
		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;

		public void Set(ref AddNotifyDataReceivedOptions other)
		{
			// Dispose comes first, so a second Set on the same struct releases the earlier copies
			// before they are overwritten.
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.RoomName, ref m_RoomName);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_RoomName);
		}
	}
	/// <summary>
	/// Same user and room pair, used when registering for participant updates.
	/// </summary>
	public struct AddNotifyParticipantUpdatedOptions
	{
		private ProductUserId m_LocalUserId;

		private Utf8String m_RoomName;

		public ProductUserId LocalUserId
		{
			readonly get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

		public Utf8String RoomName
		{
			readonly get
			{
				return m_RoomName;
			}
			set
			{
				m_RoomName = value;
			}
		}
	}
	/// <summary>
	/// Laid out like AddNotifyDataReceivedOptionsInternal but passed to
	/// EOS_RTCData_AddNotifyParticipantUpdated.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyParticipantUpdatedOptionsInternal : ISettable<AddNotifyParticipantUpdatedOptions>, IDisposable
	{
		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;

		public void Set(ref AddNotifyParticipantUpdatedOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.RoomName, ref m_RoomName);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_RoomName);
		}
	}
	/// <summary>
	/// Managed form of one received data packet, handed by ref to OnDataReceivedCallback.
	/// SenderUserId reads and writes the field m_ParticipantId, which is filled from the native
	/// participant pointer.
	/// </summary>
	public struct DataReceivedCallbackInfo : ICallbackInfo
	{
		private object m_ClientData;

		private ProductUserId m_LocalUserId;

		private Utf8String m_RoomName;

		private ArraySegment<byte> m_Data;

		private ProductUserId m_ParticipantId;

		public object ClientData
		{
			readonly get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public ProductUserId LocalUserId
		{
			readonly get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

		public Utf8String RoomName
		{
			readonly get
			{
				return m_RoomName;
			}
			set
			{
				m_RoomName = value;
			}
		}

		/// <summary>
		/// Built in DataReceivedCallbackInfoInternal.Get from the native data pointer together with
		/// the native byte count.
		/// </summary>
		public ArraySegment<byte> Data
		{
			readonly get
			{
				return m_Data;
			}
			set
			{
				m_Data = value;
			}
		}

		public ProductUserId SenderUserId
		{
			readonly get
			{
				return m_ParticipantId;
			}
			set
			{
				m_ParticipantId = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Always null, because a data notification reports an event rather than the outcome of an
		/// operation.
		/// </summary>
		public Result? GetResultCode()
		{
			return null;
		}
	}
	/// <summary>
	/// Native layout of a data notification. The byte count sits just before the data pointer, as
	/// in SendDataOptionsInternal, and both must keep those positions to match the native struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct DataReceivedCallbackInfoInternal : ICallbackInfoInternal, IGettable<DataReceivedCallbackInfo>
	{
		private IntPtr m_ClientData;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;

		private uint m_DataLengthBytes;

		private IntPtr m_Data;

		private IntPtr m_ParticipantId;

		public IntPtr ClientDataAddress
		{
			get
			{
				return m_ClientData;
			}
		}

		/// <summary>
		/// Converts field by field. The data pointer is read together with m_DataLengthBytes, so
		/// for a 12-byte packet Helper.Get receives the pointer and 12 to build the segment. The
		/// native m_ParticipantId becomes SenderUserId.
		/// </summary>
		public void Get(out DataReceivedCallbackInfo output)
		{
			output = default(DataReceivedCallbackInfo);
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			output.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get(m_LocalUserId, out localUserId);
			output.LocalUserId = localUserId;
			Utf8String roomName;
			Helper.Get(m_RoomName, out roomName);
			output.RoomName = roomName;
			ArraySegment<byte> data;
			Helper.Get(m_Data, out data, m_DataLengthBytes);
			output.Data = data;
			ProductUserId senderUserId;
			Helper.Get(m_ParticipantId, out senderUserId);
			output.SenderUserId = senderUserId;
		}
	}
	/// <summary>
	/// Bridges native data-received calls to the managed delegate. GetHandler keeps the delegate in
	/// a static field, so the same instance is handed to native code every time. The static
	/// reference also keeps it reachable, so the garbage collector cannot collect a delegate native
	/// code may still call.
	/// </summary>
	internal static class OnDataReceivedCallbackInternalImplementation
	{
		private static OnDataReceivedCallbackInternal s_Delegate;

		public static OnDataReceivedCallbackInternal GetHandler()
		{
			return s_Delegate ?? (s_Delegate = HandleCallback);
		}

		/// <summary>
		/// Marks the method as a target for reverse P/Invoke under ahead-of-time compilation, which
		/// is why it is static.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnDataReceivedCallbackInternal))]
		public static void HandleCallback(ref DataReceivedCallbackInfoInternal data)
		{
			// Uses TryGetCallback, not the removing variant, because this registration is released
			// by id through RemoveNotifyDataReceived. When no registration matches, nothing is
			// called.
			if (Helper.TryGetCallback(ref data, out OnDataReceivedCallback callback, out DataReceivedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
	/// <summary>
	/// Same bridge for participant updates, paired with RemoveNotifyParticipantUpdated.
	/// </summary>
	internal static class OnParticipantUpdatedCallbackInternalImplementation
	{
		private static OnParticipantUpdatedCallbackInternal s_Delegate;

		public static OnParticipantUpdatedCallbackInternal GetHandler()
		{
			return s_Delegate ?? (s_Delegate = HandleCallback);
		}

		[MonoPInvokeCallback(typeof(OnParticipantUpdatedCallbackInternal))]
		public static void HandleCallback(ref ParticipantUpdatedCallbackInfoInternal data)
		{
			if (Helper.TryGetCallback(ref data, out OnParticipantUpdatedCallback callback, out ParticipantUpdatedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
	/// <summary>
	/// Bridge for the UpdateReceiving completion. UpdateReceiving assigns no notification id, so no
	/// RemoveNotify method reaches its registration; this handler looks it up with
	/// TryGetAndRemoveCallback.
	/// </summary>
	internal static class OnUpdateReceivingCallbackInternalImplementation
	{
		private static OnUpdateReceivingCallbackInternal s_Delegate;

		public static OnUpdateReceivingCallbackInternal GetHandler()
		{
			return s_Delegate ?? (s_Delegate = HandleCallback);
		}

		[MonoPInvokeCallback(typeof(OnUpdateReceivingCallbackInternal))]
		public static void HandleCallback(ref UpdateReceivingCallbackInfoInternal data)
		{
			if (Helper.TryGetAndRemoveCallback(ref data, out OnUpdateReceivingCallback callback, out UpdateReceivingCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
	/// <summary>
	/// Same as the receiving bridge, for the UpdateSending completion.
	/// </summary>
	internal static class OnUpdateSendingCallbackInternalImplementation
	{
		private static OnUpdateSendingCallbackInternal s_Delegate;

		public static OnUpdateSendingCallbackInternal GetHandler()
		{
			return s_Delegate ?? (s_Delegate = HandleCallback);
		}

		[MonoPInvokeCallback(typeof(OnUpdateSendingCallbackInternal))]
		public static void HandleCallback(ref UpdateSendingCallbackInfoInternal data)
		{
			if (Helper.TryGetAndRemoveCallback(ref data, out OnUpdateSendingCallback callback, out UpdateSendingCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
	/// <summary>
	/// Managed form of a participant's data-status change. Status is copied by value from the
	/// native enum field rather than converted through Helper.
	/// </summary>
	public struct ParticipantUpdatedCallbackInfo : ICallbackInfo
	{
		private object m_ClientData;

		private ProductUserId m_LocalUserId;

		private Utf8String m_RoomName;

		private ProductUserId m_ParticipantId;

		private RTCDataStatus m_ParticipantStatus;

		public object ClientData
		{
			readonly get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public ProductUserId LocalUserId
		{
			readonly get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

		public Utf8String RoomName
		{
			readonly get
			{
				return m_RoomName;
			}
			set
			{
				m_RoomName = value;
			}
		}

		public ProductUserId ParticipantId
		{
			readonly get
			{
				return m_ParticipantId;
			}
			set
			{
				m_ParticipantId = value;
			}
		}

		public RTCDataStatus Status
		{
			readonly get
			{
				return m_ParticipantStatus;
			}
			set
			{
				m_ParticipantStatus = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Always null for the same reason as in DataReceivedCallbackInfo: a status notification
		/// carries no operation result.
		/// </summary>
		public Result? GetResultCode()
		{
			return null;
		}
	}
	/// <summary>
	/// Native layout of a participant update. The status enum sits inline after the four pointers,
	/// so its size must match the native enum.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ParticipantUpdatedCallbackInfoInternal : ICallbackInfoInternal, IGettable<ParticipantUpdatedCallbackInfo>
	{
		private IntPtr m_ClientData;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;

		private IntPtr m_ParticipantId;

		private RTCDataStatus m_ParticipantStatus;

		public IntPtr ClientDataAddress
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out ParticipantUpdatedCallbackInfo output)
		{
			output = default(ParticipantUpdatedCallbackInfo);
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			output.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get(m_LocalUserId, out localUserId);
			output.LocalUserId = localUserId;
			Utf8String roomName;
			Helper.Get(m_RoomName, out roomName);
			output.RoomName = roomName;
			ProductUserId participantId;
			Helper.Get(m_ParticipantId, out participantId);
			output.ParticipantId = participantId;
			// The enum value is copied directly; unlike the pointer fields it needs no Helper
			// conversion.
			output.Status = m_ParticipantStatus;
		}
	}
	/// <summary>
	/// Managed handle for the native RTC data interface, as returned by
	/// RTCInterface.GetDataInterface; every call forwards InnerHandle.
	/// </summary>
	public sealed class RTCDataInterface : Handle
	{
		public const int AddNotifyDataReceivedApiVersion = 1;

		public const int AddNotifyParticipantUpdatedApiVersion = 1;

		/// <summary>
		/// Maximum packet size in bytes. SendData forwards the segment's length as given, and
		/// nothing in this class compares it with this value.
		/// </summary>
		public const int SendDataMaxBytes = 1170;

		public const int UpdateReceivingApiVersion = 1;

		public const int UpdateSendingApiVersion = 1;

		public const int SendDataApiVersion = 1;

		public RTCDataInterface()
		{
		}

		public RTCDataInterface(IntPtr innerHandle)
			: base(innerHandle)
		{
		}

		/// <summary>
		/// Registers notificationFn for data arriving in the given room and returns the id for
		/// RemoveNotifyDataReceived. The options are disposed only after the native call, which
		/// reads them during the call. The id is attached to the registration only after native
		/// code returns it.
		/// </summary>
		public ulong AddNotifyDataReceived(ref AddNotifyDataReceivedOptions options, object clientData, OnDataReceivedCallback notificationFn)
		{
			if (notificationFn == null)
			{
				throw new ArgumentNullException("notificationFn");
			}
			AddNotifyDataReceivedOptionsInternal addNotifyDataReceivedOptionsInternal = default(AddNotifyDataReceivedOptionsInternal);
			addNotifyDataReceivedOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, notificationFn);
			ulong result = Bindings.EOS_RTCData_AddNotifyDataReceived(base.InnerHandle, ref addNotifyDataReceivedOptionsInternal, clientDataPointer, OnDataReceivedCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref addNotifyDataReceivedOptionsInternal);
			Helper.AssignNotificationIdToCallback(clientDataPointer, result);
			return result;
		}

		/// <summary>
		/// Same sequence for participant updates; the returned id goes to
		/// RemoveNotifyParticipantUpdated.
		/// </summary>
		public ulong AddNotifyParticipantUpdated(ref AddNotifyParticipantUpdatedOptions options, object clientData, OnParticipantUpdatedCallback notificationFn)
		{
			if (notificationFn == null)
			{
				throw new ArgumentNullException("notificationFn");
			}
			AddNotifyParticipantUpdatedOptionsInternal addNotifyParticipantUpdatedOptionsInternal = default(AddNotifyParticipantUpdatedOptionsInternal);
			addNotifyParticipantUpdatedOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, notificationFn);
			ulong result = Bindings.EOS_RTCData_AddNotifyParticipantUpdated(base.InnerHandle, ref addNotifyParticipantUpdatedOptionsInternal, clientDataPointer, OnParticipantUpdatedCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref addNotifyParticipantUpdatedOptionsInternal);
			Helper.AssignNotificationIdToCallback(clientDataPointer, result);
			return result;
		}

		/// <summary>
		/// Native unregistration comes first, then the managed registration keyed by inId is
		/// dropped.
		/// </summary>
		public void RemoveNotifyDataReceived(ulong inId)
		{
			Bindings.EOS_RTCData_RemoveNotifyDataReceived(base.InnerHandle, inId);
			Helper.RemoveCallbackByNotificationId(inId);
		}

		public void RemoveNotifyParticipantUpdated(ulong inId)
		{
			Bindings.EOS_RTCData_RemoveNotifyParticipantUpdated(base.InnerHandle, inId);
			Helper.RemoveCallbackByNotificationId(inId);
		}

		/// <summary>
		/// Synchronous send: a pointer and length for Data go into the twin, native code is called
		/// once, and the Result comes straight back. No callback is registered.
		/// </summary>
		public Result SendData(ref SendDataOptions options)
		{
			SendDataOptionsInternal sendDataOptionsInternal = default(SendDataOptionsInternal);
			sendDataOptionsInternal.Set(ref options);
			Result result = Bindings.EOS_RTCData_SendData(base.InnerHandle, ref sendDataOptionsInternal);
			Helper.Dispose(ref sendDataOptionsInternal);
			return result;
		}

		/// <summary>
		/// Submits UpdateReceivingOptions to native code and reports completion to
		/// completionDelegate through OnUpdateReceivingCallbackInternalImplementation. No id is
		/// returned, so no RemoveNotify call applies.
		/// </summary>
		public void UpdateReceiving(ref UpdateReceivingOptions options, object clientData, OnUpdateReceivingCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			UpdateReceivingOptionsInternal updateReceivingOptionsInternal = default(UpdateReceivingOptionsInternal);
			updateReceivingOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_RTCData_UpdateReceiving(base.InnerHandle, ref updateReceivingOptionsInternal, clientDataPointer, OnUpdateReceivingCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref updateReceivingOptionsInternal);
		}

		/// <summary>
		/// Counterpart of UpdateReceiving for the sending side, with the same registration and
		/// dispose order.
		/// </summary>
		public void UpdateSending(ref UpdateSendingOptions options, object clientData, OnUpdateSendingCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			UpdateSendingOptionsInternal updateSendingOptionsInternal = default(UpdateSendingOptionsInternal);
			updateSendingOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_RTCData_UpdateSending(base.InnerHandle, ref updateSendingOptionsInternal, clientDataPointer, OnUpdateSendingCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref updateSendingOptionsInternal);
		}
	}
	/// <summary>
	/// Managed input for SendData. Data is an ArraySegment, so the caller can pass a slice of a
	/// larger buffer, for example offset 4 and count 100 of a 1024-byte array.
	/// </summary>
	public struct SendDataOptions
	{
		private ProductUserId m_LocalUserId;

		private Utf8String m_RoomName;

		private ArraySegment<byte> m_Data;

		public ProductUserId LocalUserId
		{
			readonly get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

		public Utf8String RoomName
		{
			readonly get
			{
				return m_RoomName;
			}
			set
			{
				m_RoomName = value;
			}
		}

		public ArraySegment<byte> Data
		{
			readonly get
			{
				return m_Data;
			}
			set
			{
				m_Data = value;
			}
		}
	}
	/// <summary>
	/// Unmanaged twin for SendData; m_DataLengthBytes comes before m_Data to match the native
	/// struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SendDataOptionsInternal : ISettable<SendDataOptions>, IDisposable
	{
		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;

		private uint m_DataLengthBytes;

		private IntPtr m_Data;

		public void Set(ref SendDataOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.RoomName, ref m_RoomName);
			// Helper.Set outputs both the data pointer and its length, so a segment with Count 100
			// gives m_DataLengthBytes 100. Set never writes the length on its own.
			Helper.Set(other.Data, ref m_Data, out m_DataLengthBytes);
		}

		/// <summary>
		/// Frees the three pointers; the plain length field holds no allocation and needs no
		/// release.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_RoomName);
			Helper.Dispose(ref m_Data);
		}
	}
}
