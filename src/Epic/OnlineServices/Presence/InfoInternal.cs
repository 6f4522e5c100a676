/*
 * Read-only native view of presence info. Get copies the status enum directly and converts each
 * pointer field into its managed counterpart inside a fresh Info. The struct implements only
 * IGettable and has no Dispose, so it never releases the memory it reads.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Presence
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct InfoInternal : IGettable<Info>
	{
		private int apiVersion;

		private Status status;

		private System.IntPtr userId;

		private System.IntPtr productId;

		private System.IntPtr productVersion;

		private System.IntPtr platform;

		private System.IntPtr richText;

		/// <summary>
		/// recordsCount is the element count that Helper.Get uses to read the DataRecordInternal
		/// array at records, so the two fields must describe the same array.
		/// </summary>
		private int recordsCount;

		private System.IntPtr records;

		private System.IntPtr statusText;

		private System.IntPtr statusDetail;

		public void Get(out Info output)
		{
			output = default(Info);
			output.Status(status);
			Helper.Get<EpicAccountId>(userId, out var to);
			output.UserId(to);
			Helper.Get(productId, out Utf8String to2);
			output.ProductId(to2);
			Helper.Get(productVersion, out Utf8String to3);
			output.ProductVersion(to3);
			Helper.Get(platform, out Utf8String to4);
			output.Platform(to4);
			Helper.Get(richText, out Utf8String to5);
			output.RichText(to5);
			Helper.Get<DataRecordInternal, DataRecord>(records, out DataRecord[] to6, recordsCount, false);
			output.Records(to6);
			Helper.Get(statusText, out Utf8String to7);
			output.StatusText(to7);
			Helper.Get(statusDetail, out Utf8String to8);
			output.StatusDetail(to8);
		}
	}
}
