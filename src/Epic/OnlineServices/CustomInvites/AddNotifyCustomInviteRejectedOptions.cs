/*
 * Registration options for the custom-invite-rejected notification; the internal struct mirrors an
 * empty public struct and holds just an API version, set to 1.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	/// <summary>
	/// Input parameters for the <see cref="CustomInvitesInterface.AddNotifyCustomInviteRejected" /> function.
	/// </summary>
	public struct AddNotifyCustomInviteRejectedOptions
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyCustomInviteRejectedOptionsInternal : ISettable<AddNotifyCustomInviteRejectedOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyCustomInviteRejectedOptions other)
		{
			// Dispose frees nothing here, so this call has no effect.
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
