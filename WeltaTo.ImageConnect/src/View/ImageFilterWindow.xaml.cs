/*
 * Provides the image filter panel, a WPF control hosted in an ArcMap dockable window. Each control
 * builds its own default FilterImagery model and view model and binds to them. Apply and Reset
 * rebuild the additional imagery table of contents through the shared CatalogItemsViewModel and
 * then refresh ArcMap's contents view. The nested AddinImpl creates the control inside an
 * ElementHost when ArcMap asks for the window's child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.ViewModel;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using GalaSoft.MvvmLight.Ioc;

namespace WeltaTo.ImageConnect.View
{
	/// <summary>
	/// Interaction logic for ImageFilterWindow.xaml
	/// </summary>
	public partial class ImageFilterWindow : UserControl
	{
		#region Constructors

		public ImageFilterWindow()
		{
			InitializeComponent();
			Model = FilterImagery.CreateDefault();
			ViewModel = new FilterImageryViewModel(Model);
			// Uses the same reset as the Reset button, so the panel opens in the state that Reset
			// restores.
			ViewModel.ResetDefaults();

			this.DataContext = ViewModel;
		}

		#endregion Constructors

		#region General Properties

		public FilterImagery Model { get; private set; }
		public FilterImageryViewModel ViewModel { get; private set; }

		#endregion General Properties

		#region Public Get Dockable Window Methods

		public static IDockableWindow GetDockableWindow()
		{
			var dwm = ArcMap.Application as IDockableWindowManager;
			var uid = new ESRI.ArcGIS.esriSystem.UIDClass();
			uid.Value = ThisAddIn.IDs.WeltaTo_ImageConnect_View_ImageFilterWindow;
			return dwm.GetDockableWindow(uid);
		}

		public static ImageFilterWindow GetImageFilterWindow()
		{
			// The result is discarded; the lookup is made so that ArcMap has created the window
			// before the add-in instance is read.
			GetDockableWindow();
			var addin = AddIn.FromID<AddinImpl>(ThisAddIn.IDs.WeltaTo_ImageConnect_View_ImageFilterWindow);
			if (addin == null)
				return null;
			return addin.ImageFilterWindow;
		}

		#endregion Public Get Dock Window Methods

		#region Control Event Handlers

		void btnApply_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var viewModel = SimpleIoc.Default.GetInstance<CatalogItemsViewModel>();
			viewModel.UpdateAdditionalImageryToc();
			ArcMap.Document.UpdateContents();
		}

		void btnReset_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Defaults must be restored before the rebuild, or the table of contents would reflect
			// the old filter.
			ViewModel.ResetDefaults();

			var viewModel = SimpleIoc.Default.GetInstance<CatalogItemsViewModel>();
			viewModel.UpdateAdditionalImageryToc();
			ArcMap.Document.UpdateContents();
		}

		private void TextBox_KeyEnterUpdate(object sender, KeyEventArgs e)
		{
			// Pushes the typed text to the view model on Enter instead of waiting for the text box
			// to lose focus.
			if (e.Key == Key.Return)
			{
				TextBox tBox = (TextBox)sender;
				DependencyProperty prop = TextBox.TextProperty;

				BindingExpression binding = BindingOperations.GetBindingExpression(tBox, prop);
				if (binding != null) { binding.UpdateSource(); }
			}
		}

		#endregion Control Event Handlers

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
				m_windowUI.Child = new ImageFilterWindow();
				return m_windowUI.Handle;
			}
			protected override void Dispose(bool disposing)
			{
				if (m_windowUI != null)
					m_windowUI.Dispose();

				base.Dispose(disposing);
			}

			public ImageFilterWindow ImageFilterWindow
			{
				// m_windowUI is set only in OnCreateChild, so this property works only after
				// ArcMap has created the window's child.
				get { return m_windowUI.Child as ImageFilterWindow; }
			}
		}

		#endregion

	}
}
