/*
 * Mod install completion uses a Cdecl delegate over the internal struct and a public delegate over
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnInstallModCallbackInternal(ref InstallModCallbackInfoInternal data);

	public delegate void OnInstallModCallback(ref InstallModCallbackInfo data);
}
