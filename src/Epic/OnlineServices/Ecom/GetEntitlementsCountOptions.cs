using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Structure containing information about an entitlement to retrieve from cache
	/// @see EOS_Ecom_GetEntitlementsCount
	/// </summary>
	public struct GetEntitlementsCountOptions
	{
		private EpicAccountId localUserId;

		/// <summary>
		/// The Epic Account Services Account ID that possesses the entitlement to retrieve
		/// </summary>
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
	internal struct GetEntitlementsCountOptionsInternal : ISettable<GetEntitlementsCountOptions>, System.IDisposable
	{
		private int ApiVersion;
		private System.IntPtr LocalUserId;

		public void Set(ref GetEntitlementsCountOptions other)
		{
			// Frees the previous native id before setting a new one, in case the struct is reused.
			Dispose();

			// The version must match this layout.
			ApiVersion = 1;
			Helper.Set(other.GetLocalUserId(), ref LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref LocalUserId);
		}
	}
}
