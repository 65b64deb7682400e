/*
 * Holds the settings shared by the lookup options of a validation form: which lookup fields are
 * visible and how form fields map to lookups. The base class saves both lists inside a
 * ValidationFormLookup element and reloads them. Its validation, copy-paste and id
 * find-and-replace members do nothing and report no references, leaving subclasses to override
 * what they use. LookupFieldVisibility and LookupFieldMapping are the list entries, each with its
 * own element and matching load.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CEActValidation
{

    /// <summary>
    /// settings for lookup (instant search or search button) for validation form
    /// </summary>
    [Serializable]
    public class ValidationFormLookupBase : IItemsFindReplace
    {
        /// <summary>
        /// Both lists start empty, so saving and loading can iterate and clear them without null
        /// checks.
        /// </summary>
        public ValidationFormLookupBase()
        {
            FieldVisibilities = new List<LookupFieldVisibility>();
            FieldMappings = new List<LookupFieldMapping>();
        }

        public List<LookupFieldVisibility> FieldVisibilities { get; set; }
        public List<LookupFieldMapping> FieldMappings { get; set; }

        public virtual System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            // The wrapper element is named ValidationFormLookup. The lookup button selects this
            // name when loading, so it must stay the same.
            var xmlSerializedItem = xml.CreateElement("ValidationFormLookup");

            var subxml = xml.CreateElement("FieldVisibilities");

            // Entries are written in list order, visibilities first and then mappings. Each group
            // gets its own wrapper element, even when the list is empty.
            foreach (var item in FieldVisibilities)
            {
                subxml.AppendChild(item.SaveToXml(xml));
            }

            xmlSerializedItem.AppendChild(subxml);

            subxml = xml.CreateElement("FieldMappings");
            foreach (var item in FieldMappings)
            {
                subxml.AppendChild(item.SaveToXml(xml));
            }
            xmlSerializedItem.AppendChild(subxml);                      

            return xmlSerializedItem;
        }
        public virtual ValidationFormLookupBase LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            // Each list is cleared before reading, so loading replaces earlier content. Only child
            // elements with the exact entry name are read; any other elements are skipped.
            FieldVisibilities.Clear();
            var nl = xnMain.SelectNodes("FieldVisibilities/LookupFieldVisibility");

            foreach (System.Xml.XmlNode node in nl)
            {
                var _item = new LookupFieldVisibility();
                FieldVisibilities.Add(_item.LoadFromXml(node, optional));
            }

            FieldMappings.Clear();
            nl = xnMain.SelectNodes("FieldMappings/LookupFieldMapping");

            foreach (System.Xml.XmlNode node in nl)
            {
                var _item = new LookupFieldMapping();
                // A new entry is created per element and loaded before being added, so the list
                // order follows the document order.
                FieldMappings.Add(_item.LoadFromXml(node, optional));
            }
            return this;
        }

        /// <summary>
        /// The base lookup settings add no validation results.
        /// </summary>
        public virtual List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }

        public virtual void StoreItems()
        {

        }

        public virtual void UnStoreItems()
        {
        }

        public virtual void UpdateFromStored(RulePasteLogic logic)
        {

        }

        /// <summary>
        /// In the base, every Has...Id query answers false and every Replace...Id method changes
        /// nothing. The base therefore holds no references to locators, databases, formatters,
        /// rules or profiles for copy-paste remapping.
        /// </summary>
        public virtual bool HasLocatorId(Guid id)
        {
            return false;
        }

        public virtual bool HasDatabaseId(Guid id)
        {
            return false;
        }

        public virtual bool HasFormatterId(Guid id)
        {
            return false;
        }

        public virtual bool HasValidationRuleId(Guid id)
        {
            return false;
        }

        public virtual bool HasProfileId(Guid id)
        {
            return false;
        }

        public virtual void ReplaceLocatorId(Guid oldId, Guid newId)
        {   }

        public virtual void ReplaceDatabaseId(Guid oldId, Guid newId)
        { }

        public virtual void ReplaceValidationRuleId(Guid oldId, Guid newId)
        {   }

        public virtual void ReplaceFormatterId(Guid oldId, Guid newId)
        {   }

        public virtual void ReplaceProfileId(Guid oldId, Guid newId)
        {   }

    }

    /// <summary>
    /// Per-lookup field visibility settings
    /// </summary>
    [Serializable]
    public class LookupFieldVisibility
    {
        /// <summary>
        /// Lookup name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Visible or not
        /// </summary>
        public bool IsVisible { get; set; }
        public string DisplayName { get; set; }


        /// <summary>
        /// Writes Name, DisplayName and IsVisible as child elements of a LookupFieldVisibility
        /// element, with IsVisible stored as True or False.
        /// </summary>
        public virtual System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var xmlSerializedItem = xml.CreateElement("LookupFieldVisibility");

            var subxml = xml.CreateElement("Name");
            subxml.InnerText = Name;
            xmlSerializedItem.AppendChild(subxml);

            subxml = xml.CreateElement("DisplayName");
            subxml.InnerText = DisplayName;
            xmlSerializedItem.AppendChild(subxml);


            subxml = xml.CreateElement("IsVisible");
            subxml.InnerText = IsVisible.ToString();
            xmlSerializedItem.AppendChild(subxml);
   
            return xmlSerializedItem;
        }

        /// <summary>
        /// Reads the same three child names and returns this, so the caller can add the loaded
        /// entry straight to its list.
        /// </summary>
        public virtual LookupFieldVisibility LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            DisplayName = SettingsLoader.LoadString(xnMain, "DisplayName", optional);
            IsVisible = SettingsLoader.LoadBoolean(xnMain, "IsVisible", optional);
            return this;
        }
    }

    /// <summary>
    /// One entry of FieldMappings, tying a form field to a lookup by name.
    /// </summary>
    [Serializable]
    public class LookupFieldMapping
    {
        /// <summary>
        /// Field name (can be empty)
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// Coresponding validation lookup name
        /// </summary>
        public string LookupName { get; set; }
        /// <summary>
        /// Gets or sets whether search will be done without search button
        /// </summary>
        public bool IsInstantSearch { get; set; }

        public virtual System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            // Writes LookupName first, then FieldName and IsInstantSearch, under a
            // LookupFieldMapping element, the name the base loader selects.
            var xmlSerializedItem = xml.CreateElement("LookupFieldMapping");

            var subxml = xml.CreateElement("LookupName");
            subxml.InnerText = LookupName;
            xmlSerializedItem.AppendChild(subxml);

            subxml = xml.CreateElement("FieldName");
            subxml.InnerText = FieldName;
            xmlSerializedItem.AppendChild(subxml);

            subxml = xml.CreateElement("IsInstantSearch");
            subxml.InnerText = IsInstantSearch.ToString();
            xmlSerializedItem.AppendChild(subxml);
            return xmlSerializedItem;
        }

        /// <summary>
        /// Reads the entry by child element names and returns this, for chaining into
        /// FieldMappings.Add.
        /// </summary>
        public virtual LookupFieldMapping LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            LookupName = SettingsLoader.LoadString(xnMain, "LookupName", optional);
            FieldName = SettingsLoader.LoadString(xnMain, "FieldName", optional);
            IsInstantSearch = SettingsLoader.LoadBoolean(xnMain, "IsInstantSearch", optional);
            return this;
        }
    }
}
