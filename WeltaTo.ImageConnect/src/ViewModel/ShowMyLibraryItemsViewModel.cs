namespace WeltaTo.ImageConnect.ViewModel
{
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Threading.Tasks;
  using WeltaTo.ImageConnect.Models;
  using WeltaTo.ImageConnect.Services;
  using GalaSoft.MvvmLight.Command;
  using GalaSoft.MvvmLight.Messaging;

  /// <summary>
  /// ViewModel for Library Items Logistics
  /// </summary>
  public class ShowMyLibraryItemsViewModel : GalaSoft.MvvmLight.ViewModelBase, INotifyPropertyChanged
  {
    #region Variable Definitions

    // INotify property changed event.
    public event PropertyChangedEventHandler PropertyChanged;

    // Instantiate the services.
    private readonly ILibraryService libraryService;

    // Test event from elsewhere.
    private Action<NotificationMessage<string>> onTestAction;

    // Commands set up.
    private RelayCommand<object> deleteMyLibraryItemCommand;
    private RelayCommand<object> downloadMyLibraryItemCommand;
    private RelayCommand<object> downloadMyLibrarySubItemCommand;

    // Define the all library response observable collection.
    private ObservableCollection<LibraryResponse> _allLibraryResponse;

    // IsBusy flag indicates busy state when search starts, and done when it finishes (or fails.)
    private bool isBusy;

    // Busy message.
    private string busyMessage;

    private string _title;
    private readonly string DEFAULT_TITLE = " My Library";

    #endregion Variable Definitions

    /// <summary>
    /// Raises the PropertyChanged event for the given property.
    /// </summary>
    /// <param name="propertyName">Name of the changed property.</param>
    protected void NotifyPropertyChange(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #region Construction Methods

    /// <summary>
    /// Initializes a new instance of the ShowMyLibraryItemsViewModel
    /// </summary>
    /// <param name="libraryService"></param>
    public ShowMyLibraryItemsViewModel(ILibraryService libraryService)
    {
      if (IsInDesignMode)
      {
        // Design mode don't bother.
        return;
      }

      this.libraryService = libraryService;

      var instanceId = Guid.NewGuid().ToString();
      this.onTestAction = this.OnTestReceived;

      // Register to receive message settings for Download library in case authentication setting changes.
      MessengerInstance.Register(this, NotificationTokens.DOWNLOAD_LIBRARY_ITEMS, this.onTestAction);
    }

    /// <summary>
    /// Remove anything, related to this vm, from Messenger pool.
    /// </summary>
    public void Unregister()
    {
      // Unregister Messages
      MessengerInstance.Unregister(this);
    }

    /// <summary>
    /// Handler for Test event.
    /// </summary>
    /// <param name="msg"></param>
    private void OnTestReceived(NotificationMessage<string> msg)
    {
      var txt = msg.Content;
    }

    /// <summary>
    /// Called When User has been logged in.
    /// </summary>
    public void OnLoggedIn()
    {
      LoggedIn = true;
      if (ConnectionSettingsViewModel.EnableCredentialsChecked)
      {
        Title = " " + ConnectionSettingsViewModel.Username + "'s Library";
      }
      else
      {
        Title = " " + DEFAULT_TITLE;
      }
    }

    /// <summary>
    /// Called When User has been logged out.
    /// </summary>
    public void OnLoggedOut()
    {
      LoggedIn = false;
    }

    /// <summary>
    /// Message Handler for ShowLibraryItems messages.
    /// </summary>
    /// <param name="msg">A NotificationMessageWithCallback generic instance.</param>
    private void OnShowLibraryItemsReceived(NotificationMessageWithCallback msg)
    {
      object objMsg;
      try
      {
        objMsg = msg.Execute();
      }
      catch (Exception ex)
      {
        logger.Error("Error in add to library for selected feature.", ex);
        AddInEnvironment.HandleICError("Error in add to library for selected feature.", ex);
      }

    }
    #endregion Construction Methods

    #region Notifications

    /// <summary>
    /// Takes the supplied Library Response and determines whether we have a result.
    /// </summary>
    /// <param name="response"></param>
    /// <returns></returns>
    private bool HasResponse(AllLibraryResponseRoot response)
    {
      bool hasResponse = false;
      // Is there anything in the response to parse?
      if (response != null)
      {
        if (response.JsonResult != null)
        {
          if (response.JsonResult.data != null)
          {
            if (response.JsonResult.data.totalCount > 0)
            {
              if (response.JsonResult.data.libraryRequests[0] != null)
              {
                if (response.JsonResult.data.libraryRequests[0].LibraryRequest != null)
                {
                  hasResponse = true;
                }
              }
            }
          }
        }
      }

      return hasResponse;
    }

    /// <summary>
    /// Notification for when the delete library item is done.
    /// </summary>
    /// <param name="theTasks">The task that was executing.</param>
    private void OnDeleteLibraryItemDone(Task[] theTasks)
    {
      // Determine if the tasks errored.
      if (theTasks.Any(t => t.IsFaulted))
      {
        UponDeleteLibraryItemError(theTasks.First(t => t.IsFaulted).Exception);
        return;
      }

      OnDeleteLibraryItemSuccess();
    }

    /// <summary>
    /// Error handler of delete library item faulted: reports the error on the UI thread.
    /// </summary>
    private void UponDeleteLibraryItemError(AggregateException error)
    {
      IsBusy = false;
      Task.Factory.StartNew(() => AddInEnvironment.HandleICError("Error deleting library item.", error.InnerException),
          System.Threading.CancellationToken.None, TaskCreationOptions.None, ConnectionSettingsViewModel.UITaskScheduler);
    }

    /// <summary>
    /// Refreshes the library items after a successful delete.
    /// </summary>
    private void OnDeleteLibraryItemSuccess()
    {
      UpdateAllLibraryResponse();

      IsBusy = false;
    }
    #endregion Notifications

    #region Actions

    /// <summary>
    /// Does removal of library item and handles the error notifications.
    /// </summary>
    /// <param name="idParameter"></param>
    private void DoDeleteMyLibraryItem(object idParameter)
    {
      var result = System.Windows.MessageBox.Show("Are you sure you want to delete this item from the library?"
                      , "Delete item?"
                      , System.Windows.MessageBoxButton.YesNo);
      if (result != System.Windows.MessageBoxResult.Yes)
      {
        return;
      }

      // Convert the id to compare with library response requestId value.
      int requestId = int.Parse(idParameter.ToString());

      // The message to display while the later query is running
      BusyMessage = "Deleting Library Item.";

      // Show the busy indicator.
      IsBusy = true;

      var removeLibraryItemTask = Task<int>.Factory
          .StartNew(() => { return DeleteLibraryItem(requestId); });

      var allTasks = new[] { removeLibraryItemTask };

      Task.Factory
          .ContinueWhenAll(allTasks, theTasks => { OnDeleteLibraryItemDone(theTasks); });
    }

    /// <summary>
    /// Executes the library delete call, throws exception upon error.
    /// </summary>
    /// <param name="requestId">The library item request to remove.</param>
    /// <returns></returns>
    private int DeleteLibraryItem(int requestId)
    {
      Task<LibraryResponseRoot> response = libraryService.DeleteFromLibraryAsync(requestId);
      response.Wait();
      return response.Result.LibraryRequest.id;
    }

    /// <summary>
    /// Download action for a library item; does nothing.
    /// </summary>
    /// <param name="idParameter">Identifier of this library item to perform actions</param>
    private void DoDownloadMyLibraryItem(object idParameter)
    {
    }

    private void DoDownloadMyLibrarySubItem(object idParameter)
    {
      return;
    }
    #endregion Actions

    #region Commands

    /// <summary>
    /// Gets the DeleteMyLibraryItemCommand.
    /// </summary>
    public RelayCommand<object> DeleteMyLibraryItemCommand
    {
      get
      {
        if (deleteMyLibraryItemCommand == null)
        {
          try
          {
            deleteMyLibraryItemCommand = new RelayCommand<object>(param => DoDeleteMyLibraryItem(param));
          }
          catch (Exception ex)
          {
            logger.Error("Error in DeleteMyLibraryItemCommand.", ex);
            AddInEnvironment.HandleICError("Error in DeleteMyLibraryItemCommand.", ex);
          }
        }
        return deleteMyLibraryItemCommand;
      }
    }

    /// <summary>
    /// Gets the DownloadMyLibraryItemCommand.
    /// </summary>
    public RelayCommand<object> DownloadMyLibraryItemCommand
    {
      get
      {
        if (downloadMyLibraryItemCommand == null)
        {
          try
          {
            downloadMyLibraryItemCommand = new RelayCommand<object>(param => DoDownloadMyLibraryItem(param));
          }
          catch (Exception ex)
          {
            logger.Error("Error in DownloadMyLibraryItemCommand.", ex);
            AddInEnvironment.HandleICError("Error in DownloadMyLibraryItemCommand.", ex);
          }
        }
        return downloadMyLibraryItemCommand;
      }
    }

    /// <summary>
    /// Gets the DownloadMyLibrarySubItemCommand.
    /// </summary>
    public RelayCommand<object> DownloadMyLibrarySubItemCommand
    {
      get
      {
        if (downloadMyLibrarySubItemCommand == null)
        {
          try
          {
            downloadMyLibrarySubItemCommand = new RelayCommand<object>(param => DoDownloadMyLibrarySubItem(param));
          }
          catch (Exception ex)
          {
            logger.Error("Error in DownloadMyLibrarySubItemCommand.", ex);
            AddInEnvironment.HandleICError("Error in DownloadMyLibrarySubItemCommand.", ex);
          }
        }
        return downloadMyLibrarySubItemCommand;
      }
    }

    private static readonly log4net.ILog logger = AddInLogging.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion Commands

    #region Accessors

    /// <summary>
    /// Executes the library call and waits for its result.
    /// </summary>
    /// <returns></returns>
    public AllLibraryResponseRoot GetAllLibraryResponseRoot()
    {
      Task<AllLibraryResponseRoot> response = libraryService.GetStatusAllLibraryRequestsAsync();
      return response.Result;
    }

    /// <summary>
    /// Grabs the data from the Library response and converts it to the UI AllLibraryResponse object.
    /// </summary>
    /// <returns></returns>
    public ObservableCollection<LibraryResponse> GetAllLibraryResponse()
    {
      ObservableCollection<LibraryResponse> retVal = new ObservableCollection<LibraryResponse>();
      AllLibraryResponseRoot response = GetAllLibraryResponseRoot();
      // Check for valid response.
      if (HasResponse(response))
      {
        foreach (LibraryResponse r in response.JsonResult.data.libraryRequests[0].LibraryRequest)
        {
          retVal.Add(r);
        }
      }

      return retVal;
    }

    /// <summary>
    /// Refresh the library query from the library service.
    /// </summary>
    public void UpdateAllLibraryResponse()
    {
      AllLibraryResponse = GetAllLibraryResponse();
      NotifyPropertyChange("NoDataBlock");
    }

    public void DownloadLibraryItem(int requestId, string filePath, IDownloadProgress progress, int? requestItemId)
    {
      Task t = libraryService.DownloadLibraryItemAsync(requestId, filePath, progress, requestItemId);
      Task.WaitAny(t);

      // Throws an exception if there was an error; the caller will handle this.
      if (t.IsFaulted)
      {
        throw t.Exception.InnerException;
      }
    }

    #endregion Accessors

    #region Properties

    /// <summary>
    /// Gets and sets the AllLibraryResponse
    /// </summary>
    public ObservableCollection<LibraryResponse> AllLibraryResponse
    {
      get
      {
        if (_allLibraryResponse == null)
        {
          UpdateAllLibraryResponse();
        }
        return _allLibraryResponse;
      }
      set
      {
        _allLibraryResponse = value;
        NotifyPropertyChange("AllLibraryResponse");
      }
    }

    /// <summary>
    /// Gets and sets the ui busy state.
    /// </summary>
    public bool IsBusy
    {
      get
      {
        return this.isBusy;
      }

      set
      {
        if (this.isBusy == value)
        {
          return;
        }

        this.isBusy = value;
        this.NotifyPropertyChange("IsBusy");
      }
    }

    /// <summary>
    /// Gets and sets BusyMessage.
    /// </summary>
    public string BusyMessage
    {
      get
      {
        return this.busyMessage;
      }

      set
      {
        if (this.busyMessage == value)
        {
          return;
        }

        this.busyMessage = value;
        this.NotifyPropertyChange("BusyMessage");
      }
    }

    public string Title
    {
      get
      {
        return _title;
      }
      set
      {
        this._title = value;
        NotifyPropertyChange("Title");
      }
    }

    /// <summary>
    /// Gets the visibility of the "no data" block; hidden when there are library items.
    /// </summary>
    public System.Windows.Visibility NoDataBlock
    {
      get
      {
        if (AllLibraryResponse != null && AllLibraryResponse.Count > 0)
        {
          return System.Windows.Visibility.Hidden;
        }
        return System.Windows.Visibility.Visible;
      }
    }

    /// <summary>
    /// Gets and sets whether the user is logged in.
    /// </summary>
    public bool LoggedIn { get; set; }
    #endregion Properties
  }
}
