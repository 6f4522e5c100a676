/*
 * Carries a login status change for IntegratedPlatformInterface.SetUserLoginStatus. The caller
 * fills the public struct with two identifiers and a status. SetUserLoginStatus builds the
 * internal struct with Set, passes it by reference to the native call and then disposes it, so the
 * native string pointers made from the identifiers last only for that call.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Data structure to be passed to the <see cref="IntegratedPlatformInterface.SetUserLoginStatus" /> method.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	public struct SetUserLoginStatusOptions
	{
		private Utf8String m_Identifier;
		public Utf8String Identifier
		{
			readonly get { return m_Identifier; }
			set { m_Identifier = value; }
		}

		private Utf8String m_SecondaryIdentifier;
		public Utf8String SecondaryIdentifier
		{
			readonly get { return m_SecondaryIdentifier; }
			set { m_SecondaryIdentifier = value; }
		}

		private LoginStatus m_Status;
		public LoginStatus Status
		{
			readonly get { return m_Status; }
			set { m_Status = value; }
		}
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct SetUserLoginStatusOptionsInternal : ISettable<SetUserLoginStatusOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_Identifier;
		private IntPtr m_SecondaryIdentifier;
		private LoginStatus m_Status;

		public void Set(ref SetUserLoginStatusOptions other)
		{
			Dispose();

			// The version comes from the interface constant SetLoginStatusApiVersion, which is 1,
			// not from a literal as in the nested option structs.
			m_ApiVersion = IntegratedPlatformInterface.SetLoginStatusApiVersion;
			Helper.Set(other.Identifier, ref m_Identifier);
			Helper.Set(other.SecondaryIdentifier, ref m_SecondaryIdentifier);
			m_Status = other.Status;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_Identifier);
			Helper.Dispose(ref m_SecondaryIdentifier);
		}
	}
}
