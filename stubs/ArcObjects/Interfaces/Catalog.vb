' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Catalog and ESRI.ArcGIS.CatalogUI interfaces: catalog objects, filters and the
' save dialog), written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem

Namespace ESRI.ArcGIS.Catalog

    <ComImport, Guid("9C29EDA3-4F34-41F8-9ACB-1F5C13155880"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGxObject
        ReadOnly Property FullName As String
        ReadOnly Property InternalObjectName As IName
    End Interface

    <ComImport, Guid("84DBF825-2097-4F4C-913F-6237E9F2957D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGxObjectFilter
    End Interface

End Namespace

Namespace ESRI.ArcGIS.CatalogUI

    <ComImport, Guid("5354816A-78DF-4221-BC2D-D620A1F2FBEF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGxDialog
        Function DoModalSave(parentWindow As Integer) As Boolean
        ReadOnly Property FinalLocation As ESRI.ArcGIS.Catalog.IGxObject
        Property Name As String
    End Interface

    <ComImport, Guid("56C05A37-D4F7-4B45-820E-8ECE560C32F8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGxObjectFilterCollection
        Sub AddFilter(filter As ESRI.ArcGIS.Catalog.IGxObjectFilter, defaultFilter As Boolean)
    End Interface

End Namespace
