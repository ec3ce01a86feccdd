using System.Globalization;
using System.IO;
using System.Text;
using RestSharp.Deserializers;
using System.Runtime.Serialization.Json;

namespace WeltaTo.ImageConnect.Serialization
{
    /// <summary>
    /// JSON deserializer class for rest sharp responses
    /// </summary>
    public class RestSharpDataContractJsonDeserializer : IDeserializer
    {
        /// <summary>
        /// root element containing the content to be deserialized
        /// </summary>
        public string RootElement { get; set; }

        /// <summary>
        /// namespace of the objects
        /// </summary>
        public string Namespace { get; set; }

        /// <summary>
        /// date time format
        /// </summary>
        public string DateFormat { get; set; }

        /// <summary>
        /// culture info
        /// </summary>
        public CultureInfo Culture { get; set; }

        // If the proxies service returns a malformed json string, use this function to parse and fix it before deserialization.
        JsonFixer jsonFixer;
        public delegate string JsonFixer(string json);
        public RestSharpDataContractJsonDeserializer(JsonFixer f = null)
        {
            this.Culture = CultureInfo.InvariantCulture;
            this.jsonFixer = f;
        }

        /// <summary>
        /// deserialize the JSON response to .NET objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="response"></param>
        /// <returns></returns>
        public T Deserialize<T>(RestSharp.IRestResponse response)
        {
            string content = response.Content;

            // Some services (ie ION in V5) return malformed json that must be fixed
            if (jsonFixer != null)
                content = jsonFixer(content);

            var ms = new MemoryStream(System.Text.UTF8Encoding.UTF8.GetBytes(content));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            T deserializedObj = (T)serializer.ReadObject(ms);
            ms.Close();
            return deserializedObj;
        }
    }
}
