namespace Epic.OnlineServices.Lobby
{
	/// <summary>
	/// Data container for details stored for an instance of a lobby
	/// </summary>
	public struct LobbyDetailsInfo
	{
		/// <summary>
		/// Mirrors LobbyDetailsInfoInternal, where the native ints become bools and the pointer and
		/// count pair becomes an array.
		/// </summary>
		private Utf8String m_LobbyId;
		private ProductUserId m_OwnerId;
		private LobbyPermissionLevel m_PermissionLevel;
		/// <summary>
		/// Unsigned, so it can never go negative; nothing here makes it agree with MaxMembers.
		/// </summary>
		private uint m_AvailableSlots;
		private uint m_MaxMembers;
		/// <summary>
		/// Each flag is read from a native int by Helper.Get rather than marshalled as a bool.
		/// </summary>
		private bool m_AllowInvites;
		private Utf8String m_BucketId;
		private bool m_HostMigrationAllowed;
		private bool m_JoinByIdAllowed;
		private bool m_RtcRoomEnabled;
		private bool m_RequiresInvite;
		private bool m_PresenceEnabled;
		/// <summary>
		/// Built from the native pointer and count, so the length always equals the native count.
		/// </summary>
		private uint[] m_MemberIds;

		/// <summary>
		/// Lobby identifier
		/// </summary>
		public Utf8String LobbyId
		{
			get
			{
				return m_LobbyId;
			}

			set
			{
				m_LobbyId = value;
			}
		}

		/// <summary>
		/// The Product User ID of the current owner of this lobby.
		/// </summary>
		public ProductUserId OwnerId
		{
			get
			{
				return m_OwnerId;
			}

			set
			{
				m_OwnerId = value;
			}
		}

		/// <summary>
		/// Indicator of how this lobby shows up in searches
		/// </summary>
		public LobbyPermissionLevel PermissionLevel
		{
			get
			{
				return m_PermissionLevel;
			}

			set
			{
				m_PermissionLevel = value;
			}
		}

		/// <summary>
		/// Number of open spaces for new players to enter this lobby
		/// </summary>
		public uint AvailableSlots
		{
			get
			{
				return m_AvailableSlots;
			}

			set
			{
				m_AvailableSlots = value;
			}
		}

		/// <summary>
		/// Total number of players allowed in this lobby, including existing members
		/// </summary>
		public uint MaxMembers
		{
			get
			{
				return m_MaxMembers;
			}

			set
			{
				m_MaxMembers = value;
			}
		}

		/// <summary>
		/// Indicates whether invites are allowed for this lobby
		/// </summary>
		public bool AllowInvites
		{
			get
			{
				return m_AllowInvites;
			}

			set
			{
				m_AllowInvites = value;
			}
		}

		/// <summary>
		/// The game-defined bucket of this lobby instance
		/// </summary>
		public Utf8String BucketId
		{
			get
			{
				return m_BucketId;
			}

			set
			{
				m_BucketId = value;
			}
		}

		/// <summary>
		/// Indicates whether this lobby allows host migration
		/// </summary>
		public bool HostMigrationAllowed
		{
			get
			{
				return m_HostMigrationAllowed;
			}

			set
			{
				m_HostMigrationAllowed = value;
			}
		}

		/// <summary>
		/// Indicates whether this lobby can be joined by ID
		/// </summary>
		public bool JoinByIdAllowed
		{
			get
			{
				return m_JoinByIdAllowed;
			}

			set
			{
				m_JoinByIdAllowed = value;
			}
		}

		/// <summary>
		/// Indicates whether this lobby has an RTC room associated with it
		/// </summary>
		public bool RtcRoomEnabled
		{
			get
			{
				return m_RtcRoomEnabled;
			}

			set
			{
				m_RtcRoomEnabled = value;
			}
		}

		/// <summary>
		/// Indicates whether joining this lobby requires an invite
		/// </summary>
		public bool RequiresInvite
		{
			get
			{
				return m_RequiresInvite;
			}

			set
			{
				m_RequiresInvite = value;
			}
		}

		/// <summary>
		/// Indicates whether presence is enabled for this lobby
		/// </summary>
		public bool PresenceEnabled
		{
			get
			{
				return m_PresenceEnabled;
			}

			set
			{
				m_PresenceEnabled = value;
			}
		}

		/// <summary>
		/// Identifiers of the members in this lobby
		/// </summary>
		public uint[] MemberIds
		{
			get
			{
				return m_MemberIds;
			}

			set
			{
				m_MemberIds = value;
			}
		}
	}
}
