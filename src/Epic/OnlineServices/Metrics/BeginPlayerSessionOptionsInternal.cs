/*
 * Native layout of the begin-session options: the account id union with its type tag beside it,
 * then the display name, controller type, game session id and server address.
 */
using System;

namespace Epic.OnlineServices.Metrics
{
	internal struct BeginPlayerSessionOptionsInternal : ISettable<BeginPlayerSessionOptions>, IDisposable
	{
		private int m_ApiVersion;
		private MetricsAccountIdType m_AccountIdType_DEPRECATED;
		private BeginPlayerSessionOptionsAccountIdInternal m_AccountId_DEPRECATED;
		private IntPtr m_DisplayName;
		private UserControllerType m_ControllerType;
		private IntPtr m_GameSessionId;
		private IntPtr m_ServerAddress;

		public void Set(ref BeginPlayerSessionOptions other)
		{
			Dispose();

			// Takes the version from MetricsInterface.BeginSessionApiVersion, which is 1.
			m_ApiVersion = MetricsInterface.BeginSessionApiVersion;
			Helper.Set(other.AccountId, ref m_AccountId_DEPRECATED);
			// The union carries no tag, so this records which of its members Set wrote.
			m_AccountIdType_DEPRECATED = other.AccountId.IdType;
			Helper.Set(other.DisplayName, ref m_DisplayName);
			m_ControllerType = other.ControllerType;
			Helper.Set(other.GameSessionId, ref m_GameSessionId);
			Helper.Set(other.ServerAddress, ref m_ServerAddress);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_AccountId_DEPRECATED);
			Helper.Dispose(ref m_DisplayName);
			Helper.Dispose(ref m_GameSessionId);
			Helper.Dispose(ref m_ServerAddress);
		}
	}
}
