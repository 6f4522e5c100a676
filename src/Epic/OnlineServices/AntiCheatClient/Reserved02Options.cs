/*
 * Copies four plain values into a sequential native struct headed by API version 1; nothing is
 * allocated, so there is nothing to free.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	public struct Reserved02Options
	{
		public long Value { get; set; }
		public uint Count { get; set; }
		public uint Flags { get; set; }
		public IntPtr Handle { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct Reserved02OptionsInternal : ISettable<Reserved02Options>, System.IDisposable
	{
		private int m_ApiVersion;
		private long m_Value;
		private uint m_Count;
		private uint m_Flags;
		private IntPtr m_Handle;

		public void Set(ref Reserved02Options other)
		{
			Dispose();
			m_ApiVersion = 1;
			m_Value = other.Value;
			m_Count = other.Count;
			m_Flags = other.Flags;
			m_Handle = other.Handle;
		}

		/// <summary>
		/// The handle is only cleared, not released, because Set copied it as a plain value.
		/// </summary>
		public void Dispose()
		{
			m_Handle = IntPtr.Zero;
		}
	}
}
