/*
 * Validates social security numbers for the countries selected in Countries, and offers only
 * Belgium and the Netherlands. Validate strips every non-digit character and writes the cleaned
 * digits back into the alternative's Value. It then tries the Belgian check, then the Dutch one.
 * The first selected country whose check passes makes the value valid. With no country selected,
 * every non-empty value fails.
 */
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CEActValidation.Settings.ValidationRules.ValidationRuleFunctions
{

    [Serializable]
    public class FunctionSsn : FunctionCountryBase
    {

        public FunctionSsn()
        {
            this.FunctionType = ValidationRuleFunctionTypes.Ssn;
        }


        [XmlIgnore]
        public override List<Country> SupportedCountries
        {
            get
            {
                if (supportedCountries == null)
                    supportedCountries = new List<Country>() { Country.Belgium, Country.Netherlands };
                return supportedCountries;
            }
        }

        public override IValidationRuleResult Validate(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, int processId, IProgress<ProgressMessage> progress, System.Threading.CancellationToken ct)
        {
            if (String.IsNullOrWhiteSpace(currAlternative.Value))
                return new ValidationRuleResult(false, "Social security number does not not match any of the selected country formats");

            String ssn = currAlternative.Value.ToUpper();

            //remove all invalid chars
            StringBuilder sb = new StringBuilder();
            String allowedChars = "0123456789";
            foreach (char c in ssn)
                if (allowedChars.Contains(c))
                    sb.Append(c);
            ssn = sb.ToString();
            // The digits-only value replaces the alternative's value even when validation then
            // fails, so dots, dashes and spaces are gone from the stored value.
            currAlternative.Value = ssn;

            if (this.Countries.Contains(Country.Belgium))
                if (ValidateSsn_BE(ssn))
                    return new ValidationRuleResult(true);

            if (this.Countries.Contains(Country.Netherlands))
                if (ValidateSsn_NL(ssn))
                    return new ValidationRuleResult(true);

            return new ValidationRuleResult(false, "Social security number does not not match any of the selected country formats");


        }

        /// <summary>
        /// https://nl.wikipedia.org/wiki/Burgerservicenummer
        /// </summary>
        /// <param name="ssn"></param>
        /// <returns></returns>
        static bool ValidateSsn_NL(String ssn)
        {
            try
            {
                // A Dutch number needs exactly nine digits. The first eight are weighted 9 down to
                // 2, the last is weighted -1, and the sum must be a multiple of 11. For
                // "111222333" the sum is 24 + 30 + 15 - 3 = 66, which is 6 × 11, so it passes.
                if (!Regex.IsMatch(ssn, @"^[0-9]{9}$")) return false;
                else
                    return ((9 * int.Parse(ssn.Substring(0, 1))
                        + 8 * int.Parse(ssn.Substring(1, 1))
                        + 7 * int.Parse(ssn.Substring(2, 1))
                        + 6 * int.Parse(ssn.Substring(3, 1))
                        + 5 * int.Parse(ssn.Substring(4, 1))
                        + 4 * int.Parse(ssn.Substring(5, 1))
                        + 3 * int.Parse(ssn.Substring(6, 1))
                        + 2 * int.Parse(ssn.Substring(7, 1))
                        + -1 * int.Parse(ssn.Substring(8, 1))) % 11 == 0);
            }
            catch (Exception) { return false; }
        }

        static bool ValidateSsn_BE(String ssn)
        {
            try
            {
                // Eleven digits are required: nine data digits, then two check digits. Nine digits
                // always fit an int, but prefixing "2" makes ten, so the second comparison uses
                // long. Example: first nine digits "000000001" give 97 - 1 = 96, so "00000000196"
                // passes.
                if (!Regex.IsMatch(ssn, @"^[0-9]{11}$")) return false;
                // The check digits are 97 minus the first nine digits mod 97, or, for a birth year
                // from 2000 on, with "2" prefixed to them. The year's two digits do not tell the
                // century, so either passes.
                if (97 - int.Parse(ssn.Substring(0, 9)) % 97 == int.Parse(ssn.Substring(9, 2)))
                    return true;
                else
                    return 97 - long.Parse("2" + ssn.Substring(0, 9)) % 97 == int.Parse(ssn.Substring(9, 2));
            }
            catch (Exception) { return false; }
        }

    }
}
