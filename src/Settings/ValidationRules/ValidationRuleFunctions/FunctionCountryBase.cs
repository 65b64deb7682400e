/*
 * Adds a country selection to a validation function and saves it next to the base FormatValue
 * element. Countries holds the countries the user chose. SupportedCountries is the fixed list that
 * a derived class offers. It is built on first read and cached in the protected field, so a
 * subclass that overrides the getter and fills the same field changes what is offered.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace CEActValidation.Settings.ValidationRules.ValidationRuleFunctions
{
    [Serializable]
    public abstract class FunctionCountryBase : FunctionBase
    {
        public List<Country> Countries { get; set; }
        protected List<Country> supportedCountries;

        [XmlIgnore]
        public virtual List<Country> SupportedCountries
        {
            get
            {
                if (supportedCountries == null)
                    supportedCountries = new List<Country>() { Country.Belgium, Country.Netherlands, Country.Germany, Country.France };
                return supportedCountries;
            }
        }

        public FunctionCountryBase()
        {
            this.FunctionType = ValidationRuleFunctionTypes.Iban;
            this.Countries = new List<Country>();
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xnType = base.SaveToXml(xml);

            XmlElement xnCountries = xml.CreateElement("Countries");
            // Countries are written as their integer enum values joined by semicolons, and an
            // empty list writes an empty element.
            xnCountries.InnerText = String.Join(";", this.Countries.Select(p => (int)p));
            xnType.AppendChild(xnCountries);

            return xnType;
        }

        public override FunctionBase LoadFromXml(XmlNode xn, bool optional)
        {
            base.LoadFromXml(xn, optional);
            // The list is cleared first so that loading into an existing object replaces its
            // countries instead of adding to them. Empty entries are dropped on split, so an empty
            // element gives an empty list.
            this.Countries.Clear();

            String[] countries = SettingsLoader.LoadString(xn, "Countries", optional).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String country in countries)
                this.Countries.Add((Country)long.Parse(country));
            return this;
        }
    }
}
