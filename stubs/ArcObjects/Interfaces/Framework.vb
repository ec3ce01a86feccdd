' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Framework interfaces and enums: the ArcMap application, its document, command bars,
' dockable windows and progress dialogs), written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem

Namespace ESRI.ArcGIS.Framework

    ''' <summary>
    ''' Only the spiral animation is declared here; ArcObjects defines further animation types.
    ''' </summary>
    Public Enum esriProgressAnimationTypes
        esriProgressSpiral = 0
    End Enum

    <ComImport, Guid("260D5838-A5ED-4F35-A8EC-42B991A9CEB1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IApplication
        ReadOnly Property Document As IDocument
        Function FindExtensionByCLSID(extensionCLSID As IUID) As IExtension
        ReadOnly Property StatusBar As IStatusBar
        ReadOnly Property hWnd As Integer
    End Interface

    <ComImport, Guid("315065F7-8B5B-4E3E-B993-33ABC7213DE9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IApplicationStatus
        ReadOnly Property Initialized As Boolean
    End Interface

    <ComImport, Guid("0499FFB9-92EC-4DAA-853A-FB6A01C0D076"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDockableWindow
        Sub Show(show As Boolean)
    End Interface

    <ComImport, Guid("F8C0E1B1-7295-4013-B1DD-DBD54B984B04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDockableWindowManager
        Function GetDockableWindow(dockWindowID As IUID) As IDockableWindow
    End Interface

    <ComImport, Guid("7608DAA7-4125-4481-ACF6-01FDC18E804E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDocument
        ReadOnly Property CommandBars As ICommandBars
    End Interface

    <ComImport, Guid("59C66F7D-A437-4138-BD5D-22054BC0FDF0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ICommandItem
        Sub Delete()
        ReadOnly Property Index As Integer
    End Interface

    <ComImport, Guid("C9529949-B81A-4DDD-8031-3FD0D039EA92"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ICommandBar
        Function Find(identifier As Object, noRecurse As Boolean) As ICommandItem
        Function Add(identifier As Object, Optional ByRef index As Object = Nothing) As ICommandItem
    End Interface

    <ComImport, Guid("3361E676-EA9F-458F-908A-B1D23679FC3D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ICommandBars
        Function Find(identifier As Object, noRecurse As Boolean, noCreate As Boolean) As ICommandItem
    End Interface

    <ComImport, Guid("83322BA2-C410-479F-AB86-2CE9D9285B14"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IProgressDialogFactory
        Function Create(trackCancel As ITrackCancel, parentHWnd As Integer) As IStepProgressor
    End Interface

    ''' <summary>
    ''' Lacks ShowDialog, which the ArcObjects interface has beside HideDialog, so the dialog cannot
    ''' be shown through this stub.
    ''' </summary>
    <ComImport, Guid("43469236-8A1C-41C6-8BEC-BE47AE9AAE9C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IProgressDialog2
        Property Description As String
        Property Title As String
        Property CancelEnabled As Boolean
        Property Animation As esriProgressAnimationTypes
        Sub HideDialog()
    End Interface

End Namespace
