/*
 * Describes one lookup field of a validation rule and round-trips it through XML. SaveToXml writes
 * each setting as a child element of a Field element, and LoadFromXml reads the same child names
 * back through SettingsLoader, so the names used in the two methods must stay matched. A new
 * instance gets a fresh Id and IsReplace set to true, but LoadFromXml overwrites both from the
 * saved values. Validate reports no problems.
 */
using CECommon;
using CECommon.Enumerator;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Collections.Generic;

namespace CEActExtraction.Settings
{
    [Serializable]
    public class ValidationRuleLookupField : IValidationRuleField
    {
        /// <summary>
        /// Backing field for DisplayName; it may hold null or whitespace, and then the getter falls
        /// back to Name.
        /// </summary>
        private string displayName;

        public ValidationRuleLookupField()
        {
            this.IsReplace = true;
            this.Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name that is displayed in user interface
        /// If it's not set, then Name property is returned
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.displayName))
                {
                    return this.Name;
                }

                return this.displayName;
            }

            set { this.displayName = value; }
        }

        /// <summary>
        /// Gets or sets whether field will be visible
        /// option for selection for indexing field by database search
        /// </summary>
        public bool IsSearch { get; set; }

        /// <summary>
        /// Gets or sets wheter search by field is optional
        /// </summary>
        public bool IsSearchOptional { get; set; }
        public bool IsReplace { get; set; }
        public int VisibleIndex { get; set; }
        public bool IgnoreLeadingZeros { get; set; }

        public virtual System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var x = xml.CreateElement("Field");
            var subXml = xml.CreateElement("Id");
            subXml.InnerText = this.Id.ToString();
            x.AppendChild(subXml);

            subXml = xml.CreateElement("Name");
            subXml.InnerText = this.Name;
            x.AppendChild(subXml);

            subXml = xml.CreateElement("DisplayName");
            // Writes the getter's result, so an unset display name is saved as the current Name.
            // After a reload the value is explicit, and later changes to Name no longer show
            // through DisplayName.
            subXml.InnerText = this.DisplayName;
            x.AppendChild(subXml);

            subXml = xml.CreateElement("IsReplace");
            // Booleans are written with bool.ToString, as True or False, and integers as decimal
            // text.
            subXml.InnerText = this.IsReplace.ToString();
            x.AppendChild(subXml);

            subXml = xml.CreateElement("IsSearch");
            subXml.InnerText = this.IsSearch.ToString();
            x.AppendChild(subXml);

            subXml = xml.CreateElement("IsSearchOptional");
            subXml.InnerText = this.IsSearchOptional.ToString();
            x.AppendChild(subXml);

            subXml = xml.CreateElement("VisibleIndex");
            subXml.InnerText = this.VisibleIndex.ToString();
            x.AppendChild(subXml);

            subXml = xml.CreateElement("IgnoreLeadingZeros");
            subXml.InnerText = this.IgnoreLeadingZeros.ToString();
            x.AppendChild(subXml);

            return x;
        }

        public virtual ValidationRuleLookupField LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            // The optional flag goes unchanged to every SettingsLoader call, so a missing element
            // is handled the same way for each setting.
            this.Id = SettingsLoader.LoadGuid(xnMain, "Id", optional);
            this.Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            this.DisplayName = SettingsLoader.LoadString(xnMain, "DisplayName", optional);
            this.IsReplace = SettingsLoader.LoadBoolean(xnMain, "IsReplace", optional);
            this.IsSearch = SettingsLoader.LoadBoolean(xnMain, "IsSearch", optional);
            this.IsSearchOptional = SettingsLoader.LoadBoolean(xnMain, "IsSearchOptional", optional);
            this.VisibleIndex = SettingsLoader.LoadInteger(xnMain, "VisibleIndex", optional);

            this.IgnoreLeadingZeros = SettingsLoader.LoadBoolean(xnMain, "IgnoreLeadingZeros", optional);
            // Returns this instance so construction and loading fit in one expression, e.g. new
            // ValidationRuleLookupField().LoadFromXml(node, false).
            return this;
        }

        /// <summary>
        /// Always returns a new empty list, whatever ParentIds holds.
        /// </summary>
        public List<ValidateResult> Validate(List<Guid> ParentIds)
        {
            return new List<ValidateResult>();
        }
    }
}
