/*
 * Carries a rule's outcome: the constructors set IsValidAll and optionally an error text, while
 * IsValidAny stays false until set through its property.
 */
using System;
using CECommon.Interfaces;

namespace CEActValidation.Settings
{
    [Serializable]
    public class ValidationRuleResult:IValidationRuleResult
    {
        public ValidationRuleResult(Boolean isValid)
        {
            this.IsValidAll = isValid;
        }
        public ValidationRuleResult(Boolean isValid, String errDescription)
        {
            this.IsValidAll = isValid;
            this.ErrDescription = errDescription;
        }

        public Boolean IsValidAll { get; set; }
        public Boolean IsValidAny { get; set; }
        public String ErrDescription { get; set; }

    }
}
