/*
 * Names three number checks, VAT, social security and IBAN, each with a Description label.
 */
using System.ComponentModel;

namespace CEActValidation.Settings.ValidationRules
{
	public enum ValidationRuleFunctionTypes
	{
		[Description("VAT number")]
		Vat,
		
		[Description("Social security number")]
		Ssn,
		
		[Description("IBAN number")]
		Iban
	}
}
