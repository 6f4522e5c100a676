namespace Epic.OnlineServices.Ecom
{
	public struct ItemOwnership
	{
		/// <summary>The id of the catalog item that ownership information is provided for</summary>
		public Utf8String ItemId { get; set; }

		/// <summary>Status of the ownership query</summary>
		public OwnershipStatus OwnershipStatus { get; set; }
	}

	/// <summary>
	/// Read-only mirror filled by the SDK; Get copies the native string into a managed value.
	/// </summary>
	internal struct ItemOwnershipInternal : IGettable<ItemOwnership>
	{
		private int m_ApiVersion;
		private System.IntPtr m_Id;
		private OwnershipStatus m_OwnershipStatus;

		public void Get(out ItemOwnership output)
		{
			output = new ItemOwnership();
			Utf8String funcResultId;
			// The item id is read from native memory now, since the pointer need not remain valid
			// once the callback returns.
			Helper.Get(m_Id, out funcResultId);
			output.ItemId = funcResultId;
			output.OwnershipStatus = m_OwnershipStatus;
		}
	}
}
