using System;

namespace Epic.OnlineServices.Sanctions
{
	public struct PlayerSanction
	{
		#region Properties

		/// <summary>
		/// Time that this user was sanctioned.
		/// </summary>
		public long TimePlaced { get; set; }

		/// <summary>
		/// The reference identifier of the sanction.
		/// </summary>
		public Utf8String ReferenceId { get; set; }

		/// <summary>
		/// The time when the user's sanction expires.
		/// </summary>
		public long TimeExpires { get; set; }

		/// <summary>
		/// The action taken against the user
		/// </summary>
		public Utf8String Action { get; set; }
		#endregion
	}

	/// <summary>
	/// Native sanction record; the times are copied as raw 64-bit values and the strings are copied
	/// into managed memory.
	/// </summary>
	internal struct PlayerSanctionInternal : IGettable<PlayerSanction>
	{
		#region Fields

		private int m_ApiVersion;

		private long m_TimePlaced;

		private IntPtr m_ReferenceId;

		private long m_TimeExpires;

		private IntPtr m_Action;
		#endregion

		#region Methods

		/// <summary>
		/// Must run before the native record is released, since the string pointers refer to memory
		/// the record owns.
		/// </summary>
		public void Get(out PlayerSanction output)
		{
			output = default(PlayerSanction);
			output.TimePlaced = m_TimePlaced;
			Utf8String ReferenceIdExternal;
			Helper.Get(m_ReferenceId, out ReferenceIdExternal);
			output.ReferenceId = ReferenceIdExternal;
			output.TimeExpires = m_TimeExpires;
			Utf8String ActionExternal;
			Helper.Get(m_Action, out ActionExternal);
			output.Action = ActionExternal;
		}
		#endregion
	}
}
