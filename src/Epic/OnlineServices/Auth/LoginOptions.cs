/*
 * Gathers optional credentials, scope flags and login flags for a login request. Set writes
 * version 3, turns the credentials into a nested native struct pointer, and copies the two flag
 * sets by value. Dispose frees only that pointer.
 */
namespace Epic.OnlineServices.Auth
{
	public struct LoginOptions
	{
		/// <summary>
		/// Nullable: Helper.Set takes it as a nullable value, so no credentials struct is required.
		/// </summary>
		private Credentials? credentials;
		public Credentials? Credentials
		{
			readonly get
			{
				return this.credentials;
			}

			set
			{
				this.credentials = value;
			}
		}

		private AuthScopeFlags scopeFlags;
		public AuthScopeFlags ScopeFlags
		{
			readonly get
			{
				return this.scopeFlags;
			}

			set
			{
				this.scopeFlags = value;
			}
		}

		private LoginFlags loginFlags;
		public LoginFlags LoginFlags
		{
			readonly get
			{
				return this.loginFlags;
			}

			set
			{
				this.loginFlags = value;
			}
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct LoginOptionsInternal : ISettable<LoginOptions>, System.IDisposable
	{
		private int apiVersion;
		private System.IntPtr credentials;
		private AuthScopeFlags scopeFlags;
		private LoginFlags loginFlags;

		public void Set(ref LoginOptions other)
		{
			this.Dispose();

			this.apiVersion = 3;
			// Builds a CredentialsInternal and stores its address, so Dispose below must free it
			// after the native login call.
			Helper.Set<Credentials, CredentialsInternal>(other.Credentials, ref this.credentials);
			this.scopeFlags = other.ScopeFlags;
			this.loginFlags = other.LoginFlags;
		}

		public void Dispose()
		{
			Helper.Dispose(ref this.credentials);
		}
	}
}
