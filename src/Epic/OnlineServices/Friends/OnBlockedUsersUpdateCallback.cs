/*
 * Blocked-users updates use a Cdecl delegate on the internal update struct and a public delegate
 * on the public one.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Friends
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnBlockedUsersUpdateCallbackInternal(ref OnBlockedUsersUpdateInfoInternal data);

	public delegate void OnBlockedUsersUpdateCallback(ref OnBlockedUsersUpdateInfo data);
}
