/*
 * Plain data holder for a contact's city, region, postal code, country and email address, filled
 * from service contact XML.
 */
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    public class Address
    {
        public string City { get; set; }
        public string AdministrativeArea { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string ElectronicMailAddress { get; set; } 
    }
}
