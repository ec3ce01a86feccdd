/*
 * Data-contract shapes for library listing responses, in two parallel chains. JsonResult → Data →
 * LibraryResponseContents holds a list of LibraryResponse per entry, while JsonResultSingle →
 * DataSingle → LibraryResponseContentsSingle holds one LibraryResponse per entry. Of the two
 * chains, only the single one has a root type here: AllLibraryResponseRootSingle exposes it under
 * a JsonResult member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WeltaTo.ImageConnect.Models
{
    [DataContract]
    public class AllLibraryResponseRootSingle
    {
        [DataMember]
        public JsonResultSingle JsonResult { get; set; }
    }

    [DataContract]
    public class JsonResult
    {
        [DataMember]
        public Data data { get; set; }
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public int total { get; set; }
        [DataMember]
        public int page { get; set; }
    }

    [DataContract]
    public class JsonResultSingle
    {
        [DataMember]
        public DataSingle data { get; set; }
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public int total { get; set; }
        [DataMember]
        public int page { get; set; }
    }

    [DataContract]
    public class Data
    {
        [DataMember]
        public int totalCount { get; set; }
        /// <summary>
        /// Declared as long rather than int, so totals above the int maximum of 2,147,483,647 bytes
        /// still fit.
        /// </summary>
        [DataMember]
        public long sizeInBytes { get; set; }
        [DataMember]
        public List<LibraryResponseContents> libraryRequests { get; set; }
    }

    [DataContract]
    public class DataSingle
    {
        [DataMember]
        public int totalCount { get; set; }
        [DataMember]
        public long sizeInBytes { get; set; }
        [DataMember]
        public List<LibraryResponseContentsSingle> libraryRequests { get; set; }
    }

    [DataContract]
    public class LibraryResponseContents
    {
        /// <summary>
        /// Despite its singular name, this member is a list; the Single variant below holds one
        /// object under the same JSON key.
        /// </summary>
        [DataMember]
        public List<LibraryResponse> LibraryRequest { get; set; }
    }

    [DataContract]
    public class LibraryResponseContentsSingle
    {
        [DataMember]
        public LibraryResponse LibraryRequest { get; set; }
    }
}
