/*
 * Gathers link flags, a continuance token and the local account for linking. Set converts them
 * into the version-1 native layout, and Dispose frees the two pointers it created. LinkFlags is
 * copied by value and needs no cleanup.
 */
namespace Epic.OnlineServices.Auth
{
	public struct LinkAccountOptions
	{
		private LinkAccountFlags linkFlags;
		public LinkAccountFlags LinkFlags
		{
			readonly get
			{
				return this.linkFlags;
			}

			set
			{
				this.linkFlags = value;
			}
		}

		private ContinuanceToken continuanceToken;
		public ContinuanceToken ContinuanceToken
		{
			readonly get
			{
				return this.continuanceToken;
			}

			set
			{
				this.continuanceToken = value;
			}
		}

		private EpicAccountId localUserId;
		public EpicAccountId LocalUserId
		{
			readonly get
			{
				return this.localUserId;
			}

			set
			{
				this.localUserId = value;
			}
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct LinkAccountOptionsInternal : ISettable<LinkAccountOptions>, System.IDisposable
	{
		private int apiVersion;
		private LinkAccountFlags linkFlags;
		private System.IntPtr continuanceToken;
		private System.IntPtr localUserId;

		/// <summary>
		/// The continuance token and local user id both become pointers here, so each must be
		/// matched by a Helper.Dispose in Dispose below.
		/// </summary>
		public void Set(ref LinkAccountOptions other)
		{
			this.Dispose();

			this.apiVersion = 1;
			this.linkFlags = other.LinkFlags;
			Helper.Set(other.ContinuanceToken, ref this.continuanceToken);
			Helper.Set(other.LocalUserId, ref this.localUserId);
		}

		/// <summary>
		/// Frees exactly the two pointer fields Set fills; linkFlags and apiVersion are plain
		/// values.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref this.continuanceToken);
			Helper.Dispose(ref this.localUserId);
		}
	}
}
