using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Input parameters for the <see cref="Transaction.CopyEntitlementByIndex" /> function.
	/// </summary>
	public struct TransactionCopyEntitlementByIndexOptions
	{
		private uint m_EntitlementIndex;

		/// <summary>
		/// Index of the entitlement to retrieve. Must be in the range provided by <see cref="Transaction.GetEntitlementsCount" />
		/// </summary>
		public uint EntitlementIndex { get => m_EntitlementIndex; set => m_EntitlementIndex = value; }
	}

	/// <summary>
	/// Sequential layout with 8-byte packing keeps the field order and offsets matching the native
	/// options struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct TransactionCopyEntitlementByIndexOptionsInternal : ISettable<TransactionCopyEntitlementByIndexOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private uint m_EntitlementIndex;

		public void Set(ref TransactionCopyEntitlementByIndexOptions other)
		{
			Dispose();

			// The API version tells the native side which struct layout it is reading. Version 1
			// carries only the index.
			m_ApiVersion = 1;
			m_EntitlementIndex = other.EntitlementIndex;
		}

		public void Dispose()
		{
		}
	}
}
