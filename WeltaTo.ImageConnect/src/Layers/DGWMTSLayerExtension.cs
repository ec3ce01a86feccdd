using WeltaTo.ImageConnect.Models;

namespace WeltaTo.ImageConnect.Layers
{
	public class DGWMTSLayerExtension
	{
		// Indicates that this is the base layer for loaded imagery
		public bool BaseLayer { get; set; }

		// Indicates that this is one of the VISNAV layers
		public bool AdditionalImagery { get; set; }

		// Indicates that this is one of the default seamlines or related layers
		public bool DefaultImagery { get; set; }

		// Store the catalog feature instance that has been loaded from the catalog.
		public CatalogFeature CatalogFeature { get; set; }

		// Indicates that this is the VISNAV layer
		public bool VisnavLayer { get; set; }
	}
}
