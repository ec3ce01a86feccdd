using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// WFS 2.0 transaction result.  This element is included in a WFS 2.0 transaction response, but doesn't seem to contain anything.
    /// </summary>
    public class TransactionResults
    {

    }
}
