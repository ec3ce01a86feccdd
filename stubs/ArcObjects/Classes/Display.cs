// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Display classes), written for this project from its callers; not the vendor's code.
// Colours and symbols are property bags; the display transformation maps the visible bounds onto a device frame.
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    [ComImport, Guid("7D4E9B3A-5F6C-4E83-9A2D-4CAB8F93E501"), CoClass(typeof(RgbColorClass))]
    public interface RgbColor : IRgbColor { }

    [Guid("7D4E9B3A-5F6C-4E83-9A2D-4CAB8F93E502")]
    public class RgbColorClass : RgbColor, IRgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public bool NullColor { get; set; }
    }

    [Guid("7D4E9B3A-5F6C-4E83-9A2D-4CAB8F93E503")]
    public class SimpleFillSymbolClass : ISimpleFillSymbol, IFillSymbol, ISymbol
    {
        public IColor Color { get; set; }
        public ILineSymbol Outline { get; set; }
        public esriSimpleFillStyle Style { get; set; }
    }

    [Guid("7D4E9B3A-5F6C-4E83-9A2D-4CAB8F93E504")]
    public class SimpleLineSymbolClass : ISimpleLineSymbol, ILineSymbol, ISymbol
    {
        public IColor Color { get; set; }
        public double Width { get; set; } = 1;
    }

    [Guid("7D4E9B3A-5F6C-4E83-9A2D-4CAB8F93E505")]
    public class CancelTrackerClass : ITrackCancel
    {
        private bool cancelled;
        /// <summary>
        /// In this stub, Continue reports only whether Cancel was called, unlike ArcObjects, whose
        /// tracker also checks the key presses and clicks it is set to watch (CancelOnKeyPress,
        /// CancelOnClick).
        /// </summary>
        public bool Continue() { return !cancelled; }
        public void Cancel() { cancelled = true; }
    }

    [Guid("7D4E9B3A-5F6C-4E83-9A2D-4CAB8F93E506")]
    public class ScreenDisplayClass : IScreenDisplay
    {
        private readonly DisplayTransformationClass transformation = new DisplayTransformationClass();
        public IDisplayTransformation DisplayTransformation { get { return transformation; } }

        /// <summary>There is no window here: 0.</summary>
        public int hWnd { get { return 0; } }
    }

    /// <summary>
    /// Visible bounds in map units fitted to the device frame's aspect ratio (FittedBounds); device pixels map
    /// linearly onto them (ToMapPoint). Setting VisibleBounds raises VisibleBoundsUpdated.
    /// </summary>
    [Guid("7D4E9B3A-5F6C-4E83-9A2D-4CAB8F93E507")]
    public class DisplayTransformationClass : IDisplayTransformation, ITransformEvents_Event
    {
        private IEnvelope visibleBounds;
        internal bool HasVisibleBounds { get { return visibleBounds != null; } }

        public event ITransformEvents_VisibleBoundsUpdatedEventHandler VisibleBoundsUpdated;

        /// <summary>
        /// The frame is a fixed 1024 by 768 pixels unless the host sets one, whereas in ArcMap the
        /// device frame follows the display's window.
        /// </summary>
        public tagRECT DeviceFrame { get; set; } = new tagRECT { left = 0, top = 0, right = 1024, bottom = 768 };
        public ISpatialReference SpatialReference { get; set; }

        /// <summary>The bounds last set; before that, the world in the spatial reference.</summary>
        public IEnvelope VisibleBounds
        {
            get
            {
                if (visibleBounds != null) return (IEnvelope)((IClone)visibleBounds).Clone();
                var world = new EnvelopeClass { XMin = -180, XMax = 180, YMin = -85, YMax = 85, SpatialReference = new SpatialReferenceEnvironmentClass().CreateSpatialReference(4326) };
                world.Project(SpatialReference);
                return world;
            }
            set
            {
                visibleBounds = (IEnvelope)((IClone)value).Clone();
                if (visibleBounds.SpatialReference == null) visibleBounds.SpatialReference = SpatialReference;
                var handler = VisibleBoundsUpdated;
                if (handler != null) handler(this, false);
            }
        }

        public IEnvelope FittedBounds
        {
            get
            {
                var env = VisibleBounds;
                double width = DeviceFrame.right - DeviceFrame.left, height = DeviceFrame.bottom - DeviceFrame.top;
                double w = env.XMax - env.XMin, h = env.YMax - env.YMin;
                if (width <= 0 || height <= 0 || w <= 0 || h <= 0) return env;
                if (w / h < width / height) env.Expand((h * width / height - w) / 2, 0, false);
                else env.Expand(0, (w * height / width - h) / 2, false);
                return env;
            }
        }

        public IPoint ToMapPoint(int x, int y)
        {
            var env = FittedBounds;
            double width = DeviceFrame.right - DeviceFrame.left, height = DeviceFrame.bottom - DeviceFrame.top;
            return new PointClass
            {
                X = env.XMin + (x - DeviceFrame.left) * (env.XMax - env.XMin) / width,
                Y = env.YMax - (y - DeviceFrame.top) * (env.YMax - env.YMin) / height,
                SpatialReference = env.SpatialReference
            };
        }
    }
}
