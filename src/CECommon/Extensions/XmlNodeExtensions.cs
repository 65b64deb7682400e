/*
 * Lets settings code call node.LoadString and its siblings directly on an XmlNode. Each method
 * passes node, name and optional unchanged to the SettingsLoader method of the same name and
 * returns its result.
 */
using System;
using System.Xml;

namespace CECommon.Extensions
{
    /// <summary>
    /// The SettingsLoader reads as extension methods of the settings node
    /// </summary>
    public static class XmlNodeExtensions
    {
        public static string LoadString(this XmlNode node, string name, bool optional) => SettingsLoader.LoadString(node, name, optional);
        public static Guid LoadGuid(this XmlNode node, string name, bool optional) => SettingsLoader.LoadGuid(node, name, optional);
        public static bool LoadBoolean(this XmlNode node, string name, bool optional) => SettingsLoader.LoadBoolean(node, name, optional);
        public static int LoadInteger(this XmlNode node, string name, bool optional) => SettingsLoader.LoadInteger(node, name, optional);
    }
}
