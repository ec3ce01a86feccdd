using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// Defines a dimension value (such as time)
    /// </summary>
    public class Dimension
    {
        /// <summary>
        /// Gets or sets Identifier - the key to use in a request
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets Title - something a user interface can show to the user
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets Abstract - lengthy description (not used)
        /// </summary>
        [XmlElement(Namespace=Namespaces.Ows)]
        public string Abstract {get;set;}

        /// <summary>
        /// Gets or sets UOM - unit of measure (optional)
        /// </summary>
        public string UOM {get;set;}

        /// <summary>
        /// Gets or sets UnitSymbol (not used)
        /// </summary>
        public string UnitSymbol {get;set;}

        /// <summary>
        /// Gets or sets Default - the value to use if the dimension isn't present in a request
        /// </summary>
        public string Default {get;set;}

        /// <summary>
        /// Gets or sets a value indicating whether Current - describes if the dimension value is constantly changing (not used)
        /// </summary>
        public bool Current {get;set;}

        /// <summary>
        /// Gets or sets the list of dimension values.  
        /// </summary>
        /// <remarks>
        /// Can be either a specific value, or 
        /// multiple values or a range.  A range is specified 
        /// with a start and stop value separated by "/", and 
        /// an optional intervale value also separated by "/". 
        /// Example "2012/2013/.5" specifies a range from 2012
        /// through 2013 that is terminated in intervals of .5
        /// the dimension value. 
        /// </remarks>
        [XmlElement("Value")]
        public List<string> Values {get;set;}

    }
}
