using System;
using System.Threading;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using WeltaTo.ImageConnect;
using Xunit;
using Xunit.Abstractions;

namespace ImageConnect.Tests.InclusionAreas
{
    public class Probe
    {
        readonly ITestOutputHelper o;
        public Probe(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Run()
        {
            var las = InclusionAreaLogin.LogIn();
            var wfs = las.AddInclusionAreaLayer("DEN-2024-01");
            var env = new EnvelopeClass { XMin = -105.1, YMin = 39.7, XMax = -104.8, YMax = 39.8 };
            las.UpdateInclusionArealayer(las.FetchInclusionAreaItems(env, true, CancellationToken.None).Result);
            var cur = wfs.FeatureClass.Search(null, false); for (var x = cur.NextFeature(); x != null; x = cur.NextFeature()) o.WriteLine("feature " + x.OID);
            var ext = new WfsEditorExtension(); ext.Startup();
            var editor = (EditorClass)ArcMap.Editor;
            editor.StartEditing((IWorkspace)wfs.Workspace);
            var f = wfs.FeatureClass.GetFeature(1);
            try { editor.DeleteFeature(f); o.WriteLine("deleted"); } catch (Exception e) { o.WriteLine("delete: " + e); }
            var poly = new PolygonClass { SpatialReference = ((IGeoDataset)wfs.FeatureClass).SpatialReference };
            poly.SetRectangle(new EnvelopeClass { XMin = -105, YMin = 39.7, XMax = -104.99, YMax = 39.71, SpatialReference = poly.SpatialReference });
            try { var c = editor.CreateFeature(wfs.FeatureClass, poly); o.WriteLine("created " + c.OID); } catch (Exception e) { o.WriteLine("create: " + e); }
            try { editor.StopEditing(true); o.WriteLine("stopped"); } catch (Exception e) { o.WriteLine("stop: " + e); }
        }
    }
}
