/*
 * Managed snapshot of one user's presence, filled field by field from native memory by
 * InfoInternal.Get. Get starts from default(Info) and then calls each setter in turn. Each private
 * field has a getter and a setter method with the same name, told apart only by parameter count.
 */
namespace Epic.OnlineServices.Presence
{
	public struct Info
	{
		/// <summary>
		/// Status is an enum, copied unchanged from the native struct rather than converted from a
		/// pointer.
		/// </summary>
		private Status status;

		private EpicAccountId userId;

		private Utf8String productId;

		private Utf8String productVersion;

		private Utf8String platform;

		private Utf8String richText;

		/// <summary>
		/// Records returns and stores the array reference itself, not a copy. Changing its elements
		/// therefore changes what every holder of the same Info sees.
		/// </summary>
		private DataRecord[] records;

		private Utf8String statusText;

		private Utf8String statusDetail;

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Status Status()
		{
			return status;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void Status(Status value)
		{
			status = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly EpicAccountId UserId()
		{
			return userId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void UserId(EpicAccountId value)
		{
			userId = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Utf8String ProductId()
		{
			return productId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void ProductId(Utf8String value)
		{
			productId = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Utf8String ProductVersion()
		{
			return productVersion;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void ProductVersion(Utf8String value)
		{
			productVersion = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Utf8String Platform()
		{
			return platform;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void Platform(Utf8String value)
		{
			platform = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Utf8String RichText()
		{
			return richText;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void RichText(Utf8String value)
		{
			richText = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly DataRecord[] Records()
		{
			return records;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void Records(DataRecord[] value)
		{
			records = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Utf8String StatusText()
		{
			return statusText;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void StatusText(Utf8String value)
		{
			statusText = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Utf8String StatusDetail()
		{
			return statusDetail;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void StatusDetail(Utf8String value)
		{
			statusDetail = value;
		}
	}
}
