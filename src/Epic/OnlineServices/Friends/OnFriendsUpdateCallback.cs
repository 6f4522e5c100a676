/*
 * Friends updates use a Cdecl delegate that takes the internal struct by reference and a public
 * delegate that takes the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Friends
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnFriendsUpdateCallbackInternal(ref OnFriendsUpdateInfoInternal data);

	public delegate void OnFriendsUpdateCallback(ref OnFriendsUpdateInfo data);
}
