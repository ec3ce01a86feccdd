using System;
using System.Linq;
using System.Reflection;
using WeltaTo.OGCUtility.OGC;
using WeltaTo.ImageConnect.ViewModel;
using WeltaTo.OGCUtility;
using log4net;

namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    ///     The root OGC WMTS service
    /// </summary>
    public class OGCWMTSService : OGCService, IOGCWMTSService
    {
        private static readonly ILog logger = AddInLogging.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public OGCWMTSService()
        {
            ServiceType = ServiceType.WMTS;
            Version = "1.0.0";
        }

        /// <summary>
        ///     Indicates if the user has permission to stream the VisNav layer
        /// </summary>
        public bool AllowedVisnavLayer { get; set; }

        /// <summary>
        ///     Checks the WMTS capabilities document for the VisNav layer
        /// </summary>
        /// <param name="dataOGCCapabilities"></param>
        protected override void OnGetCapabilitiesDone(Capabilities dataOGCCapabilities)
        {
            var capabilities = dataOGCCapabilities as WmtsCapabilities;

            if (capabilities == null)
            {
                throw new Exception("Internal error.  Expected WMTS Capabilities document");
            }

            // Check if user has VisNav permission.  We check whether the WeltaTo:VisnavLC layer
            // is present and infer permission if that's the case.
            this.AllowedVisnavLayer = capabilities.Contents.Layers.Any(layer => layer.Identifier == "WeltaTo:VisnavLC");

            logger.Info("Visnav permission " + AllowedVisnavLayer);
        }
    }
}
