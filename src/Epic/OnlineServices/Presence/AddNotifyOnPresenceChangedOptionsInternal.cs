/*
 * Holds the native options for registering presence-change notifications; Set ignores the empty
 * managed options and only writes version 1, leaving Dispose nothing to release.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Presence
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyOnPresenceChangedOptionsInternal : ISettable<AddNotifyOnPresenceChangedOptions>, IDisposable
	{
		private int apiVersion;

		public void Set(ref AddNotifyOnPresenceChangedOptions other)
		{
			Dispose();
			apiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
