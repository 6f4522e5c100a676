/*
 * Wraps optional Steam settings for IntegratedPlatformOptionsContainer.AddWindowsSteam. That
 * method calls Set, which writes WindowsSteamContainerAddApiVersion and uses Helper.Set to turn
 * the nullable WindowsSteamOptions into a pointer to a converted WindowsSteamOptionsInternal. It
 * then passes the result to the native add call and disposes it afterwards.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Holds the Windows Steam options to add to an IntegratedPlatformOptionsContainer.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	public struct WindowsSteamIntegratedPlatformOptionsContainerAddOptions
	{
		private WindowsSteamOptions? m_SteamOptions;
		public WindowsSteamOptions? SteamOptions
		{
			readonly get { return m_SteamOptions; }
			set { m_SteamOptions = value; }
		}
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct WindowsSteamIntegratedPlatformOptionsContainerAddOptionsInternal : ISettable<WindowsSteamIntegratedPlatformOptionsContainerAddOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_SteamOptions;

		public void Set(ref WindowsSteamIntegratedPlatformOptionsContainerAddOptions other)
		{
			Dispose();

			m_ApiVersion = IntegratedPlatformInterface.WindowsSteamContainerAddApiVersion;
			Helper.Set<WindowsSteamOptions, WindowsSteamOptionsInternal>(other.SteamOptions, ref m_SteamOptions);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_SteamOptions);
		}
	}
}
