' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.GISClient interfaces: WMTS connection names and service descriptions),
' written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem

Namespace ESRI.ArcGIS.GISClient

    <ComImport, Guid("69BABBF0-67B0-405B-B8E7-328ABE489D47"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWMTSConnectionName
        Property ConnectionProperties As IPropertySet
        Function OpenEx(options As Object) As Object
    End Interface

    <ComImport, Guid("469DC119-3A1E-4476-A617-723F53987308"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWMTSLayerDescription
        ReadOnly Property Identifier As String
    End Interface

    <ComImport, Guid("4CABC0FE-A2C7-46AA-A7B8-953BA230A15F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWMTSServiceDescription
        ReadOnly Property LayerDescriptionCount As Integer
        ReadOnly Property LayerDescription(index As Integer) As IWMTSLayerDescription
    End Interface

End Namespace
