/*
 * RestSharp request serializer that writes a body object as JSON through
 * DataContractJsonSerializer; the constructor sets ContentType to application/json. Serialize does
 * not read DateFormat, RootElement or Namespace.
 */
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using RestSharp.Serializers;

namespace WeltaTo.ImageConnect.Serialization
{
    /// <summary>
    /// Json Serializer using DataContractJsonSerializer.  Used on Rest Sharp requests.
    /// </summary>
    public class RestSharpDataContractJsonSerializer : ISerializer
    {
        public RestSharpDataContractJsonSerializer()
        {
            ContentType = "application/json";
        }
        public string Serialize(object obj)
        {
            var ms = new MemoryStream();         
            // Uses the runtime type of obj, so a derived object serializes with its own data
            // members; a null obj throws NullReferenceException.
            var serializer = new DataContractJsonSerializer(obj.GetType());
            
            serializer.WriteObject(ms, obj);
            var retVal = ms.ToArray();

            ms.Close();
            return System.Text.UTF8Encoding.UTF8.GetString(retVal, 0, retVal.Length);
        }

        public string DateFormat { get; set; }
        public string RootElement { get; set; }
        public string Namespace { get; set; }
        public string ContentType { get; set; }

    }
}
