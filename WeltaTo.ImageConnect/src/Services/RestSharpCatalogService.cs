using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WeltaTo.ImageConnect.Serialization;
using WeltaTo.ImageConnect.ViewModel;

namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    /// Service using the Rest Sharp library to retrieve Rest V5 datasets
    /// </summary>
    public class RestSharpCatalogService : ICatalogService
    {
        RestClient client;
        RestSharpDataContractJsonDeserializer jsonDeserializer = new RestSharpDataContractJsonDeserializer();
        string connectId;

        /// <summary>
        /// Default constructor.  Must inject credentials via OnLoddedIn. 
        /// </summary>
        public RestSharpCatalogService()
        {
            client = new RestClient();
            client.AddHandler("application/json", jsonDeserializer);
        }

        /// <summary>
        /// Returns the list of Basic product types.
        /// </summary>
        /// <returns></returns>
        public Task<List<string>> GetBasicProducts()
        {
            var tcs = new TaskCompletionSource<List<string>>();
            var req = new RestRequest("basicProducts", Method.GET);

            var resp = client.Execute<List<string>>(req);
            HandleServiceResponse(tcs, resp);

            return tcs.Task;
        }

        /// <summary>
        /// Initialize the client object.
        /// </summary>
        public void OnLoggedIn() 
        {
            client.BaseUrl = new Uri(ConnectionSettingsViewModel.ServiceEndpointRestCatalog); 
            connectId = ConnectionSettingsViewModel.ConnectId;

            HttpBasicAuthenticator auth;
            if (ConnectionSettingsViewModel.EnableCredentialsChecked)
                auth = new HttpBasicAuthenticator(ConnectionSettingsViewModel.Username, ConnectionSettingsViewModel.Password);
            else
                auth = new HttpBasicAuthenticator(null, null);

            client.Authenticator = auth;
        }

        /// <summary>
        /// Generic response handler takes a task completion source task to yield a result that the calling thread may wait upon.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tcs"></param>
        /// <param name="resp"></param>
        private void HandleServiceResponse<T>(TaskCompletionSource<T> tcs, IRestResponse<T> resp)
        {
            if (resp.ResponseStatus == ResponseStatus.Completed)
            {
                // A valid non-null response is expected.  
                if (resp.Data != null)
                {
                    // A valid response containing error status must also be handled.
                    var status = GetStatus<T>(resp);
                    if (status == "Errored")
                    {
                        tcs.TrySetException(new RestCatalogServiceException("ImageConnect RestCatalogService call failed.  Reason unknown."));
                    }
                    else
                    {
                        // This is assigned to the waiting thread
                        tcs.TrySetResult(resp.Data);
                    }
                }
                else
                {
                    tcs.TrySetException(new RestCatalogServiceException("ImageConnect RestCatalogService call failed.  No data was returned."));
                }
            }
            else if (resp.ErrorException != null)
            {
                IList<Exception> err = new List<Exception>();
                err.Add(new RestCatalogServiceException(resp.ErrorMessage, resp.ErrorException));
                tcs.TrySetException(err);
            }
            else if (resp.ErrorMessage != null && resp.ErrorMessage != string.Empty)
            {
                tcs.TrySetException(new RestCatalogServiceException(resp.ErrorMessage));
            }
            else if (resp.ResponseStatus != ResponseStatus.Completed)
            {
                tcs.TrySetException(new RestCatalogServiceException("ImageConnect RestCatalogService call returned non-completed status: " + resp.ResponseStatus + " Check the ?? options."));
            }
            else
            {
                tcs.TrySetException(new RestCatalogServiceException("ImageConnect RestCatalogService call failed.  Reason unknown."));
            }
        }

        /// <summary>
        /// Takes the deserialized data and tries to home in on a status message field.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="resp"></param>
        /// <returns></returns>
        private string GetStatus<T>(IRestResponse<T> resp)
        {
            if (resp.Data.GetType() == typeof(List<string>))
            {
                var r = resp.Data as List<string>;
                if (r == null)
                    return "Data parsing failed.";
                return "Found " + r.Count + " BasicProducts.";
            }
            
            // Don't care for LibraryResponses...the widget handles the display
            return null;
        }
    }

    /// <summary>
    /// Exception class used by the RestSharpCatalogService to signal returned errors.
    /// </summary>
    public class RestCatalogServiceException : Exception
    {
        public RestCatalogServiceException(string message)
            : base(message)
        {
        }

        public RestCatalogServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
