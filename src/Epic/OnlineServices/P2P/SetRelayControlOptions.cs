/*
 * Managed input choosing the relay control mode for P2P connections.
 */
namespace Epic.OnlineServices.P2P
{
	public struct SetRelayControlOptions
	{
		public RelayControl RelayControl { get; set; }
	}
}
