namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Wraps a native transaction handle. Entitlements copied out of it are released right after
	/// conversion, but the transaction itself stays alive until Release is called.
	/// </summary>
	public sealed class Transaction : Handle
	{
		public Transaction()
		{
		}

		public Transaction(System.IntPtr innerHandle) : base(innerHandle)
		{
		}

		/// <summary>
		/// Fetches an entitlement from a specific transaction. This external entitlement ID can then be used to query entitlement via the <see cref="Entitlement" /> interface.
		/// </summary>
		/// <param name="options">The options needed to look-up the entitlement</param>
		/// <param name="outEntitlement">The returned entitlement if success.</param>
		/// <returns>
		/// <see cref="Result.Success" /> if entitlement is available,
		/// <see cref="Result.NotFound" /> if the numbered entitlement is not valid for this transaction.
		/// </returns>
		public Result CopyEntitlementByIndex(ref TransactionCopyEntitlementByIndexOptions options, out Entitlement? outEntitlement)
		{
			// The options are marshalled into a native-layout struct so the native call receives
			// the API version along with the index.
			var optionsInternal = new TransactionCopyEntitlementByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outEntitlementPointer = System.IntPtr.Zero;
			var funcResult = Bindings.EOS_Ecom_Transaction_CopyEntitlementByIndex(InnerHandle, ref optionsInternal, out outEntitlementPointer);

			// The native options are disposed once the call returns, because the native side only
			// reads them during the call.
			Helper.Dispose(ref optionsInternal);

			// The native entitlement is converted into a managed copy first. A zero pointer leaves
			// outEntitlement without a value, for example when the result is NotFound.
			Helper.Get<EntitlementInternal, Entitlement>(outEntitlementPointer, out outEntitlement);

			// The native copy is freed only after conversion and only when one was returned, so
			// the managed Entitlement never points into released memory.
			if (outEntitlementPointer != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_Entitlement_Release(outEntitlementPointer);
			}

			return funcResult;
		}

		/// <summary>
		/// Fetches the total number of entitlements bundled with a transaction.
		/// </summary>
		/// <param name="options">Object containing properties needed to get a count of entitlements</param>
		/// <returns>
		/// The number of entitlements in the transaction, 0 or greater.
		/// </returns>
		public uint GetEntitlementsCount(ref TransactionGetEntitlementsCountOptions options)
		{
			// This struct carries nothing but the API version, but the native call still needs it
			// to tell which layout it is reading.
			var optionsInternal = new TransactionGetEntitlementsCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_Transaction_GetEntitlementsCount(InnerHandle, ref optionsInternal);

			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		/// <summary>
		/// Get the originating platform transaction ID.
		/// </summary>
		/// <param name="outBuffer">Receives the platform transaction ID.</param>
		/// <returns>
		/// Result.Success - The returned value in outBuffer is filled with the platform transaction ID.
		/// Result.LimitExceeded - If the buffer was not large enough to contain the contents of the string
		/// </returns>
		public Result GetTransactionId(out Utf8String outBuffer)
		{
			// The buffer size starts at 65 bytes. It is passed by ref, so the native side can
			// write back the size it actually needed, which is how LimitExceeded is reported.
			var outBufferSize = 65;
			var outBufferAddress = Helper.AddAllocation(outBufferSize);
			var funcResult = Bindings.EOS_Ecom_Transaction_GetTransactionId(InnerHandle, outBufferAddress, ref outBufferSize);
			// The string is read back even on failure, so on LimitExceeded outBuffer holds
			// whatever the native side wrote.
			Helper.Get(outBufferAddress, out outBuffer);
			// The native buffer is freed after it has been copied into the managed string.
			Helper.Dispose(ref outBufferAddress);

			return funcResult;
		}

		/// <summary>
		/// Release the memory associated with an <see cref="Transaction" /> object. This must be called on data retrieved from <see cref="CheckoutCallbackInfo" /> when it is finished being used.
		/// </summary>
		public void Release()
		{
			Bindings.EOS_Ecom_Transaction_Release(InnerHandle);
		}
	}
}
