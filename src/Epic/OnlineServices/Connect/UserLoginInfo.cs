using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Login details of a user.
	/// </summary>
	public struct UserLoginInfo
	{
		/// <summary>
		/// The user's login ID.
		/// </summary>
		public Utf8String LoginId { get; set; }

		/// <summary>
		/// The user's login token.
		/// </summary>
		public Utf8String LoginToken { get; set; }
	}

	/// <summary>
	/// Native layout for login details; keep the fields in this order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct UserLoginInfoInternal : ISettable<UserLoginInfo>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LoginId;
		private IntPtr m_LoginToken;
		public void Set(ref UserLoginInfo other)
		{
			Dispose();
			// Version 2 selects the layout the native side expects for this struct.
			m_ApiVersion = 2;
			Helper.Set(other.LoginId, ref m_LoginId);
			Helper.Set(other.LoginToken, ref m_LoginToken);
		}

		/// <summary>
		/// Frees both unmanaged strings created by Set.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LoginId);
			Helper.Dispose(ref m_LoginToken);
		}
	}
}
