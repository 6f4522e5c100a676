/*
 * Native form of the modification-creation options. Set first disposes any earlier pointer, then
 * writes version 1 and fills the single user pointer through Helper.Set; Dispose releases that
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Presence
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct CreatePresenceModificationOptionsInternal : ISettable<CreatePresenceModificationOptions>, IDisposable
	{
		private int apiVersion;

		private System.IntPtr localUserId;

		public void Set(ref CreatePresenceModificationOptions other)
		{
			Dispose();
			apiVersion = 1;
			Helper.Set(other.LocalUserId(), ref localUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref localUserId);
		}
	}
}
