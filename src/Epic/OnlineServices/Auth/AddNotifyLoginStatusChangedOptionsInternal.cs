using System;

namespace Epic.OnlineServices.Auth
{
	/// <summary>
	/// Input parameters for the <see cref="AuthInterface.AddNotifyLoginStatusChanged" /> function.
	/// </summary>
	/// <seealso cref="AuthInterface.AddNotifyLoginStatusChanged" />
	/// <seealso cref="AuthInterface.RemoveNotifyLoginStatusChanged" />
	internal struct AddNotifyLoginStatusChangedOptionsInternal : ISettable<AddNotifyLoginStatusChangedOptions>, IDisposable
	{
		private int m_ApiVersion;

		/// <summary>
		/// Only the version is sent; the options carry no other fields.
		/// </summary>
		public void Set(ref AddNotifyLoginStatusChangedOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
		}

		/// <summary>
		/// Nothing is allocated by Set, so there is nothing to free.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
