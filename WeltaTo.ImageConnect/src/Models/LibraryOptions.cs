/*
 * Gathers the options for a library request and flattens them into one string of key=value pairs
 * joined by semicolons. The BBox string property is a view over BBoxObj: setting it parses four
 * comma-separated numbers, and reading it formats them back, so the two stay in step. Enum options
 * are written as their integer values rather than their names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace WeltaTo.ImageConnect.Models
{
    public class LibraryOptions
    {
        public string Name { get; set; }
        public Format Format { get; set; }
        public TileSize TileSize { get; set; }
        public Resolution Resolution { get; set; }
        public Projection Projection { get; set; }        
        public Interpolation Interpolation { get; set; }        
        public Compression Compression { get; set; }
        public string BBox
        {
            get { return this.BBoxObj.ToString(); }
            set 
            {
                // Expects four comma-separated numbers with '.' as the decimal mark. For example,
                // "1.5,2,3.5,4" gives LLX 1.5, LLY 2, URX 3.5 and URY 4. Fewer than four parts
                // throws IndexOutOfRangeException, a non-numeric part throws FormatException,
                // extra parts are ignored, and a null value throws on Split.
                string[] bboxparts = value.Split(',');
                this.BBoxObj =
                    new Models.BBox(
                        System.Convert.ToDouble(bboxparts[0], CultureInfo.InvariantCulture),
                        System.Convert.ToDouble(bboxparts[1], CultureInfo.InvariantCulture),
                        System.Convert.ToDouble(bboxparts[2], CultureInfo.InvariantCulture),
                        System.Convert.ToDouble(bboxparts[3], CultureInfo.InvariantCulture)
                    );
            }
        }
        public Models.BBox BBoxObj { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public List<string> FeatureIds { get; set; }
        public bool RPMDownloadRequested { get; set; }

        public override string ToString()
        {
            var optionKeyValuePairs = new List<string>();
            optionKeyValuePairs.Add(string.Format("{0}={1}", "name", this.Name));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "format", (int)this.Format));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "tileSize", (int)this.TileSize));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "resolution", (int)this.Resolution));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "projection", (int)this.Projection));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "interpolation", (int)this.Interpolation));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "compression", (int)this.Compression));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "bbox", this.BBox));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "width", this.Width));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "height", this.Height));
            // FeatureIds must be non-null here. The ids are joined with commas, and an empty list
            // gives "featureIds=". Because the pairs themselves are joined with ';', splitting the
            // string on ';' still separates each pair.
            optionKeyValuePairs.Add(string.Format("{0}={1}", "featureIds", string.Join(",", this.FeatureIds.Select(id => id))));
            optionKeyValuePairs.Add(string.Format("{0}={1}", "rpmClipEnabled", this.RPMDownloadRequested));
            return string.Join(";", optionKeyValuePairs);
        }
    }
}
