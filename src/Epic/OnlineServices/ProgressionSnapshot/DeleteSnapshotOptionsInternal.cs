/*
 * Native form of DeleteSnapshotOptions. Set disposes any earlier pointer, then writes version 1
 * and fills the user pointer via Helper.Set. Dispose releases it through Helper.Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.ProgressionSnapshot
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct DeleteSnapshotOptionsInternal : ISettable<DeleteSnapshotOptions>, IDisposable
	{
		private int apiVersion;

		private System.IntPtr localUserId;

		public void Set(ref DeleteSnapshotOptions other)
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
