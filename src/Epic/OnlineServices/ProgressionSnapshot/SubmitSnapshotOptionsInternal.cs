/*
 * Native form of SubmitSnapshotOptions. Set writes version 1 and copies the snapshot id by value.
 * With no pointers held, Dispose has nothing to release.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.ProgressionSnapshot
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SubmitSnapshotOptionsInternal : ISettable<SubmitSnapshotOptions>, IDisposable
	{
		private int apiVersion;

		private uint snapshotId;

		public void Set(ref SubmitSnapshotOptions other)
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
