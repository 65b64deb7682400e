/*
 * Describes a grid on a validation form as a list of column definitions plus display flags. Its
 * XML keeps the base item's data and then DisplayName, Id, IsVisible, AllowEmptyTable and a Fields
 * element with one child per column. On load, each child's element name chooses the column class,
 * matching the type name that ValidationFormTableTextbox.SaveToXml writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CECommon;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormTable : ValidationFormBaseItem
    {
        #region properties
        private List<ValidationFormTableTextbox> fields;

       
        /// <summary>
        /// Each new table gets a fresh Id and starts visible; LoadFromXml later overwrites both
        /// with stored values.
        /// </summary>
        public ValidationFormTable()
        {
            this.Id = Guid.NewGuid();
            IsVisible = true;
        }


        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsVisible { get; set; }
        public bool AllowEmptyTable { get; set; }

        public List<ValidationFormTableTextbox> Fields
        {
            get
            {
                // Created on first access, so Fields never returns null; there is no setter, so
                // callers change the list in place.
                if (fields == null) { fields = new List<ValidationFormTableTextbox>(); }
                return fields;
            }
        }

        public bool HasField(string fieldName)
        {
            // Case-insensitive: a column named "Amount" matches "amount".
            return Fields.Any(p => p.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion

        #region io
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xeMain = base.SaveToXml(xml);

            XmlElement xe = xml.CreateElement("DisplayName");
            xe.InnerText = DisplayName;
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("Id");
            xe.InnerText = Id.ToString();
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("IsVisible");
            xe.InnerText = IsVisible.ToString();
            xeMain.AppendChild(xe);

            xe = xml.CreateElement("AllowEmptyTable");
            xe.InnerText = AllowEmptyTable.ToString();
            xeMain.AppendChild(xe);

            XmlNode xnFields = xml.CreateElement("Fields");
            xeMain.AppendChild(xnFields);
            foreach (ValidationFormTableTextbox f in Fields)
            {
                xnFields.AppendChild(f.SaveToXml(xml));
            }

            return xeMain;
        }

        public override ValidationFormBaseItem LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            DisplayName = SettingsLoader.LoadString(xnMain, "DisplayName", optional);
            // Replaces the constructor's new Guid, so a reloaded table keeps its saved identity.
            Id = SettingsLoader.LoadGuid(xnMain, "Id", optional);
            IsVisible = SettingsLoader.LoadBoolean(xnMain, "IsVisible", optional);
            AllowEmptyTable = SettingsLoader.LoadBoolean(xnMain, "AllowEmptyTable", optional);

            XmlNodeList xnl = xnMain.SelectNodes("Fields/*");
            // Cleared first so that loading twice does not duplicate columns.
            Fields.Clear();
            foreach(XmlNode xn in xnl)
            {
                ValidationFormTableTextbox field = null;
                // The element name is the saved column's runtime type name, so a checkbox column
                // saved as ValidationFormTableCheckbox is rebuilt as that class.
                switch (xn.Name)
                {
                    case "ValidationFormTableCheckbox":
                        field = new ValidationFormTableCheckbox();
                        break;
                    case "ValidationFormTableCombobox":
                        field = new ValidationFormTableCombobox();
                        break;
                    case "ValidationFormTableTextbox":
                        field = new ValidationFormTableTextbox();
                        break;
                }
                Fields.Add(field.LoadFromXml(xn,optional));
            }
            return this;
        }

        #endregion
    }
}
