/*
 * Adds real-estate party fields (property address and the owner, tenant and buyer names, addresses
 * and phones) on top of the base file-info fields. Each property reads and writes one entry in the
 * inherited key/value store, using a constant string that is both the store key and the Alias
 * attribute value. A missing key reads as an empty string. The constructors start empty, load the
 * info section from a file through the base class, or adopt another info object's store.
 */
namespace BrateNia
{
    public class RealEstateZALDERENFileInfo : ZALDERENFileInfo
    {
        const string _PropAdd = "Property Address";
        /// <summary>
        /// The constant is the key written into the saved file info, so renaming the string stops
        /// older files from filling this property.
        /// </summary>
        [Alias(_PropAdd)]
        public string PropertyAdd {
            get {
                // Returns string.Empty rather than null when the file info has no such key.
                return GetValueForKey(_PropAdd);
            }
            set {
                // Adds the key on the first set and overwrites it after that, so the store never
                // holds duplicates.
                SetValueForKey(_PropAdd, value);
            }
        }

        const string _OName = "Owner Name";
        [Alias(_OName)]
        public string OwnerName {
            get {
                return GetValueForKey(_OName);
            }
            set {
                SetValueForKey(_OName, value);
            }
        }

        const string _OAdd = "Owner Address";
        [Alias(_OAdd)]
        public string OwnerAdd {
            get {
                return GetValueForKey(_OAdd);
            }
            set {
                SetValueForKey(_OAdd, value);
            }
        }

        const string _OPhone = "Owner Phone";
        [Alias(_OPhone)]
        public string OwnerPhone { 
            get {
                return GetValueForKey(_OPhone);
            }
            set {
                SetValueForKey(_OPhone, value);
            }
        }

        const string _TName = "Tenant Name";
        [Alias(_TName)]
        public string TenantName { 
            get {
                return GetValueForKey(_TName);
            }
            set {
                SetValueForKey(_TName, value);
            }
        }

        const string _TAdd = "Tenant Address";
        [Alias(_TAdd)]
        public string TenantAdd {
            get {
                return GetValueForKey(_TAdd);
            }
            set {
                SetValueForKey(_TAdd, value);
            }
        }

        const string _TPhone = "Tenant Phone";
        [Alias(_TPhone)]
        public string TenantPhone { 
            get {
                return GetValueForKey(_TPhone);
            }
            set {
                SetValueForKey(_TPhone, value);
            }
        }

        const string _BName = "Buyer Name";
        [Alias(_BName)]
        public string BuyerName {
            get {
                return GetValueForKey(_BName);
            }
            set {
                SetValueForKey(_BName, value);
            }
        }

        const string _BAdd = "Buyer Address";
        [Alias(_BAdd)]
        public string BuyerAdd { 
            get {
                return GetValueForKey(_BAdd);
            }
            set {
                SetValueForKey(_BAdd, value);
            }
        }

        const string _BPhone = "Buyer Phone";
        [Alias(_BPhone)]
        public string BuyerPhone { 
            get {
                return GetValueForKey(_BPhone);
            }
            set {
                SetValueForKey(_BPhone, value);
            }
        }

        /// <summary>
        /// Empty constructor. Need to call LoadInfoFromFile
        /// </summary>
        public RealEstateZALDERENFileInfo() : base()
        {
        }

        /// <summary>
        /// Required. Use instead of LoadInfoFromFile since constructors can't be inherited.
        /// </summary>
        /// <param name="filePath"></param>
        public RealEstateZALDERENFileInfo(string filePath) : base(filePath)
        {
        }

        /// <summary>
        /// this() runs the base constructor, which creates an empty store holding only an empty
        /// "Attachments" entry.
        /// </summary>
        public RealEstateZALDERENFileInfo(IADLFileInfo info) : this()
        {
            // A null info keeps that near-empty store and leaves FilePath unset.
            if (info != null)
            {
                // The other object's dictionary is shared, not copied, so later edits through
                // either object show in both.
                _valueStore = info.GetValueStore();
                FilePath = info.FilePath;
            }
        }
    }
}
