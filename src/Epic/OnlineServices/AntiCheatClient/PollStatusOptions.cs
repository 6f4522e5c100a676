using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	/// <summary>
	/// Structure containing the flags used when polling the anti-cheat client status
	/// </summary>
	public struct PollStatusOptions
	{
		public uint Flags { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct PollStatusOptionsInternal : ISettable<PollStatusOptions>, System.IDisposable
	{
		/// <summary>
		/// Must stay the first field, because the native side reads it to interpret the rest of the
		/// struct.
		/// </summary>
		private int m_ApiVersion;
		private uint m_Flags;

		public void Set(ref PollStatusOptions other)
		{
			// Releases anything held from an earlier Set, so the struct can be reused.
			Dispose();
			m_ApiVersion = 1;
			m_Flags = other.Flags;
		}

		public void Dispose()
		{
		}
	}
}
