/*
 * Converts CopyPresenceOptions into the packed native struct. Set writes version 3 and hands each
 * account id to Helper.Set for its pointer field. Dispose passes both pointers to Helper.Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Presence
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct CopyPresenceOptionsInternal : ISettable<CopyPresenceOptions>, IDisposable
	{
		private int apiVersion;

		private System.IntPtr localUserId;

		private System.IntPtr targetUserId;

		public void Set(ref CopyPresenceOptions other)
		{
			Dispose();
			apiVersion = 3;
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
