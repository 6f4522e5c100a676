namespace Epic.OnlineServices.Sanctions
{
	#region Public Types

	/// <param name="data">A struct containing the fields related to the operation and the caller's provided context data</param>
	public delegate void OnQueryActivePlayerSanctionsCallback(ref QueryActivePlayerSanctionsCallbackInfo data);
	#endregion
}
