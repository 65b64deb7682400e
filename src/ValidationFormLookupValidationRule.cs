/*
 * Ties a form lookup to one validation rule by Guid and resolves it to a ValidationRuleLookup on
 * demand. Resolution tries the held StoredValidationRule first, then the static GetValidationRule
 * handler, then ValidationRulesCollection. The id is saved as a ValidationRuleId XML element,
 * checked by Validate, and can be queried or swapped during id remapping. Copy and paste cascades:
 * each store, unstore and update step also runs on the referenced rule itself, so items that rule
 * holds follow the same cycle.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CECommon;
using CECommon.Structures;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CECommon.Interfaces;
using CEActExtraction.Settings;

namespace CEActValidation
{
    [Serializable]
    public class ValidationFormLookupValidationRule : ValidationFormLookupBase
    {
        #region regular id

        /// <summary>
        /// The ValidationRuleId setter never writes Guid.Empty; only setting ValidationRule to null
        /// clears it.
        /// </summary>
        private Guid validationRuleId;

        #region get rule

        /// <summary>
        /// Static, so one handler serves every instance; once attached it replaces the
        /// ValidationRulesCollection lookup.
        /// </summary>
        public static event Func<Guid, IValidationRule> GetValidationRule;


        #endregion

        public Guid ValidationRuleId
        {
            get { return validationRuleId; }
            set
            {
                // Guid.Empty is ignored, so remapping or loading to an empty id keeps the previous
                // one.
                if (value.Equals(Guid.Empty) == false)
                {
                    validationRuleId = value;
                }
            }
        }

        public ValidationRuleLookup ValidationRule
        {
            get {
                // The stored rule is checked before the empty-id test, so it is returned even when
                // no id is set. A stored rule that is not a ValidationRuleLookup comes back as
                // null.
                if(StoredValidationRule != null) { return StoredValidationRule as ValidationRuleLookup; }
                if (validationRuleId.Equals(Guid.Empty)) { return null; }
                
                if(GetValidationRule != null)
                {
                    return GetValidationRule(validationRuleId) as ValidationRuleLookup;
                }
                else
                {
                    return ValidationRulesCollection.GetItem(validationRuleId) as ValidationRuleLookup;
                }
               
            }
            set {
                if(value == null)
                {
                    validationRuleId = Guid.Empty;
                }
                else
                {
                    validationRuleId = value.Id;
                }
            }
        }



        #endregion

        #region io


        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xeMain = base.SaveToXml(xml);

            XmlElement xe = xml.CreateElement("ValidationRuleId");
            xe.InnerText = ValidationRuleId.ToString();
            xeMain.AppendChild(xe);
            
            return xeMain;
        }

        public override ValidationFormLookupBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
        
            // An empty Guid from the loader leaves the current id in place because of the setter's
            // guard.
            ValidationRuleId = SettingsLoader.LoadGuid(xnMain, "ValidationRuleId",optional);
            
            return this;
        }

        #endregion

        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> results = new List<ValidateResult>();

            // The checks exclude each other: no id gives one message, and an id whose rule cannot
            // be resolved gives the other.
            if (ValidationRuleId == Guid.Empty)
            {
                results.Add(new ValidateResult("ValidationRule lookup button has no validation rule selected"));
            }

            if (ValidationRuleId != Guid.Empty)
            {
                if (ValidationRule == null)
                {
                    results.Add(new ValidateResult("ValidationRule lookup button has a validation rule selected, but it doesn't exist"));
                }
            }
            return results;
        }

        #region validationruleid

        public override bool HasValidationRuleId(Guid id)
        {
            return ValidationRuleId.Equals(id);
        }

        public override void ReplaceValidationRuleId(Guid oldId, Guid newId)
        {
            // Only an exact match is replaced, and a Guid.Empty newId is dropped by the setter.
            if (ValidationRuleId.Equals(oldId))
            {
                ValidationRuleId = newId;
            }
        }

        #endregion

        #region copy paste

        /// <summary>
        /// Holds the resolved rule object itself, not a copy, so changes made to it during paste
        /// reach the same instance the lookup returned.
        /// </summary>
        internal ValidationRuleBase StoredValidationRule { get; set; }

        public override void StoreItems()
        {
            // Reads ValidationRule twice; with nothing stored yet, both reads go through the
            // handler or collection lookup.
            if (ValidationRule != null)
            {
                StoredValidationRule = ValidationRule;
                StoredValidationRule.StoreItems();
            }

        }

        public override void UnStoreItems()
        {
            // Unstores the rule's own items before dropping the reference, so its nested stored
            // state is released too.
            if (StoredValidationRule != null)
            {
                StoredValidationRule.UnStoreItems();
                StoredValidationRule = null;
            }
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            if (StoredValidationRule != null)
            {
                switch (logic)
                {
                    // CopyNew and PasteNew register the stored rule and point the id at it,
                    // differing only in the AddItemGlobal flag. Overwrite replaces the global
                    // entry and keeps the id.
                    case RulePasteLogic.CopyNew:
                        ValidationRulesCollection.AddItemGlobal(StoredValidationRule, false);
                        ValidationRuleId = StoredValidationRule.Id;
                        break;
                    case RulePasteLogic.PasteNew:
                        ValidationRulesCollection.AddItemGlobal(StoredValidationRule, true);
                        ValidationRuleId = StoredValidationRule.Id;
                        break;
                    case RulePasteLogic.Overwrite:
                        ValidationRulesCollection.ReplaceItemGlobal(StoredValidationRule);
                        break;
                }
                // Runs after the rule is registered, so the rule's own lookups update once it is
                // in the collection.
                StoredValidationRule.UpdateFromStored(logic);
            }
        }

        #endregion
    }
}
