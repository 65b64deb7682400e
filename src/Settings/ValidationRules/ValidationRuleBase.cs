using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using System.Threading;

namespace CEActValidation.Settings.ValidationRules
{
    /// <summary>
    /// Base class for all validation rules
    /// </summary>
    [Serializable()]
    public abstract class ValidationRuleBase : IValidationRule
    {
        /// <summary>
        /// The rule type
        /// </summary>
        public abstract ValidationRuleTypes ValidationRuleType { get; }

        /// <summary>
        /// Each new rule gets a fresh Id, and suspicious values are not marked invalid by default.
        /// LoadFromXml overwrites both.
        /// </summary>
        public ValidationRuleBase()
        {
            this.Id = Guid.NewGuid();
            this.MakeSuspiciousValid = true;           
        }

        /// <summary>
        /// The rule's Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The rule's project, if any
        /// </summary>
        public Guid ProjectId { get; set; }

        /// <summary>
        /// The rule's name
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// The rule's description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The rule's error description
        /// </summary>
        public string ErrDescription { get; set; }

        /// <summary>
        /// Allow empty field to be valid
        /// </summary>
        public bool AllowEmptyField { get; set; }
        
        /// <summary>
        /// if the value is suspicious, don't set the status as invalid
        /// </summary>
        public bool MakeSuspiciousValid { get; set; }

        /// <summary>
        /// Saves the locator to xml
        /// </summary>
        /// <param name="xml">The xml document to be used</param>
        /// <returns>The resulting xml node</returns>
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            // The element name is the runtime type's full name, so the element identifies which
            // derived rule class it holds.
            XmlElement xnMain = xml.CreateElement(this.GetType().FullName);

            XmlElement xnIdElem = xml.CreateElement("Id");
            xnIdElem.InnerText = this.Id.ToString();
            xnMain.AppendChild(xnIdElem);

            XmlElement nameElem = xml.CreateElement("Name");
            nameElem.InnerText = this.Name;
            xnMain.AppendChild(nameElem);

            XmlElement xnDescElem = xml.CreateElement("Description");
            xnDescElem.InnerText = this.Description;
            xnMain.AppendChild(xnDescElem);

            XmlElement xnErrDescElem = xml.CreateElement("ErrDescription");
            xnErrDescElem.InnerText = this.ErrDescription;
            xnMain.AppendChild(xnErrDescElem);

            XmlElement xnAllowEmptyFieldElem = xml.CreateElement("AllowEmptyField");
            xnAllowEmptyFieldElem.InnerText = this.AllowEmptyField.ToString();
            xnMain.AppendChild(xnAllowEmptyFieldElem);

            XmlElement xnMakeSuspiciousValidElem = xml.CreateElement("MakeSuspiciousValid");
            xnMakeSuspiciousValidElem.InnerText = this.MakeSuspiciousValid.ToString();
            xnMain.AppendChild(xnMakeSuspiciousValidElem);

            return xnMain;
        }

