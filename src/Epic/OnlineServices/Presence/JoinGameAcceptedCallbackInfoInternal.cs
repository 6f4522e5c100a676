/*
 * Native layout of the join-game-accepted callback data. Get converts the client data address back
 * to its object, the join info pointer to a Utf8String and both account pointers to EpicAccountId.
 * It copies the UI event id unchanged.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Presence
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct JoinGameAcceptedCallbackInfoInternal : ICallbackInfoInternal, IGettable<JoinGameAcceptedCallbackInfo>
	{
		private System.IntPtr clientDataAddress;

		private System.IntPtr joinInfo;

		private System.IntPtr localUserId;

		private System.IntPtr targetUserId;

		private ulong uiEventId;

		/// <summary>
		/// Exposes the raw client data address, before any conversion, for the
		/// ICallbackInfoInternal interface.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public System.IntPtr ClientDataHandle()
		{
			return clientDataAddress;
		}

		public void Get(out JoinGameAcceptedCallbackInfo output)
		{
			output = default(JoinGameAcceptedCallbackInfo);
			Helper.Get(clientDataAddress, out object to);
			output.ClientData(to);
			Helper.Get(joinInfo, out Utf8String to2);
			output.JoinInfo(to2);
			Helper.Get<EpicAccountId>(localUserId, out var to3);
			output.LocalUserId(to3);
			Helper.Get<EpicAccountId>(targetUserId, out var to4);
			output.TargetUserId(to4);
			output.UiEventId(uiEventId);
		}
	}
}
