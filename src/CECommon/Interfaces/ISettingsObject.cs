using System;
using System.Collections.Generic;
using System.Xml;

namespace CECommon.Interfaces
{
    /// <summary>
    /// A settings object that saves itself to XML and loads from it
    /// </summary>
    public interface ISettingsObject
    {
        Guid Id { get; set; }
        string Name { get; set; }
        XmlElement SaveToXml(XmlDocument xml);
        ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);
        List<ValidateResult> Validate();
        void Migrate(ConfigMigration migration);
        void StoreItems();
        void UnStoreItems();
        void UpdateFromStored(RulePasteLogic logic);
    }
}
