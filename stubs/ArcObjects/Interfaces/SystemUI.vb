' Stand-in for ESRI ArcObjects (ESRI.ArcGIS.SystemUI), written for this project. Three files of the add-in import the
' namespace but use nothing from it; a namespace needs one type for `using` to compile, and this enum is that type.
Namespace ESRI.ArcGIS.SystemUI

    Public Enum esriCommandStyles
        esriCommandStyleTextOnly = 0
    End Enum

End Namespace
