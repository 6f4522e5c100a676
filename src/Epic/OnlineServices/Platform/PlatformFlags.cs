/*
 * Defines bit flags on a 64-bit ulong; each member is a distinct power of two, so DisableOverlay |
 * DisableLobbies gives 0x41, and setting a flag twice changes nothing.
 */
using System;

namespace Epic.OnlineServices.Platform
{
	[Flags]
	public enum PlatformFlags : ulong
	{
		/// <summary>
		/// No flags enabled.
		/// </summary>
		None = 0x0,
		DisableOverlay = 0x1,
		DisableSocialOverlay = 0x2,
		DisableAchievements = 0x4,
		DisableSessions = 0x8,
		DisableStats = 0x10,
		DisableFriends = 0x20,
		DisableLobbies = 0x40,
		DisableVoice = 0x80,
		DisableLogging = 0x100
	}
}
