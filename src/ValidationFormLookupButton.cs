/*
 * Holds a form button that opens a lookup, with caption, tab order, shortcut, dialog title and
 * icon. Assigning LookupType creates the matching lookup settings object. The button saves, loads,
 * validates and copies through that object, so LookupTypeObject must exist before any of those
 * run. Loading restores the base and button settings, then LookupType, which builds a fresh lookup
 * object, and finally fills that object from the nested ValidationFormLookup element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;
using CECommon;
using CECommon.Interfaces;
using CEActExtraction.Settings;


namespace CEActValidation
{
    [Serializable]
    public class ValidationFormLookupButton : ValidationFormBaseItem
    {
        #region properties

        public string Text { get; set; }
        /// <summary>
        /// TranslatedText is neither saved nor loaded with the button.
        /// </summary>
        public string TranslatedText { get; set; }

        public int TabIndex { get; set; }

        public Shortcuts Shortcut { get; set; }

        public string DialogTitle { get; set; }

        public string Icon { get; set; }
        
        /// <summary>
        /// Null when no icon is set; otherwise the icon name plus .png in the icons folder beside
        /// the executing assembly.
        /// </summary>
        public string IconPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Icon))
                {
                    return null;
                }
                else
                {
                    return Path.Combine(GetIconsDirectory(), Icon + ".png");
                }
            }
        }

        private ValidationFormLookupTypes lookupType;
        /// <summary>
        /// Every assignment, even of the current value, replaces LookupTypeObject with a new
        /// default object and drops its previous settings. A value outside the three listed types
        /// throws.
        /// </summary>
        public ValidationFormLookupTypes LookupType
        {
            get { return lookupType; }
            set
            {
                lookupType = value;
                switch (lookupType)
                {
                    case ValidationFormLookupTypes.LocalDatabase:
                        LookupTypeObject = new ValidationFormLookupLocalDatabase();
                        break;
                    case ValidationFormLookupTypes.RelationalDatabase:
                        LookupTypeObject = new ValidationFormLookupRelationalDatabase();
                        break;
                    case ValidationFormLookupTypes.ValidationRule:
                        LookupTypeObject = new ValidationFormLookupValidationRule();
                        break;
                    default: throw new Exception("Unknown validation form lookup type: " + lookupType.ToString());
                }
            }
        }

             
        /// <summary>
        /// Stays null until LookupType is assigned. SaveToXml, Validate and the copy-paste methods
        /// all dereference it, so LookupType must be assigned first.
        /// </summary>
        public ValidationFormLookupBase LookupTypeObject { get; set; }
        #endregion

        #region io

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xeBase = base.SaveToXml(xml);

            XmlElement xe = xml.CreateElement("TabIndex");
            xe.InnerText = TabIndex.ToString();
            xeBase.AppendChild(xe);
           
            xe = xml.CreateElement("Text");
            xe.InnerText = Text;
            xeBase.AppendChild(xe);

            xe = xml.CreateElement("DialogTitle");
            xe.InnerText = DialogTitle;
            xeBase.AppendChild(xe);

            xe = xml.CreateElement("Icon");
            xe.InnerText = Icon;
            xeBase.AppendChild(xe);

            xe = xml.CreateElement("LookupType");
            // The lookup type is stored as its integer value and cast back on load.
            xe.InnerText = ((int)LookupType).ToString();
            xeBase.AppendChild(xe);

            xe = xml.CreateElement("Shortcut");
            xe.InnerText = ((int)Shortcut).ToString();
            xeBase.AppendChild(xe);

            // The lookup settings are written last, as the nested ValidationFormLookup element
            // that LoadFromXml selects by name.
            xeBase.AppendChild(LookupTypeObject.SaveToXml(xml));
            return xeBase;
        }

        public override ValidationFormBaseItem LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            TabIndex = SettingsLoader.LoadInteger(xnMain,"TabIndex", optional);
            Text = SettingsLoader.LoadString(xnMain, "Text", optional);
            DialogTitle = SettingsLoader.LoadString(xnMain, "DialogTitle", optional);
            Icon = SettingsLoader.LoadString(xnMain, "Icon", optional);
            // LookupType must be set before LookupTypeObject.LoadFromXml, because the setter replaces
            // LookupTypeObject.
            LookupType = (ValidationFormLookupTypes)SettingsLoader.LoadInteger(xnMain, "LookupType", optional);
            Shortcut = (Shortcuts)SettingsLoader.LoadInteger(xnMain, "Shortcut", optional);
            // Loads into the object the LookupType setter has just created, from the nested
            // element SaveToXml wrote.
            LookupTypeObject.LoadFromXml(xnMain.SelectSingleNode("ValidationFormLookup"), optional);

            return this;
        }

        #endregion

        /// <summary>
        /// Validation results come only from the lookup settings object; the button's own settings
        /// are not checked.
        /// </summary>
        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> results = new List<ValidateResult>();

            results.AddRange(LookupTypeObject.Validate());

            return results;
        }

        #region copy paste

        /// <summary>
        /// Copy-paste calls are forwarded to the lookup settings object, which carries the id
        /// find-and-replace members.
        /// </summary>
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            LookupTypeObject.UpdateFromStored(logic);
        }

        public override void StoreItems()
        {
            LookupTypeObject.StoreItems();
        }

        public override void UnStoreItems()
        {
            LookupTypeObject.UnStoreItems();
        }

        #endregion

        private string GetIconsDirectory()
        {
            // UriBuilder escapes characters such as spaces in Path, so UnescapeDataString restores
            // them before the directory name is taken.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)), "icons");

        }
    }
}
