/*
 * Builds the native options for registering join-game-accepted notifications; the managed options
 * carry nothing, so Set only writes version 2.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Presence
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AddNotifyJoinGameAcceptedOptionsInternal : ISettable<AddNotifyJoinGameAcceptedOptions>, IDisposable
	{
		private int apiVersion;

		public void Set(ref AddNotifyJoinGameAcceptedOptions other)
		{
			Dispose();
			apiVersion = 2;
		}

		public void Dispose()
		{
		}
	}
}
