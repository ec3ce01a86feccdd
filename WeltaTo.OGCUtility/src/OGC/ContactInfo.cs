/*
 * Groups the phone and address details of a provider's contact information.
 */
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    public class ContactInfo
    {
        public Phone Phone { get; set; }
        public Address Address { get;set; }
    }
}
