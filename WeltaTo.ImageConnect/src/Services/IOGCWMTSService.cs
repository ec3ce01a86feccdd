namespace WeltaTo.ImageConnect.Services
{
    /// <summary>
    /// Interface describing a service capable of performing a OGC WMTS connection and query of images
    /// </summary>
    public interface IOGCWMTSService : IConnectableService
    {
        /// <summary>
        /// Gets or sets a value indicating whether to allow adding the Visnav layers if the WMTS connection is successful or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> to allow the Visnav layers to be added if the WMTS connection is successful; otherwise, <c>false</c>.
        /// </value>
        bool AllowedVisnavLayer { get; set; }
    }
}
