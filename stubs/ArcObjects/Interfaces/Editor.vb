' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Editor interfaces, enums and event delegates: the ArcMap Editor extension),
' written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.Framework
Imports ESRI.ArcGIS.Geodatabase

Namespace ESRI.ArcGIS.Editor

    ''' <summary>
    ''' ArcObjects also defines esriStateEditingUnfocused, equal to 2, which this stub lacks.
    ''' </summary>
    Public Enum esriEditState
        esriStateNotEditing = 0
        esriStateEditing = 1
    End Enum

    <ComImport, Guid("5B759FCD-6B9E-4E18-A94C-18BB9F22C749"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEditor
        ReadOnly Property Parent As IApplication
        ReadOnly Property EditWorkspace As IWorkspace
        ReadOnly Property EditState As esriEditState
    End Interface

    Public Delegate Sub IEditEvents_OnStartEditingEventHandler()
    Public Delegate Sub IEditEvents_OnStopEditingEventHandler(save As Boolean)
    Public Delegate Sub IEditEvents_OnCreateFeatureEventHandler(obj As IObject)
    Public Delegate Sub IEditEvents_OnChangeFeatureEventHandler(obj As IObject)
    Public Delegate Sub IEditEvents_OnDeleteFeatureEventHandler(obj As IObject)
    Public Delegate Sub IEditEvents2_BeforeStopEditingEventHandler(save As Boolean)

    <ComImport, Guid("12613CA4-402B-47A7-9151-D68278CA32F4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEditEvents_Event
        Event OnStartEditing As IEditEvents_OnStartEditingEventHandler
        Event OnStopEditing As IEditEvents_OnStopEditingEventHandler
        Event OnCreateFeature As IEditEvents_OnCreateFeatureEventHandler
        Event OnChangeFeature As IEditEvents_OnChangeFeatureEventHandler
        Event OnDeleteFeature As IEditEvents_OnDeleteFeatureEventHandler
    End Interface

    ''' <summary>
    ''' Only BeforeStopEditing is declared; the ArcObjects interface also raises operation events
    ''' such as OnStartOperation and OnStopOperation.
    ''' </summary>
    <ComImport, Guid("01EFF693-8CFB-4947-A58D-C46BDB4F1A6E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEditEvents2_Event
        Event BeforeStopEditing As IEditEvents2_BeforeStopEditingEventHandler
    End Interface

    ' The add-in keeps these two as properties but subscribes to none of their events.
    <ComImport, Guid("0770A010-374A-44B2-BC95-24E5DD94FBFB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEditEvents3_Event
    End Interface

    <ComImport, Guid("BD20080C-EA9E-4C48-8F46-C74636593B60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEditEvents4_Event
    End Interface

End Namespace
