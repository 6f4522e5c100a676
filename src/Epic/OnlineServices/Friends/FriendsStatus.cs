/*
 * Holds the friendship state as a 32-bit int, numbered 0 through 3 in declaration order.
 */
namespace Epic.OnlineServices.Friends
{
	public enum FriendsStatus : int
	{
		NotFriends = 0,
		Friend,
		InviteSent,
		InviteReceived
	}
}
