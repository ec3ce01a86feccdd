/*
 * Event data carrying one ArcGIS map layer, settable after construction.
 */
using ESRI.ArcGIS.Carto;
using System;

namespace WeltaTo.ImageConnect
{
    public class TreeViewListenEventArgs : EventArgs
    {
        public ILayer Layer { get; set; }
    }
}
