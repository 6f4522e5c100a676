/*
 * Mod uninstall completion has a Cdecl delegate on the internal struct and a public delegate on
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnUninstallModCallbackInternal(ref UninstallModCallbackInfoInternal data);

	public delegate void OnUninstallModCallback(ref UninstallModCallbackInfo data);
}
