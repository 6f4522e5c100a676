/*
 * Bridges native delete-snapshot completions to managed code. The getter lazily caches one handler
 * delegate. The handler calls the user delegate with converted data only when
 * Helper.TryGetAndRemoveCallback finds it by the address in the data.
 */
using AOT;

namespace Epic.OnlineServices.ProgressionSnapshot
{
	internal static class OnDeleteSnapshotCallbackInternalImplementation
	{
		/// <summary>
		/// The delegate stays in a static field so it remains reachable while native code holds it
		/// and is created only once.
		/// </summary>
		private static OnDeleteSnapshotCallbackInternal deleteSnapshotCallback;

		[System.Runtime.CompilerServices.SpecialName]
		public static OnDeleteSnapshotCallbackInternal GetDeleteSnapshotCallback()
		{
			if (deleteSnapshotCallback == null)
			{
				deleteSnapshotCallback = HandleDeleteSnapshotCallback;
			}
			return deleteSnapshotCallback;
		}

		/// <summary>
		/// MonoPInvokeCallback permits native calls into this static method when the code is
		/// compiled ahead of time.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnDeleteSnapshotCallbackInternal))]
		public static void HandleDeleteSnapshotCallback(ref DeleteSnapshotCallbackInfoInternal data)
		{
			if (Helper.TryGetAndRemoveCallback<DeleteSnapshotCallbackInfoInternal, OnDeleteSnapshotCallback, DeleteSnapshotCallbackInfo>(ref data, out OnDeleteSnapshotCallback callback, out DeleteSnapshotCallbackInfo externalData))
			{
				callback(ref externalData);
			}
		}
	}
}
