/*
 * Describes a validation action button, with its label, shortcut, icon and action, and saves it to
 * XML and loads it back. SaveToXml writes an element named after the runtime type, with Name,
 * Text, Shortcut, Icon and Action children and both enums stored as integers. LoadFromXml reads
 * the same child names back into this instance. TranslatedText is neither saved nor loaded.
 */
using System;
using System.Reflection;
using System.Xml;
using CECommon;

namespace CEActValidation.Settings
{
    [Serializable]
    public class ValidationActionButton
    {
        public ValidationActionButton()
        {
            // Each button starts with the "execute" icon; a loaded Icon value overwrites it.
            Icon = "execute";
        }

        public string Text { get; set; }

        public string TranslatedText { get; set; }

        public string Name { get; set; }

        public Shortcuts Shortcut { get; set; }

        public string Icon { get; set; }

        /// <summary>
        /// Null for a blank Icon. Otherwise it is the icon name plus ".png" inside the icons folder
        /// beside the running assembly, so "execute" gives icons/execute.png in that folder.
        /// </summary>
        public string IconPath
        {
            get
            {
                if(string.IsNullOrWhiteSpace(Icon))
                {
                    return null;
                }
                return System.IO.Path.Combine(GetIconsDirectory(), Icon + ".png");
            }
        }

        public ValidationButtonActions Action { get; set; }

        public System.Xml.XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xnWhole = xml.CreateElement(GetType().Name);
            XmlElement xnItem = xml.CreateElement("Name");
            xnItem.InnerText = Name;
            xnWhole.AppendChild(xnItem);
            xnItem = xml.CreateElement("Text");
            xnItem.InnerText = Text;
            xnWhole.AppendChild(xnItem);
            xnItem = xml.CreateElement("Shortcut");
            xnItem.InnerText = ((int)Shortcut).ToString();
            xnWhole.AppendChild(xnItem);
            xnItem = xml.CreateElement("Icon");
            xnItem.InnerText = Icon;
            xnWhole.AppendChild(xnItem);
            xnItem = xml.CreateElement("Action");
            xnItem.InnerText = ((int)Action).ToString();
            xnWhole.AppendChild(xnItem);

            return xnWhole;
        }

        public ValidationActionButton LoadFromXml(XmlNode xnMain, bool optional)
        {
            Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            Text = SettingsLoader.LoadString(xnMain, "Text", optional);
            Shortcut = (Shortcuts)SettingsLoader.LoadInteger(xnMain, "Shortcut", optional);
            Icon = SettingsLoader.LoadString(xnMain, "Icon", optional);
            Action = (ValidationButtonActions)SettingsLoader.LoadInteger(xnMain, "Action", optional);
            
            // Returns this instance so a button can be created and filled in one expression.
            return this;
        }

        private string GetIconsDirectory()
        {
            // The assembly location passes through UriBuilder and unescaping to become a file
            // path, and "icons" is appended to that path's folder.
            var uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)), "icons");
        }
    }
}
