/*
 * Options for IntegratedPlatformInterface.SetUserPreLogoutCallback, which have no caller-set
 * fields. The internal form only records SetPreLogoutApiVersion, which is 1, so the interface can
 * still run the same Set, native call and Dispose steps it uses for other options.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Data structure to be passed to the <see cref="IntegratedPlatformInterface.SetUserPreLogoutCallback" /> API.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	public struct SetUserPreLogoutCallbackOptions
	{
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct SetUserPreLogoutCallbackOptionsInternal : ISettable<SetUserPreLogoutCallbackOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref SetUserPreLogoutCallbackOptions other)
		{
			Dispose();

			m_ApiVersion = IntegratedPlatformInterface.SetPreLogoutApiVersion;
		}

		public void Dispose()
		{
		}
	}
}
