/*
 * Data-contract shape for one library request as returned by the service, wrapped by
 * LibraryResponseRoot under a LibraryRequest member. On top of the serialized fields,
 * LibraryResponse adds read-only display helpers: a ready flag and status text derived from
 * status, and a byte total summed from requestItems and cached. A friendly size string is built
 * from that total and cached as well.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeltaTo.ImageConnect.Models
{
    [DataContract]
    public class LibraryResponseRoot
    {
        [DataMember]
        public LibraryResponse LibraryRequest { get; set; }
    }

    [DataContract]
    public class LibraryResponse
    {
        [DataMember]
        public int id { get; set; }
        [DataMember]
        public int memberAccountId { get; set; }
        [DataMember]
        public int memberUserId { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public int percentComplete { get; set; }
        [DataMember]
        public List<RequestItem> requestItems { get; set; }
        [DataMember]
        public string requestOptions { get; set; }
        [DataMember]
        public string status { get; set; }
        [DataMember]
        public string requestTime { get; set; }
        [DataMember]
        public int requestSize { get; set; }
        [DataMember]
        public string lastModifiedTime { get; set; }
        [DataMember]
        public string wpsStatusUrl { get; set; }

        /// <summary>
        /// Flag indicating transaction has been completed.
        /// </summary>
        public bool isReady
        {
            get { return status == "Completed"; }
        }

        /// <summary>
        /// Friendly string that represents the current status of the transaction.
        /// </summary>
        public string createDescript
        {
            get
            {
                if (status == "Completed")
                {
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException on unparseable text; a null lastModifiedTime yields
                    // DateTime.MinValue.
                    DateTime rt = System.Convert.ToDateTime(lastModifiedTime);
                    // The '/' in the pattern becomes the current culture's date separator. The "
                    // UTC" suffix is appended as text; rt itself is not converted.
                    return String.Format("{0:MM/dd/yyyy H:mm}", rt) + " UTC";
                }
                else
                {
                    return status + " - " + percentComplete + "% processed.";
                }
            }
        }

        private string roundedItemSizeString;

        /// <summary>
        /// Lazily convert the size of the request to a friendly string
        /// </summary>
        public string RoundedItemSizeString
        {
            get
            {
                // Built once. Later changes to requestItems do not refresh this cached string.
                if (roundedItemSizeString == null)
                {
                    roundedItemSizeString = Utility.ByteSizeAsFriendlyString(this.ItemSizeBytes);
                }

                return roundedItemSizeString;
            }
        }

        private long itemSizeBytes;

        /// <summary>
        /// Return the total size of this request in bytes
        /// </summary>
        public long ItemSizeBytes
        {
            get
            {
                // Zero doubles as "not yet computed", so a request whose items total zero bytes is
                // summed again on every read. Each RequestItem's LibraryRequestItem must be
                // non-null, or Sum throws.
                if (itemSizeBytes == 0 && this.requestItems != null)
                {
                    itemSizeBytes = this.requestItems.Sum(ri => ri.LibraryRequestItem.Sum(lri => lri.sizeInBytes));
                }

                return itemSizeBytes;
            }
        }
    }
}
