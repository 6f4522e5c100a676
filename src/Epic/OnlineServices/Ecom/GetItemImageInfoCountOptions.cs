using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Data containing item image information to retrieve from cache.
	/// </summary>
	public struct GetItemImageInfoCountOptions
	{
		private EpicAccountId localUserId;
		private Utf8String? catalogItemId;

		/// <summary>
		/// The Epic Account Services Account ID that has retrieved the ecom item's info.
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
		/// The ecom item's ID.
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
	internal struct GetItemImageInfoCountOptionsInternal : ISettable<GetItemImageInfoCountOptions>, System.IDisposable
	{
		private int ApiVersion;
		private System.IntPtr LocalUserId;
		private System.IntPtr CatalogItemId;

		public void Set(ref GetItemImageInfoCountOptions other)
		{
			// Releases pointers from any earlier Set so that a second Set does not leak them.
			Dispose();

			// Version 1 describes this three-field layout; keep the two in step.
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
