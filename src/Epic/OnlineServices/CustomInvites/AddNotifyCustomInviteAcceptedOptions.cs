/*
 * Options for registering the custom-invite-accepted notification; the public struct is empty, so
 * the sequentially laid-out internal struct only holds an API version.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	/// <summary>
	/// Input parameters for the <see cref="CustomInvitesInterface.AddNotifyCustomInviteAccepted" /> function.
	/// </summary>
	public struct AddNotifyCustomInviteAcceptedOptions
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyCustomInviteAcceptedOptionsInternal : ISettable<AddNotifyCustomInviteAcceptedOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyCustomInviteAcceptedOptions other)
		{
			Dispose();

			// Set always writes version 1, whatever the input holds.
			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
