/*
 * Routes write-data requests to managed code: Instance caches one delegate, and
 * ReceiveWriteFileData asks the caller's callback for bytes, copies them to the native buffer and
 * reports count and WriteResult.
 */
using System;

namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnWriteFileDataCallbackInternalImplementation
	{
		private static OnWriteFileDataCallbackInternal s_Delegate;
		public static OnWriteFileDataCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnWriteFileDataCallbackInternal(ReceiveWriteFileData);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnWriteFileDataCallbackInternal))]
		public static WriteResult ReceiveWriteFileData(ref WriteFileDataCallbackInfoInternal data, IntPtr outDataBuffer, out uint outDataWritten)
		{
			if (Helper.TryGetStructCallback(ref data, out OnWriteFileDataCallback callback, out WriteFileDataCallbackInfo callbackInfo))
			{
				ArraySegment<byte> outData = new ArraySegment<byte>();
				WriteResult result = callback(ref callbackInfo, out outData);
				// The written count is taken from the segment before its bytes are copied into
				// outDataBuffer.
				Helper.Get(outData, out outDataWritten);
				Helper.Copy(outData, outDataBuffer);
				return result;
			}

			// Out parameters must be set on every path, so this reports zero bytes and failure.
			outDataWritten = 0;
			return WriteResult.FailRequestFailed;
		}
	}
}
