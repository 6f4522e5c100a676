/*
 * Wraps a native metrics handle; each call converts its options to the internal struct, passes it
 * by reference to the native binding together with InnerHandle, then disposes it and returns the
 * native Result.
 */
using System;

namespace Epic.OnlineServices.Metrics
{
	public sealed class MetricsInterface : Handle
	{
		public const int BeginSessionApiVersion = 1;

		public const int EndSessionApiVersion = 1;

		public MetricsInterface()
		{
		}

		public MetricsInterface(IntPtr innerHandle) : base(innerHandle)
		{
		}

		public Result BeginPlayerSession(ref BeginPlayerSessionOptions options)
		{
			var optionsInternal = default(BeginPlayerSessionOptionsInternal);
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Metrics_BeginPlayerSession(InnerHandle, ref optionsInternal);

			// Disposing only after the call keeps the options' native pointers valid while the
			// binding reads them.
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public Result EndPlayerSession(ref EndPlayerSessionOptions options)
		{
			var optionsInternal = default(EndPlayerSessionOptionsInternal);
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Metrics_EndPlayerSession(InnerHandle, ref optionsInternal);

			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}
	}
}
