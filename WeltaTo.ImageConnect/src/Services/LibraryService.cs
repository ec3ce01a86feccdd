using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Collections;
using WeltaTo.ImageConnect.Models;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Deserializers;
using Microsoft.ClearScript.Windows;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.ImageConnect.Serialization;
using WeltaTo.ImageConnect.View;

namespace WeltaTo.ImageConnect.Services
{
  public class LibraryServiceException : Exception
  {
    public LibraryServiceException(string message)
        : base(message)
    {
    }

    public LibraryServiceException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
  }

  /// <summary>
  /// Makes library service calls using RestSharp.
  /// </summary>
  public class RestSharpLibraryService : ILibraryService
  {
    /// <summary>
    /// RestSharp doesn't maintain session or cookies, the client is created here.
    /// </summary>
    readonly RestClient client;
    string connectId;

    private readonly RestSharpDataContractJsonDeserializer jsonDeserializer
       = new RestSharpDataContractJsonDeserializer(FixEVLibraryJson);

    private static readonly log4net.ILog logger = AddInLogging.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Instantiates the client and registers the JSON deserializer.
    /// </summary>
    public RestSharpLibraryService()
    {
      client = new RestClient();
      client.AddHandler("application/json", jsonDeserializer);
      client.UserAgent = ThisAddIn.Description;
    }

    /// <summary>
    /// Interface method implementation for getting library request status
    /// for a specified library request.
    /// </summary>
    /// <param name="requestId">A Library request identifier.</param>
    /// <returns>Task of the LibraryResponseRoot object.</returns>
    public Task<LibraryResponseRoot> GetLibraryRequestStatusAsync(int requestId)
    {
      return CreateGeneralLibraryRequestTask(requestId, Method.GET);
    }

    public Task<AllLibraryResponseRoot> GetStatusAllLibraryRequestsAsync()
    {
      var tcs = new TaskCompletionSource<AllLibraryResponseRoot>();

      RestRequest request = CreateGetStatusForAllLibraryRequests();
      IRestResponse<AllLibraryResponseRoot> response = client.Execute<AllLibraryResponseRoot>(request);

      HandleServiceResponse(tcs, response);
      return tcs.Task;
    }
    
    /// <summary>
    /// Interface implementation for AddToLibraryAsync.
    /// </summary>
    /// <param name="request">LibraryRequest instance object.</param>
    /// <returns></returns>
    public Task<LibraryResponseRoot> AddToLibraryAsync(LibraryRequest request)
    {
      var tcs = new TaskCompletionSource<LibraryResponseRoot>();

      RestRequest restRequest = CreateAddToLibraryRequest(request);
      IRestResponse<LibraryResponseRoot> response = client.Execute<LibraryResponseRoot>(restRequest);
      HandleServiceResponse(tcs, response);
      return tcs.Task;
    }

    /// <summary>
    /// Interface implementation for DeleteFromLibraryAsync.
    /// </summary>
    /// <param name="requestId">The library item request number.</param>
    /// <returns></returns>
    public Task<LibraryResponseRoot> DeleteFromLibraryAsync(int requestId)
    {
      return CreateGeneralLibraryRequestTask(requestId, Method.DELETE);
    }

    public Task DownloadLibraryItemAsync(int requestId, string filePath, IDownloadProgress progress, int? requestItemId = null)
    {
      logger.Info("Downloading file requestId=" + requestId + " requestItemid=" + requestItemId + " filePath=" + filePath);
      // Construct the request path without server name.
      string requestPath = CreateDownloadItemLibraryRequest(requestId, requestItemId);
      // Get from the RestClient instance to get this value.
      var baseUrl = client.BaseUrl.ToString();
      // Construct the full request.
      var requestUrl = baseUrl + "/" + requestPath;

      using (var httpClient = new HttpClient())
      {
        if (ConnectionSettingsViewModel.EnableCredentialsChecked)
        {
          // Use the username and password from the Settings dialog.
          var authString = Convert.ToBase64String(
              Encoding.ASCII.GetBytes(
                  string.Format("{0}:{1}",
                      ConnectionSettingsViewModel.Username,
                      ConnectionSettingsViewModel.Password)));

          httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Basic", authString);
        }

        HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, requestUrl);
        var response = httpClient.SendAsync(req, HttpCompletionOption.ResponseHeadersRead).Result;
        // An error status (not found, server error) is thrown before the target file is created.
        response.EnsureSuccessStatusCode();

        var responseTask = response.Content.ReadAsStreamAsync();

        if (progress != null)
        {
          progress.DownloadFilename = filePath;
        }
        long totalBytesRead = 0;
        bool cancelled = false;
        using (response)
        using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        using (var writer = new BinaryWriter(stream))
        {
          byte[] buffer = new byte[500000];
          while (true)
          {
            if (progress != null && progress.WasCancelled)
            {
              logger.Info("User cancelled file download.  TotalBytesRead=" + totalBytesRead + " File=" + filePath);
              cancelled = true;
              break;
            }

            int bytesRead = responseTask.Result.Read(buffer, 0, buffer.Length);
            if (bytesRead == 0) break;

            writer.Write(buffer, 0, bytesRead);
            totalBytesRead += bytesRead;

            if (progress != null)
            {
              progress.TotalBytesRead = totalBytesRead;
            }
          }
        }

        if (cancelled)
        {
          try
          {
            System.IO.File.Delete(filePath);
          }
          catch (Exception)
          {

          }
          // signal that we completed the cancel
          progress.CancelCompleted();
        }
        else
        {
          if (progress != null)
          {
            progress.Done = true;
          }
          logger.Info(string.Format("Download complete.  Task status = {0}, HTTP status = {1} ({2})", responseTask.Status, response.StatusCode, (int)response.StatusCode));
        }
        return responseTask;
      }
    }

