/*
 * Tagged choice of account identifier for beginning a metrics session: either an EpicAccountId or
 * an external string. Each setter stores its value and sets m_AccountIdType, and each getter
 * returns null unless that tag matches, so only the most recently set kind is visible. The
 * implicit operators let callers assign an id or a string directly.
 */
namespace Epic.OnlineServices.Metrics
{
	public struct BeginPlayerSessionOptionsAccountId
	{
		private EpicAccountId m_EpicAccountId;
		private Utf8String m_StringAccount;
		private MetricsAccountIdType m_AccountIdType;

		public EpicAccountId EpicAccount
		{
			get
			{
				if (m_AccountIdType == MetricsAccountIdType.Epic)
				{
					return m_EpicAccountId;
				}

				return null;
			}

			set
			{
				m_EpicAccountId = value;
				m_AccountIdType = MetricsAccountIdType.Epic;
			}
		}

		public Utf8String StringAccount
		{
			get
			{
				if (m_AccountIdType == MetricsAccountIdType.External)
				{
					return m_StringAccount;
				}

				return null;
			}

			set
			{
				m_StringAccount = value;
				m_AccountIdType = MetricsAccountIdType.External;
			}
		}

		public MetricsAccountIdType IdType
		{
			get
			{
				return m_AccountIdType;
			}
		}

		public static implicit operator BeginPlayerSessionOptionsAccountId(EpicAccountId value)
		{
			var result = new BeginPlayerSessionOptionsAccountId();
			result.EpicAccount = value;
			return result;
		}

		public static implicit operator BeginPlayerSessionOptionsAccountId(Utf8String value)
		{
			var result = new BeginPlayerSessionOptionsAccountId();
			result.StringAccount = value;
			return result;
		}

		/// <summary>
		/// Goes through the conversion from string to Utf8String; IdType becomes External and
		/// EpicAccount returns null.
		/// </summary>
		public static implicit operator BeginPlayerSessionOptionsAccountId(string value)
		{
			var result = new BeginPlayerSessionOptionsAccountId();
			result.StringAccount = value;
			return result;
		}
	}
}
