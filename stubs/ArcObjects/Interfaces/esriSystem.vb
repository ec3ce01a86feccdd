' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.esriSystem interfaces), written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices

Namespace ESRI.ArcGIS.esriSystem

    <ComImport, Guid("50FC2A37-FA22-4F08-ACF8-C2E469E22488"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IUID
        Property Value As Object
    End Interface

    <ComImport, Guid("2FB40F6D-9510-447E-8BBE-AA740B664A5A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IName
        Function Open() As Object
        ReadOnly Property NameString As String
    End Interface

    <ComImport, Guid("3E973D7F-166B-43E3-86F8-79C75E410ACD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILongArray
        ReadOnly Property Count As Integer
        ReadOnly Property Element(index As Integer) As Integer
    End Interface

    <ComImport, Guid("5A9287A7-AE92-4090-91AB-D9ADA72992F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITrackCancel
        Function [Continue]() As Boolean
    End Interface

    <ComImport, Guid("48DE5243-BAE7-4942-B528-68F193BD51B2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertySet
        Sub SetProperty(name As String, value As Object)
        Function GetProperty(name As String) As Object
    End Interface

    <ComImport, Guid("9540D26C-EC6D-492B-B108-8D0C5D230B1E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IClone
        Function Clone() As IClone
    End Interface

    ''' <summary>
    ''' Only Hide is declared, whereas the ArcObjects progressor also has Show, range, position,
    ''' step and message members.
    ''' </summary>
    <ComImport, Guid("7F2A0A7C-2FFD-4592-88F4-EDC131441871"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IStepProgressor
        Sub Hide()
    End Interface

    <ComImport, Guid("8B07D00B-F42E-45A7-A5C9-E6E527FE2FA4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISet
        Sub Reset()
        Function [Next]() As Object
    End Interface

    <ComImport, Guid("50BAE224-F387-4F26-B831-ECBCB1BC6E77"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IStatusBar
        WriteOnly Property Message(index As Integer) As String
    End Interface

    ''' <summary>
    ''' Declares no members, unlike the ArcObjects IExtension, which has Name, Startup and Shutdown.
    ''' </summary>
    <ComImport, Guid("302641CF-3D1F-4FA7-BCD7-78E94C770CC4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IExtension
    End Interface

End Namespace
