using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	/// <summary>
	/// Input parameters for the <see cref="ModsInterface.EnumerateMods(ref EnumerateModsOptions, object, OnEnumerateModsCallback)" /> function.
	/// </summary>
	public struct EnumerateModsOptions
	{
		/// <summary>
		/// The Epic Account ID of the user requesting information about the mods.
		/// This is used for mods that may have user-specific components or add-ons.
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>
		/// Mod Enumeration type - either the installed mods or the available ones.
		/// </summary>
		public ModEnumerationType EnumerationType { get; set; }
	}

	/// <summary>
	/// Field order and packing must match the native options struct; the API version field has to
	/// stay first.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct EnumerateModsOptionsInternal : ISettable<EnumerateModsOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private ModEnumerationType m_Type;

		public void Set(ref EnumerateModsOptions other)
		{
			// Frees any native memory left from an earlier Set, so reusing the struct does not
			// leak.
			Dispose();
			// Stamps the version these bindings were written against, so native code reads the
			// fields in this layout.
			m_ApiVersion = ModsInterface.EnumerateModsOptionsApiLatest;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
			m_Type = other.EnumerationType;
		}

		public void Dispose()
		{
			// Only the account id holds native memory; the enumeration type is a plain value and
			// needs no release.
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
