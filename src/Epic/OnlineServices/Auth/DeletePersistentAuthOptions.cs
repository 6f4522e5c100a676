/*
 * Carries an optional refresh token for deleting persisted auth, and converts it into the
 * version-2 native layout with the token as a native string pointer.
 */
namespace Epic.OnlineServices.Auth
{
	public struct DeletePersistentAuthOptions
	{
		private Utf8String refreshToken;
		public Utf8String RefreshToken
		{
			readonly get
			{
				return this.refreshToken;
			}

			set
			{
				this.refreshToken = value;
			}
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct DeletePersistentAuthOptionsInternal : ISettable<DeletePersistentAuthOptions>, System.IDisposable
	{
		private int apiVersion;
		private System.IntPtr refreshToken;

		/// <summary>
		/// Disposes first, so reusing one internal struct frees the previous token string before a
		/// new one is allocated.
		/// </summary>
		public void Set(ref DeletePersistentAuthOptions other)
		{
			this.Dispose();

			this.apiVersion = 2;
			Helper.Set(other.RefreshToken, ref this.refreshToken);
		}

		public void Dispose()
		{
			Helper.Dispose(ref this.refreshToken);
		}
	}
}
