/*
 * Wraps a native ecommerce handle and passes each call through Bindings. Every method copies its
 * managed options into a matching Internal struct with Set, passes it by ref, and disposes it
 * right after the native call returns. The methods come in three kinds. Copy methods read a native
 * result into a managed value and then release the native copy. Count methods return the native
 * uint unchanged. Checkout, query and redeem methods return nothing; they register the caller's
 * delegate and client data with Helper.AddCallback so the native side can report back later
 * through a fixed internal callback. The only state used is InnerHandle, which every native call
 * receives first.
 */
namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// The IntPtr constructor adopts an existing native pointer, and every method below passes
	/// InnerHandle on to Bindings without checking it.
	/// </summary>
	public sealed class EcomInterface : Handle
	{
		public EcomInterface()
		{
		}

		public EcomInterface(System.IntPtr innerHandle) : base(innerHandle)
		{
		}

		/// <summary>
		/// Starts an asynchronous checkout and returns at once. The outcome reaches
		/// completionDelegate later, along with clientData, through
		/// OnCheckoutCallbackInternalImplementation.
		/// </summary>
		public void Checkout(ref CheckoutOptions options, object clientData, OnCheckoutCallback completionDelegate)
		{
			// This check runs before any options are converted or any callback is registered, so a
			// null delegate throws without leaving allocations or a registration behind.
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new CheckoutOptionsInternal();
			optionsInternal.Set(ref options);

			var clientDataAddress = System.IntPtr.Zero;
			// Stores clientData and completionDelegate and yields an address for them. Only that
			// address crosses to native code, and the internal callback uses it to find the pair
			// again when the operation completes.
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);

			// The delegate passed here comes from the static GetCallbackDelegate, not from the
			// caller, so native code only ever calls that one shared entry point.
			Bindings.EOS_Ecom_Checkout(InnerHandle, ref optionsInternal, clientDataAddress, OnCheckoutCallbackInternalImplementation.GetCallbackDelegate());
			// Frees the memory that Set allocated for the options. Because this runs right after
			// the native call returns, the converted options only need to stay valid for the
			// length of that call.
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Copies one entitlement out of native memory into a managed value. The native Result is
		/// returned whether or not a value came back.
		/// </summary>
		public Result CopyEntitlementById(ref CopyEntitlementByIdOptions options, out Entitlement? outEntitlement)
		{
			var optionsInternal = new CopyEntitlementByIdOptionsInternal();
			optionsInternal.Set(ref options);

			var outEntitlementAddress = System.IntPtr.Zero;

			// On return, outEntitlementAddress either points to a native struct that this method
			// must release or stays zero.
			var funcResult = Bindings.EOS_Ecom_CopyEntitlementById(InnerHandle, ref optionsInternal, out outEntitlementAddress);
			Helper.Dispose(ref optionsInternal);

			// The managed Entitlement is built while the native memory is still alive, because
			// EntitlementInternal.Get reads its strings through pointers held in that memory.
			// Releasing first would make those reads touch freed memory.
			Helper.Get<EntitlementInternal, Entitlement>(outEntitlementAddress, out outEntitlement);

			// Release is skipped when the address is zero, so a call that returns no struct makes
			// no release call.
			if (outEntitlementAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_Entitlement_Release(outEntitlementAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// Same convert, call, copy and release steps as CopyEntitlementById; only the options type
		/// and the native function differ.
		/// </summary>
		public Result CopyEntitlementByIndex(ref CopyEntitlementByIndexOptions options, out Entitlement? outEntitlement)
		{
			var optionsInternal = new CopyEntitlementByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outEntitlementAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyEntitlementByIndex(InnerHandle, ref optionsInternal, out outEntitlementAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<EntitlementInternal, Entitlement>(outEntitlementAddress, out outEntitlement);

			if (outEntitlementAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_Entitlement_Release(outEntitlementAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// Follows the same copy-then-release order as the other entitlement copies, with its own
		/// options and native function.
		/// </summary>
		public Result CopyEntitlementByNameAndIndex(ref CopyEntitlementByNameAndIndexOptions options, out Entitlement? outEntitlement)
		{
			var optionsInternal = new CopyEntitlementByNameAndIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outEntitlementAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyEntitlementByNameAndIndex(InnerHandle, ref optionsInternal, out outEntitlementAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<EntitlementInternal, Entitlement>(outEntitlementAddress, out outEntitlement);

			if (outEntitlementAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_Entitlement_Release(outEntitlementAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// Copies one catalog item the same way, converting through CatalogItemInternal and freeing
		/// the native copy with EOS_Ecom_CatalogItem_Release only after conversion.
		/// </summary>
		public Result CopyItemById(ref CopyItemByIdOptions options, out CatalogItem? outItem)
		{
			var optionsInternal = new CopyItemByIdOptionsInternal();
			optionsInternal.Set(ref options);

			var outItemAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyItemById(InnerHandle, ref optionsInternal, out outItemAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<CatalogItemInternal, CatalogItem>(outItemAddress, out outItem);

			if (outItemAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_CatalogItem_Release(outItemAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// Image info is converted through KeyImageInfoInternal and freed with
		/// EOS_Ecom_KeyImageInfo_Release. CopyOfferImageInfoByIndex uses the same release.
		/// </summary>
		public Result CopyItemImageInfoByIndex(ref CopyItemImageInfoByIndexOptions options, out KeyImageInfo? outImageInfo)
		{
			var optionsInternal = new CopyItemImageInfoByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outImageInfoAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyItemImageInfoByIndex(InnerHandle, ref optionsInternal, out outImageInfoAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<KeyImageInfoInternal, KeyImageInfo>(outImageInfoAddress, out outImageInfo);

			if (outImageInfoAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_KeyImageInfo_Release(outImageInfoAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// Release data follows the same pattern, freed with EOS_Ecom_CatalogRelease_Release once
		/// CatalogReleaseInternal has been read.
		/// </summary>
		public Result CopyItemReleaseByIndex(ref CopyItemReleaseByIndexOptions options, out CatalogRelease? outRelease)
		{
			var optionsInternal = new CopyItemReleaseByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outReleaseAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyItemReleaseByIndex(InnerHandle, ref optionsInternal, out outReleaseAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<CatalogReleaseInternal, CatalogRelease>(outReleaseAddress, out outRelease);

			if (outReleaseAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_CatalogRelease_Release(outReleaseAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// Unlike the struct copies, this result is a string written into a buffer the method
		/// allocates itself, so no native release call follows.
		/// </summary>
		public Result CopyLastRedeemEntitlementsResultByIndex(ref CopyLastRedeemEntitlementsResultByIndexOptions options, out Utf8String outId)
		{
			var optionsInternal = new CopyLastRedeemEntitlementsResultByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			// The size starts at 33 and is passed by ref. The native function therefore receives
			// the buffer's capacity and may write a different length back.
			var outIdAddressSize = 33;
			// The buffer from Helper.AddAllocation belongs to this method. It is freed with
			// Helper.Dispose after its text has been read.
			var outIdAddress = Helper.AddAllocation(outIdAddressSize);

			var funcResult = Bindings.EOS_Ecom_CopyLastRedeemEntitlementsResultByIndex(InnerHandle, ref optionsInternal, outIdAddress, ref outIdAddressSize);
			Helper.Dispose(ref optionsInternal);

			// The text must be read into outId before the Dispose below frees the buffer.
			Helper.Get(outIdAddress, out outId);
			Helper.Dispose(ref outIdAddress);

			return funcResult;
		}

		/// <summary>
		/// Handles its buffer exactly like CopyLastRedeemEntitlementsResultByIndex, with the same
		/// starting size of 33 and its own native function.
		/// </summary>
		public Result CopyLastRedeemedEntitlementByIndex(ref CopyLastRedeemedEntitlementByIndexOptions options, out Utf8String outId)
		{
			var optionsInternal = new CopyLastRedeemedEntitlementByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outIdAddressSize = 33;
			var outIdAddress = Helper.AddAllocation(outIdAddressSize);

			var funcResult = Bindings.EOS_Ecom_CopyLastRedeemedEntitlementByIndex(InnerHandle, ref optionsInternal, outIdAddress, ref outIdAddressSize);
			Helper.Dispose(ref optionsInternal);

			Helper.Get(outIdAddress, out outId);
			Helper.Dispose(ref outIdAddress);

			return funcResult;
		}

		/// <summary>
		/// Offers are converted through CatalogOfferInternal and freed with
		/// EOS_Ecom_CatalogOffer_Release. CopyOfferByIndex below differs only in its options and
		/// native function.
		/// </summary>
		public Result CopyOfferById(ref CopyOfferByIdOptions options, out CatalogOffer? outOffer)
		{
			var optionsInternal = new CopyOfferByIdOptionsInternal();
			optionsInternal.Set(ref options);

			var outOfferAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyOfferById(InnerHandle, ref optionsInternal, out outOfferAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<CatalogOfferInternal, CatalogOffer>(outOfferAddress, out outOffer);

			if (outOfferAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_CatalogOffer_Release(outOfferAddress);
			}

			return funcResult;
		}

		public Result CopyOfferByIndex(ref CopyOfferByIndexOptions options, out CatalogOffer? outOffer)
		{
			var optionsInternal = new CopyOfferByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outOfferAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyOfferByIndex(InnerHandle, ref optionsInternal, out outOfferAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<CatalogOfferInternal, CatalogOffer>(outOfferAddress, out outOffer);

			if (outOfferAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_CatalogOffer_Release(outOfferAddress);
			}

			return funcResult;
		}

		public Result CopyOfferImageInfoByIndex(ref CopyOfferImageInfoByIndexOptions options, out KeyImageInfo? outImageInfo)
		{
			var optionsInternal = new CopyOfferImageInfoByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outImageInfoAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyOfferImageInfoByIndex(InnerHandle, ref optionsInternal, out outImageInfoAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<KeyImageInfoInternal, KeyImageInfo>(outImageInfoAddress, out outImageInfo);

			if (outImageInfoAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_KeyImageInfo_Release(outImageInfoAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// Copies an item reached through an offer. Conversion and release match CopyItemById.
		/// </summary>
		public Result CopyOfferItemByIndex(ref CopyOfferItemByIndexOptions options, out CatalogItem? outItem)
		{
			var optionsInternal = new CopyOfferItemByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outItemAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyOfferItemByIndex(InnerHandle, ref optionsInternal, out outItemAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<CatalogItemInternal, CatalogItem>(outItemAddress, out outItem);

			if (outItemAddress != System.IntPtr.Zero)
			{
				Bindings.EOS_Ecom_CatalogItem_Release(outItemAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// Here the returned address goes straight to Helper.Get&lt;Transaction&gt;, with no
		/// Internal struct in between. This method makes no release call of its own.
		/// </summary>
		public Result CopyTransactionById(ref CopyTransactionByIdOptions options, out Transaction outTransaction)
		{
			var optionsInternal = new CopyTransactionByIdOptionsInternal();
			optionsInternal.Set(ref options);

			var outTransactionAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyTransactionById(InnerHandle, ref optionsInternal, out outTransactionAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<Transaction>(outTransactionAddress, out outTransaction);

			return funcResult;
		}

		/// <summary>
		/// Same handling as CopyTransactionById, differing only in its options and native function.
		/// </summary>
		public Result CopyTransactionByIndex(ref CopyTransactionByIndexOptions options, out Transaction outTransaction)
		{
			var optionsInternal = new CopyTransactionByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var outTransactionAddress = System.IntPtr.Zero;

			var funcResult = Bindings.EOS_Ecom_CopyTransactionByIndex(InnerHandle, ref optionsInternal, out outTransactionAddress);
			Helper.Dispose(ref optionsInternal);

			Helper.Get<Transaction>(outTransactionAddress, out outTransaction);

			return funcResult;
		}

		/// <summary>
		/// Each count method converts its options, calls native code, frees the options and returns
		/// the native uint as it is. Nothing here checks or clamps the value.
		/// </summary>
		public uint GetEntitlementsByNameCount(ref GetEntitlementsByNameCountOptions options)
		{
			var optionsInternal = new GetEntitlementsByNameCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetEntitlementsByNameCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetEntitlementsCount(ref GetEntitlementsCountOptions options)
		{
			var optionsInternal = new GetEntitlementsCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetEntitlementsCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetItemImageInfoCount(ref GetItemImageInfoCountOptions options)
		{
			var optionsInternal = new GetItemImageInfoCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetItemImageInfoCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetItemReleaseCount(ref GetItemReleaseCountOptions options)
		{
			var optionsInternal = new GetItemReleaseCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetItemReleaseCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetLastRedeemEntitlementsResultCount(ref GetLastRedeemEntitlementsResultCountOptions options)
		{
			var optionsInternal = new GetLastRedeemEntitlementsResultCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetLastRedeemEntitlementsResultCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetLastRedeemedEntitlementsCount(ref GetLastRedeemedEntitlementsCountOptions options)
		{
			var optionsInternal = new GetLastRedeemedEntitlementsCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetLastRedeemedEntitlementsCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetOfferCount(ref GetOfferCountOptions options)
		{
			var optionsInternal = new GetOfferCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetOfferCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetOfferImageInfoCount(ref GetOfferImageInfoCountOptions options)
		{
			var optionsInternal = new GetOfferImageInfoCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetOfferImageInfoCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetOfferItemCount(ref GetOfferItemCountOptions options)
		{
			var optionsInternal = new GetOfferItemCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetOfferItemCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		public uint GetTransactionCount(ref GetTransactionCountOptions options)
		{
			var optionsInternal = new GetTransactionCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Ecom_GetTransactionCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		/// <summary>
		/// Same order as Checkout: null check, options conversion, callback registration, native
		/// call, then options disposal. The outcome arrives later through
		/// OnQueryEntitlementTokenCallbackInternalImplementation.
		/// </summary>
		public void QueryEntitlementToken(ref QueryEntitlementTokenOptions options, object clientData, OnQueryEntitlementTokenCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new QueryEntitlementTokenOptionsInternal();
			optionsInternal.Set(ref options);

			var clientDataAddress = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);

			Bindings.EOS_Ecom_QueryEntitlementToken(InnerHandle, ref optionsInternal, clientDataAddress, OnQueryEntitlementTokenCallbackInternalImplementation.GetCallbackDelegate());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same asynchronous steps; completion comes through
		/// OnQueryEntitlementsCallbackInternalImplementation.
		/// </summary>
		public void QueryEntitlements(ref QueryEntitlementsOptions options, object clientData, OnQueryEntitlementsCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new QueryEntitlementsOptionsInternal();
			optionsInternal.Set(ref options);

			var clientDataAddress = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);

			Bindings.EOS_Ecom_QueryEntitlements(InnerHandle, ref optionsInternal, clientDataAddress, OnQueryEntitlementsCallbackInternalImplementation.GetCallbackDelegate());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same asynchronous steps; completion comes through
		/// OnQueryOffersCallbackInternalImplementation.
		/// </summary>
		public void QueryOffers(ref QueryOffersOptions options, object clientData, OnQueryOffersCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new QueryOffersOptionsInternal();
			optionsInternal.Set(ref options);

			var clientDataAddress = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);

			Bindings.EOS_Ecom_QueryOffers(InnerHandle, ref optionsInternal, clientDataAddress, OnQueryOffersCallbackInternalImplementation.GetCallbackDelegate());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same asynchronous steps; completion comes through
		/// OnQueryOwnershipCallbackInternalImplementation.
		/// </summary>
		public void QueryOwnership(ref QueryOwnershipOptions options, object clientData, OnQueryOwnershipCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new QueryOwnershipOptionsInternal();
			optionsInternal.Set(ref options);

			var clientDataAddress = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);

			Bindings.EOS_Ecom_QueryOwnership(InnerHandle, ref optionsInternal, clientDataAddress, OnQueryOwnershipCallbackInternalImplementation.GetCallbackDelegate());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same asynchronous steps; completion comes through
		/// OnQueryOwnershipBySandboxIdsCallbackInternalImplementation.
		/// </summary>
		public void QueryOwnershipBySandboxIds(ref QueryOwnershipBySandboxIdsOptions options, object clientData, OnQueryOwnershipBySandboxIdsCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new QueryOwnershipBySandboxIdsOptionsInternal();
			optionsInternal.Set(ref options);

			var clientDataAddress = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);

			Bindings.EOS_Ecom_QueryOwnershipBySandboxIds(InnerHandle, ref optionsInternal, clientDataAddress, OnQueryOwnershipBySandboxIdsCallbackInternalImplementation.GetCallbackDelegate());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same asynchronous steps; completion comes through
		/// OnQueryOwnershipTokenCallbackInternalImplementation.
		/// </summary>
		public void QueryOwnershipToken(ref QueryOwnershipTokenOptions options, object clientData, OnQueryOwnershipTokenCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new QueryOwnershipTokenOptionsInternal();
			optionsInternal.Set(ref options);

			var clientDataAddress = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);

			Bindings.EOS_Ecom_QueryOwnershipToken(InnerHandle, ref optionsInternal, clientDataAddress, OnQueryOwnershipTokenCallbackInternalImplementation.GetCallbackDelegate());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same asynchronous steps; completion comes through
		/// OnRedeemEntitlementsCallbackInternalImplementation.
		/// </summary>
		public void RedeemEntitlements(ref RedeemEntitlementsOptions options, object clientData, OnRedeemEntitlementsCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new RedeemEntitlementsOptionsInternal();
			optionsInternal.Set(ref options);

			var clientDataAddress = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataAddress, clientData, completionDelegate);

			Bindings.EOS_Ecom_RedeemEntitlements(InnerHandle, ref optionsInternal, clientDataAddress, OnRedeemEntitlementsCallbackInternalImplementation.GetCallbackDelegate());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// No method in this class reads these constants, and the option wrappers shown write their
		/// ApiVersion as a literal instead. Several constants share one value; for example, every
		/// InvalidIndex field is -1.
		/// </summary>
		public const int ThirtyTwoLimitFcs = 32;

		public const int CheckoutApiLatest = 1;

		public const int InvalidIndexB = -1;

		public const int MaxItemsPerQueryB = 32;

		public const int EntitlementOptionsVersionC = 5;

		public const int InvalidIndexC = -1;

		public const int InvalidIndexD = -1;

		public const int InvalidIndexDd = -1;

		public const int ApiVersionE = 1;

		public const int ApiVersionLowE = 1;

		public const int ApiVersionF = 2;

		public const int MaxPageSizeF = 10;

		public const int ApiVersionG = 2;

		public const int ApiVersionLowG = 1;

		public const int ApiVersionH = 1;

		public const int ApiVersionLowH = 1;

		public const int ApiVersionI = 1;

		public const int ApiVersionLowI = 1;

		public const int ApiVersionJ = 1;

		public const int ApiVersionLowJ = 1;

		public const int ApiVersionK = 3;

		public const int ApiVersionLowK = 3;

		public const int ApiVersionL = 1;

		public const int ApiVersionLowL = 1;

		public const int ApiVersionM = 1;

		public const int ApiVersionLowM = 1;

		public const int MaxEntitlementsPerQuery = 32;

		public const int ApiVersionLowN = 2;

		public const int InvalidIndexO = -1;

		public const int ApiVersionLowO = 1;

		public const int ApiVersionP = 1;

		public const int ApiVersionLowP = 1;

		public const int ApiVersionQ = 1;

		public const int ApiVersionLowQ = 1;

		public const int ApiVersionR = 1;

		public const int ApiVersionLowR = 1;

		public const int ApiVersionS = 1;

		public const int ApiVersionLowS = 1;

		public const int ApiVersionT = 1;

		public const int ApiVersionLowT = 1;

		public const int ApiVersionU = 1;

		public const int ApiVersionLowU = 3;

		public const int MaxCatalogStringLength = 256;

		public const int ApiVersionLowV = 1;

		public const int MaxOfferPageSizeW = 32;

		public const int ApiVersionLowW = 1;

		public const int ApiVersionX = 1;

		public const int ApiVersionLowX = 2;

		public const int MaxReleasePageSizeY = 32;

		public const int ApiVersionLowY = 2;

		public const int MaxTransactionsPerQuery = 400;

		public const int MaxTokenLengthZ = 10;

		public const int ApiVersionAA = 2;

		public const int MaxImagesPerItemAa = 32;

		public const int MaxRedeemedPerRequestAB = 64;

		public const int MaxSandboxIdsAb = 64;

		public const int ApiVersionAC = 1;

		public const int ApiVersionLowAc = 1;
	}
}