    public void OnLoggedIn()
    {
      client.BaseUrl = new Uri(ConnectionSettingsViewModel.ServiceEndpointLibrary);
      connectId = ConnectionSettingsViewModel.ConnectId;
      if (ConnectionSettingsViewModel.EnableCredentialsChecked)
      {
        client.Authenticator = new HttpBasicAuthenticator(ConnectionSettingsViewModel.Username,
                                                          ConnectionSettingsViewModel.Password);
      }
      else
      {
        client.Authenticator = null;
      }
    }

    #region Private Methods

    /// <summary>
    /// Constructs the RestRequest to use when adding to library.
    /// </summary>
    /// <param name="request">The LibraryRequest instance containing the library request.</param>
    /// <returns></returns>
    private RestRequest CreateAddToLibraryRequest(LibraryRequest request)
    {
      var restRequest = new RestRequest("requests/?connectId={connectId}", Method.PUT);
      restRequest.RequestFormat = DataFormat.Json;
      restRequest.AddUrlSegment("connectId", connectId);

      // Construct the wrapping container and add the request data to it.
      var bodyData = new AddToLibraryRequestRoot()
      {
        LibraryRequest = request
      };

      restRequest.AddBody(bodyData);
      return restRequest;
    }

    /// <summary>
    /// Creates a general library request.
    /// </summary>
    /// <param name="requestId">The library request number.</param>
    /// <param name="httpVerb">Library service request (the Http verb parameter.)</param>
    private RestRequest CreateGeneralLibraryRequest(int requestId, Method httpVerb = Method.GET)
    {
      var restRequest = new RestRequest("request/{requestId}/?connectId={connectId}", httpVerb);
      restRequest.RequestFormat = DataFormat.Json;
      restRequest.AddUrlSegment("requestId", requestId.ToString());
      restRequest.AddUrlSegment("connectId", connectId);

      return restRequest;
    }

    /// <summary>
    /// Creates a request object to query the status of all library requests liven in library service.
    /// </summary>
    /// <returns></returns>
    private RestRequest CreateGetStatusForAllLibraryRequests()
    {
      var restRequest = new RestRequest("requests/pagedRequests/?connectId={connectId}", Method.GET);

      restRequest.RequestFormat = DataFormat.Json;
      restRequest.AddUrlSegment("connectId", connectId);
      return restRequest;
    }

    /// <summary>
    ///  Create a partial URL string used to target the download library item end point.
    /// </summary>
    /// <param name="requestId">A library request id.</param>
    /// <param name="requestItemId">A library request that is part of a container request.</param>
    /// <returns></returns>
    private string CreateDownloadItemLibraryRequest(int requestId, int? requestItemId = null)
    {
      if (requestItemId != null)
      {
        return string.Format("request/{0}/{1}/?connectId={2}", requestId, requestItemId, connectId);
      }
      else
      {
        return string.Format("request/tar/{0}/?connectId={1}", requestId, connectId);
      }
    }

    /// <summary>
    /// Sets up the general request.
    /// </summary>
    /// <param name="requestId">Library request identifier.</param>
    /// <param name="httpVerb">Http verb.</param>
    /// <returns></returns>
    private Task<LibraryResponseRoot> CreateGeneralLibraryRequestTask(int requestId, Method httpVerb)
    {
      var tcs = new TaskCompletionSource<LibraryResponseRoot>();

      RestRequest request = CreateGeneralLibraryRequest(requestId, httpVerb);
      IRestResponse<LibraryResponseRoot> response = client.Execute<LibraryResponseRoot>(request);
      HandleServiceResponse(tcs, response);
      return tcs.Task;
    }

