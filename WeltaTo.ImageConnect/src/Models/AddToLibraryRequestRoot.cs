/*
 * Data-contract shapes for the body of a library request. AddToLibraryRequestRoot wraps a single
 * LibraryRequest under a member of that name, so DataContractJsonSerializer writes it as an object
 * nested under a LibraryRequest key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WeltaTo.ImageConnect.Models
{
    [DataContract]
    public class AddToLibraryRequestRoot
    {
        [DataMember]
        public LibraryRequest LibraryRequest { get; set; }
    }

    [DataContract]
    public class LibraryRequest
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
    }
}
