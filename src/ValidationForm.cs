/*
 * Models the items of a validation form layout as a class tree and serializes it to XML and back.
 * Each item writes an element named after its runtime type: the base class writes the name and
 * alignment children, and each subclass appends its own. A container's LoadFromXml picks the class
 * to create from each child element's name under Items, so element names and class names must stay
 * in step. Containers pass field-visibility checks and the store, unstore and paste-update calls
 * down to their children.
 */
using CECommon;
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Settings;
using System.Reflection;
using System.IO;
using CEActValidation.Settings;

namespace CEActValidation
{
    /// <summary>
    /// Base of every form item. The virtual defaults save and load the shared layout settings,
    /// report no validation results, show no field and ignore the copy-paste calls.
    /// </summary>
    [Serializable]
    public abstract class ValidationFormBaseItem
    {
        protected ValidationFormBaseItem()
        {
        }

        public DesignFieldHorizontalAlignment HorizontalAlignment { get; set; }
        public DesignFieldHorizontalContentAlignment HorizontalContentAlignment { get; set; }
        public DesignFieldVerticalContentAlignment VerticalContentAlignment { get; set; }

        /// <summary>
        /// Gets or sets the name of the contained field
        /// </summary>
        public virtual string Name { get; set; }

        public virtual System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            // The element name comes from GetType().Name, so a ValidationFormTextBox saves as an
            // element named ValidationFormTextBox. This is the name the container's load switch
            // matches, so renaming a class changes the saved format.
            var subxml = xml.CreateElement(this.GetType().Name);

            var subsubxml = xml.CreateElement("Name");
            subsubxml.InnerText = Name;
            subxml.AppendChild(subsubxml);

            subsubxml = xml.CreateElement("HorizontalAlignment");
            // Enums are stored as integers rather than names, so renumbering or reordering enum
            // members changes the meaning of saved files.
            subsubxml.InnerText = ((int)HorizontalAlignment).ToString();
            subxml.AppendChild(subsubxml);

            subsubxml = xml.CreateElement("HorizontalContentAlignment");
            subsubxml.InnerText = ((int)HorizontalContentAlignment).ToString();
            subxml.AppendChild(subsubxml);

            subsubxml = xml.CreateElement("VerticalContentAlignment");
            subsubxml.InnerText = ((int)VerticalContentAlignment).ToString();
            subxml.AppendChild(subsubxml);


            return subxml;
        }

