/*
 * Backs the Add to Library dialog. A messenger notification for either the map selection or the
 * map extent first checks that the user is logged in. It then builds an area-of-interest polygon
 * in the default spatial reference and keeps only the visible WMTS catalog items that intersect
 * it. Their feature IDs, bounding box and area go into one shared LibraryOptions object, and only
 * then is the sender's callback run. The bound properties edit that same object, and choosing a
 * format can change other options with it. The command checks the name and then sends the request
 * through the library service, blocking until it finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WeltaTo.ArcGisUtility;
using WeltaTo.ImageConnect.Layers;
using WeltaTo.ImageConnect.Models;
using WeltaTo.ImageConnect.Services;
using WeltaTo.ImageConnect.Properties;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;

namespace WeltaTo.ImageConnect.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class AddtoLibraryViewModel : ViewModelBase, IDataErrorInfo
    {
        private static readonly log4net.ILog logger = AddInLogging.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        readonly WeltaTo.ImageConnect.Properties.Settings settings = WeltaTo.ImageConnect.Properties.Settings.Default;
        /// <summary>
        /// Matches whole names made only of word characters and spaces, with at least one
        /// character. "Area 1_b" passes, "Area-1" fails, and an empty name fails.
        /// </summary>
        Regex allowedNameChars = new Regex("^[\\w ]+$");

        private readonly ILibraryService libraryService;
        private readonly CatalogItemsViewModel cvm;
        private readonly ConnectionSettingsViewModel csvm;
        /// <summary>
        /// Single mutable options object that every bound property reads and writes. It is also
        /// serialized into the request sent by DoAddToLibrary.
        /// </summary>
        private LibraryOptions requestOptions;

        /// <summary>
        /// Shows whether the current format is not an RPF format. The Format setter uses it to
        /// restore non-RPF defaults only when leaving an RPF format.
        /// </summary>
        private bool nonRPFSelected;
        /// <summary>
        /// Area of the request envelope in square kilometres. UpdateLibraryRequestOptions writes it
        /// through the field, so no change notification is raised there.
        /// </summary>
        private double polyArea;
        private Action<NotificationMessageWithCallback> onAddtoLibraryAction;
        private RelayCommand addToLibraryCommand;

        /// <summary>
        /// In design mode it returns before anything is set, leaving the service, the view models
        /// and the options null. Otherwise it registers one handler for both the selection and
        /// extent tokens and builds the default options.
        /// </summary>
        public AddtoLibraryViewModel(ILibraryService libraryService)
        {
            if (IsInDesignMode)
            {
                return;
            }
            this.libraryService = libraryService;
            //view models
            csvm = SimpleIoc.Default.GetInstance<ConnectionSettingsViewModel>();
            cvm = SimpleIoc.Default.GetInstance<CatalogItemsViewModel>();            
            onAddtoLibraryAction = OnAddtoLibraryReceived;
            MessengerInstance.Register(this, NotificationTokens.ADD_TO_LIBRARY_SELECTED, onAddtoLibraryAction);
            MessengerInstance.Register(this, NotificationTokens.ADD_TO_LIBRARY_EXTENT, onAddtoLibraryAction);
            // Width and height are both found by turning the tile size's description into the
            // matching WidthHeight value, so the default tile is square. Interpolation and
            // resolution come from the user settings.
            requestOptions = new LibraryOptions() { Name = string.Empty,  Format = Format.GeoTiff, Compression = Compression.Zip, 
                Projection = Projection.Geographic, TileSize = TileSize.ts8192, Width = (int)WeltaTo.ImageConnect.Models.TileSize.ts8192.GetDescription().GetEnumValueFromDescription<WeltaTo.ImageConnect.Models.WidthHeight>(), 
                Height = (int)WeltaTo.ImageConnect.Models.TileSize.ts8192.GetDescription().GetEnumValueFromDescription<WeltaTo.ImageConnect.Models.WidthHeight>(), Interpolation=(Interpolation)settings.LibraryInterpolationMethod, Resolution=(Resolution)settings.LibraryResolution, RPMDownloadRequested = true };
            // The default format is GeoTiff, which is not RPF, so the flag starts true.
            NonRPFSelected = true;
        }

        /// <summary>
        /// Removes every messenger registration of this instance, which covers both notification
        /// tokens.
        /// </summary>
        public void Unregister()
        {
            MessengerInstance.Unregister(this);
        }

        /// <summary>
        /// Throws when the area of interest is empty or when no visible catalog item intersects it.
        /// OnAddtoLibraryReceived catches these messages and shows them to the user.
        /// </summary>
        public void SetLibraryRequest_WYSIWYG( IPolygon aoi )
        {
            if( !aoi.IsEmpty )
            {
                var catalogItems = GetCurrentlyVisibleCatalogItems().ToList();
                var visibleIntersectItems = catalogItems.Where( i => aoi.Intersects(i.Geometry) ).ToList();

                if( visibleIntersectItems.Count() > 0 )
                {
                    UpdateLibraryRequestOptions(aoi.Envelope, visibleIntersectItems);
                }
                else
                {
                    throw new Exception("No visible imagery catalog items intersect requested area.  Turn on the WMTS layers in the table of contents that you want to add to the library.");
                }
            }
            else
            {
                throw new Exception("Select one or more polygons from any feature classes to create the new library item from.");
            }
        }

        /// <summary>
        /// Uses the envelope of one catalog item as the area, with no check for visibility or
        /// intersection.
        /// </summary>
        public void SetLibraryRequestByCatalogItem(CatalogFeature catalogItem)
        {
            UpdateLibraryRequestOptions(catalogItem.Geometry.Envelope, new[] { catalogItem }.ToList());
        }

        /// <summary>
        /// Clearing the name makes CanAddToLib false, which disables the command until a valid name
        /// is typed.
        /// </summary>
        public void Reset()
        {
            Name = "";
        }

        #region Library Options
        public LibraryOptions RequestOptions
        {
            get { return requestOptions; }
            // Replacing the object changes what every other property reads, but only
            // "RequestOptions" is announced.
            set
            {
                if (requestOptions == value) { return; }
                requestOptions = value;
                RaisePropertyChanged("RequestOptions");
            }
        }
        public string Name
        {
            get { return requestOptions.Name; }
            set
            {
                if (requestOptions.Name == value) { return; }
                requestOptions.Name = value;
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// Choosing RPF_05, RPF_1 or RPF_5 forces Geographic projection, RPF resolution and the RPF
        /// tile size. Through the TileSize setter, that also resets width and height. Leaving RPF
        /// for another format restores the settings resolution, the 8192 tile size and Zip, but
        /// keeps the projection. Switching between two non-RPF formats changes nothing else.
        /// </summary>
        public Format Format
        {
            get { return requestOptions.Format; }
            set
            {
                if (requestOptions.Format == value) { return; }
                // The format is stored before the other options cascade, so anything reading the
                // options during the cascade sees the new format.
                requestOptions.Format = value;
                if (value == Format.RPF_05 || value == Format.RPF_1 || value == Format.RPF_5)
                {
                    Projection = Projection.Geographic;
                    Resolution = Resolution.RPF;
                    TileSize = TileSize.tsRPF;
                    NonRPFSelected = false;
                }
                else if (NonRPFSelected == false)
                {
                    Resolution = (Resolution)settings.LibraryResolution;
                    TileSize = TileSize.ts8192;
                    Compression = Compression.Zip;
                    NonRPFSelected = true;
                }
                RaisePropertyChanged("Format");
            }
        }
        public Compression Compression
        {
            get { return requestOptions.Compression; }
            set
            {
                if (requestOptions.Compression == value) { return; }
                requestOptions.Compression = value;
                RaisePropertyChanged("Compression");
            }
        }
        public Resolution Resolution
        {
            get { return requestOptions.Resolution; }
            set
            {
                if (requestOptions.Resolution == value) { return; }
                requestOptions.Resolution = value;
                RaisePropertyChanged("Resolution");
            }
        }
        public TileSize TileSize
        {
            get { return requestOptions.TileSize; }
            set
            {
                if (requestOptions.TileSize == value) { return; }
                requestOptions.TileSize = value;
                // Reads the TileSize property, which already returns the new value stored on the
                // line above. Width and height come from the same mapping, so tiles stay square.
                requestOptions.Width = (int)TileSize.GetDescription().GetEnumValueFromDescription<WeltaTo.ImageConnect.Models.WidthHeight>();
                requestOptions.Height = (int)TileSize.GetDescription().GetEnumValueFromDescription<WeltaTo.ImageConnect.Models.WidthHeight>();
                RaisePropertyChanged("TileSize");
            }
        }
        public Projection Projection
        {
            get { return requestOptions.Projection; }
            set
            {
                if (requestOptions.Projection == value) { return; }
                requestOptions.Projection = value;
                RaisePropertyChanged("Projection");
            }
        }
        public bool NonRPFSelected
        {
            get { return nonRPFSelected; }
            set
            {
                // Raises a change notification even when the value is unchanged.
                nonRPFSelected = value;
                RaisePropertyChanged("NonRPFSelected");
            }
        }
        public bool RPMDownloadRequested
        {
            get
            {
                return requestOptions.RPMDownloadRequested;
            }
            set
            {
                requestOptions.RPMDownloadRequested = value;
                RaisePropertyChanged("RPMDownloadRequested");
            }
        }

        #endregion //Library Options

        #region Validation
        public double PolyArea
        {
            get
            {
                return polyArea;
            }
            set
            {
                if (polyArea == value)
                    return;
                polyArea = value;
                RaisePropertyChanged("PolyArea");
                // PolyAreaRepresentation is derived from polyArea, so it is announced with it.
                RaisePropertyChanged("PolyAreaRepresentation");
            }
        }
        public string PolyAreaRepresentation
        {
            get
            {
                // Groups thousands and keeps two decimals, so 12345.678 becomes "12,345.68 km²"
                // and 0 becomes "0.00 km²".
                return string.Format( "{0:#,###0.00}", polyArea) + " km²";
            }
        }
        public bool HasRpmLayerAccess
        {
            // Reads a static flag, so no change is announced if the account type changes.
            get { return ConnectionSettingsViewModel.IsGovernmentAccount; }
        }
        #endregion

        /// <summary>
        /// Runs only when logged in. The area of interest comes from the selected polygons or from
        /// the display extent, depending on the token, and is projected to DEFAULT_SRID when its
        /// factory code differs. Any exception, including the ones from SetLibraryRequest_WYSIWYG,
        /// is logged and shown. msg.Execute is reached only after the options were filled without
        /// error.
        /// </summary>
        private void OnAddtoLibraryReceived( NotificationMessageWithCallback msg)
        {
            try
            {                
                if (csvm.LogInChecked)
                {
                    var aoi = new PolygonClass() as IPolygon;
                 
                    if (msg.Notification == NotificationTokens.ADD_TO_LIBRARY_SELECTED)
                    {
                        aoi = this.GetSelectedPolyEnv();

                    }
                    else if (msg.Notification == NotificationTokens.ADD_TO_LIBRARY_EXTENT)
                    {
                        aoi = this.GetMapExtentAsPoly();
                    }

                    if (aoi.SpatialReference.FactoryCode != AddInEnvironment.DEFAULT_SRID)
                    {
                        // Bringing the polygon into the default spatial reference keeps the
                        // bounding box and the intersection test in the same coordinates as the
                        // catalog geometries.
                        aoi = aoi.Project(AddInEnvironment.DEFAULT_SRID) as IPolygon;
                    }
                    SetLibraryRequest_WYSIWYG(aoi);
                    msg.Execute();
                }
                else
                {
                    AddInEnvironment.HandleICError("Please login to the services first.");
                }                     
            }
            catch (Exception ex)
            {
                logger.Error("Could not open Add To Library dialog.", ex);
                AddInEnvironment.HandleICError("Could not open Add To Library dialog.", ex);
            }
        }

        /// <summary>
        /// Created on first access. CanAddToLib serves as its can-execute check, so the command
        /// stays disabled while the name is invalid.
        /// </summary>
        public RelayCommand AddToLibraryCommand
        {
            get
            {
                if (addToLibraryCommand == null)
                {
                    addToLibraryCommand = new RelayCommand(DoAddToLibrary, CanAddToLib);
                }
                return addToLibraryCommand;
            }
        }
        /// <summary>
        /// Sends the name and the serialized options, with the other request fields set to fixed
        /// values. Wait blocks the calling thread until the service finishes, and the success
        /// window opens only if it finishes without error.
        /// </summary>
        private void DoAddToLibrary()
        {
            try
            {
                var request = new LibraryRequest()
                {
                    id                  = -1,
                    memberAccountId     = 0,
                    memberUserId        = -1,
                    name                = requestOptions.Name,
                    percentComplete     = -1,
                    requestItems        = null,
                    requestOptions      = requestOptions.ToString(),
                    status              = "Unknown",
                };

                var serviceResult = libraryService.AddToLibraryAsync(request);
                serviceResult.Wait();
                AddInEnvironment.OpenAddToLibrarySuccessWindow();
            }
            catch (AggregateException ae)
            {
                StringBuilder errors = new StringBuilder();
                foreach (Exception x in ae.InnerExceptions)
                {
                    errors.Append(x.Message + "\n");
                }
                var reqOptions = requestOptions.ToString();

                AddInEnvironment.HandleICError("Error in Add to Library for request with options:\n" + reqOptions, null, errors.ToString());
                logger.Error("Error in Add to Library for request with options:\n" + reqOptions, ae);
            }
        }
        /// <summary>
        /// Returns the union of the selected polygon features of the focus map as an IPolygon
        /// </summary>
        /// <returns></returns>
        private IPolygon GetSelectedPolyEnv()
        {
            // Reset puts the enumeration back at the first selected feature before UnionPolys
            // walks it.
            var enumFE = AddInEnvironment.Map.FeatureSelection as IEnumFeature;
            enumFE.Reset();
            return UnionPolys(enumFE);
        }
        /// <summary>
        /// Returns the current focus map display extents as a IPolygon
        /// </summary>
        /// <returns></returns>
        private IPolygon GetMapExtentAsPoly()
        {
            IEnvelope pEnvelope;
            int xPixSize;
            int yPixSize;
            AddInEnvironment.GetCurrentDisplayBounds(out pEnvelope, out xPixSize, out yPixSize);

            var segPoly = new PolygonClass();
            // Turns the displayed envelope into a rectangular polygon, so an extent request goes
            // through the same polygon path as a selection.
            segPoly.SetRectangle(pEnvelope);            
            var pPoly = segPoly as IPolygon;
            return pPoly;
        }
        /// <summary>
        /// Unions the polygon features of the input feature enumeration into one IPolygon
        /// </summary>
        /// <param name="enumFeat"></param>
        /// <returns></returns>
        private IPolygon UnionPolys(IEnumFeature enumFeat)
        {
            // Only features whose shape is a polygon are collected. ShapeCopy is projected, so the
            // stored feature geometry is left untouched. All copies go into one geometry bag, and
            // ConstructUnion on an empty polygon merges them into a single result tagged with the
            // default spatial reference.
            ITopologicalOperator unionizer = new PolygonClass() as ITopologicalOperator;
            IGeometryCollection geomcoll = new GeometryBagClass() as IGeometryCollection;
            IFeature currFeat;
            IGeometry geom;
            IPolygon poly;
            while ((currFeat = enumFeat.Next()) != null)
            {
                if (currFeat.Shape is IPolygon)
                {
                    geom = currFeat.ShapeCopy;
                    geom.Project(AddInEnvironment.DefaultSREF);
                    geomcoll.AddGeometry(geom, Type.Missing, Type.Missing);
                }
            }
            unionizer.ConstructUnion(geomcoll as IEnumGeometry);
            poly = unionizer as IPolygon;
            poly.SpatialReference = AddInEnvironment.DefaultSREF;
            return poly;
        }
                
        /// <summary>
        /// Walks the focus map's table of contents and keeps the catalog feature of each visible
        /// layer whose DGWMTSLayerExtension is marked as additional or default imagery. Layers
        /// without that extension are skipped.
        /// </summary>
        private IEnumerable<CatalogFeature> GetCurrentlyVisibleCatalogItems()
        {
            var catalogItems                            = new List<CatalogFeature>();
            DGWMTSLayerExtension catalogLayerExtension  = null;

            foreach( var layer in WeltaTo.ArcGisUtility.Utility.EnumerateTOCLayers(ArcMap.Document.FocusMap) )
            {
                catalogLayerExtension = WeltaTo.ArcGisUtility.Utility.GetLayerExtension<WeltaTo.ImageConnect.Layers.DGWMTSLayerExtension>(layer);
                if( layer.Visible && catalogLayerExtension != null )
                {
                    if( catalogLayerExtension.AdditionalImagery || catalogLayerExtension.DefaultImagery )
                    {
                        catalogItems.Add(catalogLayerExtension.CatalogFeature);
                    }
                }
            }                              
            return catalogItems;
        }

        /// <summary>
        /// Stores the IDs of the given items and the envelope as a box of lower-left and
        /// upper-right longitude and latitude. The area is computed from the envelope, not the
        /// polygon, so a diagonal or irregular selection counts its whole bounding rectangle.
        /// </summary>
        private void UpdateLibraryRequestOptions(IEnvelope env, IList<CatalogFeature> catalogItems)
        {
            //upper and lower coords to bbox coords
            double lowLong, lowLat;
            env.LowerLeft.QueryCoords(out lowLong, out lowLat);
            double upLong, upLat;
            env.UpperRight.QueryCoords(out upLong, out upLat);

            requestOptions.FeatureIds   = catalogItems.Select(i => i.FeatureId).ToList();            
            requestOptions.BBoxObj      = new BBox( lowLong, lowLat, upLong, upLat );
            //Used for enforcing the max area in the request
            polyArea = env.CalculateAlbersPolyAreaSqKM();            
        }

        /// <summary>
        ///   Returns false if "Ok" button should be disabled in add to library dialog.  This must be consistent with the IDataErrorInfo.Indexer message.
        /// </summary>
        /// <returns></returns>
        private bool CanAddToLib()
        {            
            return (allowedNameChars.IsMatch(this.Name) && this.Name.Length < 50);
        }

        /// <summary>
        /// Object-level error reporting is not provided, so validation is reported only through the
        /// indexer.
        /// </summary>
        public  string Error    { get { throw new NotSupportedException(); } }
        /// <summary>
        /// Ignores the property name and applies the name rule to every bound property. Any
        /// property returns the same message while the name is invalid.
        /// </summary>
        public string this[ string name ]
        {
            get
            {
                string error = string.Empty;
                if (!this.CanAddToLib())
                {
                    error = "Library request name must be less than 50 characters and contain only letters, numbers, underscores, and spaces.";                    
                }

                return error;
            }
        }        
    }
}
