/*
 * Wraps a native reports handle. SendPlayerBehaviorReport rejects a null delegate, converts the
 * options, registers the delegate and clientData through Helper.AddCallback, and calls the native
 * binding with the static completion handler. It then disposes the options, leaving the callback
 * to be resolved when native code completes.
 */
using System;

namespace Epic.OnlineServices.Reports
{
	public sealed class ReportsInterface : Handle
	{
		public const int LargeBufferSize = 4096;

		public const int MediumBufferSize = 512;

		public const int SendPlayerBehaviorReportApiVersion = 2;

		public ReportsInterface()
		{
		}
		
		public ReportsInterface(System.IntPtr innerHandle) : base(innerHandle)
		{
		}

		public void SendPlayerBehaviorReport(ref SendPlayerBehaviorReportOptions options, object clientData, OnSendPlayerBehaviorReportCompleteCallback completionDelegate)
		{
			// The check runs first, so a null delegate leaves no options or registration behind.
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new SendPlayerBehaviorReportOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			// The pointer produced here travels through native code and returns as the
			// completion's client data handle.
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_Reports_SendPlayerBehaviorReport(InnerHandle, ref optionsInternal, clientDataPointer, OnSendPlayerBehaviorReportCompleteCallbackInternalImplementation.Instance);

			// Options are released once the native call returns; the callback registration is not
			// touched here.
			Helper.Dispose(ref optionsInternal);
		}
	}
}
