/*
 * Keeps WFS operation names as string constants, so requests avoid repeating the literals.
 */
namespace WeltaTo.OGCUtility.OGC
{
    public class Constants
    {
        public const string DescribeFeatureType = "DescribeFeatureType";
	public const string GetFeature = "GetFeature";
	public const string GetPropertyValue = "GetPropertyValue";
    }
}
