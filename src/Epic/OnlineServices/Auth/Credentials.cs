/*
 * Holds login credentials as public properties and converts them into a sequential struct for
 * native login calls. Set clears earlier native strings and writes version 4. It turns Id and
 * Token into native string pointers and copies the type fields and the options pointer as given.
 * Field order in CredentialsInternal must stay as declared because native code reads it by
 * position.
 */
namespace Epic.OnlineServices.Auth
{
	public struct Credentials
	{
		private Utf8String id;
		public Utf8String Id
		{
			readonly get
			{
				return this.id;
			}

			set
			{
				this.id = value;
			}
		}

		private Utf8String token;
		public Utf8String Token
		{
			readonly get
			{
				return this.token;
			}

			set
			{
				this.token = value;
			}
		}

		private LoginCredentialType type;
		public LoginCredentialType Type
		{
			readonly get
			{
				return this.type;
			}

			set
			{
				this.type = value;
			}
		}

		/// <summary>
		/// A raw pointer carried through to native code exactly as the caller supplies it; nothing
		/// in this struct allocates it.
		/// </summary>
		private System.IntPtr systemAuthCredentialsOptions;
		public System.IntPtr SystemAuthCredentialsOptions
		{
			readonly get
			{
				return this.systemAuthCredentialsOptions;
			}

			set
			{
				this.systemAuthCredentialsOptions = value;
			}
		}

		private ExternalCredentialType externalType;
		public ExternalCredentialType ExternalType
		{
			readonly get
			{
				return this.externalType;
			}

			set
			{
				this.externalType = value;
			}
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct CredentialsInternal : ISettable<Credentials>, System.IDisposable
	{
		private int apiVersion;
		private System.IntPtr id;
		private System.IntPtr token;
		private LoginCredentialType type;
		private System.IntPtr systemAuthCredentialsOptions;
		private ExternalCredentialType externalType;

		/// <summary>
		/// Calling Set twice on one struct first releases the earlier Id and Token copies through
		/// Dispose, so repeated use does not keep stale native strings.
		/// </summary>
		public void Set(ref Credentials other)
		{
			this.Dispose();

			this.apiVersion = 4;
			Helper.Set(other.Id, ref this.id);
			Helper.Set(other.Token, ref this.token);
			this.type = other.Type;
			this.systemAuthCredentialsOptions = other.SystemAuthCredentialsOptions;
			this.externalType = other.ExternalType;
		}

		public void Dispose()
		{
			Helper.Dispose(ref this.id);
			Helper.Dispose(ref this.token);
			Helper.Dispose(ref this.systemAuthCredentialsOptions);
		}
	}
}
