/*
 * Defines the base of settings profiles. It holds an identity of Id, ProjectId, Name and
 * IsDefault, which subclasses save with SaveBaseToXml and read back with LoadBaseToXml. It also
 * declares the abstract members each profile implements for XML persistence, validation and
 * migration. Further abstract members find and replace the ids of the formatters, rules, locators,
 * databases and other profiles a profile refers to. Values are read through SettingsLoader, which
 * throws when a required element is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Interfaces;

namespace CECommon.Settings
{
    /// <summary>
    /// Base of the activities' settings profiles: the identity every profile saves and loads
    /// </summary>
    [Serializable]
    public abstract class SettingsProfile : ISettingsObject
    {
        public SettingsProfile()
        {
            // Each new profile gets a fresh Id, and LoadBaseToXml replaces it with the stored one.
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }
        public Guid ProjectId { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// Appends the base fields to xnMain and returns it
        /// </summary>
        public XmlElement SaveBaseToXml(XmlDocument xml, XmlElement xnMain)
        {
            // Writes one child element per field. Guids use their default hyphenated form and
            // IsDefault is written as True or False, which bool.Parse reads back.
            foreach (var (name, value) in new[] { ("Id", Id.ToString()), ("ProjectId", ProjectId.ToString()), ("Name", Name), ("IsDefault", IsDefault.ToString()) })
            {
                var xnNode = xml.CreateElement(name);
                xnNode.InnerText = value;
                xnMain.AppendChild(xnNode);
            }
            return xnMain;
        }

        /// <summary>
        /// Reads the base fields SaveBaseToXml wrote
        /// </summary>
        public void LoadBaseToXml(XmlNode xnMain)
        {
            // Id and Name are required and throw when their elements are missing.
            Id = SettingsLoader.LoadGuid(xnMain, "Id", false);
            Guid projectId = SettingsLoader.LoadGuid(xnMain, "ProjectId", true);
            // A missing or empty ProjectId leaves the current ProjectId as it is, rather than
            // setting Guid.Empty.
            if (projectId != Guid.Empty)
                ProjectId = projectId;
            Name = SettingsLoader.LoadString(xnMain, "Name", false);
            // A missing or empty IsDefault reads as false.
            IsDefault = SettingsLoader.LoadBoolean(xnMain, "IsDefault", true);
        }

        public abstract XmlElement SaveToXml(XmlDocument xml);
        public abstract ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);
        public abstract List<ValidateResult> Validate();
        public abstract void Migrate(ConfigMigration migration);
        public abstract bool HasFormatterId(Guid id);
        public abstract bool HasProfileId(Guid id);
        public abstract bool HasValidationRuleId(Guid id);
        public abstract bool HasLocatorId(Guid id);
        public abstract bool HasDatabaseId(Guid id);
        public abstract void ReplaceFormatterId(Guid oldId, Guid newId);
        public abstract void ReplaceProfileId(Guid oldId, Guid newId);
        public abstract void ReplaceValidationRuleId(Guid oldId, Guid newId);
        public abstract void ReplaceLocatorId(Guid oldId, Guid newId);
        public abstract void ReplaceDatabaseId(Guid oldId, Guid newId);
        public abstract void UpdateFromStored(RulePasteLogic logic);
        public abstract void StoreItems();
        public abstract void UnStoreItems();
    }
}
