/*
 * Managed entry point for progression snapshot calls on a native handle. Each method converts its
 * public options into the matching internal struct with Set, passes it by reference with
 * InnerHandle to the native binding, then disposes it. Pointers inside the options are therefore
 * valid only during that one call. EndSnapshot returns the binding's Result. DeleteSnapshot and
 * SubmitSnapshot instead register client data and a delegate, and the outcome arrives later
 * through a cached static handler.
 */
using System;

namespace Epic.OnlineServices.ProgressionSnapshot
{
	public sealed class ProgressionSnapshotInterface : Handle
	{
		/// <summary>
		/// The option structs' Set methods write the literal 1, not these constants, so editing a
		/// constant alone changes nothing sent to native code.
		/// </summary>
		public const int AddProgressionApiLatest = 1;

		public const int BeginSnapshotApiLatest = 1;

		public const int DeleteSnapshotApiLatest = 1;

		public const int EndSnapshotApiLatest = 1;

		public const int NoApiVersion = 0;

		public const int SubmitSnapshotApiLatest = 1;

		public ProgressionSnapshotInterface()
		{
		}

		public ProgressionSnapshotInterface(System.IntPtr innerHandle) : base(innerHandle)
		{
		}

		/// <summary>
		/// Internal options are created per call and disposed right after the binding returns, so
		/// nothing allocated by Set outlives the call.
		/// </summary>
		public Result AddProgression(ref AddProgressionOptions options)
		{
			AddProgressionOptionsInternal options2 = default(AddProgressionOptionsInternal);
			options2.Set(ref options);
			Result result = Bindings.EOS_ProgressionSnapshot_AddProgression(base.InnerHandle, ref options2);
			Helper.Dispose(ref options2);
			return result;
		}

		public Result AddProgression(ref BeginSnapshotOptions options, out uint snapshotId)
		{
			BeginSnapshotOptionsInternal options2 = default(BeginSnapshotOptionsInternal);
			options2.Set(ref options);
			Result result = Bindings.EOS_ProgressionSnapshot_BeginSnapshot(base.InnerHandle, ref options2, out snapshotId);
			Helper.Dispose(ref options2);
			return result;
		}

		public void DeleteSnapshot(ref DeleteSnapshotOptions options, object clientData, OnDeleteSnapshotCallback completionDelegate)
		{
			// The delegate is checked before options are built or callbacks registered. A null
			// delegate therefore throws ArgumentNullException with nothing native called and
			// nothing to clean up.
			if (completionDelegate == null)
			{
				throw new ArgumentNullException(global::App.Strings.StringTable.BMA());
			}
			DeleteSnapshotOptionsInternal options2 = default(DeleteSnapshotOptionsInternal);
			options2.Set(ref options);
			System.IntPtr clientDataAddress = System.IntPtr.Zero;
			// AddCallback yields the address passed to native code. The completion data carries it
			// back as clientDataAddress, which the handler uses to find clientData and
			// completionDelegate.
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);
			Bindings.EOS_ProgressionSnapshot_DeleteSnapshot(base.InnerHandle, ref options2, clientDataAddress, OnDeleteSnapshotCallbackInternalImplementation.GetDeleteSnapshotCallback());
			Helper.Dispose(ref options2);
		}

		public Result EndSnapshot(ref EndSnapshotOptions options)
		{
			EndSnapshotOptionsInternal options2 = default(EndSnapshotOptionsInternal);
			options2.Set(ref options);
			Result result = Bindings.EOS_ProgressionSnapshot_EndSnapshot(base.InnerHandle, ref options2);
			Helper.Dispose(ref options2);
			return result;
		}

		public void SubmitSnapshot(ref SubmitSnapshotOptions options, object clientData, OnSubmitSnapshotCallback completionDelegate)
		{
			// A null delegate is rejected here, before Set allocates anything, so the throw leaves
			// no options to dispose.
			if (completionDelegate == null)
			{
				throw new ArgumentNullException(global::App.Strings.StringTable.BMA());
			}
			SubmitSnapshotOptionsInternal options2 = default(SubmitSnapshotOptionsInternal);
			options2.Set(ref options);
			System.IntPtr clientDataAddress = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);
			Bindings.EOS_ProgressionSnapshot_SubmitSnapshot(base.InnerHandle, ref options2, clientDataAddress, OnSubmitSnapshotCallbackInternalImplementation.GetSubmitSnapshotCallback());
			Helper.Dispose(ref options2);
		}
	}
}
