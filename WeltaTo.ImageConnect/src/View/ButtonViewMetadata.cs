using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.ViewModel;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Windows;
using WeltaTo.OGCUtility;

namespace WeltaTo.ImageConnect.View
{
	public class ButtonViewMetadata : ESRI.ArcGIS.Desktop.AddIns.Button
	{
		public ButtonViewMetadata()
			: base()
		{
		}

		protected override void OnClick()
		{
			try
			{
				IMxDocument mxDoc = (IMxDocument)ArcMap.Application.Document;
				ILayer layer = mxDoc.SelectedLayer;

				var layerExtension = ArcGisUtility.Utility.GetLayerExtension<DGWMTSLayerExtension>(layer);

				// If this is one of our WMTS layers, we can retrieve standard metadata or VISNAV metadata...
				if (layerExtension != null && layerExtension.CatalogFeature != null)
				{
					AddInEnvironment.OpenViewMetadataWindow(layerExtension.CatalogFeature);
				}

				// ... but the base layer or VISNAV layer itself does not have metadata.
				else if (layerExtension != null && layerExtension.VisnavLayer)
				{
					System.Windows.Forms.MessageBox.Show("The VISNAV WMTS layer does not have metadata.");
				}
				else if (layerExtension != null && layerExtension.BaseLayer)
				{
					System.Windows.Forms.MessageBox.Show("The WeltaTo Default Tiled Imagery layer does not have metadata.");
				}

				// Error if the selected layer is not one of the above.
				else
				{
					System.Windows.Forms.MessageBox.Show("Selected layer is not a WeltaTo WMTS layer", "Error");
					return;
				}
			}
			catch (Exception ex)
			{
				ExceptionDialog.DisplayDialog("Exception while running command", ex);
			}
		}

		protected override void OnUpdate()
		{
		}
	}
}
