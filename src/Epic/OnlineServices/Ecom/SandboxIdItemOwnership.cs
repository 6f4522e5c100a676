using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Used to group items by sandbox ID
	/// </summary>
	public struct SandboxIdItemOwnership
	{
		private Utf8String m_SandboxId;
		private Utf8String[] m_ItemIds;

		/// <summary>
		/// Sandbox ID that the items are associated with
		/// </summary>
		public Utf8String SandboxId { get => m_SandboxId; set => m_SandboxId = value; }

		/// <summary>
		/// List of purchased item ids
		/// </summary>
		public Utf8String[] ItemIds { get => m_ItemIds; set => m_ItemIds = value; }
	}

	/// <summary>
	/// This struct is read only out of native memory, which is why it has no Set or Dispose.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SandboxIdItemOwnershipInternal : IGettable<SandboxIdItemOwnership>
	{
		private System.IntPtr m_SandboxId;
		private System.IntPtr m_ItemIds;
		private uint m_ItemIdsCount;

		public void Get(out SandboxIdItemOwnership output)
		{
			output = new SandboxIdItemOwnership();
			// The sandbox id is copied into a managed string. A null pointer gives null.
			Helper.Get(m_SandboxId, out Utf8String? outputSandboxId);
			output.SandboxId = outputSandboxId;
			// Exactly m_ItemIdsCount item ids are read, and each element is treated as a string
			// pointer.
			Helper.Get(m_ItemIds, out Utf8String[]? outputItemIds, m_ItemIdsCount, true);
			output.ItemIds = outputItemIds;
		}
	}
}
