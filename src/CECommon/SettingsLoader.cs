using System;
using System.Globalization;
using System.Xml;

namespace CECommon
{
    /// <summary>
    /// Reads settings values from the child elements of a settings node
    /// </summary>
    public static class SettingsLoader
    {
        /// <summary>
        /// The inner text of the child element, or null when the node or the element is missing.
        /// A missing element that is not optional throws.
        /// </summary>
        static string Read(XmlNode node, string name, bool optional)
        {
            XmlNode child = node?[name];
            if (child == null && !optional)
                throw new Exception($"Setting '{name}' not found in '{node?.Name}'");
            return child?.InnerText;
        }

        public static string LoadString(XmlNode node, string name, bool optional)
        {
            return Read(node, name, optional) ?? "";
        }

        public static Guid LoadGuid(XmlNode node, string name, bool optional)
        {
            string value = Read(node, name, optional);
            return string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value);
        }

        public static bool LoadBoolean(XmlNode node, string name, bool optional)
        {
            string value = Read(node, name, optional);
            return !string.IsNullOrEmpty(value) && bool.Parse(value);
        }

        public static int LoadInteger(XmlNode node, string name, bool optional)
        {
            string value = Read(node, name, optional);
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
        }

        public static decimal LoadDecimal(XmlNode node, string name, bool optional)
        {
            string value = Read(node, name, optional);
            return string.IsNullOrEmpty(value) ? 0m : decimal.Parse(value, CultureInfo.CurrentCulture);
        }

        public static DateTime LoadDateTime(XmlNode node, string name, bool optional)
        {
            string value = Read(node, name, optional);
            return string.IsNullOrEmpty(value) ? default : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
