/*
 * Native end-session options: the version from MetricsInterface.EndSessionApiVersion, then the
 * account id union with its type tag, which Set records from other.AccountId.IdType since the
 * union has none.
 */
using System;

namespace Epic.OnlineServices.Metrics
{
	internal struct EndPlayerSessionOptionsInternal : ISettable<EndPlayerSessionOptions>, IDisposable
	{
		private int m_ApiVersion;
		private MetricsAccountIdType m_AccountIdType_DEPRECATED;
		private EndPlayerSessionOptionsAccountIdInternal m_AccountId_DEPRECATED;

		public void Set(ref EndPlayerSessionOptions other)
		{
			Dispose();

			m_ApiVersion = MetricsInterface.EndSessionApiVersion;
			Helper.Set(other.AccountId, ref m_AccountId_DEPRECATED);
			m_AccountIdType_DEPRECATED = other.AccountId.IdType;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_AccountId_DEPRECATED);
		}
	}
}
