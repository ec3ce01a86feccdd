/*
 * Data contracts for serialized library request data. A RequestItem holds a list of
 * LibraryRequestItem entries, each describing one retrievable item by path, name, size and
 * modification details, and AllLibraryResponseRoot wraps a JsonResult.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WeltaTo.ImageConnect.Models
{
    [DataContract]
    public class RequestItem
    {
        [DataMember]
        public List<LibraryRequestItem> LibraryRequestItem { get; set; }
    }

    [DataContract]
    public class LibraryRequestItem
    {
        [DataMember]
        public int id { get; set; }
        [DataMember]
        public int libraryRequestId { get; set; }
        [DataMember]
        public string retrievePath { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public long sizeInBytes { get; set; }
        [DataMember]
        public string lastModifiedBy { get; set; }
        [DataMember]
        public string lastModifiedTime { get; set; }
        [DataMember]
        public string requestSizeString { get; set; }
        [DataMember]
        public string requestSizeSmallString { get; set; }

        /// <summary>
        /// Returns the same value as retrievePath; it has no DataMember attribute, so it is not
        /// part of the contract.
        /// </summary>
        public string downloadParameter { get
            {
                return retrievePath;
            }
        }

        private string roundedItemSizeString; 

        /// <summary>
        /// Formats sizeInBytes on the first read and caches the text, so later changes to
        /// sizeInBytes do not show here.
        /// </summary>
        public string RoundedItemSizeString
        {
            get
            {
                if (roundedItemSizeString == null)
                {
                    roundedItemSizeString = WeltaTo.ImageConnect.Utility.ByteSizeAsFriendlyString(sizeInBytes);
                }
                return roundedItemSizeString;
            }
        }
    }

    [DataContract]
    public class AllLibraryResponseRoot
    {
        [DataMember]
        public JsonResult JsonResult { get; set; }
    }
}
