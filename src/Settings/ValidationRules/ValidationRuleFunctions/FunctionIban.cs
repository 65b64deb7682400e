/*
 * Checks a value with the standard IBAN mod-97 rule. The value is uppercased and may hold only
 * letters, digits and spaces. The first four characters are moved to the end, each letter becomes
 * a two-digit number, and the value passes only if the resulting digit string leaves remainder 1
 * when divided by 97. Country codes and country-specific lengths are not checked.
 */
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CEActValidation.Settings.ValidationRules.ValidationRuleFunctions
{
    [Serializable]
    public class FunctionIban : FunctionBase
    {

        public FunctionIban()
        {
            this.FunctionType = ValidationRuleFunctionTypes.Iban;
        }


        public override IValidationRuleResult Validate(WorkflowDocument doc, IExtractionResult field, IAlternative currAlternative, int processId, IProgress<ProgressMessage> progress, System.Threading.CancellationToken ct)
        {
            if (String.IsNullOrWhiteSpace(currAlternative.Value))
                return new ValidationRuleResult(false, "IBAN number is not valid");

            String sourceString = currAlternative.Value.ToUpper();


            // Only letters, digits and spaces can make an IBAN; anything else is not valid.
            if (Regex.IsMatch(sourceString, "^[A-Z0-9 ]+$"))
            {
                sourceString = sourceString.Replace(" ", String.Empty);
                // A value shorter than four characters cannot hold the leading block that is
                // moved, and the Substring calls below would throw on it.
                if (sourceString.Length < 4)
                    return new ValidationRuleResult(false, "IBAN number is not valid");
                String rearranged = sourceString.Substring(4, sourceString.Length - 4) + sourceString.Substring(0, 4);
                // By ASCII code 'A' (65) becomes 10 and 'Z' (90) becomes 35, so each letter adds
                // two digits: "1B" becomes "111".
                int asciiShift = 55;
                StringBuilder sb = new StringBuilder();
                foreach (char c in rearranged)
                {
                    int v;
                    if (Char.IsLetter(c)) v = c - asciiShift;
                    else v = int.Parse(c.ToString());
                    sb.Append(v);

                }
                String digits = sb.ToString();

                // The long digit string is reduced one digit at a time so the value never leaves
                // int range. For "196" the remainder goes 1, then 19, then 196 % 97 = 2.
                int remainder = int.Parse(digits.Substring(0, 1));

                for (int i = 1; i < digits.Length; i++)
                {
                    int x = int.Parse(digits.Substring(i, 1));
                    remainder *= 10;
                    remainder += x;
                    remainder %= 97;
                }
                if (remainder == 1)
                    return new ValidationRuleResult(true);
            }
            return new ValidationRuleResult(false, "IBAN number is not valid");


        }



    }
}
