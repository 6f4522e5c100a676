/*
 * Carries one file-transfer progress report: the native struct's Get resolves the client data,
 * user id and filename pointers and copies both byte counts into the managed struct passed to the
 * progress callback.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.PlayerDataStorage
{
	public struct FileTransferProgressCallbackInfo : ICallbackInfo
	{
		public object ClientData { get; set; }

		public ProductUserId LocalUserId { get; set; }

		public Utf8String Filename { get; set; }

		public uint BytesTransferred { get; set; }

		public uint TotalFileSizeBytes { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Returns null because a progress report has no result code, unlike the completion
		/// structs.
		/// </summary>
		public Result? GetResultCode()
		{
			return null;
		}
	}

	/// <summary>
	/// Unlike the completion structs, the layout starts with client data rather than a result code;
	/// field order must match the native struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct FileTransferProgressCallbackInfoInternal : ICallbackInfoInternal, IGettable<FileTransferProgressCallbackInfo>
	{
		private IntPtr m_ClientData;
		public IntPtr ClientDataPointer => m_ClientData;

		private IntPtr m_LocalUserId;
		private IntPtr m_Filename;
		private uint m_BytesTransferred;
		private uint m_TotalFileSizeBytes;

		public void Get(out FileTransferProgressCallbackInfo output)
		{
			output = default(FileTransferProgressCallbackInfo);
			Helper.Get(m_ClientData, out object garbageClientData);
			output.ClientData = garbageClientData;
			Helper.Get(m_LocalUserId, out ProductUserId garbageLocalUserId);
			output.LocalUserId = garbageLocalUserId;
			Helper.Get(m_Filename, out Utf8String garbageFilename);
			output.Filename = garbageFilename;
			output.BytesTransferred = m_BytesTransferred;
			output.TotalFileSizeBytes = m_TotalFileSizeBytes;
		}
	}
}
