/*
 * Checks an extracted value against a list of allowed entries and rewrites it to the matching
 * entry. ValidationRuleList picks one of three value sources through its ListType setter: a fixed
 * list kept in the settings, the entries of a dictionary dataset found by id, or the alternatives
 * of another extraction field in the same document or process. At validation time the source
 * builds the candidate list. The rule looks the value up by display text and then by value, and
 * copies the matched entry's value and display text back onto the alternative. Settings are saved
 * to and loaded from XML with the source's data nested in a ListTypeObject element, and the
 * dictionary source can hold a snapshot of its dataset so the dataset can travel with a copied
 * rule.
 */
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CECommon;
using CECommon.Structures;

namespace CEActValidation.Settings.ValidationRules
{
    [Serializable()]
    public class ValidationRuleList : ValidationRuleBase
    {
        public override ValidationRuleTypes ValidationRuleType { get; } = ValidationRuleTypes.List;

        public ValidationRuleList()
        {
            // Setting ListType here also creates the matching source object, so ListTypeObject is
            // not null after construction.
            ListType = ValidationRuleListTypes.Fixed;
        }

        public override IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, IValidationRuleField subField, IDocumentProcess docProcess, IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null)
        {
            // AllowEmptyField makes the source add a blank entry, so an empty value can be found
            // in the candidate list.
            List<ValidationListItem> list = ListTypeObject.GenerateValues(doc, docProcess, AllowEmptyField);
            // A field without a value is matched as an empty one
            currAlternative.Value ??= "";
            // Lookup runs in three steps, each ignoring case: display text against display text,
            // then the alternative's value against display text, then value against value.
            // Example: take the entry with display 'Netherlands' and value 'NL', and an
            // alternative whose value is 'nl' and whose display is empty. The first two steps find
            // nothing and the third matches.
            ValidationListItem item = list.FirstOrDefault(p => p.DisplayValue.Equals(currAlternative.DisplayValue, StringComparison.InvariantCultureIgnoreCase));

            if (item == null)
            {
                //Not found on display value. Use value as a last resort (i.e for code lists that are in both languages)
                var matches = list.Where(p => p.DisplayValue.Equals(currAlternative.Value, StringComparison.InvariantCultureIgnoreCase));
                // Only a unique display match is taken; two or more entries with that display text
                // stop validation with an exception instead of picking one.
                if (matches.Count() == 1)
                    item = matches.First();
                else if (matches.Count() > 1)
                    //Not clear which it should be. Throw an error
                    throw new Exception($"List validation rule '{Name}' error: More than 1 instance of display value '{currAlternative.Value}' found");
            }

            // Value against value takes the first match, so duplicate values raise no error at
            // this step.
            if (item == null)
                item = list.FirstOrDefault(p => p.Value.Equals(currAlternative.Value, StringComparison.InvariantCultureIgnoreCase));

            if (item != null)
            {
                // The alternative is normalized to the list entry, so in the example above its
                // value becomes 'NL' and its display text 'Netherlands'. This also happens for
                // unrestricted lists.
                currAlternative.Value = item.Value;
                currAlternative.DisplayValue = item.DisplayValue;
                return new ValidationRuleResult(true);
            }

            // A value not found in the list fails only when IsRestricted is set; otherwise it
            // passes unchanged.
            if (IsRestricted)
                return new ValidationRuleResult(false, "Value cannot be found in the list");
            else
                return new ValidationRuleResult(true); //The rule is a soft one, any value is valid
        }

        /// <summary>
        /// Assigning ListType always replaces ListTypeObject with a new, empty source of that kind,
        /// even when the type is unchanged, so values or a dictionary id held by the old source are
        /// dropped.
        /// </summary>
        public ValidationRuleListTypes ListType
        {
            get { return listType; }

            set
            {
                listType = value;
                switch (listType)
                {
                    case ValidationRuleListTypes.Fixed:
                        {
                            ListTypeObject = new ValidationRuleListTypeFixed();
                            break;
                        }
                    case ValidationRuleListTypes.Dictionary:
                        {
                            ListTypeObject = new ValidationRuleListTypeDict();
                            break;
                        }
                    case ValidationRuleListTypes.ExtractionField:
                        {
                            ListTypeObject = new ValidationRuleListTypeField();
                            break;
                        }
                    default:
                        // Any enum value outside the three handled kinds stops the assignment with
                        // an exception.
                        throw new Exception("Unknown validation rule list type: " + listType.ToString());
                }
            }
        }
        public ValidationRuleListTypeBase ListTypeObject { get; set; }

        /// <summary>
        /// Indicates whether the field can only contain values from the list, or is a list only as input help
        /// </summary>
        public bool IsRestricted { get; set; }

