/*
 * Lowest and highest port the caller allows for P2P connections.
 */
namespace Epic.OnlineServices.P2P
{
	public struct SetPortRangeOptions
	{
		public ushort MinPort { get; set; }

		public ushort MaxPort { get; set; }
	}
}
