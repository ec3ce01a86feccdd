using System.Xml.Serialization;
using System.Xml.Schema;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Represents the WFS 2.0 transaction reponse (when a feature is inserted)
    /// </summary>
    [XmlRoot(Namespace=Namespaces.Wfs)]
    public class TransactionResponse
    {
        /// <summary>
        /// Gets or sets TransactionSummary - information about the number of inserts performed
        /// </summary>
        public TransactionSummary TransactionSummary { get; set; }

        /// <summary>
        /// Gets or sets TransactionResults
        /// </summary>
        public TransactionResults TransactionResults { get; set; }

        /// <summary>
        /// Gets or sets InsertResuls
        /// </summary>
        public ActionResults InsertResults {get;set;}

        /// <summary>
        /// Gets or sets update results for InsertOrUpdate requests
        /// </summary>
        public ActionResults UpdateResults { get; set; }


    }
}
