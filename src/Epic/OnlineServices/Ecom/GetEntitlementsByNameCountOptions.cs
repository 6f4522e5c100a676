using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Structure containing information about a entitlement by name to retrieve from cache
	/// @see EOS_Ecom_GetEntitlementsCount
	/// </summary>
	public struct GetEntitlementsByNameCountOptions
	{
		private EpicAccountId localUserId;
		private Utf8String? entitlementName;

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

		/// <summary>
		/// The unique Offer entitlement name to count up. If 'Character Unlock' entitlement name was queried, set this as 'Character Unlock' to retrieve
		/// 'Character Unlock' entitlements count
		/// </summary>
		public readonly Utf8String? GetEntitlementName()
		{
			return entitlementName;
		}

		public void SetEntitlementName(Utf8String? value)
		{
			entitlementName = value;
		}
	}

	/// <summary>
	/// Native layout for the by-name count; ApiVersion must come first and match the version this
	/// struct layout represents.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct GetEntitlementsByNameCountOptionsInternal : ISettable<GetEntitlementsByNameCountOptions>, System.IDisposable
	{
		private int ApiVersion;
		private System.IntPtr LocalUserId;
		private System.IntPtr EntitlementName;

		public void Set(ref GetEntitlementsByNameCountOptions other)
		{
			// Frees any strings from an earlier Set first, so reusing the struct does not leak
			// native memory.
			Dispose();

			// Fixed to 1 because this layout is version 1; a layout change needs a matching
			// version change.
			ApiVersion = 1;
			Helper.Set(other.GetLocalUserId(), ref LocalUserId);
			Helper.Set(other.GetEntitlementName(), ref EntitlementName);
		}

		/// <summary>
		/// Safe to call repeatedly: Set calls it first, and the caller calls it again after the
		/// native call.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref LocalUserId);
			Helper.Dispose(ref EntitlementName);
		}
	}
}
