/*
 * Moves catalog, offer, release, checkout and entitlement-lookup data between managed structs and
 * their native, pointer-based layouts. Each public struct holds managed values such as Utf8String,
 * EpicAccountId and arrays behind plain properties. Its Internal twin keeps the matching order
 * with IntPtr slots under LayoutKind.Sequential and Pack = 8, so it can be passed as raw memory.
 * Data coming out of native code goes through the IGettable Get methods, which convert each
 * pointer with Helper.Get into a fresh default output. Data going in goes through ISettable Set,
 * which calls Dispose first to release an earlier Set's allocations, stamps a fixed version number
 * and fills the pointers with Helper.Set; Dispose must run again once the native side no longer
 * needs that memory.
 */
using System;
using System.Runtime.InteropServices;
namespace Epic.OnlineServices.Ecom
{
    /// <summary>
    /// Managed form of a catalog item as read back from native memory; every member is a plain
    /// property over its backing field with no checks, so any value assigned is kept as is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CatalogItem
    {
        private Utf8String m_Id;

        private Utf8String m_TitleText;

        private Utf8String m_Description;

        private Utf8String m_LongDescription;

        private Utf8String m_TechnicalDetails;

        private Utf8String m_Developer;

        private Utf8String m_Publisher;

        private Utf8String m_Category;

        private EcomItemType m_ItemType;

        private long m_ReleaseDate;

        public Utf8String Id
        {
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }

        public Utf8String TitleText
        {
            get
            {
                return m_TitleText;
            }
            set
            {
                m_TitleText = value;
            }
        }

        public Utf8String Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
            }
        }

        public Utf8String LongDescription
        {
            get
            {
                return m_LongDescription;
            }
            set
            {
                m_LongDescription = value;
            }
        }

        public Utf8String TechnicalDetails
        {
            get
            {
                return m_TechnicalDetails;
            }
            set
            {
                m_TechnicalDetails = value;
            }
        }

        public Utf8String Developer
        {
            get
            {
                return m_Developer;
            }
            set
            {
                m_Developer = value;
            }
        }

        public Utf8String Publisher
        {
            get
            {
                return m_Publisher;
            }
            set
            {
                m_Publisher = value;
            }
        }

        public Utf8String Category
        {
            get
            {
                return m_Category;
            }
            set
            {
                m_Category = value;
            }
        }

        public EcomItemType ItemType
        {
            get
            {
                return m_ItemType;
            }
            set
            {
                m_ItemType = value;
            }
        }

        public long ReleaseDate
        {
            get
            {
                return m_ReleaseDate;
            }
            set
            {
                m_ReleaseDate = value;
            }
        }
    }

    /// <summary>
    /// Native view of a catalog item. m_ApiVersion comes first so that the eight string pointers
    /// and the two value fields sit at the offsets of the native layout; reordering or inserting
    /// fields here would shift those offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CatalogItemInternal : IGettable<CatalogItem>
    {
        private int m_ApiVersion;

        private IntPtr m_Id;

        private IntPtr m_TitleText;

        private IntPtr m_Description;

        private IntPtr m_LongDescription;

        private IntPtr m_TechnicalDetails;

        private IntPtr m_Developer;

        private IntPtr m_Publisher;

        private IntPtr m_Category;

        private EcomItemType m_ItemType;

        private long m_ReleaseDate;

        /// <summary>
        /// Builds a CatalogItem starting from default, so nothing from a previous output survives.
        /// It converts each of the eight string pointers through Helper.Get and copies the item
        /// type and release date as raw values. m_ApiVersion is not read, since CatalogItem has no
        /// field to hold it.
        /// </summary>
        public void Get(out CatalogItem output)
        {
            output = default(CatalogItem);
            Utf8String id;
            Helper.Get(m_Id, out id);
            output.Id = id;
            Utf8String titleText;
            Helper.Get(m_TitleText, out titleText);
            output.TitleText = titleText;
            Utf8String description;
            Helper.Get(m_Description, out description);
            output.Description = description;
            Utf8String longDescription;
            Helper.Get(m_LongDescription, out longDescription);
            output.LongDescription = longDescription;
            Utf8String technicalDetails;
            Helper.Get(m_TechnicalDetails, out technicalDetails);
            output.TechnicalDetails = technicalDetails;
            Utf8String developer;
            Helper.Get(m_Developer, out developer);
            output.Developer = developer;
            Utf8String publisher;
            Helper.Get(m_Publisher, out publisher);
            output.Publisher = publisher;
            Utf8String category;
            Helper.Get(m_Category, out category);
            output.Category = category;
            // Value fields need no conversion and are copied straight across.
            output.ItemType = m_ItemType;
            output.ReleaseDate = m_ReleaseDate;
        }
    }

    /// <summary>
    /// Managed form of an offer; unlike CatalogItem it carries an ApiVersion property, which
    /// CatalogOfferInternal.Get fills from the offer-specific version rather than the struct's
    /// leading version. Prices, discount and timestamps are kept exactly as received, with no
    /// scaling or unit conversion here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CatalogOffer
    {
        private int m_ApiVersion;

        private Utf8String m_Id;

        private Utf8String m_TitleText;

        private Utf8String m_Description;

        private Utf8String m_LongDescription;

        private Utf8String m_TechnicalDetails;

        private Utf8String m_Developer;

        private Utf8String m_Publisher;

        private Result m_ResultCode;

        private uint m_OriginalPrice;

        private uint m_CurrentPrice;

        private byte m_DiscountPercentage;

        private long m_ExpirationTimestamp;

        private uint m_Weight;

        private int m_Rating;

        /// <summary>
        /// Held as a bool here but as an int in CatalogOfferInternal; the conversion happens in
        /// that struct's Get.
        /// </summary>
        private bool m_IsFree;

        private ulong m_CreationTimestamp;

        private ulong m_ModificationTimestamp;

        private uint m_SortOrder;

        private long m_EndTimestamp;

        private long m_RenewalTimestamp;

        public int ApiVersion
        {
            get
            {
                return m_ApiVersion;
            }
            set
            {
                m_ApiVersion = value;
            }
        }

        public Utf8String Id
        {
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }

        public Utf8String TitleText
        {
            get
            {
                return m_TitleText;
            }
            set
            {
                m_TitleText = value;
            }
        }

        public Utf8String Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
            }
        }

        public Utf8String LongDescription
        {
            get
            {
                return m_LongDescription;
            }
            set
            {
                m_LongDescription = value;
            }
        }

        public Utf8String TechnicalDetails
        {
            get
            {
                return m_TechnicalDetails;
            }
            set
            {
                m_TechnicalDetails = value;
            }
        }

        public Utf8String Developer
        {
            get
            {
                return m_Developer;
            }
            set
            {
                m_Developer = value;
            }
        }

        public Utf8String Publisher
        {
            get
            {
                return m_Publisher;
            }
            set
            {
                m_Publisher = value;
            }
        }

        public Result ResultCode
        {
            get
            {
                return m_ResultCode;
            }
            set
            {
                m_ResultCode = value;
            }
        }

        public uint OriginalPrice
        {
            get
            {
                return m_OriginalPrice;
            }
            set
            {
                m_OriginalPrice = value;
            }
        }

        public uint CurrentPrice
        {
            get
            {
                return m_CurrentPrice;
            }
            set
            {
                m_CurrentPrice = value;
            }
        }

        public byte DiscountPercentage
        {
            get
            {
                return m_DiscountPercentage;
            }
            set
            {
                m_DiscountPercentage = value;
            }
        }

        public long ExpirationTimestamp
        {
            get
            {
                return m_ExpirationTimestamp;
            }
            set
            {
                m_ExpirationTimestamp = value;
            }
        }

        public uint Weight
        {
            get
            {
                return m_Weight;
            }
            set
            {
                m_Weight = value;
            }
        }

        public int Rating
        {
            get
            {
                return m_Rating;
            }
            set
            {
                m_Rating = value;
            }
        }

        public bool IsFree
        {
            get
            {
                return m_IsFree;
            }
            set
            {
                m_IsFree = value;
            }
        }

        public ulong CreationTimestamp
        {
            get
            {
                return m_CreationTimestamp;
            }
            set
            {
                m_CreationTimestamp = value;
            }
        }

        public ulong ModificationTimestamp
        {
            get
            {
                return m_ModificationTimestamp;
            }
            set
            {
                m_ModificationTimestamp = value;
            }
        }

        public uint SortOrder
        {
            get
            {
                return m_SortOrder;
            }
            set
            {
                m_SortOrder = value;
            }
        }

        public long EndTimestamp
        {
            get
            {
                return m_EndTimestamp;
            }
            set
            {
                m_EndTimestamp = value;
            }
        }

        public long RenewalTimestamp
        {
            get
            {
                return m_RenewalTimestamp;
            }
            set
            {
                m_RenewalTimestamp = value;
            }
        }
    }

    /// <summary>
    /// Native view of an offer, with two leading ints before the string pointers: the struct's own
    /// version in m_ApiVersion and the offer's version in m_OfferApiVersion.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CatalogOfferInternal : IGettable<CatalogOffer>
    {
        private int m_ApiVersion;

        /// <summary>
        /// Only this version reaches managed code, as CatalogOffer.ApiVersion.
        /// </summary>
        private int m_OfferApiVersion;

        private IntPtr m_Id;

        private IntPtr m_TitleText;

        private IntPtr m_Description;

        private IntPtr m_LongDescription;

        private IntPtr m_TechnicalDetails;

        private IntPtr m_Developer;

        private IntPtr m_Publisher;

        private Result m_ResultCode;

        private uint m_OriginalPrice;

        private uint m_CurrentPrice;

        private byte m_DiscountPercentage;

        private long m_ExpirationTimestamp;

        private uint m_Weight;

        private int m_Rating;

        /// <summary>
        /// Stored as a 32-bit int to match the native layout, and turned into a bool in Get.
        /// </summary>
        private int m_IsFree;

        private ulong m_CreationTimestamp;

        private ulong m_ModificationTimestamp;

        private uint m_SortOrder;

        private long m_EndTimestamp;

        private long m_RenewalTimestamp;

        /// <summary>
        /// Fills a fresh CatalogOffer: seven string pointers go through Helper.Get, IsFree goes
        /// through the int-to-bool overload, and each remaining numeric field is copied unchanged,
        /// so an OriginalPrice of 1999 arrives as 1999 with no scaling.
        /// </summary>
        public void Get(out CatalogOffer output)
        {
            output = default(CatalogOffer);
            // m_OfferApiVersion, not m_ApiVersion, becomes the public ApiVersion; the leading
            // m_ApiVersion is dropped.
            output.ApiVersion = m_OfferApiVersion;
            Utf8String id;
            Helper.Get(m_Id, out id);
            output.Id = id;
            Utf8String titleText;
            Helper.Get(m_TitleText, out titleText);
            output.TitleText = titleText;
            Utf8String description;
            Helper.Get(m_Description, out description);
            output.Description = description;
            Utf8String longDescription;
            Helper.Get(m_LongDescription, out longDescription);
            output.LongDescription = longDescription;
            Utf8String technicalDetails;
            Helper.Get(m_TechnicalDetails, out technicalDetails);
            output.TechnicalDetails = technicalDetails;
            Utf8String developer;
            Helper.Get(m_Developer, out developer);
            output.Developer = developer;
            Utf8String publisher;
            Helper.Get(m_Publisher, out publisher);
            output.Publisher = publisher;
            output.ResultCode = m_ResultCode;
            output.OriginalPrice = m_OriginalPrice;
            output.CurrentPrice = m_CurrentPrice;
            output.DiscountPercentage = m_DiscountPercentage;
            output.ExpirationTimestamp = m_ExpirationTimestamp;
            output.Weight = m_Weight;
            output.Rating = m_Rating;
            bool isFree;
            // Uses the Helper.Get overload taking an int and giving a bool, because the flag is
            // not a bool in native memory.
            Helper.Get(m_IsFree, out isFree);
            output.IsFree = isFree;
            output.CreationTimestamp = m_CreationTimestamp;
            output.ModificationTimestamp = m_ModificationTimestamp;
            output.SortOrder = m_SortOrder;
            output.EndTimestamp = m_EndTimestamp;
            output.RenewalTimestamp = m_RenewalTimestamp;
        }
    }

    /// <summary>
    /// Managed form of a release: two string arrays and a note. The arrays carry their own length,
    /// so there are no count fields here as there are in the native twin.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CatalogRelease
    {
        private Utf8String[] m_AppIds;

        private Utf8String[] m_CompatibleAppIds;

        private Utf8String m_ReleaseNote;

        public Utf8String[] AppIds
        {
            get
            {
                return m_AppIds;
            }
            set
            {
                m_AppIds = value;
            }
        }

        public Utf8String[] CompatibleAppIds
        {
            get
            {
                return m_CompatibleAppIds;
            }
            set
            {
                m_CompatibleAppIds = value;
            }
        }

        public Utf8String ReleaseNote
        {
            get
            {
                return m_ReleaseNote;
            }
            set
            {
                m_ReleaseNote = value;
            }
        }
    }

    /// <summary>
    /// Native view of a release, where each array is a pointer paired with the element count stored
    /// just before it; each count and pointer pair must stay together in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CatalogReleaseInternal : IGettable<CatalogRelease>
    {
        private int m_ApiVersion;

        /// <summary>
        /// Number of entries behind m_AppIds; Get passes it to Helper.Get as the array length.
        /// </summary>
        private uint m_AppIdsCount;

        private IntPtr m_AppIds;

        private uint m_CompatibleAppIdsCount;

        private IntPtr m_CompatibleAppIds;

        private IntPtr m_ReleaseNote;

        /// <summary>
        /// Rebuilds both arrays from their pointer and count pairs and converts the release note.
        /// For example, an m_AppIdsCount of 3 is passed to Helper.Get as the length for m_AppIds,
        /// yielding a three-element array. Both arrays are read with the same trailing true
        /// argument.
        /// </summary>
        public void Get(out CatalogRelease output)
        {
            output = default(CatalogRelease);
            Utf8String[] appIds;
            Helper.Get(m_AppIds, out appIds, m_AppIdsCount, true);
            output.AppIds = appIds;
            Utf8String[] compatibleAppIds;
            Helper.Get(m_CompatibleAppIds, out compatibleAppIds, m_CompatibleAppIdsCount, true);
            output.CompatibleAppIds = compatibleAppIds;
            Utf8String releaseNote;
            Helper.Get(m_ReleaseNote, out releaseNote);
            output.ReleaseNote = releaseNote;
        }
    }

    /// <summary>
    /// Managed result of a checkout. GetClientData and GetResultCode return the same values as the
    /// properties, so generic callback code can read them through ICallbackInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CheckoutCallbackInfo : ICallbackInfo
    {
        private Result m_ResultCode;

        /// <summary>
        /// Object restored from the native client-data handle by CheckoutCallbackInfoInternal.Get.
        /// </summary>
        private object m_ClientData;

        private EpicAccountId m_LocalUserId;

        private Utf8String m_TransactionId;

        public Result ResultCode
        {
            get
            {
                return m_ResultCode;
            }
            set
            {
                m_ResultCode = value;
            }
        }

        public object ClientData
        {
            get
            {
                return m_ClientData;
            }
            set
            {
                m_ClientData = value;
            }
        }

        public EpicAccountId LocalUserId
        {
            get
            {
                return m_LocalUserId;
            }
            set
            {
                m_LocalUserId = value;
            }
        }

        public Utf8String TransactionId
        {
            get
            {
                return m_TransactionId;
            }
            set
            {
                m_TransactionId = value;
            }
        }

        public object GetClientData()
        {
            return ClientData;
        }

        /// <summary>
        /// Wraps the result in a nullable; this struct always holds a result, so the returned value
        /// is never null.
        /// </summary>
        public Result? GetResultCode()
        {
            return ResultCode;
        }
    }

    /// <summary>
    /// Native layout of the checkout callback data: the result code comes first and the other three
    /// members are pointers that Get converts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CheckoutCallbackInfoInternal : ICallbackInfoInternal, IGettable<CheckoutCallbackInfo>
    {
        private Result m_ResultCode;

        private IntPtr m_ClientData;

        private IntPtr m_LocalUserId;

        private IntPtr m_TransactionId;

        /// <summary>
        /// Gives the raw client-data pointer without conversion, as ICallbackInfoInternal requires,
        /// so the handle can be reached without building the managed struct.
        /// </summary>
        public IntPtr ClientDataHandle => m_ClientData;

        /// <summary>
        /// Converts each pointer into its managed counterpart. The client-data pointer becomes the
        /// stored object, the user pointer becomes an EpicAccountId through the generic Helper.Get
        /// overload, and the transaction pointer becomes a Utf8String. The result code is copied as
        /// is.
        /// </summary>
        public void Get(out CheckoutCallbackInfo output)
        {
            output = default(CheckoutCallbackInfo);
            output.ResultCode = m_ResultCode;
            object clientData;
            Helper.Get(m_ClientData, out clientData);
            output.ClientData = clientData;
            EpicAccountId localUserId;
            Helper.Get<EpicAccountId>(m_LocalUserId, out localUserId);
            output.LocalUserId = localUserId;
            Utf8String transactionId;
            Helper.Get(m_TransactionId, out transactionId);
            output.TransactionId = transactionId;
        }
    }

    /// <summary>
    /// Managed checkout entry naming one offer by its id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CheckoutEntry
    {
        private Utf8String m_OfferId;

        public Utf8String OfferId
        {
            get
            {
                return m_OfferId;
            }
            set
            {
                m_OfferId = value;
            }
        }
    }

    /// <summary>
    /// Native form of a checkout entry; it owns the memory behind m_OfferId from Set until Dispose.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CheckoutEntryInternal : ISettable<CheckoutEntry>, IDisposable
    {
        private int m_ApiVersion;

        private IntPtr m_OfferId;

        /// <summary>
        /// Dispose runs first, so calling Set again on the same struct releases the previous
        /// offer-id allocation instead of overwriting its pointer; then version 1 is stamped and
        /// the id is marshaled.
        /// </summary>
        public void Set(ref CheckoutEntry other)
        {
            Dispose();
            m_ApiVersion = 1;
            Helper.Set(other.OfferId, ref m_OfferId);
        }

        /// <summary>
        /// Releases only m_OfferId; m_ApiVersion is left as it was.
        /// </summary>
        public void Dispose()
        {
            Helper.Dispose(ref m_OfferId);
        }
    }

    /// <summary>
    /// Checkout request: the local user, the catalog namespace, the offers as an array of entries
    /// and an orientation value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CheckoutOptions
    {
        private EpicAccountId m_LocalUserId;

        private Utf8String m_CatalogNamespace;

        private CheckoutEntry[] m_Entries;

        private CheckoutOrientation m_Orientation;

        public EpicAccountId LocalUserId
        {
            get
            {
                return m_LocalUserId;
            }
            set
            {
                m_LocalUserId = value;
            }
        }

        public Utf8String CatalogNamespace
        {
            get
            {
                return m_CatalogNamespace;
            }
            set
            {
                m_CatalogNamespace = value;
            }
        }

        public CheckoutEntry[] Entries
        {
            get
            {
                return m_Entries;
            }
            set
            {
                m_Entries = value;
            }
        }

        public CheckoutOrientation Orientation
        {
            get
            {
                return m_Orientation;
            }
            set
            {
                m_Orientation = value;
            }
        }
    }

    /// <summary>
    /// Native checkout request; m_EntriesCount sits just before m_Entries and holds the length of
    /// the marshaled entry array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CheckoutOptionsInternal : ISettable<CheckoutOptions>, IDisposable
    {
        private int m_ApiVersion;

        private IntPtr m_LocalUserId;

        private IntPtr m_CatalogNamespace;

        private uint m_EntriesCount;

        private IntPtr m_Entries;

        private CheckoutOrientation m_Orientation;

        /// <summary>
        /// Releases anything from an earlier Set, stamps version 2, converts the user id to a
        /// pointer and marshals the namespace. It then turns Entries into a native array of
        /// CheckoutEntryInternal and writes its length to m_EntriesCount, so three entries give an
        /// m_EntriesCount of 3. Orientation is a plain value and is copied directly.
        /// </summary>
        public void Set(ref CheckoutOptions other)
        {
            Dispose();
            m_ApiVersion = 2;
            // The cast to Handle selects the Helper.Set overload for handle objects.
            Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
            Helper.Set(other.CatalogNamespace, ref m_CatalogNamespace);
            Helper.Set<CheckoutEntry, CheckoutEntryInternal>(other.Entries, ref m_Entries, out m_EntriesCount, false);
            m_Orientation = other.Orientation;
        }

        /// <summary>
        /// Frees the three pointer fields; m_EntriesCount is not reset here and is overwritten by
        /// the next Set.
        /// </summary>
        public void Dispose()
        {
            Helper.Dispose(ref m_LocalUserId);
            Helper.Dispose(ref m_CatalogNamespace);
            Helper.Dispose(ref m_Entries);
        }
    }

    /// <summary>
    /// Options naming one entitlement of a local user by its id string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CopyEntitlementByIdOptions
    {
        private EpicAccountId m_LocalUserId;

        private Utf8String m_EntitlementId;

        public EpicAccountId LocalUserId
        {
            get
            {
                return m_LocalUserId;
            }
            set
            {
                m_LocalUserId = value;
            }
        }

        public Utf8String EntitlementId
        {
            get
            {
                return m_EntitlementId;
            }
            set
            {
                m_EntitlementId = value;
            }
        }
    }

    /// <summary>
    /// Native form of the by-id options; Set stamps version 2, while the by-index options below
    /// stamp 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CopyEntitlementByIdOptionsInternal : ISettable<CopyEntitlementByIdOptions>, IDisposable
    {
        private int m_ApiVersion;

        private IntPtr m_LocalUserId;

        private IntPtr m_EntitlementId;

        /// <summary>
        /// Releases any earlier allocations first, then writes the version and marshals both the
        /// user handle and the entitlement id.
        /// </summary>
        public void Set(ref CopyEntitlementByIdOptions other)
        {
            Dispose();
            m_ApiVersion = 2;
            Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
            Helper.Set(other.EntitlementId, ref m_EntitlementId);
        }

        public void Dispose()
        {
            Helper.Dispose(ref m_LocalUserId);
            Helper.Dispose(ref m_EntitlementId);
        }
    }

    /// <summary>
    /// Options naming one entitlement of a local user by position instead of by id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct CopyEntitlementByIndexOptions
    {
        private EpicAccountId m_LocalUserId;

        private uint m_EntitlementIndex;

        public EpicAccountId LocalUserId
        {
            get
            {
                return m_LocalUserId;
            }
            set
            {
                m_LocalUserId = value;
            }
        }

        public uint EntitlementIndex
        {
            get
            {
                return m_EntitlementIndex;
            }
            set
            {
                m_EntitlementIndex = value;
            }
        }
    }

    /// <summary>
    /// Native form of the by-index options; only the user id is a pointer, and the index is stored
    /// inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CopyEntitlementByIndexOptionsInternal : ISettable<CopyEntitlementByIndexOptions>, IDisposable
    {
        private int m_ApiVersion;

        private IntPtr m_LocalUserId;

        private uint m_EntitlementIndex;

        /// <summary>
        /// Calling Dispose before writing keeps a repeated Set from leaving the previous user-id
        /// allocation behind; the index is copied unchanged.
        /// </summary>
        public void Set(ref CopyEntitlementByIndexOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
            Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
            m_EntitlementIndex = other.EntitlementIndex;
        }

        /// <summary>
        /// Only m_LocalUserId owns memory, so it is the only field released.
        /// </summary>
        public void Dispose()
        {
            Helper.Dispose(ref m_LocalUserId);
        }
    }
}
