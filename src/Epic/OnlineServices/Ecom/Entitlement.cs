/*
 * Holds one entitlement as managed values and fills it from native memory. EntitlementInternal
 * mirrors the native struct field by field. Its Get builds a fresh Entitlement by reading three
 * strings through native pointers, turning the int Redeemed flag into a bool, and copying the
 * index and timestamp as they are.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Information about an entitlement
	/// @see Ecom::EOS_Ecom_CopyEntitlementByIndex
	/// @see Ecom::EOS_Ecom_CopyEntitlementById
	/// @see Ecom::EOS_Ecom_CopyEntitlementByNameAndIndex
	/// </summary>
	public struct Entitlement
	{
		private Utf8String? entitlementName;
		private Utf8String? entitlementId;
		private Utf8String? catalogItemId;
		/// <summary>
		/// Copied unchanged from the native ServerIndex; nothing here checks its range.
		/// </summary>
		private int serverIndex;
		private bool redeemed;
		private long endTimestamp;

		/// <summary>
		/// Entitlement name
		/// </summary>
		public readonly Utf8String? GetEntitlementName()
		{
			return entitlementName;
		}

		public void SetEntitlementName(Utf8String? value)
		{
			entitlementName = value;
		}

		/// <summary>
		/// Entitlement Id
		/// </summary>
		public readonly Utf8String? GetEntitlementId()
		{
			return entitlementId;
		}

		public void SetEntitlementId(Utf8String? value)
		{
			entitlementId = value;
		}

		/// <summary>
		/// Catalog item Id associated with this entitlement
		/// </summary>
		public readonly Utf8String? GetCatalogItemId()
		{
			return catalogItemId;
		}

		public void SetCatalogItemId(Utf8String? value)
		{
			catalogItemId = value;
		}

		public readonly int GetServerIndex()
		{
			return serverIndex;
		}

		public void SetServerIndex(int value)
		{
			serverIndex = value;
		}

		public readonly bool GetRedeemed()
		{
			return redeemed;
		}

		public void SetRedeemed(bool value)
		{
			redeemed = value;
		}

		public readonly long GetEndTimestamp()
		{
			return endTimestamp;
		}

		public void SetEndTimestamp(long value)
		{
			endTimestamp = value;
		}
	}

	/// <summary>
	/// Field order, types and Pack = 8 must match the native struct, because its memory is read
	/// directly through this layout. Adding, reordering or resizing a field shifts every later one.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct EntitlementInternal : IGettable<Entitlement>
	{
		private int ApiVersion;
		private System.IntPtr EntitlementName;
		private System.IntPtr EntitlementId;
		private System.IntPtr CatalogItemId;
		private int ServerIndex;
		private int Redeemed;
		private long EndTimestamp;

		/// <summary>
		/// ApiVersion is read from native memory but not copied, so the managed value carries no
		/// version.
		/// </summary>
		public void Get(out Entitlement output)
		{
			output = new Entitlement();
			Utf8String? EntitlementNameOut;
			Helper.Get(EntitlementName, out EntitlementNameOut);
			output.SetEntitlementName(EntitlementNameOut);
			Utf8String? EntitlementIdOut;
			Helper.Get(EntitlementId, out EntitlementIdOut);
			output.SetEntitlementId(EntitlementIdOut);
			Utf8String? CatalogItemIdOut;
			Helper.Get(CatalogItemId, out CatalogItemIdOut);
			output.SetCatalogItemId(CatalogItemIdOut);
			output.SetServerIndex(ServerIndex);
			bool RedeemedOut;
			// The native flag is an int; Helper.Get turns it into a bool before it is stored.
			Helper.Get(Redeemed, out RedeemedOut);
			output.SetRedeemed(RedeemedOut);
			output.SetEndTimestamp(EndTimestamp);
		}
	}
}
