/*
 * Options for redeeming entitlements: a user ID and an array of entitlement IDs, which Set
 * converts into pointer fields of an internal struct that Dispose later frees.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Input parameters for the <see cref="EcomInterface.RedeemEntitlements" /> function.
	/// </summary>
	public struct RedeemEntitlementsOptions
	{
		private EpicAccountId m_LocalUserId;
		private Utf8String[] m_EntitlementIds;

		public Utf8String[] EntitlementIds { get => m_EntitlementIds; set => m_EntitlementIds = value; }
		public EpicAccountId LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct RedeemEntitlementsOptionsInternal : ISettable<RedeemEntitlementsOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		/// <summary>
		/// The count comes before the array pointer here, unlike in the public struct; this
		/// sequential field order is the memory layout.
		/// </summary>
		private uint m_EntitlementIdCount;
		private System.IntPtr m_EntitlementIds;

		public void Set(ref RedeemEntitlementsOptions other)
		{
			// Disposes the pointers from any earlier Set before they are overwritten.
			Dispose();

			m_ApiVersion = 2;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			// Also writes the array's element count into m_EntitlementIdCount.
			Helper.Set(other.EntitlementIds, ref m_EntitlementIds, out m_EntitlementIdCount, true);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_EntitlementIds);
		}
	}
}
