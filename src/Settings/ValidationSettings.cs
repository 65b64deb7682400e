/*
 * Holds one validation profile's settings. These cover batch and document fields, subprofile
 * mappings, action buttons, two form templates, and the ids of a resource database and a
 * description dictionary. SaveToXml writes them into one element, and LoadFromXml reads them back
 * in an order that matters: templates after the field lists, and the invalid-validation action
 * last, because those setters change other state. Validate gathers ValidateResult messages from
 * fields, mappings and templates, then cross-checks template controls against field rules. The
 * Has/Replace methods find and rewrite ids of other settings items, and StoreItems,
 * UpdateFromStored and UnStoreItems carry the script and child data through a copy/paste.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CECommon;
using CECommon.Extensions;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEScripting;
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation.Settings.ValidationRules;
using Newtonsoft.Json;

namespace CEActValidation.Settings
{
    /// <summary>
    /// Besides the settings data, the profile owns a script document in the scripting store, filed
    /// under FolderName and the profile Name. StoredScript holds a copy of that script's text only
    /// while items are stored.
    /// </summary>
    [Serializable]
    public class ValidationSettings : SettingsProfile, IScriptObject
    {
        /// <summary>
        /// StoreItems fills this from the scripting store, UpdateFromStored replays it, and
        /// UnStoreItems sets it to null. Null, empty or whitespace text makes UpdateFromStored
        /// remove the script instead of writing one.
        /// </summary>
        public string StoredScript { get; set; }

        /// <summary>
        /// Script storage and settings items refer to
        /// </summary>
        public const string FolderName = "Validation";

        public const string DefaultName = "SampleValidation";

        /// <summary>
        /// This event is static, so one subscription serves every instance. When any handler is
        /// attached, it replaces the DatabasesCollection lookup in ResourceDatabase and
        /// DescriptionValueDictionary. With several handlers attached, the delegate call returns
        /// the last handler's result.
        /// </summary>
        public static event Func<Guid, BaseDataset> GetDatabase;

        /// <summary>
        /// The lists must exist before the templates are assigned, because the DocumentTemplate and
        /// BatchTemplate setters iterate DocumentValFields and BatchValFields. Here the lists are
        /// still empty, so those loops do nothing.
        /// </summary>
        public ValidationSettings()
        {
            DocumentValFields = new List<ValidationField>();
            BatchValFields = new List<ValidationField>();
            ProfileMappings = new List<ValidationProfileMapping>();
            ActionButtons = new List<ValidationActionButton>();
            DocumentTemplate = new ValidationFormTemplate();
            BatchTemplate = new ValidationFormTemplate();
        }

        /// <summary>
        /// Defines the looks of the validation form
        /// </summary>
        public ValidationProfileTypes ProfileType { get; set; }

        /// <summary>
        /// Defines the action performed when the document validation fails (e.g can't find matching profile)
        /// </summary>
        private InvalidValidationActions invalidValidationAction;
        /// <summary>
        /// Saved and loaded as its integer value. LoadFromXml assigns it after everything else, so
        /// the setter's reset below acts on the loaded state.
        /// </summary>
        public InvalidValidationActions InvalidValidationAction
        {
            get { return invalidValidationAction; }
            set
            {
                // The value is stored before the reset, so the getter reports SendToError even
                // while the dependent settings are being cleared.
                invalidValidationAction = value;

                // SendToError discards the release-related settings. Partial release goes off,
                // both templates become fresh empty ones (their setters recompute field
                // visibility), export quality returns to Normal, and the resource database id is
                // cleared through the ResourceDatabase setter. Any other value leaves these
                // settings untouched.
                if (value == InvalidValidationActions.SendToError)
                {
                    PartialRelease = false;
                    DocumentTemplate = new ValidationFormTemplate();
                    BatchTemplate = new ValidationFormTemplate();
                    ExportQuality = ValidationExportQuality.Normal;
                    ResourceDatabase = null;
                }
            }
        }

        /// <summary>
        /// The mappings
        /// </summary>
        public List<ValidationProfileMapping> ProfileMappings { get; set; }

        /// <summary>
        /// Used when a validation profile is copy/pasted and the subprofiles only are to included the new version
        /// </summary>
        [JsonIgnore]
        public List<ValidationProfileMapping> StoredProfileMappings { get; set; }

        /// <summary>
        /// Document fields
        /// </summary>
        public List<ValidationField> DocumentValFields { get; set; }

        /// <summary>
        /// Batch fields
        /// </summary>
        public List<ValidationField> BatchValFields { get; set; }

        /// <summary>
        /// Defines if it should be possible to manually classify a non-matching document
        /// </summary>
        public Boolean AllowUnmappedDocuments { get; set; }

        /// <summary>
        /// Defines if a batch should be partially released.
        /// This means that the batch fields will be the only one that is saved in the
        /// database and export, while the document is sent to the Error folder.
        /// </summary>
        public Boolean PartialRelease { get; set; }

        /// <summary>
        /// Defines if the extraction locators used to find batch values
        /// should be executed when validating documents
        /// </summary>
        public Boolean IsRetainExecutedLocators { get; set; }

        public string ProfileTag { get; set; }

        /// <summary>
        /// Optional second profile tag
        /// </summary>
        public string ProfileTagExtra { get; set; }

        /// <summary>
        /// Saved and loaded as its integer value. For Multi profiles, Validate requires every
        /// non-default subprofile to carry the same value.
        /// </summary>
        public CloseBatchDialogLogic CloseBatchDialogLogic { get; set; }

        /// <summary>
        /// Validation form header
        /// </summary>
        public string BatchHeader { get; set; }

        public string DocumentCaption1 { get; set; }

        public string DocumentCaption2 { get; set; }

        public string DocumentCaption3 { get; set; }

        /// <summary>
        /// What quality do we use
        /// </summary>
        public ValidationExportQuality ExportQuality { get; set; }

        /// <summary>
        /// Unlike the field lists and mappings, every button is written by SaveToXml, in list
        /// order, with no filter.
        /// </summary>
        public List<ValidationActionButton> ActionButtons { get; set; }

        private ValidationFormTemplate documentTemplate;
        /// <summary>
        /// Setting a template also rewrites IsVisible on the document fields of type SingleFile.
        /// Other field types keep whatever IsVisible they had.
        /// </summary>
        public ValidationFormTemplate DocumentTemplate
        {
            get { return documentTemplate; }
            set
            {
                documentTemplate = value;
                //make sure selected fields are visible and not default
                foreach (var field in DocumentValFields.Where(p => p.FieldType == FieldTypes.SingleFile))
                {
                    // A SingleFile field counts as visible if the template shows it directly, or
                    // if the template finds a table under the field's name. The lookup uses the
                    // newly assigned template, not the previous one.
                    field.IsVisible = documentTemplate.IsFieldVisible(field) || documentTemplate.GetFieldTable(field.Name) != null;
                }
            }
        }

        private ValidationFormTemplate batchTemplate;
        /// <summary>
        /// Mirrors DocumentTemplate but checks the batch fields of type MultipleFiles against the
        /// batch template.
        /// </summary>
        public ValidationFormTemplate BatchTemplate
        {
            get { return batchTemplate; }
            set
            {
                batchTemplate = value;
                //make sure selected fields are visible and not default
                foreach (var field in BatchValFields.Where(p => p.FieldType == FieldTypes.MultipleFiles))
                {
                    field.IsVisible = batchTemplate.IsFieldVisible(field) || batchTemplate.GetFieldTable(field.Name) != null;
                }
            }
        }

        /// <summary>
        /// This property is write-only. A name is accepted only if the scripting layer calls it a
        /// valid class name and no class of that name exists yet. Any other value is dropped
        /// silently and Name keeps its old value.
        /// </summary>
        public string NameNoScriptUpdate
        {
            set
            {
                if (Scripting.IsValidClassName(value) && !Scripting.ClassNameExists(value))
                {
                    Name = value;
                }
            }
        }

        /// <summary>
        /// Id of batch matching databse used either when exporting resources 
        /// for this profile or validating in the validation GUI
        /// </summary>
        private Guid resourceDatabaseId;
        /// <summary>
        /// Assigning the empty Guid is ignored, so this setter cannot clear the id. Clearing goes
        /// through ResourceDatabase = null.
        /// </summary>
        public Guid ResourceDatabaseId
        {
            get { return resourceDatabaseId; }
            set
            {
                if (!value.Equals(default(Guid)))
                {
                    resourceDatabaseId = value;
                }
            }
        }

        /// <summary>
        /// Wrapper around Id above...
        /// </summary>
        public LocalDatabase ResourceDatabase
        {
            // Resolves the id at every read instead of caching the object. A changed GetDatabase
            // handler or collection therefore shows up on the next access.
            get
            {
                // An unset id short-circuits to null, and no lookup is attempted.
                if (resourceDatabaseId.Equals(default(Guid)))
                {
                    return null;
                }

                if (GetDatabase != null)
                {
                    // The result goes through "as", so an item with this id that is not a
                    // LocalDatabase also yields null.
                    return GetDatabase(resourceDatabaseId) as LocalDatabase;
                }

                return DatabasesCollection.GetItem(resourceDatabaseId) as LocalDatabase;
            }
            // Only the id is kept. Later reads look the object up again.
            set
            {
                if (value == null)
                {
                    // new Guid() is the empty Guid, so the getter returns null afterwards. This is
                    // the only path that clears the id, since the id setter refuses empty values.
                    resourceDatabaseId = new Guid();
                    return;
                }

                resourceDatabaseId = value.Id;
            }
        }

        /// <summary>
        /// Id of value dictionary used...
        /// </summary>
        private Guid descriptionValueDictionaryId;
        /// <summary>
        /// Same rule as ResourceDatabaseId: an empty Guid is ignored, and clearing goes through
        /// DescriptionValueDictionary = null.
        /// </summary>
        public Guid DescriptionValueDictionaryId
        {
            get { return descriptionValueDictionaryId; }
            set
            {
                if (!value.Equals(default(Guid)))
                {
                    descriptionValueDictionaryId = value;
                }
            }
        }

        /// <summary>
        /// Wrapper around Id above...
        /// </summary>
        public Dictionary DescriptionValueDictionary
        {
            // Same resolution order as ResourceDatabase: an unset id gives null, then the
            // GetDatabase handler is used if one is attached, else DatabasesCollection. The result
            // is cast with "as" to Dictionary.
            get
            {
                if (descriptionValueDictionaryId.Equals(default(Guid)))
                {
                    return null;
                }

                if (GetDatabase != null)
                {
                    return GetDatabase(descriptionValueDictionaryId) as Dictionary;
                }

                return DatabasesCollection.GetItem(descriptionValueDictionaryId) as Dictionary;
            }
            set
            {
                if (value == null)
                {
                    descriptionValueDictionaryId = new Guid();
                    return;
                }

                descriptionValueDictionaryId = value.Id;
            }
        }

        /// <summary>
        /// Builds one element named after the runtime type's full name. The base settings go in
        /// first, then one child per property, then container elements for the nested lists. The
        /// child names must match the names LoadFromXml selects.
        /// </summary>
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var xnMain = xml.CreateElement(GetType().FullName);

            // SaveBaseToXml returns the element to keep using, so the variable is reassigned
            // rather than assumed unchanged.
            xnMain = SaveBaseToXml(xml, xnMain);

            //ProfileType
            var xnNode = xml.CreateElement("ProfileType");
            // Enums are written as their integer values, and LoadFromXml casts the integers back.
            // Renumbering these enums therefore changes the meaning of saved profiles.
            xnNode.InnerText = ((int) ProfileType).ToString();
            xnMain.AppendChild(xnNode);

            //InvalidValidationAction
            xnNode = xml.CreateElement("InvalidValidationAction");
            xnNode.InnerText = ((int) InvalidValidationAction).ToString();
            xnMain.AppendChild(xnNode);

            //ProfileTag
            xnNode = xml.CreateElement("ProfileTag");
            xnNode.InnerText = ProfileTag;
            xnMain.AppendChild(xnNode);

            //ProfileTagExtra
            xnNode = xml.CreateElement("ProfileTagExtra");
            xnNode.InnerText = ProfileTagExtra;
            xnMain.AppendChild(xnNode);

            //AllowUnmappedDocuments
            xnNode = xml.CreateElement("AllowUnmappedDocuments");
            // bool.ToString writes "True" or "False".
            xnNode.InnerText = AllowUnmappedDocuments.ToString();
            xnMain.AppendChild(xnNode);

            //PartialRelease
            xnNode = xml.CreateElement("PartialRelease");
            xnNode.InnerText = PartialRelease.ToString();
            xnMain.AppendChild(xnNode);

            //IsRetainExecutedLocators
            xnNode = xml.CreateElement("IsRetainExecutedLocators");
            xnNode.InnerText = IsRetainExecutedLocators.ToString();
            xnMain.AppendChild(xnNode);

            //CloseBatchDialogLogic
            xnNode = xml.CreateElement("CloseBatchDialogLogic");
            xnNode.InnerText = ((int) CloseBatchDialogLogic).ToString();
            xnMain.AppendChild(xnNode);

            //BatchHeader
            xnNode = xml.CreateElement("BatchHeader");
            xnNode.InnerText = BatchHeader;
            xnMain.AppendChild(xnNode);

            //DocumentCaption1
            xnNode = xml.CreateElement("DocumentCaption1");
            xnNode.InnerText = DocumentCaption1;
            xnMain.AppendChild(xnNode);

            //DocumentCaption2
            xnNode = xml.CreateElement("DocumentCaption2");
            xnNode.InnerText = DocumentCaption2;
            xnMain.AppendChild(xnNode);

            //DocumentCaption3
            xnNode = xml.CreateElement("DocumentCaption3");
            xnNode.InnerText = DocumentCaption3;
            xnMain.AppendChild(xnNode);

            //ExportQuality
            xnNode = xml.CreateElement("ExportQuality");
            xnNode.InnerText = ((int) ExportQuality).ToString();
            xnMain.AppendChild(xnNode);

            //ResourceDatabaseId
            xnNode = xml.CreateElement("ResourceDatabaseId");
            // An unset id is written as well. When it is loaded, the id setter ignores it and
            // keeps the current value.
            xnNode.InnerText = ResourceDatabaseId.ToString();
            xnMain.AppendChild(xnNode);

            //DescriptionValueDictionaryId
            xnNode = xml.CreateElement("DescriptionValueDictionaryId");
            xnNode.InnerText = DescriptionValueDictionaryId.ToString();
            xnMain.AppendChild(xnNode);

            //DocumentTemplate
            xnNode = xml.CreateElement("DocumentTemplate");
            // Each template writes its own element, which is nested inside a wrapper element.
            // LoadFromXml selects the wrapper and hands it to the template loader.
            xnNode.AppendChild(DocumentTemplate.SaveToXml(xml));
            xnMain.AppendChild(xnNode);

            //BatchTemplate
            xnNode = xml.CreateElement("BatchTemplate");
            xnNode.AppendChild(BatchTemplate.SaveToXml(xml));
            xnMain.AppendChild(xnNode);

            //DocumentFields
            var xn = xml.CreateElement("DocumentFields");
            xnMain.AppendChild(xn);
            // Only fields with IsDefaultSettings false are written. Default fields are missing
            // from the saved XML, so a reload leaves them out of the list.
            foreach (var tid in DocumentValFields.Where(p => p.IsDefaultSettings == false))
            {
                xn.AppendChild(tid.SaveToXml(xml));
            }

            //BatchFields
            xn = xml.CreateElement("BatchFields");
            xnMain.AppendChild(xn);
            foreach (var tid in BatchValFields.Where(p => p.IsDefaultSettings == false))
            {
                xn.AppendChild(tid.SaveToXml(xml));
            }

            //ActionButtons
            xn = xml.CreateElement("ActionButtons");
            xnMain.AppendChild(xn);
            foreach (var tid in ActionButtons)
            {
                xn.AppendChild(tid.SaveToXml(xml));
            }

            //ProfileMapping
            xn = xml.CreateElement("ProfileMapping");
            xnMain.AppendChild(xn);
            // Mappings whose ProfileId is still the empty Guid are skipped. A mapping that points
            // at no profile is therefore lost on save.
            foreach (ValidationProfileMapping mapping in ProfileMappings.Where(p=> p.ProfileId != default(Guid)))
            {
                xn.AppendChild(mapping.SaveToXml(xml));
            }

            return xnMain;
        }

        /// <summary>
        /// Reads the same element SaveToXml writes and returns this same instance, refilled. The
        /// optional flag is passed unchanged to every loader call.
        /// </summary>
        public override ISettingsObject LoadFromXml(XmlNode xnMain, Boolean optional)
        {
            // Base settings load first, matching the order in which SaveToXml wrote them.
            LoadBaseToXml(xnMain);

            ProfileType = (ValidationProfileTypes) xnMain.LoadInteger("ProfileType", optional);
            ProfileTag = xnMain.LoadString("ProfileTag", optional);
            ProfileTagExtra = xnMain.LoadString("ProfileTagExtra", optional);
            AllowUnmappedDocuments = xnMain.LoadBoolean("AllowUnmappedDocuments", optional);
            PartialRelease = xnMain.LoadBoolean("PartialRelease", optional);
            IsRetainExecutedLocators = xnMain.LoadBoolean("IsRetainExecutedLocators", optional);
            ExportQuality = (ValidationExportQuality) xnMain.LoadInteger("ExportQuality", optional);
            CloseBatchDialogLogic = (CloseBatchDialogLogic) xnMain.LoadInteger("CloseBatchDialogLogic", optional);
            BatchHeader = xnMain.LoadString("BatchHeader", optional);
            DocumentCaption1 = xnMain.LoadString("DocumentCaption1", optional);
            DocumentCaption2 = xnMain.LoadString("DocumentCaption2", optional);
            DocumentCaption3 = xnMain.LoadString("DocumentCaption3", optional);
            // Both ids go through their setters. A missing or empty stored id keeps whatever id
            // the object already held, rather than clearing it.
            ResourceDatabaseId = xnMain.LoadGuid("ResourceDatabaseId", optional);
            DescriptionValueDictionaryId = xnMain.LoadGuid("DescriptionValueDictionaryId", optional);
            
            //load DocumentFields
            var xnList = xnMain.SelectNodes("DocumentFields/Field");
            // Each list is cleared before refilling, so loading into a used instance replaces its
            // entries instead of appending to them.
            DocumentValFields.Clear();
            foreach (XmlNode xn in xnList)
            {
                var temp = new ValidationField();
                // The field's own LoadFromXml returns the instance that is added, so a field is
                // only read from XML under the element name Field in this container.
                DocumentValFields.Add(temp.LoadFromXml(xn, optional));
            }

            //BatchFields
            xnList = xnMain.SelectNodes("BatchFields/Field");
            BatchValFields.Clear();
            foreach (XmlNode xn in xnList)
            {
                var temp = new ValidationField();
                BatchValFields.Add(temp.LoadFromXml(xn, optional));
            }

            //ProfileMapping
            xnList = xnMain.SelectNodes("ProfileMapping/Mapping");
            ProfileMappings.Clear();
            foreach (XmlNode xn in xnList)
            {
                var temp = new ValidationProfileMapping();
                ProfileMappings.Add(temp.LoadFromXml(xn, optional));
            }

            //Action Buttons
            xnList = xnMain.SelectNodes("ActionButtons/ValidationActionButton");
            // Buttons are read from ValidationActionButton children of the ActionButtons
            // container.
            ActionButtons.Clear();
            foreach (XmlNode xn in xnList)
            {
                var temp = new ValidationActionButton();
                ActionButtons.Add(temp.LoadFromXml(xn, optional));
            }

            //DocumentTemplate
            DocumentTemplate = new ValidationFormTemplate().LoadFromXml(xnMain.SelectSingleNode("DocumentTemplate"), optional);

            //BatchTemplate
            BatchTemplate = new ValidationFormTemplate().LoadFromXml(xnMain.SelectSingleNode("BatchTemplate"), optional);

            //InvalidValidationAction
            InvalidValidationAction = (InvalidValidationActions) xnMain.LoadInteger("InvalidValidationAction", optional);

            // By this point the field lists were filled before the templates were assigned, so the
            // template setters computed visibility against the loaded fields.
            // InvalidValidationAction was read last, so a stored SendToError value resets partial
            // release, export quality, the resource database and both just-loaded templates.
            return this;
        }

        /// <summary>
        /// Collects all problems into one list instead of stopping at the first. A default profile
        /// always yields an empty list.
        /// </summary>
        public override List<ValidateResult> Validate()
        {
            var retur = new List<ValidateResult>();

            if (!IsDefault)
            {
                //we ignore the validation of default validation profiles since these shouldn't
                //bother the user...

                //Batchfields
                foreach (var field in BatchValFields)
                {
                    // Batch fields are checked for every profile type. Document fields are checked
                    // only for Single profiles.
                    retur.AddRange(field.Validate());
                }

                //profile-type specific validation...
                switch (ProfileType)
                {
                    // A Single profile validates its own document fields. Its subprofile mappings
                    // are not checked here.
                    case ValidationProfileTypes.Single:
                        {
                            foreach (ValidationField field in DocumentValFields)
                            {
                                retur.AddRange(field.Validate());
                            }
                        }
                        break;

                    // A Multi profile delegates to its subprofile mappings, and its own document
                    // fields are not validated in this branch.
                    case ValidationProfileTypes.Multi:
                        foreach (var subprofile in ProfileMappings)
                        {
                            retur.AddRange(subprofile.Validate());
                        }

                        // Every non-default subprofile must use the same CloseBatchDialogLogic as
                        // this profile. A mapping without a profile is passed over here; its own
                        // check above reports it.
                        if (ProfileMappings.Any(p => p.Profile != null && !p.Profile.IsDefault && 
                            p.Profile.CloseBatchDialogLogic != CloseBatchDialogLogic))
                        {
                            retur.Add(new ValidateResult("A multi validation profile and its subprofiles must have the same Validation structure display format"));
                        }

                        break;

                    default:
                        // Any other ProfileType value throws, so the template checks below never
                        // run for it.
                        throw new Exception("Unhandled Validation profile type: " + ProfileType);
                }

                //validate templates...
                retur.AddRange(DocumentTemplate.Validate());
                retur.AddRange(BatchTemplate.Validate());

                //combobox content type 'validation rule' are required to have list validation rule...
                var tableFields = new List<ValidationFormTableTextbox>();
                // Walks the document template one level deep. A top-level item is either an
                // expander, whose direct children are checked, or a control that is checked
                // itself. Tables found on the way are gathered into tableFields for the multi-rule
                // check below.
                foreach (var tab in DocumentTemplate.Tabs)
                {
                    foreach (var item in tab.Items)
                    {
                        var expander = item as ValidationFormExpander;
                        if (expander != null)
                        {
                            foreach (var subitem in expander.Items)
                            {
                                var combobox = subitem as ValidationFormCombobox;
                                if (combobox != null && combobox.ContentType == ComboboxContentTypes.ValdationRule)
                                {
                                    // The field is matched by name, ignoring case. First throws if
                                    // no document field has that name, which ends Validate with an
                                    // exception instead of a result.
                                    var settingsField = DocumentValFields.First(p => p.Name.Equals(subitem.Name, StringComparison.InvariantCultureIgnoreCase));
                                    // A list rule in either slot is enough. The message is added
                                    // only when neither ValidationRule nor ValidationRule2 is a
                                    // ValidationRuleList.
                                    if (!(settingsField.ValidationRule is ValidationRuleList) &&
                                        !(settingsField.ValidationRule2 is ValidationRuleList))
                                    {
                                        retur.Add(new ValidateResult("Combobox field '" + subitem.Name +
                                                              "' has content type validation rule and must have list validation rule set"));
                                    }
                                }

                                var table = subitem as ValidationFormTable;
                                if (table != null)
                                {
                                    tableFields.AddRange(table.Fields);
                                }
                            }

                            // Skips the checks below, which test the expander itself as a combobox
                            // or table.
                            continue;
                        }

                        var combobox2 = item as ValidationFormCombobox;
                        if (combobox2 != null && combobox2.ContentType == ComboboxContentTypes.ValdationRule)
                        {
                            var settingsField = DocumentValFields.First(p => p.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));
                            if (!(settingsField.ValidationRule is ValidationRuleList) &&
                                !(settingsField.ValidationRule2 is ValidationRuleList))
                            {
                                retur.Add(new ValidateResult("Combobox field '" + item.Name +
                                                      "' has content type validation rule and must have list validation rule set"));
                            }
                        }

                        var table2 = item as ValidationFormTable;
                        if (table2 != null)
                        {
                            tableFields.AddRange(table2.Fields);
                        }
                    }
                }
                // Same walk over the batch template, except that combobox fields are looked up in
                // BatchValFields. Its tables go into the same tableFields list, so document and
                // batch tables are pooled.
                foreach (var tab in BatchTemplate.Tabs)
                {
                    foreach (var item in tab.Items)
                    {
                        var expander = item as ValidationFormExpander;
                        if (expander != null)
                        {
                            foreach (var subitem in expander.Items)
                            {
                                var combobox = subitem as ValidationFormCombobox;
                                if (combobox != null && combobox.ContentType == ComboboxContentTypes.ValdationRule)
                                {
                                    var settingsField = BatchValFields.First(p => p.Name.Equals(subitem.Name, StringComparison.InvariantCultureIgnoreCase));
                                    if (!(settingsField.ValidationRule is ValidationRuleList) &&
                                         !(settingsField.ValidationRule2 is ValidationRuleList ))
                                    {
                                        retur.Add(new ValidateResult("Combobox field '" + subitem.Name +
                                                              "' has content type validation rule and must have list validation rule set"));
                                    }
                                }

                                var table = subitem as ValidationFormTable;
                                if (table != null)
                                {
                                    tableFields.AddRange(table.Fields);
                                }
                            }
                            continue;
                        }

                        var combobox2 = item as ValidationFormCombobox;
                        if (combobox2 != null && combobox2.ContentType == ComboboxContentTypes.ValdationRule)
                        {
                            var settingsField = BatchValFields.First(p => p.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase));
                            if (!(settingsField.ValidationRule is ValidationRuleList) &&
                                 !(settingsField.ValidationRule2 is ValidationRuleList ))
                            {
                                retur.Add(new ValidateResult("Combobox field '" + item.Name +
                                                      "' has content type validation rule must and have list validation rule set"));
                            }
                        }

                        var table2 = item as ValidationFormTable;
                        if (table2 != null)
                        {
                            tableFields.AddRange(table2.Fields);
                        }
                    }
                }

                //get all multi validation rules...
                var validationRules = new List<IValidationRule>();
                // For each table column, the settings field is found by name, ignoring case.
                // Document fields are searched first, then batch fields, and columns with no
                // matching field are skipped.
                foreach (var field in tableFields)
                {
                    var settingsField = DocumentValFields.FirstOrDefault(x => x.Name.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase)) ??
                                        BatchValFields.FirstOrDefault(x => x.Name.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (settingsField != null)
                    {
                        // Only rules implementing IValidationRuleMulti are gathered, from either
                        // rule slot of the field.
                        if (settingsField.ValidationRule != null && settingsField.ValidationRule is IValidationRuleMulti)
                        {
                            // The duplicate test is reference equality on the rule instance. For
                            // example, if two columns use the same multi rule object, it is added
                            // once and checked once below.
                            if (!validationRules.Any(p => p == settingsField.ValidationRule))
                            {
                                validationRules.Add(settingsField.ValidationRule);
                            }
                        }
                        if (settingsField.ValidationRule2 != null && settingsField.ValidationRule2 is IValidationRuleMulti)
                        {
                            if (!validationRules.Any(p => p == settingsField.ValidationRule2))
                            {
                                validationRules.Add(settingsField.ValidationRule2);
                            }
                        }
                    }
                }

                //validate them...
                foreach (var validationRule in validationRules)
                {
                    // Each field, document or batch, that uses the rule in either slot is looked
                    // up. Union drops repeated entries, so a field present in both lists is
                    // reported at most once per rule.
                    foreach (var settingsField in DocumentValFields.Union(BatchValFields).Where(p => p.ValidationRule == validationRule || p.ValidationRule2 == validationRule))
                    {
                        // Matched ignoring case, like the lookups above.
                        if (!tableFields.Any(p=> p.Name.Equals(settingsField.Name, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // One result is added per field that uses the rule but appears in none
                            // of the gathered table columns. The columns of all tables in both
                            // templates count.
                            retur.Add(new ValidateResult("Multi field validation rule'" + validationRule.Name + "' requires all mapped fields to be part of the same table (" + settingsField.Name + ") "));
                        }
                    }
                }
            }

            return retur;
        }

        public override void Migrate(ConfigMigration migration)
        {
        }

        /// <summary>
        /// Removes the field from the list and from the document template. First matches the name
        /// with case-sensitive Equals, unlike the case-insensitive lookups in Validate, and throws
        /// if no field matches.
        /// </summary>
        public void RemoveDocumentField(string name)
        {
            ValidationField field = DocumentValFields.First(p => p.Name.Equals(name));
            DocumentValFields.Remove(field);
            DocumentTemplate.RemoveField(field);
        }

        /// <summary>
        /// Batch counterpart of RemoveDocumentField, with the same case-sensitive match and the
        /// same exception when the name is absent.
        /// </summary>
        public void RemoveBatchField(string name)
        {
            ValidationField field = BatchValFields.First(p => p.Name.Equals(name));
            BatchValFields.Remove(field);
            BatchTemplate.RemoveField(field);
        }

        public override bool HasFormatterId(Guid id)
        {
            // True when any document or batch field uses the formatter id.
            return DocumentValFields.Any(p => p.FormatterId.Equals(id)) ||
                   BatchValFields.Any(p => p.FormatterId.Equals(id));
        }

        public override bool HasProfileId(Guid id)
        {
            // Checks the mapping ids only. The mapped profiles themselves are not searched.
            return ProfileMappings.Any(p => p.ProfileId.Equals(id));
        }

        public override bool HasValidationRuleId(Guid id)
        {
            // Both rule slots of every field are checked, then both templates.
            return DocumentValFields.Any(p => p.ValidationRuleId.Equals(id) || p.ValidationRuleId2.Equals(id)) ||
                   BatchValFields.Any(p => p.ValidationRuleId.Equals(id) || p.ValidationRuleId2.Equals(id)) ||
                   DocumentTemplate.HasValidationRuleId(id) || BatchTemplate.HasValidationRuleId(id);
        }

        public override bool HasLocatorId(Guid id)
        {
            return DocumentTemplate.HasLocatorId(id) || BatchTemplate.HasLocatorId(id);
        }

        public override bool HasDatabaseId(Guid id)
        {
            // Checks the templates and the resource database id.
            return DocumentTemplate.HasDatabaseId(id) || BatchTemplate.HasDatabaseId(id) ||
                ResourceDatabaseId == id;
        }

        public override void ReplaceFormatterId(Guid oldId, Guid newId)
        {
            // ToList materializes the matches so List.ForEach can assign through them. Every field
            // holding oldId gets newId.
            DocumentValFields.Where(p => p.FormatterId.Equals(oldId)).ToList().ForEach(p => p.FormatterId = newId);
            BatchValFields.Where(p => p.FormatterId.Equals(oldId)).ToList().ForEach(p => p.FormatterId = newId);
        }

        public override void ReplaceProfileId(Guid oldId, Guid newId)
        {
            ProfileMappings.Where(p => p.ProfileId.Equals(oldId)).ToList().ForEach(p => p.ProfileId = newId);
        }

        public override void ReplaceValidationRuleId(Guid oldId, Guid newId)
        {
            // Each rule slot is rewritten on its own, so a field holding oldId in both slots gets
            // newId in both.
            DocumentValFields.Where(p => p.ValidationRuleId.Equals(oldId)).ToList().ForEach(p => p.ValidationRuleId = newId);
            DocumentValFields.Where(p => p.ValidationRuleId2.Equals(oldId)).ToList().ForEach(p => p.ValidationRuleId2 = newId);
            BatchValFields.Where(p => p.ValidationRuleId.Equals(oldId)).ToList().ForEach(p => p.ValidationRuleId = newId);
            BatchValFields.Where(p => p.ValidationRuleId2.Equals(oldId)).ToList().ForEach(p => p.ValidationRuleId2 = newId);

            DocumentTemplate.ReplaceValidationRuleId(oldId, newId);
            BatchTemplate.ReplaceValidationRuleId(oldId, newId);
        }

        public override void ReplaceLocatorId(Guid oldId, Guid newId)
        {
            DocumentTemplate.ReplaceLocatorId(oldId, newId);
            BatchTemplate.ReplaceLocatorId(oldId, newId);
        }

        /// <summary>
        /// Rewrites the templates first, then the resource database id if it matches.
        /// </summary>
        public override void ReplaceDatabaseId(Guid oldId, Guid newId)
        {
            DocumentTemplate.ReplaceDatabaseId(oldId, newId);
            BatchTemplate.ReplaceDatabaseId(oldId, newId);

            if (ResourceDatabaseId == oldId)
            {
                // This goes through the id setter, so an empty newId leaves oldId in place.
                ResourceDatabaseId = newId;
            }
        }

        /// <summary>
        /// Replays stored data into each child and template, then writes or removes the script
        /// according to the paste logic.
        /// </summary>
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            foreach (var field in DocumentValFields)
            {
                field.UpdateFromStored(logic);
            }

            foreach (var field in BatchValFields)
            {
                field.UpdateFromStored(logic);
            }

            foreach (var mapping in ProfileMappings)
            {
                mapping.UpdateFromStored(logic);
            }

            DocumentTemplate.UpdateFromStored(logic);
            BatchTemplate.UpdateFromStored(logic);

            // With script text present, the three known logic values write the script under
            // FolderName and Name. CreateNewAlways and CreateNewIfNoMatch call AddDocument with
            // different first flags, and ReplaceAlways overwrites the document.
            if (!string.IsNullOrWhiteSpace(StoredScript))
            {
                switch (logic)
                {
                    case RulePasteLogic.CreateNewAlways:
                        Scripting.AddDocument(FolderName, Name, StoredScript, false, true);
                        break;
                    case RulePasteLogic.CreateNewIfNoMatch:
                        Scripting.AddDocument(FolderName, Name, StoredScript, true, true);
                        break;
                    case RulePasteLogic.ReplaceAlways:
                        Scripting.OverwriteDocument(FolderName, Name, StoredScript);
                        break;
                    default:
                        // Any other logic value returns without touching the script.
                        return;
                }
            }
            else
            {
                // With no stored text, the script document under the current Name is removed.
                Scripting.DocumentRemove(Name);
            }
        }

        /// <summary>
        /// Captures the current script text into StoredScript, then lets each field, mapping and
        /// template store its own items. UpdateFromStored later replays this stored data.
        /// </summary>
        public override void StoreItems()
        {
            //store validation script in property...
            StoredScript = Scripting.DocumentLoadAndGetText(Name, FolderName, string.Empty, false, true);

            foreach (var field in DocumentValFields)
            {
                field.StoreItems();
            }

            foreach (var field in BatchValFields)
            {
                field.StoreItems();
            }

            foreach (var mapping in ProfileMappings)
            {
                mapping.StoreItems();
            }

            DocumentTemplate.StoreItems();
            BatchTemplate.StoreItems();
        }

        /// <summary>
        /// Undoes StoreItems in the same order: it drops the script copy, then clears each child's
        /// and each template's stored data.
        /// </summary>
        public override void UnStoreItems()
        {
            StoredScript = null;

            foreach (var field in DocumentValFields)
            {
                field.UnStoreItems();
            }

            foreach (var field in BatchValFields)
            {
                field.UnStoreItems();
            }

            foreach (var mapping in ProfileMappings)
            {
                mapping.UnStoreItems();
            }

            DocumentTemplate.UnStoreItems();
            BatchTemplate.UnStoreItems();
        }
    }
}
