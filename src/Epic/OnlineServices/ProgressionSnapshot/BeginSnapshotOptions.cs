/*
 * Managed input carrying the ProductUserId of the local user when a progression snapshot is begun.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	public struct BeginSnapshotOptions
	{
		private ProductUserId m_LocalUserId;

		public ProductUserId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}
	}
}
