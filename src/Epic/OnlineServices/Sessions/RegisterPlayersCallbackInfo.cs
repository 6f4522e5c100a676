/*
 * Managed completion data for player registration, holding a result code, client data and two
 * ProductUserId arrays for registered and sanctioned players; GetResultCode always returns a
 * value.
 */
namespace Epic.OnlineServices.Sessions
{
	public struct RegisterPlayersCallbackInfo : ICallbackInfo
	{
		public global::Epic.OnlineServices.Result ResultCode { get; set; }

		public object ClientData { get; set; }

		public global::Epic.OnlineServices.ProductUserId[] RegisteredPlayers { get; set; }

		public global::Epic.OnlineServices.ProductUserId[] SanctionedPlayers { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		public global::Epic.OnlineServices.Result? GetResultCode()
		{
			return ResultCode;
		}
	}
}
