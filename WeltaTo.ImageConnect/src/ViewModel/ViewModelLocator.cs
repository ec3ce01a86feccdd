using WeltaTo.ImageConnect.Services;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace WeltaTo.ImageConnect.ViewModel
{
    /// <summary>
    /// View model locator
    /// </summary>
    public class ViewModelLocator
    {
        private static ServiceLocatorProvider _serviceLocatorProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelLocator"/> class.
        /// </summary>
        public ViewModelLocator()
        {
            Register();
        }

        /// <summary>
        /// Registers the view models
        /// </summary>
        public void Register()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            if (GalaSoft.MvvmLight.ViewModelBase.IsInDesignModeStatic)
            {
                SimpleIoc.Default.Register<IOGCWFSService, DesignTimeWFSService>();
            }
            else
            {
                SimpleIoc.Default.Register<LayerApplicationService>();
                SimpleIoc.Default.Register<IOGCWFSService, OGCWFSService>();
                SimpleIoc.Default.Register<IOGCWMTSService, OGCWMTSService>();
                SimpleIoc.Default.Register<IGeoServerService, GeoServerService>();
                SimpleIoc.Default.Register<ILibraryService, RestSharpLibraryService>();
                SimpleIoc.Default.Register<ICatalogService, RestSharpCatalogService>();
                SimpleIoc.Default.Register<ISourcePackageService, SourcePackageService>();
            }

            SimpleIoc.Default.Register<CatalogItemsViewModel>();
            SimpleIoc.Default.Register<ConnectionSettingsViewModel>();
            SimpleIoc.Default.Register<AddtoLibraryViewModel>();
            SimpleIoc.Default.Register<ShowMyLibraryItemsViewModel>();
        }

        public void Unregister()
        {
            SimpleIoc.Default.GetInstance<LayerApplicationService>().Unregister();
            SimpleIoc.Default.GetInstance<AddtoLibraryViewModel>().Unregister();
            SimpleIoc.Default.GetInstance<CatalogItemsViewModel>().Unregister();
            SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>().Unregister();

            SimpleIoc.Default.Unregister<LayerApplicationService>();
            SimpleIoc.Default.Unregister<IOGCWFSService>();
            SimpleIoc.Default.Unregister<IOGCWMTSService>();
            SimpleIoc.Default.Unregister<IGeoServerService>();
            SimpleIoc.Default.Unregister<ILibraryService>();
            SimpleIoc.Default.Unregister<ICatalogService>();
            SimpleIoc.Default.Unregister<ISourcePackageService>();
            SimpleIoc.Default.Unregister<CatalogItemsViewModel>();
            SimpleIoc.Default.Unregister<AddtoLibraryViewModel>();
            SimpleIoc.Default.Unregister<ShowMyLibraryItemsViewModel>();
        }

        public void Reregister()
        {
            Unregister();
            Register();
            // The add-to-library buttons' messages need a receiver before anything asks for the view model.
            SimpleIoc.Default.GetInstance<AddtoLibraryViewModel>();
        }

        /// <summary>
        /// Gets the CatalogItems view model
        /// </summary>
        /// <value>An instance of the CatalogItems view model, obtained through an IOC container.</value>
        public CatalogItemsViewModel CatalogItems
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CatalogItemsViewModel>();
            }
        }

        /// <summary>
        /// Gets the Adding to library view model
        /// </summary>
        /// <value>An instance of the AddingToLibrary view model, obtained through an IOC container.</value>
        public AddtoLibraryViewModel AddtoLibrary
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddtoLibraryViewModel>();
            }
        }

        /// <summary>
        /// Gets the ConnectionSettings view model
        /// </summary>
        /// <value>An instance of the ConnectionSettings view model, obtained through an IOC container.</value>
        public ConnectionSettingsViewModel ConnectionSettings
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ConnectionSettingsViewModel>();
            }
        }

        public ShowMyLibraryItemsViewModel ShowMyLibraryItems
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ShowMyLibraryItemsViewModel>();
            }
        }

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