        public virtual ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            // The loaded integer is cast back with no range check, so an unknown number becomes an
            // enum value with no named member.
            HorizontalAlignment = (DesignFieldHorizontalAlignment)SettingsLoader.LoadInteger(xnMain, "HorizontalAlignment", optional);
            HorizontalContentAlignment = (DesignFieldHorizontalContentAlignment)SettingsLoader.LoadInteger(xnMain, "HorizontalContentAlignment", optional);
            VerticalContentAlignment = (DesignFieldVerticalContentAlignment)SettingsLoader.LoadInteger(xnMain, "VerticalContentAlignment", optional);
            return this;
        }

        public virtual List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }

        /// <summary>
        /// Determines wheter the given field is visible on the form
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public virtual bool IsFieldVisible(ValidationField f)
        {
            // A plain item contains no field, so it answers false; field items and containers
            // override this.
            return false;
        }

        /// <summary>
        /// Copy-and-paste hooks that do nothing here. Containers forward them to their children,
        /// and lookup buttons forward them to their lookup settings.
        /// </summary>
        public virtual void UpdateFromStored(RulePasteLogic logic)
        {
        }

        public virtual void StoreItems()
        {
        }

        public virtual void UnStoreItems()
        {
        }

    }

    /// <summary>
    /// A plain button with caption, tab order, keyboard shortcut and optional icon. TranslatedText
    /// is neither saved nor loaded.
    /// </summary>
    [Serializable]
    public class ValidationFormButton : ValidationFormBaseItem
    {     
        public string Text { get; set; }
        public string TranslatedText { get; set; }
        public int TabIndex { get; set; }
        public Shortcuts Shortcut { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Null when no icon is set. Otherwise the icon name plus .png inside an icons folder
        /// beside the executing assembly, e.g. Icon Save gives icons/Save.png in that folder.
        /// </summary>
        public string IconPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Icon))
                    return null;

                return System.IO.Path.Combine(GetIconsDirectory(), Icon + ".png");
            }
        }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var subxml = base.SaveToXml(xml);

            // The button children are written after the base children: TabIndex, Text, Shortcut as
            // an integer, then Icon.
            var subsubxml = xml.CreateElement("TabIndex");
            subsubxml.InnerText = this.TabIndex.ToString();
            subxml.AppendChild(subsubxml);

            subsubxml = xml.CreateElement("Text");
            subsubxml.InnerText = this.Text;
            subxml.AppendChild(subsubxml);

            subsubxml = xml.CreateElement("Shortcut");
            subsubxml.InnerText = ((int)this.Shortcut).ToString();
            subxml.AppendChild(subsubxml);

            subsubxml = xml.CreateElement("Icon");
            subsubxml.InnerText = this.Icon;
            subxml.AppendChild(subsubxml);

            return subxml;
        }

        public override ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            TabIndex = SettingsLoader.LoadInteger(xnMain, "TabIndex", optional);
            Text = SettingsLoader.LoadString(xnMain, "Text", optional);
            Shortcut = (Shortcuts)SettingsLoader.LoadInteger(xnMain, "Shortcut", optional);
            Icon = SettingsLoader.LoadString(xnMain, "Icon", optional);
            return this;
        }

        private string GetIconsDirectory()
        {
            // UriBuilder.Path escapes characters such as spaces as %20, so UnescapeDataString
            // restores them before the directory is taken. The icons folder is resolved beside the
            // assembly that contains this class.
            var uriExecAssemb = new UriBuilder(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uriExecAssemb.Path)), "icons");
        }
    }

    /// <summary>
    /// A field item with its own caption text, saved after the field's LabelText and reloaded by
    /// the same name.
    /// </summary>
    [Serializable]
    public class ValidationFormCheckbox : ValidationFormField
    {
        public string Text { get; set; }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var subxml = base.SaveToXml(xml);

            var subsubxml = xml.CreateElement("Text");
            subsubxml.InnerText = Text;
            subxml.AppendChild(subsubxml);

            return subxml;
        }

        public override ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            Text = SettingsLoader.LoadString(xnMain, "Text", optional);
            return this;
        }

    }

    /// <summary>
    /// A container that adds nothing to the XML; its overrides only call the container base. The
    /// load switch distinguishes it from other containers by its element name.
    /// </summary>
    [Serializable]
    public class ValidationFormCombiner : ValidationFormContainer
    {
        public ValidationFormCombiner()
        {
        }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            return base.SaveToXml(xml);
        }

        public override ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            return this;
        }
    }

    /// <summary>
    /// A field item that also stores which kind of content the combo box offers, written as an
    /// integer. Its validation and copy-paste overrides do nothing.
    /// </summary>
    [Serializable]
    public class ValidationFormCombobox : ValidationFormField
    {
        private ComboboxContentTypes contentType;

        public ComboboxContentTypes ContentType
        {
            get { return this.contentType; }
            set { this.contentType = value; }
        }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var subxml = base.SaveToXml(xml);

            var subsubxml = xml.CreateElement("ContentType");
            subsubxml.InnerText = ((int)this.ContentType).ToString();
            subxml.AppendChild(subsubxml);
            return subxml;
        }

        public override ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            ContentType = (ComboboxContentTypes)SettingsLoader.LoadInteger(xnMain, "ContentType", optional);
            return this;
        }

        public override List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
        }

        public override void StoreItems()
        {
        }

        public override void UnStoreItems()
        {
        }

    }

    /// <summary>
    /// Holds an ordered list of child items and serializes them under an Items element. It starts
    /// with an empty list and ColWidths set to the string 100.
    /// </summary>
    [Serializable]
    public class ValidationFormContainer : ValidationFormBaseItem
    {
        public ValidationFormContainer()
        {
            Items = new List<ValidationFormBaseItem>();
            ColWidths = "100";
        }

        public string ColWidths { get; set; }

        /// <summary>
        /// Searches the children in order for the first table that has the field, and returns null
        /// if none does. It descends only into expanders, not combiners. E.g. with Items being an
        /// expander holding table A followed by table B, both with the field, it returns A, because
        /// the expander is checked first.
        /// </summary>
        public ValidationFormTable GetFieldTable(string fieldName)
        {
            ValidationFormTable t = null;
            foreach (var item in this.Items)
            {
                if (item is ValidationFormTable)
                {
                    var x = item as ValidationFormTable;
                    if (x.HasField(fieldName))
                    {
                        return x;
                    }
                }
                else if (item is ValidationFormExpander)
                {
                    var x = item as ValidationFormExpander;
                    t = x.GetFieldTable(fieldName);
                    if (t != null)
                    {
                        return t;
                    }
                }
            }

            return null;
        }

        public override bool IsFieldVisible(ValidationField f)
        {
            // Any stops at the first child that reports the field visible. Nested containers
            // answer by asking their own children, so the search runs depth-first through the
            // tree.
            if (Items.Any(p => p.IsFieldVisible(f)))
            {
                return true;
            }

            return false;
        }

        public List<ValidationFormBaseItem> Items { get; set; }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var subxml = base.SaveToXml(xml);

            var subsubxml = xml.CreateElement("ColWidths");
            subsubxml.InnerText = ColWidths;
            subxml.AppendChild(subsubxml);

            var xmlSerializedItem = xml.CreateElement("Items");

            // The Items element is attached before it is filled. Each child writes its own
            // type-named element, and nested containers recurse the same way.
            subxml.AppendChild(xmlSerializedItem);
            foreach (var item in Items)
            {
                xmlSerializedItem.AppendChild(item.SaveToXml(xml));
            }
            return subxml;
        }

        public override ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            ColWidths = SettingsLoader.LoadString(xnMain, "ColWidths", optional);

            var nl = xnMain.SelectNodes("Items/*");
            // Clearing first makes a reload replace, rather than extend, the items from the
            // constructor or an earlier load.
            Items.Clear();
            foreach (System.Xml.XmlNode node in nl)
            {
                ValidationFormBaseItem _item = null;
                // Element names must match the class names that SaveToXml writes. An unlisted
                // name, including ValidationFormContainer itself, leaves _item null, and the
                // LoadFromXml call below then throws NullReferenceException.
                switch (node.Name)
                {
                    case "ValidationFormButton":
                        _item = new ValidationFormButton();
                        break;
                    case "ValidationFormLookupButton":
                        _item = new ValidationFormLookupButton();
                        break;
                    case "ValidationFormCheckbox":
                        _item = new ValidationFormCheckbox();
                        break;
                    case "ValidationFormCombobox":
                        _item = new ValidationFormCombobox();
                        break;
                    case "ValidationFormExpander":
                        _item = new ValidationFormExpander();
                        break;
                    case "ValidationFormCombiner":
                        _item = new ValidationFormCombiner();
                        break;
                    case "ValidationFormLabel":
                        _item = new ValidationFormLabel();
                        break;
                    case "ValidationFormPlaceHolder":
                        _item = new ValidationFormPlaceHolder();
                        break;
                    case "ValidationFormTable":
                        _item = new ValidationFormTable();
                        break;
                    case "ValidationFormTextBox":
                        _item = new ValidationFormTextBox();
                        break;
                }
                Items.Add(_item.LoadFromXml(node, optional));
            }
            return this;
        }

        /// <summary>
        /// Forwards the paste update to every child in list order; nested containers recurse.
        /// </summary>
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            foreach (var field in Items)
            {
                field.UpdateFromStored(logic);
            }
        }

        public override void StoreItems()
        {
            foreach (var item in Items)
            {
                item.StoreItems();
            }
        }

        public override void UnStoreItems()
        {
            foreach (var item in Items)
            {
                item.UnStoreItems();
            }
        }
    }

    [Serializable]
    public class ValidationFormExpander : ValidationFormContainer
    {
        /// <summary>
        /// New expanders start expanded; LoadFromXml overwrites this with the saved IsExpanded
        /// value.
        /// </summary>
        public ValidationFormExpander()
        {
            IsExpanded = true;
        }

        public string Header { get; set; }
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Header and IsExpanded are appended after the container's ColWidths and Items children.
        /// </summary>
        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var subxml = base.SaveToXml(xml);

            var subsubxml = xml.CreateElement("Header");
            subsubxml.InnerText = Header;
            subxml.AppendChild(subsubxml);

            subsubxml = xml.CreateElement("IsExpanded");
            subsubxml.InnerText = this.IsExpanded.ToString();
            subxml.AppendChild(subsubxml);

            return subxml;
        }

        public override ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            IsExpanded = SettingsLoader.LoadBoolean(xnMain, "IsExpanded", optional);
            Header = SettingsLoader.LoadString(xnMain, "Header", optional);
            return this;
        }

	}

    /// <summary>
    /// A form item bound to one validation field through Name. HasLabel is false for a null, empty
    /// or whitespace LabelText.
    /// </summary>
    [Serializable]
    public class ValidationFormField : ValidationFormBaseItem        
    {
        /// <summary>
        /// Copies only the field's name into LabelText. Name, which IsFieldVisible compares, stays
        /// unset.
        /// </summary>
        public ValidationFormField(ValidationField field)
        {
            LabelText = field.Name;
        }

        public ValidationFormField()
        {
        }

        public string LabelText { get; set; }

        public bool HasLabel
        {
            get
            {
                return !string.IsNullOrWhiteSpace(LabelText);
            }
        }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var subxml = base.SaveToXml(xml);

            var subsubxml = xml.CreateElement("LabelText");
            subsubxml.InnerText = LabelText;
            subxml.AppendChild(subsubxml);
            return subxml;
        }

        public override ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            LabelText = SettingsLoader.LoadString(xnMain, "LabelText", optional);
            return this;
        }

        public override bool IsFieldVisible(ValidationField f)
        {
            // Matches names ignoring case, e.g. a form field named InvoiceNo shows a validation
            // field named invoiceno. It throws NullReferenceException if Name is null.
            return this.Name.Equals(f.Name, StringComparison.InvariantCultureIgnoreCase);
        }
    }

    /// <summary>
    /// A static text item with no bound field, so it keeps the base answer of false for field
    /// visibility.
    /// </summary>
    [Serializable]
    public class ValidationFormLabel : ValidationFormBaseItem
    {
        public string Text { get; set; }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            var subxml = base.SaveToXml(xml);

            var subsubxml = xml.CreateElement("Text");
            subsubxml.InnerText = Text;
            subxml.AppendChild(subsubxml);
            return subxml;
        }

        public override ValidationFormBaseItem LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            Text = SettingsLoader.LoadString(xnMain, "Text", optional);
            return this;
        }
    }
}
