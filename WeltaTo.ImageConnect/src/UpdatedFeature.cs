using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;

namespace WeltaTo.ImageConnect
{
    //Wraps the Feature's Oid with the index of the field in it that was modified
    struct UpdatedFeature
    {
        public int Oid;
        public List<int> ModifiedFieldIndexes;
    }
}
