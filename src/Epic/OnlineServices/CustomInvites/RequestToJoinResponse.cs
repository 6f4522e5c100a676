/*
 * Holds a two-valued response as a 32-bit int: Declined is 0, and Accepted takes 1 implicitly.
 */
namespace Epic.OnlineServices.CustomInvites
{
	public enum RequestToJoinResponse : int
	{
		Declined = 0,
		Accepted
	}
}