    /// <summary>
    /// Helper method to handle service and http response possibilities
    /// </summary>
    /// <typeparam name="T">Generic type to accomodate library services data response.</typeparam>
    /// <param name="tcs">Task completion source</param>
    /// <param name="resp">The generic rest response</param>
    private void HandleServiceResponse<T>(TaskCompletionSource<T> tcs, IRestResponse<T> resp)
    {
      if (resp.ResponseStatus == ResponseStatus.Completed)
      {
        if (resp.Data != null)
        {
          string status = GetStatus(resp);

          // Check on the library service (TA2) side that the request status might have errored out.
          if (status == "Errored")
          {
            tcs.TrySetException(
                  new LibraryServiceException(
                      "ImageConnect library service call failed.  Reason unknown."));
            return;
          }

          tcs.TrySetResult(resp.Data);
        }
        else
        {
          tcs.TrySetException(
                  new LibraryServiceException(
                      "ImageConnect library service call failed.  No data was returned from service."));
          return;
        }
      }
      else if (resp.ErrorException != null)
      {
        IList<Exception> exceptions = new List<Exception>();
        exceptions.Add(new LibraryServiceException(resp.ErrorMessage, resp.ErrorException));
        tcs.TrySetException(exceptions);
      }
      else if (resp.ErrorMessage != null && resp.ErrorMessage != String.Empty)
      {
        tcs.TrySetException(new LibraryServiceException(resp.ErrorMessage));
      }
      else if (resp.ResponseStatus != ResponseStatus.Completed)
      {
        tcs.TrySetException(
              new LibraryServiceException(
                  "ImageConnect library service call returned non-completed status: "
                  + resp.ResponseStatus
                  + " Check the add to library options."));
        return;
      }
      else
      {
        tcs.TrySetException(
                new LibraryServiceException(
                    "ImageConnect library service call failed.  Reason unknown."));
      }
    }

    /// <summary>
    /// Get the library request status from the Library response data.
    /// </summary>
    /// <typeparam name="T">Generic type for handling various library servicres calls data types.</typeparam>
    /// <param name="resp">The generic rest response variable.</param>
    /// <returns></returns>
    private string GetStatus<T>(IRestResponse<T> resp)
    {
      if (resp.Data.GetType() == typeof(LibraryResponseRoot))
      {
        LibraryResponseRoot shResp = (resp.Data as LibraryResponseRoot);
        return shResp.LibraryRequest.status;
      }
      else if (resp.Data.GetType() == typeof(AllLibraryResponseRoot))
      {
        AllLibraryResponseRoot shAllResp = (resp.Data as AllLibraryResponseRoot);
        return shAllResp.JsonResult.Status;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Handle a slow library call where the library only returns one requestId.
    /// Adds the single library item to the complete library response.
    /// </summary>
    /// <param name="resp"></param>
    /// <returns></returns>
    private void ConvertSingleLibraryItemResponseToMultiple(
      TaskCompletionSource<AllLibraryResponseRoot> tcs,
      IRestResponse<AllLibraryResponseRoot> resp)
    {
      // Get needed requestId
      AllLibraryResponseRootSingle lrslib
        = jsonDeserializer.Deserialize<AllLibraryResponseRootSingle>(resp);

      // Get the rest of the original library request response.
      AllLibraryResponseRoot almr = resp.Data;

      // Add the missing status requestId to the current library response.
      almr.JsonResult.data.libraryRequests[0].LibraryRequest
          .Add(lrslib.JsonResult.data.libraryRequests[0].LibraryRequest);

      tcs.TrySetResult(almr);
    }

    /// <summary>
    /// Parse results from library query and fix them, then the JSON doesn't need FixLibrary to call.
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    private static string FixEVLibraryJson(string json)
    {
      var engine = new JScriptEngine();

      engine.Execute(Resource.json2);
      engine.Execute(Resource.FixEVLibraryJSON);

      ScriptInfo scriptInfo = new ScriptInfo();
      scriptInfo.EVLibraryJson = json;
      engine.AddHostObject("evLibraryJson", scriptInfo);

      // Only set the fixed JSON if it can be parsed, otherwise the original JSON is returned.
      string str =
              @"
try {
    var obj = JSON.parse(evLibraryJson.EVLibraryJson);
    FixEVLibraryJson(obj)
    evLibraryJson.EVLibraryJsonFixed = JSON.stringify(obj, null, 4);
}
catch(exp) {
}
";

      engine.Evaluate(str);
      engine.Dispose();
      return scriptInfo.EVLibraryJsonFixed ?? json;
    }
    #endregion Private Methods
  }
  public class ScriptInfo
  {
    public String EVLibraryJson;
    public String EVLibraryJsonFixed;

    public ScriptInfo()
    {
    }
  }
}
