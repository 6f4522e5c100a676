/*
 * Leaderboard-definitions query completion uses a Cdecl delegate that takes the internal struct by
 * reference for native calls and a public delegate that takes the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Leaderboards
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryLeaderboardDefinitionsCompleteCallbackInternal(ref OnQueryLeaderboardDefinitionsCompleteCallbackInfoInternal data);

	public delegate void OnQueryLeaderboardDefinitionsCompleteCallback(ref OnQueryLeaderboardDefinitionsCompleteCallbackInfo data);
}
