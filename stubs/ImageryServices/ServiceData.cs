// Stands in for the imagery service: the accounts and features it serves, read from the data
// folder (accounts.xml, features.xml), with the geometry test its WFS filters use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ImageryServices
{
    /// <summary>One connect id and what it may see.</summary>
    public class Account
    {
        public string ConnectId, Name, User, Password;
        public bool Rpm, Visnav, InclusionAreas;
        public int MemberAccountId, MemberUserId;
    }

    /// <summary>A source-package mosaic.</summary>
    public class Mosaic
    {
        public Guid Id;
        public int Version;
        public string Name;
    }

    /// <summary>
    /// One WFS feature: its type (FinishedFeature, RPMChangePolygons, InclusionArea), gml:id,
    /// properties in order, and polygons as rings of "lat lon" pairs (flat arrays lat0, lon0, lat1, lon1 ...).
    /// </summary>
    public class Feature
    {
        public string Type, GmlId;
        public List<KeyValuePair<string, string>> Properties = new List<KeyValuePair<string, string>>();
        public List<List<double[]>> Polygons = new List<List<double[]>>();
        public string[] Profiles, Mosaics;

        public string Get(string name)
        {
            foreach (var p in Properties)
                if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)) return p.Value;
            return null;
        }

        public void Set(string name, string value)
        {
            Properties.RemoveAll(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            if (value != null) Properties.Add(new KeyValuePair<string, string>(name, value));
        }

        public Feature Clone()
        {
            var f = (Feature)MemberwiseClone();
            f.Properties = new List<KeyValuePair<string, string>>(Properties);
            return f;
        }

        /// <summary>True if any polygon of the feature meets the lat/lon rectangle (edges touching count).</summary>
        public bool Intersects(double minLat, double minLon, double maxLat, double maxLon)
        {
            foreach (var polygon in Polygons)
            {
                // a vertex inside the rectangle
                foreach (var ring in polygon)
                    for (int i = 0; i < ring.Length; i += 2)
                        if (ring[i] >= minLat && ring[i] <= maxLat && ring[i + 1] >= minLon && ring[i + 1] <= maxLon) return true;
                // the rectangle inside the polygon (even-odd over all rings, so holes count)
                if (Contains(polygon, minLat, minLon)) return true;
                // an edge crossing a rectangle edge
                var box = new[] { minLat, minLon, minLat, maxLon, maxLat, maxLon, maxLat, minLon, minLat, minLon };
                foreach (var ring in polygon)
                    for (int i = 0; i + 3 < ring.Length; i += 2)
                        for (int j = 0; j + 3 < box.Length; j += 2)
                            if (SegmentsCross(ring[i], ring[i + 1], ring[i + 2], ring[i + 3], box[j], box[j + 1], box[j + 2], box[j + 3])) return true;
            }
            return false;
        }

        static bool Contains(List<double[]> polygon, double lat, double lon)
        {
            bool inside = false;
            foreach (var r in polygon)
                for (int i = 0, j = r.Length - 2; i < r.Length; j = i, i += 2)
                    if ((r[i] > lat) != (r[j] > lat) && lon < (r[j + 1] - r[i + 1]) * (lat - r[i]) / (r[j] - r[i]) + r[i + 1])
                        inside = !inside;
            return inside;
        }

        static bool SegmentsCross(double ay, double ax, double by, double bx, double cy, double cx, double dy, double dx)
        {
            double d1 = Cross(cx, cy, dx, dy, ax, ay), d2 = Cross(cx, cy, dx, dy, bx, by);
            double d3 = Cross(ax, ay, bx, by, cx, cy), d4 = Cross(ax, ay, bx, by, dx, dy);
            return ((d1 > 0) != (d2 > 0) || d1 == 0 || d2 == 0) && ((d3 > 0) != (d4 > 0) || d3 == 0 || d4 == 0)
                && Math.Max(ax, bx) >= Math.Min(cx, dx) && Math.Max(cx, dx) >= Math.Min(ax, bx)
                && Math.Max(ay, by) >= Math.Min(cy, dy) && Math.Max(cy, dy) >= Math.Min(ay, by);
        }

        static double Cross(double ax, double ay, double bx, double by, double px, double py)
        {
            return (bx - ax) * (py - ay) - (by - ay) * (px - ax);
        }
    }

    /// <summary>Everything the server serves; inclusion areas change through WFS transactions (in memory only).</summary>
    public class ServiceData
    {
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        public List<Feature> Features = new List<Feature>();
        public List<Mosaic> Mosaics = new List<Mosaic>();
        int lastInclusionAreaId;

        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static ServiceData Load(string folder)
        {
            var data = new ServiceData();
            foreach (var a in XDocument.Load(Path.Combine(folder, "accounts.xml")).Root.Elements("Account"))
            {
                var account = new Account
                {
                    ConnectId = (string)a.Attribute("connectId"), Name = (string)a.Attribute("name"),
                    User = (string)a.Attribute("user"), Password = (string)a.Attribute("password"),
                    Rpm = (bool?)a.Attribute("rpm") ?? false, Visnav = (bool?)a.Attribute("visnav") ?? false,
                    InclusionAreas = (bool?)a.Attribute("inclusionAreas") ?? false,
                    MemberAccountId = (int?)a.Attribute("memberAccountId") ?? 0, MemberUserId = (int?)a.Attribute("memberUserId") ?? 0,
                };
                data.Accounts[account.ConnectId] = account;
            }

            var root = XDocument.Load(Path.Combine(folder, "features.xml")).Root;
            foreach (var m in root.Elements("Mosaic"))
                data.Mosaics.Add(new Mosaic { Id = Guid.Parse((string)m.Attribute("id")), Version = (int)m.Attribute("version"), Name = (string)m.Attribute("name") });
            var defaults = root.Elements("Defaults").ToDictionary(d => (string)d.Attribute("for"), d => d.Attributes().Where(a => a.Name != "for").ToList());
            var counts = new Dictionary<string, int>();
            foreach (var e in root.Elements().Where(e => e.Name != "Mosaic" && e.Name != "Defaults"))
            {
                var f = new Feature { Type = e.Name.LocalName };
                foreach (var a in e.Attributes())
                {
                    string v = a.Value;
                    switch (a.Name.LocalName)
                    {
                        case "polygon": f.Polygons = ParsePolygons(v); break;
                        case "profiles": f.Profiles = v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); break;
                        case "mosaics": f.Mosaics = v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); break;
                        case "id": f.GmlId = v; break;
                        default: f.Properties.Add(new KeyValuePair<string, string>(a.Name.LocalName, v)); break;
                    }
                }
                List<XAttribute> d;
                if (defaults.TryGetValue(f.Type, out d))
                    foreach (var a in d)
                        if (f.Get(a.Name.LocalName) == null) f.Properties.Add(new KeyValuePair<string, string>(a.Name.LocalName, a.Value));
                int n;
                counts.TryGetValue(f.Type, out n);
                counts[f.Type] = ++n;
                // catalog images are identified by their FeatureId (the add-in uses the gml:id as feature_id), others by Type.n
                if (f.GmlId == null) f.GmlId = f.Type == "FinishedFeature" ? f.Get("FeatureId") : f.Type + "." + n;
                data.Features.Add(f);
            }
            data.lastInclusionAreaId = counts.ContainsKey("InclusionArea") ? counts["InclusionArea"] : 0;
            return data;
        }

        public string NewInclusionAreaId()
        {
            return "InclusionArea." + (++lastInclusionAreaId);
        }

        /// <summary>"lat lon lat lon ..." rings; ';' between rings of a polygon, '|' between polygons.</summary>
        public static List<List<double[]>> ParsePolygons(string text)
        {
            return text.Split('|').Select(p => p.Split(';').Select(ParsePosList).ToList()).ToList();
        }

        public static double[] ParsePosList(string posList)
        {
            var ring = posList.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, Inv)).ToList();
            if (ring.Count < 8 || ring.Count % 2 != 0)
                throw new FormatException("A ring needs at least four lat/lon pairs: " + posList);
            if (ring[0] != ring[ring.Count - 2] || ring[1] != ring[ring.Count - 1])
                ring.AddRange(new[] { ring[0], ring[1] });
            return ring.ToArray();
        }

        public static string FormatPosList(double[] ring)
        {
            return string.Join(" ", ring.Select(v => v.ToString("R", Inv)));
        }
    }
}
