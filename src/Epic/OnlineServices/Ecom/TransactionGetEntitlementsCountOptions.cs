/*
 * Options for counting a transaction's entitlements: the public struct is empty, and the internal
 * struct only carries an API version set to 1.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Input parameters for the <see cref="Transaction.GetEntitlementsCount" /> function.
	/// </summary>
	public struct TransactionGetEntitlementsCountOptions
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct TransactionGetEntitlementsCountOptionsInternal : ISettable<TransactionGetEntitlementsCountOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref TransactionGetEntitlementsCountOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		/// <summary>
		/// Has nothing to free.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
