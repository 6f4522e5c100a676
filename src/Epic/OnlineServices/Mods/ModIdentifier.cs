using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	/// <summary>
	/// Data containing the result information for a mod.
	/// </summary>
	public struct ModIdentifier
	{
		/// <summary>
		/// The namespace of this mod.
		/// </summary>
		public Utf8String Namespace { get; set; }

		/// <summary>
		/// The item id of this mod.
		/// </summary>
		public Utf8String ItemId { get; set; }

		/// <summary>
		/// The artifact id of this mod.
		/// </summary>
		public Utf8String ArtifactId { get; set; }

		/// <summary>
		/// The version of this mod.
		/// </summary>
		public Utf8String Version { get; set; }

		/// <summary>
		/// The label of this mod.
		/// </summary>
		public Utf8String Label { get; set; }
	}

	/// <summary>
	/// Layout must match the native mod identifier struct: the version first, then five string
	/// pointers in this order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ModIdentifierInternal : IGettable<ModIdentifier>, ISettable<ModIdentifier>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_Namespace;
		private System.IntPtr m_ItemId;
		private System.IntPtr m_ArtifactId;
		private System.IntPtr m_Version;
		private System.IntPtr m_Label;

		/// <summary>
		/// Copies each native string into managed form, so the result stays valid after the native
		/// struct is released.
		/// </summary>
		public void Get(out ModIdentifier output)
		{
			output = default(ModIdentifier);
			Utf8String __savedNamespace;
			Helper.Get(m_Namespace, out __savedNamespace);
			output.Namespace = __savedNamespace;
			Utf8String __savedItemId;
			Helper.Get(m_ItemId, out __savedItemId);
			output.ItemId = __savedItemId;
			Utf8String __savedArtifactId;
			Helper.Get(m_ArtifactId, out __savedArtifactId);
			output.ArtifactId = __savedArtifactId;
			Utf8String __savedVersion;
			Helper.Get(m_Version, out __savedVersion);
			output.Version = __savedVersion;
			Utf8String __savedLabel;
			Helper.Get(m_Label, out __savedLabel);
			output.Label = __savedLabel;
		}

		public void Set(ref ModIdentifier other)
		{
			// Frees the strings from any earlier Set, so reusing the struct does not leak.
			Dispose();
			// Stamps the identifier version, so native code reads the five string fields in this
			// layout.
			m_ApiVersion = ModsInterface.ModIdentifierApiLatest;
			Helper.Set(other.Namespace, ref m_Namespace);
			Helper.Set(other.ItemId, ref m_ItemId);
			Helper.Set(other.ArtifactId, ref m_ArtifactId);
			Helper.Set(other.Version, ref m_Version);
			Helper.Set(other.Label, ref m_Label);
		}

		/// <summary>
		/// All five strings are native allocations owned by this struct and must be freed together.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_Namespace);
			Helper.Dispose(ref m_ItemId);
			Helper.Dispose(ref m_ArtifactId);
			Helper.Dispose(ref m_Version);
			Helper.Dispose(ref m_Label);
		}
	}
}
