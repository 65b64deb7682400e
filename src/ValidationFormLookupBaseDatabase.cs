/*
 * Ties a form lookup to one database by Guid and turns that Guid into a BaseDatabase only when
 * asked. The lookup tries a stored copy first, then the static GetDatabase handler, then
 * DatabasesCollection. The id is saved as a DatabaseId XML element and checked by Validate. For
 * copy and paste, StoreItems keeps a trimmed clone, UpdateFromStored registers it and repoints the
 * id, and UnStoreItems drops it. While the clone is held, Database returns it instead of a fresh
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;

namespace CEActValidation
{
    [Serializable]
    public abstract class ValidationFormLookupBaseDatabase : ValidationFormLookupBase
    {
        #region properties

        /// <summary>
        /// The DatabaseId setter never writes Guid.Empty here; only the Database setter can clear
        /// it.
        /// </summary>
        private Guid databaseId;

        /// <summary>
        /// Static, so one handler serves every instance; once attached it replaces the
        /// DatabasesCollection lookup for all of them.
        /// </summary>
        public static event Func<Guid, BaseDataset> GetDatabase;

        public Guid DatabaseId
        {
            get { return databaseId; }
            set
            {
                // Assigning Guid.Empty is ignored and the old id stays; set Database to null to
                // clear it.
                if (value.Equals(Guid.Empty) == false)
                {
                    databaseId = value;
                }
            }
        }

        public BaseDatabase Database
        {
            get {
                // The empty-id check comes before StoredDatabase, so a cleared id yields null even
                // while a clone is stored.
                if (databaseId.Equals(Guid.Empty)) { return null; }
                if(StoredDatabase != null ) { return StoredDatabase; }
                
                if (GetDatabase != null)
                {
                    return GetDatabase(databaseId) as BaseDatabase;
                }
                else
                {
                    return DatabasesCollection.GetItem(databaseId) as BaseDatabase;
                }

            }
            set {
                if (value == null)
                {
                    databaseId = Guid.Empty;
                }
                else
                {
                    databaseId = value.Id;
                }
            }
        }



        #endregion

        #region io

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xeMain = base.SaveToXml(xml);

            XmlElement xe = xml.CreateElement("DatabaseId");
            xe.InnerText = DatabaseId.ToString();
            xeMain.AppendChild(xe);

            return xeMain;
        }

        public override ValidationFormLookupBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            // If the loader returns Guid.Empty, the setter's guard keeps the current id.
            DatabaseId = SettingsLoader.LoadGuid(xnMain, "DatabaseId", optional);

            return this;
        }

        #endregion

        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> results = new List<ValidateResult>();

            // The two checks exclude each other, so at most one result is returned, and Database
            // is resolved only when an id is set.
            if (DatabaseId == Guid.Empty)
            {
                results.Add(new ValidateResult("Database lookup button has no database selected"));
            }

            if (DatabaseId != Guid.Empty)
            {
                if (Database == null) {
                    results.Add(new ValidateResult("Database lookup button has a database selected, but it doesn't exist"));
                }
            }
            return results;
        }

        #region copy paste

        public BaseDatabase StoredDatabase { get; set; }

        public override void StoreItems()
        {
            // A copy is stored, so the shared database object keeps its data list.
            BaseDatabase database = ObjectCopier.Clone(Database);
            // When Database resolves to nothing, StoredDatabase is left as it was.
            if (database == null) { return; }
            database.DataList = null; // prevent all database data from being stored!!!
            StoredDatabase = database;
        }

        public override void UnStoreItems()
        {
            StoredDatabase = null;
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            if (StoredDatabase == null) { return; }
            // CopyNew and PasteNew both register the clone and point the id at it, differing only
            // in the flag passed to AddItemGlobal. Overwrite replaces the global entry and keeps
            // the current id. StoredDatabase stays set until UnStoreItems.
            switch (logic)
            {
                case RulePasteLogic.CopyNew:
                    DatabasesCollection.AddItemGlobal(StoredDatabase, false);
                    DatabaseId = StoredDatabase.Id;
                    break;
                case RulePasteLogic.PasteNew:
                    DatabasesCollection.AddItemGlobal(StoredDatabase, true);
                    DatabaseId = StoredDatabase.Id;
                    break;
                case RulePasteLogic.Overwrite:
                    DatabasesCollection.ReplaceItemGlobal(StoredDatabase);
                    break;
            }
        }

        #endregion

        #region databaseid


        public override bool HasDatabaseId(Guid id)
        {
            return DatabaseId.Equals(id);
        }

        public override void ReplaceDatabaseId(Guid oldId, Guid newId)
        {
            // Only an exact match is replaced; a Guid.Empty newId is dropped by the setter,
            // leaving oldId in place.
            if (DatabaseId.Equals(oldId))
            {
                DatabaseId = newId;
            }
        }

        #endregion
    }
}
