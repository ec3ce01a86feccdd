' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Geodatabase interfaces and enums), written for this project from its callers; not the vendor's code.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem
Imports ESRI.ArcGIS.Geometry

Namespace ESRI.ArcGIS.Geodatabase

    ''' <summary>
    ''' Values 8 and 9 (esriFieldTypeBlob and esriFieldTypeRaster) and the types above 10, such as
    ''' esriFieldTypeGlobalID, are absent here though ArcObjects defines them.
    ''' </summary>
    Public Enum esriFieldType
        esriFieldTypeSmallInteger = 0
        esriFieldTypeInteger = 1
        esriFieldTypeSingle = 2
        esriFieldTypeDouble = 3
        esriFieldTypeString = 4
        esriFieldTypeDate = 5
        esriFieldTypeOID = 6
        esriFieldTypeGeometry = 7
        esriFieldTypeGUID = 10
    End Enum

    Public Enum esriFeatureType
        esriFTSimple = 1
    End Enum

    Public Enum esriDatasetType
        esriDTFeatureClass = 5
    End Enum

    ''' <summary>
    ''' ArcObjects defines further difference types, such as esriDifferenceTypeUpdateUpdate, that
    ''' this stub lacks.
    ''' </summary>
    Public Enum esriDifferenceType
        esriDifferenceTypeInsert = 0
        esriDifferenceTypeDeleteNoChange = 1
        esriDifferenceTypeUpdateNoChange = 2
    End Enum

    ''' <summary>
    ''' ArcObjects also defines esriEditDataChangesWithinOperation, which is absent here.
    ''' </summary>
    Public Enum esriEditDataChangesType
        esriEditDataChangesWithinSession = 0
    End Enum

    <ComImport, Guid("47545E94-649D-4B1E-97B7-5197F46B22B6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IRow
    End Interface

    <ComImport, Guid("FF5E48DA-AE81-4BFC-9916-7F543CF7D70E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IObject
    End Interface

    <ComImport, Guid("001CD717-BE11-4290-BFFB-1B8C4E4ADD63"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IObjectClass
    End Interface

    <ComImport, Guid("E1348CEE-69CB-4D5D-8CB7-7EFB8C5C0811"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IRowSubtypes
        Sub InitDefaultValues()
    End Interface

    ''' <summary>
    ''' Inherits nothing here, whereas in ArcObjects IFeature derives from IObject, which derives
    ''' from IRow; members such as Value, Store and OID are declared directly instead, so a feature
    ''' must be cast explicitly to be used as an IObject or IRow.
    ''' </summary>
    <ComImport, Guid("838526BB-CD6D-4E61-8A9D-1F0C9A2247BC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeature
        ReadOnly Property Fields As IFields
        Property Value(index As Integer) As Object
        Sub Store()
        ReadOnly Property OID As Integer
        Property Shape As IGeometry
        ReadOnly Property ShapeCopy As IGeometry
        ReadOnly Property [Class] As IObjectClass
        Sub Delete()
    End Interface

    ''' <summary>
    ''' Unlike the ArcObjects interface, this buffer has no Shape property, so geometry cannot be
    ''' set through it.
    ''' </summary>
    <ComImport, Guid("C56D1D16-13A7-4CD4-870B-143675071D0E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureBuffer
        ReadOnly Property Fields As IFields
        Property Value(index As Integer) As Object
    End Interface

    ''' <summary>
    ''' Inherits nothing here, whereas in ArcObjects IFeatureClass derives from IObjectClass;
    ''' Fields, FindField and AliasName are declared directly instead.
    ''' </summary>
    <ComImport, Guid("BFAD2E47-5442-4A3C-B9BF-C6267CA1E206"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureClass
        Function CreateFeature() As IFeature
        Function CreateFeatureBuffer() As IFeatureBuffer
        Function Insert(useBuffering As Boolean) As IFeatureCursor
        Function Search(filter As IQueryFilter, recycling As Boolean) As IFeatureCursor
        Function Update(filter As IQueryFilter, recycling As Boolean) As IFeatureCursor
        Function GetFeature(ID As Integer) As IFeature
        Function FindField(name As String) As Integer
        ReadOnly Property Fields As IFields
        ReadOnly Property OIDFieldName As String
        ReadOnly Property AliasName As String
    End Interface

    <ComImport, Guid("2A296198-F2E4-4693-8A45-4D224B8BDCCA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureCursor
        Function NextFeature() As IFeature
        Function InsertFeature(buffer As IFeatureBuffer) As Object
        Sub Flush()
    End Interface

    <ComImport, Guid("EDD590F9-B29D-4706-A929-065F43CD0948"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureDataset
        ReadOnly Property Workspace As IWorkspace
        Function CreateFeatureClass(name As String, fields As IFields, CLSID As IUID, EXTCLSID As IUID, featureType As esriFeatureType, shapeFieldName As String, configKeyword As String) As IFeatureClass
    End Interface

    <ComImport, Guid("CC02E626-3783-4657-8278-B6E79D104CDA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureWorkspace
        Function OpenFeatureClass(name As String) As IFeatureClass
        Function CreateFeatureClass(name As String, fields As IFields, CLSID As IUID, EXTCLSID As IUID, featureType As esriFeatureType, shapeFieldName As String, configKeyword As String) As IFeatureClass
    End Interface

    <ComImport, Guid("A9426FDC-EF63-4D4D-B884-439B77F5E23F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureClassManage
        Sub UpdateExtent()
    End Interface

    <ComImport, Guid("83E70B84-7528-4076-B25D-793E3097886D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITable
        Sub DeleteSearchedRows(queryFilter As IQueryFilter)
    End Interface

    <ComImport, Guid("8CA194A9-7320-4C6B-B2DF-08F478F9B257"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataset
        ReadOnly Property Name As String
        Sub Delete()
    End Interface

    <ComImport, Guid("D62D1994-E46D-4DBA-B52A-A07B931B8BE6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeoDataset
        ReadOnly Property SpatialReference As ISpatialReference
    End Interface

    <ComImport, Guid("02AB8DBD-F328-47B6-91D8-46038BACFB99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnumDataset
        Sub Reset()
        Function [Next]() As IDataset
    End Interface

    <ComImport, Guid("619CD510-06AB-48CF-AEAE-F323F06DA319"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnumFeature
        Sub Reset()
        Function [Next]() As IFeature
    End Interface

    <ComImport, Guid("9C90435D-378A-4D19-A6EE-61F6B48AA5AA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IField
        ReadOnly Property Name As String
        ReadOnly Property Type As esriFieldType
        ReadOnly Property GeometryDef As IGeometryDef
        ReadOnly Property IsNullable As Boolean
        ReadOnly Property Required As Boolean
    End Interface

    <ComImport, Guid("274F93A5-86B6-40F9-B577-3BB0BDF30593"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFieldEdit
        Inherits IField
        WriteOnly Property Name_2 As String
        WriteOnly Property Type_2 As esriFieldType
        WriteOnly Property Length_2 As Integer
        WriteOnly Property IsNullable_2 As Boolean
        WriteOnly Property DefaultValue_2 As Object
        WriteOnly Property GeometryDef_2 As IGeometryDef
    End Interface

    <ComImport, Guid("4670065C-67AA-46D8-99A0-7B4B72C8D224"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFieldEdit2
        Inherits IFieldEdit
    End Interface

    <ComImport, Guid("B03B45FE-6391-45D6-9BC4-58D92B2A6C2F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFields
        ReadOnly Property FieldCount As Integer
        ReadOnly Property Field(index As Integer) As IField
        Function FindField(name As String) As Integer
    End Interface

    <ComImport, Guid("DD167E75-B073-4795-872C-4C3056A048C5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFieldsEdit
        Inherits IFields
        WriteOnly Property FieldCount_2 As Integer
        ''' <summary>
        ''' Shadows the inherited Field with a write-only one, so through an IFieldsEdit reference a
        ''' field can be assigned but not read; ArcObjects keeps Field readable there and sets
        ''' fields through a separate Field_2.
        ''' </summary>
        Shadows WriteOnly Property Field(index As Integer) As IField
        Sub AddField(field As IField)
    End Interface

    <ComImport, Guid("4C52D376-4A5F-4FBC-8F55-9E8B685B709A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeometryDef
        ReadOnly Property SpatialReference As ISpatialReference
    End Interface

    <ComImport, Guid("52549E35-B846-4D6E-89C9-A228B0768ABE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeometryDefEdit
        Inherits IGeometryDef
        WriteOnly Property GeometryType_2 As esriGeometryType
        WriteOnly Property SpatialReference_2 As ISpatialReference
    End Interface

    <ComImport, Guid("525F4196-B95C-48C6-9B86-2A3B6A6940DC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IQueryFilter
        Property WhereClause As String
    End Interface

    <ComImport, Guid("A19B5040-00C1-4095-AF80-279BC3E62E2F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWorkspace
        ReadOnly Property WorkspaceFactory As IWorkspaceFactory
        ReadOnly Property PathName As String
        ReadOnly Property Datasets(datasetType As esriDatasetType) As IEnumDataset
    End Interface

    <ComImport, Guid("05F6A3B1-99F9-4FA1-BA89-7C882B7912B4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWorkspace2
        ReadOnly Property NameExists(datasetType As esriDatasetType, name As String) As Boolean
    End Interface

    <ComImport, Guid("8350FE07-DCA1-4345-90F2-09F0DAC1FCB5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWorkspaceEdit2
        ReadOnly Property EditDataChanges(editChangeType As esriEditDataChangesType) As IDataChangesEx
    End Interface

    <ComImport, Guid("3EF26EC4-F41B-4357-88A9-897167E24A3D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataChangesEx
        ReadOnly Property ChangedIDs(className As String, dtype As esriDifferenceType) As IFIDSet
        Function ExtractEx(className As String, dtype As esriDifferenceType) As IDifferenceCursorEx
    End Interface

    <ComImport, Guid("70FB4D4F-7EFC-4DFD-A7DE-52E2EB0F587A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDifferenceCursorEx
        Sub [Next](<Out> ByRef OID As Integer, <Out> ByRef sourceRow As IRow, <Out> ByRef differenceRow As IRow, <Out> ByRef fieldIndices As ILongArray)
    End Interface

    <ComImport, Guid("05BC6BE4-7058-4E57-B35A-F65146458718"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFIDSet
        Sub Reset()
        Sub [Next](<Out> ByRef ID As Integer)
    End Interface

    <ComImport, Guid("810533D7-1FEF-41E9-93E9-D1CEDCA2E1DA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWorkspaceFactory
        Function OpenFromFile(fileName As String, hWnd As Integer) As IWorkspace
        Function Create(workspaceDirectory As String, name As String, connectionProperties As IPropertySet, hWnd As Integer) As IWorkspaceName
        Function GetClassID() As IUID
    End Interface

    <ComImport, Guid("927EFE00-C864-41C4-AE94-64FDD162F70F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWorkspaceFactory2
        Inherits IWorkspaceFactory
    End Interface

    <ComImport, Guid("48354D29-AFB6-46DA-93AA-60252FDA9A02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IScratchWorkspaceFactory
        ReadOnly Property DefaultScratchWorkspace As IWorkspace
    End Interface

    <ComImport, Guid("A7B36D48-B6BB-4D25-BACA-20F235E4D825"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IScratchWorkspaceFactory2
        Inherits IScratchWorkspaceFactory
        Function CreateNewScratchWorkspace() As IWorkspace
    End Interface

    <ComImport, Guid("B1E6F8A6-0EEC-412D-A8C1-2DBC1894A151"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWorkspaceName
    End Interface

    <ComImport, Guid("AF019539-71BD-46B1-A092-3F59E8ABFA8F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureDatasetName
    End Interface

End Namespace
