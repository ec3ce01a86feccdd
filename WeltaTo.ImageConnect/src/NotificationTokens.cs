namespace WeltaTo.ImageConnect
{
    /// <summary>
    /// Tokens of the MvvmLight Messenger messages sent within the add-in.  They are also compared
    /// with NotificationMessage.Notification, so each is a distinct string.
    /// </summary>
    public static class NotificationTokens
    {
        public const string ADD_TO_LIBRARY_EXTENT = "ADD_TO_LIBRARY_EXTENT";
        public const string ADD_TO_LIBRARY_SELECTED = "ADD_TO_LIBRARY_SELECTED";
        public const string CLOSE_CONNECTION_SETTINGS = "CLOSE_CONNECTION_SETTINGS";
        public const string DOWNLOAD_LIBRARY_ITEMS = "DOWNLOAD_LIBRARY_ITEMS";
        public const string ERROR_OCCURRED = "ERROR_OCCURRED";
        public const string LOGGED_IN = "LOGGED_IN";
        public const string LOGGED_OUT = "LOGGED_OUT";
        public const string SOURCE_PACKAGE_FETCHED = "SOURCE_PACKAGE_FETCHED";
    }
}
