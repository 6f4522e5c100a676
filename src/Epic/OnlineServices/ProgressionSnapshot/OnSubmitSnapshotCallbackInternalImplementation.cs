/*
 * Bridges native submit-snapshot completions to managed code. The getter builds and caches one
 * handler delegate. The handler invokes the user delegate only if Helper.TryGetAndRemoveCallback
 * returns it together with the converted callback info.
 */
using AOT;

namespace Epic.OnlineServices.ProgressionSnapshot
{
	internal static class OnSubmitSnapshotCallbackInternalImplementation
	{
		/// <summary>
		/// The static field holds the one handler delegate so it stays reachable and is reused for
		/// every submission.
		/// </summary>
		private static OnSubmitSnapshotCallbackInternal submitSnapshotCallback;

		[System.Runtime.CompilerServices.SpecialName]
		public static OnSubmitSnapshotCallbackInternal GetSubmitSnapshotCallback()
		{
			if (submitSnapshotCallback == null)
			{
				submitSnapshotCallback = HandleSubmitSnapshotCallback;
			}
			return submitSnapshotCallback;
		}

		/// <summary>
		/// MonoPInvokeCallback lets ahead-of-time compiled runtimes route native calls to this
		/// static method.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnSubmitSnapshotCallbackInternal))]
		public static void HandleSubmitSnapshotCallback(ref SubmitSnapshotCallbackInfoInternal data)
		{
			if (Helper.TryGetAndRemoveCallback<SubmitSnapshotCallbackInfoInternal, OnSubmitSnapshotCallback, SubmitSnapshotCallbackInfo>(ref data, out OnSubmitSnapshotCallback callback, out SubmitSnapshotCallbackInfo externalData))
			{
				callback(ref externalData);
			}
		}
	}
}
