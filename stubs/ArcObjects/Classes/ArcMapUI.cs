// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.ArcMapUI classes: the ArcMap document with its focus map, table of contents
// and document events, and table windows), written for this project from its callers; not the vendor's code.
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.ArcMapUI
{
    /// <summary>The table of contents' "Display" view and the item selected in it.</summary>
    public class ContentsViewClass : IContentsView
    {
        public string Name { get { return "Display"; } }
        public int hWnd { get; set; }
        public object SelectedItem { get; set; }
    }

    /// <summary>
    /// The ArcMap document: one focus map (a new map is in Web Mercator, EPSG:3857), the table of contents, the command
    /// bars, and the document events, raised by NewDocument / OpenDocument / CloseDocument.
    /// </summary>
    public class MxDocumentClass : IDocument, IMxDocument, IDocumentEvents_Event
    {
        private readonly ContentsViewClass contentsView = new ContentsViewClass();
        private readonly CommandBarsClass commandBars = new CommandBarsClass();
        private IDocumentEvents_NewDocumentEventHandler newDocument;
        private IDocumentEvents_OpenDocumentEventHandler openDocument;
        private IDocumentEvents_CloseDocumentEventHandler closeDocument;
        private IDocumentEvents_MapsChangedEventHandler mapsChanged;

        public MxDocumentClass() { FocusMap = CreateMap(); }

        public static IMap CreateMap()
        {
            IMap map = new MapClass();
            map.SpatialReference = ((ISpatialReferenceFactory2)new SpatialReferenceEnvironmentClass()).CreateSpatialReference(3857);
            return map;
        }

        public IMap FocusMap { get; private set; }
        public IActiveView ActiveView { get { return FocusMap as IActiveView; } }
        public ICommandBars CommandBars { get { return commandBars; } }

        public void AddLayer(ILayer layer) { FocusMap.AddLayer(layer); }

        // The stand-in draws no table of contents, so there is nothing to refresh.
        public void UpdateContents() { }

        public int ContentsViewCount { get { return 1; } }
        public IContentsView get_ContentsView(int index) { return contentsView; }
        public object SelectedItem { get { return contentsView.SelectedItem; } }
        public ILayer SelectedLayer { get { return contentsView.SelectedItem as ILayer; } }

        /// <summary>For the host: selects an item (a layer) in the table of contents.</summary>
        public void SelectItem(object item) { contentsView.SelectedItem = item; }

        /// <summary>For the host: File > New. Raises CloseDocument, replaces the focus map by a new one, raises NewDocument.</summary>
        public void NewDocument()
        {
            CloseDocument();
            FocusMap = CreateMap();
            if (newDocument != null) newDocument();
        }

        /// <summary>For the host: File > Open. Raises CloseDocument, takes the opened document's map (a new one if null), raises OpenDocument.</summary>
        public void OpenDocument(IMap map)
        {
            CloseDocument();
            FocusMap = map ?? CreateMap();
            if (openDocument != null) openDocument();
        }

        /// <summary>For the host: raises CloseDocument; the selection goes with the document.</summary>
        public void CloseDocument()
        {
            contentsView.SelectedItem = null;
            if (closeDocument != null) closeDocument();
        }

        /// <summary>For the host: raises MapsChanged.</summary>
        public void MapsChanged()
        {
            if (mapsChanged != null) mapsChanged();
        }

        event IDocumentEvents_NewDocumentEventHandler IDocumentEvents_Event.NewDocument { add { newDocument += value; } remove { newDocument -= value; } }
        event IDocumentEvents_OpenDocumentEventHandler IDocumentEvents_Event.OpenDocument { add { openDocument += value; } remove { openDocument -= value; } }
        event IDocumentEvents_CloseDocumentEventHandler IDocumentEvents_Event.CloseDocument { add { closeDocument += value; } remove { closeDocument -= value; } }
        event IDocumentEvents_MapsChangedEventHandler IDocumentEvents_Event.MapsChanged { add { mapsChanged += value; } remove { mapsChanged -= value; } }
    }

    /// <summary>Table windows: the stand-in opens none, so the set of open ones is empty.</summary>
    [Guid("F66B901C-4D8A-494C-BF0C-AECBD7324C50")]
    public class TableWindowClass : ITableWindow, ITableWindow3
    {
        public void Refresh() { }

        public void FindOpenTableWindows(out ISet tableWindows) { tableWindows = new WindowSet(); }

        private class WindowSet : ISet
        {
            public void Reset() { }
            public object Next() { return null; }
        }
    }
}
