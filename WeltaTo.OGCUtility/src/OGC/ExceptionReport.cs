using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WeltaTo.OGCUtility.OGC
{
    /// <summary>
    /// OGC Exception Report, probably returned from a failing service request
    /// </summary>
    [XmlRoot(Namespace=Namespaces.Ows)]
    public class ExceptionReport
    {
        /// <summary>
        /// Gets or sets Version
        /// </summary>
        [XmlAttribute("version")]
        public string Version {get;set;}
        
        /// <summary>
        /// Gets or sets the list of Exceptions
        /// </summary>
        [XmlElement("Exception")]
        public List<OgcException> Exceptions {get;set;}

        /// <summary>
        /// Creates a string that contains all the error messages of the exceptions in the exception list
        /// </summary>
        /// <returns>System generated combined error messages of contained exceptions</returns>
        public string GenerateExceptionMessage()
        {
            StringBuilder errorMessage = new StringBuilder();
            bool firstException = true;
            foreach (OgcException e in this.Exceptions)
            {
                if (!firstException)
                {
                    errorMessage.AppendLine();
                }
                firstException = false;

                if (String.Compare(e.ExceptionCode, "NoApplicableCode", true) != 0)
                    errorMessage.Append(e.ExceptionCode);

                if (e.ExceptionText.Count > 0)
                {
                    errorMessage.AppendLine(":  " + e.ExceptionText[0]);
                }
                for (int i = 1; i < e.ExceptionText.Count; i++)
                {
                    errorMessage.AppendLine("    " + e.ExceptionText[i]);
                }
            }
            return errorMessage.ToString();
        }
    }
}
