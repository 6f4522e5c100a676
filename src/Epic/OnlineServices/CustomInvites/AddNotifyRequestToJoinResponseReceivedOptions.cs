/*
 * Holds options for the request-to-join-response-received notification; since the public struct is
 * empty, its sequentially laid-out internal struct carries only an API version that Set fills in.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	/// <summary>
	/// Input parameters for the <see cref="CustomInvitesInterface.AddNotifyRequestToJoinResponseReceived" /> function.
	/// </summary>
	public struct AddNotifyRequestToJoinResponseReceivedOptions
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyRequestToJoinResponseReceivedOptionsInternal : ISettable<AddNotifyRequestToJoinResponseReceivedOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyRequestToJoinResponseReceivedOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		/// <summary>
		/// Nothing to release, because Set allocates nothing.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
