// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.GISClient classes: a WMTS connection name and the service description it
// opens), written for this project from its callers; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.GISClient
{
    [ComImport, Guid("2DC9150F-C90B-4BF7-9382-2DE02DC5C5A2"), CoClass(typeof(WMTSConnectionNameClass))]
    public interface WMTSConnectionName : IWMTSConnectionName, IName { }

    /// <summary>
    /// Names a WMTS service by its connection properties (URL, VERSION, USER, PASSWORD). Opening it does what ArcObjects
    /// does: it sends GetCapabilities to the URL and describes the service by the layers the capabilities list.
    /// </summary>
    [Guid("5E3FFCC5-616C-46C2-AAEF-6A1D27F70E78")]
    public class WMTSConnectionNameClass : WMTSConnectionName
    {
        private static readonly XNamespace Wmts = "http://www.opengis.net/wmts/1.0";
        private static readonly XNamespace Ows = "http://www.opengis.net/ows/1.1";

        public IPropertySet ConnectionProperties { get; set; }
        public string NameString { get { return Property("URL"); } }

        public object Open() { return OpenEx(null); }

        public object OpenEx(object options)
        {
            string url = Property("URL");
            url += (url.Contains("?") ? "&" : "?") + "SERVICE=WMTS&REQUEST=GetCapabilities&VERSION=" + (Property("VERSION") ?? "1.0.0");
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (Property("USER") != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(Property("USER") + ":" + Property("PASSWORD")));
            XDocument capabilities;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
                capabilities = XDocument.Load(stream);
            var contents = capabilities.Root.Element(Wmts + "Contents");
            if (capabilities.Root.Name != Wmts + "Capabilities" || contents == null)
                throw new COMException("Not a WMTS capabilities document: " + url);
            return new WMTSServiceDescriptionClass(contents.Elements(Wmts + "Layer")
                .Select(l => (string)l.Element(Ows + "Identifier")).ToList());
        }

        private string Property(string name)
        {
            object value = ConnectionProperties == null ? null : ConnectionProperties.GetProperty(name);
            return value == null ? null : Convert.ToString(value);
        }
    }

    public class WMTSServiceDescriptionClass : IWMTSServiceDescription
    {
        private readonly List<string> identifiers;

        public WMTSServiceDescriptionClass(List<string> identifiers) { this.identifiers = identifiers; }

        public int LayerDescriptionCount { get { return identifiers.Count; } }
        public IWMTSLayerDescription get_LayerDescription(int index) { return new WMTSLayerDescriptionClass(identifiers[index]); }
    }

    public class WMTSLayerDescriptionClass : IWMTSLayerDescription
    {
        public WMTSLayerDescriptionClass(string identifier) { Identifier = identifier; }

        public string Identifier { get; private set; }
    }
}
