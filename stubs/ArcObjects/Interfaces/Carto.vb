' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Carto interfaces and enums), written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem
Imports ESRI.ArcGIS.Geometry
Imports ESRI.ArcGIS.Geodatabase
Imports ESRI.ArcGIS.Display

Namespace ESRI.ArcGIS.Carto

    Public Enum esriViewDrawPhase
        esriViewGeography = 2
    End Enum

    Public Enum esriSelectionResultEnum
        esriSelectionResultNew = 0
        esriSelectionResultAdd = 1
        esriSelectionResultSubtract = 2
        esriSelectionResultAnd = 3
        esriSelectionResultXOR = 4
    End Enum

    <ComImport, Guid("E1FB5E0F-E703-4115-B483-B140B11CDD24"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILayer
        Property Name As String
        Property Visible As Boolean
        Property MinimumScale As Double
    End Interface

    <ComImport, Guid("4E00A659-E7C1-4134-B764-AAF9FB7E425A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnumLayer
        Function [Next]() As ILayer
        Sub Reset()
    End Interface

    <ComImport, Guid("24EA15DC-A675-4F45-AB93-07733E44D8EC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISelection
    End Interface

    <ComImport, Guid("29BF32CD-CD85-4D40-A947-4A925710E6EA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IMap
        ReadOnly Property LayerCount As Integer
        ReadOnly Property Layer(index As Integer) As ILayer
        ReadOnly Property Layers(Optional uid As IUID = Nothing, Optional recursive As Boolean = False) As IEnumLayer
        Sub AddLayer(layer As ILayer)
        Sub DeleteLayer(layer As ILayer)
        ''' <summary>
        ''' Read-only in this stub, whereas IMap.MapScale in ArcObjects can also be set to change
        ''' the map's scale.
        ''' </summary>
        ReadOnly Property MapScale As Double
        Property SpatialReference As ISpatialReference
        ReadOnly Property FeatureSelection As ISelection
    End Interface

    <ComImport, Guid("92A896B0-DC15-4DAB-B027-FD15BFCAA547"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IMapLayers
        Sub InsertLayer(layer As ILayer, autoArrange As Boolean, pos As Integer)
        Sub InsertLayerInGroup(pGroupLayer As IGroupLayer, layer As ILayer, autoArrange As Boolean, pos As Integer)
        Sub DeleteLayer(layer As ILayer)
    End Interface

    <ComImport, Guid("2211B3E6-0E20-472A-A9F8-72FA2EC84DE9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IActiveView
        ReadOnly Property ScreenDisplay As IScreenDisplay
        Sub PartialRefresh(phase As esriViewDrawPhase, data As Object, envelope As IEnvelope)
        Property Extent As IEnvelope
        Sub Refresh()
    End Interface

    Public Delegate Sub IActiveViewEvents_ItemDeletedEventHandler(Item As Object)
    Public Delegate Sub IActiveViewEvents_ContentsChangedEventHandler()

    ''' <summary>
    ''' Only two of the active view events are declared; ArcObjects also raises others, such as
    ''' ItemAdded, SelectionChanged and AfterDraw.
    ''' </summary>
    <ComImport, Guid("8BC65CC4-6C4F-42A3-AA52-FB1CCE48B253"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IActiveViewEvents_Event
        Event ItemDeleted As IActiveViewEvents_ItemDeletedEventHandler
        Event ContentsChanged As IActiveViewEvents_ContentsChangedEventHandler
    End Interface

    <ComImport, Guid("FAFA6C75-3049-445E-AA91-69FEB2AFEE27"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureLayer
        Inherits ILayer
        Property FeatureClass As IFeatureClass
        Property DisplayField As String
        ''' <summary>
        ''' ArcObjects declares AreaOfInterest on ILayer; here it sits on IFeatureLayer, so other
        ''' layer types in this stub lack it.
        ''' </summary>
        ReadOnly Property AreaOfInterest As IEnvelope
    End Interface

    <ComImport, Guid("0B33E639-C898-4227-8F2A-9AF1E13D5C65"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureRenderer
    End Interface

    ''' <summary>
    ''' In ArcObjects IGeoFeatureLayer inherits IFeatureLayer, but here it inherits nothing, so a
    ''' reference of this type exposes only Renderer and must be cast to reach the layer's name or
    ''' feature class.
    ''' </summary>
    <ComImport, Guid("6EB5D390-B5FC-42BF-A881-0D7C4C64CC9F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeoFeatureLayer
        Property Renderer As IFeatureRenderer
    End Interface

    <ComImport, Guid("E77BF1DB-8D89-40FB-A693-C9C715CF3C51"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureLayerDefinition
        Property DefinitionExpression As String
        Function CreateSelectionLayer(LayerName As String, useCurrentSelection As Boolean, joinTableNames As String, Expression As String) As IFeatureLayer
    End Interface

    <ComImport, Guid("6DADE624-502B-456A-90E0-BA740912823F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureSelection
        Sub Clear()
        Sub SelectFeatures(Filter As IQueryFilter, Method As esriSelectionResultEnum, justOne As Boolean)
    End Interface

    <ComImport, Guid("A61E4E08-471D-4C22-B012-F12249A2546E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGroupLayer
        Inherits ILayer
        Sub Add(Layer As ILayer)
    End Interface

    <ComImport, Guid("4824A509-4334-4BA5-97F9-A977570CC129"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ICompositeLayer
        ReadOnly Property Count As Integer
        ReadOnly Property Layer(index As Integer) As ILayer
    End Interface

    <ComImport, Guid("DE7B2E5E-4DDB-43E6-8617-F8EC98722F8F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILayerEffects
        Property Transparency As Short
    End Interface

    <ComImport, Guid("C98C7344-2C91-4E5B-82DE-EE63CC61C573"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILayerExtensions
        ReadOnly Property ExtensionCount As Integer
        ReadOnly Property Extension(index As Integer) As Object
        Sub AddExtension(ext As Object)
    End Interface

    <ComImport, Guid("AAF300E7-B7C1-4F10-9F15-807B62D7827D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILayerPosition
        Property LayerWeight As Double
    End Interface

    <ComImport, Guid("BBC23A61-4319-44CC-B521-6362C467B775"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILegendGroup
        Property Visible As Boolean
    End Interface

    <ComImport, Guid("2168DAFB-D3F9-42EA-9833-8199E6F014B0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILegendInfo
        ReadOnly Property LegendGroupCount As Integer
        ReadOnly Property LegendGroup(index As Integer) As ILegendGroup
    End Interface

    <ComImport, Guid("6E9969FC-7EBC-4492-B535-73DDD4F76221"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISimpleRenderer
        Property Symbol As ISymbol
    End Interface

    <ComImport, Guid("C38ABBF8-B978-42FD-AD46-136B20E7ACC1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IUniqueValueRenderer
        Property FieldCount As Integer
        Property Field(index As Integer) As String
        Sub AddValue(Value As String, Heading As String, Symbol As ISymbol)
        Property Label(fieldValue As String) As String
        Property Symbol(fieldValue As String) As ISymbol
        Property DefaultSymbol As ISymbol
        Property DefaultLabel As String
        Property UseDefaultSymbol As Boolean
    End Interface

    <ComImport, Guid("225B9C8D-F1E7-4367-9EF9-F8B96C57B750"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILayerFile
        Sub Open(Filename As String)
        ReadOnly Property Layer As ILayer
        Sub [New](Filename As String)
        Sub ReplaceContents(Layer As ILayer)
        Sub Save()
        Sub Close()
    End Interface

    <ComImport, Guid("80F4731C-7C29-4881-8CCE-6663C5DB7BEC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IMapCooker
        Sub Connect(cacheInfo As Object, tileCacheInfo As Object, pMap As IMap)
        ReadOnly Property Path As String
    End Interface

    <ComImport, Guid("47DB0F21-4907-4D10-9C0A-034AFB09D6BA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWMTSLayer
        Inherits ILayer
        Function Connect(pName As IName) As Boolean
        Property TileMatrixSet As String
        Property Dimensions As IPropertySet
    End Interface

End Namespace
