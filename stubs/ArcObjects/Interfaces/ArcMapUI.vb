' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.ArcMapUI interfaces and event delegates: the ArcMap document, its table of
' contents and table windows), written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem
Imports ESRI.ArcGIS.Carto

Namespace ESRI.ArcGIS.ArcMapUI

    ''' <summary>
    ''' Declares no members here, whereas the ArcMapUI interface of the same name has members such
    ''' as Display and Printer.
    ''' </summary>
    <ComImport, Guid("BFC1CCFE-C366-4D86-B6C1-DCA18AE7907A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IMxApplication
    End Interface

    <ComImport, Guid("165DDBCE-0EDF-4C93-834F-225CF3C8AA71"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IContentsView
        ReadOnly Property Name As String
        ReadOnly Property hWnd As Integer
        ReadOnly Property SelectedItem As Object
    End Interface

    <ComImport, Guid("535DA529-281D-4343-A064-E4D0C5A8226E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IMxDocument
        ReadOnly Property FocusMap As IMap
        ReadOnly Property ActiveView As IActiveView
        Sub AddLayer(layer As ILayer)
        Sub UpdateContents()
        ReadOnly Property ContentsViewCount As Integer
        ReadOnly Property ContentsView(index As Integer) As IContentsView
        ReadOnly Property SelectedItem As Object
        ReadOnly Property SelectedLayer As ILayer
    End Interface

    Public Delegate Sub IDocumentEvents_NewDocumentEventHandler()
    Public Delegate Sub IDocumentEvents_OpenDocumentEventHandler()
    Public Delegate Sub IDocumentEvents_CloseDocumentEventHandler()
    Public Delegate Sub IDocumentEvents_MapsChangedEventHandler()

    <ComImport, Guid("580F088C-CD80-439C-84F8-FEFD43AA58F8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDocumentEvents_Event
        Event NewDocument As IDocumentEvents_NewDocumentEventHandler
        Event OpenDocument As IDocumentEvents_OpenDocumentEventHandler
        Event CloseDocument As IDocumentEvents_CloseDocumentEventHandler
        Event MapsChanged As IDocumentEvents_MapsChangedEventHandler
    End Interface

    <ComImport, Guid("120CDD5D-A59B-4979-B4CA-73E50A346F44"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITableWindow
        Sub Refresh()
    End Interface

    <ComImport, Guid("CDF19EC3-2090-421D-9659-833EA8C6C3B7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITableWindow3
        Sub FindOpenTableWindows(<Out> ByRef tableWindows As ISet)
    End Interface

End Namespace
