/*
 * Names three list sources, fixed, dictionary and extraction field, valued zero to two.
 */
using System.Collections.Generic;

namespace CEActValidation.Settings.ValidationRules
{
	public enum ValidationRuleListTypes
	{
		Fixed,
		Dictionary,
		ExtractionField
	}
}
