/*
 * Log message handlers use a Cdecl delegate over the internal message struct and a public delegate
 * over LogMessage.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Logging
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void LogMessageFuncInternal(ref LogMessageInternal message);

	public delegate void LogMessageFunc(ref LogMessage message);
}
