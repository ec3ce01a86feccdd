' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Display interfaces, enums, structs), written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.Geometry

Namespace ESRI.ArcGIS.Display

    ''' <summary>
    ''' Only two styles are declared here; ArcObjects also defines esriSFSNull, equal to
    ''' esriSFSHollow, and several hatched styles.
    ''' </summary>
    Public Enum esriSimpleFillStyle
        esriSFSSolid = 0
        esriSFSHollow = 1
    End Enum

    Public Structure tagRECT
        Public left As Integer
        Public top As Integer
        Public right As Integer
        Public bottom As Integer
    End Structure

    <ComImport, Guid("3E6B1410-6842-48D5-8753-83199139B6B6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IColor
        Property NullColor As Boolean
    End Interface

    <ComImport, Guid("A7C177FF-9649-4EA5-A3B2-2F062949F994"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IRgbColor
        Inherits IColor
        Property Red As Integer
        Property Green As Integer
        Property Blue As Integer
    End Interface

    <ComImport, Guid("1E21F24B-FDB3-4AE9-AF82-AC6E5E4EA869"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISymbol
    End Interface

    <ComImport, Guid("00635B3F-D01C-4448-A930-CE6D01DA3B15"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILineSymbol
        Property Color As IColor
        Property Width As Double
    End Interface

    ''' <summary>
    ''' Adds nothing to ILineSymbol here, whereas the ArcObjects interface also has a Style property
    ''' for dash patterns.
    ''' </summary>
    <ComImport, Guid("F26C3E3F-8733-43DB-90C6-C97A4B1DC8C5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISimpleLineSymbol
        Inherits ILineSymbol
    End Interface

    <ComImport, Guid("2223B30D-F076-464A-8341-75DE77E6053C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFillSymbol
        Property Color As IColor
        Property Outline As ILineSymbol
    End Interface

    <ComImport, Guid("63084AC6-5E13-4348-88DF-42DB384D2986"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISimpleFillSymbol
        Inherits IFillSymbol
        Property Style As esriSimpleFillStyle
    End Interface

    <ComImport, Guid("640BB18E-1892-42E0-9C80-C4C9F9E66A4A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IScreenDisplay
        ReadOnly Property DisplayTransformation As IDisplayTransformation
        ReadOnly Property hWnd As Integer
    End Interface

    <ComImport, Guid("0E24F33D-EB61-41F7-8914-3FD5D96482F0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDisplayTransformation
        ReadOnly Property FittedBounds As IEnvelope
        Property DeviceFrame As tagRECT
        Property SpatialReference As ISpatialReference
        Function ToMapPoint(x As Integer, y As Integer) As IPoint
    End Interface

    Public Delegate Sub ITransformEvents_VisibleBoundsUpdatedEventHandler(sender As IDisplayTransformation, sizeChanged As Boolean)

    <ComImport, Guid("D3EA85CA-6E79-40E5-A986-1DE5D2E17ADE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITransformEvents_Event
        Event VisibleBoundsUpdated As ITransformEvents_VisibleBoundsUpdatedEventHandler
    End Interface

End Namespace
