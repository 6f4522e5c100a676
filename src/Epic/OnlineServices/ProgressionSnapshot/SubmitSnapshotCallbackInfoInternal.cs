/*
 * Native layout of the submit-snapshot completion data. Get copies the result code and snapshot id
 * unchanged and converts the client data address back to its object.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.ProgressionSnapshot
{
	/// <summary>
	/// Sequential layout with 8-byte packing pins field order and offsets, so the field order must
	/// not change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SubmitSnapshotCallbackInfoInternal : ICallbackInfoInternal, IGettable<SubmitSnapshotCallbackInfo>
	{
		private Result resultCode;

		private uint snapshotId;

		private System.IntPtr clientDataAddress;

		[System.Runtime.CompilerServices.SpecialName]
		public System.IntPtr ClientDataHandle()
		{
			return clientDataAddress;
		}

		public void Get(out SubmitSnapshotCallbackInfo output)
		{
			output = default(SubmitSnapshotCallbackInfo);
			output.ResultCode(resultCode);
			output.SnapshotId(snapshotId);
			Helper.Get(clientDataAddress, out object to);
			output.ClientData(to);
		}
	}
}
