/*
 * Options for registering the send-custom-native-invite-requested notification; the public struct
 * has no fields, so Set only writes API version 1 into the internal struct's single field.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	/// <summary>
	/// Input parameters for the <see cref="CustomInvitesInterface.AddNotifySendCustomNativeInviteRequested" /> function.
	/// </summary>
	public struct AddNotifySendCustomNativeInviteRequestedOptions
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifySendCustomNativeInviteRequestedOptionsInternal : ISettable<AddNotifySendCustomNativeInviteRequestedOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifySendCustomNativeInviteRequestedOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		/// <summary>
		/// Empty, because this struct stores no pointers to free.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