        private ValidationRuleListTypes listType;

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var xnMain = base.SaveToXml(xml);

            var xe = xml.CreateElement("ListType");
            // The list type is written as its integer enum value, which LoadFromXml casts back.
            xe.InnerText = ((int)ListType).ToString();
            xnMain.AppendChild(xe);

          // The source writes its own ListTypeObject element, which is the node name LoadFromXml
          // selects.
          xnMain.AppendChild(ListTypeObject.SaveToXml(xml));

            xe = xml.CreateElement("IsRestricted");
            xe.InnerText = IsRestricted.ToString();
            xnMain.AppendChild(xe);

            return xnMain;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            // ListType must be set before the source is loaded, because the setter creates a fresh
            // source object; loading the source first would lose its data.
            ListType = (ValidationRuleListTypes)SettingsLoader.LoadInteger(xnMain, "ListType", optional);

            ListTypeObject.LoadFromXml(xnMain.SelectSingleNode("ListTypeObject"), optional);

            IsRestricted = SettingsLoader.LoadBoolean(xnMain, "IsRestricted", optional);

            return this;
        }

        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> ret = new List<ValidateResult>();
            var baseResults = base.Validate();

            // Errors from the source, such as a dictionary that cannot be found, are appended
            // after the base rule's own errors.
            baseResults.AddRange(ListTypeObject.Validate());

            ret.AddRange(baseResults);
            return ret;
        }

        public override void StoreItems()
        {
            // Store, unstore and update calls are passed straight to the source; of the sources
            // here only the dictionary source acts on them, and the others inherit empty bodies.
            ListTypeObject.StoreItems();
        }

        public override void UnStoreItems()
        {
            ListTypeObject.UnStoreItems();
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            ListTypeObject.UpdateFromStored(logic);
        }

        //used for knowing if a dictionary is in use
        public override bool HasDatabaseId(Guid id)
        {
            // Only a dictionary source refers to a dataset, so fixed and field lists always answer
            // false.
            if (ListTypeObject is ValidationRuleListTypeDict)
            {
                var dict = (ValidationRuleListTypeDict)ListTypeObject;
                if (dict.DictionaryId.Equals(id))
                    return true;
            }
            return false;
        }

        public override void ReplaceDatabaseId(Guid oldId, Guid newId)
        {
            // The id is replaced only when it equals oldId; the DictionaryId setter ignores an
            // empty Guid, so an empty newId leaves the old id in place.
            if (ListTypeObject is ValidationRuleListTypeDict)
            {
                var dict = (ValidationRuleListTypeDict)ListTypeObject;
                if (dict.DictionaryId.Equals(oldId))
                    dict.DictionaryId = newId;
            }
        }
    }

    /// <summary>
    /// This is the value source behind a list rule. GenerateValues returns ValuesList itself, or a
    /// copy of it with the blank entry when empty values are allowed.
    /// </summary>
    [Serializable()]
    public abstract class ValidationRuleListTypeBase : IMigrate, IItemsCopyPaste
    {
        /// <summary>
        /// Each source builds its candidate entries here; doc and docProcess are used only by the
        /// field source, and allowEmpty asks for a blank entry.
        /// </summary>
        public abstract List<ValidationListItem> GenerateValues(WorkflowDocument doc, IDocumentProcess docProcess, bool allowEmpty);
        /// <summary>
        /// Holds the configured entries for the fixed source, the cached dictionary entries for the
        /// dictionary source, and the entries rebuilt on each call by the field source.
        /// </summary>
        public List<ValidationListItem> ValuesList { get; set; } = new List<ValidationListItem>();

        public ValidationRuleListTypeBase()
        {
        }

        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            // Subclasses add their settings as children of this element.
            return xml.CreateElement("ListTypeObject");
        }

        public virtual ValidationRuleListTypeBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            return this;
        }

        public virtual void Migrate(ConfigMigration migration)
        {
        }

        public virtual List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }

        public virtual void StoreItems()
        {
        }

        public virtual void UnStoreItems()
        {
        }

        public virtual void UpdateFromStored(RulePasteLogic logic)
        {
        }
    }

    [Serializable()]
    public class ValidationRuleListTypeDict: ValidationRuleListTypeBase
    {
        public ValidationRuleListTypeDict()
        {
        }

        //need to define this in case extraction module isnt loaded
        public static event Func<Guid,BaseDataset> GetDatabase;

        /// <summary>
        /// An empty Guid is ignored by this setter, so the id can only be cleared through the
        /// Dictionary setter with null.
        /// </summary>
        public Guid DictionaryId
        {
            get { return dictionaryId; }
            set { if (!value.Equals(default(Guid))) {  dictionaryId = value; } }
        }
        public CEActExtraction.Settings.ExtractionTypes.Dictionary Dictionary
        {
            // Lookup order: no id gives null, then a dataset stored by StoreItems wins, then the
            // GetDatabase handler if one is attached, and otherwise the global
            // DatabasesCollection. With several handlers attached, invoking the event returns the
            // last handler's result. A dataset that is not a Dictionary yields null through the as
            // cast.
            get
            {
                if (dictionaryId.Equals(default(Guid)))
                    return null;
                if (StoredDatabase != null)
                    return StoredDatabase;
                if (GetDatabase != null)
                    return GetDatabase(dictionaryId) as CEActExtraction.Settings.ExtractionTypes.Dictionary;
                else
                    return CEActExtraction.Settings.DatabasesCollection.GetItem(dictionaryId) as CEActExtraction.Settings.ExtractionTypes.Dictionary;
            }
            // Only the dataset's Id is kept; the getter looks the dataset up again on each read.
            set
            {
                if (value == null)
                    dictionaryId = default(Guid);
                else
                    dictionaryId = value.Id;
            }
        }

        public override List<ValidationListItem> GenerateValues(WorkflowDocument doc, IDocumentProcess docProcess, bool allowEmpty)
        {
            // The entries are built once and cached in ValuesList; while it holds entries, later
            // calls reuse it and do not read the dictionary data again.
            if (ValuesList == null || !ValuesList.Any())
            {
                ValuesList = new List<ValidationListItem>();

                //make sure we've loaded the data                
                Dictionary.LoadDataList();

                // With replace values, the dictionary key becomes the display text and its replace
                // value the stored value; otherwise the key is used for both.
                if (Dictionary.IsReplaceValues)
                {
                    // Keys are compared ignoring case and the first one wins, so for keys 'abc'
                    // then 'ABC' only 'abc' is kept.
                    foreach (var item in Dictionary.DictionaryDataList)
                    {
                        //make sure no duplicates
                        if (!ValuesList.Any(p => p.DisplayValue.Equals(item.Key, StringComparison.InvariantCultureIgnoreCase)))
                            ValuesList.Add(new ValidationListItem(item.Key, item.ReplaceValue));
                    }
                }
                else
                {
                    foreach (var item in Dictionary.DictionaryDataList)
                    {
                        //make sure no duplicates
                        if (!ValuesList.Any(p => p.DisplayValue.Equals(item.Key, StringComparison.InvariantCultureIgnoreCase)))
                            ValuesList.Add(new ValidationListItem(item.Key, item.Key));
                    }
                }
            }

            if (allowEmpty)
            {
                // The blank entry is added, at the front, to a copy, so the built list stays as it
                // was read.
                if (!ValuesList.Any(p => p.Value == ""))
                    return ValuesList.Prepend(new ValidationListItem("")).ToList();
            }

            return ValuesList;
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var xnMain = base.SaveToXml(xml);

            var xe = xml.CreateElement("DictionaryId");
            xe.InnerText = DictionaryId.ToString();
            xnMain.AppendChild(xe);

            return xnMain;
        }

        public override ValidationRuleListTypeBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            // If the loader returns an empty Guid, the setter keeps the id the source already had.
            DictionaryId = SettingsLoader.LoadGuid(xnMain, "DictionaryId", optional);

            return this;
        }

        public override List<ValidateResult> Validate()
        {
            var ret = new List<ValidateResult>();

            // Reading Dictionary performs the full lookup, so this also reports an id whose
            // dataset is gone or is not a dictionary.
            if (Dictionary == null)
                ret.Add(new ValidateResult("List validation rule has invalid dictionary"));

            return ret;
        }

        private Guid dictionaryId;

        //we store this so that if the config is being copied, we can copy the dictionary with it, and need to update the refs when stored
        public CEActExtraction.Settings.ExtractionTypes.Dictionary StoredDatabase { get; set; }

        /// <summary>
        /// Takes a snapshot of the resolved dataset so it can go along with a copied rule; while it
        /// is set, the Dictionary getter returns it instead of looking the id up.
        /// </summary>
        public override void StoreItems()
        {
            StoredDatabase = Dictionary;
        }

        public override void UnStoreItems()
        {
            StoredDatabase = null;
        }

        /// <summary>
        /// Needs a prior StoreItems so that StoredDatabase is set. For AddNewIfExists and
        /// CreateCopyIfExists the dataset is added to the global collection with a different flag,
        /// and the rule then takes the Id the stored dataset carries after the add.
        /// OverwriteIfExists replaces the global entry and keeps the current id; any other mode
        /// does nothing.
        /// </summary>
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            switch (logic)
            {
                case RulePasteLogic.AddNewIfExists:
                    CEActExtraction.Settings.DatabasesCollection.AddItemGlobal(StoredDatabase, false);
                    DictionaryId = StoredDatabase.Id;
                    break;
                case RulePasteLogic.CreateCopyIfExists:
                    CEActExtraction.Settings.DatabasesCollection.AddItemGlobal(StoredDatabase, true);
                    DictionaryId = StoredDatabase.Id;
                    break;
                case RulePasteLogic.OverwriteIfExists:
                    CEActExtraction.Settings.DatabasesCollection.ReplaceItemGlobal(StoredDatabase);
                    break;
                default:
                    break;
            }
        }
    }

    [Serializable()]
    public class ValidationRuleListTypeField : ValidationRuleListTypeBase
    {
        public ValidationRuleListTypeField()
        {
            ValuesList = new List<ValidationListItem>();
        }

        public string FieldName { get; set; }

        public override List<ValidationListItem> GenerateValues(WorkflowDocument doc, IDocumentProcess docProcess, bool allowEmpty)
        {
            // The current document's fields are searched first, then the process's, with the name
            // matched ignoring case. Batch fields are validated with no document.
            var f = doc?.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase));
            if (f == null && docProcess != null)
                f = docProcess.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase));
            // A field missing from both the document and the process stops validation with an
            // exception rather than giving an empty list.
            if (f == null)
                throw new Exception("List validation rule field '" + FieldName + "' does not exist in this document");

            // The list is rebuilt on every call from the field's current alternatives.
            // Alternatives with an empty or whitespace value are skipped, and a missing display
            // text falls back to the value. Example, as display and value: (A, a), (null, b) and
            // (blank, blank) give the entries (A, a) and (b, b).
            ValuesList.Clear();
            foreach (var item in f.Alternatives.Where(p=>!string.IsNullOrWhiteSpace(p.Value)))
            {
                ValuesList.Add(new ValidationListItem(item.DisplayValue ?? item.Value, item.Value));
            }

            // Unlike the other sources, this one inserts the blank entry into ValuesList itself;
            // the Clear at the start of each call keeps blank entries from piling up.
            if (allowEmpty)
            {
                if (!ValuesList.Any(p => p.Value == ""))
                    ValuesList.Insert(0, new ValidationListItem(""));
            }

            return ValuesList;
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var xnMain = base.SaveToXml(xml);

            var xe = xml.CreateElement("FieldName");
            xe.InnerText = FieldName;
            xnMain.AppendChild(xe);

            return xnMain;
        }

        public override ValidationRuleListTypeBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            FieldName = SettingsLoader.LoadString(xnMain, "FieldName", optional);

            return this;
        }
    }

    [Serializable()]
    public class ValidationRuleListTypeFixed : ValidationRuleListTypeBase
    {
        public ValidationRuleListTypeFixed()
        {
            ValuesList = new List<ValidationListItem>();
        }

        /// <summary>
        /// Controls both the saved format and how LoadFromXml splits each entry.
        /// </summary>
        public bool IsReplaceValues { get; set; }

        public override List<ValidationListItem> GenerateValues(WorkflowDocument doc, IDocumentProcess docProcess, bool allowEmpty)
        {
            // The blank entry goes into a copy, so it is never saved with the configured values.
            if (allowEmpty)
            {
                if (!ValuesList.Any(p => p.Value == ""))
                    return ValuesList.Prepend(new ValidationListItem("")).ToList();
            }
            return ValuesList;
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var xnMain = base.SaveToXml(xml);

            var xe = xml.CreateElement("IsReplaceValues");
            xe.InnerText = IsReplaceValues.ToString();
            xnMain.AppendChild(xe);

            var xeParent = xml.CreateElement("Values");
            foreach (var item in ValuesList)
            {
                var sub = xml.CreateElement("value");

                // With replace values each entry is saved as display text and value joined by '|',
                // for example 'Netherlands|NL'; otherwise only the value is written and the
                // display text is not kept.
                if (IsReplaceValues)
                    sub.InnerText = item.DisplayValue + "|" + item.Value;
                else
                    sub.InnerText = item.Value;

                xeParent.AppendChild(sub);
            }
            xnMain.AppendChild(xeParent);

            return xnMain;
        }

        public override ValidationRuleListTypeBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            IsReplaceValues = SettingsLoader.LoadBoolean(xnMain, "IsReplaceValues", optional);

            // Entries are appended to ValuesList, which is empty on a newly created source; in
            // replace mode the first two '|'-separated parts become display text and value.
            foreach (XmlNode node in xnMain.SelectNodes("Values/value"))
            {
                if (IsReplaceValues)
                    ValuesList.Add(new ValidationListItem(node.InnerText.Split('|')[0], node.InnerText.Split('|')[1]));
                else
                    ValuesList.Add(new ValidationListItem(node.InnerText));
            }

            return this;
        }
    }
}
