/*
 * Adapts a sequence of layers to the ArcObjects IEnumLayer contract: Next returns them in order,
 * then null once exhausted, and Reset rewinds to the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;

namespace WeltaTo.ArcGisUtility
{
    public class EnumLayer : IEnumLayer
    {
        private List<ILayer> layers;
        private int index;
        public EnumLayer(IEnumerable<ILayer> layers)
        {
            // ToList enumerates the source once, into a list of its own.
            this.layers = layers.ToList();
            this.index = 0;
        }

        #region IEnumLayer Members

        public ILayer Next()
        {
            if (this.index < this.layers.Count) return this.layers[this.index++];
            return null;
        }

        public void Reset()
        {
            this.index = 0;
        }

        #endregion
    }
}
