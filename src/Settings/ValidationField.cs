/*
 * Keeps one field's validation settings: behaviour flags plus Guid references to up to two
 * validation rules, a formatter and one sub-field of each rule. Each read resolves the referenced
 * object again. A stored copy wins, then a subscribed static lookup event, else the global
 * collections. SaveToXml and LoadFromXml persist the settings as child elements, and Validate
 * reports settings that contradict each other. Copy-paste runs StoreItems, then UpdateFromStored
 * to register the copies and repoint the ids, then UnStoreItems to drop them.
 * ValidationImportField is a separate name, label and value record with its own XML form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CECommon;
using CECommon.Interfaces;
using CEActValidation.Settings.ValidationRules;
using CEActValidation.Settings.FieldFormatters;
using CECommon.Settings;

namespace CEActValidation.Settings
{
    /// <summary>
    /// Settings for a single field. The Guid-backed properties hold only ids, and every rule,
    /// formatter or sub-field getter looks its object up again on each read.
    /// </summary>
    [Serializable]
    public class ValidationField : IItemsCopyPaste, IValidationField
    {
        public ValidationField()
        {

        }

        public Guid Id { get; set; }
        public String Name { get; set; }

        public DesignFieldTypes DesignFieldType { get; set; }

        public Boolean IsRequired { get; set; }
        public Boolean IsVisible { get; set; }
        public Boolean IsConfirm { get; set; }

        private Boolean isAlwaysValid = false;
        /// <summary>
        /// Reads as true whenever IsReadOnly is set, whatever was assigned, while the setter still
        /// stores the assigned value. For example, IsReadOnly true with an assigned false gives
        /// true, and SaveToXml writes True. The reloaded field then stays always valid even after
        /// IsReadOnly is cleared.
        /// </summary>
        public Boolean IsAlwaysValid
        {
            get
            {
                if (this.IsReadOnly)
                    return true;
                else
                    return this.isAlwaysValid;
            }
            set => this.isAlwaysValid = value;
        }

        public Boolean IsReadOnly { get; set; }

        public Boolean IsRemoveZone { get; set; }

        public Boolean IsConfirmUntrained { get; set; }

        /// <summary>
        /// True only when every flag is off and no rule, second rule or formatter resolves. The
        /// checks use the resolved objects, so an id that no longer resolves to an object counts as
        /// default. IsReadOnly is counted both directly and through IsAlwaysValid.
        /// </summary>
        public Boolean IsDefaultSettings
        {
            get
            {
                return !this.IsVisible
                    && !this.IsConfirm
                    && !this.IsRequired
                    && this.Formatter == null
                    && this.ValidationRule == null
                    && !this.IsAlwaysValid
                    && !this.IsReadOnly
                    && !this.IsRemoveZone
                    && !this.IsConfirmUntrained
                    && this.ValidationRule2 == null;
            }
        }

        public IExtractionResult ExtractionResult { get; set; }

        /// <summary>
        /// The empty Guid marks no rule; the rule getter returns null for it.
        /// </summary>
        private Guid validationRuleId = new Guid();
        /// <summary>
        /// The setter ignores an empty Guid, so the rule can only be cleared through ValidationRule
        /// = null. After any assignment it checks whether the mapped sub-field still resolves under
        /// the current rule.
        /// </summary>
        public Guid ValidationRuleId
        {
            get
            {
                return this.validationRuleId;
            }
            set
            {
                if (!value.Equals(new Guid()))
                    this.validationRuleId = value;

                // The mapped sub-field id is cleared when the rule now set has no such sub-field,
                // so the mapping never outlives a change of rule but stays with a pasted copy.
                if (this.ValidationRuleField == null)
                    this.validationRuleFieldId = new Guid();
            }
        }
        /// <summary>
        /// Resolves in a fixed order: a stored copy from StoreItems wins, and an empty id gives
        /// null. A subscribed GetValidationRule handler comes next, and only without one is
        /// ValidationRulesCollection asked. A handler result that is not a ValidationRuleBase
        /// becomes null through the as cast. The setter writes the id field directly, so unlike
        /// ValidationRuleId it can clear the id and never resets the mapped sub-field.
        /// </summary>
        public ValidationRuleBase ValidationRule
        {
            get
            {
                if (this.StoredValidationRule != null)
                    return this.StoredValidationRule;

                if (this.validationRuleId.Equals(new Guid()))
                    return null;

                if (GetValidationRule != null)
                    return GetValidationRule.Invoke(this.validationRuleId) as ValidationRuleBase;

                return ValidationRulesCollection.GetItem(this.validationRuleId);
            }
            set
            {
                if (value == null)
                    this.validationRuleId = new Guid();
                else
                    this.validationRuleId = value.Id;
            }
        }

        private Guid validationRuleId2 = new Guid();
        /// <summary>
        /// Empty values are ignored here too, so the second rule is cleared only through
        /// ValidationRule2 = null.
        /// </summary>
        public Guid ValidationRuleId2
        {
            get
            {
                return this.validationRuleId2;
            }
            set
            {
                if (!value.Equals(new Guid()))
                    this.validationRuleId2 = value;

                // Same rule as the first rule for the second mapped sub-field id.
                if (this.ValidationRuleField2 == null)
                    this.validationRuleFieldId2 = new Guid();
            }
        }
        /// <summary>
        /// Resolves like ValidationRule: StoredValidationRule2, then the event, then the global
        /// collection. The setter likewise bypasses the sub-field reset.
        /// </summary>
        public ValidationRuleBase ValidationRule2
        {
            get
            {
                if (this.StoredValidationRule2 != null)
                    return this.StoredValidationRule2;

                if (this.validationRuleId2.Equals(new Guid()))
                    return null;

                if (GetValidationRule != null)
                    return GetValidationRule.Invoke(this.validationRuleId2) as ValidationRuleBase;

                return ValidationRulesCollection.GetItem(this.validationRuleId2);
            }
            set
            {
                if (value == null)
                    this.validationRuleId2 = new Guid();
                else
                    this.validationRuleId2 = value.Id;
            }
        }

        /// <summary>
        /// Empty means no formatter; FormatterId ignores an empty value, so clearing goes through
        /// Formatter = null.
        /// </summary>
        private Guid formatterId = new Guid();
        public Guid FormatterId
        {
            get
            {
                return this.formatterId;
            }
            set
            {
                if (!value.Equals(new Guid()))
                    this.formatterId = value;
            }
        }
        /// <summary>
        /// Same resolution order as the rules: StoredFieldFormatter, then null for an empty id,
        /// then a subscribed GetFieldFormatter handler, then FieldFormattersCollection. A handler
        /// result that is not a FieldFormatterBase turns into null.
        /// </summary>
        public FieldFormatterBase Formatter
        {
            get
            {
                if (this.StoredFieldFormatter != null)
                    return this.StoredFieldFormatter;

                if (this.formatterId.Equals(new Guid()))
                    return null;

                if (GetFieldFormatter != null)
                    return GetFieldFormatter.Invoke(this.formatterId) as FieldFormatterBase;

                return FieldFormattersCollection.GetItem(this.formatterId);
            }
            set
            {
                if (value == null)
                    this.formatterId = new Guid();
                else
                    this.formatterId = value.Id;
            }
        }

        /// <summary>
        /// Id of one sub-field inside the first rule. The setter ignores an empty Guid, so only
        /// ValidationRuleField = null clears it.
        /// </summary>
        private Guid validationRuleFieldId = new Guid();
        public Guid ValidationRuleFieldId
        {
            get
            {
                return this.validationRuleFieldId;
            }
            set
            {
                if (!value.Equals(new Guid()))
                    this.validationRuleFieldId = value;
            }
        }

        /// <summary>
        /// Only ValidationRuleLookup and ValidationRuleInvoice rules carry sub-fields. The first of
        /// their Fields with the stored id is returned, and any other rule type, no rule or no
        /// match gives null. Because the rule id setters test this property, assigning a rule of
        /// another type always resets the mapped id to empty.
        /// </summary>
        public IValidationRuleField ValidationRuleField
        {
            get
            {
                if (this.ValidationRule is ValidationRuleLookup)
                    return (this.ValidationRule as ValidationRuleLookup).Fields.FirstOrDefault(p => p.Id == this.validationRuleFieldId);
                else if (this.ValidationRule is ValidationRuleInvoice)
                    return (this.ValidationRule as ValidationRuleInvoice).Fields.FirstOrDefault(p => p.Id == this.validationRuleFieldId);

                return null;
            }
            set
            {
                if (value == null)
                    this.validationRuleFieldId = new Guid();
                else
                    this.validationRuleFieldId = value.Id;
            }
        }

        private Guid validationRuleFieldId2 = new Guid();
        public Guid ValidationRuleFieldId2
        {
            get
            {
                return this.validationRuleFieldId2;
            }
            set
            {
                if (!value.Equals(new Guid()))
                    this.validationRuleFieldId2 = value;
            }
        }

        /// <summary>
        /// Mirrors ValidationRuleField against the second rule and validationRuleFieldId2.
        /// </summary>
        public IValidationRuleField ValidationRuleField2
        {
            get
            {
                if (this.ValidationRule2 is ValidationRuleLookup)
                    return (this.ValidationRule2 as ValidationRuleLookup).Fields.FirstOrDefault(p => p.Id == this.validationRuleFieldId2);
                else if (this.ValidationRule2 is ValidationRuleInvoice)
                    return (this.ValidationRule2 as ValidationRuleInvoice).Fields.FirstOrDefault(p => p.Id == this.validationRuleFieldId2);

                return null;
            }
            set
            {
                if (value == null)
                    this.validationRuleFieldId2 = new Guid();
                else
                    this.validationRuleFieldId2 = value.Id;
            }
        }


        public FieldTypes FieldType { get; set; }

        /// <summary>
        /// Static, so one subscription serves every instance. An attached handler takes the place
        /// of the global collection lookup, and with several handlers the Func invocation returns
        /// the last one's result.
        /// </summary>
        public static event Func<Guid, IValidationRule> GetValidationRule;
        public static event Func<Guid, IFieldFormatter> GetFieldFormatter;

        /// <summary>
        /// Writes one child element per setting under a Field element. Guids use their default
        /// string form even when empty, booleans become True or False, and both enums become their
        /// integer values.
        /// </summary>
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xeField = xml.CreateElement("Field");

            XmlElement xeNew = xml.CreateElement("Id");
            xeNew.InnerText = this.Id.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("Name");
            xeNew.InnerText = this.Name;
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("IsRemoveZone");
            xeNew.InnerText = this.IsRemoveZone.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("IsRequired");
            xeNew.InnerText = this.IsRequired.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("IsConfirm");
            xeNew.InnerText = this.IsConfirm.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("IsConfirmUntrained");
            xeNew.InnerText = this.IsConfirmUntrained.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("IsAlwaysValid");
            xeNew.InnerText = this.IsAlwaysValid.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("IsReadOnly");
            xeNew.InnerText = this.IsReadOnly.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("ValidationRuleId");
            xeNew.InnerText = this.ValidationRuleId.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("ValidationRuleId2");
            xeNew.InnerText = this.ValidationRuleId2.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("ValidationRuleFieldId");
            xeNew.InnerText = this.ValidationRuleFieldId.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("ValidationRuleFieldId2");
            xeNew.InnerText = this.ValidationRuleFieldId2.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("FormatterId");
            xeNew.InnerText = this.FormatterId.ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("FieldType");
            xeNew.InnerText = ((int)this.FieldType).ToString();
            xeField.AppendChild(xeNew);

            xeNew = xml.CreateElement("DesignFieldType");
            xeNew.InnerText = ((int)this.DesignFieldType).ToString();
            xeField.AppendChild(xeNew);

            return xeField;
        }

        /// <summary>
        /// Fills this instance from child elements named like those SaveToXml writes and returns
        /// the same instance; the optional flag goes to SettingsLoader unchanged. Any id setter
        /// ignores an empty Guid read into it, so reloading into a used instance keeps the earlier
        /// id.
        /// </summary>
        public virtual ValidationField LoadFromXml(XmlNode xnMain, Boolean optional)
        {
            this.Id = SettingsLoader.LoadGuid(xnMain, "Id", optional);
            this.Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            this.IsRequired = SettingsLoader.LoadBoolean(xnMain, "IsRequired", optional);
            this.IsRemoveZone = SettingsLoader.LoadBoolean(xnMain, "IsRemoveZone", optional);
            this.IsConfirm = SettingsLoader.LoadBoolean(xnMain, "IsConfirm", optional);
            this.IsConfirmUntrained = SettingsLoader.LoadBoolean(xnMain, "IsConfirmUntrained", optional);
            this.IsReadOnly = SettingsLoader.LoadBoolean(xnMain, "IsReadOnly", optional);
            this.IsAlwaysValid = SettingsLoader.LoadBoolean(xnMain, "IsAlwaysValid", optional);
            // Rule ids are set before the sub-field ids. Each rule setter may reset its sub-field
            // id, so reading the sub-field ids afterwards keeps them from being wiped by that
            // reset.
            this.ValidationRuleId = SettingsLoader.LoadGuid(xnMain, "ValidationRuleId", optional);
            this.ValidationRuleId2 = SettingsLoader.LoadGuid(xnMain, "ValidationRuleId2", optional);
            this.ValidationRuleFieldId = SettingsLoader.LoadGuid(xnMain, "ValidationRuleFieldId", optional);
            this.ValidationRuleFieldId2 = SettingsLoader.LoadGuid(xnMain, "ValidationRuleFieldId2", optional);
            this.FormatterId = SettingsLoader.LoadGuid(xnMain, "FormatterId", optional);
            // Enums are stored as integers, so the cast accepts any number, including one that no
            // member of the enum names.
            this.FieldType = (FieldTypes)SettingsLoader.LoadInteger(xnMain, "FieldType", optional);
            this.DesignFieldType = (DesignFieldTypes)SettingsLoader.LoadInteger(xnMain, "DesignFieldType", optional);
            return this;
        }

        /// <summary>
        /// Explicit interface form that forwards to the virtual overload, so an override in a
        /// subclass also serves callers holding IValidationField.
        /// </summary>
        IValidationField IValidationField.LoadFromXml(XmlNode xnMain, Boolean optional)
        {
            return this.LoadFromXml(xnMain, optional);
        }

        /// <summary>
        /// Collects every warning instead of stopping at the first. A field that is neither visible
        /// nor always valid gets one Medium warning per rule, formatter, required or confirm
        /// setting. For example, a hidden field with a formatter and IsRequired set yields two
        /// warnings.
        /// </summary>
        public List<ValidateResult> Validate()
        {
            List<ValidateResult> lsvd = new List<ValidateResult>();

            if (!this.IsVisible && !this.IsAlwaysValid)
            {
                if (this.ValidationRule != null)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is hidden but has a validation rule set. Please mark as always valid", ValidateResult.Weights.Medium));

                if (this.ValidationRule2 != null)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is hidden but has a validation rule 2 set. Please mark as always valid", ValidateResult.Weights.Medium));

                if (this.Formatter != null)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is hidden but has a formatter set. Please mark as always valid", ValidateResult.Weights.Medium));

                if (this.IsRequired)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is hidden but is required. Please mark as always valid", ValidateResult.Weights.Medium));

                if (this.IsConfirm)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is hidden but marked to be confirmed", ValidateResult.Weights.Medium));
            }

            if (this.IsReadOnly && !this.IsAlwaysValid)
            {
                if (this.ValidationRule != null)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is readonly but has a validation rule set. Please mark as always valid", ValidateResult.Weights.Medium));

                if (this.ValidationRule2 != null)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is readonly but has a validation rule 2 set. Please mark as always valid", ValidateResult.Weights.Medium));

                if (this.Formatter != null)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is readonly but has a formatter set. Please mark as always valid", ValidateResult.Weights.Medium));

                if (this.IsRequired)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is readonly but is required. Please mark as always valid", ValidateResult.Weights.Medium));

                if (this.IsConfirm)
                    lsvd.Add(new ValidateResult("Field '" + this.Name + "' is readonly but marked to be confirmed", ValidateResult.Weights.Medium));
            }

            // An id that is set but whose lookup returns null is reported with the default weight
            // of the one-argument ValidateResult constructor.
            if (!this.validationRuleId.Equals(new Guid()) && this.ValidationRule == null)
                lsvd.Add(new ValidateResult("Field '" + this.Name + "' validation rule is invalid"));

            if (!this.validationRuleId2.Equals(new Guid()) && this.ValidationRule2 == null)
                lsvd.Add(new ValidateResult("Field '" + this.Name + "' validation rule 2 is invalid"));

            if (!this.formatterId.Equals(new Guid()) && this.Formatter == null)
                lsvd.Add(new ValidateResult("Field '" + this.Name + "' formatter is invalid"));

            // Only Lookup rules are tested for a mapped sub-field.
            if (this.ValidationRule is ValidationRuleLookup && this.ValidationRuleField == null)
                lsvd.Add(new ValidateResult("Field '" + this.Name + "' has a database validation rule selected but no mapped field"));

            if (this.ValidationRule2 is ValidationRuleLookup && this.ValidationRuleField2 == null)
                lsvd.Add(new ValidateResult("Field '" + this.Name + "' has a database validation rule 2 selected but no mapped field"));

            return lsvd;
        }

        /// <summary>
        /// While any of these is set, the matching getter returns it instead of looking up the id.
        /// </summary>
        internal ValidationRuleBase StoredValidationRule { get; set; }
        internal ValidationRuleBase StoredValidationRule2 { get; set; }
        internal FieldFormatterBase StoredFieldFormatter { get; set; }
        /// <summary>
        /// Captures the currently resolved objects and lets each store its own nested items. A slot
        /// whose object does not resolve keeps whatever it already held.
        /// </summary>
        public void StoreItems()
        {
            if (this.ValidationRule != null)
            {
                this.StoredValidationRule = this.ValidationRule;
                this.StoredValidationRule.StoreItems();
            }

            if (this.ValidationRule2 != null)
            {
                this.StoredValidationRule2 = this.ValidationRule2;
                this.StoredValidationRule2.StoreItems();
            }

            if (this.Formatter != null)
            {
                this.StoredFieldFormatter = this.Formatter;
                this.StoredFieldFormatter.StoreItems();
            }
        }
        /// <summary>
        /// Lets each stored object release its nested items before dropping it, after which the
        /// getters resolve by id again.
        /// </summary>
        public void UnStoreItems()
        {
            if (this.StoredValidationRule != null)
            {
                this.StoredValidationRule.UnStoreItems();
                this.StoredValidationRule = null;
            }
            if (this.StoredValidationRule2 != null)
            {
                this.StoredValidationRule2.UnStoreItems();
                this.StoredValidationRule2 = null;
            }
            if (this.StoredFieldFormatter != null)
            {
                this.StoredFieldFormatter.UnStoreItems();
                this.StoredFieldFormatter = null;
            }
        }

        /// <summary>
        /// Needs StoreItems first and leaves the stored objects set, so UnStoreItems still has to
        /// run afterwards. For each stored rule or formatter, AddNew and AddNewSameParents register
        /// it in its global collection, with the boolean telling the two apart, and point this
        /// field's id at it. ReplaceExisting swaps it in under the id it already has. Any other
        /// logic value registers nothing but still reaches the nested update.
        /// </summary>
        public void UpdateFromStored(RulePasteLogic logic)
        {
            if (this.StoredValidationRule != null)
            {
                switch (logic)
                {
                    case RulePasteLogic.AddNew:
                        ValidationRulesCollection.AddItemGlobal(this.StoredValidationRule, false);
                        // Repointing the rule id keeps the mapped sub-field, which the copy holds.
                        this.ValidationRuleId = this.StoredValidationRule.Id;
                        break;
                    case RulePasteLogic.AddNewSameParents:
                        ValidationRulesCollection.AddItemGlobal(this.StoredValidationRule, true);
                        this.ValidationRuleId = this.StoredValidationRule.Id;
                        break;
                    case RulePasteLogic.ReplaceExisting:
                        ValidationRulesCollection.ReplaceItemGlobal(this.StoredValidationRule);
                        break;
                }

                // Nested items are updated only after the rule itself is registered and the id
                // repointed.
                this.StoredValidationRule.UpdateFromStored(logic);
            }

            if (this.StoredValidationRule2 != null)
            {
                switch (logic)
                {
                    case RulePasteLogic.AddNew:
                        ValidationRulesCollection.AddItemGlobal(this.StoredValidationRule2, false);
                        this.ValidationRuleId2 = this.StoredValidationRule2.Id;
                        break;
                    case RulePasteLogic.AddNewSameParents:
                        ValidationRulesCollection.AddItemGlobal(this.StoredValidationRule2, true);
                        this.ValidationRuleId2 = this.StoredValidationRule2.Id;
                        break;
                    case RulePasteLogic.ReplaceExisting:
                        ValidationRulesCollection.ReplaceItemGlobal(this.StoredValidationRule2);
                        break;
                }

                this.StoredValidationRule2.UpdateFromStored(logic);
            }

            // The formatter follows the same three cases; its id setter has no sub-field to reset.
            if (this.StoredFieldFormatter != null)
            {
                switch (logic)
                {
                    case RulePasteLogic.AddNew:
                        FieldFormattersCollection.AddItemGlobal(this.StoredFieldFormatter, false);
                        this.FormatterId = this.StoredFieldFormatter.Id;
                        break;
                    case RulePasteLogic.AddNewSameParents:
                        FieldFormattersCollection.AddItemGlobal(this.StoredFieldFormatter, true);
                        this.FormatterId = this.StoredFieldFormatter.Id;
                        break;
                    case RulePasteLogic.ReplaceExisting:
                        FieldFormattersCollection.ReplaceItemGlobal(this.StoredFieldFormatter);
                        break;
                }

                this.StoredFieldFormatter.UpdateFromStored(logic);
            }
        }
    }

    /// <summary>
    /// Plain settings record with no links to other objects; it saves and loads its five properties
    /// without checks.
    /// </summary>
    [Serializable]
    public class ValidationImportField
    {
        public ValidationImportField()
        {

        }

        public string Label { get; set; }
        public string Name { get; set; }
        public bool IsVisible { get; set; }
        public bool IsEnabled { get; set; }
        public string Value { get; set; }

        public XmlElement SaveToXml(XmlDocument xml)
        {
            // The root element takes the runtime type name, so a subclass instance saves under its
            // own name rather than ValidationImportField.
            XmlElement xeMain = xml.CreateElement(this.GetType().Name);

            XmlElement xeNew = xml.CreateElement("Name");
            xeNew.InnerText = this.Name;
            xeMain.AppendChild(xeNew);

            xeNew = xml.CreateElement("Label");
            xeNew.InnerText = this.Label;
            xeMain.AppendChild(xeNew);

            xeNew = xml.CreateElement("IsVisible");
            xeNew.InnerText = this.IsVisible.ToString();
            xeMain.AppendChild(xeNew);

            xeNew = xml.CreateElement("IsEnabled");
            xeNew.InnerText = this.IsEnabled.ToString();
            xeMain.AppendChild(xeNew);

            xeNew = xml.CreateElement("Value");
            xeNew.InnerText = this.Value;
            xeMain.AppendChild(xeNew);

            return xeMain;
        }

        /// <summary>
        /// Returns the same instance so a caller can create and load in one expression.
        /// </summary>
        public ValidationImportField LoadFromXml(XmlNode xnMain, Boolean optional)
        {
            this.Name = SettingsLoader.LoadString(xnMain, "Name", optional);
            this.Label = SettingsLoader.LoadString(xnMain, "Label", optional);
            this.IsVisible = SettingsLoader.LoadBoolean(xnMain, "IsVisible", optional);
            this.IsEnabled = SettingsLoader.LoadBoolean(xnMain, "IsEnabled", optional);
            this.Value = SettingsLoader.LoadString(xnMain, "Value", optional);
            return this;
        }
    }
}
