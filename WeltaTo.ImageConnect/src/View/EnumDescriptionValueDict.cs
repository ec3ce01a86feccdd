/*
 * Builds lookup tables from an enum's DescriptionAttribute text to its values. It reflects over
 * the field of each enum member. Members with no Description are left out. The second method also
 * drops members whose description text is in a caller-supplied list.
 */
namespace WeltaTo.ImageConnect.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Markup;
    using System.Linq;

    /// <summary>
    /// Used when converting Description values to names for Enumerations
    /// </summary>
    internal static class EnumDescriptionValueDict
    {
        /// <summary>
        /// The get enum dictionary.
        /// </summary>
        /// <param name="enumType">
        /// The enum type.
        /// </param>
        /// <returns>
        /// Description dictionary.
        /// </returns>
        public static IDictionary<string, object> GetEnumDict(Type enumType)
        {
            var dict = new Dictionary<string, object>();
            foreach (var propValue in Enum.GetValues(enumType))
            {
                // The field is found by the member name that the value's ToString returns, and its
                // Description attribute is then read from that field.
                var fi = enumType.GetField(propValue.ToString());
                var da = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                if (da != null)
                {
                    // The description text is the key, so Add throws ArgumentException if two
                    // members carry the same description.
                    dict.Add(da.Description, propValue);
                }
            }

            return dict;
        }

        /// <summary>
        /// The get enum dictionary with ignore list.
        /// </summary>
        /// <param name="enumType">
        /// The enum type.
        /// </param>
        /// <param name="ignoreList">
        /// The ignore list.
        /// </param>
        /// <returns>
        /// Description dictionary.
        /// </returns>
        public static IDictionary<string, object> GetEnumDictWithIgnoreList(Type enumType, string[] ignoreList)
        {
            var dict = new Dictionary<string, object>();
            foreach (var propValue in Enum.GetValues(enumType))
            {
                var fi = enumType.GetField(propValue.ToString());
                var da = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                // The ignore list is matched exactly and case-sensitively against the description
                // text, not against the member name.
                if (da != null && !ignoreList.ToList().Contains(da.Description))
                {
                    dict.Add(da.Description, propValue);
                }
            }

            return dict;
        }
    }
}
