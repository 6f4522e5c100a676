/*
 * Represents an account id paired with its JSON web token text. The internal struct converts in
 * both directions. Get builds the managed form from native pointers after CopyIdToken, and Set
 * with Dispose produce and free native pointers for version 1.
 */
namespace Epic.OnlineServices.Auth
{
	public struct IdToken
	{
		private EpicAccountId accountId;
		public EpicAccountId AccountId
		{
			readonly get
			{
				return this.accountId;
			}

			set
			{
				this.accountId = value;
			}
		}

		private Utf8String jsonWebToken;
		public Utf8String JsonWebToken
		{
			readonly get
			{
				return this.jsonWebToken;
			}

			set
			{
				this.jsonWebToken = value;
			}
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct IdTokenInternal : IGettable<IdToken>, ISettable<IdToken>, System.IDisposable
	{
		private int apiVersion;
		private System.IntPtr accountId;
		private System.IntPtr jsonWebToken;

		/// <summary>
		/// Reads both pointers into managed values; AuthInterface.CopyIdToken calls this before it
		/// releases the native token.
		/// </summary>
		public void Get(out IdToken other)
		{
			other = default(IdToken);

			Helper.Get<EpicAccountId>(this.accountId, out EpicAccountId accountIdValue);
			other.AccountId = accountIdValue;
			Helper.Get(this.jsonWebToken, out Utf8String jsonWebTokenValue);
			other.JsonWebToken = jsonWebTokenValue;
		}

		/// <summary>
		/// Clears earlier pointers through Dispose before converting the account id and token into
		/// new native pointers.
		/// </summary>
		public void Set(ref IdToken other)
		{
			this.Dispose();

			this.apiVersion = 1;
			Helper.Set(other.AccountId, ref this.accountId);
			Helper.Set(other.JsonWebToken, ref this.jsonWebToken);
		}

		public void Dispose()
		{
			Helper.Dispose(ref this.accountId);
			Helper.Dispose(ref this.jsonWebToken);
		}
	}
}
