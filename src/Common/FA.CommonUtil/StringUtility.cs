using System;

namespace FA.CommonUtil.Utility
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Joins the strings.
        /// </summary>
        public static string CombineStrings(params string[] parts)
        {
            return string.Concat(parts);
        }

        /// <summary>
        /// Returns the value of the first communicationReference attribute of an FDT 1.2 document.
        /// </summary>
        public static string GetCommunicationReferenceFromXml(string xml)
        {
            return xml.Substring(xml.IndexOf("communicationReference", StringComparison.Ordinal)).Split(new char[] { '=', '"' }, 4)[2];
        }

        /// <summary>
        /// Compares two strings ignoring case.
        /// </summary>
        public static bool IsEqualStringNoCase(string first, string second)
        {
            return string.Equals(first, second, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    /// <summary>
    /// Object helpers.
    /// </summary>
    public static class ObjectUtility
    {
        /// <summary>
        /// Throws when the object is null or is not of the expected type.
        /// </summary>
        public static void ValidateObject(object obj, Type expected)
        {
            if (obj == null || !expected.IsInstanceOfType(obj))
            {
                throw new ArgumentException(string.Format("The object is not a {0}.", expected.Name));
            }
        }
    }
}
