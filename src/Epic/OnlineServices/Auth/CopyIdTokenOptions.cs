/*
 * Carries the local account whose ID token is to be copied, and converts it into the native
 * options layout, which puts a version field ahead of the account pointer.
 */
namespace Epic.OnlineServices.Auth
{
	public struct CopyIdTokenOptions
	{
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
	internal struct CopyIdTokenOptionsInternal : ISettable<CopyIdTokenOptions>, System.IDisposable
	{
		private int apiVersion;
		private System.IntPtr localUserId;

		public void Set(ref CopyIdTokenOptions other)
		{
			this.Dispose();

			this.apiVersion = 1;
			Helper.Set(other.LocalUserId, ref this.localUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref this.localUserId);
		}
	}
}
