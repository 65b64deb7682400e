/*
 * Checks an extracted value against a list of regular expression patterns and passes it when any
 * one of them matches the whole value. Each pattern can first strip spaces and a set of characters
 * from the value, and can match ignoring case. The patterns are saved to and loaded from XML under
 * a Patterns element. A pattern may also refer to a dictionary by id, which the rule reports and
 * updates.
 */
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CECommon.Structures;

namespace CEActValidation.Settings.ValidationRules
{
    [Serializable()]
    public class ValidationRuleRegex : ValidationRuleBase
    {
        public List<Pattern> Patterns { get; set; }
        public override ValidationRuleTypes ValidationRuleType { get; }

        public ValidationRuleRegex()
        {
            Patterns = new List<Pattern>();
        }

        /// <summary>
        /// With initializeDefault the rule starts with one default pattern and a default error
        /// text; the parameterless constructor leaves the list empty, and with no patterns every
        /// value that reaches the pattern loop fails.
        /// </summary>
        public ValidationRuleRegex(bool initializeDefault):this()
        {
            if (initializeDefault)
            {
                Patterns.Add(new Pattern(true));
                ErrDescription = "Field does not match any of the given formats";
            }
        }

        public override IValidationRuleResult ValidateAlternatives(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, IValidationRuleField subField, IDocumentProcess docProcess, IProgress<ProgressMessage> progress, CancellationToken ct, SettingsProfile validationSettings = null)
        {
            // A null, empty or whitespace-only value passes at once when AllowEmptyField is set;
            // otherwise it is replaced by an empty string and still checked, so a pattern matching
            // the empty string can accept it.
            if (string.IsNullOrWhiteSpace(currAlternative.Value))
            {
                if (AllowEmptyField)
                    return new ValidationRuleResult(true);
                else
                    //set to empty string instead of null, so that we dont attept to store null objects in db, etc.
                    currAlternative.Value = "";
            }

            bool result = false;
            foreach (var pattern in Patterns)
            {
                // compare with search pattern supplied from XML doc
                string strValue = currAlternative.Value;
                // Each pattern starts again from the original value, so characters removed for one
                // pattern are still present for the next. Example: with IgnoreSpaces, '12 34'
                // becomes '1234' before matching.
                if (pattern.IgnoreSpaces)
                    strValue = strValue.Replace(" ", "");
                string strIgnoreChars = pattern.IgnoreChars;
                foreach (char ch in strIgnoreChars)
                {
                    // With IgnoreCase, both cases of each ignored character are removed.
                    strValue = strValue.Replace(ch.ToString(), "", pattern.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                }
                // \A and \z anchor the whole pattern, alternatives included, to the whole string,
                // so "12" does not match in "x123". Without them a partial match would pass.
                if (Regex.IsMatch(strValue, @"\A(?:" + pattern.SearchPattern + @")\z",
                            pattern.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None))
                { result = true; break; }
            }
            // The first matching pattern ends the loop; if none match, the configured
            // ErrDescription is returned.
            if (result)
                return new ValidationRuleResult(true);
            else
                return new ValidationRuleResult(false, ErrDescription);
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var xnMain = base.SaveToXml(xml);

            XmlNode xnPatterns = xml.CreateElement("Patterns");
            xnMain.AppendChild(xnPatterns);

            foreach (var pattern in Patterns)
            {
                xnPatterns.AppendChild(pattern.SaveToXml(xml));
            }

            return xnMain;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            // Loading replaces the pattern list rather than adding to it.
            Patterns = new List<Pattern>();
            foreach (XmlNode xnPattern in xnMain.SelectNodes("Patterns/Pattern"))
            {
                Patterns.Add(new Pattern().LoadFromXml(xnPattern, optional));
            }

            return this;
        }

        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> ret = new List<ValidateResult>();

            foreach (var pattern in Patterns)
            {
                ret.AddRange(pattern.Validate());
            }
            return ret;
        }

        public override bool HasDatabaseId(Guid id)
        {
            // Any pattern that refers to the given dictionary id makes the rule count as using it,
            // and ReplaceDatabaseId updates every such pattern.
            return Patterns.Any(p => p.DictionaryId.Equals(id));
        }

        public override void ReplaceDatabaseId(Guid oldId, Guid newId)
        {
            foreach (var item in Patterns.Where(p => p.DictionaryId.Equals(oldId)))
            {
                item.DictionaryId = newId;
            }
        }
    }
}
