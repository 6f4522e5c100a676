using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	/// <summary>
	/// Input parameters for the <see cref="ModsInterface.InstallMod(ref InstallModOptions, object, OnInstallModCallback)" /> function.
	/// </summary>
	public struct InstallModOptions
	{
		/// <summary>
		/// The Epic Account ID of the user requesting information about the mods.
		/// This is used for mods that may have user-specific components or add-ons.
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>
		/// The unique identifier of the Mod that the user wishes to install.
		/// </summary>
		public ModIdentifier? Mod { get; set; }

		/// <summary>
		/// Whether the Mod is enabled once it is installed.
		/// </summary>
		public bool IsEnabled { get; set; }
	}

	/// <summary>
	/// Layout must match the native install options struct, with the API version field first.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct InstallModOptionsInternal : ISettable<InstallModOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_ModIdentifier;
		/// <summary>
		/// Held as an int because the native side expects a 32-bit flag, not a managed bool.
		/// </summary>
		private int m_IsEnabled;

		public void Set(ref InstallModOptions other)
		{
			// Releases memory from any earlier Set before new native copies are made.
			Dispose();
			m_ApiVersion = ModsInterface.InstallModOptionsApiLatest;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
			Helper.Set<ModIdentifier, ModIdentifierInternal>(other.Mod, ref m_ModIdentifier);
			// Converts the bool to the int flag the native struct expects.
			Helper.Set(other.IsEnabled, ref m_IsEnabled);
		}

		/// <summary>
		/// Frees the account id and the marshalled mod identifier; the enabled flag owns no memory.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_ModIdentifier);
		}
	}
}
