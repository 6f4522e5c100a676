/*
 * Carries the account id for the last-redeemed count query. Its Internal twin turns that id into a
 * native pointer tagged with API version 1 and frees it on Dispose.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	public struct GetLastRedeemedEntitlementsCountOptions
	{
		private EpicAccountId localUserId;

		public readonly EpicAccountId GetLocalUserId()
		{
			return localUserId;
		}

		public void SetLocalUserId(EpicAccountId value)
		{
			localUserId = value;
		}
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct GetLastRedeemedEntitlementsCountOptionsInternal : ISettable<GetLastRedeemedEntitlementsCountOptions>, System.IDisposable
	{
		private int ApiVersion;
		private System.IntPtr LocalUserId;

		public void Set(ref GetLastRedeemedEntitlementsCountOptions other)
		{
			// Frees any pointer left by an earlier Set, so reusing one struct does not leak.
			Dispose();

			ApiVersion = 1;
			Helper.Set(other.GetLocalUserId(), ref LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref LocalUserId);
		}
	}
}
