/*
 * Validates a field value against optional length and character checks, each switched on by its
 * own flag. ValidateAlternatives first handles empty values, then runs minimum length, maximum
 * length, allowed characters and unallowed characters in that order. It returns the first failure,
 * or success when every enabled check passes. SaveToXml and LoadFromXml write and read each
 * setting as a child element added to the base rule's element.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.Threading;

namespace CEActValidation.Settings.ValidationRules
{
    [Serializable]
    public class ValidationRuleSimple : ValidationRuleBase
    {
        public override ValidationRuleTypes ValidationRuleType => ValidationRuleTypes.Simple;
        public bool CheckMinLength { get; set; }
        public bool CheckMaxLength { get; set; }
        public bool CheckAllowedChars { get; set; }
        public bool CheckUnallowedChars { get; set; }

        public int MinLength { get; set; }
        public int MaxLength { get; set; }

        public string AllowedChars { get; set; }
        public string UnallowedChars { get; set; }

        public ValidationRuleSimple() : base()
        {
            // These are only starting limits. Neither applies until its flag is set, and every
            // flag starts false.
            MinLength = 1;
            MaxLength = 10;
        }

        public override IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, IValidationRuleField subField, IDocumentProcess docProcess, IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null)
        {
            // With AllowEmptyField, a blank or whitespace-only value passes before any other
            // check. Without it, such a value always fails, so the length checks never see an
            // empty value.
            if (AllowEmptyField && string.IsNullOrWhiteSpace(currAlternative.Value))
                return new ValidationRuleResult(true);
            if (string.IsNullOrWhiteSpace(currAlternative.Value))
                return new ValidationRuleResult(false, "Value cannot be empty");

            // Length counts every character, spaces included, because the value is not trimmed: "
            // ab" has length 4 and fails a MinLength of 5.
            if (CheckMinLength && currAlternative.Value.Length < MinLength)
                return new ValidationRuleResult(false, "Value must contain atleast " + MinLength + " characters");

            if (CheckMaxLength && currAlternative.Value.Length > MaxLength)
            {
                // A MaxLength of 0 can be met only by an empty value, and an empty value never
                // reaches this point, so this case gets its own message.
                if (MaxLength == 0)
                    return new ValidationRuleResult(false, "Value must be empty");
                else
                    return new ValidationRuleResult(false, "Value cannot contain more then " + MaxLength + " characters");
            }

            // Every character of the value must appear somewhere in AllowedChars, so with
            // "0123456789" the value "12a" fails on "a". Order and repeats in the list do not
            // matter.
            if (CheckAllowedChars)
            {
                foreach (char c in currAlternative.Value)
                    if (!AllowedChars.Contains(c))
                        return new ValidationRuleResult(false, "Value can only contain characters: " + AllowedChars);
            }

            // A single character from UnallowedChars is enough to reject the value, for example
            // "-" in "12-34".
            if (CheckUnallowedChars)
            {
                foreach (char c in currAlternative.Value)
                    if (UnallowedChars.Contains(c))
                        return new ValidationRuleResult(false, "Value cannot contain characters: " + UnallowedChars);
            }

            return new ValidationRuleResult(true);
        }

        public override System.Xml.XmlElement SaveToXml(System.Xml.XmlDocument xml)
        {
            System.Xml.XmlElement xn = base.SaveToXml(xml);

            System.Xml.XmlElement xnField = xml.CreateElement("CheckMinLength");
            xnField.InnerText = this.CheckMinLength.ToString();
            xn.AppendChild(xnField);

            xnField = xml.CreateElement("CheckMaxLength");
            xnField.InnerText = this.CheckMaxLength.ToString();
            xn.AppendChild(xnField);

            xnField = xml.CreateElement("CheckAllowedChars");
            xnField.InnerText = this.CheckAllowedChars.ToString();
            xn.AppendChild(xnField);

            xnField = xml.CreateElement("CheckUnallowedChars");
            xnField.InnerText = this.CheckUnallowedChars.ToString();
            xn.AppendChild(xnField);

            xnField = xml.CreateElement("MinLength");
            xnField.InnerText = this.MinLength.ToString();
            xn.AppendChild(xnField);

            xnField = xml.CreateElement("MaxLength");
            xnField.InnerText = this.MaxLength.ToString();
            xn.AppendChild(xnField);

            xnField = xml.CreateElement("UnallowedChars");
            xnField.InnerText = this.UnallowedChars;
            xn.AppendChild(xnField);

            xnField = xml.CreateElement("AllowedChars");
            xnField.InnerText = this.AllowedChars;
            xn.AppendChild(xnField);

            return xn;
        }

        public override ISettingsObject LoadFromXml(System.Xml.XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            this.CheckMinLength = SettingsLoader.LoadBoolean(xnMain, "CheckMinLength", optional);
            this.CheckMaxLength = SettingsLoader.LoadBoolean(xnMain, "CheckMaxLength", optional);
            this.CheckAllowedChars = SettingsLoader.LoadBoolean(xnMain, "CheckAllowedChars", optional);
            this.CheckUnallowedChars = SettingsLoader.LoadBoolean(xnMain, "CheckUnallowedChars", optional);

            this.MinLength = SettingsLoader.LoadInteger(xnMain, "MinLength", optional);
            this.MaxLength = SettingsLoader.LoadInteger(xnMain, "MaxLength", optional);
            this.AllowedChars = SettingsLoader.LoadString(xnMain, "AllowedChars", optional);
            this.UnallowedChars = SettingsLoader.LoadString(xnMain, "UnallowedChars", optional);

            return this;
        }

    }
}
