/*
 * Native options for copying a user auth token hold only a version number, so Set reads nothing
 * from its argument and Dispose has nothing to free.
 */
namespace Epic.OnlineServices.Auth
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct CopyUserAuthTokenOptionsInternal : ISettable<CopyUserAuthTokenOptions>, System.IDisposable
	{
		private int apiVersion;

		public void Set(ref CopyUserAuthTokenOptions other)
		{
			this.Dispose();

			this.apiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
