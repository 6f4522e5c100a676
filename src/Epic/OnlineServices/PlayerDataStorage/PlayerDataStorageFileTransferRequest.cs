/*
 * Wraps a native file-transfer request handle: each method passes InnerHandle to its matching
 * native binding, and GetFilename reads the name through a temporary native buffer.
 */
using System;

namespace Epic.OnlineServices.PlayerDataStorage
{
	public sealed class PlayerDataStorageFileTransferRequest : Handle
	{
		public PlayerDataStorageFileTransferRequest() : base()
		{
		}

		public PlayerDataStorageFileTransferRequest(IntPtr innerHandle) : base(innerHandle)
		{
		}
        public Result Cancel()
        {
            return Bindings.EOS_PlayerDataStorageFileTransferRequest_CancelRequest(InnerHandle);
        }

        public Result GetRequestState()
        {
            return Bindings.EOS_PlayerDataStorageFileTransferRequest_GetFileRequestState(InnerHandle);
        }

        public Result GetFilename(out Utf8String outStringBuffer)
        {
            // Allocates a 64-byte buffer, lets the native call fill it, converts it to Utf8String,
            // then frees it; the native result code is returned unchanged.
            int inOutStringBufferSize = 64;
            IntPtr outStringBufferAddress = Helper.AddAllocation(inOutStringBufferSize);
            Result funcResult = Bindings.EOS_PlayerDataStorageFileTransferRequest_GetFilename(InnerHandle, (uint)inOutStringBufferSize, outStringBufferAddress, out inOutStringBufferSize);
            Helper.Get(outStringBufferAddress, out outStringBuffer);
            Helper.Dispose(ref outStringBufferAddress);
            return funcResult;
        }
        /// <summary>
        /// Passes the handle to the native release call.
        /// </summary>
        public void Release()
        {
            Bindings.EOS_PlayerDataStorageFileTransferRequest_Release(InnerHandle);
        }
    }
}
