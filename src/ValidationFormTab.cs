/*
 * A named container page of a validation form. It saves and loads Name and TabWidth on top of the
 * container's own XML, and can strip a field's items by name.
 */
using CEActValidation.Settings;
using System;
using System.Xml;
using CECommon;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormTab : ValidationFormContainer
    {
        #region properties
        public int TabWidth { get; set; }
        #endregion

        #region io

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xeMain = base.SaveToXml(xml);

            XmlElement xe = xml.CreateElement("Name");
            xe.InnerText = Name;
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("TabWidth");
            xe.InnerText = TabWidth.ToString();
            xeMain.AppendChild(xe);

            return xeMain;
        }

        public override ValidationFormBaseItem LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            TabWidth = SettingsLoader.LoadInteger(xnMain, "TabWidth", optional);
            return this;
        }

        #endregion


        /// <summary>
        /// Matches by name, ignoring case, on the tab's own items and one level inside each
        /// ValidationFormExpander; deeper nesting is not searched. The top-level removal runs
        /// first, so an expander whose name equals the field name is removed whole before its
        /// children are visited.
        /// </summary>
        internal void RemoveField(ValidationField f)
        {
            Items.RemoveAll(p=>p.Name.Equals(f.Name, StringComparison.InvariantCultureIgnoreCase));
            foreach (ValidationFormBaseItem item in Items)
            {
                if (item as ValidationFormExpander != null)
                {
                    (item as ValidationFormExpander).Items.RemoveAll(p => p.Name.Equals(f.Name, StringComparison.InvariantCultureIgnoreCase));
                }
            }
        }
    }
}
