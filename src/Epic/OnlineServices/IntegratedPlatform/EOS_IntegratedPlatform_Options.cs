/*
 * Describes one integrated platform for the options container: an identifier, management flags and
 * an opaque extra handle. OptionsInternal is the native-layout copy. Its Set writes API version 1,
 * converts the identifier to a native string pointer, and copies the flags and handle as they are.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Holds the base platform agnostic options.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	public struct Options
	{
		private Utf8String m_Identifier;
		public Utf8String Identifier
		{
			readonly get { return m_Identifier; }
			set { m_Identifier = value; }
		}

		/// <summary>
		/// The integrated platform management flags.
		/// </summary>
		private IntegratedPlatformManagementFlags m_ManagementFlags;
		public IntegratedPlatformManagementFlags ManagementFlags
		{
			readonly get { return m_ManagementFlags; }
			set { m_ManagementFlags = value; }
		}

		private IntPtr m_ExtraHandle;
		public IntPtr ExtraHandle
		{
			readonly get { return m_ExtraHandle; }
			set { m_ExtraHandle = value; }
		}
	}

	/// <summary>
	/// IntegratedPlatformOptionsContainerAddOptionsInternal reaches this struct through a pointer
	/// made by Helper.Set, so its sequential 4-byte-packed layout fixes the offsets native code
	/// reads.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct OptionsInternal : ISettable<Options>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_Identifier;
		private IntegratedPlatformManagementFlags m_ManagementFlags;
		private IntPtr m_ExtraHandle;

		public void Set(ref Options other)
		{
			// Releases any identifier pointer left by an earlier Set before the field is
			// overwritten.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.Identifier, ref m_Identifier);
			m_ManagementFlags = other.ManagementFlags;
			m_ExtraHandle = other.ExtraHandle;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_Identifier);
			Helper.Dispose(ref m_ExtraHandle);
		}
	}
}
