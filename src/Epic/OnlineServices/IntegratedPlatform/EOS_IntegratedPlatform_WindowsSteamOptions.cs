/*
 * Describes Steam integration settings in nested layers. WindowsSteamOptions holds an identifier,
 * management flags and optional init options, and WindowsSteamOptionsInitOptions holds two texts,
 * two counts and a limit. Each internal struct is built by Set, which disposes earlier data,
 * writes its API version and converts text to native string pointers.
 * WindowsSteamOptionsInternal.Set converts the nested init options through Helper.Set, and its
 * Dispose passes that pointer to Helper.Dispose as well.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Holds the configuration structure for WindowsSteamOptions for the WindowsSteam Integrated Platform.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	public struct WindowsSteamOptions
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

		private WindowsSteamOptionsInitOptions? m_InitOptions;
		public WindowsSteamOptionsInitOptions? InitOptions
		{
			readonly get { return m_InitOptions; }
			set { m_InitOptions = value; }
		}
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct WindowsSteamOptionsInternal : ISettable<WindowsSteamOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_Identifier;
		private IntegratedPlatformManagementFlags m_ManagementFlags;
		private IntPtr m_InitOptions;

		public void Set(ref WindowsSteamOptions other)
		{
			Dispose();

			// The outer struct uses the literal version 1, while the nested init options use
			// WindowsSteamInitOptionsApiVersion, which is 3.
			m_ApiVersion = 1;
			Helper.Set(other.Identifier, ref m_Identifier);
			m_ManagementFlags = other.ManagementFlags;
			// Converts the nullable init options into a pointer to a separately built
			// WindowsSteamOptionsInitOptionsInternal, so this struct owns that pointer until
			// Dispose.
			Helper.Set<WindowsSteamOptionsInitOptions, WindowsSteamOptionsInitOptionsInternal>(other.InitOptions, ref m_InitOptions);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_Identifier);
			Helper.Dispose(ref m_InitOptions);
		}
	}

	/// <summary>
	/// Structure containing additional Steam initialization parameters.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	public struct WindowsSteamOptionsInitOptions
	{
		private Utf8String m_PrimaryText;
		public Utf8String PrimaryText
		{
			readonly get { return m_PrimaryText; }
			set { m_PrimaryText = value; }
		}

		private uint m_PrimaryCount;
		public uint PrimaryCount
		{
			readonly get { return m_PrimaryCount; }
			set { m_PrimaryCount = value; }
		}

		private uint m_SecondaryCount;
		public uint SecondaryCount
		{
			readonly get { return m_SecondaryCount; }
			set { m_SecondaryCount = value; }
		}

		private Utf8String m_SecondaryText;
		public Utf8String SecondaryText
		{
			readonly get { return m_SecondaryText; }
			set { m_SecondaryText = value; }
		}

		private uint m_Limit;
		public uint Limit
		{
			readonly get { return m_Limit; }
			set { m_Limit = value; }
		}
	}

	/// <summary>
	/// Sequential order and 4-byte packing give the native offsets. The uint counts and limit sit
	/// inline, while the two texts are stored as pointers.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct WindowsSteamOptionsInitOptionsInternal : ISettable<WindowsSteamOptionsInitOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_PrimaryText;
		private uint m_PrimaryCount;
		private uint m_SecondaryCount;
		private IntPtr m_SecondaryText;
		private uint m_Limit;

		public void Set(ref WindowsSteamOptionsInitOptions other)
		{
			Dispose();

			m_ApiVersion = IntegratedPlatformInterface.WindowsSteamInitOptionsApiVersion;
			Helper.Set(other.PrimaryText, ref m_PrimaryText);
			m_PrimaryCount = other.PrimaryCount;
			m_SecondaryCount = other.SecondaryCount;
			Helper.Set(other.SecondaryText, ref m_SecondaryText);
			m_Limit = other.Limit;
		}

		/// <summary>
		/// Only the two text pointers are released here, because the counts and the limit are plain
		/// values that own nothing.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_PrimaryText);
			Helper.Dispose(ref m_SecondaryText);
		}
	}
}
