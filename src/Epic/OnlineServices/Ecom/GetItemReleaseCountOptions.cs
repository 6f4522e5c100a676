using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Data containing item release information to retrieve from cache.
	/// @see EOS_Ecom_CopyItemReleaseByIndex
	/// </summary>
	public struct GetItemReleaseCountOptions
	{
		private EpicAccountId localUserId;
		private Utf8String? catalogItemId;

		/// <summary>
		/// The Epic Account Services Account ID that has retrieved the ecom offer's item info
		/// </summary>
		public readonly EpicAccountId GetLocalUserId()
		{
			return localUserId;
		}

		public void SetLocalUserId(EpicAccountId value)
		{
			localUserId = value;
		}

		/// <summary>
		/// The ecom item's ID
		/// </summary>
		public readonly Utf8String? GetCatalogItemId()
		{
			return catalogItemId;
		}

		public void SetCatalogItemId(Utf8String? value)
		{
			catalogItemId = value;
		}
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct GetItemReleaseCountOptionsInternal : ISettable<GetItemReleaseCountOptions>, System.IDisposable
	{
		private int ApiVersion;
		private System.IntPtr LocalUserId;
		private System.IntPtr CatalogItemId;

		public void Set(ref GetItemReleaseCountOptions other)
		{
			// Clears earlier allocations before marshalling again, because Set may be called on a
			// struct that was already set.
			Dispose();

			// The ApiVersion value describes this field layout to the native side.
			ApiVersion = 1;
			Helper.Set(other.GetLocalUserId(), ref LocalUserId);
			Helper.Set(other.GetCatalogItemId(), ref CatalogItemId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref LocalUserId);
			Helper.Dispose(ref CatalogItemId);
		}
	}
}
