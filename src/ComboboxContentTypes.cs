/*
 * Names the two combobox content kinds: Script and ValdationRule, valued zero and one.
 */
namespace CEActValidation
{
	public enum ComboboxContentTypes
	{
		Script,
		ValdationRule
	}
}
