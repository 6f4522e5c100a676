/*
 * Wraps the account id whose metrics session MetricsInterface.EndPlayerSession ends.
 */
namespace Epic.OnlineServices.Metrics
{
	public struct EndPlayerSessionOptions
	{
		private EndPlayerSessionOptionsAccountId m_AccountId;

		public EndPlayerSessionOptionsAccountId AccountId
		{
			get
			{
				return m_AccountId;
			}

			set
			{
				m_AccountId = value;
			}
		}
	}
}
