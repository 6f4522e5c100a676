/*
 * Native form of DataRecord that converts in both directions. Get turns the two string pointers
 * into Utf8String values. Set disposes the old pointers, then writes version 1 and new ones, and
 * Dispose releases both.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Presence
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct DataRecordInternal : IGettable<DataRecord>, ISettable<DataRecord>, IDisposable
	{
		private int apiVersion;

		private System.IntPtr key;

		private System.IntPtr value;

		public void Get(out DataRecord output)
		{
			output = default(DataRecord);
			Helper.Get(key, out Utf8String to);
			output.Key(to);
			Helper.Get(value, out Utf8String to2);
			output.Value(to2);
		}

		public void Set(ref DataRecord other)
		{
			Dispose();
			apiVersion = 1;
			Helper.Set(other.Key(), ref key);
			Helper.Set(other.Value(), ref value);
		}

		public void Dispose()
		{
			Helper.Dispose(ref key);
			Helper.Dispose(ref value);
		}
	}
}
