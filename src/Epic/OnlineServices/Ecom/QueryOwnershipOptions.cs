using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Input parameters for the <see cref="EcomInterface.QueryOwnership" /> function.
	/// </summary>
	public struct QueryOwnershipOptions
	{
		/// <summary>
		/// The EpicAccount ID of the user whose ownership information is being queried
		/// </summary>
		private EpicAccountId m_LocalUserId;

		/// <summary>
		/// Array of catalog item IDs to check ownership of
		/// </summary>
		private Utf8String[] m_CatalogItemIds;

		/// <summary>
		/// Catalog namespace to check ownership of, NULL to indicate the sandbox ID specified when the SDK was initialized
		/// </summary>
		private Utf8String m_CatalogNamespace;

		/// <summary>
		/// The EpicAccount ID of the user whose ownership information is being queried
		/// </summary>
		public EpicAccountId LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }

		/// <summary>
		/// Array of catalog item IDs to check ownership of
		/// </summary>
		public Utf8String[] CatalogItemIds { get => m_CatalogItemIds; set => m_CatalogItemIds = value; }

		/// <summary>
		/// Catalog namespace to check ownership of, NULL to indicate the sandbox ID specified when the SDK was initialized
		/// </summary>
		public Utf8String CatalogNamespace { get => m_CatalogNamespace; set => m_CatalogNamespace = value; }
	}

	/// <summary>
	/// In the native layout, the catalog item array and its count come before the namespace
	/// pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryOwnershipOptionsInternal : ISettable<QueryOwnershipOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_CatalogItemIds;
		private uint m_CatalogItemIdCount;
		private System.IntPtr m_CatalogNamespace;

		public void Set(ref QueryOwnershipOptions other)
		{
			// Set disposes first, so setting the options again frees the strings that were built
			// before.
			Dispose();

			// Version 2 matches the layout that includes the catalog namespace field.
			m_ApiVersion = 2;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			// The count comes from the array length, for example four catalog ids give a count of
			// 4.
			Helper.Set(other.CatalogItemIds, ref m_CatalogItemIds, out m_CatalogItemIdCount, true);
			// A null namespace is passed on as a null pointer. Per the field's own note, that
			// means the sandbox ID given at initialization.
			Helper.Set(other.CatalogNamespace, ref m_CatalogNamespace);
		}

		public void Dispose()
		{
			// All three native allocations that Set made are freed here.
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_CatalogItemIds);
			Helper.Dispose(ref m_CatalogNamespace);
		}
	}
}
