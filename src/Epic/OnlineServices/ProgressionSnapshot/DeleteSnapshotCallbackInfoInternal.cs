/*
 * Native layout of the delete-snapshot completion data. Get copies the result code directly,
 * converts the user pointer to a ProductUserId and turns the client data address back into its
 * object.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.ProgressionSnapshot
{
	/// <summary>
	/// Sequential layout with 8-byte packing fixes the field order and offsets native code writes,
	/// so the fields must not be reordered.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct DeleteSnapshotCallbackInfoInternal : ICallbackInfoInternal, IGettable<DeleteSnapshotCallbackInfo>
	{
		private Result resultCode;

		private System.IntPtr localUserId;

		private System.IntPtr clientDataAddress;

		[System.Runtime.CompilerServices.SpecialName]
		public System.IntPtr ClientDataHandle()
		{
			return clientDataAddress;
		}

		public void Get(out DeleteSnapshotCallbackInfo output)
		{
			output = default(DeleteSnapshotCallbackInfo);
			output.ResultCode(resultCode);
			Helper.Get<ProductUserId>(localUserId, out var to);
			output.LocalUserId(to);
			Helper.Get(clientDataAddress, out object to2);
			output.ClientData(to2);
		}
	}
}
