/*
 * Defines one column of a form table: its name, optional display label, visibility, read-only flag
 * and width settings. SaveToXml writes an element named after the runtime type, which
 * ValidationFormTable uses to pick the class on load. Each setting is a child element read back by
 * name in LoadFromXml.
 */
using System;
using System.Xml;
using CECommon;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormTableTextbox
    {
        /// <summary>
        /// Raw label; kept apart from the DisplayName getter so an unset label can be told from one
        /// that equals Name.
        /// </summary>
        private string displayName;
        public string Name { get; set; }

        /// <summary>
        /// Defaults apply only to objects built in code; LoadFromXml assigns every setting from the
        /// XML.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Default width of 150 for new columns.
        /// </summary>
        public int Width { get; set; } = 150;

        public bool IsWidthFill { get; set; }
        public bool IsWidthAuto { get; set; }

        public string DisplayName
        {
            get
            {
                // Falls back to Name for null, empty or whitespace labels: Name "Qty" with label "
                // " displays as "Qty".
                if (string.IsNullOrWhiteSpace(displayName))
                {
                    return Name;
                }
                else
                {
                    return displayName;
                }
            }
            set
            {
                displayName = value;
            }
        }


        #region io
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            // GetType().Name, so subclasses write their own element name without overriding this
            // method.
            XmlElement xeMain = xml.CreateElement(this.GetType().Name);
            XmlElement xe = xml.CreateElement("Name");
            xe.InnerText = Name;
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("DisplayName");
            // Writes the raw field, not the getter, so an unset label stays unset after a save and
            // reload instead of becoming a copy of Name.
            xe.InnerText = displayName;
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("IsVisible");
            xe.InnerText = IsVisible.ToString();
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("IsReadOnly");
            xe.InnerText = IsReadOnly.ToString();
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("Width");
            xe.InnerText = Width.ToString();
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("IsWidthAuto");
            xe.InnerText = IsWidthAuto.ToString();
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("IsWidthFill");
            xe.InnerText = IsWidthFill.ToString();
            xeMain.AppendChild(xe);

            return xeMain;
        }

        public virtual ValidationFormTableTextbox LoadFromXml(XmlNode xnMain, bool optional)
        {
            Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            DisplayName = SettingsLoader.LoadString(xnMain, "DisplayName", optional);
            IsVisible = SettingsLoader.LoadBoolean(xnMain, "IsVisible", optional);
            IsReadOnly = SettingsLoader.LoadBoolean(xnMain, "IsReadOnly", optional);
            Width = SettingsLoader.LoadInteger(xnMain, "Width", optional);
            IsWidthAuto = SettingsLoader.LoadBoolean(xnMain, "IsWidthAuto", optional);
            IsWidthFill = SettingsLoader.LoadBoolean(xnMain, "IsWidthFill", optional);

            return this;
        }

        #endregion
    }
}
