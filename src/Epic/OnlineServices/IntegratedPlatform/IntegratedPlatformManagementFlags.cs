/*
 * Defines bit flags stored as an int; each member is a distinct power of two, so they combine with
 * OR, e.g. DisableOverlay | DisableStats is 0x9.
 */
using System;

namespace Epic.OnlineServices.IntegratedPlatform
{
	[Flags]
	public enum IntegratedPlatformManagementFlags : int
	{
		DisableOverlay = 0x1,
		DisableSocial = 0x2,
		DisableAchievements = 0x4,
		DisableStats = 0x8,
		DisableSessions = 0x10,
		DisableLogging = 0x20,
		DisableUserLogin = 0x40,
		DisableCloudSaves = 0x80
	}
}
