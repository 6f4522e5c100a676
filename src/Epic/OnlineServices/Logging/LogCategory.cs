/*
 * Holds log categories as a 32-bit int; Core is 0 and each following member counts up by one, so
 * Logging is 31.
 */
namespace Epic.OnlineServices.Logging
{
	public enum LogCategory : int
	{
		Core = 0,
		Auth,
		Friends,
		Lobby,
		Social,
		Presence,
		Achievements,
		Stats,
		Sessions,
		Leaderboards,
		Ecom,
		Platform,
		Metrics,
		Mods,
		Network,
		Storage,
		Voice,
		Rtc,
		Kws,
		Invites,
		P2p,
		Matchmaking,
		Anticheat,
		Economy,
		Ui,
		Input,
		Audio,
		Video,
		Cloud,
		Telemetry,
		Diagnostics,
		Logging,
		/// <summary>
		/// Experimental is set explicitly to 41, so no member has a value from 32 through 40;
		/// Maximum is int.MaxValue, the top of the int range.
		/// </summary>
		Experimental = 41,
		Maximum = 0x7FFFFFFF
	}
}
