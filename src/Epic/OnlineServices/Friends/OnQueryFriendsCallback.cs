/*
 * Friends query completion has a Cdecl delegate over the internal struct and a public delegate
 * over the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Friends
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryFriendsCallbackInternal(ref QueryFriendsCallbackInfoInternal data);

	public delegate void OnQueryFriendsCallback(ref QueryFriendsCallbackInfo data);
}
