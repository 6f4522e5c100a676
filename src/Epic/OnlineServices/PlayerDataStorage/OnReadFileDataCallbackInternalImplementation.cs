/*
 * Routes read-data calls to managed code: Instance caches one delegate created on first use, and
 * ReceiveReadFileData passes converted data to the caller's callback and returns its ReadResult.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnReadFileDataCallbackInternalImplementation
	{
		private static OnReadFileDataCallbackInternal s_Delegate;
		public static OnReadFileDataCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnReadFileDataCallbackInternal(ReceiveReadFileData);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnReadFileDataCallbackInternal))]
		public static ReadResult ReceiveReadFileData(ref ReadFileDataCallbackInfoInternal data)
		{
			// Not removed, so it serves repeated calls.
			if (Helper.TryGetStructCallback(ref data, out OnReadFileDataCallback callback, out ReadFileDataCallbackInfo callbackInfo))
			{
				return callback(ref callbackInfo);
			}

			// With no callback found, the read is reported as failed.
			return ReadResult.FailRequestFailed;
		}
	}
}
