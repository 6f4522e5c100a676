/*
 * Native form of HasPresenceOptions. Set first disposes pointers left by an earlier Set, then
 * writes version 1 and fills both account pointers via Helper.Set. Dispose releases the two
 * pointers again.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Presence
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct HasPresenceOptionsInternal : ISettable<HasPresenceOptions>, IDisposable
	{
		private int apiVersion;

		private System.IntPtr localUserId;

		private System.IntPtr targetUserId;

		public void Set(ref HasPresenceOptions other)
		{
			Dispose();
			apiVersion = 1;
			Helper.Set(other.LocalUserId(), ref localUserId);
			Helper.Set(other.TargetUserId(), ref targetUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref localUserId);
			Helper.Dispose(ref targetUserId);
		}
	}
}
