using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	/// <summary>
	/// Input parameters for the <see cref="ModsInterface.UpdateMod(ref UpdateModOptions, object, OnUpdateModCallback)" /> function.
	/// </summary>
	public struct UpdateModOptions
	{
		/// <summary>
		/// The Epic Account ID of the user requesting information about the mods.
		/// This is used for mods that may have user-specific components or add-ons.
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>
		/// Unique identifier of the Mod that the user wishes to install.  This should be provided from a previous mod enumeration callback.
		/// </summary>
		public ModIdentifier? Mod { get; set; }
	}

	/// <summary>
	/// Layout must match the native update options struct, with the API version field first.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct UpdateModOptionsInternal : ISettable<UpdateModOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_ModIdentifier;

		public void Set(ref UpdateModOptions other)
		{
			// Releases memory from any earlier Set before new native copies are made.
			Dispose();
			m_ApiVersion = ModsInterface.UpdateModOptionsApiLatest;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
			// A null Mod is passed on to native code as a zero pointer.
			Helper.Set<ModIdentifier, ModIdentifierInternal>(other.Mod, ref m_ModIdentifier);
		}

		/// <summary>
		/// Frees both the account id and the marshalled identifier strings.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_ModIdentifier);
		}
	}
}
