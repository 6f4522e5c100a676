using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.VerifyIdToken" /> function.
	/// </summary>
	public struct VerifyIdTokenOptions
	{
		/// <summary>
		/// The ID token to verify.
		/// </summary>
		public IdToken? IdToken { get; set; }
	}

	/// <summary>
	/// Version then a single pointer to a native token struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct VerifyIdTokenOptionsInternal : ISettable<VerifyIdTokenOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_IdToken;
		public void Set(ref VerifyIdTokenOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			// The nullable token is marshalled into a separately allocated native struct; no token
			// leaves the pointer unset.
			Helper.Set<IdToken, IdTokenInternal>(other.IdToken, ref m_IdToken);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_IdToken);
		}
	}
}
