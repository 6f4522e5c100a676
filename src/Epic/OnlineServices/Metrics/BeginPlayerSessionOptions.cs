namespace Epic.OnlineServices.Metrics
{
	/// <summary>
	/// Input parameters for the <see cref="MetricsInterface.BeginPlayerSession(ref BeginPlayerSessionOptions)" /> Function.
	/// </summary>
	public struct BeginPlayerSessionOptions
	{
		/// <summary>
		/// Account ID of the player.
		/// </summary>
		public BeginPlayerSessionOptionsAccountId AccountId { get; set; }

		/// <summary>
		/// The display name of the player.
		/// </summary>
		public Utf8String DisplayName { get; set; }

		/// <summary>
		/// The player's controller type.
		/// </summary>
		public UserControllerType ControllerType { get; set; }

		/// <summary>
		/// The unique id for the game session the user is part of.
		/// </summary>
		public Utf8String GameSessionId { get; set; }

		/// <summary>
		/// The address of the server the player is connected to.
		/// </summary>
		public Utf8String ServerAddress { get; set; }
	}
}
