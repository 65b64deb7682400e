using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using CECommon.Interfaces;

namespace CECommon
{
    /// <summary>
    /// The shared parts of the project's item collections (validation rules, field formatters)
    /// </summary>
    public static class BaseItemsCollection
    {
        /// <summary>
        /// The item with the id, or null
        /// </summary>
        public static ISettingsObject LoadSettings(Guid id, List<ISettingsObject> items)
        {
            return items.FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// Stores the item in the list: as a new item with a new id, or in place of the item with its id
        /// </summary>
        /// <returns>The id the item is stored under</returns>
        public static Guid SaveSettings<T>(ISettingsObject item, bool bSaveAsNew, IList itemsList) where T : ISettingsObject
        {
            if (bSaveAsNew)
                item.Id = Guid.NewGuid();
            T old = itemsList.OfType<T>().FirstOrDefault(p => p.Id == item.Id);
            if (old != null)
                itemsList[itemsList.IndexOf(old)] = item;
            else
                itemsList.Add(item);
            return item.Id;
        }

        /// <summary>
        /// Writes each item list (every property not named "All...") as an element named after the
        /// property, holding the items' own elements, the inverse of the collections' LoadFromXml
        /// </summary>
        public static XmlDocument SaveToXml(XmlDocument xml, XmlNode xnNodeItems, PropertyInfo[] properties)
        {
            foreach (PropertyInfo property in properties.Where(p => !p.Name.StartsWith("All")))
            {
                XmlElement xnList = xml.CreateElement(property.Name);
                if (property.GetValue(null) is IEnumerable items)
                {
                    foreach (ISettingsObject item in items.OfType<ISettingsObject>())
                    {
                        XmlElement xnItem = item.SaveToXml(xml);
                        xnItem.SetAttribute("AssemblyQualifiedName", item.GetType().AssemblyQualifiedName);
                        xnList.AppendChild(xnItem);
                    }
                }
                xnNodeItems.AppendChild(xnList);
            }
            return xml;
        }
    }
}
