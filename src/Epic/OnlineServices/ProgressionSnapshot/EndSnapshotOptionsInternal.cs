/*
 * Native form of EndSnapshotOptions. Set writes version 1 and copies the snapshot id by value. No
 * pointer is held, so Dispose has nothing to free.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.ProgressionSnapshot
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct EndSnapshotOptionsInternal : ISettable<EndSnapshotOptions>, IDisposable
	{
		private int apiVersion;

		private uint snapshotId;

		public void Set(ref EndSnapshotOptions other)
		{
			Dispose();
			apiVersion = 1;
			snapshotId = other.SnapshotId();
		}

		public void Dispose()
		{
		}
	}
}