        /// <summary>
        /// loads the element from xml
        /// </summary>
        /// <param name="xnMain">The xml settings to be loaded</param>
        /// <param name="optional">Is optional</param>
        public virtual ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            // Id comes from the XML and replaces the Guid created in the constructor.
            this.Id = SettingsLoader.LoadGuid(xnMain, "Id", optional);
            this.Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            this.Description = SettingsLoader.LoadString(xnMain, "Description", optional);
            this.ErrDescription = SettingsLoader.LoadString(xnMain, "ErrDescription", optional);
            this.AllowEmptyField = SettingsLoader.LoadBoolean(xnMain, "AllowEmptyField", optional);
            this.MakeSuspiciousValid = SettingsLoader.LoadBoolean(xnMain, "MakeSuspiciousValid", optional);
            return this;
        }

        /// <summary>
        /// Migrates the settings to the new version
        /// </summary>
        /// <param name="migration">The migration object</param>
        public virtual void Migrate(ConfigMigration migration)
        {
        }

        /// <summary>
        /// Executes the validation rule o a field, or on a sub field too
        /// </summary>
        /// <param name="doc">The document containing that results</param>
        /// <param name="field">The field to be elaborated</param>
        /// <param name="processId">The process Id</param>
        /// <param name="progress">The IProgress object</param>
        /// <param name="ct">The Cancellation token</param>
        /// <param name="source">The source application</param>
        /// <param name="docProcess">The document process</param>
        /// <param name="subField">THe sub field</param>
        /// <returns>The validation results</returns>
        public virtual IValidationRuleResult Execute(WorkflowDocument doc, IExtractionResult field, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, SrcApplications source, IDocumentProcess docProcess, IValidationRuleField subField = null)
        {
            // progress is dereferenced with no null check, so callers must supply one.
            progress.Report(new ProgressMessage("Executing Validation rule: " + this.Name, processId, ProgressTypes.TextInformation));

            // A field with no alternatives gets one empty Alternative, added to the field's own
            // collection. Every rule therefore validates at least one value, and AllowEmptyField
            // can take effect on it.
            if(field.Alternatives.Any() == false)
            {
                //no alternative created - Create an empty one
                field.Alternatives.Add(new Alternative());
            }

            // The result starts fully valid. Any failing alternative sets IsValidAll to false, and
            // any passing one sets IsValidAny. For example, with alternatives [fail, pass], the
            // result is IsValidAll=false and IsValidAny=true.
            ValidationRuleResult res = new ValidationRuleResult(true);
            // Each alternative gets its own validity flag and error text. They are reset on
            // success so that stale errors from an earlier run are cleared.
            foreach (IAlternative alt in field.Alternatives)
            {
                // Derived rules must override ValidateAlternatives. The base version returns null,
                // and reading IsValidAll on that result would throw here.
                IValidationRuleResult alternativeResult = this.ValidateAlternatives(doc, field, alt, subField, docProcess, progress, ct);
                if (alternativeResult.IsValidAll == false)
                {
                    alt.ErrDescription = alternativeResult.ErrDescription;
                    alt.IsValidationRuleValid = false;

                    // When several alternatives fail, the error description of the last failing
                    // one is the one kept.
                    res.ErrDescription = alternativeResult.ErrDescription;
                    res.IsValidAll = alternativeResult.IsValidAll;//store the actual state of the result for the alternate field
                }
                else
                {
                    alt.ErrDescription = "";
                    alt.IsValidationRuleValid = true;

                    res.IsValidAny = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Validates a single candidate value. The base implementation returns null, so this is not
        /// usable without an override.
        /// </summary>
        public virtual IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, IValidationRuleField subField, IDocumentProcess docProcess, IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null)
        {
            return null;
        }

        /// <summary>
        /// Validates the settings of itself.
        /// </summary>
        /// <returns>A list of found errors.</returns>
        public virtual List<ValidateResult> Validate()
        {
            // The base rule has no settings of its own to check, so it reports no errors.
            return new List<ValidateResult>();
        }

        /// <summary>
        /// Stores the Profiles and other items from the central database
        /// </summary>
        public virtual void StoreItems()
        {
        }

        /// <summary>
        /// replaces the Profiles and other items from the central database
        /// </summary>
        public virtual void UnStoreItems()
        {
        }

        /// <summary>
        /// Updates the rule from another with the same profileId or locatorId
        /// </summary>
        /// <param name="logic"></param>
        public virtual void UpdateFromStored(RulePasteLogic logic)
        {
        }
        /// <summary>
        /// Does the rule has this profile id defined?
        /// </summary>
        /// <param name="id">The id</param>
        /// <returns>True if contains</returns>
        public virtual bool HasProfileId(Guid id)
        {
            // The base rule holds no referenced ids, so all Has*Id checks return false and the
            // Replace*Id methods do nothing.
            return false;
        }

        /// <summary>
        /// Does the rule has this locator id defined?
        /// </summary>
        /// <param name="id">The id</param>
        /// <returns>True if contains</returns>
        public virtual bool HasLocatorId(Guid id)
        {
            return false;
        }

        /// <summary>
        /// Does the rule has this database id defined?
        /// </summary>
        /// <param name="id">The id</param>
        /// <returns>True if contains</returns>
        public virtual bool HasDatabaseId(Guid id)
        {
            return false;
        }

        /// <summary>
        /// Does the rule has this formatter id defined?
        /// </summary>
        /// <param name="id">The id</param>
        /// <returns>True if contains</returns>
        public virtual bool HasFormatterId(Guid id)
        {
            return false;
        }

        /// <summary>
        /// Does the rule has this validation rule id defined?
        /// </summary>
        /// <param name="id">The id</param>
        /// <returns>True if contains</returns>
        public virtual bool HasValidationRuleId(Guid id)
        {
            return false;
        }

        /// <summary>
        /// Replaces a profile id in the rule
        /// </summary>
        /// <param name="oldId">The old id</param>
        /// <param name="newId">The new id</param>
        public virtual void ReplaceProfileId(Guid oldId, Guid newId)
        {                 
        }

        /// <summary>
        /// Replaces a locator id in the rule
        /// </summary>
        /// <param name="oldId">The old id</param>
        /// <param name="newId">The new id</param>
        public virtual void ReplaceLocatorId(Guid oldId, Guid newId)
        {
        }

        /// <summary>
        /// Replaces a database id in the rule
        /// </summary>
        /// <param name="oldId">The old id</param>
        /// <param name="newId">The new id</param>
        public virtual void ReplaceDatabaseId(Guid oldId, Guid newId)
        {
        }

        /// <summary>
        /// Replaces a validation rule id in the rule
        /// </summary>
        /// <param name="oldId">The old id</param>
        /// <param name="newId">The new id</param>
        public virtual void ReplaceValidationRuleId(Guid oldId, Guid newId)
        {
        }

        /// <summary>
        /// Replaces a formatter id in the rule
        /// </summary>
        /// <param name="oldId">The old id</param>
        /// <param name="newId">The new id</param>
        public virtual void ReplaceFormatterId(Guid oldId, Guid newId)
        {
        }
    }
}
