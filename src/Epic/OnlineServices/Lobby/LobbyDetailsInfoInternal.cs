/*
 * Converts the native lobby details layout into the public LobbyDetailsInfo value. Get starts from
 * a default output and turns each pointer field into a Utf8String or ProductUserId through
 * Helper.Get. It converts the int flags to bools, copies the enum and the counts unchanged, and
 * reads the member ID array using its paired count field. The struct only reads: it has no
 * Dispose, so nothing here releases the pointers it reads from.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsInfoInternal : IGettable<LobbyDetailsInfo>
	{
		private int m_ApiVersion;
		private IntPtr m_LobbyId;
		private IntPtr m_OwnerId;
		private LobbyPermissionLevel m_PermissionLevel;
		private uint m_AvailableSlots;
		private uint m_MaxMembers;
		/// <summary>
		/// The flags are stored as ints and converted to bools in Get. Keep the int width, because
		/// the Sequential layout fixes each field's offset by declaration order and size.
		/// </summary>
		private int m_AllowInvites;
		private IntPtr m_BucketId;
		private int m_HostMigrationAllowed;
		private int m_JoinByIdAllowed;
		private int m_RtcRoomEnabled;
		private int m_RequiresInvite;
		private int m_PresenceEnabled;
		private IntPtr m_MemberIds;
		/// <summary>
		/// This is the number of entries at m_MemberIds, and Get passes it as the array length. For
		/// example, a count of 3 asks Helper.Get for three uint values, so the count and the
		/// pointer must describe the same block.
		/// </summary>
		private uint m_MemberIdsCount;

		public void Get(out LobbyDetailsInfo output)
		{
			output = default;
			Utf8String funcResultLobbyId;
			Helper.Get(m_LobbyId, out funcResultLobbyId);
			output.LobbyId = funcResultLobbyId;
			ProductUserId funcResultOwnerId;
			Helper.Get(m_OwnerId, out funcResultOwnerId);
			output.OwnerId = funcResultOwnerId;
			output.PermissionLevel = m_PermissionLevel;
			output.AvailableSlots = m_AvailableSlots;
			output.MaxMembers = m_MaxMembers;
			bool funcResultAllowInvites;
			Helper.Get(m_AllowInvites, out funcResultAllowInvites);
			output.AllowInvites = funcResultAllowInvites;
			Utf8String funcResultBucketId;
			Helper.Get(m_BucketId, out funcResultBucketId);
			output.BucketId = funcResultBucketId;
			bool funcResultHostMigrationAllowed;
			Helper.Get(m_HostMigrationAllowed, out funcResultHostMigrationAllowed);
			output.HostMigrationAllowed = funcResultHostMigrationAllowed;
			bool funcResultJoinByIdAllowed;
			Helper.Get(m_JoinByIdAllowed, out funcResultJoinByIdAllowed);
			output.JoinByIdAllowed = funcResultJoinByIdAllowed;
			bool funcResultRtcRoomEnabled;
			Helper.Get(m_RtcRoomEnabled, out funcResultRtcRoomEnabled);
			output.RtcRoomEnabled = funcResultRtcRoomEnabled;
			bool funcResultRequiresInvite;
			Helper.Get(m_RequiresInvite, out funcResultRequiresInvite);
			output.RequiresInvite = funcResultRequiresInvite;
			bool funcResultPresenceEnabled;
			Helper.Get(m_PresenceEnabled, out funcResultPresenceEnabled);
			output.PresenceEnabled = funcResultPresenceEnabled;
			uint[] funcResultMemberIds;
			Helper.Get(m_MemberIds, out funcResultMemberIds, m_MemberIdsCount, false);
			output.MemberIds = funcResultMemberIds;
		}
	}
}
