/*
 * Wraps the native RTC room calls of the Epic Online Services SDK for managed callers. Each call
 * copies a managed options struct into a sequential-layout Internal twin that holds unmanaged
 * pointers. It passes that twin by ref to a Bindings function along with the interface's
 * InnerHandle, then disposes the twin. Calls that report back register clientData and the delegate
 * through Helper.AddCallback and give native code the resulting pointer. AddNotify calls then tie
 * that registration to the returned notification id, which the matching RemoveNotify call uses to
 * unregister. RoomStatisticsUpdatedInfoInternal runs the other way, turning a native callback
 * struct back into managed values.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.RTC
{
	/// <summary>
	/// Mirrors a native callback struct, so field order and the 8-byte packing must match the
	/// native layout. Reordering or inserting a field would make every later pointer read the wrong
	/// slot.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct RoomStatisticsUpdatedInfoInternal : ICallbackInfoInternal, IGettable<RoomStatisticsUpdatedInfo>
	{
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		private IntPtr m_RoomName;
		private IntPtr m_Statistics;

		/// <summary>
		/// The raw client-data pointer carried in the native struct, which is the pointer
		/// AddCallback produced when the handler was registered.
		/// </summary>
		public IntPtr ClientDataAddress
		{
			get
			{
				return m_ClientData;
			}
		}

		/// <summary>
		/// Builds the managed info by converting each pointer through the matching Helper.Get
		/// overload. Client data becomes the registered object, the user id becomes a
		/// ProductUserId, and both strings become Utf8String. The native m_Statistics field lands
		/// in the property named Statistic.
		/// </summary>
		public void Get(out RoomStatisticsUpdatedInfo output)
		{
			output = default(RoomStatisticsUpdatedInfo);
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			output.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get(m_LocalUserId, out localUserId);
			output.LocalUserId = localUserId;
			Utf8String roomName;
			Helper.Get(m_RoomName, out roomName);
			output.RoomName = roomName;
			Utf8String statistic;
			Helper.Get(m_Statistics, out statistic);
			output.Statistic = statistic;
		}
	}
	/// <summary>
	/// Every method forwards base.InnerHandle to the native call, so an instance must wrap a native
	/// RTC handle, normally the one passed to the IntPtr constructor.
	/// </summary>
	public sealed class RTCInterface : Handle
	{
		/// <summary>
		/// Version numbers for the native API and options structs. The Internal Set methods in this
		/// file write the literal 1, which equals these values, so changing a constant here alone
		/// does not change what is sent.
		/// </summary>
		public const int AddNotifyDisconnectedApiVersion = 1;

		public const int AddNotifyParticipantStatusChangedApiVersion = 1;

		public const int AddNotifyRoomBeforeJoinApiVersion = 1;

		public const int AddNotifyRoomStatisticsUpdatedApiVersion = 1;

		public const int BlockParticipantApiVersion = 1;

		public const int BlockParticipantOptionsVersion = 1;

		public const int JoinRoomApiVersion = 1;

		public const int JoinRoomOptionsVersion = 1;

		/// <summary>
		/// Length limits for setting names, values and room names. No method in this class compares
		/// strings against them before the native call.
		/// </summary>
		public const int SettingNameMaxLength = 256;

		public const int SettingValueMaxLength = 256;

		public const int LeaveRoomApiVersion = 1;

		public const int RoomNameMaxLength = 256;

		public const int SetRoomSettingMaxLength = 256;

		public const int LeaveRoomOptionsVersion = 1;

		public const int SetSettingApiVersion = 1;

		public RTCInterface()
		{
		}

		public RTCInterface(IntPtr innerHandle)
			: base(innerHandle)
		{
		}

		/// <summary>
		/// Registers a handler for disconnect notifications and returns the native id to pass to
		/// RemoveNotifyDisconnected. The options twin is filled and the callback registered before
		/// the native call. The twin is disposed only after the call returns, because native code
		/// reads its pointers during the call. The id can be attached to the registration only once
		/// native code has produced it.
		/// </summary>
		public ulong AddNotifyDisconnected(ref AddNotifyDisconnectedOptions options, object clientData, OnDisconnectedCallback completionDelegate)
		{
			// Checked before anything is allocated or registered, so the exception leaves nothing
			// behind to clean up.
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			AddNotifyDisconnectedOptionsInternal addNotifyDisconnectedOptionsInternal = default(AddNotifyDisconnectedOptionsInternal);
			addNotifyDisconnectedOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			ulong result = Bindings.EOS_RTC_AddNotifyDisconnected(base.InnerHandle, ref addNotifyDisconnectedOptionsInternal, clientDataPointer, OnDisconnectedCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref addNotifyDisconnectedOptionsInternal);
			Helper.AssignNotificationIdToCallback(clientDataPointer, result);
			return result;
		}

		/// <summary>
		/// Same sequence as AddNotifyDisconnected, for participant status changes; the returned id
		/// is the one RemoveNotifyParticipantStatusChanged expects.
		/// </summary>
		public ulong AddNotifyParticipantStatusChanged(ref AddNotifyParticipantStatusChangedOptions options, object clientData, OnParticipantStatusChangedCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			AddNotifyParticipantStatusChangedOptionsInternal addNotifyParticipantStatusChangedOptionsInternal = default(AddNotifyParticipantStatusChangedOptionsInternal);
			addNotifyParticipantStatusChangedOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			ulong result = Bindings.EOS_RTC_AddNotifyParticipantStatusChanged(base.InnerHandle, ref addNotifyParticipantStatusChangedOptionsInternal, clientDataPointer, OnParticipantStatusChangedCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref addNotifyParticipantStatusChangedOptionsInternal);
			Helper.AssignNotificationIdToCallback(clientDataPointer, result);
			return result;
		}

		/// <summary>
		/// Same sequence for the before-join notification, paired with RemoveNotifyRoomBeforeJoin.
		/// </summary>
		public ulong AddNotifyRoomBeforeJoin(ref AddNotifyRoomBeforeJoinOptions options, object clientData, OnRoomBeforeJoinCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			AddNotifyRoomBeforeJoinOptionsInternal addNotifyRoomBeforeJoinOptionsInternal = default(AddNotifyRoomBeforeJoinOptionsInternal);
			addNotifyRoomBeforeJoinOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			ulong result = Bindings.EOS_RTC_AddNotifyRoomBeforeJoin(base.InnerHandle, ref addNotifyRoomBeforeJoinOptionsInternal, clientDataPointer, OnRoomBeforeJoinCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref addNotifyRoomBeforeJoinOptionsInternal);
			Helper.AssignNotificationIdToCallback(clientDataPointer, result);
			return result;
		}

		/// <summary>
		/// Same sequence for room statistics updates, paired with
		/// RemoveNotifyRoomStatisticsUpdated.
		/// </summary>
		public ulong AddNotifyRoomStatisticsUpdated(ref AddNotifyRoomStatisticsUpdatedOptions options, object clientData, OnRoomStatisticsUpdatedCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			AddNotifyRoomStatisticsUpdatedOptionsInternal addNotifyRoomStatisticsUpdatedOptionsInternal = default(AddNotifyRoomStatisticsUpdatedOptionsInternal);
			addNotifyRoomStatisticsUpdatedOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			ulong result = Bindings.EOS_RTC_AddNotifyRoomStatisticsUpdated(base.InnerHandle, ref addNotifyRoomStatisticsUpdatedOptionsInternal, clientDataPointer, OnRoomStatisticsUpdatedCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref addNotifyRoomStatisticsUpdatedOptionsInternal);
			Helper.AssignNotificationIdToCallback(clientDataPointer, result);
			return result;
		}

		/// <summary>
		/// Returns nothing itself; the outcome is reported through completionDelegate. Unlike the
		/// AddNotify methods, no notification id is assigned, so none of the RemoveNotify calls
		/// reaches the registration made here.
		/// </summary>
		public void BlockParticipant(ref BlockParticipantOptions options, object clientData, OnBlockParticipantCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			BlockParticipantOptionsInternal blockParticipantOptionsInternal = default(BlockParticipantOptionsInternal);
			blockParticipantOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_RTC_BlockParticipant(base.InnerHandle, ref blockParticipantOptionsInternal, clientDataPointer, OnBlockParticipantCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref blockParticipantOptionsInternal);
		}

		/// <summary>
		/// Wraps the native sub-interface pointer for the same handle in a managed
		/// RTCAudioInterface through Helper.Get. No options are allocated and no callback is
		/// registered.
		/// </summary>
		public RTCAudio.RTCAudioInterface GetAudioInterface()
		{
			Helper.Get<RTCAudio.RTCAudioInterface>(Bindings.EOS_RTC_GetAudioInterface(base.InnerHandle), out var to);
			return to;
		}

		/// <summary>
		/// Same as GetAudioInterface but for the data channel, yielding the RTCDataInterface that
		/// sends and receives room data.
		/// </summary>
		public RTCData.RTCDataInterface GetDataInterface()
		{
			Helper.Get<RTCData.RTCDataInterface>(Bindings.EOS_RTC_GetDataInterface(base.InnerHandle), out var to);
			return to;
		}

		/// <summary>
		/// Starts a room join whose outcome arrives later through completionDelegate. The options
		/// twin is disposed right after the native call returns, not when the completion arrives.
		/// </summary>
		public void JoinRoom(ref JoinRoomOptions options, object clientData, OnJoinRoomCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			JoinRoomOptionsInternal joinRoomOptionsInternal = default(JoinRoomOptionsInternal);
			joinRoomOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_RTC_JoinRoom(base.InnerHandle, ref joinRoomOptionsInternal, clientDataPointer, OnJoinRoomCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref joinRoomOptionsInternal);
		}

		/// <summary>
		/// Counterpart of JoinRoom for leaving, with the same registration and dispose order.
		/// </summary>
		public void LeaveRoom(ref LeaveRoomOptions options, object clientData, OnLeaveRoomCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			LeaveRoomOptionsInternal leaveRoomOptionsInternal = default(LeaveRoomOptionsInternal);
			leaveRoomOptionsInternal.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_RTC_LeaveRoom(base.InnerHandle, ref leaveRoomOptionsInternal, clientDataPointer, OnLeaveRoomCallbackInternalImplementation.GetHandler());
			Helper.Dispose(ref leaveRoomOptionsInternal);
		}

		/// <summary>
		/// The native side is told first, then the managed registration is dropped by id. This
		/// means native code has stopped notifying before its registration is gone.
		/// </summary>
		public void RemoveNotifyDisconnected(ulong notificationId)
		{
			Bindings.EOS_RTC_RemoveNotifyDisconnected(base.InnerHandle, notificationId);
			Helper.RemoveCallbackByNotificationId(notificationId);
		}

		public void RemoveNotifyParticipantStatusChanged(ulong notificationId)
		{
			Bindings.EOS_RTC_RemoveNotifyParticipantStatusChanged(base.InnerHandle, notificationId);
			Helper.RemoveCallbackByNotificationId(notificationId);
		}

		public void RemoveNotifyRoomBeforeJoin(ulong notificationId)
		{
			Bindings.EOS_RTC_RemoveNotifyRoomBeforeJoin(base.InnerHandle, notificationId);
			Helper.RemoveCallbackByNotificationId(notificationId);
		}

		public void RemoveNotifyRoomStatisticsUpdated(ulong notificationId)
		{
			Bindings.EOS_RTC_RemoveNotifyRoomStatisticsUpdated(base.InnerHandle, notificationId);
			Helper.RemoveCallbackByNotificationId(notificationId);
		}

		/// <summary>
		/// Synchronous: the Result comes straight back from native code, so no callback or
		/// clientData is involved. The unmanaged copies of the four values live only for the
		/// duration of the call.
		/// </summary>
		public Result SetRoomSetting(ref SetRoomSettingOptions options)
		{
			SetRoomSettingOptionsInternal setRoomSettingOptionsInternal = default(SetRoomSettingOptionsInternal);
			setRoomSettingOptionsInternal.Set(ref options);
			Result result = Bindings.EOS_RTC_SetRoomSetting(base.InnerHandle, ref setRoomSettingOptionsInternal);
			Helper.Dispose(ref setRoomSettingOptionsInternal);
			return result;
		}

		/// <summary>
		/// Like SetRoomSetting, but without a user or room, so only a name and a value are sent.
		/// </summary>
		public Result SetSetting(ref SetSettingOptions options)
		{
			SetSettingOptionsInternal setSettingOptionsInternal = default(SetSettingOptionsInternal);
			setSettingOptionsInternal.Set(ref options);
			Result result = Bindings.EOS_RTC_SetSetting(base.InnerHandle, ref setSettingOptionsInternal);
			Helper.Dispose(ref setSettingOptionsInternal);
			return result;
		}
	}
	/// <summary>
	/// Managed input for SetRoomSetting. The property names differ from their backing fields:
	/// SettingName stores m_Setting and SettingValue stores m_Value.
	/// </summary>
	public struct SetRoomSettingOptions
	{
		private ProductUserId m_LocalUserId;

		private Utf8String m_RoomName;

		private Utf8String m_Setting;

		private Utf8String m_Value;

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

		public Utf8String SettingName
		{
			readonly get
			{
				return m_Setting;
			}
			set
			{
				m_Setting = value;
			}
		}

		public Utf8String SettingValue
		{
			readonly get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}
	}
	/// <summary>
	/// Unmanaged twin of SetRoomSettingOptions. m_ApiVersion comes first and the four pointers
	/// follow in the order the native struct expects.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SetRoomSettingOptionsInternal : ISettable<SetRoomSettingOptions>, IDisposable
	{
		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;

		private IntPtr m_Setting;

		private IntPtr m_Value;

		public void Set(ref SetRoomSettingOptions other)
		{
			// Releases anything a previous Set left in the pointers, so calling Set twice on one
			// struct does not leave the earlier copies behind.
			Dispose();
			// Written on every Set after Dispose, so the version is present whenever native code
			// reads the struct.
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.RoomName, ref m_RoomName);
			Helper.Set(other.SettingName, ref m_Setting);
			Helper.Set(other.SettingValue, ref m_Value);
		}

		/// <summary>
		/// Frees each pointer Set produced. The wrapper methods reach it through Helper.Dispose
		/// after the native call has returned.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_RoomName);
			Helper.Dispose(ref m_Setting);
			Helper.Dispose(ref m_Value);
		}
	}
	/// <summary>
	/// Managed input for SetSetting: a name/value pair with no user or room, unlike
	/// SetRoomSettingOptions.
	/// </summary>
	public struct SetSettingOptions
	{
		private Utf8String m_Setting;

		private Utf8String m_Value;

		public Utf8String SettingName
		{
			readonly get
			{
				return m_Setting;
			}
			set
			{
				m_Setting = value;
			}
		}

		public Utf8String SettingValue
		{
			readonly get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}
	}
	/// <summary>
	/// Unmanaged twin of SetSettingOptions, following the same Dispose-then-fill pattern as
	/// SetRoomSettingOptionsInternal.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SetSettingOptionsInternal : ISettable<SetSettingOptions>, IDisposable
	{
		private int m_ApiVersion;

		private IntPtr m_Setting;

		private IntPtr m_Value;

		public void Set(ref SetSettingOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.SettingName, ref m_Setting);
			Helper.Set(other.SettingValue, ref m_Value);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_Setting);
			Helper.Dispose(ref m_Value);
		}
	}
}
