using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using ESRI.ArcGIS.Framework;
using GalaSoft.MvvmLight.Ioc;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.ViewModel;

namespace WeltaTo.ImageConnect.View
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml: the ImageConnect dockable window, listing the orders of My Library.
	/// </summary>
	public partial class MainWindow : UserControl
	{
		public MainWindow()
		{
			InitializeComponent();
			MyLibrary = new MyLibraryItems(lbMyLibrary);
		}

		public MyLibraryItems MyLibrary { get; private set; }

		public static IDockableWindow GetDockableWindow()
		{
			var dwm = ArcMap.DockableWindowManager;
			var uid = new ESRI.ArcGIS.esriSystem.UIDClass();
			uid.Value = ThisAddIn.IDs.WeltaTo_ImageConnect_View_MainWindow;
			return dwm.GetDockableWindow(uid);
		}

		/// <summary>
		/// The list of My Library orders in the main window.
		/// </summary>
		public class MyLibraryItems
		{
			private readonly ListBox list;
			private ShowMyLibraryItemsViewModel libraryViewModel;
			private ObservableCollection<LibraryResponse> fetchedItems;

			public MyLibraryItems(ListBox list)
			{
				this.list = list;
			}

			/// <summary>
			/// Lists the orders that My Library last fetched while the user is logged in and the map is zoomed in
			/// to the imagery scale, and empties the list otherwise. Called on every poll: it asks the server nothing.
			/// </summary>
			public void UpdateMyLibraryItemsTocIfZoomedIn()
			{
				var vm = SimpleIoc.Default.GetInstance<ShowMyLibraryItemsViewModel>();
				if (vm != libraryViewModel)
				{
					// A new login gives a new view model; take its orders when it has fetched them.
					libraryViewModel = vm;
					fetchedItems = null;
					vm.PropertyChanged += (s, e) =>
					{
						if (s == libraryViewModel && e.PropertyName == "AllLibraryResponse")
							fetchedItems = libraryViewModel.AllLibraryResponse;
					};
				}

				bool zoomedIn = vm.LoggedIn && SimpleIoc.Default.GetInstance<LayerApplicationService>().WithinFetchScale;
				list.ItemsSource = zoomedIn ? fetchedItems : null;
			}
		}

		#region Nested type: AddinImpl

		public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
		{
			System.Windows.Forms.Integration.ElementHost m_windowUI;

			public AddinImpl()
			{
			}
			protected override IntPtr OnCreateChild()
			{
				m_windowUI = new System.Windows.Forms.Integration.ElementHost();
				m_windowUI.Child = new MainWindow();
				return m_windowUI.Handle;
			}
			protected override void Dispose(bool disposing)
			{
				if (m_windowUI != null)
					m_windowUI.Dispose();

				base.Dispose(disposing);
			}

			public MainWindow MainWindow
			{
				get { return m_windowUI.Child as MainWindow; }
			}
		}

		#endregion
	}
}
