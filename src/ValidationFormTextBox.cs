/*
 * A form text field that adds a Height setting, saved as a Height element after the base field's
 * XML.
 */
using System;
using System.Xml;
using CECommon;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormTextBox : ValidationFormField
    {
        public int Height { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xeMain = base.SaveToXml(xml);

            XmlElement xe = xml.CreateElement("Height");
            xe.InnerText = this.Height.ToString();
            xeMain.AppendChild(xe);


            return xeMain;
        }

        public override ValidationFormBaseItem LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            this.Height = SettingsLoader.LoadInteger(xnMain, "Height", optional);

            // Only applied on load; the setter does not enforce it. Heights under 28 become 0, so
            // 20 becomes 0 while 28 and 40 are kept.
            if (Height < 28) { Height = 0; }

            return this;
        }
    }
}
