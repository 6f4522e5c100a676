using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	/// <summary>
	/// Struct containing an array of mods.
	/// </summary>
	public struct ModInfo
	{
		/// <summary>
		/// The mods.
		/// </summary>
		public ModIdentifier[] Mods { get; set; }

		/// <summary>
		///  Mod Enumeration type for which these mod identifiers were retrieved.
		/// </summary>
		public ModEnumerationType EnumerationType { get; set; }
	}

	/// <summary>
	/// Layout must match the native mod list struct; the count comes before the array pointer it
	/// describes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ModInfoInternal : IGettable<ModInfo>
	{
		private int m_ApiVersion;
		private int m_ModCount;
		private System.IntPtr m_Mods;
		private ModEnumerationType m_Type;

		public void Get(out ModInfo output)
		{
			output = default(ModInfo);
			ModIdentifier[] __savedMods;
			// Reads exactly m_ModCount identifiers from the native array; a zero count yields an
			// empty list.
			Helper.Get<ModIdentifierInternal, ModIdentifier>(m_Mods, out __savedMods, m_ModCount, false);
			output.Mods = __savedMods;
			output.EnumerationType = m_Type;
		}
	}
}
