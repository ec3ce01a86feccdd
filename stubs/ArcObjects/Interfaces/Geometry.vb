' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Geometry interfaces, enums, structs), written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem

Namespace ESRI.ArcGIS.Geometry

    Public Enum esriGeometryType
        esriGeometryNull = 0
        esriGeometryPoint = 1
        esriGeometryPolyline = 3
        esriGeometryPolygon = 4
        esriGeometryEnvelope = 5
        esriGeometryRing = 11
        esriGeometryLine = 13
        esriGeometryBag = 17
    End Enum

    Public Enum esriGeometryDimension
        esriGeometry0Dimension = 1
        esriGeometry1Dimension = 2
        esriGeometry2Dimension = 4
    End Enum

    Public Structure WKSPoint
        Public X As Double
        Public Y As Double
    End Structure

    <ComImport, Guid("A9B7B880-51A6-4C8A-B1BD-2D254DD3DBD8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeometry
        ReadOnly Property Envelope As IEnvelope
        Property SpatialReference As ISpatialReference
        ReadOnly Property GeometryType As esriGeometryType
        ReadOnly Property Dimension As esriGeometryDimension
        ReadOnly Property IsEmpty As Boolean
        Sub Project(newReferenceSystem As ISpatialReference)
    End Interface

    <ComImport, Guid("181F9309-6685-46E6-8C24-5098A227D09C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeometry4
        ReadOnly Property Changed As Boolean
    End Interface

    <ComImport, Guid("5CE817C5-049C-4619-A2B7-2E795BA822C8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnvelope
        Inherits IGeometry
        Property XMin As Double
        Property XMax As Double
        Property YMin As Double
        Property YMax As Double
        ReadOnly Property LowerLeft As IPoint
        ReadOnly Property UpperRight As IPoint
        Sub Expand(dx As Double, dy As Double, asRatio As Boolean)
    End Interface

    <ComImport, Guid("B9DB50CD-341D-4653-9269-7D04A99D7848"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPoint
        Inherits IGeometry
        Property X As Double
        Property Y As Double
        Sub QueryCoords(<Out> ByRef X As Double, <Out> ByRef Y As Double)
    End Interface

    ''' <summary>
    ''' Declares no members and inherits IGeometry directly, whereas the ArcObjects IPolygon comes
    ''' down through IPolycurve and ICurve and carries ring and curve members that this stub lacks.
    ''' </summary>
    <ComImport, Guid("C73DFD8B-25CC-4171-8269-BE2E145AEDDF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPolygon
        Inherits IGeometry
    End Interface

    ''' <summary>
    ''' Inherits IGeometry directly with no members of its own, whereas the ArcObjects IPolyline
    ''' comes down through IPolycurve and ICurve and carries their members.
    ''' </summary>
    <ComImport, Guid("8F2F57F1-56D7-4344-B788-F1BBE806847C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPolyline
        Inherits IGeometry
    End Interface

    <ComImport, Guid("A3FB1171-D7FC-4E8B-9E83-C34CDDAC393D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IRing
        Inherits IGeometry
    End Interface

    <ComImport, Guid("F1CA60B8-3D8E-4A5F-9B06-FBDF4552A49A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeometryBag
        Inherits IGeometry
    End Interface

    <ComImport, Guid("35D7B1FB-1E02-4631-B208-D450C2AA1357"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPolygon4
        ReadOnly Property ExteriorRingBag As IGeometryBag
        ReadOnly Property InteriorRingBag(exteriorRing As IRing) As IGeometryBag
    End Interface

    <ComImport, Guid("DFBC775E-8D33-4F7E-8FBD-AFDE415B682C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeometryCollection
        ReadOnly Property GeometryCount As Integer
        ReadOnly Property Geometry(index As Integer) As IGeometry
        Sub AddGeometry(inGeometry As IGeometry, Optional ByRef before As Object = Nothing, Optional ByRef after As Object = Nothing)
    End Interface

    <ComImport, Guid("A4AA724E-2609-43AB-9266-91E23D188C13"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPointCollection
        ReadOnly Property PointCount As Integer
        ReadOnly Property Point(index As Integer) As IPoint
        ReadOnly Property EnumVertices As IEnumVertex
    End Interface

    ''' <summary>
    ''' Declares no members, unlike the ArcObjects interface, so a collection handed to SetWKSPoints
    ''' cannot be read or changed through this type here.
    ''' </summary>
    <ComImport, Guid("7B08BBF8-F3AE-4261-9780-0883434C863E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPointCollection4
    End Interface

    <ComImport, Guid("F578C9DA-7127-474C-81EF-F38A6F06F344"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnumVertex
        Sub [Next](<Out> ByRef outVertex As IPoint, <Out> ByRef outPartIndex As Integer, <Out> ByRef vertexIndex As Integer)
    End Interface

    <ComImport, Guid("6258889D-B3CE-4EFF-BC4B-6C96610162A7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISegmentCollection
        ReadOnly Property EnumSegments As IEnumSegment
        Sub SetRectangle(inEnvelope As IEnvelope)
    End Interface

    <ComImport, Guid("38FF000C-AFB1-4B48-A2BB-D3CAAFC86B06"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnumSegment
        Sub Reset()
        Sub [Next](<Out> ByRef outSegment As ISegment, ByRef outPartIndex As Integer, ByRef segmentIndex As Integer)
    End Interface

    <ComImport, Guid("330759B9-DB6D-45EE-A727-B8894791247A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISegment
        ReadOnly Property GeometryType As esriGeometryType
    End Interface

    ''' <summary>
    ''' Declares no members, unlike the ArcObjects interface, which has Reset, Next and Count, so
    ''' nothing passed to ConstructUnion can be stepped through via this stub.
    ''' </summary>
    <ComImport, Guid("19739AD4-8D18-4F5F-B8C4-081B359AD5F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnumGeometry
    End Interface

    <ComImport, Guid("61ECDF2C-8073-44D3-8DBC-ACA0BB895E25"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITopologicalOperator
        Sub Simplify()
        Sub ConstructUnion(geometries As IEnumGeometry)
        Function Union(other As IGeometry) As IGeometry
    End Interface

    <ComImport, Guid("5B40F388-A99F-4A91-8FD0-11E5D0C3DC71"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IRelationalOperator
        Function Disjoint(other As IGeometry) As Boolean
    End Interface

    <ComImport, Guid("680A7D69-DAE5-4926-8DA8-172E46BE3BD7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISpatialReference
        ReadOnly Property FactoryCode As Integer
    End Interface

    <ComImport, Guid("29F00CC9-1561-4CD5-9C7C-270F3A466B9D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeographicCoordinateSystem
        Inherits ISpatialReference
    End Interface

    <ComImport, Guid("40219887-FBF0-4D22-822A-B783AA865275"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISpatialReferenceFactory2
        Function CreateSpatialReference(factoryCode As Integer) As ISpatialReference
        Function CreateGeographicCoordinateSystem(gcsType As Integer) As IGeographicCoordinateSystem
    End Interface

    <ComImport, Guid("BBD9A748-0848-4F56-AF44-B007B762E8AB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeometryBridge2
        Sub SetWKSPoints(pointCollection As IPointCollection4, ByRef pointStructures As WKSPoint())
    End Interface

End Namespace
